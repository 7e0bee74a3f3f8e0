/*
 * Connects the mail engine to a shared community spam-scoring core, CommunityCore, that all
 * instances of this filter use. At filtering time the message handle gets community credentials
 * and is classified, and a score at or above the group's threshold marks the message as spam.
 * Block and unblock commands from clients are turned into Report or Revoke calls on the same core.
 * Those commands can act on the message itself, on an embedded message copied into the work path,
 * or on messages listed by ID. The shared core is reference-counted: each constructor increments
 * the counter, and disposing the last instance releases the core.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Core;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// CommunityFilter implementation class.
	/// </summary>
	public class CommunityFilter : SPAMfilter, IDisposable
	{
		/// <summary>
		/// Section name under which TextResourceBase looks up translations of the TEXT entries by
		/// index.
		/// </summary>
		internal const string TEXT_SECTION = "CommunityFilter";
		internal const int DEFAULT_FILTER_ORDER = 4;
		/// <summary>
		/// Default-language strings, looked up by position: index 11 is the error notification, 12
		/// the module full name and 13 the description, so reordering entries changes which text
		/// those lookups return.
		/// </summary>
		internal static readonly string[] TEXT = new string[]
		{
			// unknown error
			"Unknown error.",
			// error, invalid community credentials
			"Invalid Community credentials.",
			// error, no community credentials in filter configuration
			"Missing Community credentials in filter configuration.",
			// error, failed to check filter result
			"Failed to check filter result.",
			// error, pellalor core not initialized
			"PellaLor core not initialized.",
			// error, invalid URL
			"Invalid URL.",
			// error, Failed to check URL
			"Failed to check URL.",
			// error, failed to restore original message
			"Failed to restore original message.",
			// error, no reference to the original message
			"No reference to the original message.",
			// error, filter failed massage
			"Unexpected exception occured during Community filtering.",
			// error, Community filter failed massage
			"Community filter failure",
			// Notification
			"{0} filter error occured.",
			// ModuleFullName, Community
			"Community",
			// Community module Description
			"A collaborative SPAM filter that shares information among its users."
		};
		internal static Guid _moduleGuid = new Guid("{1B712B77-DD83-433c-80C5-87990E6CCE25}");
		/// <summary>
		/// Counts failed Classify calls across all instances, since it is static; it is only used
		/// to throttle notifications.
		/// </summary>
		private static int _errorCount;
		/// <summary>
		/// A notification is published on every 50th classification failure, not on each one.
		/// </summary>
		private const int ERROR_COUNT_THRESHOLD = 50;
		/// <summary>
		/// One core shared by every CommunityFilter instance; it is created lazily under SyncObject
		/// and released when the reference count drops to zero.
		/// </summary>
		private static CommunityCore _communityCore;
		/// <summary>
		/// Number of live instances holding the shared core; it is incremented in the constructor
		/// and decremented once per instance in Dispose(true).
		/// </summary>
		private static long _referenceCounter;
		private static readonly object SyncObject = new object();
		/// <summary>
		/// Makes sure Dispose(true), and so the counter decrement, runs at most once per instance.
		/// </summary>
		private bool _disposed = false;
		private const string UNBLOCK_ACTION = "unblock";
		private const string BLOCK_ACTION = "block";

		/// <summary>
		/// Constructor
		/// </summary>
		public CommunityFilter()
		{
			// Settings are loaded before the shared core is touched, and outside the lock.
			LoadSettings();
			lock (SyncObject)
			{
				try
				{
					// The lock makes sure that concurrent constructors fetch CommunityCore.Current
					// only once; if it returns null, the failure is published and the next
					// constructor tries again.
					if (_communityCore == null)
					{
						_communityCore = CommunityCore.Current;
						if (_communityCore == null)
						{
							ExceptionManager.Publish(new FilterException(ModuleGUID, "CommunityFilter object faild - could not create CommunityCore"));
							NotificationManager.PublishMessage("CommunityFilter object failed - could not create CommunityCore");
						}
					}
					// Incremented even when the core could not be obtained, so every constructed
					// instance is matched by one decrement in Dispose.
					Interlocked.Increment(ref _referenceCounter);
				}
				catch (Exception exc)
				{
					ExceptionManager.Publish(new FilterException(ModuleGUID, "CommunityFilter object failed", exc));
					NotificationManager.PublishMessage("CommunityFilter object failed: " + exc.Message);
				}
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~CommunityFilter()
		{
			// The finalizer passes false, so it never touches the shared core or the counter; only
			// an explicit Dispose releases the core.
			Dispose(false);
		}

		/// <summary>
		/// Load filter settings from database. Settings are used by filtering process.
		/// </summary>
		/// <param name="userGroupID">UserGroup ID</param>
		protected override void LoadSettings(int userGroupID)
		{
			CommunityFilterConfiguration configuration;

			lock (SyncObject)
			{
				// Reuses the cached configuration for the group and reloads its settings; a group
				// with none yet gets a new configuration registered with FilterConfiguration.
				configuration = (CommunityFilterConfiguration)CommunityFilterConfiguration.GetFilterConfiguration(userGroupID);
				if (configuration == null)
				{
					configuration = new CommunityFilterConfiguration(userGroupID);
					FilterConfiguration.SetFilterConfiguration(configuration);
				}
				else
				{
					configuration.LoadSettings();
				}
			}
		}

		/// <summary>
		/// Return the translated string of the original text according to the toLangID language.
		/// </summary>
		/// <param name="text">The text that we want to translate.</param>
		/// <param name="toLangID">The language ID to which the text should be translated.</param>
		/// <returns></returns>
		public override string Translate(string text, int toLangID)
		{
			// Reverse lookup: finds the TEXT index whose default-language text equals the input,
			// then returns the text at that index in the target language.
			for (int i = 0, count = CommunityFilter.TEXT.Length; i < count; i++)
			{
				if (TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, i, CommunityFilter.TEXT[i]) == text)
				{
					return TextResourceBase.GetText(toLangID, TEXT_SECTION, i, CommunityFilter.TEXT[i]);
				}
			}
			// Text that matches no entry is returned unchanged.
			return text;
		}

		/// <summary>
		/// Filter Core IFilter.FilterMessage override. Performs message filtering.
		/// </summary>
		/// <param name="message">Message to filter</param>
		/// <param name="pFilterProperties">Input properties, used while off-line processing.</param>
		/// <param name="filterConfig">Filter configuration structure.</param>
		/// <param name="filterResult">Result of filtering.</param>
		public override void FilterMessage(ref IMailMessage message, ref StringDictionary pFilterProperties,
			ref IFilterConfiguration filterConfig, ref IFilterResult filterResult)
		{
			CommunityFilterConfiguration configuration = (CommunityFilterConfiguration)filterConfig;

			// A threshold of 100 turns classification off: the message passes as OK without
			// querying the core.
			if (configuration.FilterThreshold == 100)
			{
				filterResult.Result = FILTER_RESPONSE.RES_OK;
				return;
			}
			if (message == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				filterResult.Result = FILTER_RESPONSE.RES_OK;
				return;
			}
			// All early exits return RES_OK, so a missing message or core never marks mail as
			// spam.
			if (_communityCore == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "CommunityFilter object failed - no CommunityCore created"));
				filterResult.Result = FILTER_RESPONSE.RES_OK;
				return;
			}
			try
			{
				filterResult.Result = FILTER_RESPONSE.RES_OK;
				IMessageInfo messageInfo = message.MessageInfo;
				// Locking the message info's SyncRoot keeps setting credentials on the handle and
				// classifying it as one step, because BlockMessage and UnblockMessage take the
				// same lock on the same handle.
				lock (messageInfo.SyncRoot)
				{
					uint handle = messageInfo.GetHandle();
					string uniqueId = message.MessageID;
					int accountIdInt = PellaLor.Enterprise.EngineBase.Current.PellaLorCommunityCoreAccountID;
					// int.MinValue from the engine means no community account, and the message is
					// then left as OK; a negative account ID makes Convert.ToUInt32 throw, which
					// the catch below turns into RES_OK.
					if ((accountIdInt != int.MinValue) && (_communityCore.SetCommunityCredentials(handle, Convert.ToUInt32(accountIdInt), Configuration.Identity)))
					{
						uint filterResultValue;
						if (_communityCore.Classify(handle, uniqueId, out filterResultValue))
						{
							// Example: with a threshold of 70, a score of 85 adds the header
							// X-SEM-COMMUNITY-SCORE: 85 and returns RES_SPAM, while a score of 60
							// keeps RES_OK.
							if (filterResultValue >= configuration.FilterThreshold)
							{
								filterResult.SetHeader("X-SEM-COMMUNITY-SCORE", Convert.ToString(filterResultValue), true);
								filterResult.Result = FILTER_RESPONSE.RES_SPAM;
							}
						}
						else if ((++_errorCount % ERROR_COUNT_THRESHOLD) == 0)
						{
							// Sent on the 50th, 100th and later multiples of failures; TEXT[11] is
							// formatted with the threshold, for example "50 filter error
							// occured.", in the message group's default language.
							NotificationManager.PublishMessage(String.Format(TextResourceBase.GetText(
								message.UserGroupConfiguration.DefaultLanguage, TEXT_SECTION, 11, CommunityFilter.TEXT[11]),
								ERROR_COUNT_THRESHOLD));
						}
					}
				}
			}
			catch (Exception exc)
			{
				// Any failure is logged at Verbose level and the result is forced back to OK, so
				// errors never block mail.
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Community filter failure", exc),
					EXCEPTION_LOG_LEVEL.Verbose);
				filterResult.Result = FILTER_RESPONSE.RES_OK;
			}
		}

		/// <summary>
		/// Executing client message. Clients may use toolbar to control filter behaviour.
		/// </summary>
		/// <param name="message">Message from client</param>
		/// <param name="messageData">Message to process.</param>
		/// <param name="filterProperties">Dictionary with properties from previous relatet filtering.</param>
		/// <param name="saveProperties">True will save the filterProperties returning to the admin application.</param>
		public override void ProcessClientMessages(string message, ref IMailMessage messageData, ref StringDictionary filterProperties, out bool saveProperties)
		{
			saveProperties = false;

			// Commands are matched case-insensitively; anything other than "block" or "unblock" is
			// ignored and saveProperties stays false.
			string command = message.ToLower();
			if (command == UNBLOCK_ACTION || command == BLOCK_ACTION)
			{
				// Only logged and not returned; BlockMessage and UnblockMessage check the core for
				// null themselves.
				if (_communityCore == null)
				{
					ExceptionManager.Publish(new Exception("Filter object faild"));
				}
				try
				{
					// Messages whose subject starts with this prefix carry their targets in the
					// body; any other message is itself the target.
					if (messageData.Subject.StartsWith("SF{542B1694-52FE-457d-AE04-28119274CAB6}"))
					{
						string content = messageData.BodyPlainText;
						// An "RFC822" marker line means the body contains a whole message; without
						// it the body is read as a list of message IDs.
						int pos = content.IndexOf("RFC822" + CommonConstants.CRLF);
						if (pos != -1)
						{
							// Drops everything up to and including "RFC822" plus CRLF, which is 8
							// characters with a two-character CRLF. Example: a marker at index 40
							// removes 48 characters.
							content = content.Remove(0, pos + 8);
							pos = content.IndexOf(CommonConstants.CRLF, 10);
							if (pos == -1)
							{
								pos = content.Length;
							}
							// The message ID is read from character 10 up to the next CRLF.
							// Example: a CRLF at index 50 gives a 40-character ID, and the
							// embedded message text starts at index 52.
							string messageId = content.Substring(10, pos - 10);
							content = content.Substring(pos + 2);
							// A fresh GUID file name keeps concurrent commands from overwriting
							// each other's copies in the work path.
							string filePath = Configuration.MessageWorkPath + @"\" + Guid.NewGuid().ToString("D");
							IMailMessage msg = null;
							IMessageInfo messageInfo = null;
							// store saved message and convert to IMessageInfo and IMailMessage
							try
							{
								// The embedded text is saved as a file and registered in the
								// engine's MessageInfoCache under its ID, so that SinkMailMessage
								// can load it as an IMailMessage.
								MessageFileStore.SaveMessage(ref content, filePath, content.Length);
								IMessageInfoCache cache = PellaLor.Enterprise.EngineBase.Current.MessageInfoCache;
								messageInfo = new MessageInfo(filePath, messageId);
								if (messageInfo != null)
								{
									cache.SetMessageInfo(ref messageId, ref messageInfo);
									msg = new SinkMailMessage(messageData.Owner, messageId, false);
									if (msg != null)
									{
										// Embedded messages use the ME toolbar credentials.
										if (command == BLOCK_ACTION)
											BlockMessage(ref msg, Enterprise.MailServer.ToolbarTypeEnum.ME);
										else if (command == UNBLOCK_ACTION)
											UnblockMessage(ref msg, Enterprise.MailServer.ToolbarTypeEnum.ME);
										// The user-blocked or user-unblocked header is not written
										// here; it is queued on LazyMailHeaderUpdater with
										// IsBlock, Subject and MessageID for the owner.
										ArrayList headers = new ArrayList(1);
										headers.Add(new Header((command == UNBLOCK_ACTION)? "X-SEM-USERUNBLOCKED" : "X-SEM-USERBLOCKED", "1", true));
										StringDictionary parameters = new StringDictionary();
										parameters["IsBlock"] = (command == BLOCK_ACTION) ? Boolean.TrueString : Boolean.FalseString;
										parameters["Subject"] = msg.Subject;
										parameters["MessageID"] = messageId;
										PellaLor.Enterprise.EngineBase.Current.MailServer.LazyMailHeaderUpdater.Enqueue(messageData.Owner.UniqueID, ref headers, ref parameters);
									}
								}
								else
								{
									FileUtilities.DeleteFile(filePath);
								}
							}
							catch (Exception exc)
							{
								throw exc;
							}
							finally
							{
								// Both temporary objects are disposed whether or not the report
								// succeeded; the saved file is only deleted in the else branch.
								if (msg != null)
								{
									((IDisposable)msg).Dispose();
									msg = null;
								}
								if (messageInfo != null)
								{
									((IDisposable)messageInfo).Dispose();
									messageInfo = null;
								}
							}
						}
						else
						{
							// go through attachments
							string[] buf = CommonFunc.Split(content, CommonConstants.CRLF);
							// Starts at index 1, so the first body line is skipped; each later
							// non-empty line is treated as a message ID belonging to the sender.
							for (int i = 1; i != buf.Length; i++)
							{
								if (buf[i].Length != 0)
								{
									// IDs that the mail server cannot resolve are skipped.
									IMailMessage msg = EngineBase.Current.MailServer.GetMailMessage(messageData.Owner, buf[i]);
									if (msg != null)
									{
										try
										{
											// For listed messages the header is written straight
											// away, and the mail server's own block or unblock is
											// applied after the community report.
											if (command == UNBLOCK_ACTION)
											{
												UnblockMessage(ref msg, Enterprise.MailServer.ToolbarTypeEnum.Attachment);
												msg.SetHeader("X-SEM-USERUNBLOCKED", "1");
												msg.WriteHeaders();
												msg.UnblockMessage();
											}
											else if (command == BLOCK_ACTION)
											{
												BlockMessage(ref msg, Enterprise.MailServer.ToolbarTypeEnum.Attachment);
												msg.SetHeader("X-SEM-USERBLOCKED", "1");
												msg.WriteHeaders();
												msg.BlockMessage();
											}
										}
										catch (Exception exc)
										{
											throw exc;
										}
										finally
										{
											((IDisposable)msg).Dispose();
											msg = null;
										}
									}
								}
							}
						}
					}
					else
					{
						// Plain client messages are reported with the Unknown toolbar type and get
						// no header changes.
						if (command == UNBLOCK_ACTION)
						{
							UnblockMessage(ref messageData, Enterprise.MailServer.ToolbarTypeEnum.Unknown);
						}
						else if (command == BLOCK_ACTION)
						{
							BlockMessage(ref messageData, Enterprise.MailServer.ToolbarTypeEnum.Unknown);
						}
					}
				}
				catch (Exception exc)
				{
					// Catches everything from the branches above, including rethrown inner
					// exceptions, and logs it at MoreInfo level, so the command never throws to
					// the caller.
					ExceptionManager.Publish(new Exception("Community filter failure", exc),
						EXCEPTION_LOG_LEVEL.MoreInfo);
				}
			}
		}

		private void BlockMessage(ref IMailMessage messageData, ToolbarTypeEnum toolbarType)
		{
			IMessageInfo messageInfo = messageData.MessageInfo;
			// Same lock as in FilterMessage, so setting credentials and reporting on this handle
			// are not interleaved with other work on the same message.
			lock (messageInfo.SyncRoot)
			{
				uint handle = messageInfo.GetHandle();
				int accountID;
				DateTime expiryDateTime;
				// Uses the owner's account for the given toolbar type; when there is none, no
				// report is made and an error is written to the activity log.
				if (messageData.Owner.GetToolbarUserCredentials(toolbarType, out accountID, out expiryDateTime))
				{
					string identity = Configuration.Identity;
					// A null core and a failed SetCommunityCredentials both lead to the same
					// "SetCredentials failed" log entry.
					if (_communityCore != null && _communityCore.SetCommunityCredentials(handle, Convert.ToUInt32(accountID), identity))
					{
						// Block message
						if (_communityCore.Report(handle, messageData.MessageID))
						{
							// Statistics and a success entry in the activity log are recorded only
							// when Report succeeds.
							Statistics.UpdateUserBlocked(messageData.Owner.UniqueID, messageData.SenderEmail, 
								ModuleGUID.ToString("D"), messageData.Owner.UserGroupID);
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adOK,
								"User " + messageData.Owner.Username + " blocked message: " + messageData.Subject);
						}
						else
						{
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adError,
								"Failed to block message for user " + messageData.Owner.Username + ". Message subject: " + messageData.Subject);
						}
					}
					else
					{
						ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adError,
							"Failed to block message for user " + messageData.Owner.Username + ". Message subject: " +
							messageData.Subject + " ; SetCredentials failed");
					}
				}
				else
				{
					ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserBlocked, STATUS_TYPE.adError,
						"Failed to block message for user " + messageData.Owner.Username + ". Message subject: " +
						messageData.Subject + " ; No accountID provided");
				}
			}
		}

		private void UnblockMessage(ref IMailMessage messageData, ToolbarTypeEnum toolbarType)
		{
			IMessageInfo messageInfo = messageData.MessageInfo;
			// Mirrors BlockMessage, but calls Revoke on the core and records unblock statistics
			// and activity types.
			lock (messageInfo.SyncRoot)
			{
				uint handle = messageInfo.GetHandle();
				int accountID;
				DateTime expiryDateTime;
				if (messageData.Owner.GetToolbarUserCredentials(toolbarType, out accountID, out expiryDateTime))
				{
					string identity = Configuration.Identity;
					if (_communityCore != null && _communityCore.SetCommunityCredentials(handle, Convert.ToUInt32(accountID), identity))
					{
						// A failed Revoke is logged as an error and no statistics are updated.
						if (_communityCore.Revoke(handle, messageData.MessageID))
						{
							Statistics.UpdateUserUnBlocked(messageData.Owner.UniqueID, messageData.SenderEmail, 
								ModuleGUID.ToString("D"), messageData.Owner.UserGroupID);
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adOK,
								"User " + messageData.Owner.Username + " unblocked message: " + messageData.Subject);
						}
						else
						{
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adError,
								"Failed to unblock message for user " + messageData.Owner.Username + ". Message subject: " + messageData.Subject);
						}
					}
					else
					{
						ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adError,
							"Failed to unblock message for user " + messageData.Owner.Username + ". Message subject: " +
							messageData.Subject + " ; SetCredentials failed");
					}
				}
				else
				{
					ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserUnBlocked, STATUS_TYPE.adError,
						"Failed to unblock message for user " + messageData.Owner.Username + ". Message subject: " +
						messageData.Subject + " ; No accountID provided");
				}
			}
		}
		/// <summary>
		/// Interface implementation
		/// </summary>
		public override Guid ModuleGUID
		{
			get
			{
				return _moduleGuid;
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override string ModuleShortName
		{
			get
			{
				return "SfCf";
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override string ModuleFullName
		{
			get
			{
				// Index 12 in the default language, so the name is not translated here.
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 12, CommunityFilter.TEXT[12]);
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 13, CommunityFilter.TEXT[13]);
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override string FilterAdmin
		{
			get
			{
				// Assembly-qualified type name, in the form type then assembly, of the admin class
				// for this filter.
				return "PellaLor.Enterprise.Filters.CommunityFilterAdmin,ObtaZa";
				}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override string FilterUserAdmin
		{
			get
			{
				return "PellaLor.Enterprise.Filters.CommunityFilterUserAdmin,ObtaZa";
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override int DefaultFilterOrder
		{
			get
			{
				return DEFAULT_FILTER_ORDER;
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		public override bool CacheResult
		{
			get
			{
				// Filter results may be cached, as reported to the engine.
				return true;
			}
		}

		/// <summary>
		/// Returns Filter Configuration object for specified user group.
		/// </summary>
		/// <param name="userGroupID">UserGroup ID</param>
		/// <returns>IFilterConfiguration* if filter configuration is not null, null otherwise.</returns>
		public override IFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			// Returns the cached configuration for the group, which may be null if LoadSettings
			// has not created one.
			return CommunityFilterConfiguration.GetFilterConfiguration(userGroupID);
		}

		/// <summary>
		/// IDispose interface implementation.
		/// </summary>
		public override void Dispose()
		{
			// Guarded so that a second Dispose cannot decrement the shared counter again.
			if (!_disposed)
			{
				Dispose(true);
				// Base cleanup runs after this class has released its hold on the shared core.
				base.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Cleans up Dispose and Finalize functionality.
		/// </summary>
		/// <param name="disposing">True to release managed resources.</param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (SyncObject)
				{
					// The last instance to be disposed releases the shared core and nulls it, so a
					// later constructor fetches a new one from CommunityCore.Current.
					if ((Interlocked.Decrement(ref _referenceCounter) == 0L) && (_communityCore != null))
					{
						_communityCore.Dispose();
						_communityCore = null;
					}
				}
			}
			// Set on both the Dispose and finalizer paths.
			_disposed = true;
		}
	}
}
