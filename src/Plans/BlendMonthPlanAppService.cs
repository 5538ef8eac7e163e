/*
 * Exposes CRUD operations on monthly plan entities, each guarded by a permission policy, plus two
 * read endpoints. GetLastAsync returns the plan with the latest Monthly value. GetReportListAsync
 * builds on it: each client group becomes one report row whose planned value comes from that
 * plan's extra property named by the group code. Actual output is summed from records joined to
 * clients by DeviceNo, over a year window and a month window, both starting on the 25th.
 */
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Plans.Dtos;
using Zalvotia.Ics.Blend.Records;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Threading;

namespace Zalvotia.Ics.Blend.Plans;

public class BlendMonthPlanAppService : CrudAppService<
            BlendMonthPlan, //The BlendMonthPlan entity
            BlendMonthPlanDto, //Used to show BlendMonthPlans
            Guid, //Primary key of the BlendMonthPlan entity
            BlendMonthPlanGetListInput, //Used for paging/sorting
            CreateBlendMonthPlanDto, //Used to create BlendMonthPlans
            UpdateBlendMonthPlanDto> //Used to update BlendMonthPlans
        , IBlendMonthPlanAppService //implement the IBlendMonthPlanAppService
{
    /// <summary>
    /// Resolved lazily and used only by the report, so plain CRUD calls never resolve them.
    /// </summary>
    protected IBlendClientRepository ClientRepository => LazyServiceProvider.LazyGetRequiredService<IBlendClientRepository>();
    protected IBlendClientGroupRepository GroupRepository => LazyServiceProvider.LazyGetRequiredService<IBlendClientGroupRepository>();
    protected IBlendRecordRepository RecordRepository => LazyServiceProvider.LazyGetRequiredService<IBlendRecordRepository>();


    /// <summary>
    /// Single-item reads and list reads share one policy, while create, update and delete each have
    /// their own.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Blend.BlendMonthPlan";
    protected override string GetListPolicyName { get; set; } = "Blend.BlendMonthPlan";
    protected override string CreatePolicyName { get; set; } = "Blend.BlendMonthPlan.Create";
    protected override string UpdatePolicyName { get; set; } = "Blend.BlendMonthPlan.Update";
    protected override string DeletePolicyName { get; set; } = "Blend.BlendMonthPlan.Delete";

    public BlendMonthPlanAppService(IBlendMonthPlanRepository repository)
        : base(repository)
    {

    }

    protected override async Task<IQueryable<BlendMonthPlan>> CreateFilteredQueryAsync(BlendMonthPlanGetListInput input)
    {
        return await base.CreateFilteredQueryAsync(input);
    }

    /// <summary>
    /// Maps entities one at a time in their given order, so the DTOs keep the query's paging and
    /// sorting.
    /// </summary>
    protected override async Task<List<BlendMonthPlanDto>> MapToGetListOutputDtosAsync(List<BlendMonthPlan> entities)
    {
        List<BlendMonthPlanDto> dtos = new List<BlendMonthPlanDto>();

        foreach (var item in entities)
        {
            BlendMonthPlanDto dto = await MapToGetListOutputDtoAsync(item);
            dtos.Add(dto);
        }
        return dtos;
    }

    /// <summary>
    /// Never returns null: with no plans stored, it yields a DTO whose Value is 0 and whose other
    /// fields keep their defaults.
    /// </summary>
    public virtual async Task<BlendMonthPlanDto> GetLastAsync()
    {
        await CheckPolicyAsync(GetPolicyName);
        var queryable = await ReadOnlyRepository.GetQueryableAsync();
        var query = queryable.OrderByDescending(_ => _.Monthly);
        var entity = await AsyncExecuter
           .FirstOrDefaultAsync(query);
        if (entity == null)
        {
            return new BlendMonthPlanDto() { Value = 0 };
        }
        return ObjectMapper.Map<BlendMonthPlan, BlendMonthPlanDto>(entity);
    }

    /// <summary>
    /// Its only permission check is the one inside GetLastAsync.
    /// </summary>
    public virtual async Task<ListResultDto<BlendMonthPlanReportDto>> GetReportListAsync()
    {
        var lastPlanDto = await GetLastAsync();
        var groupList = await GroupRepository.GetListAsync();
        var dtos = groupList.Select(group => new BlendMonthPlanReportDto()
        {
            GroupId = group.Id,
            GroupName = group.Name,
            Monthly = lastPlanDto.Monthly,
            PlanValue = lastPlanDto.HasProperty(group.Code) ? lastPlanDto.GetProperty(group.Code, 0d) : 0d,
            MonthlyValue = 0,
            YearlyValue = 0,
        }).ToList();

        var qR = await RecordRepository.GetQueryableAsync();
        var qC = await ClientRepository.GetQueryableAsync();


        // An inner join, so records with no client of the same DeviceNo are left out of both sums.
        var queryable = qR
            .Join(qC, R => R.DeviceNo, C => C.DeviceNo, (R, C) => new { R, C });

        var yearStartTime = DateTime.Today.AddYears(-1);
        // The year window always begins on December 25 of the previous calendar year.
        yearStartTime = new DateTime(yearStartTime.Year, 12, 25);
        // Up to and including the 25th, the month window starts on the previous month's 25th. On
        // the 10th of March it starts on the 25th of February, and on the 26th of March it starts
        // on the 25th of March.
        var monthStartTime = DateTime.Today.Day <= 25
            ? DateTime.Today.AddMonths(-1) : DateTime.Today;
        monthStartTime = new DateTime(monthStartTime.Year, monthStartTime.Month, 25);

        foreach (var dto in dtos)
        {
            // Each window is open-ended: records from its start onward are counted, with no upper
            // bound.
            var yearQuery = queryable.Where(h =>
                h.C.GroupId == dto.GroupId
                && h.R.ProdTimE >= yearStartTime)
                .Select(h => (double)h.R.ProdMete);
            dto.YearlyValue = await AsyncExecuter.SumAsync(yearQuery);

            var monthQuery = queryable.Where(h =>
                h.C.GroupId == dto.GroupId
                && h.R.ProdTimE >= monthStartTime)
                .Select(h => (double)h.R.ProdMete);
            dto.MonthlyValue = await AsyncExecuter.SumAsync(monthQuery);
        }

        return new ListResultDto<BlendMonthPlanReportDto>(dtos);

    }
}
