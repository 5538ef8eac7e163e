// Stand-in for the ABP package Volo.Abp.AutoMapper: the object mapper is AutoMapper's IMapper, built from the added maps.
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Data;
using Volo.Abp.Modularity;

namespace Volo.Abp.AutoMapper;

public class AbpAutoMapperModule : AbpModule
{
    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        context.ServiceProvider.GetRequiredService<IMapper>();
    }
}

public class AbpAutoMapperOptions
{
    public List<Assembly> Assemblies { get; } = [];
    public bool Validate { get; set; }

    public void AddMaps<TModule>(bool validate = false)
    {
        Assemblies.Add(typeof(TModule).Assembly);
        // Any call with validate set turns on validation of the whole configuration in this stub,
        // whereas ABP validates only the profiles from assemblies added with validate.
        Validate |= validate;
    }
}

public static class AbpAutoMapperServiceCollectionExtensions
{
    public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
        services.AddSingleton<IMapper>(provider =>
        {
            var options = provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
            var configuration = new MapperConfiguration(expression =>
            {
                expression.AddMaps(options.Assemblies);
                // Extra properties are handed on as they are, not copied into the destination's dictionary.
                expression.CreateMap<ExtraPropertyDictionary, ExtraPropertyDictionary>().ConvertUsing(source => source);
            });
            if (options.Validate)
            {
                configuration.AssertConfigurationIsValid();
            }
            return configuration.CreateMapper();
        });
}
