// Permission grants stand-in (not ABP's permission management): the setting PermissionGrants maps a role to the
// permission names that it holds, and a policy is granted when one of the user's roles lists its name.
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Volo.Abp.AspNetCore.Mvc;

public class PermissionGrantPolicyProvider(IOptions<AuthorizationOptions> options, IConfiguration configuration)
    : DefaultAuthorizationPolicyProvider(options)
{
    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName) =>
        await base.GetPolicyAsync(policyName) ?? new AuthorizationPolicyBuilder()
            .RequireAssertion(context => context.User.FindAll(ClaimTypes.Role).Any(role =>
                configuration.GetSection($"PermissionGrants:{role.Value}").Get<string[]>()?.Contains(policyName) == true))
            .Build();
}
