// Stand-in for the ABP package Volo.Abp.EntityFrameworkCore: a generic repository over a DbContext.
// There is no unit of work here, so every write is saved at once.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Volo.Abp.EntityFrameworkCore;

public abstract class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext) : IRepository<TEntity, TKey>
    where TDbContext : DbContext where TEntity : Entity<TKey>
{
    protected TDbContext DbContext { get; } = dbContext;
    public AsyncQueryableExecuter AsyncExecuter { get; } = new();

    public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbContext.Set<TEntity>());
    public Task<IQueryable<TEntity>> WithDetailsAsync() => GetQueryableAsync();
    public Task<List<TEntity>> GetListAsync() => DbContext.Set<TEntity>().ToListAsync();
    public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => DbContext.Set<TEntity>().Where(predicate).ToListAsync();

    public async Task<TEntity> GetAsync(TKey id) =>
        await DbContext.Set<TEntity>().FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

    /// <summary>
    /// autoSave is ignored here and in the update and delete methods. In ABP, false leaves the save
    /// to the surrounding unit of work instead of saving at once.
    /// </summary>
    public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
    {
        DbContext.Add(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
    {
        DbContext.Update(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    public async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
    {
        DbContext.UpdateRange(entities);
        await DbContext.SaveChangesAsync();
    }

    public async Task DeleteAsync(TKey id, bool autoSave = false)
    {
        DbContext.Remove(await GetAsync(id));
        await DbContext.SaveChangesAsync();
    }
}
