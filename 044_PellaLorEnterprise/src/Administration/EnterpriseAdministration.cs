/*
 * Exposes the enterprise engine's administration operations over remoting by handing each request
 * to a shared service: the statistics manager, the user directory provider or license provider
 * resolved from ObjectContainer, the policy manager, or the plugin host. Most wrappers catch any
 * exception, log it through LogException, and return null, false, Guid.Empty or nothing, so a
 * remote caller sees a failure as an empty answer. Most policy edits take the policy manager's
 * writer lock and then the policy's own writer lock. They change the live policy, copy it into the
 * stored list with UpdatePolicyInPolicyList, and hand that list back through SetPolicyList.
 * Engine, plugin service, cluster and installation members are left abstract for each concrete
 * subclass.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Processing;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.License;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Enterprise.License;
using PellaLor.Common.Web.Administration.Server;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise.Administration
{
    using Policy = PellaLor.Common.Policy.Policy;

	/// <summary>
	/// The two type parameters are passed on to the statistics manager, the user directory provider
	/// and the notification service, so every singleton this class resolves belongs to the same
	/// directory and user pairing.
	/// </summary>
	public abstract class EnterpriseAdministration<TUserDirectory, TUser> 
		: PellaLor.Common.Web.Administration.Server.ServerAdministrationInterface,
		IEnterpriseAdministration
		where TUserDirectory : IEnterpriseUserDirectory<TUser>
		where TUser : IEnterpriseUser
	{
		#region Protected

		/// <summary>
		/// The remoting name goes to the base unchanged; the class declares no fields, so all state
		/// lives in the singletons it resolves per call.
		/// </summary>
		protected EnterpriseAdministration(string remotingName)
			: base(remotingName)
		{

		}

		/// <summary>
		/// Engine, diagnostics and plugin service members are implemented by each concrete
		/// subclass; this class supplies none of their behaviour.
		/// </summary>
		public abstract ISettings GetEngineSettings();

		public abstract void SetEngineSettings(ISettings settings);

		public abstract IDiagnosticsSettings GetDiagnosticsSettings();

		public abstract void SetDiagnosticsSettings(IDiagnosticsSettings settings);

		public abstract void StartPluginService(Guid moduleGUID);

		public abstract void StopPluginService(Guid moduleGUID);

		public abstract ISettings GetPluginServiceSettings(Guid moduleGUID);

		public abstract void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings);

		/// <summary>
		/// Returns null when the statistics manager throws, so callers must treat null as a failed
		/// query rather than an empty period.
		/// </summary>
		public PeriodStatisticsList GetPeriodPeriodStatistics(
									DateTime startDate, 
									DateTime endDate, 
									Guid usergroupID,
									Guid policyGUID,
									Guid uniqueID,
									MailDirectionEnum mailDirection)
		{
			try
			{
				// The global usergroup constant is swapped for Guid.Empty before the query, so the
				// statistics manager never receives the constant itself; any other usergroup ID
				// passes through unchanged.
				if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					usergroupID = Guid.Empty;
				}

				return StatisticsManager<TUserDirectory, TUser>.Current.GetPeriodStatistics(
														startDate, 
														endDate, 
														usergroupID,
														policyGUID,
														uniqueID,
														mailDirection);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			// Reached only after an exception has been logged.
			return null;
		}

		/// <summary>
		/// Takes policyGuid before usergroupID, the reverse of the order in the period statistics
		/// call above; the arguments are forwarded in this order, so keep it when editing either
		/// method.
		/// </summary>
		public TopMailboxesStatisticsList GetTopMailboxStatistics(
										DateTime startDate, 
										DateTime endDate, 
										Guid policyGuid,
										Guid usergroupID,
										MailDirectionEnum mailDirection,
										ulong numberOfEntries)
		{
			try
			{
				// The same global-to-Guid.Empty swap as in the period statistics query.
				if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					usergroupID = Guid.Empty;
				}

				return StatisticsManager<TUserDirectory, TUser>.Current.GetTopMailboxStatistics(
																startDate, 
																endDate,
																policyGuid, 
																usergroupID,
																mailDirection,
																numberOfEntries);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;		
		}

		/// <summary>
		/// There is no catch here, so any exception from GetStatistics reaches the remote caller
		/// instead of becoming null.
		/// </summary>
		public GlobalCommunityStatisticsContainer GetGlobalCommunityStatistics()
		{
			return GlobalCommunityStatisticsDataHandler.GetStatistics();
		}

		public PluginUserList GetUserList()
		{
			try
			{
				// The user directory provider is resolved on every call rather than kept in a
				// field, and its Current directory answers the request.
				return ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.GetUserList();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public void SetUserList(PluginUserList list)
		{
			try
			{
				// Any exception while storing the list is only logged, so the caller gets no sign
				// that the list was not stored.
				ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.SetUserList(list);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		public void RefreshUserList()
		{
			try
			{
				// Refreshing only clears the directory's cache; nothing is reloaded here.
				ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.ClearCache();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		public LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo loginInfo)
		{
			try
			{
				// A failed or throwing login gives null, which the caller cannot tell apart from a
				// login the directory itself answered with null.
				return ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.Login(loginInfo);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}


		public override LicenseDataList GetLicenseData()
		{
			try
			{
				// The license provider is resolved per call, like the user directory provider.
				return (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.GetLicenseData();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public bool ConvertLicense(LicenseKeyTypeEnum licenseKeyType, int newMailboxLicenseCount, int languageID, Guid usergroupID, out string processMessage)
		{
			try
			{
				// processMessage is assigned by the provider through its out parameter on a normal
				// return.
				return (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.ConvertLicense(licenseKeyType, newMailboxLicenseCount, languageID, out processMessage, Guid.Empty);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			// An out parameter must be assigned on every path, so the exception path sets this
			// literal text and reports false.
			processMessage = "Unknown error occurred";
			return false;
		}

		public LicenseDataList GetLicenseData(Guid usergroupID)
		{
			try
			{
				return (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.GetLicenseData(usergroupID);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}


		public override bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, Guid usergroupID, out string processMessage)
		{
			// Preassigned so the out parameter is definitely assigned if the call throws; a
			// failure here returns false with an empty message, unlike ConvertLicense, which
			// returns text.
			processMessage = String.Empty;

			try
			{
				return (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.UseProductKey(type, licenseKey, languageLCID, out processMessage, usergroupID);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		// one-way as IAdminInteraction declares it (Mono's remoting takes it from the method that runs, and else answers the call)
		[System.Runtime.Remoting.Messaging.OneWay]
		public override void ForceLogin(Guid usergroupID)
		{
			// As a one-way call, the caller receives no reply, so an exception can only be logged
			// here.
			try
			{
				(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.ForceLogin(usergroupID);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// An exception gives false, the same answer as a code the provider rejects.
		/// </summary>
		public override bool UnblockForcefullyBlockedInstallation(string code)
		{
			try
			{
				return (ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true)).Current.UnblockForcefullyBlockedInstallation(code);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		/// <summary>
		/// Supplied by each concrete subclass.
		/// </summary>
		public abstract InstallationDetails GetInstallationDetails();

		// The cluster members of IEnterpriseAdminInteraction, which each edition's administration implements
		// over its own engine (as the SMTP gateway's SMTPServerAdministrationInterface does).
		public abstract ISettings GetClusterConfiguration();

		/// <summary>
		/// Cluster configuration, joining, eviction and restart are all abstract, so this class
		/// adds no cluster logic.
		/// </summary>
		public abstract void SetClusterConfiguration(ISettings configuration);

		public abstract bool AddCurrentInstanceAsClient(String serverAddress, Int32 serverPort);

		public abstract void EvictInstanceFromGrid(Guid clientID);

		public abstract void RestartGrid();
		
		/// <summary>
		/// Delegates straight to the policy manager and takes no lock here, unlike the range and
		/// action edits below.
		/// </summary>
		public void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges, MailDirectionEnum mailDirection)
		{
			try
			{
				PolicyManager.Current.ToggleAdvancedPolicyAction(policyGuid, useAdvancedPolicyActionRanges, mailDirection);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}
		
		/// <summary>
		/// The range is created by the policy manager; the new range's GUID is returned, or
		/// Guid.Empty if it threw.
		/// </summary>
		public Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, uint minSpamScore, uint maxSpamScore, bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid)
		{
			try
			{
				return PolicyManager.Current.CreateNewAdvancedPolicyActionRange(
									policyGuid, 
									policyActionType, 
									mailDirection,
									minSpamScore,
									maxSpamScore,
									copyStandardPolicies,
									copyFromAdvancedPolicyActionRangeGuid
					); 
			}
			catch (Exception ex)
			{
				LogException(ex);

				// Guid.Empty doubles as the failure value, so callers must check for it before
				// using the result as a range ID.
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Holds the policy manager's writer lock across the lookup, the range change and the
		/// write-back of the whole policy list, so no other holder of that lock sees the live
		/// policy and the stored list out of step.
		/// </summary>
		public void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings, MailDirectionEnum mailDirection)
		{
			try
			{
				IPolicy policy;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGuid);
					// An unknown policy GUID makes the call a no-op with nothing logged; a policy
					// that is not the concrete Policy type makes the cast throw, and the catch
					// logs it.
					if (policy != null)
					{
						((Policy)policy).SetPolicyActionRangeSettings(policyActionRangeGuid, type, settings, mailDirection);

						// The changed range is written back into the stored policy list and saved, as the changed settings are
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						// The updated list is handed back while the manager writer lock is still
						// held.
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Locks are taken in the order manager first, then policy, as in the other edit methods;
		/// two methods taking the same pair of locks in opposite orders could each wait on the
		/// other.
		/// </summary>
		public void DeleteAdvancedPolicyActionRange(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
		{
			try
			{
				IPolicy policy;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					// Lookup happens under the manager lock, so the policy cannot be removed
					// between this lookup and the deletion.
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGuid);
					if (policy != null)
					{
						// Locking inner sync root, to ensure that updated settings are not changed
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.WriterLock))
						{
							((Policy)policy).DeletePolicyActionRange(policyActionRangeGuid, type, mailDirection);
						}

						// The deletion is written back into the stored policy list and saved, as the changed settings are
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						// The policy's own lock is already released here, but the manager writer
						// lock is still held while the list is written back.
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Rebuilds a direction's filter list in the order given by module GUIDs. Example: filters
		/// A, B, C with order C, A, B become C, A, B. A GUID matching no filter is skipped, so
		/// order A, B, X yields A, B and drops C. A repeated GUID is added twice, so A, A, B yields
		/// A, A, B.
		/// </summary>
		public void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder, MailDirectionEnum mailDirection)
		{
			try
			{
				IPolicy policy;
				List<IMailFilter> filters;

				// The policy is looked up without the manager lock; only the policy's own writer
				// lock guards the reorder.
				policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGuid);
				if (policy != null)
				{
					using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																	policy.SyncRoot,
																	ReaderWriterLockTypeEnum.WriterLock))
					{
						// The order must list exactly as many GUIDs as the policy has filters for
						// that direction; any other length leaves the filters untouched and
						// nothing is written back.
						if (mailFilterOrder.Length != policy.GetFilters(mailDirection).Count)
						{
							// Returning inside the using block still releases the policy lock.
							return;
						}

						// Reordering filters
						filters = new List<IMailFilter>(policy.GetFilters(mailDirection).Count);

						// For each requested GUID, a linear search over the current filters takes
						// the first filter with that ModuleGUID, so the loop costs about n squared
						// comparisons for n filters.
						for (int i = 0; i != mailFilterOrder.Length; i++)
						{
							Guid currentFilterGuid = mailFilterOrder[i];

							// Find filter with the filter guid, and sort them into the list

							for (int j = 0; j != policy.GetFilters(mailDirection).Count; j++)
							{
								if (policy.GetFilters(mailDirection)[j].ModuleGUID == currentFilterGuid)
								{
									filters.Add(policy.GetFilters(mailDirection)[j]);
									break;
								}
							}
						}

						// The list returned by GetFilters is cleared and refilled in place with
						// the new order.
						policy.GetFilters(mailDirection).Clear();
						policy.GetFilters(mailDirection).AddRange(filters);

						// The reordered policy is copied into the stored list and handed back
						// while the policy lock is still held.
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as PellaLor.Common.Policy.Policy).UpdatePolicyInPolicyList(policyConfig);
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		public PolicySettingsListEx GetPolicyList()
		{
			try
			{
				// Reads the list without taking the manager lock here.
				return PellaLor.Common.Policy.PolicyManager.Current.GetPolicyList();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public void SetPolicyList(PolicySettingsListEx list)
		{
			try
			{
				// Replaces the stored list in one call; unlike the edit methods, it takes no lock
				// here.
				PellaLor.Common.Policy.PolicyManager.Current.SetPolicyList(list);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Guid.Empty as the range GUID selects the standard action rather than an advanced range.
		/// </summary>
		public ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection)
		{
			return GetAdvancedPolicyActionSettings(policyGUID, policyActionGUID, Guid.Empty, policyActionType, mailDirection);
		}

		/// <summary>
		/// Takes reader locks on the manager and then on the policy, so readers can run together
		/// while writers are excluded.
		/// </summary>
		public ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection)
		{
			ISettings settings = null;

			try
			{
				IPolicy policy;
				IPolicyAction action;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.ReaderLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking policy sync root - 
						// This way noone may change the settings while they are being read
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.ReaderLock))
						{
							// A Guid.Empty range GUID looks up the standard action; any other
							// value looks up the action inside that advanced range.
							action = policyActionRangeGuid.Equals(Guid.Empty) ? 
									policy.GetPolicyAction(policyActionGUID, policyActionType, mailDirection) :
									policy.GetAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, mailDirection);
							
							if (action != null)
							{
								settings = action.GetSettings();
							}
							else
							{
								// When no action is configured, default settings for that action
								// type are returned instead of null.
								settings = (policy as Policy).CreateDefaultPolicyActionSettings(policyActionGUID, policyActionType);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			// Still null if the policy GUID is unknown or an exception was logged.
			return settings;
		}

		public void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, IPolicyActionSettings settings)
		{
			// Same convention as the getter: Guid.Empty routes to the standard action.
			SetAdvancedPolicyActionSettings(policyGUID, policyActionGUID, Guid.Empty, policyActionType, mailDirection, settings);
		}

		/// <summary>
		/// Works as an upsert: a missing action is added to the policy first and then given the
		/// settings.
		/// </summary>
		public void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, MailDirectionEnum mailDirection, IPolicyActionSettings settings)
		{
			try
			{
				IPolicy policy;
				IPolicyAction action;
				IPolicyAction advancedAction;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking inner sync root, to ensure that updated settings are not changed
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.WriterLock))
						{

							// Guid.Empty means the standard action list; any other GUID names an
							// advanced range.
							if (policyActionRangeGuid.Equals(Guid.Empty))
							{
								action = policy.GetPolicyAction(policyActionGUID, policyActionType, mailDirection);
								if (action == null)
								{
									// If adding also returns null, the settings are dropped, but
									// the policy list is still written back below.
									action = (policy as Policy).AddPolicyAction(policyActionGUID, policyActionType, mailDirection);
								}

								if (action != null)
								{
									action.SetSettings(settings);
								}
							}
							else
							{
								advancedAction = policy.GetAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, mailDirection);
								if (advancedAction == null)
								{
									// Same add-if-missing rule for an action inside an advanced
									// range.
									advancedAction = (policy as Policy).AddAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, mailDirection);
								}

								if (advancedAction != null)
								{
									advancedAction.SetSettings(settings);
								}
							}
						}

						// The changed settings are written back into the stored policy list and saved, as the filter order is
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						// The write-back happens after the inner lock is released but while the
						// manager lock is held.
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}

			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		public Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID)
		{
			try
			{
				// The new policy's GUID is returned; Guid.Empty reports a failure.
				return PellaLor.Common.Policy.PolicyManager.Current.CreateNewPolicy(policyName, usergroupID, copySettingsFromPolicyGUID);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return Guid.Empty;
		}

		public void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
		{
			// Deleting with Guid.Empty as the range removes the standard action.
			DeleteAdvancedPolicyAction(policyGUID, policyActionGUID, Guid.Empty, type, mailDirection);
		}

		public void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum type, MailDirectionEnum mailDirection)
		{
			try
			{

				IPolicy policy;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking inner sync root, to ensure that updated settings are not changed
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.WriterLock))
						{
							// Picks the standard or the advanced deletion by whether a range GUID
							// was given.
							if (policyActionRangeGuid.Equals(Guid.Empty))
							{
								(policy as Policy).DeletePolicyAction(policyActionGUID, type, mailDirection);
							}
							else
							{
								(policy as Policy).DeleteAdvancedPolicyAction(policyActionGUID, type, policyActionRangeGuid, mailDirection);
							}
						}

						// The deletion is written back into the stored policy list and saved, as the changed settings are
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						// The deletion is saved through the same write-back used by every edit.
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Removes a filter for one direction under both writer locks, then writes the policy list
		/// back.
		/// </summary>
		public void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID, MailDirectionEnum mailDirection)
		{
			try
			{
				IPolicy policy;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking inner sync root, to ensure that updated settings are not changed
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.WriterLock))
						{
							(policy as Policy).DeleteMailFilter(mailFilterGUID, mailDirection);
						}

						// The deletion is written back into the stored policy list and saved, as the changed settings are
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// After a successful deletion, each user assigned to the deleted policy is moved to the
		/// default policy of that user's own usergroup. Example: users U1 in group G1 and U2 in
		/// group G2, with D1 as G1's default and no default in G2; the submitted list holds only a
		/// clone of U1 with PolicyGUID set to D1, and U2 is not included.
		/// </summary>
		public void DeletePolicy(Guid policyGUID, Guid usergroupID)
		{
			try
			{
				// User reassignment happens only when the policy manager reports that the deletion
				// succeeded.
				if (PellaLor.Common.Policy.PolicyManager.Current.DeletePolicy(policyGUID, usergroupID))
				{
					// Setting all mailboxes, using the deleted policy, to default policy
					PolicySettingsListEx policies = PellaLor.Common.Policy.PolicyManager.Current.GetPolicyList();

					// Tracks whether any user was reassigned, so SetUserList is not called with an
					// empty list.
					bool hasBeenModified = false;

					PluginUserList userList = new PluginUserList();

					foreach (IEnterpriseUser user in ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.GetUserList().GetPolicyUsers(policyGUID))
					{
						foreach (PolicySettings policy in policies.Policies)
						{
							if (policy.IsDefault && policy.UsergroupID == user.UsergroupID)
							{
								// Found policy to default to
								IEnterpriseUser newUser = (user.Clone() as IEnterpriseUser);

								newUser.PolicyGUID = policy.PolicyGuid;
								userList.Add(newUser);

								hasBeenModified = true;

								// The first default policy found for the user's usergroup wins.
								break;
							}
						}
					}

					if (hasBeenModified)
					{
						ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.SetUserList(userList);
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Gets plugin settings for a mail filter.
		/// </summary>
		/// <param name="filterGUID">GUID of mail filter.</param>
		/// <param name="mailDirection">Mail direction of the mail filter</param>
		/// <returns>Plugin settings for mail filter (MailFilterSettings).</returns>
		public IMailFilterSettings GetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection)
		{
			// Stays null if the policy GUID is unknown or an exception is logged.
			IMailFilterSettings settings = null;

			try
			{
				IPolicy policy;
				IMailFilter filter;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.ReaderLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking policy sync root
						// This way noone may change the settings while they are being read
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.ReaderLock))
						{
							// Reads under both reader locks.
							filter = policy.GetMailFilter(filterGUID, mailDirection);
							if (filter != null)
							{
								settings = filter.GetSettings();
							}
							else
							{
								// A filter not configured in the policy yields default settings
								// rather than null.
								settings = (policy as Policy).CreateDefaultMailFilterSettings(filterGUID);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return settings;
		}


		/// <summary>
		/// Upserts a filter's settings for one direction, writes the policy list back, and then
		/// clears the processing result cache for that filter.
		/// </summary>
		public void SetFilterSettings(Guid policyGUID, Guid filterGUID, MailDirectionEnum mailDirection, IMailFilterSettings settings)
		{
			try
			{
				IPolicy policy;
				IMailFilter filter;

				using (ReaderWriterLockManager policyManagerLockSentry = new ReaderWriterLockManager(
																PellaLor.Common.Policy.PolicyManager.Current.SyncRoot,
																ReaderWriterLockTypeEnum.WriterLock))
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(policyGUID);
					if (policy != null)
					{
						// Locking inner sync root, to ensure that updated settings are not changed
						using (ReaderWriterLockManager policyLockSentry = new ReaderWriterLockManager(
																		policy.SyncRoot,
																		ReaderWriterLockTypeEnum.WriterLock))
						{

							filter = policy.GetMailFilter(filterGUID, mailDirection);
							if (filter == null)
							{
								// A missing filter is added to the policy before its settings are
								// applied.
								filter = (policy as Policy).AddMailFilter(filterGUID, mailDirection);
							}

							if (filter != null)
							{
								filter.SetSettings(settings);
							}
						}

						// The changed settings are written back into the stored policy list and saved, as the filter order is
						PolicySettingsListEx policyConfig = PolicyManager.Current.GetPolicyList();
						(policy as Policy).UpdatePolicyInPolicyList(policyConfig);
						// The list is handed back while the manager writer lock is held.
						PolicyManager.Current.SetPolicyList(policyConfig);
					}
				}

				// Runs after both locks are released and even when the policy GUID was not found.
				ProcessingResultCache cache = ObjectContainer.ResolveSingleton<ProcessingResultCache>(true);
				if (cache != null)
				{
					// Cleared by filter GUID only, whichever policy was changed.
					cache.ClearCache(filterGUID);
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}


		/// <summary>
		/// Gets user settings for a mail filter.
		/// </summary>
		/// <param name="uniqueUserID">Unique ID of user.</param>
		/// <param name="filterGUID">GUID of mail filter.</param>
		/// <returns>User settings for mail filter (MailFilterUserSettings).</returns>
		public IMailFilterUserSettings GetFilterUserSettings(Guid uniqueUserID, Guid filterGUID)
		{
			// There is no catch in the user settings methods, so exceptions from the plugin host
			// or the map reach the remote caller.
			MailFilterUserSettingsMap map = (PluginHost.Current.GetMailFilterUserSettings(uniqueUserID) as MailFilterUserSettingsMap);
			// Looked up by filter GUID in the per-user map.
			IMailFilterUserSettings settings = map.GetMailFilterUserSettings(filterGUID);
					
			return settings;
		}


		/// <summary>
		/// Sets user settings for a mail filter.
		/// </summary>
		/// <param name="uniqueUserID">Unique ID of user.</param>
		/// <param name="filterGUID">GUID of mail filter.</param>
		/// <param name="settings">User settings for mail filter (MailFilterUserSettings).</param>
		public void SetFilterUserSettings(Guid uniqueUserID, Guid filterGUID, IMailFilterUserSettings settings)
		{
			// Reads the user's whole settings map, changes one entry, and stores the map back only
			// if it changed.
			MailFilterUserSettingsMap map = PluginHost.Current.GetMailFilterUserSettings(uniqueUserID);
			
			map.SetMailFilterUserSettings(filterGUID, settings);

			// The map is stored and listeners are told only when the map reports HasBeenModified,
			// so an unchanged map causes no write and no event.
			if (map.HasBeenModified)
			{
				PluginHost.Current.SetMailFilterUserSettings(uniqueUserID, map);
				// The event carries the user's unique ID, so listeners know whose settings map
				// changed.
				SolutionEventPool.Current.FireEvent("MAILFILTERUSERSETTINGSMAPUPDATED", new PellaLor.Common.ObjectEventArgs(uniqueUserID));
			}
		}

		public void DeleteFilterUserSettings(Guid uniqueUserID, Guid filterGUID)
		{
			MailFilterUserSettingsMap map = (PluginHost.Current.GetMailFilterUserSettings(uniqueUserID) as MailFilterUserSettingsMap);

			// Same read, change and store cycle as the setter, removing one filter's entry
			// instead.
			map.DeleteMailFilterUserSettings(filterGUID);

			if (map.HasBeenModified)
			{
				PluginHost.Current.SetMailFilterUserSettings(uniqueUserID, map);
				// Same event as the setter, so listeners need not tell a change from a deletion.
				SolutionEventPool.Current.FireEvent("MAILFILTERUSERSETTINGSMAPUPDATED", new PellaLor.Common.ObjectEventArgs(uniqueUserID));
			}
		}

		/// <summary>
		/// Tests connectivity to the PellaLor administration service.
		/// Is used by PellaLor Web Admin to test connectivity and to easily verify that remoting 
		/// and server is operational.
		/// </summary>
		/// <returns>true = Connectivty is OK, false = Connection test failed.</returns>
		public bool TestAdministrationConnection()
		{
			// Always true; a caller that gets any answer has proven that the remoting round trip
			// works.
			return true;
		}


		/// <summary>
		/// Gets public encryption key for use with web administration.
		/// </summary>
		/// <returns>Encryption key.</returns>
		public byte[][] GetPublicKey()
		{
			try
			{
                // Only the public exponent and modulus are sent; no private RSA parameters leave
                // this method.
                System.Security.Cryptography.RSAParameters publicKey = PellaLor.Common.Security.Cryptography.PublicKey;
                // The callers depend on the position of each part: the exponent is at index 0 and
                // the modulus at index 1.
                byte[][] key = new byte[2][];
                key[0] = publicKey.Exponent;
                key[1] = publicKey.Modulus;
                return key;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public override object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
		{
			try
			{
				// Forwards the call by method name to the named module of the policy; null is both
				// the failure value and a possible method result.
				return PellaLor.Common.Policy.PolicyManager.Current.PolicyPluginMethodInvocation(policyGUID, moduleGUID, mailDirection, methodName, parameters);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public override PluginUserList GetPluginUserList(Guid usergroupID)
		{
			try
			{
				// Read through the plugin host rather than the enterprise user directory provider
				// used by GetUserList.
				return PluginHost.Current.GetUserList(usergroupID);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public override IPluginUsergroupList GetPluginUsergroupList()
		{
			try
			{
				// If the host is not an IEnterprisePluginHost, the as-cast yields null, the
				// property access throws, and the catch returns null.
				return (PluginHost.Current as PellaLor.Enterprise.Plugin.v1.Server.IEnterprisePluginHost).UsergroupList;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public void SetUserDirectoryType(UserDirectoryTypeEnum type)
		{
			try
			{
				// Called on the provider itself rather than on its Current directory.
				ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).SetUserDirectoryType(type);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		public IEnterpriseUserDirectorySettings GetUserDirectorySettings()
		{
			try
			{
				// Returns the settings provider's Current value; the setter below replaces it by
				// assignment.
				return ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public void SetUserDirectorySettings(IEnterpriseUserDirectorySettings settings)
		{
			try
			{
				ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true).Current = settings;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}


		public void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups)
		{
			try
			{
				// The update is carried out entirely by the current directory; failures are only
				// logged.
				ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.UpdateUserListBasedOnCriteria(usergroupID, includeUsersInOtherUsergroups);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}


		public NotificationList GetNotificationList()
		{
			try
			{
				// Reached through plugin method invocation by the notification service's module
				// GUID and method name; a result of any other type becomes null through the
				// as-cast.
				return PluginMethodInvocation(
								NotificationManagerService<TUserDirectory, TUser>.MODULE_GUID,
								"GetNotificationList",
								null,
								true) as NotificationList;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}

		public void SetNotificationList(NotificationList list)
		{
			try
			{
				// The list travels as the single element of the argument array; the return value
				// is ignored.
				PluginMethodInvocation(
									NotificationManagerService<TUserDirectory, TUser>.MODULE_GUID,
									"SetNotificationList",
									new object[] {list}, false);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

        /// <summary>
        /// Each concrete subclass decides how the service is restarted.
        /// </summary>
        public abstract void RestartService();

		/// <summary>
		/// Answers only from the update entry cache; on a cache miss or an error, a new empty list
		/// is returned instead of null.
		/// </summary>
		public WindowsUpdateEntryList GetWindowsUpdates(int languageID)
		{
			WindowsUpdateEntryList updateList;
			WindowsUpdateEntryCache updateCache;

			try
			{
				updateCache = ObjectContainer.ResolveSingleton<WindowsUpdateEntryCache>(true);

				// TryGet reports a miss through its return value, so a miss falls through to the
				// empty list.
				if (updateCache.TryGet(out updateList))
				{
					return updateList;
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			// Return an empty list
			return new WindowsUpdateEntryList(0);
		}

		/// <summary>
		/// Gets IQuarantineManagerInteraction interface.
		/// </summary>
		/// <returns>IQuarantineManagerInteraction interface.</returns>
		protected override IQuarantineManagerInteraction GetQuarantineManager(Guid uniqueUserID, MailDirectionEnum mailDirection)
		{
			// Resolves the quarantine manager for a user in three steps: the user from the unique
			// ID, the user's policy from PolicyGUID, then the policy's quarantine action for the
			// direction. An unknown user, an unknown policy or an exception all give null.
			TUser user;
			IPolicy policy;
			IQuarantineManagerInteraction quarantineManager;

			try
			{
				user = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUser>>(true).Current.GetUserFromUniqueID(uniqueUserID);
				if (user != null)
				{
					policy = PellaLor.Common.Policy.PolicyManager.Current.GetPolicy(user.PolicyGUID);
					if (policy != null)
					{
						// Hands over to the static overload that searches the policy's block
						// actions.
						quarantineManager = GetQuarantineManager(policy, mailDirection);
						return quarantineManager;
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return null;
		}


		/// <summary>
		/// Gets IQuarantineManagerInteraction interface.
		/// </summary>
		/// <param name="policy">Policy</param>
		/// <returns>IQuarantineManagerInteraction interface.</returns>
		private static IQuarantineManagerInteraction GetQuarantineManager(IPolicy policy, MailDirectionEnum mailDirection)
		{
			// Standard policy
			if (policy.GetUseAdvancedBlockActionList(mailDirection) == false)
			{
				// In standard mode, the first block action that implements
				// IQuarantineManagerPolicyAction is chosen; the predicate only tests the type, and
				// the result is cast again after Find.
				IQuarantineManagerPolicyAction action = policy.GetBlockActions(mailDirection).Find(
																							(IPolicyAction pa) =>
																								{
																									IQuarantineManagerPolicyAction qpa =
																										pa as IQuarantineManagerPolicyAction;

																									return qpa != null;
																								}) as IQuarantineManagerPolicyAction;

				// A standard policy with no quarantine action among its block actions has no
				// quarantine manager.
				if (action == null)
				{
					return null;
				}

				return action.GetQuarantineManager();
			}

			// Advanced policy
			foreach (PolicyActionRangeList range in policy.GetAdvancedBlockActions(mailDirection))
			{
				// In advanced mode, ranges are searched in list order and actions in each range's
				// order; the first quarantine action found wins. Example: ranges R1 with no
				// quarantine action and R2 with a quarantine action followed by another action
				// yield R2's quarantine action.
				foreach (IPolicyAction action in range.PolicyActionList)
				{
					IQuarantineManagerPolicyAction qpa = action as IQuarantineManagerPolicyAction;

					if (qpa != null)
					{
						return qpa.GetQuarantineManager();
					}
				}
			}

			// Reached only in advanced mode when no range holds a quarantine action.
			return null;
		}
		#endregion
	}
}
