/*
 * Maps the blend entities to EF Core and supplies the repository implementations. The
 * ExtraProperties of plans and clients are converted with System.Text.Json into a single string
 * column. The client's ValueC, ValueZ and ValueG are excluded as columns because they are views
 * over that dictionary. Each repository is a transient EF Core repository over this context; the
 * client repository adds two device-number queries.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Plans;
using Zalvotia.Ics.Blend.Records;

namespace Zalvotia.Ics.Blend.EntityFrameworkCore;

public class BlendDbContext(DbContextOptions<BlendDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<BlendClientGroup>();
        modelBuilder.Entity<BlendRecord>();
        modelBuilder.Entity<BlendDetail>();
        modelBuilder.Entity<BlendClose>();
        ExtraPropertiesAsJson(modelBuilder.Entity<BlendMonthPlan>());
        // Ignore is needed because these properties have public getters and setters, so EF Core
        // would otherwise map them as separate columns beside the JSON copy.
        ExtraPropertiesAsJson(modelBuilder.Entity<BlendClient>()).Ignore(x => x.ValueC).Ignore(x => x.ValueZ).Ignore(x => x.ValueG);
    }

    private static EntityTypeBuilder<TEntity> ExtraPropertiesAsJson<TEntity>(EntityTypeBuilder<TEntity> builder)
        where TEntity : class, IHasExtraProperties
    {
        // When read back, each dictionary value comes out as a JsonElement, which GetProperty then
        // converts; for example, a stored {"ValueC":1.5} gives ValueC 1.5.
        builder.Property(x => x.ExtraProperties).HasConversion(
            x => JsonSerializer.Serialize(x, JsonSerializerOptions.Default),
            x => JsonSerializer.Deserialize<ExtraPropertyDictionary>(x, JsonSerializerOptions.Default)!);
        return builder;
    }
}

public class EfCoreBlendClientRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendClient, Guid>(dbContext), IBlendClientRepository, ITransientDependency
{
    /// <summary>
    /// Returns the first client whose DeviceNo matches exactly, or null if none does; no ordering
    /// is applied, so when several clients share a device number any one of them may be returned.
    /// </summary>
    public Task<BlendClient?> GetAsync(string deviceNo) => DbContext.Set<BlendClient>().FirstOrDefaultAsync(x => x.DeviceNo == deviceNo);

    /// <summary>
    /// Projects only DeviceNo, so the database returns one string per client, including duplicates
    /// and empty strings, in no fixed order.
    /// </summary>
    public Task<string[]> GetClientCodeArray() => DbContext.Set<BlendClient>().Select(x => x.DeviceNo).ToArrayAsync();
}

public class EfCoreBlendClientGroupRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendClientGroup, Guid>(dbContext), IBlendClientGroupRepository, ITransientDependency;

public class EfCoreBlendMonthPlanRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendMonthPlan, Guid>(dbContext), IBlendMonthPlanRepository, ITransientDependency;

public class EfCoreBlendRecordRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendRecord, Guid>(dbContext), IBlendRecordRepository, ITransientDependency;

public class EfCoreBlendDetailRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendDetail, Guid>(dbContext), IBlendDetailRepository, ITransientDependency;

public class EfCoreBlendCloseRepository(BlendDbContext dbContext)
    : EfCoreRepository<BlendDbContext, BlendClose, Guid>(dbContext), IBlendCloseRepository, ITransientDependency;
