// Stand-in for the ABP package Volo.Abp.Ddd.Application: only the members that this module's services call.
using System.Linq.Dynamic.Core;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddConventionalRegistrar(new ApplicationServiceConventionalRegistrar());
        }
    }

    // Application services are created through this factory, so whoever resolves one gets its lazy provider set.
    public class ApplicationServiceConventionalRegistrar : DefaultConventionalRegistrar
    {
        public override void AddType(IServiceCollection services, Type type)
        {
            if (typeof(ApplicationService).IsAssignableFrom(type))
            {
                base.AddType(services, type);
            }
        }

        protected override ServiceLifetime? GetDefaultLifeTimeOrNull(Type type) => ServiceLifetime.Transient;

        protected override ServiceDescriptor CreateServiceDescriptor(Type implementationType, object? serviceKey,
            Type exposingServiceType, List<ServiceIdentifier> allExposingServiceTypes, ServiceLifetime lifeTime)
        {
            return ServiceDescriptor.Describe(exposingServiceType, provider =>
            {
                var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, implementationType);
                service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                return service;
            }, lifeTime);
        }
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; } = default!;
    }

    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }
        /// <summary>
        /// This stub checks neither a range nor a maximum on MaxResultCount, while ABP validates
        /// the value.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;
        public string? Sorting { get; set; }
    }

    public class ListResultDto<T>(IReadOnlyList<T> items)
    {
        public IReadOnlyList<T> Items { get; } = items;
    }

    public class PagedResultDto<T>(long totalCount, IReadOnlyList<T> items) : ListResultDto<T>(items)
    {
        public long TotalCount { get; } = totalCount;
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService;

    public abstract class ApplicationService : IApplicationService
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;
        protected Type? LocalizationResource { get; set; }
        protected Type? ObjectMapperContext { get; set; }
        /// <summary>
        /// ObjectMapper here is AutoMapper's IMapper resolved directly, whereas ABP's
        /// ApplicationService exposes its own IObjectMapper abstraction.
        /// </summary>
        protected IMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IMapper>();
        protected IAuthorizationService AuthorizationService => LazyServiceProvider.LazyGetRequiredService<IAuthorizationService>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        protected AsyncQueryableExecuter AsyncExecuter { get; } = new();

        protected async Task CheckPolicyAsync(string? policyName)
        {
            if (!string.IsNullOrEmpty(policyName))
            {
                await AuthorizationService.CheckAsync(policyName);
            }
        }
    }

    public abstract class ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(IReadOnlyRepository<TEntity, TKey> repository)
        : ApplicationService where TEntity : Entity<TKey>
    {
        protected IReadOnlyRepository<TEntity, TKey> ReadOnlyRepository { get; } = repository;
        protected virtual string? GetPolicyName { get; set; }
        protected virtual string? GetListPolicyName { get; set; }

        public virtual async Task<TEntityDto> GetAsync(TKey id)
        {
            await CheckPolicyAsync(GetPolicyName);
            return await MapToGetOutputDtoAsync(await ReadOnlyRepository.GetAsync(id));
        }

        public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
        {
            await CheckGetListPolicyAsync();
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = await AsyncExecuter.CountAsync(query);
            var entities = await AsyncExecuter.ToListAsync(ApplyPaging(ApplySorting(query, input), input));
            return new PagedResultDto<TEntityDto>(totalCount, await MapToGetListOutputDtosAsync(entities));
        }

        protected Task CheckGetListPolicyAsync() => CheckPolicyAsync(GetListPolicyName);

        protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => ReadOnlyRepository.GetQueryableAsync();

        /// <summary>
        /// When no Sorting is given, this stub leaves the query unordered, so paging follows the
        /// database's order; ABP's ReadOnlyAppService applies a default order instead.
        /// </summary>
        protected virtual IQueryable<TEntity> ApplySorting(IQueryable<TEntity> query, TGetListInput input) =>
            input is PagedAndSortedResultRequestDto { Sorting.Length: > 0 } sorted ? query.OrderBy(sorted.Sorting) : query;

        protected virtual IQueryable<TEntity> ApplyPaging(IQueryable<TEntity> query, TGetListInput input) =>
            input is PagedAndSortedResultRequestDto paged ? query.Skip(paged.SkipCount).Take(paged.MaxResultCount) : query;

        protected virtual Task<TEntityDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TEntityDto>(entity));

        protected virtual Task<TEntityDto> MapToGetListOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TEntityDto>(entity));

        protected virtual Task<List<TEntityDto>> MapToGetListOutputDtosAsync(List<TEntity> entities) =>
            Task.FromResult(ObjectMapper.Map<List<TEntity>, List<TEntityDto>>(entities));
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(IRepository<TEntity, TKey> repository)
        : ReadOnlyAppService<TEntity, TEntityDto, TKey, TGetListInput>(repository) where TEntity : Entity<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; } = repository;
        protected virtual string? CreatePolicyName { get; set; }
        protected virtual string? UpdatePolicyName { get; set; }
        protected virtual string? DeletePolicyName { get; set; }

        public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        {
            await CheckPolicyAsync(CreatePolicyName);
            // The stub inserts with autoSave left false, whereas ABP's CrudAppService passes
            // autoSave true.
            var entity = await Repository.InsertAsync(ObjectMapper.Map<TCreateInput, TEntity>(input));
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckPolicyAsync(UpdatePolicyName);
            var entity = await Repository.GetAsync(id);
            ObjectMapper.Map(input, entity);
            // Likewise, ABP updates with autoSave true, and the stub does not.
            return await MapToGetOutputDtoAsync(await Repository.UpdateAsync(entity));
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckPolicyAsync(DeletePolicyName);
            await Repository.DeleteAsync(id);
        }
    }
}
