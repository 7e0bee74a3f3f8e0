/*
 * Registers an end-of-headers handler, but only when the constructor flag asks for it. The handler
 * records SMTP session details on the mail item. When an incoming X-PellaLor-UPID header passes
 * validation, it also marks the item as processed and removes that header. Any exception is
 * swallowed, so the message continues normally.
 */
using System;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport.Smtp;
using PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers;
using PellaLor.Enterprise.Platform.IIS.SMTP;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Smtp
{
	public class SmtpReceiveAgent : Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgent
	{
		internal SmtpReceiveAgent(bool processOnEndOfHeaders)
		{
			if (processOnEndOfHeaders)
				OnEndOfHeaders += new EndOfHeadersEventHandler(SmtpReceiveAgent_OnEndOfHeaders);
		}


		private static void SmtpReceiveAgent_OnEndOfHeaders(ReceiveMessageEventSource source, EndOfHeadersEventArgs args)
		{
			try
			{
				SmtpSession session = args.SmtpSession;
				var mailItem = args.MailItem;
				var properties = mailItem.Properties;

				HandlerHelper.SetSmtpExtendedInfo(mailItem, properties, session);

				// The property check makes this marking happen at most once per mail item; the
				// empty string stored below only signals that the check already succeeded.
				if (!properties.ContainsKey("X-PellaLor-UPID"))
				{
					Header upidHeader = args.Headers.FindFirst("X-PellaLor-UPID");
					if ((upidHeader != null) && EngineStateVerificator.ValidateUniqueProcessingID(upidHeader.Value))
					{
						properties.Add("X-SEM-PROCESSED", null); // No engine communication required!
						properties.Add("X-PellaLor-UPID", string.Empty);

						upidHeader.RemoveFromParent();
					}
				}
			}
			catch (Exception) { }
		}
	}
}
