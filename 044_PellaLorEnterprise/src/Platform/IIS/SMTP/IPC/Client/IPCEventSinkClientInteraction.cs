/*
 * Client-side proxy that implements IEventSinkInteraction by forwarding each call to a remote
 * object of the same interface, using the invoke helpers inherited from
 * IPCClientInteractionObjectWrapper. Every method binds a delegate to the remote object's matching
 * method and passes the arguments through. Calls with out parameters go through FuncWithOutParam
 * or FuncWithOutParam2 and RemoteInvokeRetvalWithOutParam, and the rest use RemoteInvoke or
 * RemoteInvokeFireAndForget. EngineStateVerificator obtains an instance from
 * IPCClientInteractionFactory together with IPCEventSinkClientInteractionConfiguration. Sender and
 * RecipientList, among the argument types, are the ISerializable datatypes defined alongside.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Reflection;
using PellaLor.Common.IO.Compression;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client
{
    public sealed class IPCEventSinkClientInteraction:
        IPCClientInteractionObjectWrapper<IEventSinkInteraction>, IEventSinkInteraction
    {
        /// <summary>
        /// Typed view of the inherited remote object; it is read on each call, so every delegate
        /// binds to whatever the property returns at that moment.
        /// </summary>
        IEventSinkInteraction StrongIPCClientInteractionRemoteObject
        {
            get { return IPCClientInteractionRemoteObject; }
        }

        public IPCEventSinkClientInteraction()
        {
        }

		/// <summary>
		/// The explicit delegate type picks which EventSinkShouldFilterEmail overload on the remote
		/// object is bound. Its type arguments list the inputs, then the out parameter type, then
		/// the return type.
		/// </summary>
		public bool EventSinkShouldFilterEmail(Sender sender, RecipientList list, MailDirectionEnum mailDirection, out UInt32 transactionID)
		{
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam<Sender, RecipientList, MailDirectionEnum, UInt32, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkShouldFilterEmail), sender, list, mailDirection, out transactionID);
		}

        /// <summary>
        /// FuncWithOutParam2 carries two out parameter types, UInt32 and string, in the order of
        /// the parameter list, so this binds the overload that returns both a transaction ID and a
        /// stored file name.
        /// </summary>
        public bool EventSinkShouldFilterEmail(string messageUri, string senderEmailAddress, string messageID, out UInt32 transactionID, out string storedEmlFilename)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam2<string, string, string, UInt32, string, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkShouldFilterEmail), messageUri, senderEmailAddress, messageID, out transactionID, out storedEmlFilename);
        }

        /// <summary>
        /// Overload for a full message: the raw bytes and sender data go across, and an
        /// EventSinkFilterResult comes back through the out parameter.
        /// </summary>
        public bool EventSinkFilterEmail(uint transactionId, byte[] originalContent, MailFilterSenderData senderData, out EventSinkFilterResult filterResult)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam<uint, byte[], MailFilterSenderData, EventSinkFilterResult, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkFilterEmail), transactionId, originalContent, senderData, out filterResult);
        }

        /// <summary>
        /// Three-type delegate that selects the remote overload taking only a transaction ID and
        /// message ID, whose out value is an EventSinkSingleFilterResult.
        /// </summary>
        public bool EventSinkFilterEmail(uint transactionId, string messageID, out EventSinkSingleFilterResult filterResult)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam<uint, string, EventSinkSingleFilterResult, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkFilterEmail), transactionId, messageID, out filterResult);
        }

        public bool EventSinkFilterToolbarConfigurationEmail(Sender sender, RecipientList recipients, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            // The explicit generic arguments of RemoteInvoke choose among the four
            // EventSinkFilterToolbarConfigurationEmail overloads; this one has no out parameter,
            // so the plain invoke helper is enough.
            return RemoteInvoke<Sender, RecipientList, ParsedToolbarCommand, ToolbarSettingsVersionTypeEnum, Boolean>(
                StrongIPCClientInteractionRemoteObject.EventSinkFilterToolbarConfigurationEmail, sender, recipients, parsedData, settingsVersionUsed);
        }

        /// <summary>
        /// Variant for several commands at once: the address list and the parsed command list are
        /// passed as separate lists.
        /// </summary>
        public bool EventSinkFilterToolbarConfigurationEmail(Sender sender, RecipientList recipients, List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            return RemoteInvoke<Sender, RecipientList, List<string>, List<ParsedToolbarCommand>, ToolbarSettingsVersionTypeEnum, Boolean>(
                StrongIPCClientInteractionRemoteObject.EventSinkFilterToolbarConfigurationEmail, sender, recipients, smtpAddressList, parsedDataList, settingsVersionUsed);
        }

        /// <summary>
        /// Overloads that take a message URI return a mailbox root path through an out parameter,
        /// which is why they use the out-parameter helper.
        /// </summary>
        public bool EventSinkFilterToolbarConfigurationEmail(string messageUri, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out string mailboxRootPath)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam<string, ParsedToolbarCommand, ToolbarSettingsVersionTypeEnum, string, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkFilterToolbarConfigurationEmail), messageUri, parsedData, settingsVersionUsed, out mailboxRootPath);
        }

        public bool EventSinkFilterToolbarConfigurationEmail(string messageUri, List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out string mailboxRootPath)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam<string, List<string>, List<ParsedToolbarCommand>, ToolbarSettingsVersionTypeEnum, string, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkFilterToolbarConfigurationEmail), messageUri, smtpAddressList, parsedDataList, settingsVersionUsed, out mailboxRootPath);
        }

        /// <summary>
        /// Neither value is sent as an out parameter; only the Boolean result comes back.
        /// </summary>
        public bool EventSinkProcessEmail(string messageUri, string messageID)
        {
            return RemoteInvoke<string, string, Boolean>(
                StrongIPCClientInteractionRemoteObject.EventSinkProcessEmail, messageUri, messageID);
        }

		/// <summary>
		/// The type arguments are inferred from the two string arguments, and no value is returned.
		/// </summary>
		public void LogExceptionString(string errorMessage, string location)
		{
			RemoteInvoke(
				StrongIPCClientInteractionRemoteObject.LogExceptionString, errorMessage, location);
		}
		
		/// <summary>
		/// The exception object itself is passed to the remote side.
		/// </summary>
		public void LogException(Exception ex)
		{
			RemoteInvoke(
				StrongIPCClientInteractionRemoteObject.LogException, ex);
        }

        #region IEventSinkInteraction Members

        /// <summary>
        /// EngineStateVerificator.IsRemoteEngineRunning calls this once to fill its cached
        /// processing ID.
        /// </summary>
        public string GetUniqueProcessingID()
        {
            return RemoteInvoke<string>(
                StrongIPCClientInteractionRemoteObject.GetUniqueProcessingID);
        }

        /// <summary>
        /// The only method that uses the fire-and-forget helper; every other void method here goes
        /// through RemoteInvoke.
        /// </summary>
        public void EventSinkMarkAsRead(string fullpath)
        {
            RemoteInvokeFireAndForget<string>(
                StrongIPCClientInteractionRemoteObject.EventSinkMarkAsRead, fullpath);
        }

        /// <summary>
        /// Uses FuncWithOutParam2 for two out values of different types: the routing address string
        /// and the filtering state.
        /// </summary>
        public bool EventSinkGetRoutingEmailAddress(string emailAddress, MailFilterSenderData senderData, out string routingEmailAddress, out ExtendedSMTPFilteringStateEnum routingType)
        {
            return RemoteInvokeRetvalWithOutParam(
                new FuncWithOutParam2<string, MailFilterSenderData, string, ExtendedSMTPFilteringStateEnum, Boolean>(
                    StrongIPCClientInteractionRemoteObject.EventSinkGetRoutingEmailAddress), emailAddress, senderData, out routingEmailAddress, out routingType);
        }

        /// <summary>
        /// Void call through RemoteInvoke with the report data as its single argument.
        /// </summary>
        public void EventSinkSmtpAgentReportEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            RemoteInvoke<EventSinkExtendedSMTPFilteringReportEmailData>(
                StrongIPCClientInteractionRemoteObject.EventSinkSmtpAgentReportEmail, reportEmailData);
        }

        /// <summary>
        /// Takes no arguments, so only the return type is given as a generic argument.
        /// </summary>
        public ExtendedSMTPFilteringStateEnum EventSinkGetExtendedSMTPFilteringState()
        {
            return RemoteInvoke<ExtendedSMTPFilteringStateEnum>(StrongIPCClientInteractionRemoteObject.EventSinkGetExtendedSMTPFilteringState);
        }

        /// <summary>
        /// Passes the recipient and the sender data and returns the remote Boolean directly.
        /// </summary>
        public bool EventSinkShouldGreylist(string mailTo, MailFilterSenderData senderData)
        {
            return RemoteInvoke<string, MailFilterSenderData, Boolean>(
                StrongIPCClientInteractionRemoteObject.EventSinkShouldGreylist, mailTo, senderData);
        }

        #endregion
    }
}
