/*
 * Registers the AutoMapper object mapper for this module and loads every profile in its assembly.
 * Validation is on, so a profile that leaves destination members unmapped fails configuration
 * validation instead of passing silently.
 */
using Zalvotia.Ics.MessageNumber;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Blend;

[DependsOn(
    typeof(BlendDomainModule),
    typeof(BlendApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)
)]
[DependsOn(typeof(MessageNumberDomainSharedModule))]
public class BlendApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<BlendApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<BlendApplicationModule>(validate: true);
        });
    }
}
