// Stand-in for the ABP package Volo.Abp.Ddd.Domain: entities, repositories and the async query executer.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;
    }

    public class EntityNotFoundException(Type entityType, object? id)
        : AbpException($"{entityType.Name} {id} was not found.");
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IReadOnlyRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        AsyncQueryableExecuter AsyncExecuter { get; }
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<IQueryable<TEntity>> WithDetailsAsync();
        Task<List<TEntity>> GetListAsync();
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> GetAsync(TKey id);
    }

    public interface IRepository<TEntity, TKey> : IReadOnlyRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
        Task DeleteAsync(TKey id, bool autoSave = false);
    }

    public class AsyncQueryableExecuter
    {
        /// <summary>
        /// These methods call EF Core's async operators directly, which throw for a queryable that
        /// does not come from EF Core; ABP's executer falls back to synchronous LINQ when no async
        /// provider matches.
        /// </summary>
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => queryable.CountAsync();
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => queryable.ToListAsync();
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => queryable.FirstOrDefaultAsync();
        public Task<double> SumAsync(IQueryable<double> queryable) => queryable.SumAsync();
        public Task<float> SumAsync(IQueryable<float> queryable) => queryable.SumAsync();
    }
}
