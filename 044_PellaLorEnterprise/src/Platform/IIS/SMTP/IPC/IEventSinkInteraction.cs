/*
 * Declares the calls an SMTP event sink makes over IPC: greylisting and routing lookups, the
 * extended filtering state, honeypot reports, email filtering, toolbar configuration mails,
 * processing, exception logging, a processing ID and marking a file as read. Filtering runs in two
 * steps: an EventSinkShouldFilterEmail overload gives back a UInt32 transactionID, and an
 * EventSinkFilterEmail overload then takes it. Each step comes in two forms: one works on the
 * sender, the recipients and raw bytes, the other on a message URI and a message ID.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.IPC
{
    public interface IEventSinkInteraction : IIPCClientInteractionObject
    {
        Boolean EventSinkShouldGreylist(String mailTo, MailFilterSenderData senderData);

        ExtendedSMTPFilteringStateEnum EventSinkGetExtendedSMTPFilteringState();

        /// <summary>
        /// Takes the concrete EventSinkExtendedSMTPFilteringReportEmailData, not a type parameter.
        /// </summary>
        void EventSinkSmtpAgentReportEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData);

        /// <summary>
        /// Has the Try shape: the Boolean result comes with both the routing address and the
        /// routing type as out values.
        /// </summary>
        bool EventSinkGetRoutingEmailAddress(string emailAddress, MailFilterSenderData senderData, out string routingEmailAddress, out ExtendedSMTPFilteringStateEnum routingType);

        Boolean EventSinkShouldFilterEmail(Datatypes.Sender sender, Datatypes.RecipientList list, MailDirectionEnum mailDirection, out UInt32 transactionID);

        Boolean EventSinkShouldFilterEmail(String messageUri, String senderEmailAddress, String messageID, out UInt32 transactionID, out String storedEmlFilename);

        Boolean EventSinkFilterEmail(UInt32 transactionID, Byte[] originalContent, MailFilterSenderData senderData, out EventSinkFilterResult filterResult);

        Boolean EventSinkFilterEmail(UInt32 transactionID, String messageID, out EventSinkSingleFilterResult filterResult);

        Boolean EventSinkFilterToolbarConfigurationEmail(Datatypes.Sender sender, Datatypes.RecipientList list, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed);
        Boolean EventSinkFilterToolbarConfigurationEmail(Datatypes.Sender sender, Datatypes.RecipientList list, List<String> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed);

        /// <summary>
        /// The message-URI forms also return mailboxRootPath, while the other forms take a sender
        /// and recipients instead.
        /// </summary>
        Boolean EventSinkFilterToolbarConfigurationEmail(String messageUri, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out String mailboxRootPath);
        Boolean EventSinkFilterToolbarConfigurationEmail(String messageUri, List<String> smtpAddressList, List<ParsedToolbarCommand> parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out String mailboxRootPath);

        Boolean EventSinkProcessEmail(String messageUri, String messageID);

        void LogExceptionString(String errorMessage, String location);

        void LogException(Exception ex);

        String GetUniqueProcessingID();

        void EventSinkMarkAsRead(String fullpath);
    }
}
