using System;
using System.Data;
using System.Security.Cryptography;
using PellaLor.Enterprise.UserDirectory;
using System.Collections.Specialized;
using System.Collections;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// Base interface for data providers. Note that we'll have threading issues
	/// when a data provider is instantiated within a certain thread different 
	/// from the thread the corresponding engine object resides in! 
	/// </summary>
	public interface IDataProvider : IModule, ICaching, IDisposable,
		IConfigurable
	{
		/// <summary>
		/// Call Open before any other data call and pair it with Close, including on the error
		/// path.
		/// </summary>
		void Open();

		void Close();


		/// <summary>
		/// Increment statistics information.
		/// </summary>
		/// <param name="statContainer">A list of containers each containing filter id and an array of statistics to update. This is an ouput variable. Clients that doesn't want this result reset to a NULL result. </param>
		void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer); 

		/// <summary>
		/// Increment global statistics
		/// </summary>
		/// <param name="pUniqueUserId">Reference to a users ID.</param>
		/// <param name="pSenderSMTPEmail">The senders mailaddress.</param>
		void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID);


		/// <summary>
		/// STATISTICS_TYPE is a flags enum, so a combined value can reach this call; for example,
		/// adBlocked | adUserBlocked is 8 + 16 = 24.
		/// </summary>
		void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID);


		/// <summary>
		/// Get statistics for a time period
		/// </summary>
		/// <param name="pStartDate">The timeperiod's start.</param>
		/// <param name="pEndDate">The timeperiod's end.</param>
		/// <returns>The statistics in a StatisticsInformationContainer instance</returns>
		PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID);


		/// <summary>
		/// useCachedValues lets a caller choose whether previously cached figures may be returned
		/// instead of freshly read ones.
		/// </summary>
		PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID);


		/// <summary>
		/// Get msg server statistics for a time period and a user.
		/// </summary>
		/// <param name="pUniqueUserId">Reference to a users Unique ID.</param>
		/// <param name="pStartDate">The timeperiod's start.</param>
		/// <param name="pEndDate">The timeperiod's end.</param>
		/// <returns>The statistics in a StatisticsInformationContainer instance</returns>
		PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID);


		/// <summary>
		/// Return a container containing the top hit lists between two dates.
		/// </summary>
		/// <param name="pStartDate">The period's start date</param>
		/// <param name="pEndDate">The period's end date</param>
		/// <returns>The top list with all values populated.</returns>
		TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int usergroupID);

		/// <summary>
		/// Takes a user group ID, so clearing is scoped per group like the other statistics calls.
		/// </summary>
		void ClearGlobalStatistics(int userGroupID);


		// *** USER PROFILES ***

		/// <summary>
		/// Get user settings
		/// </summary>
		/// <param name="pUniqueUserId">Reference to a users ID.</param>
		/// <returns>List of user settings for a given filter in name, value pairs</returns>
		StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs);


		/// <summary>
		/// This is the single-filter form. The array form takes its GUID collection by ref, so the
		/// implementation may replace the caller's collection.
		/// </summary>
		StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid);


		/// <summary>
		/// Set user settings
		/// </summary>
		/// <param name="pUniqueUserId">Reference to a users ID.</param>
		/// <param name="pFilterGuid">Filter reference</param>
		/// <param name="pSettings">List of user settings for a given filter in name, value pairs</param>
		void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings);

		/// <summary>
		/// Delete user settings by unique user id
		/// </summary>
		/// <param name="pUniqueUserId">Reference to a users ID.</param>
		void ClearUserSettings(string pUniqueUserId);

		void ClearUserSettings(string pUniqueUserId, string filterGUID);

		/// <summary>
		/// Gets the mailbox type for the specified user.
		/// </summary>
		MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID);

		/// <summary>
		/// Gets the state for a user by its UNIQUEID.
		/// </summary>
		USER_STATE GetUserStateById(string pUniqueUserId);

		/// <summary>
		/// Gets the state for a user with the given email address.
		/// </summary>
		USER_STATE GetUserStateByEmail(string pEmail);
		/// <summary>
		/// Maps an email address to the unique user ID that the ById methods expect.
		/// </summary>
		string GetUserUniqueIdByEmail(string pEmail);

		/// <summary>
		/// Returns the group ID that the statistics and settings calls take as userGroupID.
		/// </summary>
		int GetUserGroupIDById(string pUniqueUserId);

		void SetUserState(string pUniqueUserId, USER_STATE pState);

		/// <summary>
		/// The whole address list for the user is passed as one array.
		/// </summary>
		void SetUserEmails(string pUniqueUserId, string[] emailAddresses);

		void SetUserInformation(IUser user);

		/// <summary>
		/// The bool overloads let batch callers skip the reload and call ReloadUserCache once at
		/// the end, for example one reload for 500 users instead of 500.
		/// </summary>
		void SetUserInformation(IUser user, bool reloadUserCache);

		void SaveUsers(IUser[] users);
		void SaveUsers(IUser[] users, bool reloadUserCache);

		StringCollection GetAllUniqueIDs();

		void ReloadUserCache();

		/// <summary>
		/// Delete user.
		/// </summary>
		/// <param name="pUniqueUserId">The users unique ID.</param>
		void DeleteUser(string pUniqueUserId);

		void DeleteUser(string pUniqueUserId, bool reloadUserCache);

		/// <summary>
		/// Group state is keyed by the unique group ID; name, group and domain come along with
		/// every state change.
		/// </summary>
		GROUP_STATE GetADGroupStateByID(string pUniqueGroupID);

		void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain);

		// Used by SMTP sink to reject blocked mails at the SMTP level. 
		void TrustedSenderFilter_AppendEmailAddress(
			ref string emailAddress, 
			ref DateTime receivedTimeStamp);

		// Used by SMTP sink to reject blocked mails at the SMTP level. 
		void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress);

		// Used by SMTP sink to reject blocked mails at the SMTP level. 
		bool Trusted_SenderFilter_GetEmailData(
			ref string emailAddress, 
			ref int count, 
			ref DateTime receivedTimestamp);


		// *** SERIAL KEY ***

		void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType);

		/// <summary>
		/// Serial keys are added one at a time with their SERIALKEY_TYPE but are read back together
		/// as a single DataSet.
		/// </summary>
		DataSet GetSerialKeys();

		RSAParameters GetRSAParameters();

		void SetRSAPameters(RSAParameters rsaParams);

		DataSet GetUserAccountCredentials();

		/// <summary>
		/// Credentials go in as three strings but come back from GetUserAccountCredentials as a
		/// DataSet.
		/// </summary>
		void SetUserAccountCredentials(string username, string password, string domain);

		/// <summary>
		/// Values are stored and returned as strings, so callers must convert numbers and flags
		/// themselves.
		/// </summary>
		string GetSEMSetting(string name);

		void SetSEMSetting(string name, string value);



		DataSet GetNotificationEntities();
		void SetNotificationEntities(DataSet ds);


		// -- Log actions --

		void InsertLogEntry(DateTime createtime, int logType, string logtxt);

		void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID);


		/// <summary>
		/// logType selects which log is read or cleared; use the same integer that was given to
		/// InsertLogEntry.
		/// </summary>
		DataSet GetLogEntries(int logType);


		void ClearLog(int logType);





		/// <summary>
		/// Gets the configuration settings.
		/// </summary>
		DataSet GetConfigurationKey(string key, bool includeSubKeys);


		/// <summary>
		/// Gets a specific configuration value.
		/// </summary>
		object GetConfigurationValue(string key, string name);


		/// <remarks>The data set is only able to handle one row, i.e. one set of configuration values.</remarks>
		void SetConfigurationKey(string key, DataSet data);


		/// <summary>
		/// value is typed object, so the stored type depends on the provider; GetConfigurationValue
		/// also returns object.
		/// </summary>
		void SetConfigurationValue(string key, string name, object value);


		/// <summary>
		/// Removes all configuration value for the key given including all sub keys
		/// and their configuration values.
		/// </summary>
		void DeleteConfigurationKey(string key);


		/// <summary>
		/// Removes a configuration value from the key given.
		/// </summary>
		void DeleteConfigurationValue(string key, string name);

		/// <summary>
		/// Gets the names of all values in the key given.
		/// </summary>
		StringCollection GetConfigurationValueNames(string key);

		/// <summary>
		/// This is a settable property here, while IAdminInteraction exposes it as a read-only
		/// method.
		/// </summary>
		bool IsHostedExchange { get; set; }

		UserGroupListEx GetUserGroups();
		void SetUserGroups(UserGroupListEx ds);
		
		/// <summary>
		/// Gets the toolbar user credentials for the specified toolbarType.
		/// </summary>
		bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);



		/// <summary>
		/// Sets the toolbar credentials for the specified toolbarType.
		/// </summary>
		bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID);
		
		string ProviderAdmin { get; }
	}
}
