/*
 * Defines the AutoMapper maps between the module's entities, DTOs and event objects, which the
 * object mapper registered by the application module uses. Maps from input DTOs to entities check
 * only source members, so fields that exist only on the entity need no mapping.
 */
using AutoMapper;
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Clients.Dtos;
using Zalvotia.Ics.Blend.Plans;
using Zalvotia.Ics.Blend.Plans.Dtos;
using Zalvotia.Ics.Blend.Records;
using Zalvotia.Ics.Blend.Records.Dtos;
using Zalvotia.Ics.Blend.Records.Etos;

namespace Zalvotia.Ics.Blend;

public class BlendApplicationAutoMapperProfile : Profile
{
    public BlendApplicationAutoMapperProfile()
    {
        // ClientName is skipped here and stays unset after mapping, so the caller must fill it in
        // afterward.
        CreateMap<BlendRecord, BlendRecordDto>().ForMember(x => x.ClientName, ops => ops.Ignore());
        CreateMap<BlendDetail, BlendDetailDto>();
        CreateMap<BlendClose, BlendCloseDto>();
        CreateMap<CreateUpdateBlendCloseDto, BlendClose>(MemberList.Source);

        CreateMap<BlendClient, BlendClientDto>();
        CreateMap<CreateUpdateBlendClientDto, BlendClient>(MemberList.Source)
            .ForMember(x => x.ExtraProperties, opts => opts.MapFrom((s, d) =>
            {
                // ValueC, ValueZ and ValueG go into the client's extra properties. The resolver
                // creates the dictionary if it is missing, writes each value with SetProperty, and
                // returns that same dictionary as the mapped result.
                d.ExtraProperties ??= new();
                d.SetProperty(nameof(BlendClient.ValueC), s.ValueC);
                d.SetProperty(nameof(BlendClient.ValueZ), s.ValueZ);
                d.SetProperty(nameof(BlendClient.ValueG), s.ValueG);
                return d.ExtraProperties;
            }));
        // TenantId and Details are ignored, so the event object carries neither after mapping.
        CreateMap<BlendRecord, BlendRecordEto>()
            .ForMember(o => o.TenantId, options => options.Ignore())
            .ForMember(x => x.Details, options => options.Ignore());
        CreateMap<BlendDetail, BlendDetailEto>();

        CreateMap<BlendMonthPlan, BlendMonthPlanDto>();
        CreateMap<CreateBlendMonthPlanDto, BlendMonthPlan>(MemberList.Source);
        CreateMap<UpdateBlendMonthPlanDto, BlendMonthPlan>(MemberList.Source);

        CreateMap<BlendClientGroup, BlendClientGroupDto>();
        CreateMap<CreateBlendClientGroupDto, BlendClientGroup>(MemberList.Source);
        CreateMap<UpdateBlendClientGroupDto, BlendClientGroup>(MemberList.Source);
    }
}
