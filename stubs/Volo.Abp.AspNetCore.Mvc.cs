// Stand-in for the ABP package Volo.Abp.AspNetCore.Mvc: application services as HTTP endpoints at api/app/{service},
// and errors replied as {"error":{"message":"…"}}.
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.AspNetCore.Mvc;

public static class AbpHttpApiServiceCollectionExtensions
{
    public static IServiceCollection AddAbpHttpApi(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);
        services.AddAuthorization();
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionGrantPolicyProvider>();
        services.AddSingleton<IControllerActivator, ServiceBasedControllerActivator>();
        services.AddControllers(options =>
            {
                options.Conventions.Add(new ApplicationServiceRouteConvention());
                options.Filters.Add(new AbpExceptionFilter());
            })
            .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new ApplicationServiceControllerFeatureProvider()));
        return services;
    }
}

public class ApplicationServiceControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo) =>
        typeof(IApplicationService).IsAssignableFrom(typeInfo) && typeInfo is { IsPublic: true, IsAbstract: false, ContainsGenericParameters: false };
}

public class ApplicationServiceRouteConvention : IApplicationModelConvention
{
    /// <summary>
    /// Only these four prefixes are recognized here; ABP also maps Remove to DELETE, Put to PUT,
    /// Add, Insert and Post to POST, Patch to PATCH, and treats GetAll like GetList.
    /// </summary>
    private static readonly string[] Verbs = ["Get", "Create", "Update", "Delete"];

    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
        {
            foreach (var action in controller.Actions)
            {
                var name = action.ActionMethod.Name.EndsWith("Async") ? action.ActionMethod.Name[..^5] : action.ActionMethod.Name;
                var verb = Verbs.FirstOrDefault(name.StartsWith) ?? "";
                var httpMethod = verb switch { "Get" => "GET", "Update" => "PUT", "Delete" => "DELETE", _ => "POST" };
                var rest = name == "GetList" ? "" : name[verb.Length..];
                var hasId = action.Parameters.Any(p => p.ParameterName == "id");
                var route = "api/app/" + ToKebabCase(controller.ControllerType.Name.Replace("AppService", ""))
                            + (hasId ? "/{id}" : "") + (rest.Length > 0 ? "/" + ToKebabCase(rest) : "");
                var selector = action.Selectors[0];
                selector.AttributeRouteModel = new AttributeRouteModel { Template = route };
                selector.ActionConstraints.Add(new HttpMethodActionConstraint([httpMethod]));
                foreach (var parameter in action.Parameters)
                {
                    var isObject = parameter.ParameterType.IsClass && parameter.ParameterType != typeof(string);
                    parameter.BindingInfo = BindingInfo.GetBindingInfo([
                        hasId && parameter.ParameterName == "id" ? new FromRouteAttribute()
                        : isObject && httpMethod is "POST" or "PUT" ? new FromBodyAttribute() : new FromQueryAttribute()
                    ]);
                }
            }
        }
    }

    private static string ToKebabCase(string name) => Regex.Replace(name, "(?<!^)([A-Z])", "-$1").ToLowerInvariant();
}

public class AbpExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        // Unlike ABP, the stub maps UserFriendlyException to 400, where ABP gives business
        // exceptions 403. It also returns each exception's own message, where ABP hides the
        // messages of unhandled errors behind a generic one.
        var statusCode = context.Exception switch
        {
            AbpAuthorizationException => context.HttpContext.User.Identity?.IsAuthenticated == true ? 403 : 401,
            EntityNotFoundException => 404,
            UserFriendlyException => 400,
            _ => 500
        };
        context.Result = new ObjectResult(new { error = new { message = context.Exception.Message } }) { StatusCode = statusCode };
    }
}
