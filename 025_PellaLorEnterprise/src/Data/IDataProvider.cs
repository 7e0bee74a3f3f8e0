/*
 * Declares the storage contract the program uses for statistics, per-user filter settings, trusted
 * senders, user and AD group state, serial keys, RSA parameters, credentials, logs, configuration
 * keys and user groups. It also declares the flag enums that its statistics and serial-key calls
 * take. IDataProvider extends IModule, ICaching and IConfigurable, so an implementation also
 * supplies module identity and IDisposable, and Open and Close form its own pair.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using PellaLor.Enterprise;
using System.Security.Cryptography;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// Summary for IDataProvider.
	/// </summary>
	public interface IDataProvider : IModule, ICaching, IConfigurable
	{
		void Open();

		void Close();

        /// <summary>
        /// The container array is passed by ref, so an implementation may assign a new array to the
        /// caller's variable, not only change its elements.
        /// </summary>
        void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer);
        /// <summary>
        /// filterResults is an untyped ArrayList, so this signature does not fix its element type.
        /// </summary>
        void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID);

        /// <summary>
        /// STATISTICS_TYPE is a [Flags] enum, so one value can carry several bits, e.g. adBlocked |
        /// adUserBlocked = 8 | 16 = 24.
        /// </summary>
        void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID);

        PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID);
        /// <summary>
        /// Adds useCachedValues to the overload above, which leaves that choice to the
        /// implementation.
        /// </summary>
        PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID);
        PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID);

        TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int usergroupID);

        void ClearGlobalStatistics(int userGroupID);

        /// <summary>
        /// lFilterGUIDs is by ref, so the implementation may assign a new collection to the
        /// caller's variable alongside the returned dictionaries.
        /// </summary>
        StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs);
		StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid);
		void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings);
		void ClearUserSettings(string pUniqueUserId);
		void ClearUserSettings(string pUniqueUserId, string filterGUID);

        /// <summary>
        /// Both arguments are by ref, so the caller's address and timestamp variables may be
        /// overwritten.
        /// </summary>
        void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp);
		void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress);
        /// <summary>
        /// Count and timestamp come back through ref parameters, so the caller must assign its
        /// variables before the call, as ref, unlike out, requires.
        /// </summary>
        bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp);

        MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID);
        USER_STATE GetUserStateById(string pUniqueUserId);
        USER_STATE GetUserStateByEmail(string pEmail);
        string GetUserUniqueIdByEmail(string pEmail);
        int GetUserGroupIDById(string pUniqueUserId);

        void SetUserState(string pUniqueUserId, USER_STATE pState);
        void SetUserEmails(string pUniqueUserId, string[] emailAddresses);
        void SetUserInformation(IUser user);
        /// <summary>
        /// Each write overload has a twin taking reloadUserCache, and ReloadUserCache is the
        /// separate call for the same reload, so a batch of writes can end with one reload.
        /// </summary>
        void SetUserInformation(IUser user, bool reloadUserCache);
        void SaveUsers(IUser[] users);
        void SaveUsers(IUser[] users, bool reloadUserCache);
		StringCollection GetAllUniqueIDs();

        void ReloadUserCache();
        void DeleteUser(string pUniqueUserId);
        void DeleteUser(string pUniqueUserId, bool reloadUserCache);

        GROUP_STATE GetADGroupStateByID(string pUniqueGroupID);
        void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain);

		/// <summary>
		/// SERIALKEY_TYPE values are single bits, so both key kinds fit in one value.
		/// </summary>
		void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType);
		DataSet GetSerialKeys();
		/// <summary>
		/// RSAParameters is a struct, so the getter hands back a copy and the setter takes one.
		/// </summary>
		RSAParameters GetRSAParameters();
		void SetRSAPameters(RSAParameters rsaParams);
		DataSet GetUserAccountCredentials();
		void SetUserAccountCredentials(string username, string password, string domain);
		string GetSEMSetting(string name);
		void SetSEMSetting(string name, string value);

		DataSet GetNotificationEntities();
		void SetNotificationEntities(DataSet ds);

        /// <summary>
        /// logType is a plain int shared by InsertLogEntry, GetLogEntries and ClearLog as the key
        /// that selects which entries are meant.
        /// </summary>
        void InsertLogEntry(DateTime createtime, int logType, string logtxt);
        void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID);
        DataSet GetLogEntries(int logType);
		void ClearLog(int logType);

        /// <summary>
        /// Whole keys travel as DataSets, while the Value methods read or write one named value as
        /// object, so readers must cast the result.
        /// </summary>
        DataSet GetConfigurationKey(string key, bool includeSubKeys);
        object GetConfigurationValue(string key, string name);
		void SetConfigurationKey(string key, DataSet data);
        void SetConfigurationValue(string key, string name, object value);
		void DeleteConfigurationKey(string key);
		void DeleteConfigurationValue(string key, string name);
		StringCollection GetConfigurationValueNames(string key);

		bool IsHostedExchange { get; set; }

		UserGroupListEx GetUserGroups();
		void SetUserGroups(UserGroupListEx ds);

        /// <summary>
        /// accountID and lastDayUsed are out parameters, so they are assigned on every normal
        /// return, false included.
        /// </summary>
        bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);
        bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID);

        string ProviderAdmin { get; }

	}

	/// <summary>
	/// Defines the bitmap values used for storing serialkeys
	/// </summary>
	[FlagsAttribute]
    public enum SERIALKEY_TYPE : ushort
	{ 
		/// <summary>
		/// Distinct bits, 1 and 2, so a value of 3 holds both key types.
		/// </summary>
		adPellaLorKey		= 1,
		adVIRUSfighterKey		= 2,
	}

	/// <summary>
	/// Defines the bitmap values used for storing statistics
	/// </summary>
	[FlagsAttribute]
    public enum STATISTICS_TYPE : ushort
	{ 
		/// <summary>
		/// Values start at 2, so no member has the value 1, and adProcessed | adIgnored gives 6.
		/// </summary>
		adProcessed				= 2,
		adIgnored				= 4,
		adBlocked				= 8,
		adUserBlocked			= 16,
		adUserUnBlocked			= 32,
	}

    /// <summary>
    /// Being ISerializable, an implementer supplies its own GetObjectData around the DataSet it
    /// exposes.
    /// </summary>
    public interface IWrappedDataSet : System.Runtime.Serialization.ISerializable
    {
        DataSet DataSet { get; }
    }
}
