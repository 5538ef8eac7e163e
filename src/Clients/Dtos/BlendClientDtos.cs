/*
 * Carries blend client and client group data across the application layer. The output DTOs expose
 * the entity's Guid Id, while the create and update inputs leave it out. The group list input adds
 * optional code, name and remark fields to the paging and sorting request.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Blend.Clients.Dtos;

public class BlendClientDto : EntityDto<Guid>
{
    public string? Name { get; set; }
    public string? DeviceNo { get; set; }
    public Guid? GroupId { get; set; }
    /// <summary>
    /// On the DTOs these three values are plain properties; on the entity they are stored in
    /// ExtraProperties.
    /// </summary>
    public double ValueC { get; set; }
    public double ValueZ { get; set; }
    public double ValueG { get; set; }
}

public class CreateUpdateBlendClientDto
{
    public string? Name { get; set; }
    /// <summary>
    /// The input defaults DeviceNo to an empty string, like the entity, while the output DTO allows
    /// null.
    /// </summary>
    public string DeviceNo { get; set; } = "";
    public Guid? GroupId { get; set; }
    public double ValueC { get; set; }
    public double ValueZ { get; set; }
    public double ValueG { get; set; }
}

public class BlendClientGroupDto : EntityDto<Guid>
{
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? Remark { get; set; }
}

public class CreateBlendClientGroupDto
{
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? Remark { get; set; }
}

public class UpdateBlendClientGroupDto : CreateBlendClientGroupDto;

public class BlendClientGroupGetListInput : PagedAndSortedResultRequestDto
{
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? Remark { get; set; }
}
