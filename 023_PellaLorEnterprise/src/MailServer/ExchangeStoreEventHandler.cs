/*
 * Acts as a synchronous Exchange store event sink, hosted as a COM+ serviced component. On save it
 * reads the item's event record, asks a remote IExchangeServer (reached through
 * Activator.GetObject) what to do with the message, and applies the returned actions to the
 * record. The static _baseEventHandler is shared by every instance and call; it holds the
 * configuration flags, the failure counter, logging and helper methods. Writing SKIPSINK into the
 * event info's Data marks an event as handled, so later phases and other sinks stop early. Three
 * flag patterns are handled: a forced begin phase of a new delivery, the committed delivery, and
 * other committed new items.
 */
using System;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Text;

using CDO;
using SEO;
using ADODB;
using static PellaLor.Enterprise.Configuration ;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.Web.Mail;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Exchange store event sink that passes messages on to the exchange server component.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Transaction(TransactionOption.Disabled)]
    [JustInTimeActivation(true)]
    [ProgId("PellaLor.SinkProcessor")]
    [Guid ("39AaF165-7EfA-9300-6090-0DD9D8FD64EF")]
    [EventTrackingEnabled(true)]
	public class ExchangeStoreEventHandler : ServicedComponent, IExStoreSyncEvents, IEventIsCacheable
    {
		/// <summary>
		/// These delegates wrap IExchangeServer methods so that CallAndWait can invoke them with an
		/// object array, whose elements must match the delegate parameters in order and type.
		/// </summary>
		private delegate void RegisterDLLsDelegate();
		private delegate string[] DoSinkProcessingDelegate(string bstrURLItem, string messageID);
		private delegate string[] ProcessSinkMessageDelegate2(string uniqueUserID, string bstrURLItem, string messageID, string filename, bool isInternalEmail);
		private delegate void ProcessClientMessageDelegate(string bstrURLItem);
		private delegate void ProcessMessageDelegate(string bstrURLItem, string messageID);
		private delegate void MarkAsReadDelegate(string messageUri, bool isRead);
		private delegate void CreatePellaLorFolderDelegate(string path);
		private delegate void WriteExceptionLogMessageDelegate(string message, int pLogLevel);
		private delegate void WriteActivityLogMessageDelegate(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);
		private delegate void WriteNotificationMessageDelegate(string message);
		private delegate void LogToFileDelegate(string filepath, string message);
		private delegate void LogToDirectoryDelegate(string message);

		/// <summary>
		/// Static, so its flags and _failureCount outlive each just-in-time activated instance and
		/// are shared by all calls in the process.
		/// </summary>
		private static BaseEventHandler _baseEventHandler = new BaseEventHandler();

        public ExchangeStoreEventHandler()
        {
		}

		/// <summary>
		/// OnSyncSave handles the processing of the email message, and calls the inspection proxy.
		/// </summary>
		[MTAThread]
		[AutoComplete]
		public void OnSyncSave(CDO.IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
		{
			// Data equal to SKIPSINK means the event has already been handled; every branch below
			// checks it and returns when it is set.
			const int SKIPSINK = 2;
			const int LOG_LEVEL_DEBUG = 3;
			const string IPM_CONTENT_CLASS = "urn:content-classes:message";
			const string FILENAME_FORMAT_ERROR = "{0}\\error\\{1}.tmp";
			const string PR_INTERNET_MESSAGE_HEADERS_PREFIX = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
			const string URN_MAIL_HEADER_PREFIX = "urn:schemas:mailheader:";
			const string PR_NONMAPI_SMTP_FROM_W = PR_INTERNET_MESSAGE_HEADERS_PREFIX + "X-SEM-SMTP";
			const string PR_CONTENT_CLASS_W = "DAV:contentclass";
			const string PR_INTERNET_MESSAGE_ID_W = "http://schemas.microsoft.com/mapi/proptag/0x1035001E";
			const string PR_TRANSPORT_MESSAGE_HEADERS_W = "http://schemas.microsoft.com/mapi/proptag/x007d001f";
			const string PR_FLAG_STATUS = "http://schemas.microsoft.com/mapi/proptag/x40760003";
			const string ACTION_SCAN = "undefined";
			const string ACTION_BLOCK = "block";
			const string ACTION_HEADER = "header";
			const string ACTION_SUBJECT = "subject";
			const string ACTION_REPLACE = "replace";
			const string ACTION_MOVE = "move";
			const string ACTION_MARKASREAD = "markasread";
			const string ACTION_DELETE = "delete";
			const string EXCHANGE_CLIENT_INTERNAL_FOLDER_GUID = "SEM-{542B1694-52FE-457d-AE04-28119274CAB6}";
			const string EXCHANGE2000_CLIENT_INTERNAL_FOLDER_GUID = "SF{542B1694-52FE-457d-AE04-28119274CAB6}";

			string messageid = "";

			try 
			{
				// An empty URL or a disabled handler returns at once; the outer finally still
				// releases pEventInfo.
				if (bstrURLItem == "" || _baseEventHandler.IsEnabled == false)
				{
					return;
				}

				CDO.EVT_SINK_FLAGS flags = (EVT_SINK_FLAGS) lFlags;


				// Matches only when the flags equal exactly begin + init-new + delivered, so a
				// save carrying any extra flag bit does not enter this branch.
				if (_baseEventHandler._forceSinkProcessing && flags == (CDO.EVT_SINK_FLAGS.EVT_SYNC_BEGIN | CDO.EVT_SINK_FLAGS.EVT_INITNEW | CDO.EVT_SINK_FLAGS.EVT_IS_DELIVERED))
				{
					ADODB.Record eventRecord = null;
					ADODB.Stream msgStream = null;
					string messageFilename = null;
					// procLocation records the last step reached; the catch below puts it in the
					// error text and uses the values 0 and 1 to decide whether to re-register
					// DLLs.
					ushort procLocation = 0;

					// Force sink processing

					try 
					{
						if(((CDO.IExStoreDispEventInfo) pEventInfo).Data == SKIPSINK)
						{
							// Another Event Sink already handled the message, we will thus do nothing.
							return;
						}

						eventRecord = ((CDO.IExStoreDispEventInfo) pEventInfo).EventRecord as ADODB.Record;
						procLocation = 1;

						if (eventRecord != null)
						{
							ADODB.Fields fields = null;

							ADODB.Field field = null; 

							ADODB.Field contentClassField = null; 

							object itemValue = null;

							fields = eventRecord.Fields;
							procLocation = 2;
							// The content-class check runs only when content-type filtering,
							// header writing and SMTP filtering are all enabled.
							if (_baseEventHandler._contentTypeFiltering && _baseEventHandler._writeHeaders && _baseEventHandler._smtpFilteringEnabled)
							{
								procLocation = 3;
								if ((field = fields[PR_NONMAPI_SMTP_FROM_W]) == null || (itemValue = field.Value) == null)
								{
									procLocation = 4;
									// there is no X-SEM-SMTP header or its value is empty

									// let's check if this is a real message
									bool isMessage = true;
									try
									{
										if ((contentClassField = fields[PR_CONTENT_CLASS_W]) != null)
										{
											if ((itemValue = contentClassField.Value) != null)
											{
											
												// The value is lowercased and trimmed before
												// comparing, so " URN:Content-Classes:Message "
												// still counts as a message.
												isMessage = itemValue.ToString().ToLower().Trim() == IPM_CONTENT_CLASS;
											}
										}
									}
									catch (System.Exception)
									{
                                        _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "content-class situation does not apply");
									}
									procLocation = 5;
									if (!isMessage)
									{
										procLocation = 6;
										// appears to be plumbing, lets not process the sink
										((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
                                        _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "content-class is set to ignore this email, skipping");
										procLocation = 7;
										return;
									}
								}
                                else
                                {
                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "message-id is present, so it is an existing message, thus lets skipsink");
                                }
							}

							procLocation = 8;
							// An item without an internet message ID is never processed: it is
							// marked SKIPSINK and is optionally saved to the error folder first.
							bool hasMessageId = false;
							if ((field = fields[PR_INTERNET_MESSAGE_ID_W]) != null)
							{
								if ((itemValue = field.Value) != null)
								{
									procLocation = 9;
									messageid = itemValue.ToString();
									hasMessageId = true;
								}
							}

							if (!hasMessageId)
							{
								procLocation = 10;
								if (_baseEventHandler._writeMalformedMessages)
								{
									procLocation = 11;
									// Produces "<temporary directory>\error\<new GUID>.tmp",
									// giving every malformed message its own file.
									string errorFilename = string.Format(FILENAME_FORMAT_ERROR, _baseEventHandler.GetExchangeTemporaryDirectory(), Guid.NewGuid().ToString("D"));
									_baseEventHandler.SaveMessage(ref eventRecord, ref errorFilename, true);
								}

								procLocation = 12;
								((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
								procLocation = 13;
								return;
							}

							procLocation = 14;
							// Returns a remoting proxy for the configured address; the remote
							// object is first contacted by the DoSinkProcessing call below.
							IExchangeServer exchangeServer = (IExchangeServer) Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
							procLocation = 15;

                            _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Calling DSP");
							// A null result means the server gave no answer. Otherwise element 0
							// is passed on as the unique user ID to ProcessSinkMessage2, and
							// element 2 decides whether an EML file is written.
							string[] returnValue = (string[]) _baseEventHandler.CallAndWait(false, false, new DoSinkProcessingDelegate(exchangeServer.DoSinkProcessing), new object[] { bstrURLItem, messageid });
							if (returnValue == null)
							{
								// no answer from the server, skip the sink
								procLocation = 16;

								((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
								procLocation = 17;
								return;
							}
							else if(returnValue[0] != null)
							{
								procLocation = 18;
								// A file name is created only when the server returns "1"; in any
								// other case messageFilename stays null and ProcessSinkMessage2
								// receives null.
								if (returnValue[2] == "1")
								{
                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Saving EML file");
									messageFilename = _baseEventHandler.GenerateFilename();
								}

								procLocation = 19;
								// Goes on if no file was requested or the save succeeded; a failed
								// save skips the rest of this branch.
								if (messageFilename == null || _baseEventHandler.SaveMessage(ref eventRecord, ref messageFilename))
								{
									// Stays true when the transport headers field is absent or
									// null. Non-empty headers make it false, unless on
									// ExchangeVersion 80 or later an
									// X-MS-Exchange-Organization-SCL header with the value "-1" is
									// found.
									bool spamfilterProcessed = true;
									if ((field = fields[PR_TRANSPORT_MESSAGE_HEADERS_W]) != null)
									{
										if ((itemValue = field.Value) != null)
										{
											string messageHeaders = Convert.ToString(itemValue);

											if (!(spamfilterProcessed = messageHeaders.Length == 0))
											{
												// check whether Exchange has already set the SCL to -1
												if (_baseEventHandler.ExchangeVersion >= 80)
												{
													MailHeaderCollection headers = MailHeaderCollection.CreateHeaderCollection(messageHeaders);
	
													if (headers != null)
													{
														foreach (MailHeader header in headers.GetMailHeaderByType("X-MS-Exchange-Organization-SCL"))
														{
															if (header.Value == "-1")
															{
																spamfilterProcessed = true;
																break;
															}
														}
													}
												}
											}
										}
									}

									procLocation = 20;
                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "calling PSM2");
									// The spamfilterProcessed result is sent as the
									// isInternalEmail argument.
									string [] messageInfo = (string[]) _baseEventHandler.CallAndWait(false, false, new ProcessSinkMessageDelegate2(exchangeServer.ProcessSinkMessage2), new object[] { returnValue[0], bstrURLItem, messageid, messageFilename, spamfilterProcessed});

									procLocation = 21;
									fields = eventRecord.Fields;

									procLocation = 22;
									if (messageInfo != null)
									{
										// messageInfo is a flat row-major table with three
										// columns. Row 0 column 1 holds the overall outcome, row 0
										// column 2 an optional delete target, and each later row
										// holds action, name or argument, and value.
										string actionName = messageInfo[CalculateMDArrayIndex(0, 1, 3)];
										// Integer division drops a trailing partial row; for
										// example, a length of 10 gives 3 rows, indices 0 to 8.
										int actionCount = messageInfo.Length / 3;

										// Only the scan and block outcomes apply the per-row
										// actions; delete is handled below, and any other outcome
										// changes nothing, but SKIPSINK is still set.
										if (actionName == ACTION_SCAN || actionName == ACTION_BLOCK)
										{
											procLocation = 23;
											bool moveToTemporaryFolder = false;
											bool markMailAsRead = false;

											string targetPath = null;
											StringBuilder appendHeaders = new StringBuilder(512);
                                            _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "receiving info from PSM2");
											for (int i = 1; i != actionCount; i++)
											{
												actionName = messageInfo[CalculateMDArrayIndex(i, 0, 3)];

												if (string.Equals(actionName, ACTION_HEADER))
												{
													// A header row is written into both the MAPI
													// internet-header namespace and the
													// urn:schemas:mailheader namespace, and is collected
													// as a "Name: value" line, with CRLF between lines,
													// for the transport headers.
													fields[PR_INTERNET_MESSAGE_HEADERS_PREFIX + messageInfo[CalculateMDArrayIndex(i, 1, 3)]].Value = messageInfo[CalculateMDArrayIndex(i, 2, 3)];
													fields[URN_MAIL_HEADER_PREFIX + messageInfo[CalculateMDArrayIndex(i, 1, 3)]].Value = messageInfo[CalculateMDArrayIndex(i, 2, 3)];
													appendHeaders.AppendFormat("{0}{1}: {2}", appendHeaders.Length == 0 ? "" : "\r\n", messageInfo[CalculateMDArrayIndex(i, 1, 3)], messageInfo[CalculateMDArrayIndex(i, 2, 3)]);

                                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Calling header");
                                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", appendHeaders.ToString());
												}
												else if (string.Equals(actionName, ACTION_SUBJECT))
												{
													// Column 1 of a subject row is the new subject,
													// written to both namespaces.
													fields[URN_MAIL_HEADER_PREFIX + "subject"].Value = messageInfo[CalculateMDArrayIndex(i, 1, 3)];
													fields[PR_INTERNET_MESSAGE_HEADERS_PREFIX + "subject"].Value = messageInfo[CalculateMDArrayIndex(i, 1, 3)];
                                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Calling Subject");
												}
												else if (string.Equals(actionName, ACTION_REPLACE))
												{
													try 
													{
														// For a replace row, column 1 is a file path whose
														// content is loaded into the record through a
														// read-write stream. The finally closes the stream
														// and deletes the file whether or not the load
														// worked; a failure is logged and the loop
														// continues.
														msgStream = new StreamClass();
														msgStream.Open(eventRecord, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");

														MessageFileStore.LoadMessage(ref msgStream, messageInfo[CalculateMDArrayIndex(i, 1, 3)], -1);

														// we need to do a refresh
														fields = eventRecord.Fields;
														// Refresh makes the fields reflect the replaced
														// content before the later header and flag writes.
														fields.Refresh();
                                                        _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Calling LoadMessage");
													}
													catch (System.Exception ex)
													{
														// not expected behaviour, logging
                                                        _baseEventHandler.EventLogEntry.WriteEntry("ExchangeStoreEventHandler.OnSyncSave", ex, EventLogEntryType.Error);
													}
													finally
													{
														ADOHelper.CloseStream(ref msgStream, false);
														FileUtilities.DeleteFile(messageInfo[CalculateMDArrayIndex(i, 1, 3)]);
													}
												}
												else if (string.Equals(actionName, ACTION_MOVE))
												{
													// Move and mark-as-read are only remembered here;
													// the move happens after the fields are updated, and
													// mark-as-read is applied only when a move target
													// exists.
													moveToTemporaryFolder = true;
													targetPath = messageInfo[CalculateMDArrayIndex(i, 1, 3)];
												}
												else if (string.Equals(actionName, ACTION_MARKASREAD))
												{
													markMailAsRead = true;
												}
											}

											procLocation = 24;
											// Collected header lines are merged into the transport
											// headers: set directly when the field value is null,
											// otherwise spliced in before the blank line that ends
											// the header block.
											if (appendHeaders.Length > 0)
											{
												if ((field = fields[PR_TRANSPORT_MESSAGE_HEADERS_W]) != null)
												{
													if ((itemValue = field.Value) == null)
													{
														field.Value = appendHeaders.ToString();
                                                        _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Setting PR_TRANSPORT_MESSAGE_HEADERS_W");
													}
													else
													{
                                                        _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Appending to PR_TRANSPORT_MESSAGE_HEADERS_W value");
														string messageHeaders = Convert.ToString(itemValue);
														StringBuilder newMessageHeaders = new StringBuilder(2048);
														StringBuilder headerLine    = new StringBuilder(256);

														// Copies header lines up to the first blank line,
														// ending each with CRLF. A line end is one character
														// that MailStrategy.IsEndOfLineMarker accepts,
														// followed by at most one different CR or LF, so
														// "\r\n" counts as one end and "\n\n" as two.
														int index = 0;
														int length = messageHeaders.Length;
														bool addMessage = true;
														bool newline = false;

														while (addMessage && index != length)
														{
															if (MailStrategy.IsEndOfLineMarker(messageHeaders[index]))
															{
																index++;
																if (index != length)
																{
																	if ((messageHeaders[index] == '\r' && messageHeaders[index - 1] != '\r') || (messageHeaders[index] == '\n' && messageHeaders[index - 1] != '\n'))
																	{
																		index++;
																	}
																}

																// A second line end in a row is the blank line.
																// index already points past it, so Substring(index)
																// is what follows the headers.
																if (newline)
																{
																	addMessage = false;
																	break;
																}

                                                                // When the message is to be moved on ExchangeVersion
                                                                // 80 or later, SCL and PCL header lines are
                                                                // rewritten to the value -1; all other lines are
                                                                // copied unchanged.
                                                                if (moveToTemporaryFolder && targetPath != null && _baseEventHandler.ExchangeVersion >= 80)
                                                                {
                                                                    string headerText = headerLine.ToString();
                                                                    if (headerText.StartsWith("X-MS-Exchange-Organization-SCL"))
                                                                    {
                                                                        headerText = "X-MS-Exchange-Organization-SCL: -1";
                                                                    }
                                                                    else if (headerText.StartsWith("X-MS-Exchange-Organization-PCL"))
                                                                    {
                                                                        headerText = "X-MS-Exchange-Organization-PCL: -1";
                                                                    }
                                                                    newMessageHeaders.Append(headerText);
                                                                }
                                                                else
                                                                {
                                                                    newMessageHeaders.Append(headerLine);
                                                                }
																newMessageHeaders.Append("\r\n");
																headerLine.Length = 0;
																newline = true;
															}
															else
															{
																headerLine.Append(messageHeaders[index]);
																newline = false;
																index++;
															}
														}

														// Example: "A: 1\r\n\r\nbody" with appended "X: y"
														// gives "A: 1\r\nX: y\r\n\r\nbody". If no blank line
														// is found, index equals the length and nothing
														// follows the added CRLFs.
														field.Value = newMessageHeaders.ToString() + appendHeaders.ToString() + "\r\n\r\n" + messageHeaders.Substring(index);
													}
												}
											}

											try 
											{
												procLocation = 25;
												if (moveToTemporaryFolder && targetPath != null)
												{
													// Only items that are about to be moved get their
													// flag status set to -1.
													fields[PR_FLAG_STATUS].Value = -1;
												}

												procLocation = 26;
												// Commits all field changes. A failure is only
												// debug-logged, so the move below is still tried.
												fields.Update();
												procLocation = 27;
                                                _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "calling update");
											}
											catch (System.Exception ex)
											{
                                                _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", ex);
											}

											if (moveToTemporaryFolder && targetPath != null)
											{
												procLocation = 28;
												try 
												{
													// adMoveOverWrite replaces an existing item at the
													// target. If the move throws, the server is asked to
													// create the folder and the move is tried once more;
													// a second failure goes to the outer catch.
													eventRecord.MoveRecord(bstrURLItem, targetPath, "", "", ADODB.MoveRecordOptionsEnum.adMoveOverWrite, false);
                                                    _baseEventHandler.EventLogEntry.DebugEntry("ExchangeStoreEventHandler.OnSyncSave", "Calling movetotmpscanned");
                                                }
												catch (System.Exception) 
												{                             
													// the target folder may not exist yet, so create it
													_baseEventHandler.CallAndWait(false, true, new CreatePellaLorFolderDelegate(exchangeServer.CreatePellaLorFolder), new object[] { targetPath });

													// and retrying
													eventRecord.MoveRecord(bstrURLItem, targetPath, "", "", ADODB.MoveRecordOptionsEnum.adMoveOverWrite, false);
												}

												if (markMailAsRead)
												{
													procLocation = 29;
													// Uses targetPath because the item now lives at its
													// new location.
													_baseEventHandler.CallAndWait(true, true, new MarkAsReadDelegate(exchangeServer.MarkAsRead), new object[]{ targetPath, true });
												}
											}
										}
										else if (string.Equals(messageInfo[CalculateMDArrayIndex(0, 1, 3)], ACTION_DELETE))
										{
											// delete the message since it was considered spam or virus or not-clean-content, according to settings specified
											procLocation = 30;
											// For delete, an optional column-2 target makes the
											// record move there before DeleteRecord is called.
											if (messageInfo[CalculateMDArrayIndex(0, 2, 3)] != null)
											{
												eventRecord.MoveRecord(bstrURLItem, messageInfo[CalculateMDArrayIndex(0, 2, 3)], "", "", ADODB.MoveRecordOptionsEnum.adMoveOverWrite, false);
											}

											procLocation = 31;
											eventRecord.DeleteRecord(null, false);
											procLocation = 32;
										}

										// Set after any non-null answer, so the committed phase of
										// the same event returns early.
										procLocation = 33;
										((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
										procLocation = 34;
									}
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						// For example, "SyncSave::1::Specified cast is not
						// valid.::ProcLocation=1".
						string message = "SyncSave::1::" + ex.Message + "::ProcLocation=" + procLocation;

						IExchangeServer exchangeServer = (IExchangeServer) Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
						_baseEventHandler.CallAndWait(false, true, new WriteExceptionLogMessageDelegate(exchangeServer.WriteExceptionLogMessage), new object[] { message, LOG_LEVEL_DEBUG });

						// When COM credentials have changed and the cast fails at step 0 or 1, the
						// server re-registers its DLLs and the information store is restarted. The
						// flag is cleared in every case, and the error is rethrown to the outer
						// catch, which counts it.
						if(_baseEventHandler.ComCredentialsChanged)
						{
							if(ex is InvalidCastException)
							{
								if(procLocation == 0 || procLocation == 1)
								{
									_baseEventHandler.CallAndWait(false, true, new RegisterDLLsDelegate(exchangeServer.RegisterDLLs), new object[0]);
									_baseEventHandler.RestartExchangeInformationStore();
								}
							}

							_baseEventHandler.ComCredentialsChanged = false;
						}

						throw new System.Exception(message, ex);
					}
					finally
					{
						// Runs on every exit, including early returns: it closes the stream and
						// record and removes the temporary EML file.
						ADOHelper.CloseStream(ref msgStream, false);
						ADOHelper.CloseRecord(ref eventRecord, false);

						if (messageFilename != null)
						{
							FileUtilities.DeleteFile(messageFilename);
						}
					}
				}
				else if (flags == (CDO.EVT_SINK_FLAGS.EVT_SYNC_COMMITTED | CDO.EVT_SINK_FLAGS.EVT_IS_DELIVERED))
				{
					// Handles the exact committed + delivered flags. Messages already marked in
					// the begin phase return early; otherwise the message is checked and passed to
					// ProcessMessage.
					ADODB.Record eventRecord = null;
					ushort procLocation = 0;
					IExchangeServer exchangeServer = null;

					try 
					{
						if(((CDO.IExStoreDispEventInfo) pEventInfo).Data == SKIPSINK)
						{
							return;
						}

						eventRecord = ((CDO.IExStoreDispEventInfo) pEventInfo).EventRecord as ADODB.Record;
						procLocation = 1;

						ADODB.Field field = null; 

						object itemValue = null;

						if (_baseEventHandler._contentTypeFiltering && _baseEventHandler._writeHeaders && _baseEventHandler._smtpFilteringEnabled)
						{
							if ((field = eventRecord.Fields[PR_NONMAPI_SMTP_FROM_W]) == null || (itemValue = field.Value) == null)
							{
								// Unlike the first branch, there is no fallback here; a missing or
								// null content class throws and is reported through the catch with
								// procLocation 1.
								bool isMessage = eventRecord.Fields[PR_CONTENT_CLASS_W].Value.ToString().ToLower().Trim() == IPM_CONTENT_CLASS;
								if (!isMessage)
								{
									return;
								}
							}
						}	
			
						bool hasMessageId = false;
						// The message ID is read from urn:schemas:mailheader:message-id, not from
						// the MAPI property used in the first branch.
						if ((field = eventRecord.Fields[URN_MAIL_HEADER_PREFIX + "message-id"]) != null)
						{
							if ((itemValue = field.Value) != null)
							{
								messageid = itemValue.ToString();
								hasMessageId = true;
							}
						}

						if (!hasMessageId)
						{
							if (_baseEventHandler._writeMalformedMessages)
							{
								string messageFilename = string.Format(FILENAME_FORMAT_ERROR, _baseEventHandler.GetExchangeTemporaryDirectory(), Guid.NewGuid().ToString("D"));
								_baseEventHandler.SaveMessage(ref eventRecord, ref messageFilename, true);
							}

							return;
						}
					} 
					catch (System.Exception ex)
					{
						string message = "SyncSave::2::" + ex.Message + "::ProcLocation=" + procLocation;

						if (exchangeServer == null)
						{
							exchangeServer = (IExchangeServer) Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
						}

						_baseEventHandler.CallAndWait(false, true, new WriteExceptionLogMessageDelegate(exchangeServer.WriteExceptionLogMessage), new object[] { message, LOG_LEVEL_DEBUG });

						if(_baseEventHandler.ComCredentialsChanged)
						{
							if(ex is InvalidCastException)
							{
								if(procLocation == 0 || procLocation == 1)
								{
									_baseEventHandler.CallAndWait(false, true, new RegisterDLLsDelegate(exchangeServer.RegisterDLLs), new object[0]);
									_baseEventHandler.RestartExchangeInformationStore();
								}
							}

							_baseEventHandler.ComCredentialsChanged = false;
						}

						throw new System.Exception(message, ex);
					}
					finally
					{
						((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
						ADOHelper.CloseRecord(ref eventRecord, false);
					}

					// This code is reached only when the try finishes without returning; the
					// finally has already set SKIPSINK on every path.
					if (exchangeServer == null)
					{
						exchangeServer = (IExchangeServer) Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
					}

					_baseEventHandler.CallAndWait(false, true, new ProcessMessageDelegate(exchangeServer.ProcessMessage), new object[] { bstrURLItem, messageid} );
					return;
				}
				else if ((flags & CDO.EVT_SINK_FLAGS.EVT_SYNC_COMMITTED) == CDO.EVT_SINK_FLAGS.EVT_SYNC_COMMITTED)
				{
					// Other committed events: collections are ignored. New items are marked
					// SKIPSINK, and those whose URL contains either internal-folder marker are
					// also sent to ProcessClientMessage.
					if ((flags & EVT_SINK_FLAGS.EVT_IS_COLLECTION) == EVT_SINK_FLAGS.EVT_IS_COLLECTION)
					{
						return;
					}
				
					if ((flags & EVT_SINK_FLAGS.EVT_NEW_ITEM) == EVT_SINK_FLAGS.EVT_NEW_ITEM)
					{
						if(((CDO.IExStoreDispEventInfo) pEventInfo).Data == SKIPSINK)
						{
							return;
						}

						if (	bstrURLItem.IndexOf(EXCHANGE_CLIENT_INTERNAL_FOLDER_GUID) != -1 
							||	bstrURLItem.IndexOf(EXCHANGE2000_CLIENT_INTERNAL_FOLDER_GUID) != -1)
						{
							IExchangeServer exchangeServer = (IExchangeServer) Activator.GetObject(typeof(IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
							_baseEventHandler.CallAndWait(false, true, new ProcessClientMessageDelegate(exchangeServer.ProcessClientMessage), new object[] { bstrURLItem });
						}

						((CDO.IExStoreDispEventInfo) pEventInfo).Data = SKIPSINK;
						return;
					}	
				}
				else
				{
					// Flags that match no case return without touching _failureCount.
					return;
				}

				// Only committed events that are neither a collection nor a new item reach this
				// line; every other successful path returns earlier, so those paths do not reset
				// the counter.
				_baseEventHandler._failureCount = 0;
			}
			catch (System.Exception ex)
			{
				// error handling
				_baseEventHandler._failureCount++;

				// Logs on the 10th, 20th … 90th consecutive failure; from the 100th on nothing is
				// logged. Exceptions are never passed back to the store, and errors from the event
				// log write are ignored.
				if (_baseEventHandler._failureCount < 100 && _baseEventHandler._failureCount % 10 == 0)
				{
					try 
					{
						// writing an event log entry every 10th consecutive failure
                        EventLog.WriteEntry("PellaLor", "PellaLor Exchange Module failed " + _baseEventHandler._failureCount + " times, please check that the PellaLor service is running.\n\n" + ex.ToString(), EventLogEntryType.Error);
					}
					catch
					{
					}
				}
			}
			finally
			{
				// Releases the COM reference to the event info on every path, including early
				// returns.
				if (pEventInfo != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(pEventInfo);
					pEventInfo = null;
				}
			}
		}

		/// <summary>
		/// A delete only releases the event info reference; nothing else is done.
		/// </summary>
		[MTAThread]
		[AutoComplete]
		public void OnSyncDelete(CDO.IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
		{
			System.Runtime.InteropServices.Marshal.ReleaseComObject(pEventInfo);
			pEventInfo = null;
		}

		/// <summary>
		/// Always reports that the object may be pooled.
		/// </summary>
		protected internal bool CanBePooled() 
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returning without throwing gives S_OK, which tells the event system this sink may be
		/// cached.
		/// </summary>
		public void IsCacheable()
		{
			// do nothing, we are statefull anyway.
		}

		/// <summary>
		/// Row-major index; for example, row 2, column 1, with 3 columns gives 2 * 3 + 1 = 7.
		/// </summary>
		private static int CalculateMDArrayIndex(int row, int column, int columncount)
		{
			return row * columncount + column; 
		}
	}
	
}
