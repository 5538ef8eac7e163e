/*
 * Declares two ABP modules: the domain module adds ASP.NET Core localization services when the
 * module system configures services, and the contracts module declares nothing of its own.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Blend;

public class BlendDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddLocalization();
    }
}

public class BlendApplicationContractsModule : AbpModule;
