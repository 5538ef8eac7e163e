/*
 * Exposes blend production records as a read-only application service: filtered, paged lists and
 * single records, a batch status recalculation, closing a record, and two daily reports. The base
 * class runs the list path as CreateFilteredQueryAsync, then sorting and paging, then
 * MapToGetListOutputDtosAsync, and runs the single-record path through MapToGetOutputDtoAsync.
 * Both mapping overrides fill ClientName by matching DeviceNo against blend clients. The list
 * filter and both reports apply the same rule: without the Blend.ViewAlert permission, only
 * records in state Wight are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Enums;
using Zalvotia.Ics.Blend.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Users;

namespace Zalvotia.Ics.Blend.Records;

/// <summary>
/// Only reads go through the base class; changes happen in RecalculateBatchAsync and CloseAsync,
/// which write through the repositories directly.
/// </summary>
public class BlendRecordAppService : ReadOnlyAppService<BlendRecord, BlendRecordDto,Guid, BlendRecordPagedAndSortedResultRequestDto>,IBlendRecordAppService
{

    private readonly IBlendRecordRepository _repository;
    private readonly IBlendClientRepository _clientRepository;
    private readonly IBlendDetailRepository _detailRepository;
    
    /// <summary>
    /// Single reads and lists are checked against the same policy name, so one grant covers both.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Blend.BlendRecord";

    protected override string GetListPolicyName { get; set; } = "Blend.BlendRecord";
    
    
    /// <summary>
    /// The record repository goes to the base class for the standard queries and is also kept here
    /// as its own interface for the batch and close operations.
    /// </summary>
    public BlendRecordAppService(IBlendRecordRepository repository,
                                IBlendClientRepository clientRepository,
                                IBlendDetailRepository  detailRepository) : base(repository)
    {
        _repository = repository;
        _clientRepository = clientRepository;
        _detailRepository = detailRepository;
    }


    protected override async Task<IQueryable<BlendRecord>> CreateFilteredQueryAsync(BlendRecordPagedAndSortedResultRequestDto input)
    {
       var query = await base.CreateFilteredQueryAsync(input);

       // This permission check runs before any input filter, so OnlyAlert or State cannot bring
       // back non-Wight records for a caller without the permission.
       bool isAllowed = await AuthorizationService.IsGrantedAsync("Blend.ViewAlert");
       
       if (!isAllowed)
       {
           query = query.Where(x => x.State == BlendRecordState.Wight);
       }
       
       //过滤条件
       return query.WhereIf(!string.IsNullOrWhiteSpace(input.DeviceNo),x=>x.DeviceNo==input.DeviceNo)
                   .WhereIf(input.BeginDate>DateTime.MinValue,x=>x.ProdTimE>=input.BeginDate)
                   .WhereIf(input.EndDate>DateTime.MinValue,x=>x.ProdTimE<input.EndDate.AddDays(1))
                   .WhereIf(input.StartTime.HasValue,x=>x.ProdTimE>=input.StartTime.Value)
                   .WhereIf(input.EndTime.HasValue,x=>x.ProdTimE<input.EndTime.Value)       //日期
                   .WhereIf(input.IsClosed.HasValue,x=>x.IsClosed==input.IsClosed.Value)     //已关闭
                   .WhereIf(input.OnlyAlert,x=>x.State!=BlendRecordState.Wight)                                 //报警
                   .WhereIf(input.State.HasValue,x=>x.State==input.State)                   //状态  
                   .WhereIf(!string.IsNullOrEmpty(input.BetLev),x=>x.BetLev==input.BetLev)  //标号
                   .WhereIf(!string.IsNullOrEmpty(input.Recipe),x=>x.Recipe.Contains(input.Recipe))  //配方
                   .WhereIf(!string.IsNullOrEmpty(input.ConsPos),x=>x.ConsPos.Contains(input.ConsPos))  //生产队
                   .WhereIf(!string.IsNullOrEmpty(input.Cement),x=>x.Cement.Contains(input.Cement))  //水泥生产线编号
                   .WhereIf(!string.IsNullOrEmpty(input.ProjName),x=>x.ProjName.Contains(input.ProjName))  //工程名称
            ;
    }

    protected override async Task<List<BlendRecordDto>> MapToGetListOutputDtosAsync(List<BlendRecord> entities)
    {
       var dtos = ObjectMapper.Map<List<BlendRecord>, List<BlendRecordDto>>(entities);

       // All clients are loaded once per page rather than once per row; rows with no matching
       // DeviceNo keep whatever ClientName the mapper produced.
       List<BlendClient> clients = await _clientRepository.GetListAsync();

       return dtos.Select(dto =>
       {
          
           var client = clients.FirstOrDefault(x => x.DeviceNo == dto.DeviceNo);

           if (client!=null)
           {
               dto.ClientName = client.Name;
           }
           return dto;
       }).ToList();
    }

    protected override async Task<BlendRecordDto> MapToGetOutputDtoAsync(BlendRecord entity)
    {
       var dto = ObjectMapper.Map<BlendRecord, BlendRecordDto>(entity);

       // Clients are looked up by device number here, not by Id, and a null result leaves
       // ClientName unset.
       var client = await _clientRepository.GetAsync(entity.DeviceNo);

       if (client!=null)
       {
           dto.ClientName = client.Name;
       }
       return dto;
    }

    
    /// <summary>
    /// 批量重新计算状态
    /// </summary>
    /// <param name="clientId"></param>
    /// <returns></returns>
    /// <exception cref="UserFriendlyException"></exception>
    [Authorize("Blend.BlendRecord.Recalculate")]
    public async Task<string> RecalculateBatchAsync(Guid clientId)
    {
        // A null client becomes a user-facing error naming the requested id.
        var client = await _clientRepository.GetAsync(clientId);
        
        if (client==null)
        {
            throw new UserFriendlyException($"设备不存在:{clientId}");
        }
        
        //先处理生产记录
        var records = await _repository.GetListAsync(_=>_.DeviceNo == client.DeviceNo);
        
        foreach (var record in records)
        {
            // Details are fetched with one query per record, so the cost grows with the number of
            // records on the device.
            var details = await _detailRepository.GetListAsync(_ => _.RecordId == record.Id);

            foreach (var detail in details)
            {
                BlendRecordStateHelper.Check(client, detail);
            }
            
            // The record check runs after the per-detail checks, so it receives the details as
            // they stand after those calls.
            BlendRecordStateHelper.Check(record, details);

            // Each record's details are saved inside the loop, but the records are saved together
            // after the loop, so a failure partway leaves saved details next to unsaved records.
            await _detailRepository.UpdateManyAsync(details, true);
        }
        
        //保存生产记录
        await _repository.UpdateManyAsync(records, true);
        
        return "OK";
    }

    
    /// <summary>
    /// 关闭
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [Authorize("Blend.BlendRecord.Close")]
    public virtual async Task<BlendRecordDto> CloseAsync(Guid id, CloseBlendRecordDto input)
    {
        var record = await _repository.GetAsync(id);
        
        record.IsClosed = input.IsClosed;
        record.CloseTime = input.CloseTime;
        // GetId requires an authenticated user with an id; the Authorize attribute on the method
        // requires a signed-in caller.
        record.CloserId = CurrentUser.GetId();
        // Falls back to UserName when the display name is null.
        record.CloserName = CurrentUser.Name ?? CurrentUser.UserName;
        record.ProblemReason = input.ProblemReason;
        record.TreatmentMethod = input.TreatmentMethod;
        record.ProcessingResults = input.ProcessingResults;

        record = await _repository.UpdateAsync(record);
        
        return await MapToGetListOutputDtoAsync(record);
    }

    public virtual async Task<List<BlendCountReportDto>> GetCountReportListAsync()
    {
        await CheckGetListPolicyAsync();

        // The report window runs from one month before today through tomorrow. Because the loop
        // uses <= endTime, when the previous month spans 30 days this gives 32 daily buckets:
        // today−30 through today+1.
        DateTime beginTime = DateTime.Today.AddMonths(-1);

        var endTime = DateTime.Today.AddDays(1);
        
        // Only records whose DeviceNo is in this array are counted, and the permission rule below
        // narrows them further.
        var deviceNos = await _clientRepository.GetClientCodeArray();
        
        var query = await _repository.GetQueryableAsync();

        query = query.Where(x => deviceNos.Contains(x.DeviceNo));
        
        bool isAllowed = await AuthorizationService.IsGrantedAsync("Blend.ViewAlert");
       
        if (!isAllowed)
        {
            query = query.Where(x => x.State == BlendRecordState.Wight);
        }
        
        List<BlendCountReportDto> res = new List<BlendCountReportDto>();

        var tempTime = beginTime;
        
        while (tempTime<= endTime)
        {
            // Each bucket is half-open, from midnight inclusive to the next midnight exclusive, so
            // no record falls into two days.
            var tempQuery = query.Where(x => x.ProdTimE>= tempTime && x.ProdTimE< tempTime.AddDays(1));

            // Qualified means state equal to Wight and unqualified means state greater than Wight,
            // so records with a lower state fall into neither count. Each day issues two count
            // queries.
            var item = new BlendCountReportDto()
            {
                Day = tempTime,
                QualifiedCount = await _clientRepository.AsyncExecuter.CountAsync(tempQuery.Where(x=>x.State==BlendRecordState.Wight)),
                UnQualifiedCount = await _clientRepository.AsyncExecuter.CountAsync(tempQuery.Where(x=>x.State>BlendRecordState.Wight))
            };
            
            // Count is the sum of the two counts, not a separate total, so it also leaves out
            // states below Wight.
            item.Count = item.QualifiedCount + item.UnQualifiedCount;
            
            res.Add(item);

            tempTime = tempTime.AddDays(1);
        }

        return res;

    }
    
    /// <summary>
    /// Uses the same window, device filter and permission rule as GetCountReportListAsync, but sums
    /// ProdMete per day instead of counting records.
    /// </summary>
    public virtual async Task<ListResultDto<BlendProdMeteReportDto>> GetProdMeteReportListAsync()
    {
        await CheckGetListPolicyAsync();

        DateTime beginTime = DateTime.Today.AddMonths(-1);

        var endTime = DateTime.Today.AddDays(1);
        
        var deviceNos = await _clientRepository.GetClientCodeArray();
        
        var query = await _repository.GetQueryableAsync();

        query = query.Where(x => deviceNos.Contains(x.DeviceNo));
        
        bool isAllowed = await AuthorizationService.IsGrantedAsync("Blend.ViewAlert");
       
        if (!isAllowed)
        {
            query = query.Where(x => x.State == BlendRecordState.Wight);
        }
        
        List<BlendProdMeteReportDto> dtos = new List<BlendProdMeteReportDto>();

        var tempTime = beginTime;
        
        while (tempTime<= endTime)
        {
            // Uses the same half-open daily bucket as the count report; the sum for each day is
            // computed by its own query.
            var tempQuery = query.Where(x => x.ProdTimE>= tempTime && x.ProdTimE< tempTime.AddDays(1));

            var item = new BlendProdMeteReportDto()
            {
                Time = tempTime,
                Value = await _clientRepository.AsyncExecuter.SumAsync(tempQuery.Select(_=>_.ProdMete))
            };

            dtos.Add(item);

            tempTime = tempTime.AddDays(1);
        }

        return new ListResultDto<BlendProdMeteReportDto>(dtos);
    }
}
