/*
 * Models a production record from a device, together with its per-material detail rows and its
 * close entries, both linked to it by RecordId. A record and each of its details carry their own
 * BlendRecordState. The record also holds closing fields (time, closer, reason, treatment and
 * result), which stay null until they are set. Repository and application service contracts are
 * declared for all three.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Blend.Enums;

namespace Zalvotia.Ics.Blend.Records;

public class BlendRecord : Entity<Guid>
{
    public string SrcId { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public DateTime ProdTimE { get; set; }
    /// <summary>
    /// ProdMete is a float, so it keeps about seven significant digits, unlike the double amounts
    /// on the details.
    /// </summary>
    public float ProdMete { get; set; }
    public BlendRecordState State { get; set; }
    public bool IsQualified { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string? CloserName { get; set; }
    public string? ProblemReason { get; set; }
    public string? TreatmentMethod { get; set; }
    public string? ProcessingResults { get; set; }
    public string BetLev { get; set; } = "";
    public string Recipe { get; set; } = "";
    public string ConsPos { get; set; } = "";
    public string Cement { get; set; } = "";
    public string ProjName { get; set; } = "";
}

public class BlendDetail : Entity<Guid>
{
    /// <summary>
    /// RecordId is a plain Guid with no navigation property and no foreign key configured in the
    /// DbContext, so nothing here checks that the record exists.
    /// </summary>
    public Guid RecordId { get; set; }
    public string Material { get; set; } = "";
    public string MaterialType { get; set; } = "";
    public double PlanAmnt { get; set; }
    public double FactAmnt { get; set; }
    public double Ratio { get; set; }
    public double Ratio1 { get; set; }
    public double Ratio2 { get; set; }
    public double Ratio3 { get; set; }
    public BlendRecordState State { get; set; }
}

public class BlendClose : Entity<Guid>
{
    public Guid RecordId { get; set; }
    public string SrcId { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public int CloseType { get; set; }
    public DateTime ServerTime { get; set; }
}

public interface IBlendRecordRepository : IRepository<BlendRecord, Guid>;

public interface IBlendDetailRepository : IRepository<BlendDetail, Guid>;

public interface IBlendCloseRepository : IRepository<BlendClose, Guid>;

public interface IBlendRecordAppService : IApplicationService;

public interface IBlendDetailAppService : IApplicationService;

public interface IBlendCloseAppService : IApplicationService;
