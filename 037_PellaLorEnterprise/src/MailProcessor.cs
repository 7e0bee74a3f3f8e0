using System;
using System.Collections;
using System.Text;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// The engine's processing of mail at the SMTP service (EngineBase.SMTPProcessor), as the connector hands on what an
    /// SMTP sink or transport agent asks: which mails concern local users, and the verdict on one that the sink saved to
    /// a file. The SMTP filters (the antivirus filter) see the mail once for its recipients; then each local recipient's
    /// mail runs through the filters of his user group (Engine.ProcessMessage). A blocking verdict answers with what
    /// replaces the mail: the SMTP filter's answer, the delete marker, or the mail with the filters' headers.
    /// </summary>
    internal sealed class MailProcessor : IMailProcessor
    {
        internal const string DELETE_MESSAGE = "{C020D21D-B871-4940-9975-1CAA75C9F36D}{DeleteMessage}";

        private readonly Engine _engine;

        internal MailProcessor(Engine engine)
        {
            _engine = engine;
        }

        /// <summary>The directory's user of this address whose mail is filtered, or null.</summary>
        private IUser FilteredUser(string address)
        {
            IUserDirectory directory = _engine.UserDirectory;
            if (directory == null || address == null)
            {
                return null;
            }
            string wanted = address.Trim().ToLower();
            foreach (IUser user in directory.AllUsers)
            {
                if (!directory.IncludeUser(user) || !(user.FilterEnabled || user.AntivirusEnabled))
                {
                    continue;
                }
                foreach (string smtp in user.SMTPAdddresses)
                {
                    if (smtp.ToLower() == wanted)
                    {
                        return user;
                    }
                }
            }
            return null;
        }

        public int ShouldProcessMessage(ref string[] toAddrs, ref string fromAddrs)
        {
            foreach (string to in toAddrs)
            {
                if (FilteredUser(to) != null)
                {
                    return (int)SMTPCheckResult.Local;
                }
            }
            return FilteredUser(fromAddrs) != null ? (int)SMTPCheckResult.LocalFiltered : (int)SMTPCheckResult.None;
        }

        public FILTER_RESPONSE ProcessSMTPMessage(ref string messageID, ref string message, ref string fromAddr, ref string[] toAddrs, out string response)
        {
            response = "";
            IMessageInfo messageInfo = new MessageInfo(message, messageID);
            _engine.MessageInfoCache.SetMessageInfo(ref messageID, ref messageInfo);
            messageInfo.Dispose();
            try
            {
                FILTER_RESPONSE verdict = RunSMTPFilters(messageInfo, toAddrs, out response);
                if (Engine.IsBlocking(verdict))
                {
                    return verdict;
                }

                ArrayList owners = new ArrayList();
                foreach (string to in toAddrs)
                {
                    IUser user = FilteredUser(to);
                    if (user != null && !owners.Contains(user))
                    {
                        owners.Add(user);
                    }
                }
                foreach (IUser owner in owners)
                {
                    IMailMessage mail = new SinkMailMessage(owner, messageID, false);
                    try
                    {
                        verdict = _engine.ProcessMessage(ref mail);
                        if (Engine.IsBlocking(verdict))
                        {
                            response = verdict == FILTER_RESPONSE.adDelete || verdict == FILTER_RESPONSE.adUserDelete ? DELETE_MESSAGE : WithHeaders(messageInfo, mail);
                            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageBlocked, STATUS_TYPE.adInformation, "Message " + messageID + " to " + owner.Username + " blocked by " + mail.BlockedByFilterName);
                            return verdict;
                        }
                    }
                    finally
                    {
                        mail.Dispose();
                    }
                }
                return verdict;
            }
            finally
            {
                _engine.MessageInfoCache.RemoveMessageInfo(ref messageID);
            }
        }

        /// <summary>The SMTP filters (ISMTPfilter) that want the recipients' mail, until one blocks it.</summary>
        private FILTER_RESPONSE RunSMTPFilters(IMessageInfo messageInfo, string[] toAddrs, out string response)
        {
            response = "";
            FILTER_RESPONSE verdict = FILTER_RESPONSE.adUnspecified;
            IFilterManager manager = FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL);
            foreach (Guid filterGuid in manager.FilterProcessingOrder)
            {
                IFilter filter = manager.NewInstanceOf(filterGuid);
                try
                {
                    ISMTPfilter smtpFilter = filter as ISMTPfilter;
                    if (smtpFilter == null || !smtpFilter.ShouldFilterMessage(ref toAddrs))
                    {
                        continue;
                    }
                    IFilterConfiguration configuration = smtpFilter.GetFilterConfiguration(ref toAddrs);
                    string answer;
                    verdict = smtpFilter.FilterMessage(messageInfo, ref configuration, out answer);
                    if (Engine.IsBlocking(verdict))
                    {
                        response = answer ?? "";
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageBlocked, STATUS_TYPE.adInformation, "Message " + messageInfo.MessageID + " blocked by " + filter.ModuleFullName);
                        return verdict;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new Exception("The SMTP filter " + filterGuid.ToString("D") + " failed", ex), EXCEPTION_LOG_LEVEL.Important);
                }
                finally
                {
                    manager.ReleaseInstanceOf(filterGuid, filter);
                }
            }
            return verdict;
        }

        /// <summary>The mail with the headers that the filters' results write into it (WriteEml), above its own.</summary>
        private static string WithHeaders(IMessageInfo messageInfo, IMailMessage mail)
        {
            StringBuilder text = new StringBuilder();
            foreach (Guid filterGuid in FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL).FilterProcessingOrder)
            {
                IFilterResult result = messageInfo.GetFilterResult(filterGuid.ToString("D"));
                if (result == null)
                {
                    continue;
                }
                foreach (IHeader header in result.GetHeaders())
                {
                    if (header.WriteEml)
                    {
                        text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                    }
                }
            }
            return text.Append(messageInfo.Message).ToString();
        }
    }
}
