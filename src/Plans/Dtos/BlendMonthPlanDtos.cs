/*
 * Defines plan DTOs that copy Monthly, Value and ExtraProperties, with the update input sharing
 * the create shape. A report row pairs a client group with a plan value and monthly and yearly
 * values.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;

namespace Zalvotia.Ics.Blend.Plans.Dtos;

public class BlendMonthPlanDto : EntityDto<Guid>, IHasExtraProperties
{
    public DateTime Monthly { get; set; }
    public double Value { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class CreateBlendMonthPlanDto
{
    public DateTime Monthly { get; set; }
    public double Value { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}

public class UpdateBlendMonthPlanDto : CreateBlendMonthPlanDto;

/// <summary>
/// Adds nothing to the paging and sorting request, so a list request takes only skip count, maximum
/// count and sorting.
/// </summary>
public class BlendMonthPlanGetListInput : PagedAndSortedResultRequestDto;

public class BlendMonthPlanReportDto
{
    public Guid GroupId { get; set; }
    public string? GroupName { get; set; }
    public DateTime Monthly { get; set; }
    public double PlanValue { get; set; }
    public double MonthlyValue { get; set; }
    public double YearlyValue { get; set; }
}
