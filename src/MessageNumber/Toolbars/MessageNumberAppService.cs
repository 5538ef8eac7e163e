/*
 * Collects message-count entries from every injected contributor into one list, in the order the
 * contributors are injected. Each contributor is awaited in turn rather than concurrently. A
 * contributor that returns null is left out of the list.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MessageNumber.Toolbars
{
    public interface IMessageNumberAppServiceContributor
    {
        Task<MessageNumberInfo?> GetInfoAsync();
    }

    public class MessageNumberInfo
    {
        public string? Key { get; set; }
        public string? Name { get; set; }
        public int Count { get; set; }
    }

    public class MessageNumberAppService(IEnumerable<IMessageNumberAppServiceContributor> contributors) : ApplicationService
    {
        public virtual async Task<List<MessageNumberInfo>> GetListAsync()
        {
            var infos = new List<MessageNumberInfo>();
            foreach (var contributor in contributors)
            {
                // For example, three contributors returning A, null and B give the list [A, B].
                if (await contributor.GetInfoAsync() is { } info)
                {
                    infos.Add(info);
                }
            }
            return infos;
        }
    }
}

namespace Zalvotia.Ics.MessageNumber
{
    public class MessageNumberDomainSharedModule : AbpModule;
}
