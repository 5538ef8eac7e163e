// Stand-in for the ABP package Volo.Abp.Users: the current user, read from the request's signed-in principal.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users;

public interface ICurrentUser
{
    Guid? Id { get; }
    string? Name { get; }
    string? UserName { get; }
}

public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser, ITransientDependency
{
    private ClaimsPrincipal? Principal => httpContextAccessor.HttpContext?.User;
    public Guid? Id => Guid.TryParse(Principal?.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : null;
    /// <summary>
    /// Reads the same claim as UserName. ABP's Name reads the given-name claim instead.
    /// </summary>
    public string? Name => Principal?.FindFirstValue(ClaimTypes.Name);
    public string? UserName => Principal?.FindFirstValue(ClaimTypes.Name);
}

public static class CurrentUserExtensions
{
    public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id!.Value;
}
