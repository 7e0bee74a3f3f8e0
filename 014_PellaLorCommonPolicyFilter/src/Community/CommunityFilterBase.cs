using System;
using System.Collections.Generic;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Core;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Policy.Filter.Community.Inbound;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
namespace PellaLor.Common.Policy.Filter.Community
{
	/// <summary>
	/// Base class for community filtering.
	/// </summary>
	public abstract class CommunityFilterBase : MailFilter
	{	// ------ Error handling ---------------
		/// <summary>
		/// The error counter wraps back to 0 after every 50 failed calls to Classify.
		/// </summary>
		private const int ERROR_COUNT_THRESHOLD = 50;

		// ------ Constants --------------------
		/// <summary>
		/// A constant used to indicate the process type
		/// </summary>
		private const byte DEFAULT_PROCESS_TYPE = 1;
		/// <summary>
		/// Used when finding the retry time for connection failure
		/// </summary>
		private const int LINGER_RETRY_MINUTES = 1;
		/// <summary>
		/// Used when finding roundtrip time to live count on connection failures.
		/// </summary>
		private const int RETRY_TIME_TO_LIVE = 5;
		/// <summary>
		/// Default values of filter score for different filter sensitivity levels
		/// </summary>
		internal const int DEFAULT_DISABLED = 0, DEFAULT_VERY_LOW = 90, DEFAULT_LOW = 70, DEFAULT_MEDIUM = CommunityFilterSettings.DEFAULT_COMMUNITY_SCORE, DEFAULT_HIGH = 30, DEFAULT_VERY_HIGH = 10;
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{DC5FFBCC-BA30-4314-9A5C-EEBC8950AB35}");
		// ------ Fields ---------------
		private readonly CommunityFilterInformationProvider _informationProvider;
		private CommunityCore _communityCore;
		// For threshold settings
		private byte _communityScoreSetting = CommunityFilterSettings.DEFAULT_COMMUNITY_SCORE;
		// For Process type settings
		private byte _processType = DEFAULT_PROCESS_TYPE;
		/// <summary>
		/// Settings hold the size in KB and it is compared in bytes, so the default of 1000 gives
		/// 1,024,000 bytes.
		/// </summary>
		private uint _maxMailSize = CommunityFilterSettings.DEFAULT_MAX_MAIL_SIZE * 1024;

		/// <summary>
		/// Count number of errors, <see cref="ERROR_COUNT_THRESHOLD"/>.
		/// </summary>
		private static uint _errorCount;
		private static readonly String[] SPAM_SCORE_STRINGS;

		static CommunityFilterBase()
		{
			_errorCount = 0;
			SolutionEventPool.Current.SubscribeStatic("BLOCKEMAIL", new EventHandler(UserBlockEmail), typeof(CommunityFilterBase));
			SolutionEventPool.Current.SubscribeStatic("UNBLOCKEMAIL", new EventHandler(UserUnblockEmail), typeof(CommunityFilterBase));
			// Do the calculation needed to pre-initialize the spam scores in the buffer, even if we are disabled in settings
			SPAM_SCORE_STRINGS = new String[101];
			for(int i=0; i!=101; ++i)
			{
				SPAM_SCORE_STRINGS[i] = "Spam score="+Conversion.ToStringLookup(i);
			}
		}
		// ---- Retry Queue Administration ---
		private TimeoutDictionaryCache<long, int> _retryInbondTransactionIDMap = new TimeoutDictionaryCache<long, int>(900);
		// ----- Constructor -------------
		protected CommunityFilterBase(MailFilterInformationProviderBase informationProvider)
		{
			_communityCore = CommunityCore.Current;
			_informationProvider = informationProvider as CommunityFilterInformationProvider;
		}


		// ---- Properties ------------------
		// Inherited
		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}
		// Inherited
		public override Guid PolicyPluginGroupGuid
		{
			get { return POLICY_PLUGIN_GROUP_GUID; }
		}
		// Inherited
		public override MailFilterInformationProviderBase InformationProvider
		{
			get
			{
				return _informationProvider;
			}
		}

		/// <summary>
		/// Filter a message for SPAM based on community score.
		/// </summary>
		/// <param name="transaction">MailFilterTransaction</param>
		/// <exception cref="MailFilterException">If the community core is not initialized or the scanning engine handle is invalid.</exception>
		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{	// ------ Set default return values ----
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.FilterResultNotCachedLocally;
			transaction.FilterResult.Result = MailFilterResponseEnum.Accept;
			// A threshold of 0 means the filter is disabled, and every mail is accepted.
			if((_communityScoreSetting == 0))
			{	// We are not configured to block spam
				return;
			} // End of: if the filter is turned off
			// Size skipping applies only for the process type PROCESS_ONLY_MAILS_BELOW.
			if((_processType == DEFAULT_PROCESS_TYPE) && (transaction.Mail.Length>_maxMailSize))
			{	// size of message is greater than bounds - do not perform filtering
				return;
			}// End of: checking size of message - do not perform filtering
			// Make sure that the Community core is properly configured.
			if(_communityCore == null)
			{
				throw new MailFilterException(ModuleGUID, "Community Core not initialized");
			}
			// Communicate with the Community Core
			ICoreMail coreMail = transaction.Mail as ICoreMail;
			// This assumes the mail is an ICoreMail. If it is not, this line throws a
			// NullReferenceException.
			if(!coreMail.ScanningEngineHandleValid)
			{
				throw new MailFilterException(ModuleGUID, "Handle is invalid");
			}
			if(_communityCore.SetCommunityCredentials(
				coreMail.ScanningEngineHandle,
				coreMail.ScanningEngineAccountID,
				coreMail.ScanningEngineSecretPassword))
			{
				UInt32 communityScore;
				Boolean connectionFailed;
				if(_communityCore.Classify(
					coreMail.ScanningEngineHandle,
					coreMail.MessageID,
					out communityScore,
					out connectionFailed))
				{	// ------ Connected servers ------------
					if(!connectionFailed)
					{	// ------- Received results ------
						// Update return values
						transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Community-Score",Conversion.ToStringLookup(communityScore)));
						transaction.FilterResult.Score = communityScore;
						// Mail is rejected when the score is at or above the threshold, so a
						// threshold of 10 blocks the most mail.
						if(communityScore >= _communityScoreSetting)
						{	// Block
							transaction.FilterResult.Result = MailFilterResponseEnum.Reject;
							transaction.FilterResult.Reason = SPAM_SCORE_STRINGS[communityScore];
						} // End of: spam
						// A successful result clears any pending retry count for this transaction.
						_retryInbondTransactionIDMap.Remove(transaction.TransactionID);
					}
					else
					{	// Queue transaction in order to reply on client retry
						Int32 retryCount;
						using(ReaderWriterLockManager lockConctrol = new ReaderWriterLockManager(_retryInbondTransactionIDMap.SyncObject, ReaderWriterLockTypeEnum.Writer))
						{	// Save retryCount for TransactionID
							// The first failure stores 5. Each later failure decrements the count,
							// and the entry is removed once it reaches 0. For example, the counts
							// go 5, 4, 3, 2, 1, and then 0 means accept.
							if(_retryInbondTransactionIDMap.TryGetValue(transaction.TransactionID, out retryCount))
							{
								if(--retryCount<=0)
								{
									_retryInbondTransactionIDMap.Remove(transaction.TransactionID);
								}
								else
								{
									_retryInbondTransactionIDMap[transaction.TransactionID] = retryCount;
									_retryInbondTransactionIDMap.Revive(transaction.TransactionID);
								}
							}
							else
							{
								_retryInbondTransactionIDMap.Add(transaction.TransactionID, RETRY_TIME_TO_LIVE);
								retryCount = RETRY_TIME_TO_LIVE;
							} // End of: transaction unknown - min to live
						} // End of: lock thread
						// On the first failure retryCount holds the stored count, so that
						// call retries the mail as well.
						if(retryCount>0)
						{
							transaction.FilterResult.Result = MailFilterResponseEnum.RetryFilter;
							transaction.FilterResult.RetryTime = DateTime.UtcNow.AddMinutes(LINGER_RETRY_MINUTES);
						} // End of: retry exhausted
					} // End of: handle result
				}
				else
				{	// Unsuccessful communicating with server
					_errorCount++;
					if((_errorCount % ERROR_COUNT_THRESHOLD) == 0)
					{
						_errorCount = 0;
					}
				} // End of: successfull comminication with server
			} // End of: setting credentials successful
		} // End of: method FilterMessageCallback

		public override string GetModuleDescription(Int32 languageID)
		{
			return CommunityFilterTextResource.GetText(languageID, CommunityFilterTextResource.TextIDModuleDescription);
		}

		public override string GetModuleFullName(Int32 languageID)
		{
			return CommunityFilterTextResource.GetText(languageID, CommunityFilterTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Called once when the plug-in is starting up and loading all of the plug-in's settings.
		/// </summary>
		/// <param name="settings">The settings that the plug-in should use..</param>
		/// <seealso cref="CommunityFilterSettings"/>
		protected override void LoadSettingsCallback(IMailFilterSettings settings)
		{
			// Settings of any other type become null and are ignored, so the current values stay.
			LoadSettingsCallback(settings as CommunityFilterSettings);
		}
		private void LoadSettingsCallback(CommunityFilterSettings settings)
		{
			if(settings!=null)
			{
				_communityScoreSetting = settings.FilterThreshold;
				_processType = settings.MailSizeSetting;
				// Settings store KB, so this converts them to bytes.
				_maxMailSize = settings.MaxMailSize * 1024;
			}
		}

		/// <summary>
		/// Should be called to clear the filtering cache.
		/// </summary>
		public override void ClearCache()
		{}
		protected override void Dispose(bool disposing)
		{
			// The core and the retry map are disposed only once, and are set to null afterwards.
			if(_communityCore!=null)
			{
				_communityCore.Dispose();
				_communityCore=null;
			} // End of: need to dispose immutable fields
			if(_retryInbondTransactionIDMap!=null)
			{
				_retryInbondTransactionIDMap.Dispose();
				_retryInbondTransactionIDMap = null;
			}
			base.Dispose(disposing);
		}

		private static void UserBlockEmail(Object sender, EventArgs args)
		{
			if(PellaLor.Common.Configuration.ReportEmailsToCommunity)
			{
				ReportOrRevokeEmail(args, true, false);
			} // End of: need to report community
		}
		/// <summary>
		/// Method to handle unblocking email from the community
		/// </summary>
		private static void UserUnblockEmail(Object sender, EventArgs args)
		{
			if(PellaLor.Common.Configuration.RevokeEmailsToCommunity)
			{
				ReportOrRevokeEmail(args, false, true);
			} // End of: need to report community
		}
		private static void ReportOrRevokeEmail(EventArgs args, Boolean report, Boolean revoke)
		{
			// The event arguments are expected to be an Object[] holding the user at index 0 and
			// the mail at index 1. If args is not ObjectEventArgs, this line throws.
			Object[] additionalArgs = ((args as ObjectEventArgs).Result as Object[]);
			if(additionalArgs!=null)
			{
				IPluginUser pluginUser = additionalArgs[0] as IPluginUser;
				ICoreMail scanner = additionalArgs[1] as ICoreMail;
				if((pluginUser!=null)&&(scanner!=null))
				{
					// Each report uses its own core instance, which is disposed afterwards,
					// separate from any filter's _communityCore.
					using(CommunityCore communityCore = CommunityCore.Current)
					{
						if(communityCore.SetCommunityCredentials(
							scanner.ScanningEngineHandle,
							scanner.ScanningEngineAccountID,
							scanner.ScanningEngineSecretPassword))
						{
							if(report)
							{
								communityCore.Report(
									scanner.ScanningEngineHandle,
									scanner.MessageID);
							}
							if(revoke)
							{
								communityCore.Revoke(
									scanner.ScanningEngineHandle,
									scanner.MessageID);
							}
						}
					}
				}
			}
		}
	} // End of: class CommunityFilterBase
}
