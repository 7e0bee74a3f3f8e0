/*
 * Abstract data manager implementing IDataProvider: it defines the storage contract for directory
 * and user state, per-filter user settings, statistics, trusted senders, serial keys and RSA
 * parameters, account credentials, named settings, notifications, logs, a key/value configuration
 * tree, user groups and toolbar data. It also keeps a static handle to the most recently
 * constructed instance, returned by Current. Dispose closes and disposes the static provider,
 * clears it, then clears Current; Open and Close do nothing at this level. Subclasses implement
 * every storage member and decide what CurrentProvider returns.
 */
namespace PellaLor.Enterprise
{
 using System;
 using PellaLor.Enterprise.Data;
 using PellaLor.Enterprise.UserDirectory;
 using System.Data;
 using System.Security.Cryptography;

 public abstract class IDataManager : IDataProvider
 {
  /// <summary>
  /// Static, so one value is shared by all subclasses; set by the constructor, cleared by Dispose.
  /// </summary>
  protected static IDataManager _instance = null;
  /// <summary>
  /// Static provider released by DisposeProvider; in this class it is only read and set to null.
  /// </summary>
  protected static IDataProvider _currentProvider = null;

  /// <summary>
  /// The assignment runs in the base constructor, so Current refers to the object before the
  /// subclass constructor body has run, and a later construction replaces it.
  /// </summary>
  protected IDataManager()
  {
   _instance = this;
  }

  public static IDataManager Current
  {
   get 
   {
    return _instance;
   }
  }

  public void Open()
  {}

  public void Close()
  {}

  /// <summary>
  /// Because both fields are static, disposing any instance clears the shared provider and Current,
  /// even if a newer instance had taken over Current.
  /// </summary>
  public void Dispose()
  {
   DisposeProvider();
   _instance = null;
  }

  private void DisposeProvider()
  {
   // Close comes before Dispose; the field is then set to null, so a second Dispose skips this
   // block.
   if (_currentProvider != null)
   {
    _currentProvider.Close();
    _currentProvider.Dispose();
    _currentProvider = null;    
   }
  }
 
  /// <summary>
  /// Separate from the static _currentProvider; this class never connects the two.
  /// </summary>
  protected abstract IDataProvider CurrentProvider
  { get; }


  #region IProvider Members
 
  public abstract IDataProvider CreateProvider();
  /// <summary>
  /// Second factory selects the provider by a GUID string.
  /// </summary>
  public abstract IDataProvider CreateProvider(string pProviderGuid);

  #endregion


  #region IADManager Members
 
  public abstract GROUP_STATE GetADGroupStateByID(string pUniqueGroupID);
  public abstract void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain);
  public abstract MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID);
  public abstract USER_STATE GetUserStateById(string pUniqueUserId);
  public abstract USER_STATE GetUserStateByEmail(string pEmail);
  public abstract int GetUserGroupIDById(string pUniqueUserId);
  public abstract void SetUserState(string pUniqueUserId, USER_STATE pState);
  public abstract void SetUserEmails(string pUniqueUserId, string[] emailAddresses);
  public abstract void SetUserInformation(IUser user);
  /// <summary>
  /// The bool overloads take a reloadUserCache flag, unlike the one-argument forms beside them.
  /// </summary>
  public abstract void SetUserInformation(IUser user, bool reloadUserCache);
  public abstract void SaveUsers(IUser[] users);
  public abstract void SaveUsers(IUser[] users, bool reloadUserCache);     

  #endregion

  #region IUserManager Members
 
  public abstract System.Collections.Specialized.StringCollection GetAllUniqueIDs();
  public abstract void ReloadUserCache();
  public abstract string GetUserUniqueIdByEmail(string pEmail);
  public abstract void DeleteUser(string pUniqueUserId);
  public abstract void DeleteUser(string pUniqueUserId, bool reloadUserCache);
  /// <summary>
  /// The GUID collection is passed by ref, so an implementation may fill or replace the caller's
  /// collection along with the returned array.
  /// </summary>
  public abstract System.Collections.Specialized.StringDictionary[] GetUserSettings(string pUniqueUserId, ref System.Collections.Specialized.StringCollection lFilterGUIDs);
  public abstract System.Collections.Specialized.StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid);
  public abstract void SetUserSettings(string pUniqueUserId, string pFilterGuid, System.Collections.Specialized.StringDictionary pSettings);
  public abstract void ClearUserSettings(string pUniqueUserId);
  public abstract void ClearUserSettings(string pUniqueUserId, string filterGUID);

  #endregion

  #region IStatisticsManager Members
 
  public abstract TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID);
  public abstract PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID);
  /// <summary>
  /// Takes a useCachedValues flag, which the overload above lacks.
  /// </summary>
  public abstract PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID);
  public abstract PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID);

  public abstract void ClearGlobalStatistics(int userGroupID);
  /// <summary>
  /// Each StatisticsUpdateContainer carries the same five values as the five-argument overload
  /// below, so many updates fit in one call; the array itself is passed by ref.
  /// </summary>
  public abstract void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer);
  public abstract void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID);
  public abstract void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, System.Collections.ArrayList filterResults, int userGroupID);
  public abstract void IncrementScannedMailSize(long sizeInBytes);

  #endregion

  #region IManager Members
 
  public abstract System.Data.DataSet GetManagerSettings();
  public abstract void SetManagerSettings(System.Data.DataSet pNewSettings);
  public abstract System.Data.DataSet GetProviderSettings(string pProviderGuid);
  public abstract void SetProviderSettings(string pProviderGuid, System.Data.DataSet pNewSettings);

  #endregion

  #region ITrustedSender

  public abstract void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp);
  public abstract void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress);	
  /// <summary>
  /// The address and the count and timestamp are passed by ref, so the result reaches the caller
  /// through the arguments as well as the bool return.
  /// </summary>
  public abstract bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp);

  #endregion ITrustedSender

  #region ISerialKeyManager

  public abstract void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType);
  public abstract DataSet GetSerialKeys();
  /// <summary>
  /// RSAParameters is the .NET structure holding the components of an RSA key.
  /// </summary>
  public abstract RSAParameters GetRSAParameters();
  public abstract void SetRSAPameters(RSAParameters rsaParams);

  #endregion ISerialKeyManager


  #region IUserAccountManager

  public abstract System.Data.DataSet GetUserAccountCredentials();

  public abstract void SetUserAccountCredentials(string username, string password, string domain);

  #endregion

  #region ISettingsManager

  public abstract string GetSEMSetting(string name);
  public abstract void SetSEMSetting(string name, string value);

  #endregion

  #region INotificationManager

  public abstract System.Data.DataSet GetNotificationEntities();
  public abstract void SetNotificationEntities(System.Data.DataSet ds);

  #endregion


  #region IReportManager

  public abstract void InsertLogEntry(DateTime createtime, int logType, string logtxt);
  public abstract void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID);
  public abstract DataSet GetLogEntries(int logType);
  public abstract void ClearLog(int logType);
  #endregion

  #region IConfigurationManager

  /// <summary>
  /// Configuration is a tree of keys holding named values; a key can be read with or without its
  /// subkeys.
  /// </summary>
  public abstract DataSet GetConfigurationKey(string key, bool includeSubKeys);

  /// <summary>
  /// Values come back as object, so callers cast them to the stored type.
  /// </summary>
  public abstract object GetConfigurationValue(string key, string name);
  
  public abstract void SetConfigurationKey(string key, DataSet data);
  
  public abstract void SetConfigurationValue(string key, string name, object value);
  
  public abstract void DeleteConfigurationKey (string key);

  public abstract void DeleteConfigurationValue (string key, string name);
  
  public abstract System.Collections.Specialized.StringCollection GetConfigurationValueNames (string key);

  #endregion

  #region IExchangeManager

  public abstract bool IsHostedExchange
  {
   get;set;
  }

  #endregion

  #region IUserGroupManager

  public abstract Data.UserGroupListEx GetUserGroups();
  public abstract void SetUserGroups(Data.UserGroupListEx ds);

  #endregion

  #region IToolbarManager
  /// <summary>
  /// Account id and last day used are returned through out arguments, alongside the bool result.
  /// </summary>
  public abstract bool GetToolbarUserCredentials(string uniqueID, MailServer.ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);
  public abstract bool SetToolbarUserCredentials(string uniqueID, MailServer.ToolbarTypeEnum toolbarType, int accountID);
  #endregion


  #region IDataProviderAdmin Members
 
  public abstract string ProviderAdmin
  { get;}

  #endregion

  #region ICaching Members
 
  public abstract void ClearCache();

  #endregion

  #region IConfigurable Members
 
  /// <summary>
  /// Settings go in and out as whole DataSets, as IConfigurable requires.
  /// </summary>
  public abstract DataSet GetSettings();

  public abstract void SetSettings(DataSet pSettings);

  #endregion

  #region IModule Members
 
  /// <summary>
  /// Module identity members: description, full name, GUID and short name.
  /// </summary>
  public abstract string ModuleDescription
  { get;}

  public abstract string ModuleFullName
  { get;}

  public abstract Guid ModuleGUID
  { get;}

  public abstract string ModuleShortName
  { get;}	

  #endregion
 }
}
