/*
 * Adapts the generic notification manager to Exchange users and their directory. It reports which
 * mail directions the local Exchange server supports, falling back to incoming only. On Thursdays
 * it adds an HTML section listing recommended Exchange updates to the update text, before the base
 * class appends its own part. Both paths resolve singletons from ObjectContainer and log failures
 * at RuleError level instead of letting them reach the caller.
 */
using System;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.NotificationManager
{
    public sealed class ExchangeNotificationManagerService : NotificationManagerService
        <IExchangeUserDirectory, IExchangeUser>
    {
        protected override MailDirectionEnum[] SupportedMailDirections
        {
            get
            {
                try
                {
                    var localExchangeServer = ObjectContainer.ResolveSingleton<ServerDirectory>(true).
                        LocalExchangeServer;
                    // With no local Exchange server, execution falls through to the incoming-only
                    // default.
                    if (localExchangeServer != null)
                        return localExchangeServer.SupportedMailDirections;
                }
                catch (Exception ex)
                {
                    // The exception is logged only when logging is enabled, and then the same
                    // fallback as for a missing server is returned.
                    if (ExceptionLog.Enabled) ExceptionLog.Publish(ex, ExceptionLevelEnum.RuleError);
                }
                // Only incoming mail is reported as supported when the local server is absent or
                // its lookup threw.
                return new [] {MailDirectionEnum.Incoming};
            }
        }

        /// <summary>
        /// CTOR.
        /// </summary>
        public ExchangeNotificationManagerService()
        {
        }

        /// <summary>
        /// Appends Additional text to the manuel update info given from PellaLor at update time
        /// </summary>
        /// <param name="updateInfo"></param>
        /// <param name="languageID"></param>
        protected override void GetAdditionalUpdateInfo(StringBuilder updateInfo, int languageID)
        {
            //Display Exchange Update Information on Thursdays
            if (DateTime.Now.DayOfWeek == DayOfWeek.Thursday)
            {
                try
                {
                    ExchangeServerVersionInfo localExchangeServerVersionInfo;
                    ExchangeServerVersionInfo[] updateExchangeServerVersionInfos;

                    // Continues only when an update is reported available and at least one update
                    // entry is returned. The local version info out value is not used further.
                    if (ObjectContainer.ResolveSingleton<ExchangeServerVersionInfoManager>(true).CheckUpdateAvailable
                        (out localExchangeServerVersionInfo, out updateExchangeServerVersionInfos) && 
                        updateExchangeServerVersionInfos != null && updateExchangeServerVersionInfos.Length > 0)
                    {
                        ISolutionEmailFormatter formatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true);
                        // An empty builder means this is the first section, so the table opening
                        // tag with the formatter's font color is written. Otherwise a blank spacer
                        // row separates this section from earlier content.
                        if (updateInfo.Length == 0)
                        {
                            updateInfo.Append("<table cellpadding=\"4\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"color:" +
                                              formatter.StyleInformation.FontColor + ";\">");
                        }
                        else
                        {
                            updateInfo.Append("<tr><td><br/></td></tr>");
                        }
                        // Opens one row and cell with the formatter's background color and a bold
                        // Exchange heading. The span and cell are closed after the step list.
                        updateInfo.Append
                            ("<tr>" +
                             "<td style=\"font-family:Verdana;white-space:nowrap;background-color:" +
                             formatter.StyleInformation.HexContentBackgroundColor + ";\">" +
                             "<span style=\"font-size:13px;font-weight:bold;\">Exchange</span><br/>" +
                             "<span style=\"font-size:11px;\">The Exchange Diagnostics feature reported the " +
                             "following recommended actions:");

                        var number = 1;
                        foreach (var clientExchangeServerVersionInfo in updateExchangeServerVersionInfos)
                        {
                            // Each update becomes a numbered step. For example, with two updates
                            // the text reads Step 1 of 2, then Step 2 of 2. Each name is HTML
                            // encoded before insertion.
                            updateInfo.AppendFormat(
                                "<br/><br/><i>Step {0} of {1}</i><br/>Download and install the following update: {2}",
                                number, updateExchangeServerVersionInfos.Length,
                                Common.Functions.HtmlEncode(clientExchangeServerVersionInfo.Name) );
                            number++;
                        }

                        // Closes the span, cell and row opened above, leaving the table open for
                        // the base class or later content.
                        updateInfo.Append("</span></td></tr>");
                    }
                }
                catch (Exception exception)
                {
                    //Communicate error to support team
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.RuleError, false);
                }
            }
            // Called on every day and also after a caught failure, so the base class always
            // appends its update info after any Exchange section.
            base.GetAdditionalUpdateInfo(updateInfo, languageID);
        }
    }
}
