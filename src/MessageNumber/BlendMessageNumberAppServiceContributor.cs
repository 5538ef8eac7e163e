/*
 * Supplies the message-count entry keyed "Blend" for the message-number toolbar. Users without the
 * record permission get null. Users with it get an entry named from the localized menu text, whose
 * count is the number of records that are not closed and not in state Wight. That count is
 * computed only when the user also holds the alert-view permission; otherwise it stays zero.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Enums;
using Zalvotia.Ics.Blend.Localization;
using Zalvotia.Ics.Blend.Records;
using Zalvotia.Ics.MessageNumber.Toolbars;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Volo.Abp.DependencyInjection;

namespace Zalvotia.Ics.Blend.MessageNumber;

public class BlendMessageNumberAppServiceContributor : IMessageNumberAppServiceContributor, ITransientDependency
{
    
    private readonly IAuthorizationService AuthorizationService;
    private readonly IStringLocalizer L;
    private readonly IBlendRecordRepository _repository;
    private readonly IBlendClientRepository _clientRepository;
    public BlendMessageNumberAppServiceContributor(
        IAuthorizationService authorizationService,
        IStringLocalizer<BlendResource> l,
        IBlendRecordRepository repository,
        IBlendClientRepository clientRepository)
    {
        AuthorizationService = authorizationService;
        L = l;
        _repository = repository;
        _clientRepository = clientRepository;
    }
    
    public async Task<MessageNumberInfo> GetInfoAsync()
    {
        // Without the record permission no info object is built and no query runs.
        if (!await AuthorizationService.IsGrantedAsync("Blend.BlendRecord"))
        {
            return null;
        }

        var count = 0;

        // Holding only the record permission still yields an entry, but with Count 0.
        if (await AuthorizationService.IsGrantedAsync("Blend.ViewAlert"))
        {
            var query = (await _repository.GetQueryableAsync()).Where(x => !x.IsClosed);
            // Both filters must hold: for example, 5 open records, 2 of them in state Wight, give
            // Count 3.
            query = query.Where(x => x.State != BlendRecordState.Wight);
            count = await _repository.AsyncExecuter.CountAsync(query);
        }

        return new MessageNumberInfo
        {
            Key = "Blend",
            Name = L["Menu:Blend"],
            Count = count
        };
    }

    
}
