/*
 * A distributed mail filter plug-in, configured by IMailFilterSettings, that processes a mail
 * transaction and also takes part in caching, updates and policies.
 */
#region Imports

using PellaLor.Common.Policy;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    public interface IMailFilter : IDistributedPlugin<IMailFilterSettings>, ICachingObject, IPluginSupportsUpdate, IPolicyPlugin
    {
        void FilterMessage(IMailFilterTransaction transaction);

        bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState);

        MailFilterInformationProviderBase InformationProvider { get; }

        string GetMailDirectionModuleFullName(int languageID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Byte key under which this filter's processing results are cached.
        /// </summary>
        byte[] ProcessingResultCacheKey { get; }
    }
}
