/*
 * Declares the administration operations that a client calls through the inter-process client:
 * availability, system and license data, login notices, usergroups, support mail, updates, news
 * and logging. It also takes on the plugin-remoting and quarantine operations of the two
 * interfaces it extends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;

namespace PellaLor.Common.Web.Administration
{
	public interface IAdminInteraction : IPluginRemotingInteraction, IQuarantineManagerInteraction
	{
		#region Service Availability

		bool AvailabilityTest();

		#endregion

		#region System Administration

		string[] GetExternalLicenseText();

		long GetPerformanceValue(byte type);

		ADGroupList GetActiveDirectoryGroups();

		WebServiceSecuritySettingsList GetWebServiceSecuritySettings();

		/// <summary>
		/// Each method description comes back as two strings and an integer; the reload flag is
		/// passed straight through to the implementation.
		/// </summary>
		Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload);

		Dictionary<string, Type> GetWebserviceList();

		List<Pair<string, Guid>> GetPluginList();

		void ClearCache();

		#endregion

		#region License Administration

		/// <summary>
		/// The language requires processMessage to be assigned on every normal return, so callers
		/// can read it whether the key was accepted or not.
		/// </summary>
		bool UseProductKey(License.LicenseKeyTypeEnum type, string licenseKey, int languageLCID, Guid usergroupID,
			out string processMessage);

		LicenseDataList GetLicenseData();
		#endregion

		#region Options

		#region Login content

		/// <summary>
		/// OneWay makes the caller return as soon as the message is sent, so it neither waits for
		/// completion nor sees exceptions thrown by the service.
		/// </summary>
		[OneWay]
		void ForceLogin(Guid usergroupID);

		/// <summary>
		/// This call is also one-way, so a failure while recording the login never reaches the
		/// caller.
		/// </summary>
		[OneWay]
		void UserLoggedIn(Guid usergroupID, Guid uniqueUserID);

		#endregion

		#region Usergroups

		bool UnblockForcefullyBlockedInstallation(string code);

		IUsergroupList GetUsergroups();

		Guid CreateUsergroup(IUsergroup usergroup);

		void DeleteUsergroup(Guid usergroupID);


		void UpdateUsergroup(IUsergroup usergroup);

		bool ValidateUsergroupName(string usergroupName);

		#endregion

		#region Contact

		void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy);

		#endregion

		#region Mail

		void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID);

		void SendTestSpamMail(Guid uniqueUserID);

		/// <summary>
		/// This overload names the recipient by address instead of by a unique user ID.
		/// </summary>
		void SendTestSpamMail(string emailAddress);

		#endregion

		#region Update

		ISettings GetUpdateManagerSettings();

		void SetUpdateManagerSettings(ISettings settings);

		/// <summary>
		/// Both results come back through out parameters, and the method returns nothing.
		/// </summary>
		void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription);

		void InitiateUpdate(Guid productUpdateGUID, bool async);

		UpdateManagerStateEnum GetUpdateManagerState();

		/// <summary>
		/// The boolean result comes with the feed items and the feed's URI, both handed back
		/// through out parameters.
		/// </summary>
		bool GetLatestNews(int languageId, out IRssItemList itemList, out string rssFeedUri);

		#endregion

		#region Logging

		void LogException(Exception ex);
		void LogExceptionMessage(string message);

		#endregion

		#endregion
	}
}
