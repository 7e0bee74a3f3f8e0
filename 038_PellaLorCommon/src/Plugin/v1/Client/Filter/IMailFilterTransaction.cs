/*
 * The state of one mail as it passes through the mail filters: the mail, sender, recipients, user
 * and direction, the running response and spam score, and the filter result. It extends
 * IPoolableObject.
 */
#region Imports

using System;
using System.Collections.ObjectModel;
using System.Net;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    public interface IMailFilterTransaction : IPoolableObject
    {
        /// <summary>
        /// This is the only settable member here, so callers record the cache outcome through it.
        /// </summary>
        MailFilterCacheFilterResultEnum CacheFilterResult { get; set; }
        MailFilterResponseEnum TransactionState { get; }
        UInt32 TransactionSpamScore { get; }
        IMailFilterResult FilterResult { get; }
        IPluginMail Mail { get; }
        ReadOnlyCollection<String> MailTo { get; }
        String MailFrom { get; }
        IPluginUser User { get; }
        IPAddress SenderIPAddress { get; }
        MailDirectionEnum MailDirection { get; }
        Int64 TransactionID { get; }
        IMailFilterUserSettings MailFilterUserSettings { get; }        
        MailFilterSettingsTypeEnum[] MailFilterSettingsOrder { get; }
		MailFilterSenderData SenderData { get; }
    }
}
