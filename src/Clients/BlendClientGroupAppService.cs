/*
 * Exposes create, read, update, delete and listing of client groups through the inherited ABP CRUD
 * service, gated by the permission names set below. Paged listing narrows results by substring
 * match on Code and Name when those inputs are non-blank, and by exact match on Remark when it is
 * non-null. GetAllListAsync instead returns every group unfiltered and unpaged, under the same
 * list permission.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Blend.Clients.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Blend.Clients;

public class BlendClientGroupAppService : CrudAppService<
    BlendClientGroup,
    BlendClientGroupDto,
    Guid,
    BlendClientGroupGetListInput,
    CreateBlendClientGroupDto,
    UpdateBlendClientGroupDto>,
    IBlendClientGroupAppService
{
    // Policies
    protected override string? GetPolicyName { get; set; } = "Blend.BlendClientGroup";
    /// <summary>
    /// Listing shares the single-item read permission, so a user who may view one group may also
    /// list them.
    /// </summary>
    protected override string? GetListPolicyName { get; set; } = "Blend.BlendClientGroup";
    protected override string? CreatePolicyName { get; set; } = "Blend.BlendClientGroup.Create";
    protected override string? UpdatePolicyName { get; set; } = "Blend.BlendClientGroup.Update";
    protected override string? DeletePolicyName { get; set; } = "Blend.BlendClientGroup.Delete";

    // Inject the repository
    private readonly IBlendClientGroupRepository _repository;

    public BlendClientGroupAppService(IBlendClientGroupRepository repository)
        : base(repository)
    {
        _repository = repository;
    }

    // -------------------------------------------
    // CUSTOM FILTERING
    // -------------------------------------------
    protected override async Task<IQueryable<BlendClientGroup>> CreateFilteredQueryAsync(
        BlendClientGroupGetListInput input)
    {
        // Base query (uses CrudAppService method internally)
        var queryable = await base.CreateFilteredQueryAsync(input);

        // Custom filters
        return queryable
            .WhereIf(!string.IsNullOrWhiteSpace(input.Code),
                x => x.Code!.Contains(input.Code!))
            .WhereIf(!string.IsNullOrWhiteSpace(input.Name),
                x => x.Name!.Contains(input.Name!))
            .WhereIf(input.Remark != null,
                x => x.Remark == input.Remark);
    }


    // -------------------------------------------
    // CUSTOM GET ALL
    // -------------------------------------------
    public virtual async Task<ListResultDto<BlendClientGroupDto>> GetAllListAsync()
    {
        // Runs before querying so callers without the list permission are denied the unpaged list,
        // as they are for the inherited paged listing.
        await CheckGetListPolicyAsync();

        // No filter, sort or paging is applied here; an empty table yields an empty list.
        var list = await _repository.GetListAsync();

        return new ListResultDto<BlendClientGroupDto>(
            await MapToGetListOutputDtosAsync(list)
        );
    }
}
