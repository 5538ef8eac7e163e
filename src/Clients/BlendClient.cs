/*
 * Models a blend client that has a Guid key, a device number and an optional group link. Its three
 * numeric values live in the extra-properties dictionary rather than in fields of their own. A
 * separate client group entity has a code, a name and a remark. The repository contracts add a
 * lookup by device number and a query for the list of all device numbers.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Blend.Clients;

public class BlendClient : Entity<Guid>, IHasExtraProperties
{
    public string? Name { get; set; }
    public string DeviceNo { get; set; } = "";
    public Guid? GroupId { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();

    /// <summary>
    /// ValueC, ValueZ and ValueG read and write the ExtraProperties entry named after them, so they
    /// are saved together with that dictionary; an entry that was never set reads as 0.
    /// </summary>
    public double ValueC { get => this.GetProperty<double>(nameof(ValueC)); set => this.SetProperty(nameof(ValueC), value); }
    public double ValueZ { get => this.GetProperty<double>(nameof(ValueZ)); set => this.SetProperty(nameof(ValueZ), value); }
    public double ValueG { get => this.GetProperty<double>(nameof(ValueG)); set => this.SetProperty(nameof(ValueG), value); }
}

public class BlendClientGroup : Entity<Guid>
{
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? Remark { get; set; }
}

public interface IBlendClientRepository : IRepository<BlendClient, Guid>
{
    Task<BlendClient?> GetAsync(string deviceNo);
    Task<string[]> GetClientCodeArray();
}

public interface IBlendClientGroupRepository : IRepository<BlendClientGroup, Guid>;

public interface IBlendClientAppService : IApplicationService;

public interface IBlendClientGroupAppService : IApplicationService;
