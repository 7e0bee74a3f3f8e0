/*
 * Runs one mail transaction through the filters of the user's policy, folds their verdicts and
 * spam scores into one result, and then applies email manipulation, policy actions, performance
 * counters and statistics. The outer ProcessMail overload finds the user's policy and holds its
 * reader lock while the inner overload does the work. The inner overload checks a per-message
 * result cache before each filter and runs the filter through a pooled or new
 * MailFilterTransaction. BlockMail goes straight to the policy actions for a rejected mail without
 * running filters. The Guid string map, result cache, object pool and performance monitor are
 * instance state shared by every call on the same processor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail.Smtp;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.TransmissionModifier;
using PellaLor.Common.Plugin.v1.Client.ZeroHour;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Cloud;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using Utilities = PellaLor.Common.Utilities;

namespace PellaLor.Enterprise.Processing
{
	/// <summary>
	/// TUserDirectory is used here only as a type argument of StatisticsManager; the user type
	/// constrains the user passed to InitializeUserMail.
	/// </summary>
	internal abstract class MailProcessor<TUserDirectory, TUserType> : ExDisposable
		where TUserDirectory : IEnterpriseUserDirectory<TUserType>
		where TUserType : IEnterpriseUser
	{
		/// <summary>
		/// Passed to every filter transaction: server settings come first, then user settings.
		/// </summary>
		private readonly static MailFilterSettingsTypeEnum[] MAILFILTER_SETTINGS_ORDER =
			new[] { MailFilterSettingsTypeEnum.SERVER_SETTINGS, MailFilterSettingsTypeEnum.USER_SETTINGS };

		/// <summary>
		/// Upper bound handed to the pool, so at most this many released transactions are kept for
		/// reuse.
		/// </summary>
		private const int TRANSACTION_OBJECT_POOL_MAX_SIZE = 20;

		/// <summary>
		/// Entries are added per distinct Guid and are never removed by the code here; access is
		/// guarded by locking the dictionary itself.
		/// </summary>
		private readonly Dictionary<Guid, String> _guidStringMap = new Dictionary<Guid, string>();
		private CommunityLoginIDProvider _communityLoginIDProvider;

		protected PolicyManager _policyManager;
		private readonly Guid _processingServerID;
		private ProcessingResultCache _processingResultCache;
		private Enterprise.Diagnostics.EnterprisePerformanceMonitor _performanceMonitor;

		/// <summary>
		/// Starts as true and is only read and written through ProcessingAllowed in this class.
		/// </summary>
		private bool _processingAllowed = true;

		/// <summary>
		/// Reuses MailFilterTransaction objects between filter runs instead of allocating one per
		/// filter.
		/// </summary>
		protected HybridTypeObjectPool TransactionObjectPool = new HybridTypeObjectPool(MailProcessor<TUserDirectory,TUserType>.TRANSACTION_OBJECT_POOL_MAX_SIZE);

		/// <summary>
		/// Being private, it forces derived classes to use the constructor that takes the
		/// processing server ID.
		/// </summary>
		private MailProcessor()
		{
		}

		/// <summary>
		/// The collaborators are resolved once here; the server ID is later written into each
		/// statistics record.
		/// </summary>
		protected MailProcessor(System.Guid processingServerID)
		{
			this._policyManager = PolicyManager.Current;
			this._processingServerID = processingServerID;
			this._processingResultCache = new ProcessingResultCache();
			this._performanceMonitor = ObjectContainer.ResolveSingleton<Enterprise.Diagnostics.EnterprisePerformanceMonitor>();
			this._communityLoginIDProvider = ObjectContainer.ResolveSingleton<CommunityLoginIDProvider>();
		}

		/// <summary>
		/// Returns the same cached string for a repeated Guid, formatted "D" as 32 hex digits in
		/// hyphenated groups; the lock is needed because Dictionary is not safe for concurrent
		/// writers.
		/// </summary>
		protected String OptimizedGuidToString(Guid g)
		{
			lock (this._guidStringMap)
			{
				String res;
				if( !this._guidStringMap.TryGetValue(g, out res) )
				{
					res = g.ToString("D");
					this._guidStringMap.Add(g, res);
				}
				return res;
			}
		}

		public bool ProcessingAllowed
		{
			get
			{
				return this._processingAllowed;
			}
			set
			{
				this._processingAllowed = value;
			}
		}

		protected void InitializeMail(Common.Core.Mail.ICoreMail mail)
		{
			this._communityLoginIDProvider.InitializeEngineMail(mail);
		}

		protected void InitializeUserMail(TUserType user, Common.Core.Mail.ICoreMail mail)
		{
			this._communityLoginIDProvider.InitializeUserMail(user.UniqueID, mail);
		}

		/// <summary>
		/// Static, since it reads only the plugin host, keyed by the user's UniqueID.
		/// </summary>
		protected static MailFilterUserSettingsMap GetMailFilterUserSettingsMap(
			ISolutionUser user)
		{
			return PluginHost.Current.GetMailFilterUserSettings(user.UniqueID);
		}

		protected void ProcessMail(
			IEnterpriseMailTransaction transaction,
			ISolutionUser user,
			MailFilterUserSettingsMap userSettingsMap,
			IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager,
			FastInvokeHandler incrementStatisticsHandler,
			out MailFilterResponseEnum processingResult,
			out PolicyActionApplyActionResult policyActionResult,
			out Boolean forwardEmail)
		{
			IPolicy userPolicy;
			// Without a policy the mail is accepted and forwarded, and the action result stays
			// unknown.
			if (this._policyManager.TryGetUserPolicyOrDefaultPolicy(user, out userPolicy))
			{
				try
				{
					// The reader lock covers the whole filter run and the policy actions; the
					// finally block releases it even when the inner call throws.
					userPolicy.SyncRoot.AcquireReaderLock();

					this.ProcessMail(
						transaction,
						user,
						userPolicy,
						userSettingsMap,
						policyActionPostProcessingManager,
						incrementStatisticsHandler,
						out processingResult,
						out policyActionResult,
						out forwardEmail);
				}
				finally
				{
					userPolicy.SyncRoot.ReleaseReaderLock();
				}
			}
			else
			{
				processingResult = MailFilterResponseEnum.ACCEPTED;
				policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
				forwardEmail = true;
			}
		}

		protected void ProcessMail(
			IEnterpriseMailTransaction transaction, 
			ISolutionUser user,
			IPolicy userPolicy,
			MailFilterUserSettingsMap userSettingsMap,
			IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager,
			FastInvokeHandler incrementStatisticsHandler,
			out MailFilterResponseEnum processingResult,
			out PolicyActionApplyActionResult policyActionResult,
			out Boolean forwardEmail)
		{
			// Defaults chosen so that an empty filter list leaves the mail accepted and forwarded;
			// with no filters nothing below runs, including counters and statistics.
			processingResult = MailFilterResponseEnum.ACCEPTED;
			policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
			forwardEmail = true;
			String messageID = transaction.Mail.MessageID;
			IMailFilterResult filterResult = null;

			uint processingSpamScore = 0;

			List<IMailFilter> filters = userPolicy.GetFilters(transaction.MailDirection);

			int filtersLength = filters.Count;
			if (filtersLength > 0)
			{
				List<IPair<Guid, MailFilterResponseEnum>> processingResultPerFilter =
					new List<IPair<Guid, MailFilterResponseEnum>>(filtersLength);

				// Wrapped once and shared by every filter in this run.
				ReadOnlyCollection<String> recipients = new ReadOnlyCollection<string>(transaction.MailTo);

				// This single start tick serves both the per-filter processed counter and the
				// total, so each measures time since the loop began.
				long startTick = PerformanceCounterContainer.GetTickTime();
				this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.TotalCurrentlyProcessing,
					PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);

				//run through each filter					
				for (int i = 0; i != filtersLength; ++i)
				{
					bool isEmailProcessed = false;

					IMailFilter mailFilter = filters[i];

					try
					{
						// A filter that declines the user is skipped; isEmailProcessed stays
						// false, so it leaves no entry in the per-filter list.
						if (mailFilter.InformationProvider.ShouldFilterEmail(user))
						{
							filterResult = this._processingResultCache.GetProcessingResult(messageID, mailFilter.ModuleGUID, userPolicy.PolicyGUID);
							// Only a result of UNKNOWN_ERROR makes the filter run; any other
							// result is taken from an earlier run for the same message, filter and
							// policy.
							if (filterResult.Result == MailFilterResponseEnum.UNKNOWN_ERROR)
							{
								MailFilterTransaction filterTransaction;
								// A pooled object is reinitialized with the same arguments the
								// constructor below would receive.
								if (this.TransactionObjectPool.TryGetObject<PellaLor.Common.Plugin.v1.Client.Filter.MailFilterTransaction>(out filterTransaction))
								{
									filterTransaction.Initialize(
										user,
										transaction.Mail,
										processingResult,
										processingSpamScore,
										filterResult,
										transaction.MailFrom,
										recipients,
										transaction.SenderIPAddress,
										transaction.MailDirection,
										transaction.TransactionID,
										userSettingsMap.GetMailFilterUserSettings(mailFilter.ModuleGUID),
										MailProcessor<TUserDirectory, TUserType>.MAILFILTER_SETTINGS_ORDER,
										transaction.SenderData);
								}
								else
								{
									filterTransaction =
										new MailFilterTransaction(
										user,
										transaction.Mail,
										processingResult,
										processingSpamScore,
										filterResult,
										transaction.MailFrom,
										recipients,
										transaction.SenderIPAddress,
										transaction.MailDirection,
										transaction.TransactionID,
										userSettingsMap.GetMailFilterUserSettings(mailFilter.ModuleGUID),
										MailProcessor<TUserDirectory, TUserType>.MAILFILTER_SETTINGS_ORDER,
										transaction.SenderData);
								}

								this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterCurrentlyProcessing, mailFilter.ModuleGUID);
								mailFilter.FilterMessage(filterTransaction);
								this._performanceMonitor.PerformanceCounters.DecrementPerformanceCounter(PerformanceCounterTypeEnum.FilterCurrentlyProcessing, mailFilter.ModuleGUID);

								isEmailProcessed = true;

								filterResult = filterTransaction.FilterResult;
								// Cached unless the plugin asks not to or the result is
								// UNKNOWN_ERROR, which would otherwise read as a miss next time.
								if (filterTransaction.CacheFilterResult != MailFilterCacheFilterResultEnum.DO_NOT_CACHE && filterResult.Result != MailFilterResponseEnum.UNKNOWN_ERROR)
								{
									this._processingResultCache.AddProcessingResult(messageID, mailFilter.ModuleGUID, userPolicy.PolicyGUID, filterResult);
								}

								this.TransactionObjectPool.ReleaseObject<PellaLor.Common.Plugin.v1.Client.Filter.MailFilterTransaction>(filterTransaction);
							}
							else
							{
								isEmailProcessed = true;
							}

							// STOP_PROCESSING ends the loop; it also makes the code after the loop
							// skip manipulation, policy actions and the total counters.
							if (filterResult.Result == MailFilterResponseEnum.STOP_PROCESSING)
							{
								processingResult = MailFilterResponseEnum.STOP_PROCESSING;
								forwardEmail = false;
								break;
							}

							// The sum is capped at 100; for example 70 so far plus a filter score
							// of 45 gives 115, stored as 100.
							processingSpamScore = Math.Min(filterResult.Score + processingSpamScore, 100);

							// Per-filter counters are only updated while no earlier filter has
							// produced a blocking verdict.
							if (processingResult == MailFilterResponseEnum.ACCEPTED ||
								processingResult == MailFilterResponseEnum.UNKNOWN_ERROR)
							{
								this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterProcessed, mailFilter.ModuleGUID, startTick);

								switch (filterResult.Result)
								{
									case MailFilterResponseEnum.REJECTED:
									case MailFilterResponseEnum.DELETED:
										{
											this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterBlocked, mailFilter.ModuleGUID);
										}break;
									case MailFilterResponseEnum.QUARANTINED:
										{
											this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterIgnored, mailFilter.ModuleGUID);
										}break;
								}
							}

							// Headers from every filter that ran are collected on the transaction,
							// whatever its verdict.
							transaction.FilterResultMailHeaders.AddRange(filterResult.MailHeaders);
						}
					}
					catch (System.Threading.ThreadAbortException)
					{
						// Thread aborts are rethrown; any other exception is logged and the loop
						// moves on to the next filter.
						throw;
					}
					catch (Exception e)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(e);
						}
					}

					// For A accepting, B rejecting and C quarantining, the list becomes (A,
					// ACCEPTED), (B, ACCEPTED), (B, REJECTED); C adds nothing because B's verdict
					// already blocks.
					if (isEmailProcessed)
					{
						//check if any result other than ACCEPTED or STOP_PROCESSING has been achieved
						if (MailFilterResponseEnum.REJECTED != processingResult &&
							MailFilterResponseEnum.QUARANTINED != processingResult &&
							MailFilterResponseEnum.DELETED != processingResult)
						{
							processingResultPerFilter.Add(
								new Pair<Guid, MailFilterResponseEnum>(mailFilter.ModuleGUID, MailFilterResponseEnum.ACCEPTED));
						}

						//check if current filter is blocking the mail
						if (MailFilterResponseEnum.REJECTED == filterResult.Result ||
							MailFilterResponseEnum.QUARANTINED == filterResult.Result ||
							MailFilterResponseEnum.DELETED == filterResult.Result)
						{
							// The first blocking verdict wins and later blocking filters do not
							// replace it.
							if (processingResult != MailFilterResponseEnum.REJECTED &&
								processingResult != MailFilterResponseEnum.QUARANTINED &&
								processingResult != MailFilterResponseEnum.DELETED)
							{
								processingResult = filterResult.Result;
								filterResult.ReasonFilterGUID = mailFilter.ModuleGUID;
								//set ReasonFilterGUID here for plugins that do not support setting its own reason filter id

								processingResultPerFilter.Add(
									new Pair<Guid, MailFilterResponseEnum>(mailFilter.ModuleGUID, processingResult));

								// The transaction keeps the first blocking filter's result, which
								// later supplies the reason and ReasonFilterGUID to the policy
								// actions.
								transaction.FilterResult = filterResult;
							}
						}
					}
				}

				//Check if processing was stopped by a filter
				if (processingResult != MailFilterResponseEnum.STOP_PROCESSING)
				{
					if (null == transaction.FilterResult)
					{
						// With no blocking verdict, the last result seen, whether run or cached,
						// is used; a new empty result stands in when no filter ran.
						transaction.FilterResult = filterResult ?? new MailFilterResult();
					}

					// Manipulation runs before the policy actions, so the actions see the mail as
					// replaced by any handler.
					this.ApplyEmailManipulation(transaction, user, processingResult);

					this.ApplyPolicyActions(
						transaction,
						user,
						userPolicy,
						processingResult,
						processingSpamScore,
						policyActionPostProcessingManager,
						out policyActionResult,
						out forwardEmail);

					this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.TotalProcessed,
						PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER, startTick);
					this._performanceMonitor.PerformanceCounters.DecrementPerformanceCounter(PerformanceCounterTypeEnum.TotalCurrentlyProcessing,
						PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);

					// The total counters mirror the per-filter ones: rejected and deleted mail
					// count as blocked, and quarantined mail as ignored.
					switch (processingResult)
					{
						case MailFilterResponseEnum.REJECTED:
						case MailFilterResponseEnum.DELETED:
							{
								this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterBlocked, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
							}break;
						case MailFilterResponseEnum.QUARANTINED:
							{
								this._performanceMonitor.PerformanceCounters.IncrementPerformanceCounter(PerformanceCounterTypeEnum.FilterIgnored, PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
							}break;
					}
				}

				//Update any data mining statistics, if enabled
				if (incrementStatisticsHandler != null)
				{
					// The array follows IncrementStatistics' parameter order; this also runs after
					// STOP_PROCESSING.
					incrementStatisticsHandler(
						this,
						new object[]
							{
								transaction,
								user,
								processingResultPerFilter,
								userPolicy.PolicyGUID
							});
				}
			}
		}

		/// <summary>
		/// Applies the actions for a rejected mail at the maximum score of 100, with no
		/// post-processing manipulation; the forward flag is discarded.
		/// </summary>
		protected void BlockMail(
			IEnterpriseMailTransaction transaction,
			ISolutionUser user,
			out PolicyActionApplyActionResult policyActionResult)
		{
			IPolicy userPolicy;
			if (this._policyManager.TryGetUserPolicyOrDefaultPolicy(user, out userPolicy))
			{
				Boolean dummy;
				this.ApplyPolicyActions(transaction, user, userPolicy, MailFilterResponseEnum.REJECTED, 100, NullPolicyActionPostProcessingEmailManipulationManager.Instance, out policyActionResult, out dummy);
			}
			else
			{
				policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
			}
		}

		public virtual void IncrementStatistics(
			IEnterpriseMailTransaction transaction,
			ISolutionUser user,
			List<IPair<Guid, MailFilterResponseEnum>> filterResponses,
			Guid policyGUID)
		{
			// The direction passes through its index and back before it is stored; the timestamp
			// is local time.
			StatisticsManager<TUserDirectory, TUserType>.Current.IncrementStatistics(
				new StatisticsContainer(
				user.UniqueID,
				filterResponses,
				MailDirectionEnumIndexMapper.GetMailDirection(MailDirectionEnumIndexMapper.GetIndex(transaction.MailDirection)),
				policyGUID,
				user.UsergroupID,
				this._processingServerID,
				DateTime.Now)
				);
		}

		protected virtual void ApplyEmailManipulation(
			IEnterpriseMailTransaction transaction,
			ISolutionUser user,
			MailFilterResponseEnum processingResult)
		{
			if (transaction.FilterResult.EmailManipulationHandler != null)
			{
				// Each delegate is called on its own, so an exception in one is logged without
				// stopping the rest; transaction.Mail is read on each pass, so a later handler
				// gets any mail an earlier one set.
				foreach (MailFilterEmailManipulationHandler handler in transaction.FilterResult.EmailManipulationHandler.GetInvocationList())
				{
					IPluginMail mail;
					try
					{
						if (handler(transaction.Mail, user, transaction.FilterResult.Reason, out mail))
						{
							transaction.SetMail(mail);
						}
					}
					catch (Exception e)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(e, ExceptionLevelEnum.ERROR);
						}
					}
				}
			}
		}

		protected virtual void ApplyPolicyActions(
			IEnterpriseMailTransaction transaction,
			ISolutionUser user,
			IPolicy policy,
			MailFilterResponseEnum processingResult,
			uint processingSpamScore,
			IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager,
			out PolicyActionApplyActionResult policyActionResult,
			out Boolean forwardEmail)
		{
			// REJECTED and DELETED select OUTGOING_MAIL_SPAM actions; every other verdict,
			// including QUARANTINED, selects INCOMING_MAIL_SPAM. The real direction is passed
			// separately.
			PolicyActionTypeEnum policyActionType =
						processingResult == MailFilterResponseEnum.REJECTED ||
						processingResult == MailFilterResponseEnum.DELETED
						? (PolicyActionTypeEnum.OUTGOING_MAIL_SPAM)
						: (PolicyActionTypeEnum.INCOMING_MAIL_SPAM);

			policyActionResult = policy.GetSpamScorePolicyActions(
							policyActionType,
							processingSpamScore,
							transaction.FilterResult.ReasonFilterGUID,
							transaction.MailDirection)
							.ApplyPolicyActions(
								user,
								transaction,
								policyActionPostProcessingManager);

			// For example, a quarantined mail whose actions neither hold nor delete it is still
			// forwarded; a DELETED verdict never is.
			forwardEmail =
				processingResult != MailFilterResponseEnum.DELETED &&
				policyActionResult.Result != PolicyActionApplyActionResultEnum.HOLD_EMAIL_MESSAGE &&
				!(PolicyActionApplyActionResultEnum.DELETE_EMAIL == policyActionResult.Result);
		}

		/// <summary>
		/// The cache and pool are disposed whatever the value of disposing, and all references are
		/// cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this._policyManager = null;
			this._performanceMonitor = null;
			this._communityLoginIDProvider = null;
			this._processingResultCache.Dispose();
			this._processingResultCache = null;
			this.TransactionObjectPool.Dispose();
			this.TransactionObjectPool = null;
		}
	}
}
