// Sign-in stand-in (not a real sign-in service): the user is taken from the request headers X-User-Id (a Guid),
// X-User-Name and X-User-Roles (comma-separated); a request without X-User-Id is anonymous.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Volo.Abp.AspNetCore.Mvc;

public class HeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Header";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Guid.TryParse(Request.Headers["X-User-Id"], out var id))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, id.ToString()) };
        if (Request.Headers["X-User-Name"].ToString() is { Length: > 0 } name)
        {
            claims.Add(new Claim(ClaimTypes.Name, name));
        }
        claims.AddRange(Request.Headers["X-User-Roles"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(role => new Claim(ClaimTypes.Role, role)));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties) => ReplyAsync(401, "Not signed in.");

    protected override Task HandleForbiddenAsync(AuthenticationProperties properties) => ReplyAsync(403, "Not granted.");

    private Task ReplyAsync(int statusCode, string message)
    {
        Response.StatusCode = statusCode;
        return Response.WriteAsJsonAsync(new { error = new { message } });
    }
}
