// Stand-in for the ABP package Volo.Abp.Authorization: policy checks for the current request's user.
using Microsoft.AspNetCore.Http;
using Volo.Abp;

namespace Microsoft.AspNetCore.Authorization;

public class AbpAuthorizationException(string message) : AbpException(message);

public static class AbpAuthorizationServiceExtensions
{
    public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string policyName)
    {
        var user = new HttpContextAccessor().HttpContext?.User ?? new();
        return (await authorizationService.AuthorizeAsync(user, policyName)).Succeeded;
    }

    public static async Task CheckAsync(this IAuthorizationService authorizationService, string policyName)
    {
        if (!await authorizationService.IsGrantedAsync(policyName))
        {
            throw new AbpAuthorizationException($"The policy {policyName} is not granted.");
        }
    }
}
