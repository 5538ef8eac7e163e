/*
 * Event payloads that carry a record's Id, an optional tenant and its detail Ids; Details starts
 * as an empty list.
 */
namespace Zalvotia.Ics.Blend.Records.Etos;

public class BlendRecordEto
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public List<BlendDetailEto> Details { get; set; } = [];
}

public class BlendDetailEto
{
    public Guid Id { get; set; }
}
