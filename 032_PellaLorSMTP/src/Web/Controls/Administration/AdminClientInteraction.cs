/*
 * Declares the administration contract for the SMTP server, as two interfaces in one namespace.
 * IAdminInteraction merges five base contracts and adds grouped operations for routing, users and
 * domains, policies and their actions, mail filters, plugin services, statistics, engine,
 * diagnostics and cluster settings, notifications, usergroups, licensing, activity logging and
 * queue control. Most settings groups come as a matching Get and Set pair, so a client can read a
 * settings object, change it and write it back. Identifiers returned by the create methods are the
 * keys that the later calls take.
 */
using System;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web;
using PellaLor.Common.Resources;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.License;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.Web.Controls.Administration
{
	/// <summary>
	/// The common IAdminInteraction base has the same simple name as this interface, so it and the
	/// local IHostedAdminInteraction are written fully qualified. Any implementer must therefore
	/// also provide the two hosted trial methods declared below.
	/// </summary>
	public interface IAdminInteraction : IPluginRemotingInteraction, PellaLor.Common.Web.Controls.Administration.IAdminInteraction, PellaLor.Common.Plugin.v1.IPluginRemoting, PellaLor.SMTP.Web.Controls.Administration.IHostedAdminInteraction, PellaLor.Common.Platform.IPC.Client.IIPCClientInteractionObject
	{
		bool TestAdministrationConnection();
		InstallationDetailsEx GetInstallationDetails();
		/// <summary>
		/// Returns a jagged array, so the result is a list of separate byte arrays rather than one
		/// block.
		/// </summary>
		byte[][] GetPublicKey();

		ISettings GetRoutingList();
		void SetRoutingList(ISettings settings);
		/// <summary>
		/// The port is a UInt16, so the type itself limits it to 0 through 65535.
		/// </summary>
		bool CheckRoutingAddress(string address, UInt16 port);
		bool CheckRouting(Guid uniqueID);
		string[] GetServerIPAddresses();
		object[] GetRoutingDomainErrors();
		void CheckOutboundRoutings();

		PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList GetUserList();
		void SetUserList(PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList list);
		/// <summary>
		/// Each check takes a user identifier that is passed alongside the values being checked, as
		/// a separate argument.
		/// </summary>
		bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck);
		string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck);
		bool ValidateUsername(string username, Guid excludeUserIDInCheck);
		void SetUserDirectoryType(UserDirectoryTypeEnum type);
		ISettings GetUserDirectorySettings();
		void SetUserDirectorySettings(ISettings settings);
		void UpdateUserListBasedOnCriteria(Guid usergroupID);
		void RegenerateAndSendPassword(Guid uniqueUserID);
		IDomainDirectory GetDomainDirectory();
		void AddDomain(IDomain domain);
		void UpdateDomain(IDomain domain);
		void DeleteDomain(IDomain domain);

		PolicySettingsListEx GetPolicyList();
		void SetPolicyList(PolicySettingsListEx list);
		/// <summary>
		/// A standard policy action is addressed by the policy GUID, the action GUID and the action
		/// type together. The advanced variants add the identifier of a spam-score range.
		/// </summary>
		PellaLor.Common.Plugin.v1.ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum policyActionType);
		PellaLor.Common.Plugin.v1.ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
			PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum policyActionType);
		void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum policyActionType, PellaLor.Common.Plugin.v1.ISettings settings);
		void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
			PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum policyActionType,
			PellaLor.Common.Plugin.v1.ISettings settings);
		void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum type);
		void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid,
			PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum type);
		/// <summary>
		/// Both score bounds are unsigned, so neither can be negative. The returned GUID is the
		/// policyActionRangeGuid that the advanced get, set and delete calls and
		/// SetPolicyActionRangeSettings expect.
		/// </summary>
		Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum policyActionType, uint minSpamScore, uint maxSpamScore,
									  bool copyStandardPolicies,
									  Guid copyFromAdvancedPolicyActionRangeGuid
									  );
		/// <summary>
		/// Ranges are addressed by policy, range and action type, with no action GUID, unlike the
		/// single-action calls above.
		/// </summary>
		void DeleteAdvancedPolicyActionRange(Guid policyGuid, Guid policyActionRangeGuid, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum type);
		void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum type, PolicyActionListRangeSettings settings);
		void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges);

		PellaLor.Common.Plugin.v1.ISettings GetFilterSettings(Guid policyGUID, Guid filterGUID);
		void SetFilterSettings(Guid policyGUID, Guid filterGUID, PellaLor.Common.Plugin.v1.ISettings settings);
		void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID);

		/// <summary>
		/// The returned GUID is the policyGUID taken by the filter, policy action and mail filter
		/// order calls. DeletePolicy needs the same usergroup identifier that was given at
		/// creation.
		/// </summary>
		Guid CreateNewPolicy(string policyName, Guid usergroupID, Guid copySettingsFromPolicyGUID);
		void DeletePolicy(Guid policyGUID, Guid usergroupID);
		/// <summary>
		/// The filter order is passed as a GUID array, so the position of each identifier in the
		/// array carries the sequence.
		/// </summary>
		void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder);

		void StartPluginService(Guid moduleGUID);
		void StopPluginService(Guid moduleGUID);
		PellaLor.Common.Plugin.v1.ISettings GetPluginServiceSettings(Guid moduleGUID);
		void SetPluginServiceSettings(Guid moduleGUID, PellaLor.Common.Plugin.v1.ISettings settings);

		/// <summary>
		/// Both statistics calls take a start and end date plus a usergroup. The top-mailbox call
		/// also takes an unsigned count of entries.
		/// </summary>
		PellaLor.Common.Data.Schemas.PeriodStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid uniqueID);
		PellaLor.Common.Data.Schemas.TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, ulong numberOfEntries);

		ISettings GetEngineSettings();
		void SetEngineSettings(ISettings settings);
		void RestartService();

		IDiagnosticsSettings GetDiagnosticsSettings();
		void SetDiagnosticsSettings(IDiagnosticsSettings settings);

		LogonUserInformationEx Login(LogonUserInformationEx loginInfo);

		/// <summary>
		/// Unlike CheckRoutingAddress, the port here is an int, so the type does not bound it.
		/// </summary>
		bool AddCurrentInstanceAsClient(string serverAddress, int serverPort);
		ISettings GetClusterConfiguration();
		void SetClusterConfiguration(ISettings configuration);
		void EvictInstanceFromGrid(Guid clientID);
		void RestartGrid();

		NotificationListEx GetNotificationList();
		void SetNotificationList(NotificationListEx list);

		/// <summary>
		/// Returns the identifier that LoginUsergroup and GetLicenseData take as usergroupID.
		/// </summary>
		Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data);
		void LoginUsergroup(Guid usergroupID, Guid mailboxID);
		LicenseDataList GetLicenseData(Guid usergroupID);

		void LogActivity(int logType, string logMessage);

		/// <summary>
		/// The outbound and inbound queues each have their own pause and resume pair.
		/// </summary>
		void PauseOutboundQueue();
		void ResumeOutboundQueue();
		void PauseInboundQueue();
		void ResumeInboundQueue();
	}

	/// <summary>
	/// Hosted trial operations that IAdminInteraction pulls in through inheritance.
	/// </summary>
	public interface IHostedAdminInteraction
	{
		/// <summary>
		/// Both calls take their input as a single query string and return untyped object arrays,
		/// so callers must know the element types.
		/// </summary>
		object[] CreateHostedTrialSolution(string querystring);
		object[] ValidateTrialSolutionDataForCreation(string querystring);
	}
}
