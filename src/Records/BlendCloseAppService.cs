/*
 * Manages close entries for blend records. Creating a close first finds the record by SrcId and
 * DeviceNo and marks it closed if it is still open. It then inserts a close entry, or overwrites
 * the existing entry that has the same record and close type instead of adding a second one.
 * Listing returns all close entries for one record.
 */
using Zalvotia.Ics.Blend.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Blend.Records;

public class BlendCloseAppService : CrudAppService<BlendClose, BlendCloseDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateBlendCloseDto, CreateUpdateBlendCloseDto>, IBlendCloseAppService
{
    /// <summary>
    /// Reading needs Blend.BlendRecord, while create, update and delete need
    /// Blend.BlendRecord.Close.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Blend.BlendRecord";
    protected override string GetListPolicyName { get; set; } = "Blend.BlendRecord";
    protected override string CreatePolicyName { get; set; } = "Blend.BlendRecord.Close";
    protected override string UpdatePolicyName { get; set; } = "Blend.BlendRecord.Close";
    protected override string DeletePolicyName { get; set; } = "Blend.BlendRecord.Close";

    private readonly IBlendCloseRepository _repository;
    private readonly IBlendRecordRepository _recordRepository;

    public BlendCloseAppService(IBlendCloseRepository repository, IBlendRecordRepository recordRepository) : base(repository)
    {
        _repository = repository;
        _recordRepository = recordRepository;
    }

    public override async Task<BlendCloseDto> CreateAsync(CreateUpdateBlendCloseDto input)
    {
        //验证存在
        var query = await _recordRepository.GetQueryableAsync();
        // Takes the first record that matches both SrcId and DeviceNo. If none matches, the create
        // throws before anything is changed.
        var record = await _recordRepository.AsyncExecuter.FirstOrDefaultAsync(query.Where(x => x.SrcId == input.SrcId && x.DeviceNo == input.DeviceNo));
        if (record == null)
        {
            throw new Exception($"SrcId={input.SrcId}不存在");
        }

        //未关闭修改关闭状态
        if (!record.IsClosed)
        {
            record.IsClosed = true;
            await _recordRepository.UpdateAsync(record);
        }

        // RecordId and ServerTime are set on the input before the lookup and the base call. This
        // way both end up in the stored entity, whether it is created or updated.
        input.RecordId = record.Id;
        input.ServerTime = DateTime.Now;
        var closeQuery = await _repository.GetQueryableAsync();

        BlendClose? entity = await _repository.AsyncExecuter.FirstOrDefaultAsync(closeQuery.Where(x => x.RecordId == input.RecordId && x.CloseType == input.CloseType));
        if (entity == null)
        {
            return await base.CreateAsync(input);
        }
        else
        {
            // Overwrites the existing entry by mapping the input onto it, and keeps its Id.
            return await base.UpdateAsync(entity.Id, input);
        }
    }
    [Authorize("Blend.BlendRecord")]
    public async virtual Task<List<BlendCloseDto>> GetAllListAsync(Guid recordId)
    {
        var query = await _repository.GetQueryableAsync();
        var entities = await _repository.AsyncExecuter.ToListAsync(query.Where(x => x.RecordId == recordId));
        return await MapToGetListOutputDtosAsync(entities);
    }
}
