/*
 * Base application service that sets BlendResource for localization and this application module's
 * context for object mapping.
 */
using Zalvotia.Ics.Blend.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Blend;

public abstract class BlendAppService : ApplicationService
{
    protected BlendAppService()
    {
        LocalizationResource = typeof(BlendResource);
        ObjectMapperContext = typeof(BlendApplicationModule);
    }
}
