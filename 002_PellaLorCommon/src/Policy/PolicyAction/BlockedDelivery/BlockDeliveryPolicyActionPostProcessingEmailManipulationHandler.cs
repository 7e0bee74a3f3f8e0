using System.Collections.Generic;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
	/// <summary>
	/// A class implementing the <see cref="IPolicyActionPostProcessingEmailManipulationHandler"/> interface
	/// to send a block e-mail notification.
	/// </summary>
	internal sealed class BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler : IPolicyActionPostProcessingEmailManipulationHandler
	{
		#region Nested types

		/// <summary>
		/// Information blocked e-mail recepients.
		/// </summary>
		private sealed class BlockInfo
		{
			#region Fields

			/// <summary>
			/// A list containing the recepients of the message.
			/// </summary>
			internal readonly List<string> MailTo;

			/// <summary>
			/// The block reason.
			/// </summary>
			internal readonly string Reason;

			#endregion

			#region Constructors

			/// <summary>
			/// Intiailizes a new instance of the <see cref="BlockInfo"/> class.
			/// </summary>
			/// <param name="mailTo">An address in the format specified by RFC 822's addr-spec.</param>
			/// <param name="reason">The reason.</param>
			internal BlockInfo(string mailTo, string reason)
			{
				// Each block starts out with one recipient; more recipients are appended when
				// handlers with the same reason are merged.
				MailTo = new List<string>(1);
				MailTo.Add(mailTo);
				Reason = reason;
			}

			#endregion

			#region Internal methods

			/// <summary>
			/// Formats the mail to.
			/// </summary>
			/// <param name="output">The formatted output.</param>
			internal void FormatMailTo(StringBuilder output)
			{
				int count = MailTo.Count;
				// The builder is reused across blocks, so it is cleared first to keep earlier
				// recipients out of the text.
				output.Length = 0;
				output.EnsureCapacity(count * 20);
				output.Append("<br/><br/>");
				for (int i = 0; i != count; i++)
				{
					// Addresses go into an HTML body and are therefore encoded.
					output.Append(Functions.HtmlEncode(MailTo[i]));
					output.Append("<br/>");
				}
				output.Append("<br/>");
			}

			#endregion
		}

		#endregion

		#region Fields

		/// <summary>
		/// Contains information about the message sender.
		/// </summary>
		private readonly IPluginUser _sender;

		/// <summary>
		/// The original subject of the e-mail.
		/// </summary>
		private readonly string _subject;

		/// <summary>
		/// A reference to the plugin host object.
		/// </summary>
		private readonly Common.Plugin.v1.Server.IPluginHost _pluginHost;

		/// <summary>
		/// A collection of blocked mail addresses.
		/// </summary>
		private readonly List<BlockInfo> _blockInfo = new List<BlockInfo>(1);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new empty instance of the <see cref="BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler"/> class.
		/// </summary>
		private BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler"/> class.
		/// </summary>
		/// <param name="sender">Contains information about the message sender.</param>
		/// <param name="subject">The original subject of the e-mail.</param>
		/// <param name="mailTo">An address in the format specified by RFC 822's addr-spec.</param>
		/// <param name="reason">The reason.</param>
		/// <param name="pluginHost">A reference to the plugin host object.</param>
		internal BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler(
			IPluginUser sender,
			string subject,
			string mailTo,
			string reason,
			Common.Plugin.v1.Server.IPluginHost pluginHost)
		{
			// A handler always holds at least one block, so Apply always sends a notification
			// unless the list has been emptied.
			_blockInfo.Add(new BlockInfo(mailTo, reason));
			_sender = sender;
			_subject = subject;
			_pluginHost = pluginHost;
		}

		#endregion

		#region IPolicyActionPostProcessingEmailManipulationHandler Members

		/// <summary>
		/// Applies the manipulation.
		/// </summary>
		/// <param name="deleteMail">if set to <see langword="true"/> the email needs to be deleted; otherwise the email is okay to be released.</param>
		public void Apply(out bool deleteMail)
		{
			int count = _blockInfo.Count;
			if (0 != count)
			{
				StringBuilder body = new StringBuilder(512);
				StringBuilder mailTo = new StringBuilder(512);
				// Text 2 receives the encoded original subject as {0}; text 3 later receives the
				// recipient list as {0} and the bold reason as {1}.
				body.AppendFormat(BlockedDeliveryPolicyActionTextResource.GetText(_sender.LanguageID, 2), Functions.HtmlEncode(_subject));
				body.Append("<br/><br/>");
				string formatString = BlockedDeliveryPolicyActionTextResource.GetText(_sender.LanguageID, 3);
				// A do-while is used because count is already known to be non-zero; the separator
				// goes only between blocks, never after the last one.
				int n = 0;
				do
				{
					BlockInfo bi = _blockInfo[n];
					bi.FormatMailTo(mailTo);
					body.AppendFormat(formatString, mailTo, "<br/><b>" + Functions.HtmlEncode(bi.Reason) + "</b>");
					if (++n != count)
					{
						body.Append("<br/><br/><br/>");
					}
				} while (n != count);
				Plugin.v1.IPluginMail notificationMessage = null;
				try
				{
					Plugin.v1.UserDirectory.IPluginUsergroup usergroup = _pluginHost.UsergroupList.GetUsergroup(_sender.UsergroupID);
					string mailFrom = MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress);
					// Anything that throws after this point still disposes the message in the
					// finally block; the exception itself is passed on to the caller.
					notificationMessage = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true).CreateSolutionEmail(body, true, null);
					notificationMessage.Subject = BlockedDeliveryPolicyActionTextResource.GetText(_sender.LanguageID, 4);
					notificationMessage.From = (new MailStrategy.MailboxData(mailFrom));
					List<MailStrategy.MailboxData> mailTos = new List<MailStrategy.MailboxData>(1);
					mailTos.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(_sender.PrimarySMTPAddress)));
					notificationMessage.To = mailTos;
					// Asks receiving systems not to auto-reply to the notification, so no reply
					// loop builds up between them and the system sender.
					notificationMessage.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
					notificationMessage.AllHeaders.Add(new MailHeaderItem("Return-Path", mailFrom));
					_pluginHost.SendMail(Plugin.v1.Server.PluginHostCallbackProcessingTypeEnum.Active, mailFrom, _sender.PrimarySMTPAddress, notificationMessage, this);
				}
				finally
				{
					if (null != notificationMessage)
					{
						notificationMessage.Dispose();
						notificationMessage = null;
					}
				}
			}
			// The notification never asks for the mail to be deleted; whether it is stopped is
			// decided by the policy result the action returns.
			deleteMail = false;
		}

		/// <summary>
		/// returns a value indicating whether the other handler was concat with this one.
		/// </summary>
		/// <param name="other">The other handler.</param>
		/// <returns></returns>
		public bool TryConcat(IPolicyActionPostProcessingEmailManipulationHandler other)
		{
			BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler blockDeliveryPolicyActionPostProcessingEmailManipulationHandler =
				(other as BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler);
			if (null != blockDeliveryPolicyActionPostProcessingEmailManipulationHandler)
			{
				Concat(blockDeliveryPolicyActionPostProcessingEmailManipulationHandler);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Concats the specified object.
		/// </summary>
		/// <param name="other">Another blocked delivery manipulation handler object.</param>
		private void Concat(BlockDeliveryPolicyActionPostProcessingEmailManipulationHandler other)
		{
			// Only blocks that existed before the merge are searched, so two blocks from the other
			// handler with the same reason stay separate.
			int baseCount = _blockInfo.Count;
			List<BlockInfo> otherInfoCollection = other._blockInfo;
			for (int oi = 0, oc = otherInfoCollection.Count; oi != oc; oi++)
			{
				BlockInfo currentOtherInfo = otherInfoCollection[oi];
				bool alreadyReferenced = false;
				for (int bi = 0; bi != baseCount; bi++)
				{
					BlockInfo bia = _blockInfo[bi];
					// Reasons are compared with ordinal string equality; two reasons that differ
					// only in case become separate blocks in the notification.
					if (currentOtherInfo.Reason == bia.Reason)
					{
						bia.MailTo.AddRange(currentOtherInfo.MailTo);
						alreadyReferenced = true;
					}
				}
				if (!alreadyReferenced)
				{
					// The block object is shared, not copied, so recipients added to it later also
					// appear in the other handler's list.
					_blockInfo.Add(currentOtherInfo);
				}
			}
		}

		#endregion
	}
}
