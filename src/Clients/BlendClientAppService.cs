/*
 * ABP CRUD application service for BlendClient entities: the base class supplies get, create,
 * update and delete, each gated by the permission names overridden below. Paged listing reads
 * through the repository's details-including query, counts it, and only sorts, pages and maps when
 * rows exist; a second method returns every client unpaged under the same list permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Blend.Clients.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Blend.Clients;

public class BlendClientAppService : CrudAppService<BlendClient, BlendClientDto,Guid,
    PagedAndSortedResultRequestDto,CreateUpdateBlendClientDto,CreateUpdateBlendClientDto>,IBlendClientAppService
{
    private readonly IBlendClientRepository _repository;
    protected override string GetPolicyName { get; set; } = "Blend.BlendClient";
    protected override string GetListPolicyName { get; set; } = "Blend.BlendClient";
    protected override string CreatePolicyName { get; set; } = "Blend.BlendClient.Create";
    protected override string UpdatePolicyName { get; set; } = "Blend.BlendClient.Update";
    protected override string DeletePolicyName { get; set; } = "Blend.BlendClient.Delete";
    public BlendClientAppService(IBlendClientRepository repository) : base(repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// The paging input is not used for filtering, so every paged request starts from all clients
    /// with their details included.
    /// </summary>
    protected override async Task<IQueryable<BlendClient>> CreateFilteredQueryAsync(PagedAndSortedResultRequestDto input)
    {
        return await Repository.WithDetailsAsync();
    }

    public override async Task<PagedResultDto<BlendClientDto>> GetListAsync(PagedAndSortedResultRequestDto input)
    {
        await CheckGetListPolicyAsync();

        var query = await CreateFilteredQueryAsync(input);

        var totalCount = await AsyncExecuter.CountAsync(query);

        List<BlendClient> entities = new List<BlendClient>();
        List<BlendClientDto> dtos = new List<BlendClientDto>();
        
        // With a zero count, sorting, paging and the row query are skipped, and the result carries
        // total 0 and an empty list.
        if (totalCount > 0)
        {
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);

            entities = await AsyncExecuter.ToListAsync(query);
            dtos=await MapToGetListOutputDtosAsync(entities);
        }

        return new PagedResultDto<BlendClientDto>(
            totalCount,
            dtos
        );
    }
    /// <summary>
    /// No paging or sorting applies here, and entities come from the repository's GetListAsync
    /// rather than from the details query used by the paged listing.
    /// </summary>
    public virtual async Task<ListResultDto<BlendClientDto>> GetAllListAsync()
    {
        await CheckGetListPolicyAsync();
        var entities = await _repository.GetListAsync();
        return new ListResultDto<BlendClientDto>(
            await MapToGetListOutputDtosAsync(entities)
        );
    }

   
}
