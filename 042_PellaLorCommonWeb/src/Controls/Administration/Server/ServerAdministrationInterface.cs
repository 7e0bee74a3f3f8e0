/*
 * Exposes the server's administration operations to remote admin clients through the IPC server
 * engine it derives from. Most concrete methods resolve a process-wide service (the usergroup
 * directory provider, plugin host, plugin manager or web service security facade), forward the
 * call, and on any exception log it and return a fallback value such as null, Guid.Empty, false,
 * true or Unknown. Update manager operations are routed through PluginMethodInvocation by module
 * GUID and method name, so their results come back untyped and must be cast or unpacked.
 * Product-specific operations like licensing, mail and cache clearing are abstract and supplied by
 * derived servers. The web service configuration methods have no catch, so their exceptions reach
 * the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PellaLor.Common.IO;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Platform.IPC;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.Server.Web.HttpHandler;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Common.Update;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;

namespace PellaLor.Common.Web.Controls.Administration.Server
{
    /// <summary>
    /// Provides an interface for the remote administration component.
    /// BEWARE OF BREAKING OLD SCOOL THRU MARSHAL BY VALUE THRU DOT NET REMOTING : loss of cross domain object events if changing here...
    /// </summary>
    [CLSCompliant(false)]
    public abstract class ServerAdministrationInterface : IPCServerInteractionEngine, IAdminInteraction
    {
        #region public (abstract) methods

        /// <summary>
        /// The abstract members below are left entirely to derived server classes; this base
        /// supplies the shared usergroup, update, plugin, news and web service plumbing.
        /// </summary>
        public abstract void SendTestSpamMail(Guid uniqueUserID);
        public abstract long GetPerformanceValue(byte type);
        public abstract ADGroupList GetActiveDirectoryGroups();
        public abstract void ClearCache();
        public abstract bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, out string processMessage, Guid usergroupID);
        public abstract LicenseDataList GetLicenseData();
        public abstract void ForceLogin(Guid usergroupID);
        public abstract bool UnblockForcefullyBlockedInstallation(string code);
        public abstract object PolicyPluginMethodInvocation(Guid moduleGUID, Guid PolicyGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters);
        public abstract PluginUserList GetPluginUserList(Guid usergroupID);
        public abstract IPluginUsergroupList GetPluginUsergroupList();
        public abstract void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy);
        public abstract void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID);

        #endregion

        #region constructor(s)

        /// <summary>
        /// Initializes the interface under the given remoting name.
        /// </summary>
        /// <param name="remotingName"></param>
        protected ServerAdministrationInterface(string remotingName) : base(remotingName) {}
        #endregion

        #region Version & Build data

        public bool AvailabilityTest()
        {
            // Any call that returns at all shows the remote endpoint answers; the constant result
            // itself carries no information.
            return true;
        }

        public string[] GetExternalLicenseText()
        {
            try
            {
                return SourceCodeLicenseIndex.LicenseText;
            }
            catch (Exception exception)
            {
                // Logged without the Caught level used elsewhere; the caller then gets null rather
                // than an exception.
                LogException(exception);
            }
            return null;
        }
        #endregion

        #region Plugin support

        public UrlRewriteConfigList GetUrlRewriteConfigTypes()
        {
            UrlRewriteConfigList result = new UrlRewriteConfigList();
            try
            {
                // The semicolon-separated list names the assembly folder itself (".") plus its
                // Data, Filters and Plugins subfolders, each made absolute in the loop below.
                string[] assemblyFolders = Functions.Split(@".;Data;Filters;Plugins", ";");
                for (int i = 0, n = assemblyFolders.Length; i != n; i++)
                {
                    assemblyFolders[i] = Path.Combine(Configuration.AssemblyPath, assemblyFolders[i]);
                }

                // Only types implementing IUrlRewriteConfig are sought, across all four folders.
                AssemblyInspector inspector = new AssemblyInspector(assemblyFolders, new Type[] { typeof(PellaLor.Common.Plugin.v1.Client.Web.HttpHandler.IUrlRewriteConfig) });
                inspector.RequiresMarshalByRef = false;
                // A zero result skips the loop and returns the empty list, the same outcome as a
                // failure caught below.
                if (inspector.PerformSearch() != 0)
                {
                    foreach (AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies)
                    {
                        foreach (string typename in assemblyInfo.TypeNames)
                        {
                            // One entry per matching type, so an assembly holding two
                            // implementations yields two entries that share the same filename.
                            result.Add(new UrlRewriteConfigList.UrlRewriteConfigInfo(typename, assemblyInfo.Filename));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
            }
            return result;
        }
        #endregion

        #region Usergroup administration

        /// <summary>
        /// Returns a list of all the existing usergroups.
        /// </summary>
        public IUsergroupList GetUsergroups()
        {
            try
            {
                // Returns the current directory's collection as is; null on failure lets callers
                // tell an error from an empty list.
                return ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return null;
        }

        public Guid CreateUsergroup(IUsergroup usergroup)
        {
            try
            {
                // The as-cast yields null if the current directory is not a UsergroupDirectory;
                // the resulting exception is caught and Guid.Empty is returned, so callers must
                // test for it.
                return (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current as UsergroupDirectory).Add(usergroup);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Virtual so derived servers can add their own cleanup; failures are only logged, so the
        /// caller cannot tell whether the removal happened.
        /// </summary>
        public virtual void DeleteUsergroup(Guid usergroupID)
        {
            try
            {
                (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current as UsergroupDirectory).Remove(usergroupID);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        public void UpdateUsergroup(IUsergroup usergroup)
        {
            try
            {
                (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current as UsergroupDirectory).Update(usergroup);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        public bool ValidateUsergroupName(string usergroupName)
        {
            try
            {
                // On failure this falls through to return true, so an error is reported as a valid
                // name rather than a rejected one.
                return (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current as UsergroupDirectory).ValidateUsergroupName(usergroupName);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return true;
        }
        #endregion

        #region UpdateManager methods

        public ISettings GetUpdateManagerSettings()
        {
            try
            {
                // A non-ISettings or null result, including the null PluginMethodInvocation
                // returns on its own failure, becomes null through the as-cast.
                return PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "GetSettings", null, true) as ISettings;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return null;
        }

        public void SetUpdateManagerSettings(ISettings settings)
        {
            try
            {
                // No return value is requested; errors are swallowed inside
                // PluginMethodInvocation, so this catch rarely fires.
                PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "SetSettings", new object[] { settings }, false);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        /// <summary>
        /// Checks whether an update is available and returns its description.
        /// </summary>
        /// <param name="productUpdateGUID"></param>
        /// <param name="languageID"></param>
        /// <param name="isUpdateAvailable"></param>
        /// <param name="updateDescription"></param>
        public void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription)
        {
            // The out values are set first so they are defined on every exit path, including an
            // exception.
            isUpdateAvailable = false;
            updateDescription = string.Empty;

            try
            {
                object[] result = PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "CheckForUpdate", new object[] { productUpdateGUID, languageID }, true) as object[];
                // The plugin must answer with exactly two elements; anything else leaves false and
                // the empty string. For example {true, "v2 notes"} sets isUpdateAvailable to true
                // and the description to "v2 notes".
                if (result != null && result.Length == 2)
                {
                    isUpdateAvailable = Convert.ToBoolean(result[0]);
                    updateDescription = Convert.ToString(result[1]);
                }
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        /// <summary>
        /// Initiates an update.
        /// </summary>
        /// <param name="productUpdateGUID"></param>
        /// <param name="async"></param>
        public void InitiateUpdate(Guid productUpdateGUID, bool async)
        {
            try
            {
                // Whether the update runs synchronously is decided by the plugin from the async
                // flag; nothing comes back either way.
                PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "InitiateUpdate", new object[] { productUpdateGUID, async }, false);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        /// <summary>
        /// Retrieves the current state of the update manager.
        /// </summary>
        public UpdateManagerStateEnum GetUpdateManagerState()
        {
            try
            {
                // Unboxing the null returned on failure throws, which the catch turns into Unknown
                // below.
                return (UpdateManagerStateEnum)PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "GetUpdateManagerState", null, true);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return UpdateManagerStateEnum.Unknown;
        }
        
        #endregion

        #region Miscellaneous

        /// <summary>
        /// The single gateway to plugin methods by name; because it returns null on any failure, a
        /// caller cannot tell a null result from an error.
        /// </summary>
        public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
        {
            try
            {
                return PluginHost.Current.PluginMethodInvocation(moduleGUID, methodName, parameters, returnValueExpected);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return null;
        }

        public bool GetLatestNews(int languageID, out IRssItemList itemList, out string rssFeedUri)
        {
            // Preset so the outs are defined even if constructing the provider throws.
            itemList = null;
            rssFeedUri = string.Empty;

            try
            {
                RssProvider publisher = new RssProvider();
                // A new provider is created on every call; its own result and outs are passed
                // through unchanged.
                return publisher.GetLatestNews(languageID, out itemList, out rssFeedUri);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return false;
        }
        #endregion

        #region Logging

        public void LogException(Exception ex)
        {
            if (ExceptionLog.Enabled)
            {
                // Published without a level, unlike the Caught level used by the other handlers
                // here.
                ExceptionLog.Publish(ex);
            }
        }

        public void LogExceptionMessage(string message)
        {
            if (ExceptionLog.Enabled)
            {
                ExceptionLog.Publish(message);
            }
        }
        #endregion

        #region Event handling and feedback

        /// <summary>
        /// One-way remoting: the caller does not wait, gets no result, and sees no exception from
        /// the event raise.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void UserLoggedIn(Guid usergroupID, Guid uniqueUserID)
        {
            // The event payload puts the user ID first and the usergroup ID second, the reverse of
            // the parameter order, so handlers must index it that way.
            SolutionEventPool.Current.FireEvent("USERDIRECTORYUSERLOGGEDIN", new ObjectEventArgs(new Guid[] { uniqueUserID, usergroupID }));
        }
        #endregion

        #region Plugins

        /// <summary>
        /// Returns a list of all the Admin modules.
        /// </summary>
        public virtual List<Pair<string, Guid>> GetPluginList()
        {
            List<Pair<string, Guid>> result = new List<Pair<string, Guid>>();
            Pair<string, Guid> pair = null;
            try
            {
                // The result follows the plugin manager's ordering, and plugins without an admin
                // module are left out.
                foreach (Guid pluginGUID in PluginManager.Current.PluginOrder)
                {
                    // The plugin manager knows from its search whether a plugin has an admin part
                    // (PluginAdmin), and reads its name from a new instance that it releases.
                    if (PluginManager.Current.HasPluginAdministrationModule(pluginGUID))
                    {
                        // The name is always requested with the fixed value 2057, whatever
                        // language the caller uses.
                        pair = new Pair<string, Guid>(PluginManager.Current.GetPluginName(pluginGUID, 2057), pluginGUID);
                        result.Add(pair);
                    }
                }
                // The list is returned empty when no plugin has an admin module, while null is
                // returned only on failure.
                pair = null;
                return result;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
            return null;
        }
        #endregion

        #region WebServiceSecurityConfiguration

        public virtual WebServiceSecuritySettingsList GetWebServiceSecuritySettings()
        {
            // Unlike most methods here there is no catch, so an exception from the facade
            // propagates to the remote caller.
            return PellaLor.Common.Web.Controls.WebServices.WebServiceSecurityConfigurationFacade.Current.SettingsList;
        }

        /// <summary>
        /// Gets the web service method descriptions, optionally reloading the configuration first.
        /// </summary>
        /// <param name="reload"></param>
        public virtual Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload)
        {
            if (reload)
            {
                // Reloading first makes the descriptions reflect the configuration as it stands
                // now rather than as it was when last loaded.
                PellaLor.Common.Web.Controls.WebServices.WebServiceSecurityConfigurationFacade.Current.LoadConfigurationSection();
            }
            return PellaLor.Common.Web.Controls.WebServices.WebServiceSecurityConfigurationFacade.Current.MethodsDescription;
        }

        public virtual Dictionary<string, Type> GetWebserviceList()
        {
            // The dictionary comes straight from the facade and is not copied here.
            return PellaLor.Common.Web.Controls.WebServices.WebServiceSecurityConfigurationFacade.Current.WebserviceList;
        }
        #endregion
    }
}
