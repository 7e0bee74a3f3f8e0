/*
 * Decides whether SMTP senders and recipients are accepted, and turns each inbound transaction
 * into outbound transactions on the engine's outbound queue. ProcessMail resolves every recipient
 * to a directory user, through a domain catch-all mailbox if needed, and groups addresses per
 * user. For each user it runs the filters of that user's policy and applies the policy actions. It
 * then enqueues one processed transaction per user, and one bypass transaction for all unresolved
 * addresses. The engine login is fetched lazily on first use and reused afterwards, and the
 * recipient test queue lives until Dispose releases it under the writer lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PolicyAction = PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.SMTP.Data;
using PellaLor.MailGateway.Processing;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.License;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common;

#pragma warning disable 1591


namespace PellaLor.SMTP.Processing
{
	/// <summary>
	/// Implements IMailProcessor; AcceptRecipient runs at RCPT time and ProcessMail once the whole
	/// message is received, and the two share only the directory lookups and the recipient test
	/// queue.
	/// </summary>
	internal sealed class MailProcessor : ExDisposable, IMailProcessor
	{
		// Nested Types
		private sealed class KnownUser
		{
			// Fields
			internal readonly ISMTPUser User;
			/// <summary>
			/// Starts with capacity 2 and holds at least the address the entry was created with.
			/// </summary>
			internal readonly List<string> MailTo;

			// Instance Constructors
			public KnownUser(ISMTPUser user, string mailTo)
			{
				User = user;
				MailTo = new List<string>(2);
				MailTo.Add(mailTo);
			}

			// Instance Methods
			public void AddMailTo(string mailTo)
			{
				for (int i = 0, i_max = MailTo.Count; i != i_max; i++)
				{
					if (Functions.StringCompareIgnoreCase(MailTo[i], mailTo))
					{
						return;
					}
				}
				MailTo.Add(mailTo);
			}

			/// <summary>
			/// Equality and hashing are delegated to the wrapped ISMTPUser.
			/// </summary>
			public override bool Equals(object obj)
			{
				return User.Equals(obj);
			}

			public override int GetHashCode()
			{
				return User.GetHashCode();
			}

			public override string ToString()
			{
				return User.ToString();
			}
		}

		// Static Fields
		private static readonly MailFilterSettingsTypeEnum[] MAILFILTER_SETTINGS_ORDER = new MailFilterSettingsTypeEnum[]{MailFilterSettingsTypeEnum.Extended, MailFilterSettingsTypeEnum.Custom};

		// Fields
		private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
		private PolicyManager _policyManager = PolicyManager.Current;
		private readonly StringFormatter _stringFormatter = StringFormatter.SharedInstance;
		private bool _processingAllowed = true;
		/// <summary>
		/// Recorded in every statistics entry so counts can be told apart per processing server.
		/// </summary>
		private readonly Guid _processingServerID = Engine.Current.DistributedClientID;
		/// <summary>
		/// Zero means the engine login has not been obtained yet; ProcessMail fetches it on first
		/// use.
		/// </summary>
		private ulong _engineCoreLoginAccountID = 0;
		private string _engineCoreLoginSecretPassword = null;
		/// <summary>
		/// Receives recipients of auto-detect domains whose existence must be tested;
		/// AcceptRecipient reports these as Dynamic.
		/// </summary>
		private SMTPAcceptRecipientsTestQueue _acceptRecipientTestQueue = new SMTPAcceptRecipientsTestQueue();
		private IPluginMail _replacementMail;

		// Instance Constructors
		internal MailProcessor()
		{
		}

		/// <summary>
		/// Finalizer path; Dispose does the same work whether or not it is called from here.
		/// </summary>
		~MailProcessor()
		{
			Dispose(false);
		}

		// Instance Properties
		public bool ProcessingAllowed
		{
			set
			{
				_processingAllowed = value;
			}
		}

		// Instance Methods
		public bool AcceptSender(string emailAddress)
		{
			return true;
		}

		/// <summary>
		/// Returns True for a known user and otherwise decides by the recipient domain's type. An
		/// unknown domain gives False. AutoDetectMailboxes needs an outbound route and a database
		/// directory, and unexpired domains queue a test and answer Dynamic. KnownMailboxes accepts
		/// whenever the domain has an outbound route. A catch-all domain is accepted when its
		/// mailbox ID is not empty; every other case is rejected.
		/// </summary>
		public TriState AcceptRecipient(string mailFrom, string rcptTo)
		{
			TriState result = TriState.True;
			// The address is normalised and lower-cased once, so both the user and the domain
			// lookups see the same form.
			rcptTo = MailStrategy.ConvertToEmailAddress(rcptTo).ToLower();
			ISMTPUser user = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUser(rcptTo);
			if (user == null)
			{
				MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(rcptTo.ToLower());
				IDomain domain = ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current.GetDomain(emailAddressData.Domain);
				if (domain == null)
				{
					result = TriState.False;
				}
				else if (domain.DomainType == DomainTypeEnum.AutoDetectMailboxes)
				{
					RoutingEntry routingEntry;
					bool routingWildcard;
					// A domain without an outbound route has nowhere to deliver, so it is rejected
					// whatever its mailbox mode.
					if (RoutingManager.Current.GetOutboundRouteConfiguration(emailAddressData.Domain, RoutingSettingEnum.Outbound, out routingEntry, out routingWildcard))
					{
						if (ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.UserDirectoryType != UserDirectoryTypeEnum.DatabaseDirectory)
						{
							result = TriState.False;
						}
						else
						{
							// DateTime.MinValue means no expiry, so such a domain keeps
							// auto-detecting indefinitely; otherwise detection runs only while the
							// expiry is after today.
							if (domain.AutoDetectMailboxesExpirationDateTime == DateTime.MinValue || domain.AutoDetectMailboxesExpirationDateTime > DateTime.Today)
							{
								// Dynamic is returned only if the test queue took the entry; a
								// refused enqueue rejects the recipient.
								result = (_acceptRecipientTestQueue.Enqueue(mailFrom, emailAddressData, domain.UsergroupID) ? TriState.Dynamic : TriState.False);
							}
							else if (domain.AutoDetectMailboxesExpirationDateTime != DateTime.MinValue && domain.AutoDetectMailboxesExpirationDateTime <= DateTime.Today)
							{
								domain.DomainType = DomainTypeEnum.RejectUnknownRecipients;
								domain.SaveToStore();
								result = TriState.True;
							}
						}
					}
					else
					{
						result = TriState.False;
					}
				}
				else if (domain.DomainType == DomainTypeEnum.KnownMailboxes)
				{
					RoutingEntry routingEntry;
					bool routingWildcard;
					result = (RoutingManager.Current.GetOutboundRouteConfiguration(emailAddressData.Domain, RoutingSettingEnum.Outbound, out routingEntry, out routingWildcard)) ? TriState.True : TriState.False;
				}
				else if (domain.DomainType == DomainTypeEnum.UseCatchAllMailbox && domain.CatchAllMailboxID != Guid.Empty)
				{
					result = TriState.True;
				}
				else if (domain.DomainType == DomainTypeEnum.RejectUnknownRecipients)
				{
					result = TriState.False;
				}
				else
				{
					result = TriState.False;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns Success, Retry or Failed. A transaction without mail returns Success untouched.
		/// Recipients put off by a filter are taken out of transaction.Recipients while processing
		/// and appended back at the end, and any non-Success result clears the cached filter
		/// results.
		/// </summary>
		public MailProcessorResult ProcessMail(IInboundTransactionData transaction, bool catchAllResendToOriginalSender)
		{
			MailProcessorResult result = new MailProcessorResult(MailProcessorResult.ResultTypeEnum.Success);
			IInboundMail mail = transaction.Mail;
			if (mail != null)
			{
				// Created only when some filter asks for a retry; its being non-null afterwards is
				// what turns the result into Retry.
				List<string> retryRecipientList = null;
				try
				{
					// Fetched once per processor and kept in fields, then stamped on every mail
					// for the scanning engine.
					if (_engineCoreLoginAccountID == 0)
					{
						SMTPLicenseManagementFactory.Current.EnsureCoreLoginID(Guid.Empty, SMTPCoreLoginTypeEnum.SMTPEngine, out _engineCoreLoginAccountID, out _engineCoreLoginSecretPassword);
					}
					mail.ScanningEngineAccountID = _engineCoreLoginAccountID;
					mail.ScanningEngineSecretPassword = _engineCoreLoginSecretPassword;
					
					mail.AddSender(0, MailStrategy.ConvertToEmailAddress(transaction.MailFrom));
					int recipientListSize = transaction.Recipients.Count;
					List<KnownUser> knownRecipientList = new List<KnownUser>(recipientListSize);
					List<string> unknownRecipientList = new List<string>(recipientListSize);
					// First pass: resolve each recipient to a user or leave it unknown, merging
					// addresses that resolve to the same user into one KnownUser.
					for (int i = 0; i != recipientListSize; i++)
					{
						ISMTPUser user = null;
						string recipientAddress = transaction.Recipients[i];
						string recipientEmailAddress = MailStrategy.ConvertToEmailAddress(recipientAddress);
						if (_processingAllowed)
						{
							user = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUser(recipientEmailAddress);
							if (user == null)
							{
								// retrieve the domain now - check if it has a catch-all mailbox - it not, deal just like an unknown recipient
								MailStrategy.EmailAddressData emailAddressData = MailStrategy.SplitEmailAddress(recipientEmailAddress);
								IDomain domain = ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current.GetDomain(emailAddressData.Domain);
								if (domain != null)
								{
									Guid catchAllMailboxID = domain.CatchAllMailboxID;
									user = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUserFromUniqueID(domain.CatchAllMailboxID);
									// Unless the caller asks to keep the original recipient, the
									// address is rewritten to the catch-all mailbox's primary
									// address, so several unknown addresses of one domain collapse
									// into a single delivery address.
									if (user != null && !catchAllResendToOriginalSender)
									{
										recipientAddress = user.PrimarySMTPAddress;
									}
								}
							}
						}
						if (user != null)
						{
							bool found = false;
							for (int j = 0, j_max = knownRecipientList.Count; j != j_max; j++)
							{
								KnownUser knownUser = knownRecipientList[j];
								if (knownUser.User.Equals(user))
								{
									knownUser.AddMailTo(recipientAddress);
									found = true;
									break;
								}
							}
							if (!found)
							{
								knownRecipientList.Add(new KnownUser(user, recipientAddress));
							}
						}
						else
						{
							unknownRecipientList.Add(recipientEmailAddress);
						}
					}
					// Second pass: one outbound transaction per known user, filtered with that
					// user's policy.
					for (int i = 0, i_max = knownRecipientList.Count; i != i_max; i++)
					{
						KnownUser knownRecipient = knownRecipientList[i];
						ISMTPUser user = knownRecipient.User;
						// The user's own policy wins, then the user group's default; with neither,
						// no outbound transaction is created for this user's addresses.
						IPolicy policy = _policyManager.GetPolicy(user.PolicyGUID) ?? _policyManager.GetDefaultPolicy(user.UsergroupID);
						if (policy != null)
						{
							// The policy's reader lock is held while its filters and actions are
							// used, so a writer cannot change the policy mid-run.
							using (ReaderWriterLockManager policyLock = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.ReaderLock))
							{
								using (OutboundTransactionData newTransaction = new OutboundTransactionData(mail, transaction.MailFrom, knownRecipient.MailTo, transaction.InboundTransactionID))
								{
									bool doCopyToOutboundQueue = true;
									// Subtracts 2 from the routing setting's byte value inside
									// unchecked, so a value below 2 wraps around rather than
									// throwing.
									unchecked { newTransaction.RoutingSetting = (RoutingSettingEnum)((byte)newTransaction.RoutingSetting - 2); }
									newTransaction.TransactionType = OutboundTransactionTypeEnum.Processed;
									// Filtering runs only if the user has the spam or the virus
									// filter enabled; otherwise the message is logged as bypassed
									// and still queued.
									if ((user.UserState & (UserStateEnum.EnableSpamFilter | UserStateEnum.EnableVirusFilter)) != 0)
									{
										List<IPair<Guid, MailFilterResponseEnum>> processedByList = new List<IPair<Guid, MailFilterResponseEnum>>();
										IMailFilterResult filterResult = null;
										// Running verdict across all filters: it stays False until
										// the first blocking verdict (True, False_SetError or
										// True_SetDestinationRouteding) fixes it, or becomes
										// False_SetRetry.
										MailFilterResponseEnum result2 = MailFilterResponseEnum.False;
										uint totalSpamScores = 0;
										List<IMailFilter> filters = policy.GetFilters(mail.MailDirection);
										ReadOnlyCollection<string> recipients = new ReadOnlyCollection<string>(knownRecipient.MailTo);
										long startTicks = Common.Diagnostics.PerformanceCounterContainer.GetTickTime();
										SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.TotalCurrentlyProcessing, Common.Diagnostics.PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
										for (int j = 0, j_max = filters.Count; j != j_max; j++)
										{
											IMailFilter filter = filters[j];
											try
											{
												// A filter runs only when the license type it needs
												// matches a filter the user has enabled: anti-virus
												// filters need EnableVirusFilter, anti-spam filters
												// need EnableSpamFilter.
												if (((filter.InformationProvider.LicenseTypeRequired == MailFilterLicenseTypeRequiredEnum.AntiVirus && ((user.UserState & UserStateEnum.EnableVirusFilter) == UserStateEnum.EnableVirusFilter)))
												    || ((filter.InformationProvider.LicenseTypeRequired == MailFilterLicenseTypeRequiredEnum.AntiSpam && ((user.UserState & UserStateEnum.EnableSpamFilter) == UserStateEnum.EnableSpamFilter))))
												{
													// do the actual filtering
													filterResult = transaction.GetFilterResult(filter.ModuleGUID, policy.PolicyGUID);
													if (filterResult.Result == MailFilterResponseEnum.Undefined)
													{
														// The filter sees the verdict and score accumulated
														// so far from earlier filters, plus the recipients
														// of this user only.
														MailFilterTransaction tickleTransaction = new MailFilterTransaction(user, mail, result2, totalSpamScores, filterResult, transaction.MailFrom, recipients, mail.SenderIPAddress, mail.MailDirection, transaction.InboundTransactionID, null, MailProcessor.MAILFILTER_SETTINGS_ORDER, transaction.SenderData);
														SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterCurrentlyProcessing, filter.ModuleGUID);
														filter.FilterMessage(tickleTransaction);
														SMTPPerformanceMonitor.Current.PerformanceCounters.DecrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterCurrentlyProcessing, filter.ModuleGUID);
														filterResult = tickleTransaction.FilterResult;
														if (tickleTransaction.CacheFilterResult != MailFilterCacheFilterResultEnum.False && filterResult.Result != MailFilterResponseEnum.Undefined)
														{
															// The result is cached only when the filter allows
															// it and reached a verdict; True caches it under the
															// policy GUID, any other allowed value under
															// Guid.Empty.
															transaction.SetFilterResult(filter.ModuleGUID, tickleTransaction.CacheFilterResult == MailFilterCacheFilterResultEnum.True ? policy.PolicyGUID : Guid.Empty, filterResult);
														}
													}
													// A retry request moves all of this user's addresses
													// out of the transaction into the retry list, stops
													// the remaining filters and keeps this user's
													// transaction off the outbound queue.
													if (filterResult.Result == MailFilterResponseEnum.False_SetRetry)
													{
														if (retryRecipientList == null)
														{
															retryRecipientList = new List<string>(knownRecipientList.Count);
														}
														for (int k = 0, k_max = knownRecipient.MailTo.Count; k != k_max; k++)
														{
															string rcpt = knownRecipient.MailTo[k];
															retryRecipientList.Add(rcpt);
															transaction.Recipients.Remove(rcpt);
														}
														result2 = MailFilterResponseEnum.False_SetRetry;
														result.RetryTime = filterResult.RetryTime;
														doCopyToOutboundQueue = false;
														break;
													}
													// Scores add up and are capped at 100, e.g. 70 then
													// 45 gives 100, not 115.
													totalSpamScores = System.Math.Min(filterResult.Score + totalSpamScores, 0x64);
													// Per-filter processed, blocked and ignored counters
													// are updated only while no earlier filter has
													// blocked.
													if ((result2 == MailFilterResponseEnum.Undefined) || (result2 == MailFilterResponseEnum.False))
													{
														SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterProcessed, filter.ModuleGUID, startTicks);
														if ((filterResult.Result == MailFilterResponseEnum.True) || (filterResult.Result == MailFilterResponseEnum.True_SetDestinationRouteding))
														{
															SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterBlocked, filter.ModuleGUID);
														}
														else if (filterResult.Result == MailFilterResponseEnum.False_SetError)
														{
															SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterIgnored, filter.ModuleGUID);
														}
													}
													newTransaction.FilterResultMailHeaders.AddRange(filterResult.MailHeaders);
												}
												else
												{
													// if the filter is not enabled for the user then just bypass it
													filterResult = new MailFilterResult();
												}
											}
											catch (ThreadAbortException)
											{
												// Thread aborts are re-raised; any other filter
												// error is only logged and the loop moves on to the
												// next filter.
												throw;
											}
											catch (Exception ex)
											{
												if (ExceptionLog.Enabled)
												{
													ExceptionLog.Publish(ex, ExceptionLevelEnum.SourceFlowInterupt);
												}
											}
											// cumulate spam-scores / blocked status
											if (result2 != MailFilterResponseEnum.False_SetRetry)
											{
												// Until a blocking verdict exists each filter is
												// recorded as False; the first blocking filter is
												// recorded twice, e.g. filters A false, B true, C
												// give A:False, B:False, B:True and nothing for C.
												if ((MailFilterResponseEnum.True != result2) && (MailFilterResponseEnum.False_SetError != result2) && (MailFilterResponseEnum.True_SetDestinationRouteding != result2))
												{
													processedByList.Add(new Pair<Guid, MailFilterResponseEnum>(filter.ModuleGUID, MailFilterResponseEnum.False));
												}
												if (
													(filterResult.Result == MailFilterResponseEnum.True) ||
													(filterResult.Result == MailFilterResponseEnum.False_SetError) ||
													(filterResult.Result == MailFilterResponseEnum.True_SetDestinationRouteding))
												{
													// Only the first blocking filter sets the verdict,
													// the reason filter and the transaction's filter
													// result; later blocking results are ignored.
													if ((result2 != MailFilterResponseEnum.True) && (result2 != MailFilterResponseEnum.False_SetError) && (result2 != MailFilterResponseEnum.True_SetDestinationRouteding))
													{
														result2 = filterResult.Result;
														filterResult.ReasonFilterGUID = filter.ModuleGUID;
														processedByList.Add(new Pair<Guid, MailFilterResponseEnum>(filter.ModuleGUID, result2));
														newTransaction.FilterResult = filterResult;
													}
												}
											}
										}
										(newTransaction.Mail as ICoreMail).ReleaseScanningEngineHandle();
										// On the last known user the shared mail's scanning handle
										// is released as well.
										if (i + 1 == i_max)
										{
											// last transaction
											mail.ReleaseScanningEngineHandle();
										}
										SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.TotalProcessed, Common.Diagnostics.PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER, startTicks);
										SMTPPerformanceMonitor.Current.PerformanceCounters.DecrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.TotalCurrentlyProcessing, Common.Diagnostics.PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
										if ((result2 == MailFilterResponseEnum.True) || (result2 == MailFilterResponseEnum.True_SetDestinationRouteding))
										{
											SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterBlocked, Common.Diagnostics.PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
										}
										else if (result2 == MailFilterResponseEnum.False_SetError)
										{
											SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(Common.Diagnostics.PerformanceCounterTypeEnum.FilterIgnored, Common.Diagnostics.PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER);
										}
										if (result2 != MailFilterResponseEnum.False_SetRetry)
										{
											if (newTransaction.FilterResult == null)
											{
												// When no filter blocked, the last filter's result,
												// or an empty one, becomes the transaction result so
												// the steps below always have a value.
												newTransaction.FilterResult = (filterResult != null) ? filterResult : new MailFilterResult();
											}
											if (newTransaction.FilterResult.EmailManipulationHandler != null)
											{
												// Each handler in the multicast delegate is called
												// separately, so one that throws is logged without
												// stopping the rest; a handler returning true
												// replaces the outgoing mail.
												foreach (MailFilterEmailManipulationHandler manipulator in newTransaction.FilterResult.EmailManipulationHandler.GetInvocationList())
												{
													try
													{
														IPluginMail replacementMail;
														if (manipulator(newTransaction.Mail, user, newTransaction.FilterResult.Reason, out replacementMail))
														{
															newTransaction.SetMail(replacementMail);
														}
													}
													catch (Exception ex)
													{
														if (ExceptionLog.Enabled)
														{
															ExceptionLog.Publish(ex, ExceptionLevelEnum.SourceFlowInterupt);
														}
													}
												}
											}
											PolicyAction.PolicyActionApplyActionResultEnum applyActionResult;
											if ((result2 == MailFilterResponseEnum.True) || (result2 == MailFilterResponseEnum.True_SetDestinationRouteding))
											{
												// Blocked messages take the policy's block actions
												// for the total score and reason filter; an ignore
												// or delete outcome, or a destination-routing
												// verdict, keeps the message off the outbound queue.
												applyActionResult = policy.GetSpamScorePolicyActions(PolicyAction.PolicyActionTypeEnum.BlockAction, totalSpamScores, newTransaction.FilterResult.ReasonFilterGUID, mail.MailDirection).ApplyPolicyActions(user, newTransaction, PolicyAction.NullPolicyActionPostProcessingEmailManipulationManager.Instance).Result;
												if (applyActionResult == PolicyAction.PolicyActionApplyActionResultEnum.IgnoreMessage || applyActionResult == PolicyAction.PolicyActionApplyActionResultEnum.DeleteMessage || result2 == MailFilterResponseEnum.True_SetDestinationRouteding)
												{
													doCopyToOutboundQueue = false;
												}
												if (ActivityLog.Enabled)
												{
													// The log says "blocked" for True and "deleted" for
													// the destination-routing verdict.
													ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageBlocked, ActivityStatusEnum.None, _stringFormatter.Format("Message {0} ; User={1} ; Reason=\"{2}\" ; TransactionID={3} ; MessageID={4} ; PolicyGUID={5} ; FilterGUID={6}", result2 == MailFilterResponseEnum.True ? "blocked" : "deleted", user.Username, newTransaction.FilterResult.Reason, transaction.InboundTransactionID.ToString(), mail.MessageID, Functions.GuidToString(policy.PolicyGUID), Functions.GuidToString(newTransaction.FilterResult.ReasonFilterGUID)));
												}
											}
											else
											{
												// Non-blocked messages take the
												// processed-or-bypassed actions; the same ignore and
												// delete outcomes stop delivery.
												applyActionResult = policy.GetSpamScorePolicyActions(PolicyAction.PolicyActionTypeEnum.ProcessedOrBypassedAction, totalSpamScores, newTransaction.FilterResult.ReasonFilterGUID, mail.MailDirection).ApplyPolicyActions(user, newTransaction, PolicyAction.NullPolicyActionPostProcessingEmailManipulationManager.Instance).Result;
												if (applyActionResult == PolicyAction.PolicyActionApplyActionResultEnum.IgnoreMessage || applyActionResult == PolicyAction.PolicyActionApplyActionResultEnum.DeleteMessage || result2 == MailFilterResponseEnum.True_SetDestinationRouteding)
												{
													doCopyToOutboundQueue = false;
												}
												if (result2 == MailFilterResponseEnum.False_SetError)
												{
													if (ActivityLog.Enabled)
													{
														ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageIgnored, ActivityStatusEnum.None, _stringFormatter.Format("Message ignored ; User={0} ; Reason=\"{1}\" ; TransactionID={2} ; MessageID={3} ; PolicyGUID={4} ; FilterGUID={5}", user.Username, newTransaction.FilterResult.Reason, transaction.InboundTransactionID.ToString(), mail.MessageID, Functions.GuidToString(policy.PolicyGUID), Functions.GuidToString(newTransaction.FilterResult.ReasonFilterGUID)));
													}
												}
												else
												{
													if (ActivityLog.Enabled)
													{
														ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageProcessed, ActivityStatusEnum.None, _stringFormatter.Format("Message processed ; User={0} ; TransactionID={1} ; MessageID={2}", user.Username, transaction.InboundTransactionID.ToString(), mail.MessageID));
													}
												}
											}
											// Statistics are recorded for every completed run with
											// a verdict other than retry, including the filters
											// listed in processedByList.
											StatisticsManager.Current.IncrementStatistics(new StatisticsContainer(user.UniqueID, processedByList, policy.PolicyGUID, user.UsergroupID, _processingServerID, DateTime.Now));
										}
										else
										{
											if (ActivityLog.Enabled)
											{
												// The format string takes the retry time as its
												// fourth argument even though it appears first in
												// the text.
												ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageRetry, ActivityStatusEnum.None, _stringFormatter.Format("Message retry ; Estimated retry time={3} ; User={0} ; TransactionID={1} ; MessageID={2}", new object[]{user.Username, transaction.InboundTransactionID, mail.MessageID, result.RetryTime.ToString("yyyyMMdd HH:mm:ss")}));
											}
										}
									}
									else
									{
										if (ActivityLog.Enabled)
										{
											ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageBypassed, ActivityStatusEnum.None, _stringFormatter.Format("Message bypassed ; Reason=not enabled for filtering ; User={0} ; TransactionID={1} ; MessageID={2}", user.Username, transaction.InboundTransactionID.ToString(), mail.MessageID));
										}
									}
									(newTransaction.Mail as ICoreMail).ReleaseScanningEngineHandle();
									if (i + 1 == i_max)
									{
										// last transaction
										mail.ReleaseScanningEngineHandle();
									}
									// Delivery is skipped for retries, policy ignore or delete
									// outcomes, and destination-routing verdicts.
									if (doCopyToOutboundQueue)
									{
										Engine.Current.SMTPOutboundQueue.Enqueue(newTransaction);
									}
								}
							}
						}
					}
					// Releases the handle also when there were no known users and the per-user
					// releases never ran.
					mail.ReleaseScanningEngineHandle();
					// All unresolved addresses, and all addresses when processing is not allowed,
					// leave as one unfiltered Bypassed transaction with the same routing
					// adjustment.
					if (unknownRecipientList.Count != 0)
					{
						using (OutboundTransactionData newTransaction = new OutboundTransactionData(mail, transaction.MailFrom, unknownRecipientList, transaction.InboundTransactionID))
						{
							unchecked { newTransaction.RoutingSetting = (RoutingSettingEnum)((byte)newTransaction.RoutingSetting - 2); }
							newTransaction.TransactionType = OutboundTransactionTypeEnum.Bypassed;
							if (ActivityLog.Enabled)
							{
								ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageBypassed, ActivityStatusEnum.None, _stringFormatter.Format("Message bypassed ; TransactionID={0} ; MessageID={1}", transaction.InboundTransactionID.ToString(), mail.MessageID));
							}
							Engine.Current.SMTPOutboundQueue.Enqueue(newTransaction);
						}
					}
				}
				catch (ThreadAbortException)
				{
					// The mail handle is released before the abort propagates, so it is not left
					// held.
					if (mail != null)
					{
						mail.ReleaseScanningEngineHandle();
						mail = null;
					}
					throw;
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.SourceFlowInterupt, false);
					}
					// Any other error marks the whole message Failed; the retry check below can
					// still turn it into Retry.
					result.Result = MailProcessorResult.ResultTypeEnum.Failed;
					if (mail != null)
					{
						mail.ReleaseScanningEngineHandle();
						mail = null;
					}
				}
				if (retryRecipientList != null)
				{
					result.Result = MailProcessorResult.ResultTypeEnum.Retry;
					// Put-off recipients are appended back so the caller can retry exactly those
					// addresses.
					transaction.Recipients.AddRange(retryRecipientList);
				}
				if (result.Result != MailProcessorResult.ResultTypeEnum.Success)
				{
					// Cached filter results are kept only on success, so a retried or failed
					// message is filtered afresh next time.
					transaction.ClearFilterResults();
				}
			}
			return result;
		}

		/// <summary>
		/// Ignores the disposing flag; the writer lock keeps two disposals from both disposing the
		/// queue, and the fields are cleared so a second call does nothing more.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if (_acceptRecipientTestQueue != null)
				{
					_acceptRecipientTestQueue.Dispose();
					_acceptRecipientTestQueue = null;
				}
				_policyManager = null;
			}
		}
	}
}
