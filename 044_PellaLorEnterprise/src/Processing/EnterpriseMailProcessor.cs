using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Processing
{
	internal abstract class EnterpriseMailProcessor<TUserDirectory, TUserType, THoneypotMailDataType> : ExDisposable, ICachingObject
		where TUserDirectory : IEnterpriseUserDirectory<TUserType>
		where TUserType : IEnterpriseUser
	{
		#region Nested Structures

		/// <summary>
		/// Mail filtering performance counter context structure.
		/// </summary>
		private struct MailFilteringPerformanceCounterContext
		{
			#region Declarations

			/// <summary>
			/// Start tick of the whole mail, not of one filter, so FilterProcessed times are
			/// measured from the start of mail processing.
			/// </summary>
			private readonly long _startTick;
			// Must never be null - if null then it means this structure wasn't properly initialized
			private readonly PerformanceCounterContainer _performanceCounterContainer;

			#endregion

			#region Construction

			/// <summary>
			/// Initializes a new <see cref="MailFilteringPerformanceCounterContext"/> instance.
			/// </summary>
			internal MailFilteringPerformanceCounterContext(EnterprisePerformanceMonitor performanceMonitor)
			{
				if (performanceMonitor.PerformanceCounters.Enabled)
				{
					_startTick = PerformanceCounterContainer.GetTickTime();

					_performanceCounterContainer = performanceMonitor.PerformanceCounters;

					_performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.TotalCurrentlyProcessing, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
				}
				else
				{
					_startTick = 0;

					_performanceCounterContainer = null;
				}
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets whether this context has been enabled.
			/// </summary>
			internal bool Enabled => _performanceCounterContainer != null;

			#endregion

			#region Methods

			/// <summary>
			/// These members use the container without a null check; callers must test Enabled
			/// first, or a disabled context throws NullReferenceException.
			/// </summary>
			internal void IncrementFilterCurrentlyProcessing(IMailFilter filter) => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterCurrentlyProcessing, filter.ModuleGUID);

			internal void DecrementFilterCurrentlyProcessing(IMailFilter filter) => _performanceCounterContainer.DecrementPerformanceCounter(PerformanceCounterTypeEnum.FilterCurrentlyProcessing, filter.ModuleGUID);

			internal void IncrementFilterProcessed(IMailFilter filter) => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterProcessed, filter.ModuleGUID, _startTick);

			internal void IncrementFilterBlocked(IMailFilter filter) => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterBlocked, filter.ModuleGUID);

			internal void IncrementFilterIgnored(IMailFilter filter) => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterIgnored, filter.ModuleGUID);

			internal void IncrementTotalProcessed() => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.TotalProcessed, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER, _startTick);

			internal void DecrementTotalCurrentlyProcessing() => _performanceCounterContainer.DecrementPerformanceCounter(PerformanceCounterTypeEnum.TotalCurrentlyProcessing, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);

			/// <summary>
			/// Totals reuse the FilterBlocked and FilterIgnored counter types under the total key
			/// rather than separate total types.
			/// </summary>
			internal void IncrementTotalBlocked() => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterBlocked, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);

			internal void IncrementTotalIgnored() => _performanceCounterContainer.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterIgnored, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);

			#endregion
		}

		#endregion

		#region Declarations

		private CommunityLoginIDProvider _communityLoginIDProvider;

		private const int TRANSACTION_OBJECT_POOL_MAX_SIZE = 20;

		private bool _processingAllowed = true;

		protected PolicyManager _policyManager;
		private readonly Guid _processingServerID;
		private ProcessingResultCache _processingResultCache;
		private readonly Dictionary<Guid, string> _guidStringMap = new Dictionary<Guid, string>();
		private EnterprisePerformanceMonitor _performanceMonitor;
		protected HybridTypeObjectPool TransactionObjectPool = new HybridTypeObjectPool(TRANSACTION_OBJECT_POOL_MAX_SIZE);

		#endregion

		#region Construction

		/// <summary>
		/// Prevents a default instance of the <see cref="EnterpriseMailProcessor{TUserDirectory, TUserType, THoneypotMailDataType}"/> class from being created.
		/// </summary>
		private EnterpriseMailProcessor()
		{
		}

		protected EnterpriseMailProcessor(Guid processingServerID)
		{
			_policyManager = PolicyManager.Current;

			_processingServerID = processingServerID;

			_processingResultCache = new ProcessingResultCache();

			_performanceMonitor = ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true);

			_communityLoginIDProvider = ObjectContainer.ResolveSingleton<CommunityLoginIDProvider>(true);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Caches the "D" form of each Guid so repeated conversions reuse one string. Entries are
		/// never removed, so the map grows with each distinct Guid. The lock makes it usable from
		/// concurrent processing threads.
		/// </summary>
		protected string OptimizedGuidToString(Guid g)
		{
			string result;

			lock (_guidStringMap)
			{
				if (!_guidStringMap.TryGetValue(g, out result))
				{
					result = g.ToString("D");

					_guidStringMap.Add(g, result);
				}
			}

			return result;
		}

		protected static string GetRecipientInfo(IEnterpriseMailTransaction transaction)
		{
			string recipient;

			// Outgoing and other non-incoming mail is described by its sender. An empty or bare
			// "@" MailFrom falls back to the first usable sender address in the mail; if none
			// exists, the original value is converted.
			if (transaction.MailDirection != MailDirectionEnum.Incoming)
			{
				recipient = transaction.MailFrom;

				if (recipient == "@" || string.IsNullOrEmpty(recipient))
				{
					// Check if we have a sender email address collection with a valid entry
					foreach (string collectionEmailAddress in transaction.Mail.SenderEmailAddressCollection)
					{
						if ((collectionEmailAddress != "@") && !string.IsNullOrEmpty(collectionEmailAddress))
						{
							recipient = collectionEmailAddress;
							break;
						}
					}
				}

				return " ; MailFrom=" + MailStrategy.ConvertToSMTPAddress(recipient);
			}

			// Use the first in the MailTo collection
			List<string> mailTo = transaction.MailTo;
			int mailTolCount = mailTo.Count;

			switch (mailTolCount)
			{
				case 1:
					recipient = mailTo[0];

					return " ; MailTo=" + ((recipient == "@" || string.IsNullOrEmpty(recipient)) ? "<>" : MailStrategy.ConvertToSMTPAddress(recipient));
				case 0:
					{
						// Should not happen
						return " ; MailTo=<>";
					}
				// Several recipients are joined with commas. For example, three recipients give "
				// ; MailTo=a,b,c", with "<>" for any empty or "@" entry.
				default:
					StringBuilder sb = new StringBuilder(mailTolCount * 40);

					// 40 is estimated average per email address size

					for (int i = 0; i != mailTolCount; i++)
					{
						if (sb.Length != 0)
						{
							sb.Append(',');
						}

						recipient = mailTo[i];

						sb.Append((recipient == "@" || string.IsNullOrEmpty(recipient)) ? "<>" : MailStrategy.ConvertToSMTPAddress(recipient));
					}

					return " ; MailTo=" + sb;
			}
		}

		#region ICachingObject Members

		/// <summary>
		/// Clears all maintained caches so the caches will have to be repopulated to reflect any filter updates.
		/// </summary>
		public void ClearCache() => _processingResultCache.ClearCache();

		#endregion

		#endregion

		#region Properties

		public bool ProcessingAllowed
		{
			get => _processingAllowed;
			set => _processingAllowed = value;
		}

		/// <summary>
		/// Gets the user directory.
		/// </summary>
		protected abstract TUserDirectory UserDirectory { get; }

		#endregion

		/// <summary>
		/// Initializes the specified mail.
		/// </summary>
		/// <param name="mail"></param>
		protected void InitializeMail(ICoreMail mail)
		{
			if (!mail.IsScanningEngineInitialized)
			{
				_communityLoginIDProvider.InitializeEngineMail(mail);
			}
		}

		/// <summary>
		/// Initializes the specified mail.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="mail"></param>
		protected void InitializeUserMail(TUserType user, ICoreMail mail)
		{
			_communityLoginIDProvider.InitializeUserMail(user.UniqueID, mail);
		}

		/// <summary>
		/// Creates the mail identifier.
		/// </summary>
		/// <param name="mail"></param>
		/// <returns></returns>
		protected static byte[] CreateMailIdentifier(IMail mail)
		{
			// The UTF-8 bytes of the Message-ID are used when no signature can be created.
			return mail.CreateMailSignature(MailStrategy.DEFAULT_MAIL_SIGNATURE_ALGORITHM) ??
				Encoding.UTF8.GetBytes(mail.MessageID);
		}

		/// <summary>
		/// Gets whether the email should be greylisted or not
		/// </summary>
		/// <param name="user"></param>
		/// <param name="senderData"></param>
		/// <param name="mailDirection"></param>
		/// <returns></returns>
		protected bool ShouldGreylist(ISolutionUser user, MailFilterSenderData senderData, MailDirectionEnum mailDirection)
		{
			IPolicy userPolicy;

			// Greylisting is considered only when processing is allowed, filtering is active for
			// the user and a policy exists. Otherwise the mail is never greylisted.
			if (ProcessingAllowed && (user.UserState & UserStateEnum.MailFilteringActive) == UserStateEnum.MailFilteringActive && _policyManager.TryGetUserPolicyOrDefaultPolicy(user, out userPolicy))
			{
				IReaderWriterLock policyLock = userPolicy.SyncRoot;

				// The reader lock is held for the whole scan so the filter list cannot change
				// during iteration. The return statements inside still release it through finally.
				try
				{
					policyLock.AcquireReaderLock();

					if (userPolicy.MayGreylist(mailDirection))
					{
						List<ISmtpMailFilter> mailFilters = userPolicy.GetSmtpMailFilters(mailDirection);
						MailFilterUserSettingsMap settingsMap = GetMailFilterUserSettingsMap(user);

						// The first filter that answers whitelist or spam decides. Other answers
						// pass to the next filter, and if none decides the mail is not greylisted.
						for (int i = 0, c = mailFilters.Count; i != c; ++i)
						{
							ISmtpMailFilter filter = mailFilters[i];

							var msFilterResponseEnum = filter.ShouldGreylist(user, settingsMap.GetMailFilterUserSettings(filter.ModuleGUID), senderData);
							switch (msFilterResponseEnum)
							{
								case MailFilterResponseEnum.IsWhitelist:
									return false;
								case MailFilterResponseEnum.IsSpam:
								case MailFilterResponseEnum.Greylisted:
									return true;
								default:
									
									//Intentional Blank
									break;
							}
						}
					}
				}
				finally
				{
					policyLock.ReleaseReaderLock();
				}
			}

			return false;
		}
		
		/// <summary>
		/// Processes the mail.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="user"></param>
		/// <param name="userSettingsMap"></param>
		/// <param name="policyActionPostProcessingManager"></param>
		/// <param name="incrementStatisticsHandler"></param>
		/// <param name="processingResult"></param>
		/// <param name="policyActionResult"></param>
		/// <param name="forwardEmail"></param>
		protected void ProcessMail(IEnterpriseMailTransaction transaction, ISolutionUser user, MailFilterUserSettingsMap userSettingsMap, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager, FastInvokeHandler incrementStatisticsHandler, out MailFilterResponseEnum processingResult, out PolicyActionApplyActionResult policyActionResult, out bool forwardEmail)
		{
			IPolicy userPolicy;

			if (_policyManager.TryGetUserPolicyOrDefaultPolicy(user, out userPolicy))
			{
				IReaderWriterLock policyLock = userPolicy.SyncRoot;

				try
				{
					policyLock.AcquireReaderLock();

					ProcessMail(transaction, user, userPolicy, userSettingsMap, policyActionPostProcessingManager, incrementStatisticsHandler, out processingResult, out policyActionResult, out forwardEmail);
				}
				finally
				{
					policyLock.ReleaseReaderLock();
				}
			}
			else
			{
				// Just return that the email is Non-spam
				processingResult = MailFilterResponseEnum.IsFalsePositive;
				policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
				forwardEmail = true;
			}
		}

		protected abstract MailFilterUserSettingsMap GetMailFilterUserSettingsMap(ISolutionUser user);

		/// <summary>
		/// Processes the mail.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="user"></param>
		/// <param name="userPolicy"></param>
		/// <param name="userSettingsMap"></param>
		/// <param name="policyActionPostProcessingManager"></param>
		/// <param name="incrementStatisticsHandler"></param>
		/// <param name="processingResult"></param>
		/// <param name="policyActionResult"></param>
		/// <param name="forwardEmail"></param>
		protected void ProcessMail(IEnterpriseMailTransaction transaction, ISolutionUser user, IPolicy userPolicy, MailFilterUserSettingsMap userSettingsMap, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager, FastInvokeHandler incrementStatisticsHandler, out MailFilterResponseEnum processingResult, out PolicyActionApplyActionResult policyActionResult, out bool forwardEmail)
		{
			// Defaults apply when the policy has no filters for this direction: the mail is
			// treated as non-spam, forwarded, and no statistics are raised.
			processingResult = MailFilterResponseEnum.IsFalsePositive;
			policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
			forwardEmail = true;

			List<IMailFilter> mailFilters = userPolicy.GetFilters(transaction.MailDirection);
			int mailFilterCount = mailFilters.Count;

			if (mailFilterCount != 0)
			{
				// Running spam score for this mail, kept in the range 0 to 100 and handed to each
				// filter and then to the policy actions.
				uint actualMailScore = 0;

				List<IPair<Guid, MailFilterResponseEnum>> filterResponses = new List<IPair<Guid, MailFilterResponseEnum>>(mailFilterCount);

				MailFilteringPerformanceCounterContext mailFilteringPerformanceCounterContext = new MailFilteringPerformanceCounterContext(_performanceMonitor);

				IMailFilterResult mailFilterResult = null;

				try
				{
					ReadOnlyCollection<string> mailTo = new ReadOnlyCollection<string>(transaction.MailTo);

					// Filters run in policy order and each sees the verdict so far through
					// processingResult, so ShouldProcessMessage can skip a filter once an earlier
					// one has decided spam or whitelist. Reordering the policy's filters changes
					// which filter's verdict wins.
					for (int i = 0; i != mailFilterCount; i++)
					{
						IMailFilter mailFilter = mailFilters[i];

						// Check if we should filter
						bool shouldProcessMailFilter = mailFilter.InformationProvider.ShouldFilterEmail(user) && mailFilter.ShouldProcessMessage(processingResult);

						try
						{
							if (shouldProcessMailFilter)
							{
								// A cached result is shared with the cache, so a reference is
								// added before use; the Dispose call at the end of each iteration
								// releases only this pass's reference. A fresh result starts as
								// NoAction, which is what makes the filter run below.
								if (_processingResultCache.TryGetProcessingResult(transaction.MailSignature, mailFilter, out mailFilterResult))
								{
									((IReferenceCounter) mailFilterResult).AddReference();
								}
								else
								{
									mailFilterResult = new MailFilterResult();
								}

								// Only run the filter if no result is available yet
								if (mailFilterResult.Result == MailFilterResponseEnum.NoAction)
								{
									MailFilterTransaction mailFilterTransaction;

									// Request a pooled instance
									if (TransactionObjectPool.TryGetObject(out mailFilterTransaction))
									{
										mailFilterTransaction.Initialize(user, transaction.Mail, processingResult, actualMailScore, mailFilterResult, transaction.MailFrom, mailTo, transaction.SenderIPAddress, transaction.MailDirection, transaction.TransactionID, userSettingsMap.GetMailFilterUserSettings(mailFilter.ModuleGUID), PolicyManager.DEFAULT_MAILFILTER_SETTINGS_ORDER, transaction.SenderData);
									}
									else
									{
										mailFilterTransaction = new MailFilterTransaction(user, transaction.Mail, processingResult, actualMailScore, mailFilterResult, transaction.MailFrom, mailTo, transaction.SenderIPAddress, transaction.MailDirection, transaction.TransactionID, userSettingsMap.GetMailFilterUserSettings(mailFilter.ModuleGUID), PolicyManager.DEFAULT_MAILFILTER_SETTINGS_ORDER, transaction.SenderData);
									}

									if (mailFilteringPerformanceCounterContext.Enabled)
									{
										mailFilteringPerformanceCounterContext.IncrementFilterCurrentlyProcessing(mailFilter);
									}

									mailFilter.FilterMessage(mailFilterTransaction);

									if (mailFilteringPerformanceCounterContext.Enabled)
									{
										mailFilteringPerformanceCounterContext.DecrementFilterCurrentlyProcessing(mailFilter);
									}

									// Cache the result of the filtering if a result was given and caching is allowed
									if (mailFilterResult.Result != MailFilterResponseEnum.NoAction &&
									    mailFilterTransaction.CacheFilterResult == MailFilterCacheFilterResultEnum.Allow)
									{
										_processingResultCache.AddProcessingResult(transaction.MailSignature, mailFilter, mailFilterResult);
									}

									// Release the pooled instance
									TransactionObjectPool.ReleaseObject(mailFilterTransaction);
								}

								// A virus verdict ends the loop at once. No later filter runs, no
								// headers are added for it, and the virus check after the loop
								// skips manipulation, policy actions and the total counters. The
								// finally block still disposes the result left in
								// mailFilterResult.
								if (mailFilterResult.Result == MailFilterResponseEnum.IsVirus)
								{
									// Virus - just stop!
									processingResult = MailFilterResponseEnum.IsVirus;
									forwardEmail = false;
									break;
								}

								// This flag can be overwritten: on the non-virus path
								// ApplyPolicyActions later recomputes forwardEmail, and it also
								// returns false for this response.
								if (mailFilterResult.Result == MailFilterResponseEnum.IgnoreContinueMailProcessing)
								{
									// Never acceptEmail if given this response
									forwardEmail = false;
								}

								// Add the score (and ensure to never counting the score above 100%)
								actualMailScore = Math.Min(mailFilterResult.Score + actualMailScore, 100u);

								if (mailFilteringPerformanceCounterContext.Enabled)
								{
									// Per-filter counters are bumped only while no deciding
									// verdict exists yet, so filters that run after spam or
									// whitelist was decided are not counted as processed.
									if ((processingResult == MailFilterResponseEnum.IsFalsePositive) || (processingResult == MailFilterResponseEnum.NoAction))
									{
										mailFilteringPerformanceCounterContext.IncrementFilterProcessed(mailFilter);

										switch (mailFilterResult.Result)
										{
											case MailFilterResponseEnum.IsSpam:
											case MailFilterResponseEnum.IgnoreContinueMailProcessing:
												mailFilteringPerformanceCounterContext.IncrementFilterBlocked(mailFilter);
												break;
											case MailFilterResponseEnum.IsWhitelist:
												mailFilteringPerformanceCounterContext.IncrementFilterIgnored(mailFilter);
												break;
										}
									}
								}

								// If valid filter response - insert the filters mail headers in the transaction
								transaction.FilterResultMailHeaders.AddRange(mailFilterResult.MailHeaders);
							}
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							// Log the exception
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(ex);
							}

							// Never process the email if an exception was thrown
							shouldProcessMailFilter = false;
						}

						if (shouldProcessMailFilter)
						{
							// Until some filter has given a deciding verdict, every filter that
							// ran is recorded as false positive for statistics. The filter that
							// decides therefore gets two entries: this false positive one and its
							// verdict below.
							if (MailFilterResponseEnum.IsWhitelist != processingResult && MailFilterResponseEnum.IsSpam != processingResult && MailFilterResponseEnum.IgnoreContinueMailProcessing != processingResult)
							{
								filterResponses.Add(new Pair<Guid, MailFilterResponseEnum>(mailFilter.ModuleGUID, MailFilterResponseEnum.IsFalsePositive));
							}

							if (MailFilterResponseEnum.IsSpam == mailFilterResult.Result || MailFilterResponseEnum.IsWhitelist == mailFilterResult.Result || MailFilterResponseEnum.IgnoreContinueMailProcessing == mailFilterResult.Result)
							{
								// The first deciding verdict wins. Later spam or whitelist
								// responses never replace processingResult, ReasonFilterGUID or
								// transaction.FilterResult.
								if (processingResult != MailFilterResponseEnum.IsSpam && processingResult != MailFilterResponseEnum.IsWhitelist && processingResult != MailFilterResponseEnum.IgnoreContinueMailProcessing)
								{
									processingResult = mailFilterResult.Result;
									mailFilterResult.ReasonFilterGUID = mailFilter.ModuleGUID;

									filterResponses.Add(new Pair<Guid, MailFilterResponseEnum>(mailFilter.ModuleGUID, processingResult));

									// Always set the transaction result from the filter that aborted the filtering
									transaction.FilterResult = mailFilterResult;
								}
							}
							else if (mailFilterResult.Result == MailFilterResponseEnum.EmailManipulated && transaction.FilterResult == null)
							{
								// A filter that changed the mail (the antivirus cleaning it) hands on its result
								// until a filter decides, so its manipulation is applied after the loop.
								transaction.FilterResult = mailFilterResult;
							}
						}

						// Release the mail filter results instance
						if (mailFilterResult != null)
						{
							mailFilterResult.Dispose();
							mailFilterResult = null;
						}
					}
				}
				finally
				{
					// Make sure to release the mail filter results instance
					if (mailFilterResult != null)
					{
						mailFilterResult.Dispose();
						mailFilterResult = null;
					}
				}

				// Do not apply email manipulation handlers or policy actions if the mail has been deleted
				if (processingResult != MailFilterResponseEnum.IsVirus)
				{
					// After the loop mailFilterResult is always null, so this always stores a
					// fresh empty result. ApplyEmailManipulation and ApplyPolicyActions read
					// transaction.FilterResult and need it to be set.
					if (transaction.FilterResult == null)
					{
						// Unable to filter message because no filter was specified (or the email exceeded the limits of all filters)
						transaction.FilterResult = mailFilterResult ?? new MailFilterResult();
					}

					// Apply email manipulation for valid email address
					ApplyEmailManipulation(transaction, user, processingResult);

					ApplyPolicyActions(transaction, user, userPolicy, processingResult, actualMailScore, policyActionPostProcessingManager, out policyActionResult, out forwardEmail);

					// Statistics increment - only increment if filtering
					if (mailFilteringPerformanceCounterContext.Enabled)
					{
						mailFilteringPerformanceCounterContext.IncrementTotalProcessed();

						mailFilteringPerformanceCounterContext.DecrementTotalCurrentlyProcessing();

						switch (processingResult)
						{
							case MailFilterResponseEnum.IsSpam:
							case MailFilterResponseEnum.IgnoreContinueMailProcessing:
								mailFilteringPerformanceCounterContext.IncrementTotalBlocked();
								break;
							case MailFilterResponseEnum.IsWhitelist:
								mailFilteringPerformanceCounterContext.IncrementTotalIgnored();
								break;
						}
					}
				}

				if (incrementStatisticsHandler != null)
				{
					incrementStatisticsHandler(this, new object[] { transaction, user, filterResponses, userPolicy.PolicyGUID });
				}
			}
		}

		/// <summary>
		/// Blocks the mail.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="user"></param>
		/// <param name="policyActionResult"></param>
		protected void BlockMail(IEnterpriseMailTransaction transaction, ISolutionUser user, out PolicyActionApplyActionResult policyActionResult)
		{
			IPolicy userPolicy;

			if (_policyManager.TryGetUserPolicyOrDefaultPolicy(user, out userPolicy))
			{
				// Mail filtering result will always be spam
				const MailFilterResponseEnum processingResult = MailFilterResponseEnum.IsSpam;

				// Score will always be 100
				const uint actualScore = 100;

				ApplyPolicyActions(transaction, user, userPolicy, processingResult, actualScore, NullPolicyActionPostProcessingEmailManipulationManager.Instance, out policyActionResult, out _);
			}
			else
			{
				policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
			}
		}

		public virtual void IncrementStatistics(IEnterpriseMailTransaction transaction, ISolutionUser user, List<IPair<Guid, MailFilterResponseEnum>> filterResponses, Guid policyGUID)
		{
			StatisticsManager<TUserDirectory, TUserType>.Current.IncrementStatistics(new StatisticsContainer(user.UniqueID, filterResponses, MailDirectionEnumIndexMapper.GetMailDirection(MailDirectionEnumIndexMapper.GetIndex(transaction.MailDirection)), policyGUID, user.UsergroupID, _processingServerID, DateTime.Now));
		}

		/// <summary>
		/// Applies any email manipulation determined during the mail filtering.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="user"></param>
		/// <param name="processingResult"></param>
		protected virtual void ApplyEmailManipulation(IEnterpriseMailTransaction transaction, ISolutionUser user, MailFilterResponseEnum processingResult)
		{
			// Update email if any email manipulation filters have manipulated it
			if (transaction.FilterResult.EmailManipulationHandler != null)
			{
				// Each handler is invoked separately so one failing handler does not stop the
				// rest. Each handler receives the mail as updated by the previous one.
				foreach (MailFilterEmailManipulationHandler emailManipulationFilter in transaction.FilterResult.EmailManipulationHandler.GetInvocationList())
				{
					try
					{
						if (emailManipulationFilter(transaction.Mail, user, transaction.FilterResult.Reason, out IPluginMail updatedMail))
						{
							transaction.SetMail(updatedMail);
						}
					}
					catch (Exception ex)
					{
						// Log the exception
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies any policy actions determined from the mail filtering.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="user"></param>
		/// <param name="policy"></param>
		/// <param name="processingResult"></param>
		/// <param name="processingSpamScore"></param>
		/// <param name="policyActionPostProcessingManager"></param>
		/// <param name="policyActionResult"></param>
		/// <param name="forwardEmail"></param>
		protected virtual void ApplyPolicyActions(IEnterpriseMailTransaction transaction, ISolutionUser user, IPolicy policy, MailFilterResponseEnum processingResult, uint processingSpamScore, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager, out PolicyActionApplyActionResult policyActionResult, out bool forwardEmail)
		{
			// Ignore-and-continue is treated as spam when choosing actions; every other result,
			// including whitelist, uses the ham actions.
			PolicyActionTypeEnum policyActionType = processingResult == MailFilterResponseEnum.IsSpam || processingResult == MailFilterResponseEnum.IgnoreContinueMailProcessing ? PolicyActionTypeEnum.Spam : PolicyActionTypeEnum.Ham;

			policyActionResult = policy.GetSpamScorePolicyActions(policyActionType, processingSpamScore, transaction.FilterResult.ReasonFilterGUID, transaction.MailDirection).ApplyPolicyActions(user, transaction, policyActionPostProcessingManager);

			// Mail is forwarded unless a filter asked for ignore-and-continue or the policy
			// actions quarantined or deleted it.
			forwardEmail = processingResult != MailFilterResponseEnum.IgnoreContinueMailProcessing && policyActionResult.Result != PolicyActionApplyActionResultEnum.Quarantined && !(policyActionResult.Result == PolicyActionApplyActionResultEnum.Deleted);
		}

		#region ExDisposable Members

		protected override void Dispose(bool disposing)
		{
			_policyManager = null;
			_performanceMonitor = null;
			_communityLoginIDProvider = null;

			// The cache and pool are disposed without a null check, so Dispose must run only once
			// per instance.
			_processingResultCache.Dispose();
			_processingResultCache = null;

			TransactionObjectPool.Dispose();
			TransactionObjectPool = null;
		}

		#endregion

		#region Spam/Ham Manipulation Operations

		/// <summary>
		/// Determines the spam score of an email.
		/// </summary>
		/// <param name="mailData">The email to determine the spam score of.</param>
		/// <param name="score">The spam score.</param>
		/// <returns></returns>
		public bool HoneypotGetSpamScore(THoneypotMailDataType mailData, out uint score)
		{
			using (ICoreMail mail = HoneypotGetCoreMail(mailData))
			{
				return HoneypotGetSpamScore(mail, out score);
			}
		}

		protected abstract ICoreMail HoneypotGetCoreMail(THoneypotMailDataType mailData);

		private bool HoneypotGetSpamScore(ICoreMail mail, out uint score)
		{
			if (mail != null)
			{
				CommunityCore core = null;

				try
				{

					InitializeMail(mail);

					core = CommunityCore.Current;

					// Any failure to set credentials or classify yields false with score 0.
					if (core.SetCommunityCredentials(mail) && core.Classify(mail.ScanningEngineHandle, mail.MessageID, out score, out bool _))
					{
						return true;
					}
				}
				finally
				{
					if (core != null)
					{
						core.Dispose();
						core = null;
					}
				}
			}

			score = 0;
			return false;
		}

		/// <summary>
		/// Blocks an email for a report.
		/// </summary>
		/// <param name="mailData">The email to block for a report.</param>
		/// <param name="onlyReportIfBelowScore">If the email should only be reported if below a certain MailTotalScore (this vaule should be between 0 and 100 incl.).</param>
		/// <param name="reported">If the email was reported.</param>
		/// <returns></returns>
		public bool HoneypotBlockEmail(THoneypotMailDataType mailData, uint onlyReportIfBelowScore, out bool reported)
		{
			using (ICoreMail mail = HoneypotGetCoreMail(mailData))
			{
				return HoneypotBlockEmail(mail, onlyReportIfBelowScore, out reported);
			}
		}

		private bool HoneypotBlockEmail(ICoreMail mail, uint onlyReportIfBelowScore, out bool reported)
		{
			reported = false;

			CommunityCore core = null;

			try
			{
				InitializeMail(mail);

				core = CommunityCore.Current;

				if (core.SetCommunityCredentials(mail))
				{
					// A threshold above 100 can never be reached by a score, so it means report
					// unconditionally without classifying.
					bool shouldReport = onlyReportIfBelowScore > 100u;

					if (!shouldReport)
					{
						if (core.Classify(mail.ScanningEngineHandle, mail.MessageID, out uint score, out bool _))
						{
							shouldReport = score < onlyReportIfBelowScore;

							// When classification works but the score is at or above the
							// threshold, nothing is reported and the call still returns true. When
							// classification fails, the result is false with reported false.
							if (score < onlyReportIfBelowScore)
							{
								reported = true;

								return core.Report(mail);
							}

							return true;
						}
					}
					else
					{
						reported = true;
						return core.Report(mail);
					}
				}
			}
			finally
			{
				if (core != null)
				{
					core.Dispose();
					core = null;
				}
			}

			return false;
		}

		#endregion
	}
}
