/*
 * Defines record, detail and close DTOs for the application layer. The record DTO mirrors the
 * entity and adds a ClientName that the entity lacks. The list input carries a device, a date
 * range, a time range, a closed flag, an alert switch, a state and text fields. The close input
 * carries the closing fields, and two report rows hold daily counts and time-stamped production
 * values.
 */
using Volo.Abp.Application.Dtos;
using Zalvotia.Ics.Blend.Enums;

namespace Zalvotia.Ics.Blend.Records.Dtos;

public class BlendRecordDto : EntityDto<Guid>
{
    public string? SrcId { get; set; }
    public string? DeviceNo { get; set; }
    /// <summary>
    /// BlendRecord has no ClientName, so mapping from the entity alone leaves this null.
    /// </summary>
    public string? ClientName { get; set; }
    public DateTime ProdTimE { get; set; }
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
    public string? BetLev { get; set; }
    public string? Recipe { get; set; }
    public string? ConsPos { get; set; }
    public string? Cement { get; set; }
    public string? ProjName { get; set; }
}

public class BlendRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
{
    public string? DeviceNo { get; set; }
    /// <summary>
    /// BeginDate and EndDate are not nullable, so an omitted value binds as DateTime.MinValue,
    /// while the nullable StartTime and EndTime stay null when omitted.
    /// </summary>
    public DateTime BeginDate { get; set; }
    public DateTime EndDate { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool? IsClosed { get; set; }
    public bool OnlyAlert { get; set; }
    /// <summary>
    /// State and IsClosed stay null when omitted, while OnlyAlert defaults to false.
    /// </summary>
    public BlendRecordState? State { get; set; }
    public string? BetLev { get; set; }
    public string? Recipe { get; set; }
    public string? ConsPos { get; set; }
    public string? Cement { get; set; }
    public string? ProjName { get; set; }
}

public class CloseBlendRecordDto
{
    /// <summary>
    /// This input has no CloserId or CloserName, so it cannot set them.
    /// </summary>
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public string? ProblemReason { get; set; }
    public string? TreatmentMethod { get; set; }
    public string? ProcessingResults { get; set; }
}

public class BlendCountReportDto
{
    public DateTime Day { get; set; }
    public int QualifiedCount { get; set; }
    public int UnQualifiedCount { get; set; }
    public int Count { get; set; }
}

public class BlendProdMeteReportDto
{
    public DateTime Time { get; set; }
    public float Value { get; set; }
}

public class BlendDetailDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public string? Material { get; set; }
    public string? MaterialType { get; set; }
    public double PlanAmnt { get; set; }
    public double FactAmnt { get; set; }
    public double Ratio { get; set; }
    public double Ratio1 { get; set; }
    public double Ratio2 { get; set; }
    public double Ratio3 { get; set; }
    public BlendRecordState State { get; set; }
}

public class BlendCloseDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public string? SrcId { get; set; }
    public string? DeviceNo { get; set; }
    public int CloseType { get; set; }
    public DateTime ServerTime { get; set; }
}

public class CreateUpdateBlendCloseDto
{
    public Guid RecordId { get; set; }
    public string SrcId { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public int CloseType { get; set; }
    public DateTime ServerTime { get; set; }
}
