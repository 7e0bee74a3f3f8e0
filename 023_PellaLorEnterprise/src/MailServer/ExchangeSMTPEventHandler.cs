/*
 * Implements an SMTP arrival event sink that sends each new message's envelope recipients and
 * sender to a remote exchange server object for a check. If the check returns BLOCK or FLAGGED,
 * the message gets a message ID, is saved to a file and sent for processing, and is then replaced,
 * rerouted to its sender or marked for deletion, depending on the reply. All calls share one
 * static BaseEventHandler for settings, remote calls, file handling and the failure counter. The
 * handler stamps an X-SEM-SMTP header on messages it has handled, and skips any message that
 * already carries one.
 */
using System;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.EnterpriseServices;

using ADODB;

using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.COM.ADO;
using Field = ADODB.Field;


namespace PellaLor.Enterprise.MailServer
{
	[Guid("FF3BE513-502D-492b-BB2E-BAF14DD3F68C")]
	[ProgId("PellaLor.SMTPProcessor")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Transaction(TransactionOption.Disabled)]
	[JustInTimeActivation (true)]
	[EventTrackingEnabled (true)]
	public class ExchangeSMTPEventHandler : ServicedComponent, CDO.ISMTPOnArrival, SEO.IEventIsCacheable
	{
		/// <summary>
		/// Static, so every instance and every call shares its state, including _failureCount.
		/// </summary>
		static private BaseEventHandler _baseEventHandler = new BaseEventHandler();

		public ExchangeSMTPEventHandler()
		{
		}

		#region CDO implementation
		/// <summary>
		/// Defines a method that is called whenever the messages are arrived to 
		/// SMTP Server.
		/// </summary>
		/// <param name="msg">Incoming message</param>
		/// <param name="EventStatus">Status of the message; can be used by the event to
		/// inform SMTP Service to skip remaining events.</param>
		[MTAThread]
		[AutoComplete]
		public void OnArrival(CDO.IMessage msg, ref CDO.CdoEventStatus EventStatus)
		{
			int messageStatus = 0;
			CDO.CdoEventStatus cdoEventStatus = CDO.CdoEventStatus.cdoRunNextSink;
			
			if (_baseEventHandler.IsEnabled == false)
				return;

			Fields fields = null;
			try
			{
				fields = msg.Fields;

				// A message that already has this header was stamped by this handler, so it is not
				// checked a second time.
				if (fields["urn:schemas:mailheader:X-SEM-SMTP"].Value != null)
					return;
				
				#region Get SMTP addresses leave the rest of the function on exception

				Field field;
				object valueObj = null;

				// get list of TO address
				ArrayList toAddrsList = new ArrayList();
				if ((field = msg.EnvelopeFields[@"http://schemas.microsoft.com/cdo/smtpenvelope/recipientlist"]) != null)
				{
					if ((valueObj = field.Value) != null)
					{
						string toAddrsStr = valueObj.ToString(); // SMTP:to_addr1; SMTP:to_addr2;

						int toAddrsStrLen = toAddrsStr.Length;
						// The parser expects entries like "SMTP:a@x;SMTP:b@y;", with no space
						// after the semicolon. offsIdx=5 skips the first "SMTP:". The ';' at 8
						// yields "a@x", and 8+6=14 lands on "b@y". The ';' at 17 yields "b@y", and
						// 23 is past the length of 18, so the loop stops. A final entry with no
						// ';' after it is not added.
						int idx, offsIdx = 5; // at least one address
						do
						{
							idx = toAddrsStr.IndexOf(';', offsIdx);
							if (idx != -1)
							{
								toAddrsList.Add(toAddrsStr.Substring(offsIdx, idx - offsIdx)); // (SMTP:)to_addr; 
								offsIdx = idx + 6; // skip ( SMTP:)
							}
						} while (idx != -1 && offsIdx < toAddrsStrLen);
					}
				}

				// With no recipients the method returns at once; the finally block still sets
				// EventStatus to run the next sink.
				if (toAddrsList.Count == 0)
					return;
				
				// get the from address
				string fromAddr = "";
				if ((field = fields["urn:schemas:httpmail:fromemail"]) != null &&
					(valueObj = field.Value) != null)
				{
					// microsoft exchange plain message
					fromAddr = valueObj.ToString();
				} 
				else if ((field = fields["urn:schemas:mailheader:from"]) != null &&
					(valueObj = field.Value) != null)
				{
					// sendmail from exchange2003
					string fromAddrStr = valueObj.ToString(); // "bob"<bob@8c11ba118a304b6>
					// For "a <b@c>", '<' is at 2, so idx2=3, and '>' is at 6, so the length is 3
					// and the result is "b@c". Without '<', idx2 is 0. Without '>', the address
					// runs to the end of the string.
					int idx1 = fromAddrStr.LastIndexOf(">");
					int idx2 = fromAddrStr.LastIndexOf("<") + 1;
					fromAddr = fromAddrStr.Substring(idx2, idx1 == -1 ? fromAddrStr.Length - idx2 : idx1 - idx2);
				} 
				else if ((field = fields["urn:schemas:httpmail:sender"]) != null &&
					(valueObj = field.Value) != null)
				{
					// sendmail from exchange2003
					string fromAddrStr = valueObj.ToString(); // "bob"<bob@8c11ba118a304b6>
					int idx1 = fromAddrStr.LastIndexOf(">");
					int idx2 = fromAddrStr.LastIndexOf("<") + 1;
					fromAddr = fromAddrStr.Substring(idx2, idx1 == -1 ? fromAddrStr.Length - idx2 : idx1 - idx2);
				} 
				else if ((field = fields["urn:schemas:httpmail:reply-to"]) != null &&
					(valueObj = field.Value) != null)
				{
					// sendmail from exchange2003
					string fromAddrStr = valueObj.ToString(); // "bob"<bob@8c11ba118a304b6>
					int idx1 = fromAddrStr.LastIndexOf(">");
					int idx2 = fromAddrStr.LastIndexOf("<") + 1;
					fromAddr = fromAddrStr.Substring(idx2, idx1 == -1 ? fromAddrStr.Length - idx2 : idx1 - idx2);
				}

				string[] toAddrsArr = toAddrsList.ToArray(typeof(string)) as string[];

				#endregion

				// Only a proxy for the remote object is built here. Connection errors appear at
				// the first call and go to the outer catch.
				IExchangeServer exchangeServer =
					(IExchangeServer)Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
				
				// The boxed result is compared with BLOCK and FLAGGED. Any other value leaves
				// messageStatus at 0 and the message untouched.
				int checkResult = (int)_baseEventHandler.
					CallAndWait(
					false,
					false,
					new DoSMTPCheckDelegate(exchangeServer.DoSMTPCheck),
					new object[]
						{
							/*to*/ toAddrsArr,
							/*from*/ fromAddr
						});
				
				if (checkResult == BaseEventHandler.BLOCK ||
					checkResult == BaseEventHandler.FLAGGED)
				{
					#region Save messageID

					string messageID = null;

					if ((field = fields["urn:schemas:mailheader:message-id"]) != null &&
						(valueObj = field.Value) != null)
					{
						messageID = valueObj.ToString();
					}
					else
					{
						// A new ID is written into the message and saved, so the ID passed to
						// ProcessSMTPMessage matches the stored message.
						messageID = _baseEventHandler.CreateMessageID();

						// field is non-null here only when the header exists but has no value.
						if (field != null) // existing object
							field.Value = messageID;
						else
							fields["urn:schemas:mailheader:message-id"].Value = messageID;

						fields.Update();
					
						msg.DataSource.Save(); // flush changes made
					}
					
					#endregion

					#region Save original message to be checked

					string filename = _baseEventHandler.GenerateFilename();

					if (_baseEventHandler.SaveMessage(ref msg, ref filename))
					{
						#region Call CheckSMTPMessage to remote manager service
						
						string responseFilename = (string)_baseEventHandler.
							CallAndWait(
							false,
							false,
							new ProcessSMTPMessageDelegate(exchangeServer.ProcessSMTPMessage),
							new object[]
							{
								messageID,
								filename,
								/*from*/
								fromAddr,
								/*to*/
								toAddrsArr
							});
						
						#endregion

						#region Replace message with the received content
					
						if (responseFilename.Length > 0)
						{
							if (checkResult == BaseEventHandler.FLAGGED)
							{
								// The fixed marker in the reply means deletion rather than a
								// replacement file name.
								if(responseFilename == "{C020D21D-B871-4940-9975-1CAA75C9F36D}{DeleteMessage}")
								{
									messageStatus = 3;
								}
								else
								{
									// Redirect the message to the sender
									msg.EnvelopeFields[@"http://schemas.microsoft.com/cdo/smtpenvelope/recipientlist"].Value = "SMTP:" + fromAddr;
									msg.EnvelopeFields.Update();

									// use ado classic to replace message
									ADODB.Stream replaceStm = null;
									// A failed load is swallowed on this path, so the message is
									// still saved and messageStatus becomes 2.
									try
									{
										replaceStm = msg.GetStream();
									
										if (MessageFileStore.LoadMessageContent(ref replaceStm, responseFilename, StreamTypeEnum.adTypeText) == false)
											throw new Exception("Could not save message");
									}
									catch
									{}
									finally
									{
										ADOHelper.CloseStream(ref replaceStm, false);
									}
									msg.DataSource.Save(); // flush changes made
									
									messageStatus = 2;
								}
							}
							else
							if (checkResult == BaseEventHandler.BLOCK)
							{
								if(responseFilename == "{C020D21D-B871-4940-9975-1CAA75C9F36D}{DeleteMessage}")
								{
									messageStatus = 3;
								}
								else
								{
									messageStatus = 2;

									ADODB.Stream replaceStm = null;
									try
									{
										replaceStm = msg.GetStream();
									
										if (MessageFileStore.LoadMessageContent(ref replaceStm, responseFilename, StreamTypeEnum.adTypeText) == false)
											throw new Exception("Could not save message");
									}
									catch
									{ throw; }
									finally
									{
										ADOHelper.CloseStream(ref replaceStm, false);
									}
									msg.DataSource.Save(); // flush changes made
								}
							}
						}
						else // communication error, pass the message
						{
							messageStatus = 1;
						}

						#endregion
					}
					else
					{
						// If the save fails, the message may be written again with the extra flag.
						// It then returns without setting any status.
						if (_baseEventHandler._writeMalformedMessages)
						{
							_baseEventHandler.SaveMessage(ref msg, ref filename, true);
						}
						return;
					}

					#endregion
				} // if check

				if (messageStatus == 3)
				{
					// Only this outcome changes EventStatus, stopping the remaining sinks after
					// the envelope status is saved.
					msg.EnvelopeFields[@"http://schemas.microsoft.com/cdo/smtpenvelope/messagestatus"].Value = 3;
					msg.EnvelopeFields.Update();
					msg.DataSource.Save();
					cdoEventStatus = CDO.CdoEventStatus.cdoSkipRemainingSinks;
				}
				else if (messageStatus != 0 && _baseEventHandler.WriteHeaders)
				{
					// The header records 1, 2 or 3 and is written only when WriteHeaders is set.
					fields["urn:schemas:mailheader:X-SEM-SMTP"].Value = messageStatus;
					fields.Update();
					msg.DataSource.Save();
				}
			}
			catch (Exception ex)
			{
				_baseEventHandler._failureCount++;
				// The count is shared across calls, so log entries are written at failures 10, 20,
				// … 90 and never after 99.
				if (_baseEventHandler._failureCount < 100 &&
						_baseEventHandler._failureCount % 10 == 0)
				{
					// A failure while logging is ignored so the event still finishes normally.
					try {
						System.Diagnostics.EventLog.WriteEntry("PellaLor", 
							"PellaLor Exchange Module SMTP failed " + _baseEventHandler._failureCount + " times, please check that the PellaLor service is running.\n\n" + ex.ToString(),
							System.Diagnostics.EventLogEntryType.Error
							);
					} 
					catch {}
				}
			}
			finally
			{
				fields = null;
				// EventStatus is always assigned here, on every return path and after exceptions.
				EventStatus = cdoEventStatus;
			}
		}
		#endregion
		
		public void IsCacheable()
		{
		}

		// create delegate types
		private delegate Int32 DoSMTPCheckDelegate(string[] toAddrs, string fromAddrs);
		/// <summary>
		/// The signatures match ProcessSMTPMessage and DoSMTPCheck on IExchangeServer, so
		/// CallAndWait can call them through a delegate with an object array of arguments.
		/// </summary>
		private delegate string ProcessSMTPMessageDelegate(string messageID, string filename, string fromAddr, string[] toAddrs);
	}
}
