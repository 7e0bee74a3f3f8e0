using System;
using System.Collections.Specialized;
using System.Data;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Exchange
{
	/// <summary>
	/// Because this extends IOWAInteraction, any administration object must also answer the webmail
	/// calls.
	/// </summary>
	public interface IAdminInteraction : IOWAInteraction
	{

		bool TestAdministrationConnection();
		
		InstallationDetailsEx GetInstallationDetails();
		void SetInstallationDetails(InstallationDetailsEx dsValue);

		void RemoveGhostRegistrations(DataSet dsGhostRegistrations);

		void SetPreventionUseState(int newState);
		
		string[] GetDomains(); 
		
		void SetDefaultDomain(string domain);

		string GetDefaultDomain();

		UserListEx GetUserList(int page, int pageSize, string searchString, string sortString);
		/// <summary>
		/// Fetches all Users in the active directory
		/// </summary>
		UserListEx GetUserList();
		
		/// <summary>
		/// Gets the collection of users to register for this product
		/// </summary>
		void SetUserList(UserListEx values);


        bool GetDefaultMailboxEnabled();
        void SetDefaultMailboxEnabled(bool value);

        bool SendTestMail(string uniqueUserID);

		ProductKeys GetProductKeys();
		
		/// <summary>
		/// Adds a mailbox type product key to the current known product keys.
		/// </summary>
		string AddProductKey(string newProductKey, int productKeyType);

		DataSet GetRuntimeLog();

		ACTIVITY_TYPE GetActivityLogSettings();
		void SetActivityLogSettings(ACTIVITY_TYPE value);

		DataSet GetActivityLog(DateTime date);
		DataSet GetActivityLogFileList();

		/// <summary>
		/// Both settings come back through out parameters, so both are assigned whenever the call
		/// returns normally.
		/// </summary>
		void GetErrorLogSettings(
			out EXCEPTION_LOG_TYPE type, 
			out EXCEPTION_LOG_LEVEL level);

		void SetErrorLogSettings(EXCEPTION_LOG_TYPE type, 
			EXCEPTION_LOG_LEVEL level);
			
		DataSet GetErrorLog(DateTime date);
		DataSet GetErrorLogFileList();

		EXCEPTION_LOG_LEVEL GetErrorLevel();
		void SetErrorLevel(EXCEPTION_LOG_LEVEL value);

		DataSet GetCoreLogSettings();
		void SetCoreLogSettings(DataSet ds);

		DataSet GetCoreLog(DateTime date);
		DataSet GetCoreLogFileList();

		// Statistics 
		PeriodicalStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate , int userGroupID);
		/// <summary>
		/// User and group statistics take no user group ID, unlike the global statistics, which are
		/// scoped per group.
		/// </summary>
		PeriodicalStatisticsEx GetUserPeriodStatistics(string userIdentifier, DateTime startDate, DateTime endDate);
		PeriodicalStatisticsEx GetGroupPeriodStatistics(string groupIdentifier, DateTime startDate, DateTime endDate);
		TopListsEx GetTopLists(int count , int userGroupID);
		/// <summary>
		/// This clears only global statistics for one group; user and group statistics have their
		/// own clear methods below.
		/// </summary>
		void ClearGlobalStatistics(int userGroupID);
		void ClearUserStatistics(string userIdentifier);
		void ClearGroupStatistics(string groupIdentifier);
		
		/// <summary>
		/// The configuration travels in the same PeriodicalStatisticsEx type that carries the
		/// statistics data.
		/// </summary>
		PeriodicalStatisticsEx GetStatisticsConfiguration(int userGroupID);
		void SetStatisticsConfiguration(PeriodicalStatisticsEx config, int userGroupID);
	
		DataSet GetFilterSettings(string filterGUID, int userGroupID);
		void SetFilterSettings(string filterGUID, int userGroupID, DataSet value);

		/// <summary>
		/// GUIDs are given in the wanted order; unlike the filter settings calls, this takes no
		/// user group ID.
		/// </summary>
		void SetFilterOrdering(string[] filterGUIDs);

		DataSet GetPostProcessing(int userGroupID);
		void SetPostProcessing(DataSet value, int userGroupID);


		// User settings
		DataSet GetUserSettings(string userUniqueId);

		/// <summary>
		/// There are two ways to save: a DataSet covering several filters, or the name-value pairs
		/// of one filter.
		/// </summary>
		void SetUserSettings(string userUniqueID, DataSet userFilterSettings);

		void SetUserSettings(string userUniqueID, string filterGUID, StringDictionary userFilterSettings);

		// Reseller info
		void AssignPartnerInfo(string resellerEmail, string consultantName, string consultantEmail);
		void UnAssignPartnerInfo();

		// Rescan options
		DataSet GetRescanOptions();
		void SetRescanOptions(DataSet options);

		// Public Folders
		DataSet GetPublicFoldersOptions();
		void SetPublicFoldersOptions(DataSet options);

		// MailServer options
		DataSet GetMailServerSettings();
		void SetMailServerSettings(DataSet pNewSettings);

		string MailServerRescanStatus();

		void MailServerStartRescan();
		/// <summary>
		/// This overload takes user IDs and a doScanAll flag, choosing between those users and
		/// everyone.
		/// </summary>
		void MailServerStartRescan(string[] userIDs, bool doScanAll);

		DataSet GetSinkRegistrations();

		// User directory settings
		DataSet GetUserDirectorySettings();
		void SetUserDirectorySettings(DataSet ds);

		// DataManager settings
		DataSet GetDataManagerSettings();
		void SetDataManagerSettings(DataSet pDataManagerSettings);


		// DataProvider settings
		DataSet GetDataProviderSettings(string pDataProviderGuid);
		void SetDataProviderSettings(string pDataProviderGuid, DataSet pSettings);

		// PellaLor original settings
		DataSet GetEngineSettings();
		void SetEngineSettings(DataSet pNewSettings);


		void RestartService();


		// Update settings
		DataSet GetUpdateSettings();
		void SetUpdateSettings(DataSet newSettings);

		/// <summary>
		/// This is named CheckForUpdate here but CheckForUpdates on IUpdater, with the same
		/// arguments.
		/// </summary>
		DataSet CheckForUpdate(UpdateProductTypeEnum updateProductType, int languageLCID);
		void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async);

		void RemoveOWA();

		string GetUpdateStatus();


		void ConfigureCOM();
		void InstallOWA();

		/// <summary>
		/// Check if username, password and domain correct by logging on to exchange
		/// </summary>
		/// <returns>true if correct credentials, false if incorrect</returns>
		bool ValidateCredentials(DataSet userAccountInfo, bool encrypted);

		/// <summary>
		/// Gets the groups that is stored in the database.
		/// </summary>
		ADGroupList GetActiveDirectoryGroups();
		void SetActiveDirectoryGroups(ADGroupList groups);


		/// <summary>
		/// Get the user account info stored in the database
		/// </summary>
		DataSet GetUserAccountInfo(string symmetricPasswordstring);
		/// <summary>
		/// encrypted states whether the DataSet values are already encrypted; the getter instead
		/// needs a symmetric password.
		/// </summary>
		string SetUserAccountInfo(DataSet userAccountInfo, bool encrypted);


		// Misc. methods
		string[] GetPublicKey();

		/// <summary>
		/// This method gets the administration status based om the username (Unique Identifier) of a user, using the web service interface
		/// </summary>
		Web.ADMINISTRATION_STATUS GetWebAdministrationStatus(string username);

		/// <summary>
		/// Authenticates the user beeing logged on.
		/// </summary>
		LogonUserInformation LogonUser(DataSet userAccountInfo, bool encrypted);


		// Notification settings

		NotificationList GetNotificationSettings();
		void SetNotificationSettings(NotificationList notificationList);

		/// <summary>
		/// This matches ICaching.ClearCache, though IAdminInteraction does not inherit ICaching.
		/// </summary>
		void ClearCache();

		/// <summary>
		/// The default language is set per user group; individual user settings take precedence
		/// over it.
		/// </summary>
		int GetDefaultLanguage(int userGroupID);
		void SetDefaultLanguage(int langID, int userGroupID);

		/// <summary>
		/// This is a rectangular array, so every row has the same number of columns.
		/// </summary>
		string[,] GetAllText();

		// Retrieve email list from the PellaLor folder
		UserEmailListEx GetPellaLorFolderEmailList(string userID);

		// Retrive the email contents for the given email item
		string[] GetEmailContents(string href);

		void CreateClientMessage(string body, string uniqueUserID);

        // SEM Tool bar
        byte[] GetSEMToolbarImage(int userGroupID);

        /// <summary>
        /// Image bytes are stored per user group, matching GetSEMToolbarImage.
        /// </summary>
        void SetSEMToolbarImage(byte[] data, int userGroupID);

		/// <summary>
		/// Gets the SEMToolbar settings.
		/// </summary>
		DataSet GetSEMToolbarSettings(int userGroupID);

		/// <summary>
		/// Sets the SEMToolbar settings.
		/// </summary>
		void SetSEMToolbarSettings(DataSet newSettings, int userGroupID);
		// OWA 

		/// <summary>
		/// Checks if PellaLor is enabled for a user.
		/// </summary>
		/// <param name="username">The users email username</param>
		/// <param name="domain">The users email domain</param>
		/// <returns>Whether the filter is enabled or not</returns>
		bool CheckFilterEnabled(string username, string domain);


		/// <summary>
		/// This repeats the IOWAInteraction signature it inherits, as does CheckFilterEnabled
		/// above, so one implementation satisfies both declarations.
		/// </summary>
		bool ProcessOWAMessages(string username, string domain, string filter, string[] messageIDs);
		


		/// <summary>
		/// This is a method here but a settable property on IDataProvider.
		/// </summary>
		bool IsHostedExchange();

		UserGroupListEx GetUserGroups();
		void SetUserGroups(UserGroupListEx ds);


		/// <summary>
		/// This is the super-user counterpart of Get/SetUserAccountInfo, with the same password and
		/// encrypted arguments.
		/// </summary>
		DataSet GetSuperUserAccountInfo(string symmetricPasswordstring);
		string SetSuperUserAccountInfo(DataSet userAccountInfo, bool encrypted);
    }

	



	/// <summary>
	/// Values are fixed explicitly, so reordering the members does not change what 0 to 3 mean.
	/// </summary>
	public enum SearchType : ushort
	{ 
		adExcact = 0,						// "Does equal"
		adContains = 1,						// "Does contain"
		adStartsWith = 2,					// "Does start with"
		adEndsWith = 3,						// "Does end with"
		// the names the older administration site's mailbox search (Searcher) gives them
		Equals = adExcact,
		Contains = adContains,
		StartsWith = adStartsWith,
		EndsWith = adEndsWith
	};
}
