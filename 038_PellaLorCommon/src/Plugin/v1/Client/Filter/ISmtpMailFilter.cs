/*
 * A distributed policy plug-in that returns a greylisting response from a user, that user's filter
 * settings and the sender data; MayGreylist says whether it may greylist.
 */
#region Imports

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    public interface ISmtpMailFilter : IDistributedPlugin<IMailFilterSettings>, IPolicyPlugin
    {
        MailFilterResponseEnum ShouldGreylist(IPluginUser user, IMailFilterUserSettings userSettings, MailFilterSenderData senderData);

        bool MayGreylist { get; }
    }
}
