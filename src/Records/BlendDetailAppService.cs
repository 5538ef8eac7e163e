/*
 * Exposes blend detail rows read-only: the ABP base class serves single and paged lookups, and
 * GetAllListAsync returns every detail of one record, ordered by material, as DTOs. Both base
 * lookups and the custom method require the same "Blend.BlendRecord" policy.
 */
using AutoMapper;
using AutoMapper.Internal.Mappers;
using Zalvotia.Ics.Blend.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Blend.Records
{
    public class BlendDetailAppService :
        ReadOnlyAppService<BlendDetail, BlendDetailDto, Guid, PagedAndSortedResultRequestDto>, IBlendDetailAppService
    {
        private readonly IBlendDetailRepository _repository;

        protected override string GetPolicyName { get; set; } = "Blend.BlendRecord";
        protected override string GetListPolicyName { get; set; } = "Blend.BlendRecord";

        public BlendDetailAppService(IBlendDetailRepository repository) : base(repository)
        {
            _repository = repository;
        }

        [Authorize("Blend.BlendRecord")]
        public virtual async Task<List<BlendDetailDto>> GetAllListAsync(Guid recordId)
        {
            var query = await _repository.GetQueryableAsync();
            // Runs the filtered, sorted query asynchronously; an unknown recordId yields an empty
            // list, not an error.
            var list = await _repository.AsyncExecuter.ToListAsync(
                query.Where(x => x.RecordId == recordId).OrderBy(x => x.Material));
            return ObjectMapper.Map<List<BlendDetail>, List<BlendDetailDto>>(list);
        }

        private double FormatFloat1(double v)
        {
            // Convert.ToInt32 rounds half to even, so 1.25 becomes 12.5, then 12, then 1.2; values
            // beyond about ±214 million overflow and throw.
            return Convert.ToInt32(v*10)/10.00;
        }
    }
}
