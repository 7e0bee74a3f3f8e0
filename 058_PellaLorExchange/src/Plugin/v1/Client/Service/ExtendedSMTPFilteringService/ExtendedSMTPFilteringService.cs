using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Algorithms.BeiderMorse;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Algorithms.EmailAddressSpellChecker;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;

using CommonFunctions=PellaLor.Common.Functions;
using SolutionConfiguration=PellaLor.Common.Configuration;



namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	/// <summary>
	/// Extended SMTP Filtering service implementation.
	/// </summary>
	public sealed class ExtendedSMTPFilteringService : PluginService, IPluginGlobalMasterServiceSettingsParticipant
	{
		#region Private Types

		/// <summary>
		/// A single mutable instance of this holder is shared by the service and the honeypot
		/// manager; the global-settings callback overwrites its fields, and the manager only sees
		/// new values when they are copied into it again.
		/// </summary>
		private sealed class ExtendedSMTPFilteringServiceGlobalMasterServiceSettings
		{
			public ExtendedSMTPFilteringServiceGlobalMasterServiceSettings()
			{
			}

			/// <summary>
			/// The default of 70 matches the fallback the global-settings callback uses when the
			/// HoneypotMaxScore node is absent.
			/// </summary>
			internal uint OnlyHoneypotEmailsWithScoreBelow = 70;
			/// <summary>
			/// Same default as the fallback used when HoneypotReportTimeoutMinutes is missing from
			/// the global settings XML.
			/// </summary>
			internal int HoneypotManagerReportTimeoutMinutes = 900;
			internal int HoneypotManagerReportCheckMinutesInterval = 5;
		}

		/// <summary>
		/// Specializes the generic honeypot manager for directory users and report data; the
		/// service builds it once on start, handing over its own lock and the shared data manager.
		/// </summary>
		private sealed class ExtendedSMTPFilteringServiceHoneypotManager : ExtendedSMTPFilteringHoneypotManager<
			IExchangeUserDirectory,
			IExchangeUser,
			byte[],
			EventSinkExtendedSMTPFilteringReportEmailData,
			ExtendedSMTPFilteringServiceDataManager,
			IExtendedSMTPFilteringDataProvider<
				IExchangeUser,
				byte[],
				EventSinkExtendedSMTPFilteringReportEmailData>>
		{
			internal ExtendedSMTPFilteringServiceHoneypotManager(
				IReaderWriterLock syncObject,
				ExtendedSMTPFilteringServiceDataManager eSMTPServiceDataManager,
				ExchangeMailProcessor mailProcessor,
				ExtendedSMTPFilteringServiceGlobalMasterServiceSettings globalMasterServiceSettings)
				: base(syncObject, eSMTPServiceDataManager, mailProcessor)
			{
				// Applies the shared values right away, so the manager starts with whatever the
				// global-settings callback last stored rather than waiting for the next
				// synchronization.
				this.OnGlobalMasterServiceSettingsSynchronizeCallback(globalMasterServiceSettings);
			}

			/// <summary>
			/// Copies the three values into the manager; the outer service calls this again while
			/// holding its writer lock each time the global settings change.
			/// </summary>
			internal void OnGlobalMasterServiceSettingsSynchronizeCallback(
				ExtendedSMTPFilteringServiceGlobalMasterServiceSettings globalMasterServiceSettings)
			{
				this.OnlyHoneypotEmailsWithScoreBelow = globalMasterServiceSettings.OnlyHoneypotEmailsWithScoreBelow;
				this.ReportTimeoutMinutes = globalMasterServiceSettings.HoneypotManagerReportTimeoutMinutes;
				this.ReportCheckMinutesInterval = globalMasterServiceSettings.HoneypotManagerReportCheckMinutesInterval;

			}

			/// <summary>
			/// Perodic call to update the known email addresses to the
			/// honeypot data storage.
			/// </summary>
			public override void UpdateKnownEmailAddresses()
			{
				// These flags record which locks this pass still holds, so the finally block
				// releases exactly those and nothing twice.
				bool haveReaderLock = false;
				bool haveWriterLock = false;
				// Retries the whole snapshot-and-store sequence until it succeeds and breaks out,
				// or until the solution shutdown flag is set.
				do
				{
					// Reset on every pass so the finally block only releases a directory lock
					// taken during this pass.
					IReaderWriterLock directorySyncObject = null;

					try
					{
						// The directory is resolved anew on every pass, so a retry works against
						// whatever directory is current at that moment.
						IExchangeUserDirectory exchangeDirectory = ObjectContainer
							.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
							true)
							.Current;

						if (exchangeDirectory != null)
						{
							// careful locking here, must avoid dead lock
							// >>
							directorySyncObject = exchangeDirectory.SyncObject;
							// A timed writer lock of 100 ms is used instead of a blocking wait;
							// when it is not granted the pass falls through to the 500 ms sleep
							// and the loop tries again.
							haveWriterLock = directorySyncObject.TryAcquireWriterLock(100);
							if (haveWriterLock)
							{
								// !!! CALL OUT SIDE >>
								PluginUserList userList = exchangeDirectory.AllUsers;

								// !!! CALL OUT SIDE >>
								List<string> distributionGroupEmailAddresses = exchangeDirectory.GetDistributionGroupSMTPAddresses();
								// Capacity is only an estimate, because secondary addresses are
								// appended as well; for example 3 users with 2 secondary addresses
								// each plus 1 group gives capacity 4 but a final count of 10.
								List<Pair<Guid, string>> allEmailAddresses = new List<Pair<Guid, string>>(userList.Count + distributionGroupEmailAddresses.Count);

								for (int i = 0, last = userList.Count; i != last; ++i)
								{
									IPluginUser user = userList[i];
									// Each user contributes its primary address and then every
									// secondary address, all paired with the user's UniqueID.
									allEmailAddresses.Add(
										new Pair<Guid, string>(user.UniqueID, user.PrimarySMTPAddress));

									for (int j = 0, lasty = user.SecondarySMTPAddresses.Length; j != lasty; ++j)
									{
										allEmailAddresses.Add(
											new Pair<Guid, string>(user.UniqueID, user.SecondarySMTPAddresses[j]));
									}
								}

								for (int i = 0, last = distributionGroupEmailAddresses.Count; i != last; ++i)
								{
									// Distribution group addresses carry Guid.Empty because they
									// have no user ID to pair with.
									allEmailAddresses.Add(
										new Pair<Guid, string>(Guid.Empty, distributionGroupEmailAddresses[i]));
								}

								// >>
								// <<
								// !!! DONE CALL OUT SIDE
								haveWriterLock = false;
								// The directory lock is released before the service reader lock is
								// requested, so this method never holds both at once; the flag and
								// reference are cleared so the finally block does not release it
								// again.
								directorySyncObject.ReleaseWriterLock();
								directorySyncObject = null;

								// If the 500 ms reader lock is not granted, the pass sleeps and
								// the next pass reads the directory again from scratch instead of
								// reusing the collected list.
								haveReaderLock = SyncObject.TryAcquireReaderLock(500);

								if (haveReaderLock)
								{
									if (this._eSMTPServiceDataManager != null)
									{
										// Hands the complete snapshot to the data manager while
										// the service reader lock keeps it from being disposed or
										// replaced during the call.
										this._eSMTPServiceDataManager.UpdateKnownEmailAddresses(allEmailAddresses);
									}

									// Leaves the retry loop only after a successful store; the
									// finally block still runs and releases the reader lock.
									break;
								}
							}

							// <<
							Thread.Sleep(500);
						}
					}
					finally
					{
						// Only a directory lock that is still referenced here, meaning it was
						// taken in this pass and not yet released, is handled.
						if (directorySyncObject != null)
						{
							if (haveWriterLock)
							{
								directorySyncObject.ReleaseWriterLock();
							}

							directorySyncObject = null;
						}

						if (haveReaderLock)
						{
							SyncObject.ReleaseReaderLock();
						}
					}
				} while (!SolutionConfiguration.ShutdownFlag);
			}

			/// <summary>
			/// Only drops the reference to the lock; that lock belongs to the outer service, which
			/// passed it in at construction.
			/// </summary>
			protected override void DisposeReference(bool disposing)
			{
				this.SyncObject = null;
			}
		}

		/// <summary>
		/// Holds one phonetic alternative as the list of its parts; Encode returns an array of
		/// these, one per alternative the engine produced.
		/// </summary>
		private struct BeiderMorseResult : IEquatable<BeiderMorseResult>
		{
			/// <summary>
			/// Parts come from splitting on '|' with empty entries dropped, so "ab||cd" yields the
			/// two parts "ab" and "cd".
			/// </summary>
			private readonly String[] ResultParts;

			private BeiderMorseResult(string data)
			{
				this.ResultParts = data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			}

			/// <summary>
			/// Runs the engine in any-language mode on the input; output starting with '(' is read
			/// as a series of parenthesized alternatives, other non-empty output is a single
			/// alternative, and empty output gives an empty array.
			/// </summary>
			internal static BeiderMorseResult[] Encode(string data, PhoneticEngine phoneticEngine)
			{
				string foneticRepresentation = phoneticEngine.EncodeAnyLanguage(data);
				if (foneticRepresentation.Length != 0)
				{
					/* Result has 1 or more parts: ((zilberchmit)|(zilbertzwaffig)) == (sil|ber|xmit)-(sil|ber|ts|vaf|ik) */
					if (foneticRepresentation[0] == '(')
					{
						List<BeiderMorseResult> results = new List<BeiderMorseResult>();

						// Scans for each '(' and takes the text up to the next ')', so
						// "(ab|cd)-(ef)" gives two results, "ab|cd" and "ef"; every '(' needs a
						// later ')', otherwise endIndex is -1 and Substring throws.
						int startIndex = 0;
						while (true)
						{
							startIndex = foneticRepresentation.IndexOf('(', startIndex);

							if (startIndex == -1)
							{
								break;
							}

							// Moves past the '(' so the substring starts at the content and the
							// next search begins after this group.
							startIndex++;

							int endIndex = foneticRepresentation.IndexOf(')', startIndex);
							results.Add(new BeiderMorseResult(foneticRepresentation.Substring(startIndex, endIndex - startIndex)));
						}

						return results.ToArray();
					}

					/* Result has 1 part: zilberchmit == sil|ber|xmit */
					return new BeiderMorseResult[] { new BeiderMorseResult(foneticRepresentation) };
				}

				// An empty array makes the static Contains return false for this side, because its
				// loops then never run.
				return new BeiderMorseResult[0];
			}

			/// <summary>
			/// True when the two alternatives share at least one part by ordinal string equality;
			/// for example parts sil,ber and ber,ts match through "ber".
			/// </summary>
			private bool Contains(BeiderMorseResult other)
			{
				String[] otherResultParts = other.ResultParts;
				int lastOther = otherResultParts.Length;
				for (int i = 0, last = this.ResultParts.Length; i != last; ++i)
				{
					for (int j = 0; j != lastOther; ++j)
					{
						if (otherResultParts[j] == this.ResultParts[i])
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// True when any alternative in r1 shares a part with any alternative in r2; the
			/// one-by-one case is a shortcut that gives the same answer as the loops.
			/// </summary>
			internal static bool Contains(BeiderMorseResult[] r1, BeiderMorseResult[] r2)
			{
				int lastr2 = r2.Length;
				int lastr1 = r1.Length;

				if (lastr2 == 1 && lastr1 == 1)
				{
					return r1[0].Contains(r2[0]);
				}

				for (int i = 0; i != lastr2; ++i)
				{
					for (int j = 0; j != lastr1; ++j)
					{
						if (r1[j].Contains(r2[i]))
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Equal only when both hold the same number of parts and each part matches at the same
			/// position, so part order matters here while it does not for Contains.
			/// </summary>
			public bool Equals(BeiderMorseResult other)
			{
				int last = this.ResultParts.Length;
				if (last == other.ResultParts.Length)
				{
					for (int i = 0; i != last; ++i)
					{
						if (this.ResultParts[i] != other.ResultParts[i])
						{
							return false;
						}
					}

					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Precomputes everything routing needs about one known address, namely its split form, its
		/// domain without the last label and the phonetic encoding of its mailbox, so lookups never
		/// recompute them.
		/// </summary>
		private sealed class ExistingEmailAddressInfo : IEquatable<ExistingEmailAddressInfo>
		{
			internal readonly string EmailAddress;
			internal readonly string StrippedTopLevelDomain;
			internal readonly MailStrategy.EmailAddressData EmailAddressData;
			internal readonly BeiderMorseResult[] BeiderMorseResults;

			internal ExistingEmailAddressInfo(string emailAddress, PhoneticEngine phoneticEngine)
			{
				this.EmailAddress = emailAddress;
				this.EmailAddressData = MailStrategy.SplitEmailAddress(emailAddress);
				// For example "mail.example.com" is stored as "mail.example"; a domain without a
				// dot is stored as an empty string.
				this.StrippedTopLevelDomain = StripTopLevelDomain(this.EmailAddressData.Domain);
				// Only the mailbox part is encoded phonetically; the domain takes part in edit
				// distances only.
				this.BeiderMorseResults = BeiderMorseResult.Encode(this.EmailAddressData.Mailbox, phoneticEngine);
			}

			#region IEquatable<ExistingEmailAddressInfo> Members

			/// <summary>
			/// The same instance is equal at once; otherwise the address and stripped domain are
			/// compared as strings together with the phonetic results.
			/// </summary>
			public bool Equals(ExistingEmailAddressInfo other)
			{
				if (object.ReferenceEquals(this, other))
				{
					return true;
				}

				return this.EmailAddress == other.EmailAddress &&
					this.StrippedTopLevelDomain == other.StrippedTopLevelDomain &&
					this.BeiderMorseResults.Equals(other.BeiderMorseResults);
			}

			#endregion
		}

		/// <summary>
		/// Wraps the list from the previous build so a rebuild can reuse entries for addresses that
		/// still exist instead of running the phonetic engine again; addresses not found get a
		/// fresh entry.
		/// </summary>
		private sealed class ExistingEmailAddressInfoCache
		{
			private readonly List<ExistingEmailAddressInfo> _cache;
			private readonly int _cacheLength;
			private readonly PhoneticEngine _phoneticEngine;

			internal ExistingEmailAddressInfoCache(
				List<ExistingEmailAddressInfo> cache,
				PhoneticEngine phoneticEngine)
			{
				this._cache = cache;
				// The count is read once here, and a null list counts as empty; this holds because
				// builds assign a new list rather than changing the old one.
				this._cacheLength = (cache != null) ? cache.Count : 0;
				this._phoneticEngine = phoneticEngine;
			}

			/// <summary>
			/// Linear search with ordinal, case-sensitive equality, so each lookup costs up to one
			/// comparison per cached entry and a full rebuild of n addresses up to about n squared
			/// comparisons.
			/// </summary>
			internal ExistingEmailAddressInfo GetExistingEmailAddressInfo(string emailAddress)
			{
				if (this._cacheLength != 0)
				{
					for (int i = 0; i != this._cacheLength; ++i)
					{
						if (this._cache[i].EmailAddress == emailAddress)
						{
							return this._cache[i];
						}
					}
				}

				// On a miss the new entry is encoded with the engine given at construction and is
				// not added to the cache.
				return new ExistingEmailAddressInfo(emailAddress, this._phoneticEngine);
			}
		}

		/// <summary>
		/// Distances for one accepted candidate; they serve as sort keys in the order mailbox, full
		/// domain, then domain without its last label.
		/// </summary>
		private sealed class DamerauLevenshteinDistanceResult
		{
			internal int MailboxDistance;
			internal int FullDomainDistance;
			internal int DomainWithoutTopLevelDistance;
			internal ExistingEmailAddressInfo RedirectAddressInfo;
		}

		/// <summary>
		/// Snapshot of the recipient for one routing lookup: its split address, its domain without
		/// the last label and the heuristics level taken from the settings at that moment.
		/// </summary>
		private sealed class IntelligentRoutingInputData
		{
			internal readonly MailStrategy.EmailAddressData OriginalRecipientEmailAddressData;
			internal readonly string StrippedDomain;
			internal readonly ExtendedSMTPFilteringHeuristicsEnum HeuristicsLevel;

			/// <summary>
			/// Convenience overload that splits the raw address and delegates to the other
			/// constructor.
			/// </summary>
			internal IntelligentRoutingInputData(
				string originalRecipientEmailAddress,
				ExtendedSMTPFilteringServiceSettings settings)
				: this(
				MailStrategy.SplitEmailAddress(originalRecipientEmailAddress),
				settings)
			{
			}

			internal IntelligentRoutingInputData(
				MailStrategy.EmailAddressData originalRecipientEmailAddressData,
				ExtendedSMTPFilteringServiceSettings settings)
			{
				this.OriginalRecipientEmailAddressData = originalRecipientEmailAddressData;
				this.StrippedDomain = StripTopLevelDomain(originalRecipientEmailAddressData.Domain);
				this.HeuristicsLevel = settings.IntelligentRoutingHeuristicsLevel;
			}
		}

		#endregion Private Types

		// Default values for BeiderMorse
		private const NameType DEFAULT_BEIDERMORSE_NAMETYPE = NameType.Generic;
		/// <summary>
		/// These three values configure the phonetic engine that the PhoneticEngine property
		/// creates on first use.
		/// </summary>
		private const RuleType DEFAULT_BEIDERMORSE_RULETYPE = RuleType.Approx;
		private const bool DEFAULT_BEIDERMORSE_CONCAT = false;

		/// <summary>
		/// The one settings holder shared with the honeypot manager; it is written by the
		/// global-settings callback and read by the manager at construction and on each
		/// synchronization.
		/// </summary>
		private readonly ExtendedSMTPFilteringServiceGlobalMasterServiceSettings _globalMasterServiceSettings = new ExtendedSMTPFilteringServiceGlobalMasterServiceSettings();
		/// <summary>
		/// Cache for CanStart; NotSet until the server version has been checked for the first time.
		/// </summary>
		private TriState _canStart = TriState.NotSet;

		/// <summary>
		/// Settings from the last load; null until LoadSettingsCallback receives an object of the
		/// expected type, which is why GetRoutingEmailAddress and UsersDeleteCallback test it.
		/// </summary>
		private ExtendedSMTPFilteringServiceSettings _settings;
		/// <summary>
		/// Effective flag: the setting combined with the global availability; both callbacks
		/// recompute it.
		/// </summary>
		private bool _honeypotEnabled;
		private bool _honeypotSuppressNDR;
		/// <summary>
		/// True only when the setting is on and at least one catch-all mailbox is configured.
		/// </summary>
		private bool _catchAllEnabled;
		private bool _catchAllGreyListingEnabled;
		private bool _intelligentRoutingEnabled;
		private bool _intelligentRoutingGreyListingEnabled;
		/// <summary>
		/// Bit set reported by GetExtendedSMTPFilteringState; it is rebuilt from Disabled on each
		/// settings load, and the global-settings callback does not recompute it.
		/// </summary>
		private ExtendedSMTPFilteringStateEnum _extendedSMTPFilteringState;
		/// <summary>
		/// Shared data manager obtained on first start, reused across restarts and disposed in
		/// Dispose.
		/// </summary>
		private ExtendedSMTPFilteringServiceDataManager _eSMTPServiceDataManager;
		/// <summary>
		/// Created on the first start and kept across restarts until Dispose releases it.
		/// </summary>
		private ExtendedSMTPFilteringServiceHoneypotManager _honeypotManager;

		/// <summary>
		/// Creates an instance of ExtendedSMTPFilteringService.
		/// </summary>
		public ExtendedSMTPFilteringService()
			: base(new ExtendedSMTPFilteringServiceInformationProvider(ExtendedSMTPFilteringServiceConstants.MODULE_GUID))
		{
		}

		/// <summary>
		/// UpdateModuleGUID
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get
			{
				// NOTE: We're not offering any updates, makes sense with new minor revision
				return Guid.Empty;
			}
		}

		#region Honeypot Support

		/// <summary>
		/// Passed to the data manager's greylisting check; the default matches the fallback used
		/// when the global settings omit the value.
		/// </summary>
		private int _greylistingAcceptSenderMinutes = 5;
		/// <summary>
		/// Global availability flags, true by default and whenever their XML node is missing; they
		/// can only turn a feature off, never on.
		/// </summary>
		private bool _honeypotSuppressNDRAvailable = true;
		private bool _honeypotAvailable = true;

		/// <summary>
		/// Creates the honeypot manager on the first start only, restarts its monitoring and then
		/// refreshes known addresses in the background, because that refresh loops with lock
		/// retries and sleeps until it succeeds or shutdown begins.
		/// </summary>
		private void HoneypotOnServiceStart()
		{
			// init honeypot manager (if required)
			if (this._honeypotManager == null)
			{
				// The service's own lock is handed to the manager, so the manager's reader lock in
				// UpdateKnownEmailAddresses works against the same lock that rebuilds and routing
				// use.
				this._honeypotManager = new ExtendedSMTPFilteringServiceHoneypotManager(
					base.SyncObject,
					this._eSMTPServiceDataManager,
					ExchangeEngine.Current.MailProcessor,
					this._globalMasterServiceSettings);
			}

			StartHoneypotMonitoring();

			// Update known email addresses
			AsynchroniousInvoke.FireAndForget(
				new Action(HoneypotUpdateKnownEmailAddresses));
		}

		/// <summary>
		/// Stopping first means a restart leaves a single monitoring run; this needs the manager to
		/// exist, which HoneypotOnServiceStart ensures before calling it.
		/// </summary>
		private void StartHoneypotMonitoring()
		{
			this.StopHoneypotMonitoring();
			this._honeypotManager.StartHoneypotMonitoring();
		}

		private void StopHoneypotMonitoring()
		{
			if (this._honeypotManager != null)
			{
				this._honeypotManager.StopHoneypotMonitoring();
			}
		}

		/// <summary>
		/// Runs fire-and-forget, so any exception is caught and published to the plugin error log
		/// rather than escaping on the background thread.
		/// </summary>
		private void HoneypotUpdateKnownEmailAddresses()
		{
			try
			{
				this._honeypotManager.UpdateKnownEmailAddresses();
			}
			catch (Exception e)
			{
				base.PluginHost.PublishToErrorLog(this, e);
			}
		}

		/// <summary>
		/// This and the following honeypot forwarders need the manager to exist, which is the case
		/// once the service has started at least once.
		/// </summary>
		private void HoneypotDeprecateUsers(Guid[] uniqueUserIDs)
		{
			this._honeypotManager.DeprecateUsers(uniqueUserIDs);
		}

		private void HoneypotReportEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
		{
			this._honeypotManager.ReportEmail(reportEmailData);
		}

		private bool HoneypotIsEmailAddressDeprecated(string emailAddress)
		{
			return this._honeypotManager.IsEmailAddressDeprecated(emailAddress);
		}

		/// <summary>
		/// The manager is disposed only on an explicit dispose and the field is then cleared, so a
		/// later StopHoneypotMonitoring does nothing.
		/// </summary>
		private void DisposeHoneypotManager(bool disposing)
		{
			if (disposing && this._honeypotManager != null)
			{
				this._honeypotManager.Dispose();
				this._honeypotManager = null;
			}
		}

		#endregion Honeypot Support

		#region Wildcard Address Support

		/// <summary>
		/// Each regex is paired with the primary address of the user it routes to; the exact-match
		/// list below pairs literal addresses the same way, and both are rebuilt together.
		/// </summary>
		private List<Pair<Regex, string>> _wildcardRegexList;
		private List<Pair<string, string>> _wildcardPlainEmailAddressList;

		private void WildcardAddressOnServiceStart()
		{
			WildcardAddress_BuildExistingEmailAddressInfoList();
		}

		/// <summary>
		/// Takes the directory reader lock before building, which keeps the same lock order as the
		/// other builders: directory first, then this service's writer lock.
		/// </summary>
		private void WildcardAddress_BuildExistingEmailAddressInfoList()
		{
			if (this.IsStarted)
			{
				IReaderWriterLock directorySyncObject = null;

				try
				{
					IExchangeUserDirectory exchangeDirectory = ObjectContainer
						.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
						true)
						.Current;

					if (exchangeDirectory != null)
					{
						directorySyncObject = exchangeDirectory.SyncObject;
						directorySyncObject.AcquireReaderLock();
						WildcardAddress_BuildExistingEmailAddressInfoList(exchangeDirectory);
					}
				}
				finally
				{
					if (directorySyncObject != null)
					{
						directorySyncObject.ReleaseReaderLock();
						directorySyncObject = null;
					}
				}
			}
		}

		/// <summary>
		/// Under the service writer lock, reloads the wildcard rules: entries whose user is no
		/// longer in the directory are skipped, and each pattern of a remaining entry becomes
		/// either an exact address or a compiled regex, both pointing at the user's primary
		/// address.
		/// </summary>
		private void WildcardAddress_BuildExistingEmailAddressInfoList(IExchangeUserDirectory userDirectory)
		{
			try
			{
				this.SyncObject.AcquireWriterLock();

				this._wildcardRegexList = null;

				if (this.IsStarted && this._wildcardAddressEnabled)
				{
					ExtendedSMTPFilteringWildcardAddressInfoList settingsWildcardAddressList = this._settings.WildcardAddressInfoList;
					int length = settingsWildcardAddressList.Count;
					this._wildcardRegexList = new List<Pair<Regex, string>>(length);
					this._wildcardPlainEmailAddressList = new List<Pair<string, string>>(length);

					for (int i = 0; i != length; ++i)
					{
						ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo = settingsWildcardAddressList[i];
						// A wildcard entry whose user was deleted contributes nothing, so its
						// patterns stop routing as soon as the lists are rebuilt.
						IPluginUser user = userDirectory.GetUserFromUniqueID(wildcardAddressInfo.UniqueUserID, false, false);

						if (user != null)
						{
							foreach (string wildcardEmailAddress in wildcardAddressInfo.WildcardEmailAddresses)
							{
								// Each pattern has its own try block, so one that fails to compile
								// is logged and the rest still load.
								try
								{
									if (IsRegexPattern(wildcardEmailAddress))
									{
										this._wildcardRegexList.Add(
											new Pair<Regex, string>(
												new Regex(wildcardEmailAddress, RegexOptions.Singleline | RegexOptions.CultureInvariant),
												user.PrimarySMTPAddress));
									}
									else
									{
										this._wildcardPlainEmailAddressList.Add(
											new Pair<string, string>(
												wildcardEmailAddress,
												user.PrimarySMTPAddress));
									}
								}
								catch (Exception e)
								{
									base.PluginHost.PublishToErrorLog(this, e);
								}
							}
						}
					}

					// The lists live until the next rebuild, so their capacity is trimmed to the
					// final count to drop the slots reserved for skipped entries.
					if (this._wildcardPlainEmailAddressList.Capacity > this._wildcardPlainEmailAddressList.Count)
					{
						this._wildcardPlainEmailAddressList.Capacity = this._wildcardPlainEmailAddressList.Count;
					}

					if (this._wildcardRegexList.Capacity > this._wildcardRegexList.Count)
					{
						this._wildcardRegexList.Capacity = this._wildcardRegexList.Count;
					}
				}
			}
			finally
			{
				this.SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// A pattern is treated as a regex exactly when address validation rejects it; anything
		/// that validates as an address is matched literally.
		/// </summary>
		private static bool IsRegexPattern(string pattern)
		{
			return !MailStrategy.ValidateEmail(pattern);
		}

		/// <summary>
		/// Checks the exact-match list first with ordinal equality, then the regexes in configured
		/// order; the first hit wins and null means no rule applies. Both lists must have been
		/// built, which holds once wildcard support is enabled and loaded.
		/// </summary>
		private string ComputeWildcardAddressAlternative(string emailAddress)
		{
			int plainWildcardAddressCount = this._wildcardPlainEmailAddressList.Count;
			for (int i = 0; i != plainWildcardAddressCount; ++i)
			{
				Pair<string, string> currentPair = this._wildcardPlainEmailAddressList[i];
				if (currentPair.First == emailAddress)
				{
					return currentPair.Second;
				}
			}

			int regexCount = this._wildcardRegexList.Count;
			for (int i = 0; i != regexCount; ++i)
			{
				Pair<Regex, string> currentPair = this._wildcardRegexList[i];
				if (currentPair.First.IsMatch(emailAddress))
				{
					return currentPair.Second;
				}
			}

			return null;
		}

		private bool _wildcardAddressEnabled;
		private bool _wildcardAddressGreyListingEnabled;

		#endregion Wildcard Address Support

		#region License Support

		/// <summary>
		/// Start callback.
		/// </summary>
		protected override void StartPluginServiceCallback()
		{
			// create resources
			if (this._eSMTPServiceDataManager == null)
			{
				// Obtained only when not already held, so a restart reuses the same data manager;
				// it must exist before the honeypot manager is created, because that manager
				// receives it.
				this._eSMTPServiceDataManager = ExtendedSMTPFilteringDataManager<
					IExchangeUser,
					byte[],
					EventSinkExtendedSMTPFilteringReportEmailData,
					ExtendedSMTPFilteringServiceDataManager,
					IExtendedSMTPFilteringDataProvider<
					IExchangeUser,
					byte[],
					EventSinkExtendedSMTPFilteringReportEmailData>
					>.Current;
			}

			// Honeypot setup comes first because it depends on the data manager just obtained; the
			// two list builds after it need the service to count as started.
			HoneypotOnServiceStart();
			IntelligentRoutingOnServiceStart();
			WildcardAddressOnServiceStart();

			// Directory-update events rebuild the lookup lists while the service runs; the stop
			// callback removes this subscription.
			SolutionEventPool.Current.Subscribe(
				"USERDIRECTORYUPDATED",
				new EventHandler(this.OnUserDirectoryUpdated));
		}

		/// <summary>
		/// Stop callback.
		/// </summary>
		protected override void StopPluginServiceCallback()
		{
			// Unsubscribing first keeps a directory update from starting a rebuild while resources
			// are being released.
			SolutionEventPool.Current.Unsubscribe(
				"USERDIRECTORYUPDATED",
				new EventHandler(this.OnUserDirectoryUpdated));

			// Only intelligent-routing resources are released here; the honeypot manager is
			// stopped in Dispose, or restarted by StartHoneypotMonitoring on the next start.
			IntelligentRoutingOnServiceStop();
		}

		/// <summary>
		/// Load settings callback.
		/// </summary>
		/// <param name="settings"></param>
		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{
			// A settings object of any other type becomes null through the cast, and the overload
			// then ignores it entirely.
			this.LoadSettingsCallback(settings as ExtendedSMTPFilteringServiceSettings);
		}

		/// <summary>
		/// Recomputes the effective flags and the aggregate state, rebuilds the intelligent-routing
		/// and wildcard lists under the directory reader lock, and finally rebuilds the catch-all
		/// domain list, which needs only the settings.
		/// </summary>
		private void LoadSettingsCallback(ExtendedSMTPFilteringServiceSettings settings)
		{
			if (settings != null)
			{
				this._settings = settings;

				this._honeypotEnabled = this._settings.HoneypotEnabled && this._honeypotAvailable;
				this._honeypotSuppressNDR = this._settings.HoneypotSuppressNDR && this._honeypotSuppressNDRAvailable;
				this._wildcardAddressEnabled = this._settings.WildcardAddressEnabled;
				this._wildcardAddressGreyListingEnabled = this._settings.WildcardAddressGreyListingEnabled;
				this._catchAllEnabled =
					this._settings.CatchAllEnabled &&
					(this._settings.CatchAllMailboxes.Count != 0);
				this._catchAllGreyListingEnabled = this._settings.CatchAllGreyListingEnabled;
				// Intelligent routing also needs a user-state selection other than Unknown, since
				// otherwise no mailbox could qualify as a target.
				this._intelligentRoutingEnabled = this._settings.IntelligentRoutingEnabled &&
					(this._settings.IntelligentRoutingUserStates != ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.Unknown);
				// Taken from the EmailEnabledGroups bit alone; the builder reads it only when
				// intelligent routing is enabled.
				this._intelligentRoutingIncludeDistributionGroups = (this._settings.IntelligentRoutingUserStates &
					ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.EmailEnabledGroups) ==
					ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.EmailEnabledGroups;
				this._intelligentRoutingGreyListingEnabled = this._settings.IntelligentRoutingGreyListingEnabled;

				// True if any feature is both enabled and has greylisting on; for example wildcard
				// addresses with greylisting plus catch-all without it still gives true.
				bool anyGreyListingEnabled =
					(this._intelligentRoutingEnabled && this._intelligentRoutingGreyListingEnabled) ||
					(this._catchAllEnabled && this._catchAllGreyListingEnabled) ||
					(this._wildcardAddressEnabled && this._wildcardAddressGreyListingEnabled);

				// Reset to Disabled before OR-ing in the bits, so no flag from earlier settings
				// survives.
				this._extendedSMTPFilteringState = ExtendedSMTPFilteringStateEnum.Disabled;

				if (this._honeypotEnabled)
				{
					this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.HoneypotEnabled;
					// NDR suppression is only reported together with the honeypot bit.
					if (this._honeypotSuppressNDR)
					{
						this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.HoneypotSuppressNDR;
					}
				}

				if (this._catchAllEnabled)
				{
					this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.CatchAllEnabled;
				}

				if (this._intelligentRoutingEnabled)
				{
					this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.IntelligentRoutingEnabled;
				}

				if (this._wildcardAddressEnabled)
				{
					this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.WildcardAddressEnabled;
				}

				if (anyGreyListingEnabled)
				{
					this._extendedSMTPFilteringState |= ExtendedSMTPFilteringStateEnum.MailboxGreyListingEnabled;
				}

				IReaderWriterLock directorySyncObject = null;

				try
				{
					IExchangeUserDirectory exchangeDirectory = ObjectContainer
						.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
						true)
						.Current;

					if (exchangeDirectory != null)
					{
						directorySyncObject = exchangeDirectory.SyncObject;
						// The directory reader lock stays held across both builds, and each build
						// takes this service's writer lock inside it.
						directorySyncObject.AcquireReaderLock();
						IntelligentRouting_BuildExistingEmailAddressInfoList(exchangeDirectory);
						WildcardAddress_BuildExistingEmailAddressInfoList(exchangeDirectory);
					}
				}
				finally
				{
					if (directorySyncObject != null)
					{
						directorySyncObject.ReleaseReaderLock();
						directorySyncObject = null;
					}
				}

				// Runs without any directory lock, because the combined domain list is built from
				// the settings alone.
				this.CatchAll_BuildCombinedDomainList();
			}
		}

		/// <summary>
		/// Create default settings.
		/// </summary>
		/// <returns></returns>
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			// A fresh default settings object is returned on every call.
			return new ExtendedSMTPFilteringServiceSettings();
		}

		/// <summary>
		/// Plugin admin.
		/// </summary>
		public override bool PluginAdmin
		{
			get
			{
				// Administration is offered exactly when the server version check in CanStart
				// passes.
				return this.CanStart;
			}
		}

		/// <summary>
		/// Gets the localized description of this plugin based on the specified language ID.
		/// </summary>
		/// <param name="languageID">The language in which the description must be outputted.</param>
		/// <returns>A localized description of this plugin.</returns>
		public override String GetModuleDescription(int languageID)
		{
			return ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDModuleDescription);
		}

		/// <summary>
		/// Gets the localized full name of the module based on the specified language ID.
		/// </summary>
		/// <param name="languageID"></param>
		/// <returns></returns>
		public override string GetModuleFullName(int languageID)
		{
			return ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Module GUID.
		/// </summary>
		public override Guid ModuleGUID
		{
			get
			{
				return ExtendedSMTPFilteringServiceConstants.MODULE_GUID;
			}
		}

		/// <summary>
		/// Can start.
		/// </summary>
		public override bool CanStart
		{
			get
			{
				// Cache check
				if (_canStart == TriState.NotSet)
				{
					// The version check runs once per instance; any version not in the list,
					// including an unrecognized one, caches False.
					ExchangeServerVersionEnum v = new SimpleServerDirectory().GetExchangeServerVersionUsingSimpleCheck();

					if (v == ExchangeServerVersionEnum.Exchange2019 ||
						v == ExchangeServerVersionEnum.Exchange2016	||
						v == ExchangeServerVersionEnum.Exchange2013 ||
						v == ExchangeServerVersionEnum.Exchange2010 ||
						v == ExchangeServerVersionEnum.Exchange2007)
					{
						_canStart = TriState.True;
					}
					else
					{
						_canStart = TriState.False;
					}
				}

				return _canStart == TriState.True;
			}
		}
		#endregion

		#region Membership
		/// <summary>
		/// Handler for the directory-updated event subscribed at start; it rebuilds the
		/// intelligent-routing and wildcard lists from the refreshed directory, while the catch-all
		/// list is left alone because it comes only from settings.
		/// </summary>
		private void OnUserDirectoryUpdated(object sender, EventArgs args)
		{
			IReaderWriterLock directorySyncObject = null;

			try
			{
				IExchangeUserDirectory exchangeDirectory = ObjectContainer
					.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
					true)
					.Current;

				if (exchangeDirectory != null)
				{
					directorySyncObject = exchangeDirectory.SyncObject;
					directorySyncObject.AcquireReaderLock();

					try
					{
						// The directory reader lock is taken before this service's writer lock, as
						// in the other builders; the build methods then re-acquire this writer
						// lock, which relies on the lock being re-entrant.
						this.SyncObject.AcquireWriterLock();
						IntelligentRouting_BuildExistingEmailAddressInfoList(exchangeDirectory);
						WildcardAddress_BuildExistingEmailAddressInfoList(exchangeDirectory);
					}
					finally
					{
						this.SyncObject.ReleaseWriterLock();
					}
				}
			}
			finally
			{
				if (directorySyncObject != null)
				{
					directorySyncObject.ReleaseReaderLock();
					directorySyncObject = null;
				}
			}
		}
		#endregion

		#region IGlobalMasterServiceSettingsParticipant Members

		/// <summary>
		/// GMSS synchronize participant callback.
		/// </summary>
		/// <param name="doc"></param>
		public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
		{
			// Each value comes from an optional node; a missing node restores the default rather
			// than keeping the previous value, and text that int.Parse or uint.Parse rejects
			// throws and stops the callback before the later values and the lock section.
			XmlNode node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/HoneypotAvailable");

			if (node != null)
			{
				this._honeypotAvailable = CommonFunctions.StringCompareIgnoreCase(node.InnerText, "true");
			}
			else
			{
				this._honeypotAvailable = true;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/HoneypotSuppressNDRAvailable");

			if (node != null)
			{
				this._honeypotSuppressNDRAvailable = CommonFunctions.StringCompareIgnoreCase(node.InnerText, "true");
			}
			else
			{
				this._honeypotSuppressNDRAvailable = true;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/HoneypotMaxScore");
			if (node != null)
			{
				// uint.Parse rejects negative text, so this threshold cannot be set below zero.
				this._globalMasterServiceSettings.OnlyHoneypotEmailsWithScoreBelow =
					uint.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._globalMasterServiceSettings.OnlyHoneypotEmailsWithScoreBelow = 70;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/GreylistingAcceptSenderMinutes");
			if (node != null)
			{
				// Kept on the service rather than in the shared holder, because only
				// ShouldGreyList reads it.
				this._greylistingAcceptSenderMinutes = int.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._greylistingAcceptSenderMinutes = 5;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/HoneypotReportCheckMinutesInterval");
			if (node != null)
			{
				this._globalMasterServiceSettings.HoneypotManagerReportCheckMinutesInterval =
					int.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._globalMasterServiceSettings.HoneypotManagerReportCheckMinutesInterval = 5;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/HoneypotReportTimeoutMinutes");
			if (node != null)
			{
				this._globalMasterServiceSettings.HoneypotManagerReportTimeoutMinutes =
					int.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._globalMasterServiceSettings.HoneypotManagerReportTimeoutMinutes = 900;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/IntelligentRoutingMaxAllowedDistance");
			if (node != null)
			{
				// The two intelligent-routing limits are applied on each lookup, so a change takes
				// effect without rebuilding the address lists.
				this._intelligentRoutingMaxAllowedDistance =
					int.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._intelligentRoutingMaxAllowedDistance = 2;
			}

			node = doc.SelectSingleNode("/GlobalMasterServiceSettings/Exchange/IntelligentRoutingMinimumMailboxLength");
			if (node != null)
			{
				this._intelligentRoutingMinimumMailboxLength =
					int.Parse(node.InnerText,CultureInfo.InvariantCulture);
			}
			else
			{
				this._intelligentRoutingMinimumMailboxLength = 4;
			}

			try
			{
				// The writer lock makes routing lookups, which hold the reader lock, see both
				// honeypot flags change together along with the values pushed into the manager.
				this.SyncObject.AcquireWriterLock();
				this._honeypotEnabled = this._settings.HoneypotEnabled && this._honeypotAvailable;
				this._honeypotSuppressNDR = this._settings.HoneypotSuppressNDR && this._honeypotSuppressNDRAvailable;

				if (this._honeypotManager != null)
				{
					this._honeypotManager.OnGlobalMasterServiceSettingsSynchronizeCallback(this._globalMasterServiceSettings);
				}
			}
			finally
			{
				this.SyncObject.ReleaseWriterLock();
			}
		}

		#endregion

		#region ExtendedSMTPFilteringService Members

		/// <summary>
		/// Report spam email.
		/// </summary>
		/// <param name="reportEmailData"></param>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.ScheduledTask)]
		public void ReportEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
		{
			// Requires the honeypot manager, which exists once the service has started.
			HoneypotReportEmail(reportEmailData);
		}

		/// <summary>
		/// Gets honeypot enabled combined with catch all enabled.
		/// </summary>
		/// <returns></returns>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Synchronious)]
		public ExtendedSMTPFilteringStateEnum GetExtendedSMTPFilteringState()
		{
			// A stopped service reports Disabled whatever settings were loaded last.
			if (!this.IsStarted)
			{
				return ExtendedSMTPFilteringStateEnum.Disabled;
			}

			return this._extendedSMTPFilteringState;
		}

		/// <summary>
		/// Gets the list of mail enabled entities.
		/// </summary>
		/// <returns></returns>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Synchronious)]
		public EnterpriseMailEnabledEntityList GetMailEnabledEntityList()
		{
			// Returns the current directory's mail-enabled entities without taking the directory
			// lock or this service's lock.
			return ObjectContainer
				.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
				true)
				.Current
				.MailEnabledEntities;
		}

		/// <summary>
		/// Gets the routed e-mail address if available.
		/// </summary>
		/// <param name="originalRecipientEmailAddress"></param>
		/// <param name="senderData"></param>
		/// <param name="routingEmailAddress"></param>
		/// <param name="routingType"></param>
		/// <returns></returns>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Synchronious)]
		public bool GetRoutingEmailAddress(
			string originalRecipientEmailAddress,
			MailFilterSenderData senderData,
			out string routingEmailAddress,
			out ExtendedSMTPFilteringStateEnum routingType)
		{
			bool returnValue = false;
			// Outputs are set before anything else, so a stopped service or missing settings
			// yields false, a null address and Disabled.
			routingEmailAddress = null;
			routingType = ExtendedSMTPFilteringStateEnum.Disabled;

			try
			{
				// The reader lock is held for the whole decision, so rebuilds that need the writer
				// lock cannot swap lists or flags halfway through a lookup.
				this.SyncObject.AcquireReaderLock();

				if (this._settings != null && this.IsStarted)
				{
					// Processing order: wildcard address, intelligent routing, catch all
					MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(originalRecipientEmailAddress);

					if (this._wildcardAddressEnabled)
					{
						routingEmailAddress = ComputeWildcardAddressAlternative(originalRecipientEmailAddress);
						if (routingEmailAddress != null)
						{
							routingType |= ExtendedSMTPFilteringStateEnum.WildcardAddressEnabled;

							// The short circuit queries the data manager only when greylisting is
							// on for this feature; a greylisted message is not logged as routed
							// and carries the greylisting flag, plus the honeypot flag when the
							// honeypot is on.
							if (this._wildcardAddressGreyListingEnabled && ShouldGreyList(originalRecipientEmailAddress, senderData))
							{
								routingType |= ExtendedSMTPFilteringStateEnum.MailboxGreyListingEnabled;

								if (this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotEnabled;
								}

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.Greylist,
										ActivityStatusEnum.Filtering,
										"E-mail sent to " + MailStrategy.ConvertToSMTPAddress(originalRecipientEmailAddress) + " greylisted ; wildcardAddress=" + routingEmailAddress);
								}
							}
							else
							{
								// When greylisting and the honeypot are both configured but this
								// message is not greylisted, that combination is flagged before
								// the routing is logged.
								if (this._wildcardAddressGreyListingEnabled && this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotGreyListingEnabled;
								}

								this._eSMTPServiceDataManager.LogRoutedEmail(
									originalRecipientEmailAddress,
									routingEmailAddress,
									ExtendedSMTPFilteringStateEnum.WildcardAddressEnabled);

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.WildcardAddress,
										ActivityStatusEnum.Filtering,
										CommonFunctions.StringJoin(" ", "E-mail sent to", originalRecipientEmailAddress, "routed to", routingEmailAddress));
								}
							}
							// The result is true whether the message was routed or greylisted, and
							// the later steps are skipped because the routing address is no longer
							// null.
							returnValue = true;
						}
					}

					if (routingEmailAddress == null && this._intelligentRoutingEnabled)
					{
						ExtendedSMTPFilteringHeuristicsEnum h;
						// The out value records which heuristic picked the address, or Off when
						// the distance ranking alone decided, and it is written into the activity
						// log entries.
						routingEmailAddress = ComputeBestIntelligentRoutingAlternative(
							new IntelligentRoutingInputData(emailAddressData, this._settings),
							out h);
						if (routingEmailAddress != null)
						{
							routingType |= ExtendedSMTPFilteringStateEnum.IntelligentRoutingEnabled;

							if (this._intelligentRoutingGreyListingEnabled && ShouldGreyList(originalRecipientEmailAddress, senderData))
							{
								routingType |= ExtendedSMTPFilteringStateEnum.MailboxGreyListingEnabled;

								if (this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotEnabled;
								}

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.Greylist,
										ActivityStatusEnum.Filtering,
										"E-mail sent to " + MailStrategy.ConvertToSMTPAddress(originalRecipientEmailAddress) + " greylisted ; intelligent routing address=" + routingEmailAddress + " ; heuristics used=" + GetHeuristicsName(h));
								}
							}
							else
							{

								if (this._intelligentRoutingGreyListingEnabled && this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotGreyListingEnabled;
								}

								this._eSMTPServiceDataManager.LogRoutedEmail(
									originalRecipientEmailAddress,
									routingEmailAddress,
									ExtendedSMTPFilteringStateEnum.IntelligentRoutingEnabled);

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.IntelligentRouting,
										ActivityStatusEnum.Filtering,
										"E-mail sent to " + originalRecipientEmailAddress + " routed to " + routingEmailAddress + " ; heuristics used=" + GetHeuristicsName(h));
								}
							}

							returnValue = true;
						}
					}

					if (routingEmailAddress == null && this._catchAllEnabled)
					{
						// Catch-all matches on the recipient's domain only, so it runs last and
						// serves as the broadest fallback.
						routingEmailAddress = ComputeCatchAllRoutingAlternative(emailAddressData.Domain);
						if (routingEmailAddress != null)
						{
							routingType |= ExtendedSMTPFilteringStateEnum.CatchAllEnabled;

							if (this._catchAllGreyListingEnabled && ShouldGreyList(originalRecipientEmailAddress, senderData))
							{
								routingType |= ExtendedSMTPFilteringStateEnum.MailboxGreyListingEnabled;

								if (this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotEnabled;
								}

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.Greylist,
										ActivityStatusEnum.Filtering,
										"E-mail sent to " + MailStrategy.ConvertToSMTPAddress(originalRecipientEmailAddress) + " greylisted ; catch-all address=" + routingEmailAddress);
								}
							}
							else
							{
								if (this._catchAllGreyListingEnabled && this._honeypotEnabled)
								{
									routingType |= ExtendedSMTPFilteringStateEnum.HoneypotGreyListingEnabled;
								}

								this._eSMTPServiceDataManager.LogRoutedEmail(
									originalRecipientEmailAddress,
									routingEmailAddress,
									ExtendedSMTPFilteringStateEnum.CatchAllEnabled);

								if (ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(
										EnterpriseActivityTypeEnum.CatchAll,
										ActivityStatusEnum.Filtering,
										"E-mail sent to " + originalRecipientEmailAddress + " routed to catch-all mailbox " + routingEmailAddress);
								}
							}

							returnValue = true;
						}
					}

					// The honeypot applies only when no step produced an address. For example an
					// unknown address with NDR suppression on that is not deprecated gives false
					// with HoneypotSuppressNDR and HoneypotEnabled, while a deprecated address
					// gives true with HoneypotDeprecateEnabled.
					if (!returnValue && this._honeypotEnabled)
					{
						if (this._honeypotSuppressNDR)
						{
							routingType |= ExtendedSMTPFilteringStateEnum.HoneypotSuppressNDR;
						}

						if (HoneypotIsEmailAddressDeprecated(originalRecipientEmailAddress))
						{
							routingType |= ExtendedSMTPFilteringStateEnum.HoneypotDeprecateEnabled;
							returnValue = true;
						}
						else
						{
							routingType |= ExtendedSMTPFilteringStateEnum.HoneypotEnabled;
						}
					}
				}
			}
			finally
			{
				// Released in the finally block, so a failing step inside the lookup still leaves
				// the lock free.
				this.SyncObject.ReleaseReaderLock();
			}

			return returnValue;
		}

		#endregion

		#region UserDirectory Support
		/// <summary>
		/// Users delete callback.
		/// </summary>
		/// <param name="uniqueUserIDs"></param>
		protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
		{
			try
			{
				// Under the writer lock, removes catch-all entries owned by the deleted users,
				// stores the settings again only if something changed, and then marks every
				// deleted user as deprecated in the honeypot.
				this.SyncObject.AcquireWriterLock();

				if (this._settings != null)
				{
					bool dirty = false;

					ExtendedSMTPFilteringCatchAllMailboxInfoList catchAllMailboxInfoList = this._settings.CatchAllMailboxes;
					if (catchAllMailboxInfoList != null && catchAllMailboxInfoList.Count != 0)
					{
						foreach (Guid uniqueUserID in uniqueUserIDs)
						{
							// Copied to a local that the anonymous predicate captures.
							Guid currentUniqueUserID = uniqueUserID;
							// FindIndex returns only the first match, so each deleted ID removes
							// at most one catch-all entry per call.
							int index = catchAllMailboxInfoList.FindIndex(
								delegate(ExtendedSMTPFilteringCatchAllMailboxInfo info)
								{
									return info.UniqueUserID == currentUniqueUserID;
								});

							if (index != -1)
							{
								catchAllMailboxInfoList.RemoveAt(index);
								dirty = true;
							}
						}
					}

					if (dirty)
					{
						this._settings.CatchAllMailboxes = catchAllMailboxInfoList;
						// The settings are stored again only when an entry was removed.
						this.SetSettings(_settings);
					}
				}

				// Every deleted user is deprecated in the honeypot, whether or not it owned a
				// catch-all entry.
				HoneypotDeprecateUsers(uniqueUserIDs);

			}
			finally
			{
				this.SyncObject.ReleaseWriterLock();
			}
		}
		#endregion UserDirectory Support

		#region IDisposable Members

		/// <summary>
		/// Names used in activity log text; any value other than the three listed maps to
		/// "Unknown".
		/// </summary>
		private static String GetHeuristicsName(ExtendedSMTPFilteringHeuristicsEnum heuristics)
		{
			switch (heuristics)
			{
				case ExtendedSMTPFilteringHeuristicsEnum.Off:
					return "Off";
				case ExtendedSMTPFilteringHeuristicsEnum.Normal:
					return "Normal";
				case ExtendedSMTPFilteringHeuristicsEnum.High:
					return "High";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Intelligent-routing resources go first, then honeypot monitoring is stopped
				// before its manager is disposed, and the shared data manager is released last,
				// before the base class disposes.
				this.IntelligentRoutingOnServiceStop();

				this.StopHoneypotMonitoring();
				this.DisposeHoneypotManager(disposing);

				//
				// Release parent global service settings manager
				//

				if (this._eSMTPServiceDataManager != null)
				{
					this._eSMTPServiceDataManager.Dispose();
					this._eSMTPServiceDataManager = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region CatchAll Support

		/// <summary>
		/// All domains of all catch-all entries, flattened; position i here corresponds to position
		/// i in the user ID array below.
		/// </summary>
		private PellaLor.Common.Datatypes.WildcardList _catchAllCombinedDomainList =
			new PellaLor.Common.Datatypes.WildcardList(0);
		/// <summary>
		/// Starts empty so a lookup finds nothing before the first build.
		/// </summary>
		private Guid[] _catchAllMailboxUniqueUserIDList = new Guid[0];

		/// <summary>
		/// Flattens the domains of every catch-all entry, then gives each domain the first entry in
		/// settings order whose list contains it. For example with entry A covering x.com and entry
		/// B covering x.com and y.com, x.com routes to A and y.com to B. When catch-all is disabled
		/// the old lists are kept but never consulted.
		/// </summary>
		private void CatchAll_BuildCombinedDomainList()
		{
			if (this._catchAllEnabled)
			{
				ExtendedSMTPFilteringCatchAllMailboxInfoList catchAllMailboxInfoList = this._settings.CatchAllMailboxes;
				int count;
				{
					count = catchAllMailboxInfoList.Count;

					this._catchAllCombinedDomainList = new WildcardList(count);
					for (int i = 0; i != count; ++i)
					{
						foreach (string domain in catchAllMailboxInfoList[i].DomainList)
						{
							this._catchAllCombinedDomainList.Add(domain);
						}
					}
				}

				count = this._catchAllCombinedDomainList.Count;
				this._catchAllMailboxUniqueUserIDList = new Guid[count];

				for (int i = 0; i != count; ++i)
				{
					string domain = this._catchAllCombinedDomainList[i];
					foreach (ExtendedSMTPFilteringCatchAllMailboxInfo currentCatchAllMailboxInfo in catchAllMailboxInfoList)
					{
						if (currentCatchAllMailboxInfo.DomainList.Contains(domain, false))
						{
							this._catchAllMailboxUniqueUserIDList[i] = currentCatchAllMailboxInfo.UniqueUserID;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps the recipient domain to its catch-all user and returns that user's primary address;
		/// null when no domain matches, the directory is unavailable or the user no longer exists.
		/// </summary>
		private string ComputeCatchAllRoutingAlternative(string emailAddressDomain)
		{
			int foundIndex = this._catchAllCombinedDomainList.IndexOf(emailAddressDomain, true);

			if (foundIndex != -1)
			{
				IExchangeUserDirectory exchangeDirectory = ObjectContainer
					.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
					true)
					.Current;

				if (exchangeDirectory != null)
				{
					// !!! CALL OUT SIDE >>
					IExchangeUser user = exchangeDirectory.GetUserFromUniqueID(this._catchAllMailboxUniqueUserIDList[foundIndex], false, false);

					if (user != null)
					{
						/* NOTE! DO NOT USE DISPLAY NAME! THERE IS NO GUARANTEE THAT IT WILL BE
						 * VALID IF A MAILBOX IS CREATED WITH THIS DISPLAY NAME BUT WITH A
						 * DIFFERENT PRIMARY SMTP ADDRESS. */
						return user.PrimarySMTPAddress;
					}
				}
			}

			return null;
		}




		#endregion CatchAll Support

		#region GreyListing

		/// <summary>
		/// False when there is no data manager or no sender data; otherwise the data manager
		/// decides, given the configured accept-sender minutes.
		/// </summary>
		private bool ShouldGreyList(
			string originalRecipientEmailAddress,
			MailFilterSenderData senderData)
		{
			return (this._eSMTPServiceDataManager != null) &&
				(senderData != null) &&
				this._eSMTPServiceDataManager.ShouldGreylist(originalRecipientEmailAddress, senderData, this._greylistingAcceptSenderMinutes);
		}

		#endregion GreyListing

		#region Intelligent Routing

		/// <summary>
		/// The maximum distance applies to both the mailbox distance and the stripped-domain
		/// distance; the minimum length is counted in mailbox characters. Both defaults match the
		/// global-settings fallbacks.
		/// </summary>
		private int _intelligentRoutingMaxAllowedDistance = 2;
		private int _intelligentRoutingMinimumMailboxLength = 4;

		/// <summary>
		/// Created on first use; stopping the service, or a rebuild with routing disabled, disposes
		/// it, and the next access creates a new one.
		/// </summary>
		private PhoneticEngine PhoneticEngine
		{
			get
			{
				return this._phoneticEngine ?? (this._phoneticEngine = new PhoneticEngine(DEFAULT_BEIDERMORSE_NAMETYPE, DEFAULT_BEIDERMORSE_RULETYPE, DEFAULT_BEIDERMORSE_CONCAT));
			}
		}

		private void IntelligentRoutingOnServiceStart()
		{
			IntelligentRouting_BuildExistingEmailAddressInfoList();
		}

		/// <summary>
		/// Releases the phonetic engine and drops both lookup structures; the next start builds
		/// them again.
		/// </summary>
		private void IntelligentRoutingOnServiceStop()
		{
			if (this._phoneticEngine != null)
			{
				this._phoneticEngine.Dispose();
				this._phoneticEngine = null;
			}

			this._intelligentRouting_spellChecker = null;
			this._intelligentRouting_existingEmailAddressInfoList = null;
		}

		private void IntelligentRouting_BuildExistingEmailAddressInfoList()
		{
			if (this.IsStarted)
			{
				IReaderWriterLock directorySyncObject = null;

				try
				{
					IExchangeUserDirectory exchangeDirectory = ObjectContainer
						.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(
						true)
						.Current;

					if (exchangeDirectory != null)
					{
						directorySyncObject = exchangeDirectory.SyncObject;
						directorySyncObject.AcquireReaderLock();
						IntelligentRouting_BuildExistingEmailAddressInfoList(exchangeDirectory);
					}
				}
				finally
				{
					if (directorySyncObject != null)
					{
						directorySyncObject.ReleaseReaderLock();
						directorySyncObject = null;
					}
				}
			}
		}

		/// <summary>
		/// A user qualifies when its state matches the configured state bits, or when
		/// OnlyMarkedMailboxes is set and its ID is among the marked mailboxes.
		/// </summary>
		private bool IntelligentRouting_IncludeMailbox(IPluginUser user)
		{
			ExtendedSMTPFilteringIntelligentRoutingUserStateEnum userStateSetting = this._settings.IntelligentRoutingUserStates;

			if (IntelligentRouting_IncludeMailbox(
				userStateSetting,
				user.UserState))
			{
				return true;
			}

			return ((userStateSetting & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.OnlyMarkedMailboxes) ==
				ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.OnlyMarkedMailboxes) &&
				this._settings.IntelligentRoutingMailboxIDs.Contains(user.UniqueID);
		}

		/// <summary>
		/// AllUsers admits everyone; FilterEnabled and AntivirusEnabled each need the matching bit
		/// in the user's state. For example a FilterEnabled setting with a user state of Antivirus
		/// only returns false.
		/// </summary>
		private static bool IntelligentRouting_IncludeMailbox(
			ExtendedSMTPFilteringIntelligentRoutingUserStateEnum userStateSetting,
			UserStateEnum currentUserState)
		{
			if ((userStateSetting & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AllUsers) ==
				ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AllUsers)
			{
				return true;
			}

			if ((userStateSetting & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.FilterEnabled) ==
				ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.FilterEnabled &&
				((currentUserState & UserStateEnum.Filter) == UserStateEnum.Filter))
			{
				return true;
			}

			if ((userStateSetting & ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AntivirusEnabled) ==
				ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AntivirusEnabled &&
				((currentUserState & UserStateEnum.Antivirus) == UserStateEnum.Antivirus))
			{
				return true;
			}

			return false;
		}

		private bool _intelligentRoutingIncludeDistributionGroups;

		/// <summary>
		/// Under the writer lock, disposes the phonetic engine if routing is disabled, prepares the
		/// reuse cache and the spell checker for the configured level, and fills a new address list
		/// from qualifying users and, optionally, distribution groups.
		/// </summary>
		private void IntelligentRouting_BuildExistingEmailAddressInfoList(IExchangeUserDirectory userDirectory)
		{
			try
			{
				this.SyncObject.AcquireWriterLock();

				if (this.IsStarted)
				{
					if (!this._intelligentRoutingEnabled)
					{
						if (this._phoneticEngine != null)
						{
							this._phoneticEngine.Dispose();
							this._phoneticEngine = null;
						}
					}

					// Old entries are reused only when a previous list exists, routing is enabled
					// and the heuristics level is Normal or higher; otherwise every entry is
					// encoded afresh.
					ExistingEmailAddressInfoCache currentList = this._intelligentRouting_existingEmailAddressInfoList != null &&
						this._intelligentRoutingEnabled &&
						this._settings.IntelligentRoutingHeuristicsLevel >= ExtendedSMTPFilteringHeuristicsEnum.Normal
						? new ExistingEmailAddressInfoCache(this._intelligentRouting_existingEmailAddressInfoList, this.PhoneticEngine) : null;

					// The spell checker exists only at High, which is the only level that consults
					// it.
					this._intelligentRouting_spellChecker = this._intelligentRoutingEnabled &&
						this._settings.IntelligentRoutingHeuristicsLevel >= ExtendedSMTPFilteringHeuristicsEnum.High
						? new EmailAddressSpellCheckerAlgorithm() : null;

					// A new list replaces the old one, which stays reachable through the cache
					// until the build ends.
					this._intelligentRouting_existingEmailAddressInfoList = this._intelligentRoutingEnabled
						? new List<ExistingEmailAddressInfo>() : null;

					if (this._intelligentRouting_existingEmailAddressInfoList != null)
					{
						// !!! CALL OUT SIDE >>
						PluginUserList userList = userDirectory.AllUsers;

						int length = userList.Count;
						for (int i = 0; i != length; ++i)
						{
							IPluginUser user = userList[i];

							if (this.IntelligentRouting_IncludeMailbox(user))
							{
								ExistingEmailAddressInfo info = (currentList != null)
									? currentList.GetExistingEmailAddressInfo(user.PrimarySMTPAddress)
									: new ExistingEmailAddressInfo(user.PrimarySMTPAddress, this.PhoneticEngine);
								this._intelligentRouting_existingEmailAddressInfoList.Add(info);

								if (this._intelligentRouting_spellChecker != null)
								{
									this._intelligentRouting_spellChecker.AddEmailAddressInfo(
										info.EmailAddressData.Mailbox + "@" + info.StrippedTopLevelDomain,
										user.PrimarySMTPAddress);
								}

								for (int j = 0, lasty = user.SecondarySMTPAddresses.Length; j != lasty; ++j)
								{
									string secondaryAddress = user.SecondarySMTPAddresses[j];
									info = (currentList != null)
										? currentList.GetExistingEmailAddressInfo(secondaryAddress)
										: new ExistingEmailAddressInfo(secondaryAddress, this.PhoneticEngine);
									this._intelligentRouting_existingEmailAddressInfoList.Add(info);

									if (this._intelligentRouting_spellChecker != null)
									{
										this._intelligentRouting_spellChecker.AddEmailAddressInfo(
											info.EmailAddressData.Mailbox + "@" + info.StrippedTopLevelDomain,
											secondaryAddress);
									}
								}
							}
						}

						if (this._intelligentRoutingIncludeDistributionGroups)
						{
							// !!! CALL OUT SIDE >>
							List<IExchangeActiveDirectoryGroup> groups = userDirectory.DistributionGroups;

							// !!! CALL OUT SIDE >>
							foreach (IExchangeActiveDirectoryDistributionGroup distributionGroup in groups)
							{
								// Groups are judged only by their combined member state; the
								// marked-mailbox rule applies to users alone.
								if (IntelligentRouting_IncludeMailbox(
									this._settings.IntelligentRoutingUserStates,
									distributionGroup.CombinedMemberUserState))
								{
									// !!! CALL OUT SIDE >>
									foreach (string emailAddress in distributionGroup.EnumerateGroupSMTPAddresses())
									{
										ExistingEmailAddressInfo info = (currentList != null)
											? currentList.GetExistingEmailAddressInfo(emailAddress)
											: new ExistingEmailAddressInfo(emailAddress, this.PhoneticEngine);
										this._intelligentRouting_existingEmailAddressInfoList.Add(info);

										if (this._intelligentRouting_spellChecker != null)
										{
											this._intelligentRouting_spellChecker.AddEmailAddressInfo(
												info.EmailAddressData.Mailbox + "@" + info.StrippedTopLevelDomain,
												emailAddress);
										}
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				this.SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Recipients with short mailboxes are never routed. Otherwise every known address is
		/// scored and the accepted candidates are sorted; Off returns the best one, Normal returns
		/// the best one that shares a phonetic part with the recipient, and High falls back to the
		/// spell checker when no phonetic match exists. Null when nothing qualifies.
		/// </summary>
		private string ComputeBestIntelligentRoutingAlternative(
			IntelligentRoutingInputData inputData,
			out ExtendedSMTPFilteringHeuristicsEnum heuristicsUsed)
		{
			heuristicsUsed = ExtendedSMTPFilteringHeuristicsEnum.Off;

			// With the default minimum of 4, a mailbox such as "bob" is never routed.
			if (inputData.OriginalRecipientEmailAddressData.Mailbox.Length >= this._intelligentRoutingMinimumMailboxLength)
			{
				List<DamerauLevenshteinDistanceResult> candidates = new List<DamerauLevenshteinDistanceResult>(10);
				{
					int lastCandidates = this._intelligentRouting_existingEmailAddressInfoList.Count;
					for (int i = 0; i != lastCandidates; ++i)
					{
						ComputeDamerauLevenshteinDistance(
							inputData,
							this._intelligentRouting_existingEmailAddressInfoList[i],
							candidates);
					}
				}

				int lastCandidatesResult = candidates.Count;
				if (lastCandidatesResult != 0)
				{
					// List.Sort is not stable, so the order of candidates that tie on all three
					// distances is not fixed.
					candidates.Sort(
						delegate(DamerauLevenshteinDistanceResult x, DamerauLevenshteinDistanceResult y)
						{
							int result = x.MailboxDistance.CompareTo(y.MailboxDistance);
							if (result == 0)
							{
								result = x.FullDomainDistance.CompareTo(y.FullDomainDistance);
								if (result == 0)
								{
									result = x.DomainWithoutTopLevelDistance.CompareTo(y.DomainWithoutTopLevelDistance);
								}
							}

							return result;
						}
					);

					// At Off the closest candidate is returned with no further checks, and the
					// heuristics used stay Off.
					if (inputData.HeuristicsLevel == ExtendedSMTPFilteringHeuristicsEnum.Off)
					{
						return candidates[0].RedirectAddressInfo.EmailAddress;
					}

					if (inputData.HeuristicsLevel >= ExtendedSMTPFilteringHeuristicsEnum.Normal)
					{
						// The recipient mailbox is encoded once and then compared with each
						// candidate's stored encoding, from the best-ranked candidate down.
						BeiderMorseResult[] currentFonetics = BeiderMorseResult.Encode(
							inputData.OriginalRecipientEmailAddressData.Mailbox,
							this.PhoneticEngine);

						for (int i = 0; i != lastCandidatesResult; ++i)
						{
							DamerauLevenshteinDistanceResult result = candidates[i];
							if (BeiderMorseResult.Contains(result.RedirectAddressInfo.BeiderMorseResults, currentFonetics))
							{
								heuristicsUsed = ExtendedSMTPFilteringHeuristicsEnum.Normal;
								return result.RedirectAddressInfo.EmailAddress;
							}
						}
					}

					// Reached only when some candidate passed the distance filters but none
					// matched phonetically; the spell checker exists here because the builder
					// creates it whenever the same settings select High.
					if (inputData.HeuristicsLevel >= ExtendedSMTPFilteringHeuristicsEnum.High)
					{
						string d = this._intelligentRouting_spellChecker.Correct(
							inputData.OriginalRecipientEmailAddressData.Mailbox + "@" + inputData.StrippedDomain);

						if (d != null)
						{
							// A correction equal to the recipient's own full address is ignored,
							// so only a changed address is returned.
							if (d != inputData.OriginalRecipientEmailAddressData.EmailAddress)
							{
								heuristicsUsed = ExtendedSMTPFilteringHeuristicsEnum.High;
								return d;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Computes the mailbox distance first and stops if it exceeds the limit; the full-domain
		/// distance only ranks candidates, while the stripped-domain distance decides acceptance.
		/// For example if the mailboxes are 1 apart with the limit at 2, and "example.org" and
		/// "example.com" both strip to "example" with distance 0, the candidate is accepted.
		/// </summary>
		private void ComputeDamerauLevenshteinDistance(
			IntelligentRoutingInputData inputData,
			ExistingEmailAddressInfo existingEmailAddressInfo,
			List<DamerauLevenshteinDistanceResult> candidates)
		{
			DamerauLevenshteinDistanceResult result = new DamerauLevenshteinDistanceResult();

			result.MailboxDistance = PellaLor.Common.Algorithms.DamerauLevenshtein.DamerauLevenshteinAlgoritm.Compute(
				inputData.OriginalRecipientEmailAddressData.Mailbox,
				existingEmailAddressInfo.EmailAddressData.Mailbox);
			if (result.MailboxDistance <= this._intelligentRoutingMaxAllowedDistance)
			{
				result.FullDomainDistance = PellaLor.Common.Algorithms.DamerauLevenshtein.DamerauLevenshteinAlgoritm.Compute(
					inputData.OriginalRecipientEmailAddressData.Domain,
					existingEmailAddressInfo.EmailAddressData.Domain);

				// No need to try and compute the stripped TLD if the full domain is an exact match,
				result.DomainWithoutTopLevelDistance =
					(result.FullDomainDistance != 0) ? PellaLor.Common.Algorithms.DamerauLevenshtein.DamerauLevenshteinAlgoritm.Compute(
					inputData.StrippedDomain,
					existingEmailAddressInfo.StrippedTopLevelDomain) : 0;

				if (result.DomainWithoutTopLevelDistance <= this._intelligentRoutingMaxAllowedDistance)
				{
					result.RedirectAddressInfo = existingEmailAddressInfo;
					candidates.Add(result);
				}
			}
		}

		/// <summary>
		/// Removes the part after the last dot: "a.b.c" gives "a.b", "example.com" gives "example",
		/// and "localhost" gives an empty string.
		/// </summary>
		private static string StripTopLevelDomain(string domain)
		{
			int index = domain.LastIndexOf('.');
			if (index == -1)
			{
				return String.Empty;
			}
			else
			{
				return domain.Substring(0, index);
			}
		}

		/// <summary>
		/// Built only at the High heuristics level and cleared when the service stops.
		/// </summary>
		private EmailAddressSpellCheckerAlgorithm _intelligentRouting_spellChecker;
		/// <summary>
		/// Rebuilt as a new list on each build; null when intelligent routing is disabled or the
		/// service is stopped.
		/// </summary>
		private List<ExistingEmailAddressInfo> _intelligentRouting_existingEmailAddressInfoList;
		private PhoneticEngine _phoneticEngine;

		#endregion Intelligent Routing
	}
}
