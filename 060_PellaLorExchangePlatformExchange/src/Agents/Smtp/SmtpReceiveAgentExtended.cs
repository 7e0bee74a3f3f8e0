/*
 * Extends the receive agent with recipient-time and end-of-data handlers for anonymous external
 * mail. At each RCPT command, a report is kept in the mail item's properties; it counts recipients
 * and collects addresses for honeypot, greylisting and NDR suppression. Unknown recipients in
 * accepted domains may be rerouted to a catch-all address, keeping the original address in a
 * shared property list. At end of data, the stored report may be sent to the engine, the whole
 * message may be delayed, suppressed recipients are dropped, and an original-recipients header is
 * added.
 */
using System;
using System.Collections.Generic;

using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;

using PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers;
// - ROUTING INCLUSION - BEGIN -
using System.Collections;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Common.Plugin.v1.Client.Filter;
using System.Text;
// - ROUTING INCLUSION - END -

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Smtp
{
	public sealed class SmtpReceiveAgentExtended : SmtpReceiveAgent
	{
		// - ROUTING INCLUSION - BEGIN -
		#region Dependency instances
		private readonly AddressBook _addressBook;
		/// <summary>
		/// Both lookups are taken from the server at construction and are only used by the RCPT
		/// handler; they stay null when neither extended handler is requested.
		/// </summary>
		private readonly AcceptedDomainCollection _acceptedDomains;
		#endregion // Dependency instances
		// - ROUTING INCLUSION - END -


		internal SmtpReceiveAgentExtended(
			// - ROUTING INCLUSION - BEGIN -
			SmtpServer server,
			bool processOnRcptCommand,
			// - ROUTING INCLUSION - END -
			bool processOnEndOfHeaders,
			bool processOnEndOfData) : base(processOnEndOfHeaders)
		{
			// - ROUTING INCLUSION - BEGIN -
			if (processOnRcptCommand || processOnEndOfData)
			{
				_addressBook = server.AddressBook;
				_acceptedDomains = server.AcceptedDomains;

				// If either lookup is missing, neither extended handler is attached, so the RCPT
				// code can use both without null checks.
				if ((_addressBook != null) && (_acceptedDomains != null))
				{
					if (processOnRcptCommand)
						OnRcptCommand += new RcptCommandEventHandler(SmtpReceiveAgentExtended_OnRcptCommand);

					if (processOnEndOfData)
						OnEndOfData += new EndOfDataEventHandler(SmtpReceiveAgentExtended_OnEndOfData);
				}
			}
			// - ROUTING INCLUSION - END -
		}


		// - ROUTING INCLUSION - BEGIN -
		private void SmtpReceiveAgentExtended_OnRcptCommand(ReceiveCommandEventSource source, RcptCommandEventArgs args)
		{
			EventSinkExtendedSMTPFilteringReportEmailData report = null;
			IDictionary<string, object> properties = null;

			try
			{
				// Only anonymous external sessions are filtered; authenticated or internal
				// submissions pass through without a report being created.
				if (args.SmtpSession.IsExternalConnection && (args.SmtpSession.AuthenticationSource == AuthenticationSource.Anonymous))
				{
					var mailItem = args.MailItem;
					properties = mailItem.Properties;
					var recipient = args.RecipientAddress;

					// The first recipient of a mail item creates the report, and each later
					// recipient increments the total in the stored one; the finally block writes
					// it back either way.
					if (!HandlerHelper.TryGetSerializableValue(properties, "SEM-EXTENDED-SMTP-FILTERING-REPORT-EMAIL-DATA", out report))
						report = new EventSinkExtendedSMTPFilteringReportEmailData(1, 0);
					else
						report.TotalRecipientCount++;

					// A recipient counts as unknown when the address book has no entry for it but
					// its domain is accepted.
					if ((_addressBook.Find(recipient) == null) && (_acceptedDomains.Find(recipient) != null))
					{
						report.UnknownRecipientCount++;

						if (TransportRegistrationConfiguration.IsRemoteEngineRunning)
						{
							ExtendedSMTPFilteringStateEnum currentState = ExtendedSMTPFilteringStateEnum.None;

							// The engine state is fetched only for the first unknown recipient of
							// a mail item and is cached as a byte, so later recipients reuse the
							// same decision.
							if (!HandlerHelper.TryGetValue(properties, "X-SEM-EXTENDED-SMTP-FILTERING-STATE", out currentState))
							{
								// Fetch current processing state
								currentState = HandlerHelper.GetExtendedSMTPFilteringState();

								properties.Add("X-SEM-EXTENDED-SMTP-FILTERING-STATE", (byte) currentState);

								// The honeypot flag is copied into the report only on that first
								// fetch.
								if ((currentState & ExtendedSMTPFilteringStateEnum.Honeypot) == ExtendedSMTPFilteringStateEnum.Honeypot)
									report.ReportState |= ExtendedSMTPFilteringStateEnum.Honeypot;
							}

							if (currentState != ExtendedSMTPFilteringStateEnum.None)
							{
								string recipientEmailAddress = HandlerHelper.ToSMTPAddress(recipient).ToLowerInvariant();

								if (
									((currentState & ExtendedSMTPFilteringStateEnum.Spf) == ExtendedSMTPFilteringStateEnum.Spf) ||
									((currentState & ExtendedSMTPFilteringStateEnum.Blacklist) == ExtendedSMTPFilteringStateEnum.Blacklist) ||
									((currentState & ExtendedSMTPFilteringStateEnum.Ndr) == ExtendedSMTPFilteringStateEnum.Ndr))
								{
									// Sender data is built only when greylisting is active, so the
									// routing lookup gets null otherwise.
									MailFilterSenderData mailFilterSenderData = ((currentState & ExtendedSMTPFilteringStateEnum.Greylisting) == ExtendedSMTPFilteringStateEnum.Greylisting) ? new MailFilterSenderData() : null;

									HandlerHelper.SetSmtpExtendedInfo(mailItem, properties, args.SmtpSession, mailFilterSenderData);

									string routeTo;
									ExtendedSMTPFilteringStateEnum newState;

									if (HandlerHelper.GetRoutingEmailAddress(recipientEmailAddress, mailFilterSenderData, out routeTo, out newState))
									{
										// A non-empty route means the recipient will be delivered
										// to a catch-all address, so it no longer counts as
										// unknown.
										if (!String.IsNullOrEmpty(routeTo))
											report.UnknownRecipientCount--;

										report.ReportState |= newState;

										// Honeypot recipients are only recorded, never rewritten;
										// the greylisting flag decides which list the address goes
										// into.
										if ((newState & ExtendedSMTPFilteringStateEnum.Honeypot) == ExtendedSMTPFilteringStateEnum.Honeypot)
										{
											if ((newState & ExtendedSMTPFilteringStateEnum.Greylisting) != ExtendedSMTPFilteringStateEnum.Greylisting)
												report.HoneypotOriginalRecipientAddresses.Add(recipientEmailAddress);
											else
												report.GreylistingOriginalRecipientAddresses.Add(recipientEmailAddress);
										}
										else
										{
											if ((newState & ExtendedSMTPFilteringStateEnum.Greylisting) == ExtendedSMTPFilteringStateEnum.Greylisting)
											{
												// Greylisting without honeypot defers just this
												// recipient with a temporary response.
												source.RejectCommand(HandlerHelper.RECIPIENT_DELAY_SMTP_RESPONSE);
											}
											else
											{
												if (!String.IsNullOrEmpty(routeTo))
												{
													List<string> listOrigRecipients;

													// The original-address list is created once per mail
													// item and shared by later recipients; end of data
													// turns it into a header.
													if (!HandlerHelper.TryGetValue(properties, "X-SEM-CATCHALL_ORIGINAL_RECIPIENTS", out listOrigRecipients))
													{
														listOrigRecipients = new List<string>();
														properties.Add("X-SEM-CATCHALL_ORIGINAL_RECIPIENTS", listOrigRecipients);
													}

													listOrigRecipients.Add(recipientEmailAddress);

													// The envelope recipient is replaced, so the message
													// is delivered to the catch-all address instead.
													args.RecipientAddress = new RoutingAddress(routeTo);
												}

												if ((newState & ExtendedSMTPFilteringStateEnum.SuppressNdr) == ExtendedSMTPFilteringStateEnum.SuppressNdr)
													report.SuppressNDREmailAddresses.Add(HandlerHelper.ToSMTPAddress(recipient));
											}
										}
									}
									else
									{
										// When the lookup fails, the recipient is still recorded
										// for honeypot, and for NDR suppression if the cached
										// state requests it.
										if ((newState & ExtendedSMTPFilteringStateEnum.Honeypot) == ExtendedSMTPFilteringStateEnum.Honeypot)
											report.HoneypotOriginalRecipientAddresses.Add(recipientEmailAddress);

										if ((currentState & ExtendedSMTPFilteringStateEnum.SuppressNdr) == ExtendedSMTPFilteringStateEnum.SuppressNdr)
										{
											report.SuppressNDREmailAddresses.Add(recipientEmailAddress);

											report.ReportState |= ExtendedSMTPFilteringStateEnum.SuppressNdr;
										}
									}
								}
								else
								{
									// Without SPF, blacklist or NDR states, no routing lookup is
									// made and the cached state alone decides the lists.
									if ((currentState & ExtendedSMTPFilteringStateEnum.SuppressNdr) == ExtendedSMTPFilteringStateEnum.SuppressNdr)
									{
										report.SuppressNDREmailAddresses.Add(recipientEmailAddress);

										report.ReportState |= ExtendedSMTPFilteringStateEnum.SuppressNdr;
									}

									if ((currentState & ExtendedSMTPFilteringStateEnum.Honeypot) == ExtendedSMTPFilteringStateEnum.Honeypot)
										report.HoneypotOriginalRecipientAddresses.Add(recipientEmailAddress);
								}
							}

							// A completed exchange with the engine clears the unresponsive
							// counter.
							ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
						}
					}
					else if (TransportRegistrationConfiguration.IsRemoteEngineRunning && TransportRegistrationConfiguration.GreylistingEnabled)
					{
						MailFilterSenderData mailFilterSenderData = new MailFilterSenderData();

						HandlerHelper.SetSmtpExtendedInfo(mailItem, properties, args.SmtpSession, mailFilterSenderData);

						if (HandlerHelper.ShouldGreylist(HandlerHelper.ToSMTPAddress(args.RecipientAddress), mailFilterSenderData))
							source.RejectCommand(HandlerHelper.RECIPIENT_DELAY_SMTP_RESPONSE);

						ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
					}
				}
			}
			catch (Exception ex)
			{
				HandlerHelper.HandleException(ex);
			}
			finally
			{
				// Writing the report back in finally keeps the counts and lists changed above even
				// when processing threw; a failure of that write is ignored.
				if ((properties != null) && (report != null))
				{
					try
					{
						HandlerHelper.AddSerializableValue(properties, "SEM-EXTENDED-SMTP-FILTERING-REPORT-EMAIL-DATA", report);
					}
					catch (Exception) { }
				}
			}
		}


		private static void SmtpReceiveAgentExtended_OnEndOfData(ReceiveMessageEventSource source, EndOfDataEventArgs args)
		{
			try
			{
				var mailItem = args.MailItem;
				var properties = mailItem.Properties;

				EventSinkExtendedSMTPFilteringReportEmailData report;
				if (HandlerHelper.TryGetSerializableValue(properties, "SEM-EXTENDED-SMTP-FILTERING-REPORT-EMAIL-DATA", out report))
				{
					ExtendedSMTPFilteringStateEnum reportState = report.ReportState;

					// The engine report is sent for catch-all, or for honeypot unless SPL
					// reloading is also flagged.
					var hasCatchallOrHoneypotState = ((reportState & ExtendedSMTPFilteringStateEnum.Catchall) == ExtendedSMTPFilteringStateEnum.Catchall) || (((reportState & ExtendedSMTPFilteringStateEnum.Honeypot) == ExtendedSMTPFilteringStateEnum.Honeypot) && ((reportState & ExtendedSMTPFilteringStateEnum.SPLReloading) != ExtendedSMTPFilteringStateEnum.SPLReloading));

					if (hasCatchallOrHoneypotState && TransportRegistrationConfiguration.IsRemoteEngineRunning)
					{
						HandlerHelper.SmtpAgentReportEmail(mailItem, report);

						ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
					}

					if ((reportState & ExtendedSMTPFilteringStateEnum.Greylisting) == ExtendedSMTPFilteringStateEnum.Greylisting)
					{
						// Any greylisted recipient makes the whole message receive a temporary
						// rejection, so the recipient and header steps below are skipped.
						source.RejectMessage(HandlerHelper.RECIPIENT_DELAY_SMTP_RESPONSE);
					}
					else
					{
						if ((reportState & ExtendedSMTPFilteringStateEnum.SuppressNdr) == ExtendedSMTPFilteringStateEnum.SuppressNdr)
						{
							int recordCount = report.SuppressNDREmailAddressesCount;

							if (recordCount != 0)
							{
								var recipientFilters = report.SuppressNDREmailAddresses;
								// Matches are collected first and removed after the loop, because
								// removing from Recipients while enumerating it would break the
								// enumeration.
								var removeRecipients = new List<EnvelopeRecipient>(recordCount);

								foreach (var recipient in mailItem.Recipients)
								{
									var recipientSmtpAddress = HandlerHelper.ToSMTPAddress(recipient.Address);
									// Both forms are checked because the report holds lowercased
									// addresses and also addresses added without lowercasing.
									if (recipientFilters.Contains(recipientSmtpAddress) || recipientFilters.Contains(recipientSmtpAddress.ToLowerInvariant()))
										removeRecipients.Add(recipient);
								}

								foreach (var recipient in removeRecipients)
									mailItem.Recipients.Remove(recipient);
							}
						}

						List<string> listOrigRecipients;
						// When every recipient was removed, or nothing was rerouted, no header is
						// written.
						if ((mailItem.Recipients.Count != 0) && HandlerHelper.TryGetValue(properties, "X-SEM-CATCHALL_ORIGINAL_RECIPIENTS", out listOrigRecipients))
						{
							var mimeDocument = mailItem.Message.MimeDocument;
							var headerList = mimeDocument.RootPart.Headers;

							var origRecipientsTextHeader = headerList.FindFirst("X-PellaLor-Original-Recipients");
							// An existing header is left untouched, so a header that is already on
							// the message is never duplicated or overwritten.
							if (origRecipientsTextHeader == null)
							{
								var listCount = listOrigRecipients.Count;
								var sbRecipientsHeader = new StringBuilder((listCount * 48));
								for (var i = 0; i != listCount; i++)
								{
									if (sbRecipientsHeader.Length != 0)
										sbRecipientsHeader.Append(';');

									sbRecipientsHeader.Append(listOrigRecipients[i]);
								}

								var lastChild = headerList.LastChild;
								var origRecipientsHeader = new TextHeader("X-PellaLor-Original-Recipients", sbRecipientsHeader.ToString());
								// The new header is inserted just before the current last header,
								// not appended after it.
								headerList.InsertBefore(origRecipientsHeader, lastChild);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandlerHelper.HandleException(ex);
			}
		}
		// - ROUTING INCLUSION - END -
	}
}
