using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.UserDirectory;


namespace PellaLor.MailGateway.Plugin.v1.Server
{
	/// <summary>
	/// Provides the SMTP Mail Gateway plug-in host.
	/// </summary>
	internal sealed class MailGatewayPluginHost : EnterprisePluginHost<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>
	{
		/// <summary>
		/// Constructs the plug-in host.
		/// </summary>
		public MailGatewayPluginHost()
		{
		}

		/// <summary>
		/// Processes the specified mail in specified direction(s).
		/// </summary>
		/// <param name="processType">The type of process(es) to run the mail through.</param>
		/// <param name="fromEmailAddress">The "from" email address of the mail.</param>
		/// <param name="toEmailAddresses">The "to" email addresses of the mail.</param>
		/// <param name="mail">The mail object.</param>
		/// <param name="sender">The sender object, required for callback.</param>
		/// <returns>True if processing of the mail was successful, false otherwise.</returns>
		protected override bool ProcessMailInternal(
			PluginHostCallbackProcessingTypeEnum processType,
			string fromEmailAddress,
			string[] toEmailAddresses,
			IPluginMail mail,
			object sender)
		{
			// The flag stays false until the mail is actually handed to a queue; the finally
			// blocks use it to decide whether the transaction data still belongs to this method
			// and must be disposed.
			bool success = false;

			try
			{
				// Outbound wins: when both Outbound and Inbound are set, only the outbound queue
				// gets the mail.
				if ((processType & PluginHostCallbackProcessingTypeEnum.Outbound) == PluginHostCallbackProcessingTypeEnum.Outbound)
				{
					OutboundTransactionData outboundTransactionData = null;
					try
					{
						outboundTransactionData = new OutboundTransactionData(mail, fromEmailAddress, new List<string>(toEmailAddresses));
						if ((processType & PluginHostCallbackProcessingTypeEnum.ForceDpsAutoDiscovery) == PluginHostCallbackProcessingTypeEnum.ForceDpsAutoDiscovery)
						{
							outboundTransactionData.RoutingSetting = RoutingSettingEnum.DnsAutoDiscovery;
						}

						// DoNotAttemptAsMailExchanger takes DNS auto discovery off again, even
						// when ForceDpsAutoDiscovery just turned it on. The subtraction is done
						// only when the flag is known to be set, so it clears exactly that bit.
						if (((processType & PluginHostCallbackProcessingTypeEnum.DoNotAttemptAsMailExchanger) == PluginHostCallbackProcessingTypeEnum.DoNotAttemptAsMailExchanger) &&
							((outboundTransactionData.RoutingSetting & RoutingSettingEnum.DnsAutoDiscovery) == RoutingSettingEnum.DnsAutoDiscovery))
						{
							outboundTransactionData.RoutingSetting -= RoutingSettingEnum.DnsAutoDiscovery;
						}

						// The bit is added only when it is missing. For a flag value, |= gives the
						// same result either way.
						if (((processType & PluginHostCallbackProcessingTypeEnum.OnlyAttemptAsMailExchanger) == PluginHostCallbackProcessingTypeEnum.OnlyAttemptAsMailExchanger) &&
							((outboundTransactionData.RoutingSetting & RoutingSettingEnum.RepresentativeDomainDnsAutoDiscovery) != RoutingSettingEnum.RepresentativeDomainDnsAutoDiscovery))
						{
							outboundTransactionData.RoutingSetting |= RoutingSettingEnum.RepresentativeDomainDnsAutoDiscovery;
						}

						// Once Enqueue returns, success is true and the queue owns the data, so
						// the finally block leaves it alone. If Enqueue throws, the data is
						// disposed here.
						MailGatewayEngine.Current.OutboundQueue.Enqueue(outboundTransactionData);
						success = true;
					}
					finally
					{
						if (success == false &&
							outboundTransactionData != null)
						{
							outboundTransactionData.Dispose();
							outboundTransactionData = null;
						}
					}
				} //if
				else if ((processType & PluginHostCallbackProcessingTypeEnum.Inbound) == PluginHostCallbackProcessingTypeEnum.Inbound)
				{
					InboundTransactionData inboundTransactionData = null;
					try
					{
						// Mail injected by a plug-in arrives as if a loopback client on port 0 had
						// sent it.
						inboundTransactionData = new InboundTransactionData(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
						// The extra reference is taken for the transaction that now holds the Eml,
						// so disposing the transaction on failure does not release the caller's
						// reference.
						mail.Eml.AddReference();
						inboundTransactionData.SetContent(mail.Eml);
						inboundTransactionData.ClientName = "127.0.0.1";
						inboundTransactionData.AddMailFrom(fromEmailAddress);
						foreach (string recipient in toEmailAddresses)
						{
							inboundTransactionData.AddReceipient(recipient);
						}
						// Any result other than Error counts as success, and the queue then keeps
						// the transaction. Only an Error result leads to disposal below.
						success = (MailGatewayEngine.Current.InboundQueue.OnTransactionCompleteForceDelivery(inboundTransactionData) != TransactionCompleteResultEnum.Error);
					}
					finally
					{
						if (success == false &&
							inboundTransactionData != null)
						{
							inboundTransactionData.Dispose();
							inboundTransactionData = null;
						}
					}
				} //if
			}
			catch (Exception exception)
			{
				// No exception reaches the plug-in; every failure turns into a false return, and
				// it is logged only when the exception log is on.
				if (ExceptionLog.Enabled) ExceptionLog.Publish(exception);
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Gets whether the plug-in host has a valid license
		/// </summary>
		public override bool HasValidLicense
		{
			get
			{
				return (MailGatewayEngine.Current.HasValidLicense);
			}
		}

		/// <summary>
		/// Gets the paths of the plug-ins.
		/// </summary>
		public override string[] PluginPath
		{
			get
			{
				return Configuration.PluginPaths;
			}
		}
	}
}
