/*
 * Models a monthly plan value with a Guid key and an extra-properties dictionary that the
 * DbContext stores as JSON, along with its repository and application service contracts.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Blend.Plans;

public class BlendMonthPlan : Entity<Guid>, IHasExtraProperties
{
    public DateTime Monthly { get; set; }
    public double Value { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public interface IBlendMonthPlanRepository : IRepository<BlendMonthPlan, Guid>;

public interface IBlendMonthPlanAppService : IApplicationService;
