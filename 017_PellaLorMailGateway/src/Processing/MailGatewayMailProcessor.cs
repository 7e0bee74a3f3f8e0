/*
 * Handles each received SMTP transaction: it sorts the recipients into known local users and
 * unknown outbound, inbound and internal addresses, filters the mail per recipient, and queues the
 * results on the engine's outbound queue. Outbound addresses are filtered under the sender's
 * policy before known users are filtered under their own settings. Identical filtered copies share
 * one outbound transaction; unknown inbound and internal addresses get failure reports. Recipients
 * whose filtering answers Retry are put back on the transaction so the caller can retry them.
 * AcceptRecipient answers each RCPT TO by combining user lookup, domain type, greylisting and
 * honeypot state into one flag set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering;
using PellaLor.MailGateway.Net;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Enterprise.Policy.Filter.Greylisting.Inbound;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.UserDirectory;
using EnterpriseUserStateEnum = PellaLor.Common.UserDirectory.UserStateEnum;

namespace PellaLor.MailGateway.Processing
{
	/// <summary>
	/// The generic arguments fix the user directory, user and core mail types that the inherited
	/// processing and honeypot members work with.
	/// </summary>
	internal sealed class MailGatewayMailProcessor : EnterpriseMailProcessor<
		IMailGatewayUserDirectory<IMailGatewayUser>,
		IMailGatewayUser,
		PellaLor.Common.Core.Mail.ICoreMail>
	{
		/// <summary>
		/// Resolved once in the constructor and passed into every per-recipient ProcessMail call,
		/// so statistics are counted for each recipient without a reflection lookup per mail.
		/// </summary>
		private readonly FastInvokeHandler _incrementStatiticsHandler;
		/// <summary>
		/// Set once in the constructor from the provider's current directory; all user lookups
		/// during processing and RCPT checks go through it.
		/// </summary>
		private readonly IMailGatewayUserDirectory<IMailGatewayUser> _userDirectory;
		private readonly IDomainDirectory _domainDirectory;
		private readonly IUsergroupDirectory _usergroupDirectory;
		/// <summary>
		/// Owned by this processor and disposed in Dispose; AcceptRecipient hands it recipients of
		/// AutoDetectMailboxes domains, and its answer becomes the RCPT result.
		/// </summary>
		private SMTPAcceptRecipientsTestQueue _acceptRecipientTestQueue;
		/// <summary>
		/// Built with this processor as its owner; it decides deprecated-address and greylisting
		/// questions for unknown recipients and is disposed in Dispose.
		/// </summary>
		private MailGatewayHoneypotManager _honeypotManager;

		internal MailGatewayMailProcessor()
			: base(MailGatewayEngine.Current.DistributedClientID)
		{
			// The type array must list the parameter types of IncrementStatistics in declaration
			// order, because the lookup matches on this exact signature. GetType() gives the
			// runtime type of this instance.
			_incrementStatiticsHandler = PellaLor.Common.Reflection.FastInvoke.GetMethodInvoker(
				GetType(),
				"IncrementStatistics",
				new Type[]
					{
						typeof(IEnterpriseMailTransaction),
						typeof(PellaLor.Common.UserDirectory.ISolutionUser),
						typeof(List<IPair<Guid,
												MailFilterResponseEnum>>),
						typeof(Guid)
					});

			// Created before the directories are resolved; it has no dependency on them in this
			// constructor.
			_acceptRecipientTestQueue = new SMTPAcceptRecipientsTestQueue();

			_userDirectory = ObjectContainer.ResolveSingleton<
													EnterpriseUserDirectoryProvider<
															IMailGatewayUserDirectory<IMailGatewayUser>,
															IMailGatewayUser>>(
												true).Current;

			// As with the user directory, the domain directory is taken once here, so a provider
			// that later switches directories is not seen by this instance.
			_domainDirectory = ObjectContainer.ResolveSingleton<
													DomainDirectoryProvider>(true).Current;

			_usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current;

			// Created last, after the directories it may reach through this processor are set.
			_honeypotManager = new MailGatewayHoneypotManager(this);
		}

		/// <summary>
		/// The gateway's user directory, the one of the user directory provider at the processor's creation.
		/// </summary>
		protected override IMailGatewayUserDirectory<IMailGatewayUser> UserDirectory
		{
			get { return _userDirectory; }
		}

		protected override MailFilterUserSettingsMap GetMailFilterUserSettingsMap(PellaLor.Common.UserDirectory.ISolutionUser user)
		{
			// Every user gets the same shared empty map. Only the outbound path calls this, so a
			// sender's own filter settings never reach the filters there.
			return PluginHost.EMPTY_MAILFILTERUSERSETTINGSMAP;
		}

		/// <summary>
		/// Runs the recipient groups in a fixed order: outbound first, then known users, then
		/// failure reports for unknown inbound and internal addresses, and last the queued
		/// post-processing manipulations. When the transaction carries no mail, the new result is
		/// returned untouched. A thrown exception sets Failed, but any collected Retry recipients
		/// override that in the finally block.
		/// </summary>
		internal MailProcessorResult ProcessMail(InboundTransactionData inboundTransaction, bool catchAllResendToOriginalSender)
		{
			MailProcessorResult processorResult = new MailProcessorResult();

			IInboundMail inboundMail = inboundTransaction.Mail;

			if (inboundMail != null)
			{
				List<string> retryRecipients = null;
				RecipientInformation recipientInformation = null;

				try
				{
					// Classifies every recipient of the transaction against the three directories;
					// it holds per-mail state and is disposed in the finally block.
					recipientInformation = new RecipientInformation(
						inboundTransaction,
						_userDirectory,
						_domainDirectory,
						_usergroupDirectory,
						catchAllResendToOriginalSender,
						ProcessingAllowed);

					// An empty envelope sender is not added as a sender of the mail.
					if (inboundTransaction.SenderData.MailFrom != MailStrategy.EmailAddressData.Empty)
					{
						inboundMail.AddSender(0, inboundTransaction.MailFrom);
					}

					if (recipientInformation.ShouldInitializeMail == true)
					{
						// Whether the mail is initialized is decided by the recipient
						// classification.
						InitializeMail(inboundMail);
					}

					// Computed once here and handed to every per-recipient transaction, so all
					// recipients of one mail share the same identifier.
					byte[] mailSignature = EnterpriseMailProcessor<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser, PellaLor.Common.Core.Mail.ICoreMail>.CreateMailIdentifier(inboundMail);

					// Outbound processing must run before known users: it checks KnownUsers.Count
					// to decide whether it may hand the mail over directly or must clone and group
					// copies.
					if (recipientInformation.UnknownOutboundUsers.Count > 0)
					{
						ProcessOutboundEmail(inboundTransaction, recipientInformation, inboundMail, mailSignature);
					}

					if (recipientInformation.KnownUsers.Count > 0)
					{
						ProcessInboundOrInternalEmail(inboundTransaction, recipientInformation, inboundMail, mailSignature, ref retryRecipients);
					}

					if (recipientInformation.UnknownInboundUsers.Count > 0)
					{
						// Each pair is a mail copy with the unknown inbound addresses it applies
						// to; every pair is queued as a failure report with the original envelope
						// sender.
						foreach (Pair<IInboundMail, List<string>> toUnknownInbound in recipientInformation.GetUnknownInboundUserAddressList(inboundMail))
						{
							EnqueueOutboundEmail(
								toUnknownInbound.First,
								inboundTransaction.MailFrom,
								toUnknownInbound.Second,
								inboundTransaction.InboundTransactionID,
								OutboundTransactionTypeEnum.FailureReport,
								MailDirectionEnum.Inbound);
						}
					}

					if (recipientInformation.UnknownInternalUsers.Count > 0)
					{
						foreach (Pair<IInboundMail, List<string>> toUnknownInternal in recipientInformation.GetUnknownInternalUserAddressList(inboundMail))
						{
							EnqueueOutboundEmail(
								toUnknownInternal.First,
								inboundTransaction.MailFrom,
								toUnknownInternal.Second,
								inboundTransaction.InboundTransactionID,
								OutboundTransactionTypeEnum.FailureReport,
								MailDirectionEnum.Internal);
						}
					}

					bool isInMemory;

					// Runs once, after every recipient has been filtered, so manipulations that
					// policy actions queued during filtering are applied together. The isInMemory
					// flag is not used.
					recipientInformation.PolicyActionPostProcessingEmailManipulationManager.Apply(out isInMemory);
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					processorResult.Result = MailProcessorResult.ResultTypeEnum.Failed;

					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					// Releases the scanning engine context whether processing succeeded, failed or
					// threw.
					inboundMail.ReleaseScanningEngineContext();
					inboundMail = null;

					// Retry takes precedence over Success and Failed. The addresses were taken off
					// the transaction during known-user processing and are added back here, so
					// only they are retried; for recipients a, b, c where b answers Retry, b is
					// removed in the loop, re-added here, and the result is Retry.
					if (retryRecipients != null)
					{
						processorResult.Result = MailProcessorResult.ResultTypeEnum.Retry;
						inboundTransaction.Recipients.AddRange(retryRecipients);
					}

					// Filter results are kept only on Success, so a failed or retried transaction
					// starts fresh next time.
					if (processorResult.Result != MailProcessorResult.ResultTypeEnum.Success)
					{
						inboundTransaction.ClearFilterResults();
					}

					if (recipientInformation != null)
					{
						// Disposed after the retry handling, which no longer needs it.
						recipientInformation.Dispose();
						recipientInformation = null;
					}
				}
			}

			return processorResult;
		}

		/// <summary>
		/// Filters the mail once per known user and queues the delivered copies. The settings map
		/// list is indexed in step with KnownUsers, so entry i belongs to user i. Retry answers are
		/// collected in retryRecipients, created only on the first retry, so a null list tells the
		/// caller that no recipient needs a retry.
		/// </summary>
		private void ProcessInboundOrInternalEmail(InboundTransactionData inboundTransaction, RecipientInformation recipientInformation, IInboundMail inboundMail, byte[] mailSignature, ref List<string> retryRecipients)
		{
			IPluginMail identicalCopy = null;
			// Fetched once before the loop instead of per recipient.
			MailFilterUserSettingsMap[] recipientUserSettingsList = recipientInformation.GetRecipientsUserSettingsMapList();
			int knownUserCount = recipientInformation.KnownUsers.Count;
			List<string> identicalRecipients = new List<string>(knownUserCount);

			try
			{
				for (int i = 0; i != knownUserCount; i++)
				{
					RecipientInformation.ProcessingTransactionKnownUser processTransactionKnownUser = recipientInformation.KnownUsers[i];
					IMailGatewayUser recipient = processTransactionKnownUser.User;
					MailGatewayProcessingTransaction processingTransaction;

					// A pooled transaction is reused when one is free, otherwise a new one is
					// built with the same arguments; either way it goes back to the pool in the
					// inner finally block.
					if (TransactionObjectPool.TryGetObject(out processingTransaction) == true)
					{
						// The per-recipient mail is chosen by the user's first address, and the
						// user's primary SMTP address becomes the transaction's recipient.
						processingTransaction.Initialize(
							recipientInformation.GetMail(
								processTransactionKnownUser.MailTo[0],
								processTransactionKnownUser,
								inboundMail),
							mailSignature,
							inboundTransaction.SenderData.MailFrom.ToString(),
							recipient.PrimarySMTPAddress,
							processTransactionKnownUser.MailDirection,
							inboundTransaction.InboundTransactionID,
							inboundTransaction.SenderData);
					}
					else
					{
						processingTransaction = new MailGatewayProcessingTransaction(
							recipientInformation.GetMail(
								processTransactionKnownUser.MailTo[0],
								processTransactionKnownUser,
								inboundMail),
							mailSignature,
							inboundTransaction.SenderData.MailFrom.ToString(),
							recipient.PrimarySMTPAddress,
							processTransactionKnownUser.MailDirection,
							inboundTransaction.InboundTransactionID,
							inboundTransaction.SenderData);
					}

					MailFilterResponseEnum mailFilterResponse;
					PolicyActionApplyActionResult policyActionApplyResult;
					bool delivered;

					try
					{
						// The base overload applies the recipient's own filtering with settings
						// map i and reports the filter response, the policy action result and
						// whether the mail should be delivered.
						ProcessMail(
							processingTransaction,
							recipient,
							recipientUserSettingsList[i],
							recipientInformation.PolicyActionPostProcessingEmailManipulationManager,
							_incrementStatiticsHandler,
							out mailFilterResponse,
							out policyActionApplyResult,
							out delivered);

						// A Retry answer skips logging and delivery for this user and moves the
						// user's addresses into retryRecipients.
						if (mailFilterResponse != MailFilterResponseEnum.Retry)
						{
							if (ActivityLog.Enabled == true)
							{
								// Blocked and Ignored entries include the filter reason and filter
								// GUID; everything else is logged as processed.
								switch (mailFilterResponse)
								{
									case MailFilterResponseEnum.Blocked:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageBlocked,
											0,
											"Message blocked (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipient.Username + " ; Reason=\"" + processingTransaction.FilterResult.Reason + "\" ; MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; FilterGUID=" + OptimizedGuidToString(processingTransaction.FilterResult.ReasonFilterGUID) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;

									case MailFilterResponseEnum.Ignored:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageIgnored,
											0,
											"Message ignored (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipient.Username + " ; Reason=\"" + processingTransaction.FilterResult.Reason + "\" : MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; FilterGUID=" + OptimizedGuidToString(processingTransaction.FilterResult.ReasonFilterGUID) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;

									default:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageProcessed,
											0,
											"Message processed (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipient.Username + " ; MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;
								}
							}

							if (delivered == true)
							{
								// With one known user the filtered mail is queued directly under
								// the user's own direction, without cloning.
								if (recipientInformation.KnownUsers.Count == 1)
								{
									inboundMail.ReleaseScanningEngineContext();
									EnqueueOutboundEmail(
										processingTransaction.Mail,
										inboundTransaction.MailFrom,
										processTransactionKnownUser.MailToRaw,
										inboundTransaction.InboundTransactionID,
										OutboundTransactionTypeEnum.LocalDelivery,
										processTransactionKnownUser.MailDirection);
								}
								else
								{
									// With several users, delivered copies are grouped: each copy
									// is compared only with the current group. For users A, B, C,
									// D where A and B match, C differs and D matches C, A and B
									// are queued when C arrives and C and D after the loop. For A,
									// C, A' the copies go out as three separate queue entries.
									if (identicalCopy == null)
									{
										identicalCopy = processingTransaction.Mail.Clone() as IPluginMail;
										identicalRecipients.AddRange(processTransactionKnownUser.MailToRaw);
									}
									else
									{
										if (processingTransaction.Mail.CompareTo(identicalCopy) == 0)
										{
											identicalRecipients.AddRange(processTransactionKnownUser.MailToRaw);
										}
										else
										{
											// A finished group is queued with
											// MailDirectionEnum.Inbound and the envelope sender as
											// a string, whatever the direction of the users in it.
											EnqueueOutboundEmail(
												identicalCopy,
												inboundTransaction.SenderData.MailFrom.ToString(),
												identicalRecipients,
												inboundTransaction.InboundTransactionID,
												OutboundTransactionTypeEnum.LocalDelivery,
												MailDirectionEnum.Inbound);

											// The clone is disposed after it is queued and before
											// the next group's clone takes its place.
											identicalCopy.Dispose();
											identicalCopy = null;
											identicalRecipients.Clear();

											identicalCopy = processingTransaction.Mail.Clone() as IPluginMail;
											identicalRecipients.AddRange(processTransactionKnownUser.MailToRaw);
										}
									}
								}
							}
						}
						else
						{
							if (retryRecipients == null)
							{
								// Sized for the worst case of every known user answering Retry.
								retryRecipients = new List<string>(recipientInformation.KnownUsers.Count);
							}

							foreach (string recipientAddress in processTransactionKnownUser.MailToRaw)
							{
								retryRecipients.Add(recipientAddress);

								// Removed here so the transaction no longer lists the address;
								// ProcessMail adds the collected addresses back once processing
								// ends.
								inboundTransaction.Recipients.Remove(recipientAddress);
							}
						}
					}
					finally
					{
						// Returned to the pool whether filtering succeeded or threw.
						TransactionObjectPool.ReleaseObject(processingTransaction);
					}
				}

				// Queues the last open group, which the loop never flushes itself.
				if ((identicalCopy != null) &&
					(identicalRecipients.Count != 0))
				{
					inboundMail.ReleaseScanningEngineContext();
					EnqueueOutboundEmail(
						identicalCopy,
						inboundTransaction.SenderData.MailFrom.ToString(),
						identicalRecipients,
						inboundTransaction.InboundTransactionID,
						OutboundTransactionTypeEnum.LocalDelivery,
						MailDirectionEnum.Inbound);
				}
			}
			finally
			{
				// Disposes any remaining clone, including when the loop throws.
				if (identicalCopy != null)
				{
					identicalCopy.Dispose();
					identicalCopy = null;
				}
			}
		}

		/// <summary>
		/// Filters outbound addresses under the sender's policy. Filtering runs only when
		/// processing is allowed, the sender is a known user with filtering or learning enabled,
		/// and a user or default policy exists; otherwise every unknown outbound address is queued
		/// unfiltered as a failure report.
		/// </summary>
		private void ProcessOutboundEmail(InboundTransactionData inboundTransaction, RecipientInformation recipientInformation, IInboundMail inboundMail, byte[] mailSignature)
		{
			IPolicy policy = null;

			// The bit test is true when either FilteringEnabled or LearningEnabled is set.
			// Short-circuit evaluation means the policy lookup runs only after the other checks
			// pass; otherwise policy stays null and is never used.
			bool IsPolicyAvailable = ((ProcessingAllowed == true) && (recipientInformation.SenderUser != null) && ((recipientInformation.SenderUser.UserState & (EnterpriseUserStateEnum.FilteringEnabled | EnterpriseUserStateEnum.LearningEnabled)) != 0) && (_policyManager.TryGetUserPolicyOrDefaultPolicy(recipientInformation.SenderUser, out policy) == true));

			if (IsPolicyAvailable == true)
			{
				IPluginMail identicalCopy = null;
				MailFilterUserSettingsMap senderUserUserSettingsMap = GetMailFilterUserSettingsMap(recipientInformation.SenderUser);

				IReaderWriterLock policySyncRoot = policy.SyncRoot;

				try
				{
					// The reader lock covers the whole loop, so writers to the policy wait until
					// every outbound address of this mail has been filtered; it is released in the
					// outer finally block.
					policySyncRoot.AcquireReaderLock();

					int unknownOutboundUserCount = recipientInformation.UnknownOutboundUsers.Count;
					// Sized for the case where every outbound address ends up in one group.
					List<string> identicalRecipients = new List<string>(unknownOutboundUserCount);

					for (int i = 0; i != unknownOutboundUserCount; i++)
					{
						RecipientInformation.ProcessingTransactionUnknownUser processingTransactionUnknownUser = recipientInformation.UnknownOutboundUsers[i];
						MailGatewayProcessingTransaction processingTransaction;

						// Same pooling as the known-user path, but the recipient is the raw
						// unknown address instead of a user's primary address.
						if (TransactionObjectPool.TryGetObject(out processingTransaction) == true)
						{
							processingTransaction.Initialize(
								recipientInformation.GetMail(
									processingTransactionUnknownUser.MailTo,
									processingTransactionUnknownUser,
									inboundMail),
								mailSignature,
								inboundTransaction.SenderData.MailFrom.ToString(),
								processingTransactionUnknownUser.MailTo,
								processingTransactionUnknownUser.MailDirection,
								inboundTransaction.InboundTransactionID,
								inboundTransaction.SenderData);
						}
						else
						{
							processingTransaction = new MailGatewayProcessingTransaction(
								recipientInformation.GetMail(
									processingTransactionUnknownUser.MailTo,
									processingTransactionUnknownUser,
									inboundMail),
								mailSignature,
								inboundTransaction.SenderData.MailFrom.ToString(),
								processingTransactionUnknownUser.MailTo,
								processingTransactionUnknownUser.MailDirection,
								inboundTransaction.InboundTransactionID,
								inboundTransaction.SenderData);
						}

						MailFilterResponseEnum mailFilterResponse;
						PolicyActionApplyActionResult policyActionApplyResult;
						bool delivered;

						try
						{
							// The sender is passed as the user, with the resolved policy and the
							// sender's settings map.
							ProcessMail(
								processingTransaction,
								recipientInformation.SenderUser,
								policy,
								senderUserUserSettingsMap,
								recipientInformation.PolicyActionPostProcessingEmailManipulationManager,
								_incrementStatiticsHandler,
								out mailFilterResponse,
								out policyActionApplyResult,
								out delivered);

							// An undelivered address is marked skipped in the classification and
							// removed from the transaction's recipients. This path has no retry
							// list, so an undelivered outbound address is not retried.
							if (delivered == false)
							{
								recipientInformation.SkipProcessingOfEmailAddress(
									processingTransactionUnknownUser.MailTo);

								inboundTransaction.Recipients.Remove(processingTransactionUnknownUser.MailToRaw);
							}

							if (ActivityLog.Enabled == true)
							{
								switch (mailFilterResponse)
								{
									// On this path a Bypass answer is logged as a block.
									case MailFilterResponseEnum.Blocked:
									case MailFilterResponseEnum.Bypass:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageBlocked,
											0,
											"Message blocked (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipientInformation.SenderUser.Username + " ; Reason=\"" + processingTransaction.FilterResult.Reason + "\" ; MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; FilterGUID=" + OptimizedGuidToString(processingTransaction.FilterResult.ReasonFilterGUID) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;

									case MailFilterResponseEnum.Ignored:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageIgnored,
											0,
											"Message ignored (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipientInformation.SenderUser.Username + " ; Reason=\"" + processingTransaction.FilterResult.Reason + "\" : MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; FilterGUID=" + OptimizedGuidToString(processingTransaction.FilterResult.ReasonFilterGUID) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;

									default:
										ActivityLog.LogActivityEvent(
											ActivityTypeEnum.MessageProcessed,
											0,
											"Message processed (" + MailDirectionEnumIndexMapper.ToString(processingTransaction.MailDirection) + ") ; User=" + recipientInformation.SenderUser.Username + " ; MessageID=" + inboundMail.MessageID + GetRecipientInfo(processingTransaction) + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
										break;
								}
							}

							// Only addresses the classification still treats as outbound are
							// delivered from here.
							if ((delivered == true) &&
								(recipientInformation.IsOutboundEmailAddress(processingTransactionUnknownUser.MailTo) == true))
							{
								
								// The mail is handed over directly only when it is the sole
								// outbound address and no known users follow; otherwise the
								// clone-and-group path below is used, exactly as for known users
								// but with Outbound direction.
								if ((recipientInformation.UnknownOutboundUsers.Count == 1) &&
									(recipientInformation.KnownUsers.Count == 0))
								{
									inboundMail.ReleaseScanningEngineContext();
									EnqueueOutboundEmail(
										processingTransaction.Mail,
										inboundTransaction.MailFrom,
										processingTransactionUnknownUser.MailTo,
										inboundTransaction.InboundTransactionID,
										OutboundTransactionTypeEnum.LocalDelivery,
										MailDirectionEnum.Outbound);
								}
								else
								{
									if (identicalCopy == null)
									{
										identicalCopy = processingTransaction.Mail.Clone() as IPluginMail;
										identicalRecipients.Add(processingTransactionUnknownUser.MailTo);
									}
									else
									{
										if (processingTransaction.Mail.CompareTo(identicalCopy) == 0)
										{
											identicalRecipients.Add(processingTransactionUnknownUser.MailTo);
										}
										else
										{
											EnqueueOutboundEmail(
												identicalCopy,
												inboundTransaction.SenderData.MailFrom.ToString(),
												identicalRecipients,
												inboundTransaction.InboundTransactionID,
												OutboundTransactionTypeEnum.LocalDelivery,
												MailDirectionEnum.Outbound);

											identicalCopy.Dispose();
											identicalCopy = null;
											identicalRecipients.Clear();

											identicalCopy = processingTransaction.Mail.Clone() as IPluginMail;
											identicalRecipients.Add(processingTransactionUnknownUser.MailTo);
										}
									}
								}
							}
						}
						finally
						{
							TransactionObjectPool.ReleaseObject(processingTransaction);
						}
					}

					// Queues the last open group of identical outbound copies.
					if ((identicalCopy != null) &&
						(identicalRecipients.Count != 0))
					{
						inboundMail.ReleaseScanningEngineContext();
						EnqueueOutboundEmail(
							identicalCopy,
							inboundTransaction.SenderData.MailFrom.ToString(),
							identicalRecipients,
							inboundTransaction.InboundTransactionID,
							OutboundTransactionTypeEnum.LocalDelivery,
							MailDirectionEnum.Outbound);
					}
				}
				finally
				{
					if (identicalCopy != null)
					{
						identicalCopy.Dispose();
						identicalCopy = null;
					}

					// Released after the last clone is disposed, including when filtering throws.
					policySyncRoot.ReleaseReaderLock();
				}
			}
			else
			{
				// Sent as one failure report carrying every unknown outbound address.
				EnqueueOutboundEmail(
								inboundMail,
								inboundTransaction.MailFrom,
								recipientInformation.GetUnknownOutboundUserAddressList(),
								inboundTransaction.InboundTransactionID,
								OutboundTransactionTypeEnum.FailureReport,
								MailDirectionEnum.Outbound);
			}
		}

		/// <summary>
		/// Wraps a single address in a one-element list and delegates.
		/// </summary>
		private static void EnqueueOutboundEmail(IPluginMail mail, string mailFrom, string mailTo, long inboundtransactionID, OutboundTransactionTypeEnum transactionType, MailDirectionEnum mailDirection)
		{
			List<string> mailToList = new List<string>(1);

			mailToList.Add(mailTo);

			EnqueueOutboundEmail(mail, mailFrom, mailToList, inboundtransactionID, transactionType, mailDirection);
		}

		/// <summary>
		/// An empty list queues nothing and logs nothing. The routing setting of the new
		/// transaction is adjusted by direction: non-outbound mail has the Internal value
		/// subtracted, outbound mail the External value.
		/// </summary>
		private static void EnqueueOutboundEmail(IPluginMail mail, string mailFrom, List<string> mailToList, long inboundtransactionID, OutboundTransactionTypeEnum transactionType, MailDirectionEnum mailDirection)
		{
			if (mailToList.Count != 0)
			{
				// Only the Bypassed transaction type writes a bypass activity entry.
				if ((ActivityLog.Enabled == true) &&
					(transactionType == OutboundTransactionTypeEnum.Bypassed))
				{
					ActivityLog.LogActivityEvent(
						EnterpriseActivityTypeEnum.MessageBypassed,
						ActivityStatusEnum.Successful,
						"Message bypassed (" + MailDirectionEnumIndexMapper.ToString(mailDirection) + ") ; TransactionID=" + inboundtransactionID.ToString(CultureInfo.InvariantCulture) + " ; MessageID=" + mail.MessageID + " ; Recipients=" + RecipientListToString(mailToList));
				}

				OutboundTransactionData outboundTransaction = new OutboundTransactionData(mail, mailFrom, mailToList, inboundtransactionID);

				try
				{
					outboundTransaction.TransactionType = transactionType;

					if (mailDirection != MailDirectionEnum.Outbound)
					{
						outboundTransaction.RoutingSetting = (RoutingSettingEnum)(outboundTransaction.RoutingSetting - RoutingSettingEnum.Internal);
					}
					else
					{
						outboundTransaction.RoutingSetting = (RoutingSettingEnum)(outboundTransaction.RoutingSetting - RoutingSettingEnum.External);
					}

					// The transaction is disposed in the finally block after Enqueue, including
					// when Enqueue throws.
					MailGatewayEngine.Current.OutboundQueue.Enqueue(outboundTransaction);
				}
				finally
				{
					if (outboundTransaction != null)
					{
						outboundTransaction.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Joins addresses with semicolons for the bypass log; ["a@x", "b@y"] becomes "a@x;b@y".
		/// One address is returned as is, and an empty list gives an empty string. The builder
		/// capacity assumes about 32 characters per address.
		/// </summary>
		private static string RecipientListToString(List<string> mailToList)
		{
			int count = mailToList.Count;

			if (count == 1)
			{
				return mailToList[0];
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(count * 32);

				for (int i = 0; i != count; i++)
				{
					if (i != 0)
					{
						sb.Append(';');
					}

					sb.Append(mailToList[i]);
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Adds a reference and returns the same mail object, so the honeypot caller holds its own
		/// reference to it.
		/// </summary>
		protected override PellaLor.Common.Core.Mail.ICoreMail HoneypotGetCoreMail(PellaLor.Common.Core.Mail.ICoreMail mail)
		{
			mail.AddReference();

			return mail;
		}

		/// <summary>
		/// Disposes the owned test queue and honeypot manager, then the base. Setting the fields to
		/// null makes a second call skip them.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_acceptRecipientTestQueue != null)
			{
				_acceptRecipientTestQueue.Dispose();
				_acceptRecipientTestQueue = null;
			}

			if (_honeypotManager != null)
			{
				_honeypotManager.Dispose();
				_honeypotManager = null;
			}

			base.Dispose(disposing);
		}

		internal MailGatewayHoneypotManager HoneypotManager
		{
			get
			{
				return _honeypotManager;
			}
		}

		/// <summary>
		/// Decides the RCPT TO answer in order: an unparsable address is an unknown mailbox flagged
		/// as honeypot; a transaction arriving over a backend route from a known sender is
		/// accepted; a known user goes through greylisting; otherwise the recipient's domain
		/// decides. Unknown domains are unknown mailboxes flagged as honeypot.
		/// </summary>
		internal AcceptRecipientResultEnum AcceptRecipient(InboundTransactionData transaction, string rcptTo)
		{
			if (MailStrategy.ConvertToSMTPAddress(rcptTo) == null)
			{
				return AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.Honeypot;
			}
			else
			{
				if (RoutingManager.Current.GetRouteIfFromBackendServer(transaction) != null)
				{
					if (_userDirectory.GetUserFromSMTPAddress(MailStrategy.ConvertToEmailAddress(transaction.MailFrom)) != null)
					{
						return AcceptRecipientResultEnum.AcceptRecipient;
					}
				}

				// Lower-cased so the user lookup, domain lookup, greylisting and honeypot checks
				// all see the same form of the address.
				rcptTo = MailStrategy.ConvertToEmailAddress(rcptTo).ToLowerInvariant();

				// The second argument is true only for an Active Directory user directory.
				IMailGatewayUser user = _userDirectory.GetUserFromSMTPAddress(rcptTo, _userDirectory.UserDirectoryType == PellaLor.Enterprise.UserDirectory.UserDirectoryTypeEnum.ActiveDirectory);

				if (user != null)
				{
					GreyListingResultEnum greylistingResult = ShouldGreylist(user, rcptTo, transaction.SenderData);

					return ConvertGreylistingResult(greylistingResult, rcptTo);
				}

				MailStrategy.EmailAddressData mailToAddressData = MailStrategy.SplitEmailAddress(rcptTo);
				IDomain domain = _domainDirectory.GetDomain(mailToAddressData.Domain);

				if (domain != null)
				{
					switch (domain.DomainType)
					{
						case DomainTypeEnum.RejectUnknownRecipients:
							return GetAcceptRecipientResultForUnknownRecipient(domain, rcptTo, transaction.SenderData);
						// Only a PellaLor user directory with an external outbound route probes
						// the mailbox through the test queue. MinValue means the probing never
						// expires; a date after today means it is still valid. Once expired, the
						// domain is switched to RejectUnknownRecipients and saved, so later calls
						// skip probing, and this call falls through to the unknown-recipient
						// answer.
						case DomainTypeEnum.AutoDetectMailboxes:

							RoutingEntry route;
							bool exactRoute;

							if (RoutingManager.Current.GetOutboundRouteConfiguration(mailToAddressData.Domain, RoutingSettingEnum.External, out route, out exactRoute) == true)
							{
								switch (_userDirectory.UserDirectoryType)
								{
									case PellaLor.Enterprise.UserDirectory.UserDirectoryTypeEnum.PellaLor:

										if ((domain.AutoDetectMailboxesExpirationDateTime == DateTime.MinValue) ||
											(domain.AutoDetectMailboxesExpirationDateTime > DateTime.Today))
										{
											return _acceptRecipientTestQueue.TryEnqueue(transaction.MailFrom, mailToAddressData, domain);
										}
										else
										{
											domain.DomainType = DomainTypeEnum.RejectUnknownRecipients;
											domain.SaveToStore();
										}

										break;
								}
							}

							return GetAcceptRecipientResultForUnknownRecipient(domain, rcptTo, transaction.SenderData);
						// Any address of a PassThrough domain is accepted as long as an external
						// outbound route exists for the domain.
						case DomainTypeEnum.PassThrough:

							if (RoutingManager.Current.GetOutboundRouteConfiguration(mailToAddressData.Domain, RoutingSettingEnum.External, out route, out exactRoute) == true)
							{
								return AcceptRecipientResultEnum.AcceptRecipient;
							}

							return GetAcceptRecipientResultForUnknownRecipient(domain, rcptTo, transaction.SenderData);
					}

					// Reached only for domain types the switch does not return from. The catch-all
					// user is greylisted against the original recipient, and the domain object
					// supplies the honeypot flag; a missing catch-all user gives the
					// unknown-recipient answer.
					if (domain.DomainType == DomainTypeEnum.UseCatchAllMailbox)
					{
						user = _userDirectory.GetUserFromUniqueID(domain.CatchAllMailboxID);

						if (user != null)
						{
							return ConvertGreylistingResult(ShouldGreylist(user, rcptTo, transaction.SenderData), domain);
						}
					}

					return GetAcceptRecipientResultForUnknownRecipient(domain, rcptTo, transaction.SenderData);
				}
				else
				{
					return AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.Honeypot;
				}
			}
		}

		/// <summary>
		/// Starts from UnknownMailbox and adds flags. DictionaryAttackGuard follows the domain
		/// setting. A deprecated address gets GreyList only when the domain greylists. Otherwise
		/// the honeypot manager's greylisting answer adds GreyList, plus Honeypot when the domain
		/// has honeypots; failing that, a honeypot domain adds HoneypotRevokeEmail. With guard,
		/// greylisting and honeypot all on, a non-deprecated address the manager greylists gives
		/// UnknownMailbox | DictionaryAttackGuard | GreyList | Honeypot.
		/// </summary>
		private AcceptRecipientResultEnum GetAcceptRecipientResultForUnknownRecipient(IDomain domain, string originalRecipientEmailAddress, MailFilterSenderData senderData)
		{
			AcceptRecipientResultEnum acceptRecipientResult = AcceptRecipientResultEnum.UnknownMailbox;

			if (domain.GuardAgainstDictionaryAttacks == true)
			{
				acceptRecipientResult |= AcceptRecipientResultEnum.DictionaryAttackGuard;
			}

			if (_honeypotManager.IsEmailAddressDeprecated(originalRecipientEmailAddress) == true)
			{
				if (domain.GreylistingEnabled == true)
				{
					acceptRecipientResult |= AcceptRecipientResultEnum.GreyList;
				}
			}
			else if ((domain.GreylistingEnabled == true) &&
						(_honeypotManager.ShouldGreyList(originalRecipientEmailAddress, senderData) == true))
			{
				if (domain.HoneypotEnabled == true)
				{
					acceptRecipientResult |= AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot;
				}
				else
				{
					acceptRecipientResult |= AcceptRecipientResultEnum.GreyList;
				}
			}
			else if (domain.HoneypotEnabled == true)
			{
				acceptRecipientResult |= AcceptRecipientResultEnum.HoneypotRevokeEmail;
			}

			return acceptRecipientResult;
		}

		/// <summary>
		/// Greylisting is keyed on the user's policy GUID and primary SMTP address; mailTo only
		/// appears in the log entry. When processing is not allowed, or the user or sender data is
		/// null, the mail passes greylisting.
		/// </summary>
		private GreyListingResultEnum ShouldGreylist(IMailGatewayUser user, string mailTo, MailFilterSenderData senderData)
		{
			if ((ProcessingAllowed == true) &&
				(user != null) &&
				(senderData != null))
			{
				GreyListingResultEnum greyListingResult = GreylistingFilter.ShouldGreylistInternal(user.PolicyGUID, user.PrimarySMTPAddress, senderData);

				// Only a newly queued message identifier writes a greylist activity entry.
				if ((greyListingResult == GreyListingResultEnum.AddMessageIdentifierToQueue) &&
					(ActivityLog.Enabled == true))
				{
					ActivityLog.LogActivityEvent(
						EnterpriseActivityTypeEnum.Greylist,
						ActivityStatusEnum.Successful,
						"E-mail sent from " + MailStrategy.ConvertToSMTPAddress(senderData.MailFrom.EmailAddress) + " to " + mailTo + " (user=" + user.Username + ") greylisted");
				}

				return greyListingResult;
			}

			return GreyListingResultEnum.MessagePassThroughGreyList;
		}

		/// <summary>
		/// Returns null when the recipient's domain is not in the domain directory.
		/// </summary>
		private IDomain GetDomainForRecipient(string rcptTo)
		{
			MailStrategy.EmailAddressData mailToAddressData = MailStrategy.SplitEmailAddress(rcptTo);

			return _domainDirectory.GetDomain(mailToAddressData.Domain);
		}

		private AcceptRecipientResultEnum ConvertGreylistingResult(GreyListingResultEnum greyListingResult, string rcptTo)
		{
			return ConvertGreylistingResult(greyListingResult, GetDomainForRecipient(rcptTo));
		}

		/// <summary>
		/// Maps a greylisting answer to RCPT flags; every case includes AcceptRecipient. A null
		/// domain gets the honeypot flags as if the domain had honeypots enabled. For example,
		/// DeferMessage on a domain without honeypots returns AcceptRecipient alone, while
		/// AddMessageIdentifierToQueue on a honeypot domain returns AcceptRecipient | GreyList |
		/// Honeypot.
		/// </summary>
		private static AcceptRecipientResultEnum ConvertGreylistingResult(GreyListingResultEnum greyListingResult, IDomain domain)
		{
			switch (greyListingResult)
			{
				case GreyListingResultEnum.AddMessageIdentifierToQueue:

					if (domain != null)
					{
						if (domain.HoneypotEnabled == true)
						{
							return AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot;
						}
						else
						{
							return AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.GreyList;
						}
					}
					else
					{
						return AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot;
					}

				case GreyListingResultEnum.RejectMessage:
				case GreyListingResultEnum.DeferMessage:

					if (domain != null)
					{
						if (domain.HoneypotEnabled == true)
						{
							return AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.HoneypotRevokeEmail;
						}
						else
						{
							return AcceptRecipientResultEnum.AcceptRecipient;
						}
					}
					else
					{
						return AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.HoneypotRevokeEmail;
					}

				default:
					return AcceptRecipientResultEnum.AcceptRecipient;
			}
		}
	}
}
