using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Reflection;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Web;

namespace PellaLor.Enterprise.Administration
{
    /// <summary>
    /// The rest of the engine's administration interface (IAdminInteraction, IOWAInteraction) that the
    /// administration site calls: each member hands the call to the engine (EngineBase.Current), its data manager, licence,
    /// logs, user groups and the plug-ins the service loaded, as GetUserList and SetUserList do.
    /// </summary>
    public partial class Administration
    {
        private const string SettingsPath = @"Software\PellaLor\Enterprise\Settings";

        /// <summary>The service publishes one administration object for as long as it runs.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static IEngine Engine
        {
            get { return EngineBase.Current; }
        }

        #region Installation

        public bool TestAdministrationConnection()
        {
            return Engine != null;
        }

        public InstallationDetailsEx GetInstallationDetails()
        {
            InstallationDetailsEx details = new InstallationDetailsEx();
            details.Installation.AddInstallationRow(Configuration.Identity, Configuration.MachineKey, ModuleVersion(Engine),
                Configuration.InstallationPath, System.Environment.OSVersion.Platform.ToString(), System.Environment.OSVersion.Version.ToString(),
                Read(() => Configuration.ExchangeServerName), Read(() => Configuration.ExchangeVersionNumber), Read(() => Configuration.CoreVersion),
                Assembly.GetExecutingAssembly().GetName().Version.ToString(), Read(() => Configuration.VIRUSfighterVersion),
                Read(() => Configuration.VIRUSfighterDefinitions), Configuration.OWAVersion, Configuration.InstallationBlocked, false,
                Engine.UserDirectory == null ? 0 : Engine.UserDirectory.AllUsers.Length);
            details.Registration.AddRegistrationRow(Configuration.Company, Configuration.Contact, Configuration.Email, Configuration.CustomerId);
            details.Tables["Product"].Rows.Add(Engine.MailServer == null ? "" : Engine.MailServer.ModuleFullName, ModuleVersion(Engine.MailServer),
                Engine.UserDirectory == null ? "" : Engine.UserDirectory.ModuleFullName, ModuleVersion(Engine.UserDirectory));
            IFilterManager filters = FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL);
            foreach (Guid filterGuid in filters.FilterProcessingOrder)
            {
                IFilter filter = filters.NewInstanceOf(filterGuid);
                try
                {
                    details.Tables["Filter"].Rows.Add(filterGuid.ToString("D"), filter.ModuleFullName, ModuleVersion(filter),
                        filter.GetType().Assembly.Location, filter.FilterAdmin, false);
                }
                finally
                {
                    filters.ReleaseInstanceOf(filterGuid, filter);
                }
            }
            if (Engine.MailServer != null && Engine.MailServer.Integrator != null)
            {
                IExchangeIntegrator integrator = Engine.MailServer.Integrator;
                details.Tables["Integration"].Rows.Add(Engine.MailServer.ModuleFullName,
                    integrator.IntegrationState == INTEGRATION_STATE.Integrated ? "Integrated" : "Not integrated",
                    integrator.IsPublicFoldersDisabled ? "Integration disabled" : "Integrated",
                    integrator.IsSMTPIntegrationDisabled ? "Integration disabled" : "Integrated");
            }
            details.AcceptChanges();
            return details;
        }

        /// <summary>The registration of the installation (company, contact, e-mail) as the administrator changed it.</summary>
        public void SetInstallationDetails(InstallationDetailsEx dsValue)
        {
            if (dsValue == null || dsValue.Registration.Rows.Count == 0)
            {
                return;
            }
            DataRow registration = dsValue.Registration.Rows[0];
            Configuration.Company = Convert.ToString(registration["Company"]);
            Configuration.Contact = Convert.ToString(registration["Contact"]);
            Configuration.Email = Convert.ToString(registration["Email"]);
        }

        public void SetPreventionUseState(int newState)
        {
            using (Configuration.ConfigurationSection section = Configuration.GetSection(SettingsPath, false, false))
            {
                section.SetInt32("preventionusestate", newState);
                section.AcceptChanges();
            }
        }

        public void AssignPartnerInfo(string resellerEmail, string consultantName, string consultantEmail)
        {
            License.AssignPartnerInfo(resellerEmail, consultantName, consultantEmail);
        }

        public void UnAssignPartnerInfo()
        {
            License.UnAssignPartnerInfo();
        }

        /// <summary>A value of the installation, "Unknown" where it cannot be read (a part that is not installed), as the site shows it.</summary>
        private static string Read(Func<string> value)
        {
            try
            {
                return value();
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        private static string ModuleVersion(object module)
        {
            return module == null ? "" : module.GetType().Assembly.GetName().Version.ToString();
        }

        #endregion

        #region Product keys

        /// <summary>The product keys the licence holds (the licence's own check decides which are valid).</summary>
        public ProductKeys GetProductKeys()
        {
            ProductKeys keys = new ProductKeys();
            DataSet held = Engine.GetProductKeys();
            if (held != null)
            {
                foreach (DataRow key in held.Tables[0].Rows)
                {
                    keys.ProductKey.Rows.Add(key["ProductKey"], key["Type"], key["Start"], key["End"]);
                }
            }
            keys.AcceptChanges();
            return keys;
        }

        /// <summary>The licence server checks the key; its answer (or the licence's error) comes back.</summary>
        public string AddProductKey(string newProductKey, int productKeyType)
        {
            return License.AddNewProductKey(newProductKey, (PRODUCTKEY_TYPE)productKeyType);
        }

        #endregion

        #region Domains and users

        public string[] GetDomains()
        {
            return Engine.DomainDirectory == null ? new string[0] : Engine.DomainDirectory.Domains;
        }

        public void SetDefaultDomain(string domain)
        {
            Engine.DomainDirectory.DefaultDomain = domain;
        }

        public string GetDefaultDomain()
        {
            return Engine.DomainDirectory == null ? "" : Engine.DomainDirectory.DefaultDomain;
        }

        /// <summary>One page of the users whose name, full name or e-mail holds the search text, in the sort order given.</summary>
        public UserListEx GetUserList(int page, int pageSize, string searchString, string sortString)
        {
            UserListEx all = GetUserList();
            UserListEx result = new UserListEx();
            DataView view = new DataView(all.User);
            if (!String.IsNullOrEmpty(searchString))
            {
                string search = searchString.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
                view.RowFilter = "Username LIKE '%" + search + "%' OR Fullname LIKE '%" + search + "%' OR Email LIKE '%" + search + "%'";
            }
            if (!String.IsNullOrEmpty(sortString))
            {
                view.Sort = sortString;
            }
            for (int i = page * pageSize; i < view.Count && (pageSize <= 0 || i < (page + 1) * pageSize); i++)
            {
                result.User.ImportRow(view[i].Row);
            }
            result.AcceptChanges();
            return result;
        }

        public bool GetDefaultMailboxEnabled()
        {
            return Configuration.DefaultMailboxFilteringEnabled;
        }

        public void SetDefaultMailboxEnabled(bool value)
        {
            Configuration.DefaultMailboxFilteringEnabled = value;
        }

        public bool SendTestMail(string uniqueUserID)
        {
            return Engine.MailServer.SendTestMail(uniqueUserID);
        }

        public UserGroupListEx GetUserGroups()
        {
            return IDataManager.Current.GetUserGroups();
        }

        public void SetUserGroups(UserGroupListEx ds)
        {
            IDataManager.Current.SetUserGroups(ds);
            if (Engine.UserGroupDirectory != null)
            {
                Engine.UserGroupDirectory.UpdateUserUserGroupIDs();
            }
        }

        public bool IsHostedExchange()
        {
            return IDataManager.Current.IsHostedExchange;
        }

        #endregion

        #region Sign-in and accounts

        /// <summary>
        /// The user name, password and domain of the first row (UserAccount: username, password, domain), decrypted with the
        /// engine's key when they come encrypted.
        /// </summary>
        private static void ReadAccount(DataSet userAccountInfo, bool encrypted, out string username, out string password, out string domain)
        {
            DataRow row = userAccountInfo.Tables[0].Rows[0];
            username = Convert.ToString(row["username"]);
            password = Convert.ToString(row["password"]);
            domain = Convert.ToString(row["domain"]);
            if (encrypted)
            {
                username = Engine.Security.AsymmetricDecryptString(username);
                password = Engine.Security.AsymmetricDecryptString(password);
                domain = Engine.Security.AsymmetricDecryptString(domain);
            }
        }

        public bool ValidateCredentials(DataSet userAccountInfo, bool encrypted)
        {
            string username, password, domain;
            ReadAccount(userAccountInfo, encrypted, out username, out password, out domain);
            return Engine.UserDirectory.ValidateCredentials(username, password, domain);
        }

        /// <summary>The directory signs the user on; no row when the credentials do not hold.</summary>
        public LogonUserInformation LogonUser(DataSet userAccountInfo, bool encrypted)
        {
            string username, password, domain;
            ReadAccount(userAccountInfo, encrypted, out username, out password, out domain);
            return Engine.UserDirectory.LogonUser(username, password, domain);
        }

        public ADMINISTRATION_STATUS GetWebAdministrationStatus(string username)
        {
            return Engine.UserDirectory.GetAdministrationStatus(username);
        }

        /// <summary>The service account, its values encrypted with the symmetric password the caller gives (as they are without one).</summary>
        public DataSet GetUserAccountInfo(string symmetricPasswordstring)
        {
            string username, password, domain;
            Engine.Security.GetUserAccountCredentials(out username, out password, out domain);
            return AccountInfo(username, password, domain, symmetricPasswordstring);
        }

        /// <summary>Stores the service account encrypted with the engine's key; "" when it is stored.</summary>
        public string SetUserAccountInfo(DataSet userAccountInfo, bool encrypted)
        {
            string username, password, domain;
            ReadAccount(userAccountInfo, encrypted, out username, out password, out domain);
            IDataManager.Current.SetUserAccountCredentials(Engine.Security.AsymmetricEncryptString(username),
                Engine.Security.AsymmetricEncryptString(password), Engine.Security.AsymmetricEncryptString(domain));
            return "";
        }

        public DataSet GetSuperUserAccountInfo(string symmetricPasswordstring)
        {
            string[] account = new string[3];
            for (int i = 0; i != 3; i++)
            {
                string value = IDataManager.Current.GetSEMSetting("superuser" + AccountColumns[i]);
                account[i] = String.IsNullOrEmpty(value) ? "" : Engine.Security.AsymmetricDecryptString(value);
            }
            return AccountInfo(account[0], account[1], account[2], symmetricPasswordstring);
        }

        public string SetSuperUserAccountInfo(DataSet userAccountInfo, bool encrypted)
        {
            string[] account = new string[3];
            ReadAccount(userAccountInfo, encrypted, out account[0], out account[1], out account[2]);
            for (int i = 0; i != 3; i++)
            {
                IDataManager.Current.SetSEMSetting("superuser" + AccountColumns[i], Engine.Security.AsymmetricEncryptString(account[i]));
            }
            return "";
        }

        private static readonly string[] AccountColumns = new string[] { "username", "password", "domain" };

        private static DataSet AccountInfo(string username, string password, string domain, string symmetricPassword)
        {
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add("UserAccount");
            foreach (string column in AccountColumns)
            {
                table.Columns.Add(column, typeof(string));
            }
            if (symmetricPassword == null)
            {
                table.Rows.Add(username, password, domain);
            }
            else
            {
                table.Rows.Add(Engine.Security.SymmetricEncryptString(username, symmetricPassword),
                    Engine.Security.SymmetricEncryptString(password, symmetricPassword),
                    Engine.Security.SymmetricEncryptString(domain, symmetricPassword));
            }
            return ds;
        }

        /// <summary>The engine's public key: exponent and modulus in hex.</summary>
        public string[] GetPublicKey()
        {
            System.Security.Cryptography.RSAParameters key = Engine.Security.PublicKey;
            return new string[] { CommonFunc.ConvertBytesToHexString(key.Exponent), CommonFunc.ConvertBytesToHexString(key.Modulus) };
        }

        /// <summary>The directory's groups and whether each may administer.</summary>
        public ADGroupList GetActiveDirectoryGroups()
        {
            ADGroupList list = new ADGroupList();
            if (Engine.GroupDirectory != null)
            {
                foreach (IGroup group in Engine.GroupDirectory.AllGroups)
                {
                    list.Group.Rows.Add(group.UniqueID, group.Name, group.AdministrationAccess, group.AllwaysAllow);
                }
            }
            list.AcceptChanges();
            return list;
        }

        public void SetActiveDirectoryGroups(ADGroupList groups)
        {
            foreach (DataRow row in groups.Group.Rows)
            {
                IGroup group = Engine.GroupDirectory.GetGroupFromUniqueID(Convert.ToString(row["UID"]));
                if (group != null)
                {
                    group.AdministrationAccess = Convert.ToBoolean(row["AdministrationAccess"]);
                    group.AllwaysAllow = Convert.ToBoolean(row["AllwaysAllow"]);
                }
            }
        }

        #endregion

        #region Logs

        public DataSet GetRuntimeLog()
        {
            return IDataManager.Current.GetLogEntries(0);
        }

        public ACTIVITY_TYPE GetActivityLogSettings()
        {
            return ActivityLog.GetLogSettings();
        }

        public void SetActivityLogSettings(ACTIVITY_TYPE value)
        {
            ActivityLog.SetLogSettings(value);
        }

        public DataSet GetActivityLog(DateTime date)
        {
            return ActivityLog.GetActivityLog(date);
        }

        public DataSet GetActivityLogFileList()
        {
            return ActivityLog.GetActivityLogFileList();
        }

        private const string ExceptionLogPath = @"SOFTWARE\PellaLor\Enterprise\Settings\ExceptionLog";

        /// <summary>The settings the exception log is written by (ExceptionManager): where to and from which level.</summary>
        public void GetErrorLogSettings(out EXCEPTION_LOG_TYPE type, out EXCEPTION_LOG_LEVEL level)
        {
            using (Configuration.ConfigurationSection section = Configuration.GetSection(ExceptionLogPath, true, false))
            {
                type = (EXCEPTION_LOG_TYPE)section.GetInt32("LogType", (int)EXCEPTION_LOG_TYPE.adFile);
                level = (EXCEPTION_LOG_LEVEL)section.GetInt32("LogLevel", (int)EXCEPTION_LOG_LEVEL.Any);
            }
        }

        public void SetErrorLogSettings(EXCEPTION_LOG_TYPE type, EXCEPTION_LOG_LEVEL level)
        {
            using (Configuration.ConfigurationSection section = Configuration.GetSection(ExceptionLogPath, false, false))
            {
                section.SetInt32("LogType", (int)type);
                section.SetInt32("LogLevel", (int)level);
                section.AcceptChanges();
            }
        }

        public EXCEPTION_LOG_LEVEL GetErrorLevel()
        {
            EXCEPTION_LOG_TYPE type;
            EXCEPTION_LOG_LEVEL level;
            GetErrorLogSettings(out type, out level);
            return level;
        }

        public void SetErrorLevel(EXCEPTION_LOG_LEVEL value)
        {
            EXCEPTION_LOG_TYPE type;
            EXCEPTION_LOG_LEVEL level;
            GetErrorLogSettings(out type, out level);
            SetErrorLogSettings(type, value);
        }

        /// <summary>The folder of the exception log's day files, as ExceptionManager writes them.</summary>
        private static string ErrorLogFolder
        {
            get
            {
                using (Configuration.ConfigurationSection section = Configuration.GetSection(ExceptionLogPath, true, false))
                {
                    string path = section.GetString("LogfilePath", "").Trim();
                    return path != "" ? path : Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName, Path.Combine("Logs", "ExceptionLogs"));
                }
            }
        }

        /// <summary>The lines of the day's exception log (Log: Line).</summary>
        public DataSet GetErrorLog(DateTime date)
        {
            DataSet ds = new DataSet("ErrorLog");
            DataTable table = ds.Tables.Add("Log");
            table.Columns.Add("Line", typeof(string));
            string file = Path.Combine(ErrorLogFolder, date.ToString("yyyyMMdd") + ".log");
            if (File.Exists(file))
            {
                using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        table.Rows.Add(line);
                    }
                }
            }
            return ds;
        }

        /// <summary>The days the exception log holds (Files: Date).</summary>
        public DataSet GetErrorLogFileList()
        {
            DataSet ds = new DataSet("ErrorLogFiles");
            DataTable table = ds.Tables.Add("Files");
            table.Columns.Add("Date", typeof(DateTime));
            if (Directory.Exists(ErrorLogFolder))
            {
                foreach (string file in Directory.GetFiles(ErrorLogFolder, "*.log"))
                {
                    DateTime date;
                    if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
                    {
                        table.Rows.Add(date);
                    }
                }
            }
            return ds;
        }

        public DataSet GetCoreLogSettings()
        {
            return CoreLogManager.Current.GetSettings();
        }

        public void SetCoreLogSettings(DataSet ds)
        {
            CoreLogManager.Current.SetSettings(ds);
        }

        public DataSet GetCoreLog(DateTime date)
        {
            return CoreLogManager.GetCoreLog(date);
        }

        public DataSet GetCoreLogFileList()
        {
            return CoreLogManager.GetCoreLogFileList();
        }

        #endregion

        #region Statistics

        public PeriodicalStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate, int userGroupID)
        {
            return IDataManager.Current.GetPeriodStatistics(startDate, endDate, userGroupID);
        }

        public PeriodicalStatisticsEx GetUserPeriodStatistics(string userIdentifier, DateTime startDate, DateTime endDate)
        {
            return IDataManager.Current.GetPeriodUserStatistics(userIdentifier, startDate, endDate, IDataManager.Current.GetUserGroupIDById(userIdentifier));
        }

        /// <summary>A group's statistics are those of its user group (the identifier is the user group's ID).</summary>
        public PeriodicalStatisticsEx GetGroupPeriodStatistics(string groupIdentifier, DateTime startDate, DateTime endDate)
        {
            return IDataManager.Current.GetPeriodStatistics(startDate, endDate, Convert.ToInt32(groupIdentifier));
        }

        public TopListsEx GetTopLists(int count, int userGroupID)
        {
            return IDataManager.Current.GetPeriodTopStatistics(DateTime.MinValue, DateTime.Now, count, userGroupID);
        }

        public void ClearGlobalStatistics(int userGroupID)
        {
            IDataManager.Current.ClearGlobalStatistics(userGroupID);
        }

        /// <summary>A user's statistics are counted in his user group's; they clear with them.</summary>
        public void ClearUserStatistics(string userIdentifier)
        {
            IDataManager.Current.ClearGlobalStatistics(IDataManager.Current.GetUserGroupIDById(userIdentifier));
        }

        public void ClearGroupStatistics(string groupIdentifier)
        {
            IDataManager.Current.ClearGlobalStatistics(Convert.ToInt32(groupIdentifier));
        }

        /// <summary>The statistics configuration: the statistics the data manager holds for the user group from today.</summary>
        public PeriodicalStatisticsEx GetStatisticsConfiguration(int userGroupID)
        {
            return IDataManager.Current.GetPeriodStatistics(DateTime.Today, DateTime.Now, true, userGroupID);
        }

        public void SetStatisticsConfiguration(PeriodicalStatisticsEx config, int userGroupID)
        {
            IDataManager.Current.SetConfigurationKey(@"UserGroup\" + userGroupID + @"\Statistics", config);
        }

        #endregion

        #region Filters, user groups and user settings

        public DataSet GetFilterSettings(string filterGUID, int userGroupID)
        {
            return Engine.GetFilterSettings(filterGUID, userGroupID);
        }

        public void SetFilterSettings(string filterGUID, int userGroupID, DataSet value)
        {
            Engine.SetFilterSettings(filterGUID, userGroupID, value);
        }

        public void SetFilterOrdering(string[] filterGUIDs)
        {
            Engine.SetFilterOrdering(filterGUIDs);
        }

        public DataSet GetPostProcessing(int userGroupID)
        {
            return UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).GetPostProcessing();
        }

        public void SetPostProcessing(DataSet value, int userGroupID)
        {
            UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).SetPostProcessing(value);
        }

        public int GetDefaultLanguage(int userGroupID)
        {
            return UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).DefaultLanguage;
        }

        public void SetDefaultLanguage(int langID, int userGroupID)
        {
            UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).DefaultLanguage = langID;
        }

        /// <summary>A user's settings, one table per filter (named by the filter's GUID) of property and value (SPAMfilterUserAdmin reads it).</summary>
        public DataSet GetUserSettings(string userUniqueId)
        {
            StringCollection filterGUIDs = new StringCollection();
            StringDictionary[] settings = IDataManager.Current.GetUserSettings(userUniqueId, ref filterGUIDs);
            DataSet ds = new DataSet("UserSettings");
            for (int i = 0; settings != null && i < settings.Length; i++)
            {
                DataTable table = ds.Tables.Add(filterGUIDs[i]);
                table.Columns.Add("Property", typeof(string));
                table.Columns.Add("Value", typeof(string));
                foreach (string name in settings[i].Keys)
                {
                    table.Rows.Add(name, settings[i][name]);
                }
            }
            return ds;
        }

        public void SetUserSettings(string userUniqueID, DataSet userFilterSettings)
        {
            foreach (DataTable table in userFilterSettings.Tables)
            {
                StringDictionary settings = new StringDictionary();
                foreach (DataRow row in table.Rows)
                {
                    settings[Convert.ToString(row["Property"])] = Convert.ToString(row["Value"]);
                }
                SetUserSettings(userUniqueID, table.TableName, settings);
            }
        }

        public void SetUserSettings(string userUniqueID, string filterGUID, StringDictionary userFilterSettings)
        {
            IDataManager.Current.SetUserSettings(userUniqueID, filterGUID, userFilterSettings);
        }

        #endregion

        #region Mail server

        /// <summary>The options of a mail-server feature, kept in the data manager's configuration under its name.</summary>
        private static DataSet GetOptions(string name)
        {
            return IDataManager.Current.GetConfigurationKey(@"MailServer\" + name, true);
        }

        public DataSet GetRescanOptions()
        {
            return GetOptions("Rescan");
        }

        public void SetRescanOptions(DataSet options)
        {
            IDataManager.Current.SetConfigurationKey(@"MailServer\Rescan", options);
        }

        public DataSet GetPublicFoldersOptions()
        {
            return GetOptions("PublicFolders");
        }

        public void SetPublicFoldersOptions(DataSet options)
        {
            IDataManager.Current.SetConfigurationKey(@"MailServer\PublicFolders", options);
        }

        public DataSet GetMailServerSettings()
        {
            return Engine.MailServer.GetSettings();
        }

        public void SetMailServerSettings(DataSet pNewSettings)
        {
            Engine.MailServer.SetSettings(pNewSettings);
        }

        public string MailServerRescanStatus()
        {
            return Engine.MailServer.RescanStatus;
        }

        public void MailServerStartRescan()
        {
            Engine.MailServer.StartRescan();
        }

        public void MailServerStartRescan(string[] userIDs, bool doScanAll)
        {
            Engine.MailServer.StartRescan(userIDs, doScanAll);
        }

        public DataSet GetSinkRegistrations()
        {
            return Engine.MailServer.Integrator.SinkRegistrations;
        }

        public void RemoveGhostRegistrations(DataSet dsGhostRegistrations)
        {
            Engine.MailServer.Integrator.RemoveGhostRegistrations(dsGhostRegistrations);
        }

        public UserEmailListEx GetPellaLorFolderEmailList(string userID)
        {
            return Engine.MailServer.GetPellaLorFolderEmailList(userID);
        }

        public string[] GetEmailContents(string href)
        {
            return Engine.MailServer.GetEmailContents(href);
        }

        /// <summary>A message of the administration to the user's mailbox.</summary>
        public void CreateClientMessage(string body, string uniqueUserID)
        {
            Engine.MailServer.CreateClientMessage("PellaLor", body, Engine.UserDirectory.GetUserFromUniqueID(uniqueUserID));
        }

        #endregion

        #region Plug-in and engine settings

        public DataSet GetUserDirectorySettings()
        {
            return Engine.UserDirectory.GetSettings();
        }

        public void SetUserDirectorySettings(DataSet ds)
        {
            Engine.UserDirectory.SetSettings(ds);
        }

        public DataSet GetDataManagerSettings()
        {
            return IDataManager.Current.GetManagerSettings();
        }

        public void SetDataManagerSettings(DataSet pDataManagerSettings)
        {
            IDataManager.Current.SetManagerSettings(pDataManagerSettings);
        }

        public DataSet GetDataProviderSettings(string pDataProviderGuid)
        {
            return IDataManager.Current.GetProviderSettings(pDataProviderGuid);
        }

        public void SetDataProviderSettings(string pDataProviderGuid, DataSet pSettings)
        {
            IDataManager.Current.SetProviderSettings(pDataProviderGuid, pSettings);
        }

        public DataSet GetEngineSettings()
        {
            return Engine.GetSettings();
        }

        public void SetEngineSettings(DataSet pNewSettings)
        {
            Engine.SetSettings(pNewSettings);
        }

        public void RestartService()
        {
            Engine.RestartService();
        }

        public void ClearCache()
        {
            Engine.ClearCache();
        }

        public NotificationList GetNotificationSettings()
        {
            NotificationList list = new NotificationList();
            DataSet entities = IDataManager.Current.GetNotificationEntities();
            if (entities != null)
            {
                list.Merge(entities, false, MissingSchemaAction.Ignore);
            }
            list.AcceptChanges();
            return list;
        }

        public void SetNotificationSettings(NotificationList notificationList)
        {
            IDataManager.Current.SetNotificationEntities(notificationList);
        }

        /// <summary>The texts kept in the data manager's configuration (key Text): name and text of each.</summary>
        public string[,] GetAllText()
        {
            StringCollection names = IDataManager.Current.GetConfigurationValueNames("Text");
            string[,] text = new string[names == null ? 0 : names.Count, 2];
            for (int i = 0; i < text.GetLength(0); i++)
            {
                text[i, 0] = names[i];
                text[i, 1] = Convert.ToString(IDataManager.Current.GetConfigurationValue("Text", names[i]));
            }
            return text;
        }

        #endregion

        #region Updates and the webmail

        public DataSet GetUpdateSettings()
        {
            return Engine.UpdateEngine.GetSettings();
        }

        public void SetUpdateSettings(DataSet newSettings)
        {
            Engine.UpdateEngine.SetSettings(newSettings);
        }

        public DataSet CheckForUpdate(UpdateProductTypeEnum updateProductType, int languageLCID)
        {
            return Engine.UpdateEngine.CheckForUpdates(updateProductType, languageLCID);
        }

        public void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async)
        {
            Engine.UpdateEngine.Update(updateProductType, updateType, languageLCID, async);
        }

        public string GetUpdateStatus()
        {
            return Engine.UpdateEngine.UpdateStatus;
        }

        public void ConfigureCOM()
        {
            Engine.UpdateEngine.ConfigureCOM();
        }

        public void InstallOWA()
        {
            Engine.UpdateEngine.InstallOWA();
        }

        public void RemoveOWA()
        {
            Engine.RemoveOWA();
        }

        public byte[] GetSEMToolbarImage(int userGroupID)
        {
            return UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).GetSEMToolbarImage();
        }

        public void SetSEMToolbarImage(byte[] data, int userGroupID)
        {
            UserGroupConfiguration.GetUserGroupConfiguration(userGroupID).SetSEMToolbarImage(data);
        }

        /// <summary>The toolbar of the user group: its image's address and its message with the message's address.</summary>
        public DataSet GetSEMToolbarSettings(int userGroupID)
        {
            UserGroupConfiguration configuration = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
            DataSet ds = new DataSet("SEMToolbar");
            DataTable table = ds.Tables.Add("Toolbar");
            table.Columns.Add("ToolbarImageUrl", typeof(string));
            table.Columns.Add("ToolbarMessage", typeof(string));
            table.Columns.Add("ToolbarMessageUrl", typeof(string));
            table.Rows.Add(configuration.ToolbarImageUrl, configuration.ToolbarMessage, configuration.ToolbarMessageUrl);
            ds.AcceptChanges();
            return ds;
        }

        public void SetSEMToolbarSettings(DataSet newSettings, int userGroupID)
        {
            UserGroupConfiguration configuration = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
            DataRow row = newSettings.Tables[0].Rows[0];
            configuration.ToolbarImageUrl = Convert.ToString(row["ToolbarImageUrl"]);
            configuration.ToolbarMessage = Convert.ToString(row["ToolbarMessage"]);
            configuration.ToolbarMessageUrl = Convert.ToString(row["ToolbarMessageUrl"]);
            Engine.MailServer.PrepareToolbar();
        }

        /// <summary>The version of this webmail interface: the one with the message data (ProcessOWAMessages of six arguments).</summary>
        public byte GetOWAInterfaceVersion()
        {
            return 2;
        }

        /// <summary>Whether the user (mailbox name and domain) is filtered.</summary>
        public bool CheckFilterEnabled(string username, string domain)
        {
            IUser user = Engine.UserDirectory.GetUserFromUsername(username);
            return user != null && user.FilterEnabled;
        }

        /// <summary>The user's command from the webmail (filter GUID and message, "guid:message") for each of his messages.</summary>
        public bool ProcessOWAMessages(string username, string domain, string filter, string[] messageIDs)
        {
            IUser user = Engine.UserDirectory.GetUserFromUsername(username);
            if (user == null || messageIDs == null)
            {
                return false;
            }
            string[] command = filter.Split(new char[] { ':' }, 2);
            foreach (string uri in Engine.MailServer.GetOWAMessageURIs(user, messageIDs))
            {
                IMailMessage message = Engine.MailServer.GetMailMessage(user, uri);
                Engine.ProcessClientMessages(command[0], command.Length > 1 ? command[1] : "", ref message);
            }
            return true;
        }

        public bool ProcessOWAMessages(string username, string domain, string filter, string subject, string[] messageData, int owaVersion)
        {
            return ProcessOWAMessages(username, domain, filter, messageData);
        }

        #endregion
    }
}
