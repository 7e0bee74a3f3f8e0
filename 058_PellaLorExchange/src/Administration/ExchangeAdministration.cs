/*
 * Exposes the Exchange edition's administration and event-sink calls as one object and forwards
 * each call to the component that does the work. Cluster calls go to the distributed manager.
 * Event-sink calls go to the engine's mail processor or, for extended SMTP filtering, to a plugin
 * invoked by module GUID and method name. Settings, diagnostics, test mail, support mail and
 * plugin-service calls go to the engine, the log singletons and the plugin service manager.
 * Event-sink calls check the shared shutdown flag first and return neutral defaults once it is
 * set. Most failures are logged and swallowed, so callers get false, null or an empty result
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.Win32;
using System.Web;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Policy;
using PellaLor.Enterprise.Data;

using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.IPC;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Data.Schemas;

using PellaLor.Common.Resources;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;

namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// Binds the generic enterprise administration base to the Exchange user directory and user
    /// types and adds the event-sink interface on top of it.
    /// </summary>
    public sealed class ExchangeAdministration : EnterpriseAdministration<IExchangeUserDirectory, IExchangeUser>, IExchangeAdministration, IEventSinkInteraction
    {
        /// <summary>
        /// Passes the base class the engine remoting application name from the white-label
        /// configuration; the constructor does nothing else.
        /// </summary>
        public ExchangeAdministration() :
            base(WhitelabelConfiguration.EngineRemotingApplicationName)
        {
        }

        #region Cluster

        // The cluster members of IEnterpriseAdminInteraction, handed on to the edition's distributed manager.

        private static PellaLor.Exchange.Net.Distributed.Messaging.ExchangeDistributedManager DistributedManager
        {
            // The manager is resolved again on every access and cast to the Exchange type, so a
            // registered manager of any other type throws InvalidCastException here.
            get { return (PellaLor.Exchange.Net.Distributed.Messaging.ExchangeDistributedManager)ObjectContainer.ResolveSingleton<PellaLor.Enterprise.Net.Distributed.Messaging.IEnterpriseDistributedManager>(true); }
        }

        /// <summary>
        /// Unlike the other cluster members, this one and SetClusterConfiguration log the exception
        /// and then rethrow it, so a remote caller still sees the failure.
        /// </summary>
        public override PellaLor.Common.Plugin.v1.ISettings GetClusterConfiguration()
        {
            try
            {
                return DistributedManager.GetSettings();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
                throw;
            }
        }

        public override void SetClusterConfiguration(PellaLor.Common.Plugin.v1.ISettings configuration)
        {
            try
            {
                DistributedManager.SetSettings(configuration);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// A false result can mean either that the manager declined or that it threw, because the
        /// exception is logged and control falls through to the return below.
        /// </summary>
        public override bool AddCurrentInstanceAsClient(String serverAddress, Int32 serverPort)
        {
            try
            {
                return DistributedManager.AddCurrentInstanceAsClient(serverAddress, serverPort);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
            return false;
        }

        /// <summary>
        /// Failures are logged and not reported back, so the caller cannot tell whether the
        /// eviction happened.
        /// </summary>
        public override void EvictInstanceFromGrid(Guid clientID)
        {
            try
            {
                DistributedManager.EvictInstanceFromGrid(clientID);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        /// <summary>
        /// As with eviction, a failed restart is logged and swallowed.
        /// </summary>
        public override void RestartGrid()
        {
            try
            {
                DistributedManager.Restart();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        #endregion

        #region -- EventSinkToDo implementation --

        // void is always OneWay
        [OneWay]
        public void EventSinkMarkAsRead(string fullpath)
        {
            // Every event-sink method checks the shutdown flag first so that no new work reaches
            // the mail processor while the engine shuts down; here the mark-as-read request is
            // simply dropped.
            if (!Configuration.ShutdownFlag)
            {
                ExchangeEngine.Current.MailProcessor.MarkAsRead(fullpath);
            }
        }

        public bool EventSinkShouldFilterEmail(PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.Sender sender, PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.RecipientList recipients, Common.Plugin.v1.MailDirectionEnum mailDirection, out uint transactionID)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.ShouldFilterEmail(sender, recipients, mailDirection, out transactionID);
            }

            // During shutdown the out value is set to 0 and false is returned, so the caller
            // treats the mail as not needing filtering.
            transactionID = 0;

            return false;
        }

        public bool EventSinkShouldFilterEmail(string messageUri, string senderEmailAddress, string messageID, out uint transactionID, out string storedEmlFilename)
        {
            bool filterMail = false;

            if (Configuration.ShutdownFlag == false)
            {
                filterMail = ExchangeEngine.Current.MailProcessor.ShouldFilterEmail(messageUri, senderEmailAddress, messageID, out transactionID, out storedEmlFilename);
            }
            else
            {
                // Both out values must be assigned on this path as well, so they get null and 0 to
                // match the false result.
                storedEmlFilename = null;
                transactionID = 0;
            }

            return filterMail;
        }

        public bool EventSinkFilterEmail(uint transactionID, byte[] originalContent, Common.Plugin.v1.Client.Filter.MailFilterSenderData senderData, out PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.EventSinkFilterResult filterResult)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.FilterEmail(transactionID, originalContent, senderData, out filterResult);
            }

            // A null result together with false tells the caller that nothing was filtered during
            // shutdown.
            filterResult = null;

            return false;
        }

        public bool EventSinkFilterEmail(uint transactionID, string messageID, out PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.EventSinkSingleFilterResult filterResult)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.FilterEmail(transactionID, messageID, out filterResult);
            }

            filterResult = null;

            return false;
        }

        /// <summary>
        /// The four toolbar-configuration overloads differ only in how the message is identified;
        /// each returns false without processing while the engine shuts down.
        /// </summary>
        public bool EventSinkFilterToolbarConfigurationEmail(Sender sender, RecipientList recipients, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.ProcessToolbarConfigurationEmail(sender, recipients, parsedData, settingsVersionUsed);
            }

            return false;
        }

        public bool EventSinkFilterToolbarConfigurationEmail(Sender sender, RecipientList recipients, List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.ProcessToolbarConfigurationEmail(sender, recipients, smtpAddressList, parsedDataList, settingsVersionUsed);
            }

            return false;
        }

        public bool EventSinkFilterToolbarConfigurationEmail(string messageUri, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out string mailboxRootPath)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.ProcessToolbarConfigurationEmail(messageUri, parsedData, settingsVersionUsed, out mailboxRootPath);
            }

            // The mailbox root path is null whenever processing was skipped.
            mailboxRootPath = null;

            return false;
        }

        public bool EventSinkFilterToolbarConfigurationEmail(string messageUri, List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out string mailboxRootPath)
        {
            if (!Configuration.ShutdownFlag)
            {
                return ExchangeEngine.Current.MailProcessor.ProcessToolbarConfigurationEmail(messageUri, smtpAddressList, parsedDataList, settingsVersionUsed, out mailboxRootPath);
            }

            mailboxRootPath = null;

            return false;
        }

        public bool EventSinkProcessEmail(string messageUri, string messageID)
        {
            // Stays false unless the processor runs and reports success.
            bool ret = false;

            if (!Configuration.ShutdownFlag)
            {
                ret = ExchangeEngine.Current.MailProcessor.FilterEmail(messageUri, messageID);
            }

            return ret;
        }

        public bool EventSinkGetRoutingEmailAddress(string emailAddress, Common.Plugin.v1.Client.Filter.MailFilterSenderData senderData, out string routingEmailAddress, out ExtendedSMTPFilteringStateEnum routingType)
        {
            // The out values are preset so that they are defined on every return path, including
            // the shutdown branch and the exception handler.
            routingEmailAddress = null;
            routingType = ExtendedSMTPFilteringStateEnum.Unknown;

            try
            {
                if (!Configuration.ShutdownFlag)
                {
                    // Slots 2 and 3 stand in for the two out values; the code reads them back
                    // after the call, so it relies on the invocation writing the plugin's out
                    // values into this same array.
                    object[] parameters = new object[] { emailAddress, senderData, routingEmailAddress, routingType };

                    // The plugin is reached by its module GUID and method name; a null return
                    // converts to false through Convert.ToBoolean.
                    bool returnValue = Convert.ToBoolean(ExchangeEngine.Current.PluginHost.PluginMethodInvocation(Plugin.v1.Client.Service.ExtendedSMTPFilteringService.ExtendedSMTPFilteringServiceConstants.MODULE_GUID, "GetRoutingEmailAddress", parameters, true));

                    // If the plugin left something other than a string in slot 2, the as cast
                    // yields null.
                    routingEmailAddress = parameters[2] as string;
                    // The routing type comes back through Convert.ToByte before the enum cast, so
                    // a boxed enum or an integer of any width in slot 3 is accepted as long as it
                    // fits in a byte.
                    routingType = (ExtendedSMTPFilteringStateEnum)Convert.ToByte(parameters[3]);

                    return returnValue;
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return false;
        }

        //Start ExtendedSMTP
        [OneWay]
        public void EventSinkSmtpAgentReportEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            // As a OneWay call the caller does not wait for completion, so the exception is logged
            // here because it cannot reach the caller.
            if (!Configuration.ShutdownFlag)
            {
                try
                {
                    object[] parameters = new object[] { reportEmailData };
                    // The plugin's return value is not used for a report.
                    ExchangeEngine.Current.PluginHost.PluginMethodInvocation(PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.ExtendedSMTPFilteringServiceConstants.MODULE_GUID, "ReportEmail", parameters, false);
                }
                catch (Exception ex)
                {
                    this.LogException(ex);
                }
            }
        }

        public ExtendedSMTPFilteringStateEnum EventSinkGetExtendedSMTPFilteringState()
        {
            if (!Configuration.ShutdownFlag)
            {
                try
                {
                    // Returns Unknown when the engine is shutting down or the plugin call throws.
                    return (ExtendedSMTPFilteringStateEnum)Convert.ToByte(ExchangeEngine.Current.PluginHost.PluginMethodInvocation(PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.ExtendedSMTPFilteringServiceConstants.MODULE_GUID, "GetExtendedSMTPFilteringState", null, true));
                }
                catch (Exception ex)
                {
                    this.LogException(ex);
                }
            }

            return ExtendedSMTPFilteringStateEnum.Unknown;
        }
        //End ExtendedSMTP

        public bool EventSinkShouldGreylist(string mailTo, PellaLor.Common.Plugin.v1.Client.Filter.MailFilterSenderData senderData)
        {
            try
            {
                // The shutdown check sits inside the try, so a failure anywhere on this path
                // becomes a logged false.
                if (!Configuration.ShutdownFlag)
                {
                    return ExchangeEngine.Current.MailProcessor.ShouldGreylist(mailTo, senderData);
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return false;
        }

        [OneWay]
        public void LogExceptionString(string errorMessage, string location)
        {
            // Joins the two parts as, for example, location "Filter" and message "timeout" into
            // "Filter :: timeout".
            this.LogExceptionMessage(location + " :: " + errorMessage);
        }

        public string GetUniqueProcessingID()
        {
            return EngineStateVerificator.UniqueProcessingID;
        }

        #endregion

        #region --- IEnterpriseAdmin Members ---

        public override long GetPerformanceValue(byte type)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override ADGroupList GetActiveDirectoryGroups()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
        public override void ClearCache()
        {
            // Clearing is requested by firing the named CLEARCACHE event through the solution
            // event pool; nothing is cleared directly in this method.
            SolutionEventPool.Current.FireEvent("CLEARCACHE");
        }

        public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void SendTestSpamMail(Guid uniqueUserID)
        {
            try
            {
                // Resolves the user by unique ID and hands the primary SMTP address to the string
                // overload, which looks the user up again; an unknown ID sends nothing.
                IExchangeUser userData = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current.GetUserFromUniqueID(uniqueUserID);

                if (userData != null)
                {
                    this.SendTestSpamMail(userData.PrimarySMTPAddress);
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override void SendTestSpamMail(string emailAddress)
        {
            try
            {
                // Only addresses that resolve to a directory user get a test mail; any other
                // address is ignored without logging.
                IExchangeUser userData = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current.GetUserFromSMTPAddress(emailAddress);
                if (userData != null)
                {
                    string mailContent;

                    // The test message is read as UTF-8 from a fixed template under the
                    // application root; if loading fails, no mail is sent and nothing is logged.
                    if (FileHelper.FileLoad(Path.Combine(Configuration.ApplicationRootPath, @"Resources\Common\Emails\TestMailSPAMPlain.eml"), out mailContent, false, Encoding.UTF8))
                    {
                        // The using block disposes the mail once SendMail returns or throws.
                        using (Common.Plugin.v1.IPluginMail mail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMail(mailContent))
                        {
                            // The envelope sender is the null reverse-path "<>", and the only
                            // envelope recipient is the requested address.
                            ExchangeEngine.Current.PluginHost.SendMail(Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.AdministrationSendUserTestEmail, "<>", emailAddress, mail, null);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override InstallationDetails GetInstallationDetails()
        {
            try
            {
                // A fresh details object is built on each call; null is returned only if its
                // construction throws.
                return new InstallationDetailsEx();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return null;
        }

        public override Common.Plugin.v1.ISettings GetEngineSettings()
        {
            try
            {
                return ExchangeEngine.Current.GetSettings();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return null;
        }

        public override void SetEngineSettings(Common.Plugin.v1.ISettings settings)
        {
            try
            {
                ExchangeEngine.Current.SetSettings(settings);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override void RestartService()
        {
            try
            {
                ExchangeEngine.Current.RestartService();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override Common.Diagnostics.IDiagnosticsSettings GetDiagnosticsSettings()
        {
            // Stays null if creating the settings object throws; if a later log lookup fails, the
            // partly filled object is still returned.
            Common.Diagnostics.IDiagnosticsSettings settings = null;
            try
            {
                settings = new DiagnosticsSettings();

                settings.ActivityLogSettings = ObjectContainer.ResolveSingleton<ActivityLog>(true).GetSettings();

                settings.CoreLogSettings = ObjectContainer.ResolveSingleton<CoreLog>(true).GetSettings();

                settings.ExceptionLogSettings = ObjectContainer.ResolveSingleton<ExceptionLog>(true).GetSettings();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return settings;
        }

        public override void SetDiagnosticsSettings(Common.Diagnostics.IDiagnosticsSettings settings)
        {
            try
            {
                // The three logs are updated in order and the first failure stops the rest, with
                // no rollback of the logs already changed.
                ObjectContainer.ResolveSingleton<ActivityLog>(true).SetSettings(settings.ActivityLogSettings);

                ObjectContainer.ResolveSingleton<CoreLog>(true).SetSettings(settings.CoreLogSettings);

                ObjectContainer.ResolveSingleton<ExceptionLog>(true).SetSettings(settings.ExceptionLogSettings);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public bool CheckExchangeVersionUpdateAvailable(out ExchangeServerVersionInfo currentVersion, out ExchangeServerVersionInfo[] updateVersionList)
        {
            try
            {
                return ObjectContainer.ResolveSingleton<ExchangeServerVersionInfoManager>(true).CheckUpdateAvailable(out currentVersion, out updateVersionList);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            // On failure both out values are null and false is returned.
            currentVersion = null;
            updateVersionList = null;

            return false;
        }

        public ExchangeServerVersionInfoList GetExchangeVersionList()
        {
            try
            {
                return ObjectContainer.ResolveSingleton<ExchangeServerVersionInfoManager>(true).List;
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            // An empty list with capacity 0 is returned on failure, so callers never get null.
            return new ExchangeServerVersionInfoList(0);
        }

        public override void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy)
        {
            // Declared outside the inner try so the finally block can dispose it whatever happens.
            Common.Plugin.v1.IPluginMail mailMessage = null;

            try
            {
                try
                {
                    mailMessage = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMultipartMail();

                    {
                        string sendTo = "support@helpdesk.example";
                        // Only Sales is routed to the white-label sales address; Support and every
                        // other value fall back to the default destination.
                        switch (type)
                        {
                            case SupportContactTypeEnum.Sales:
                                sendTo = WhitelabelConfiguration.ProductSalesEmail;
                                break;

                            case SupportContactTypeEnum.Support:
                            default:
                                sendTo = "support@helpdesk.example";
                                break;
                        }

                        // The form's sender text is turned into an SMTP address, which serves both
                        // as the envelope sender and as the optional copy recipient.
                        string formFrom = Common.Net.Mail.MailStrategy.ConvertToSMTPAddress(from);
                        
                        // This list is the envelope recipient list: always the destination, plus
                        // the sender when a copy is asked for. The To header below names only the
                        // destination, so the copy is delivered without appearing in the headers.
                        List<string> sendCCTo = new List<string>();
                        sendCCTo.Add(sendTo);

                        if (sendCopy)
                        {
                            sendCCTo.Add(formFrom);
                        }

                        // The last logged-in user ID is appended after a blank line, so every
                        // support mail carries it.
                        body += "\r\n\r\nUserID: " + Configuration.LastLoginUserID;

                        mailMessage.Subject = subject;
                        mailMessage.From = new Common.Net.Mail.MailStrategy.MailboxData(Common.Net.Mail.MailStrategy.ConvertToEmailAddress(formFrom));
                        List<Common.Net.Mail.MailStrategy.MailboxData> toList = new List<Common.Net.Mail.MailStrategy.MailboxData>(1);
                        toList.Add(new Common.Net.Mail.MailStrategy.MailboxData(Common.Net.Mail.MailStrategy.ConvertToEmailAddress(sendTo)));
                        mailMessage.To = toList;
                        mailMessage.TextBody = body;
                        // The HTML body is built from the encoded plain text. Every line break
                        // becomes one break tag, so "a\r\nb" turns into "a\r\rb", then "a\rb",
                        // then "a<br/>b", and each tab becomes a single space.
                        mailMessage.HtmlBody = "<html><body>" + HttpUtility.HtmlEncode(body).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " ") + "</body></html>";

                        ExchangeEngine.Current.PluginHost.SendMail(Common.Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.SupportContact, formFrom, sendCCTo.ToArray(), mailMessage, null);
                    }
                }
                catch (Exception ex)
                {
                    this.LogException(ex);
                }
            }
            finally
            {
                // The finally block disposes the multipart mail even when building or sending it
                // failed.
                if (mailMessage != null)
                {
                    mailMessage.Dispose();
                    mailMessage = null;
                }
            }
        }

        public override void StartPluginService(Guid moduleGUID)
        {
            try
            {
                // Plugin services are addressed by module GUID; this and the other plugin-service
                // calls log failures and do not rethrow.
                ExchangeEngine.Current.PluginHost.PluginServiceManager.StartPluginService(moduleGUID);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override void StopPluginService(Guid moduleGUID)
        {
            try
            {
                ExchangeEngine.Current.PluginHost.PluginServiceManager.StopPluginService(moduleGUID);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public override Common.Plugin.v1.ISettings GetPluginServiceSettings(Guid moduleGUID)
        {
            try
            {
                return ExchangeEngine.Current.PluginHost.PluginServiceManager.GetPluginServiceSettings(moduleGUID);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            // Null signals that the settings could not be read.
            return null;
        }

        public override void SetPluginServiceSettings(Guid moduleGUID, PellaLor.Common.Plugin.v1.Client.Service.IPluginServiceSettings settings)
        {
            try
            {
                ExchangeEngine.Current.PluginHost.PluginServiceManager.SetPluginServiceSettings(moduleGUID, settings);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }
        #endregion
    }
}
