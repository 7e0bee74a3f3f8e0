/*
 * Connects this process to the PellaLor Enterprise administration service over .NET Remoting and
 * exposes every administration call as a local method. HookObject registers a TCP channel, plain
 * or with a compression sink depending on a setting, and obtains a remote IAdminInteraction proxy
 * from a URL built from the server name and a registry port. Almost every interface method wraps
 * the matching proxy method in a private delegate and hands it to RemoteInvoke, which retries
 * through a shared CallAndWait helper. HookObject must run before any forwarding call, and
 * ReleaseObject unregisters the channel and drops the proxy.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using Microsoft.Win32;
using PellaLor.Enterprise.Administration.Exchange;
using PellaLor.Enterprise.Tools.IO.CompressionSink;
using PellaLor.Common.IO.Compression.Sink;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web;

namespace PellaLor.Enterprise.Administration
{
    /// <summary>
    /// Class that handle the communication with PellaLor Enterprise service
    /// </summary>
    class AdminInterface : IDisposable, IAdminInteraction, IOWAInteraction
    {
        /// <summary>
        /// Host placed in the remoting URL; the parameterless constructor passes this same loopback
        /// address, so the initializer matters only if a constructor stops setting it.
        /// </summary>
        string _servername = "127.0.0.1";
        bool isDisposed = false;
        /// <summary>
        /// Uncompressed channel, set by HookObject when the compression setting is 0 and
        /// unregistered by ReleaseObject on the same setting.
        /// </summary>
        private TcpChannel channel = null;
        /// <summary>
        /// Client-only channel whose sink chain includes compression, set when the compression
        /// setting is 1; at most one of the two channel fields is set by a single HookObject call.
        /// </summary>
        private TcpClientChannel compressedChannel = null;
        /// <summary>
        /// Remote proxy that every forwarding method binds its delegate to; it stays null until
        /// HookObject succeeds and goes back to null after ReleaseObject.
        /// </summary>
        private IAdminInteraction _interactionObject = null;

        /// <summary>
        /// Single invoker shared by all forwarding calls through RemoteInvoke; it also supplies the
        /// default wait time those calls use.
        /// </summary>
        CallAndWait _callAndWaitRemoting = new CallAndWait();

        /// <summary>
        /// Initialize the admin interface
        /// </summary>
        internal AdminInterface() : this("127.0.0.1")
        {
        }

        /// <summary>
        /// Initialize the admin interface with the server name
        /// </summary>
        /// <param name="servername">The server name</param>
        internal AdminInterface(string servername)
        {
            _servername = servername;
        }

        /// <summary>
        /// Returns the servername used to connect to
        /// </summary>
        public string ServerName
        {
            get { return _servername; }
        }

        /// <summary>
        /// Gets the remote exchange admin object interface
        /// </summary>
        internal IAdminInteraction InteractionObject
        {
            get
            {
                // On Vista or later the object returns itself rather than the raw proxy, so
                // callers still go through this class's forwarding methods, which in turn use
                // _interactionObject.
                if (OSInfo.GetOperatingSystemType() == OperatingSystemVersionEnum.WinVistaOrHigher)
                {
                    // Vista does not support registering user specific remoting references, this means that we cannot reach the exchange admin interface,
                    // simply return the server admin interface implementation for now.
                    return this;
                }
                else
                {
                    // Before Vista callers get the proxy directly and bypass RemoteInvoke's
                    // retries; this is null until HookObject has succeeded.
                    return _interactionObject;
                }
            }
        }

        /// <summary>
        /// Instanciate the remote Administration interface
        /// </summary>
        internal void HookObject()
        {
            // Channel registration in ChannelServices applies to the whole application domain, so
            // locking on the type serializes HookObject and ReleaseObject across every instance,
            // not only this one.
            lock (typeof(AdminInterface))
            {
                // The setting is read once here; ReleaseObject reads it again to decide which
                // channel field to unregister, so it must read the same value at both times.
                int compressionMethod = CompressionType();
                // Setting 0 registers a plain TcpChannel with the default formatter; any value
                // other than 0 or 1 registers no channel at all before the proxy is requested.
                if (compressionMethod == 0)
                {
                    IDictionary props = new Hashtable();
                    // An empty channel name lets this channel be registered next to other channels
                    // without a name clash, and port 0 lets the system pick a free local port.
                    props["name"] = String.Empty;
                    props["port"] = 0;
                    channel = new TcpChannel(props, null, null);
                    ChannelServices.RegisterChannel(channel);
                }
                else if (compressionMethod == 1)
                {
                    // Each sink provider gets its own property dictionary, which is why the
                    // variable is replaced with a fresh Hashtable before the compression provider
                    // is built.
                    IDictionary data = new Hashtable();
                    BinaryClientFormatterSinkProvider binaryProvider = new BinaryClientFormatterSinkProvider(data, null);
                    data = new Hashtable();
                    // Chaining the compression provider after the binary formatter means each call
                    // is serialized first and then passed through the compression sink before it
                    // reaches the TCP transport.
                    binaryProvider.Next = new CompressionClientSinkProvider(data, null);
                    compressedChannel = new TcpClientChannel(String.Empty, binaryProvider);
                    ChannelServices.RegisterChannel(compressedChannel);
                }

                // Ten attempts in all: on the first failure tries is 10, so tries - 1 is 9 and the
                // error is swallowed; the do-while decrements to 9, and so on, until the tenth
                // attempt runs with tries at 1 and its failure is rethrown.
                int tries = 10;
                // This CallAndWait is a separate instance from the shared field and is disposed
                // when the loop ends, whatever the outcome.
                using (CallAndWait cw = new CallAndWait(15000))
                {
                    do
                    {
                        try
                        {
                            _interactionObject = (IAdminInteraction)cw.Invoke(false, false, new ActivatorGetObjectDelegate(Activator.GetObject), new object[] { typeof(IAdminInteraction), "tcp://" + _servername + ":" + GetPortNumber() + "/PellaLor/Administration" });
                        }
                        catch (Exception exception)
                        {
                            // Only the failure of the last attempt escapes, wrapped with the
                            // server and port so the caller sees where the connection was tried;
                            // GetPortNumber reads the registry again for this message.
                            if (tries - 1 == 0)
                            {
                                throw new Exception("Failed to connect to server on: " + _servername + " port " + GetPortNumber(), exception);
                            }
                            else
                            {
                                // Clearing the field keeps a failed attempt from leaving a stale
                                // value, so the null test below decides whether to retry.
                                _interactionObject = null;
                            }
                        }
                        // A non-null proxy ends the loop early; a null result without an exception
                        // counts as a failed attempt and the loop tries again.
                        if (_interactionObject != null)
                        {
                            break;
                        }
                    } while (--tries > 0);
                }
                // The proxy can still be null here only if the final attempt returned null without
                // throwing, since an exception on that attempt is rethrown above.
                if (_interactionObject == null)
                {
                    // Inside a web request the current response is cleared and the method returns
                    // without a proxy; outside a web request a RemotingException is thrown
                    // instead.
                    if (System.Web.HttpContext.Current != null)
                    {
                        System.Web.HttpContext.Current.Response.Clear();
                    }
                    else
                    {
                        throw new System.Runtime.Remoting.RemotingException("Failed to connect to remote object");
                    }
                }
            }
        }

        /// <summary>
        /// Releases the remote administration object instance
        /// </summary>
        internal void ReleaseObject()
        {
            // Takes the same type-wide lock as HookObject so a release cannot run while another
            // instance is registering a channel.
            lock (typeof(AdminInterface))
            {
                // The setting is read again here rather than stored, so whichever branch runs
                // decides which channel field is unregistered; the proxy is cleared in both
                // branches.
                if (CompressionType() == 0)
                {
                    ChannelServices.UnregisterChannel(channel);
                    channel = null;
                    _interactionObject = null;
                }
                else
                {
                    // Any setting other than 0 takes this branch and unregisters the compressed
                    // channel field.
                    ChannelServices.UnregisterChannel(compressedChannel);
                    compressedChannel = null;
                    _interactionObject = null;
                }
            }
        }

        /// <summary>
        /// Gets the port number used to connect
        /// </summary>
        /// <returns></returns>
        string GetPortNumber()
        {
            // Default used when the settings key is absent or has no engineport value.
            string port = "2412";
            // Reads from the local machine hive, so the port comes from the machine running this
            // code, not from the server named in _servername.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
            if (key != null)
            {
                // GetValue returns the stored object or the default; ToString lets a numeric or
                // string registry value both end up as the text placed in the URL.
                port = key.GetValue("engineport", port).ToString();
                key.Close();
            }
            return port;
        }

        /// <summary>
        /// Gets the compression type to use
        /// </summary>
        /// <returns></returns>
        int CompressionType()
        {
            // Compression is on by default: 1 is returned when neither the application setting nor
            // the registry value is present.
            int type = 1;
            //For test environment
            if (ASPNetHelper.AppSettings["CompressionType"] == null)
            {
                // The registry is consulted only when no CompressionType application setting
                // exists; an application setting always takes precedence.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
                if (key != null)
                {
                    // A missing compressionType value falls back to 1; a stored value that cannot
                    // be converted to an integer makes Convert.ToInt32 throw.
                    type = Convert.ToInt32(key.GetValue("compressionType", 1));
                    key.Close(); key = null;
                }
            }
            else
            {
                // For example an application setting of "0" yields 0, so HookObject registers the
                // plain TcpChannel; a non-numeric setting throws a FormatException here.
                type = Convert.ToInt32(ASPNetHelper.AppSettings["CompressionType"]);
            }
            return type;
        }

        #region IDisposable Members
        /// <summary>
        /// Implementing the cleanup function of the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Dispose does not unregister any channel or clear the proxy; ReleaseObject has to be
            // called for that.
            Dispose(false);
        }

        /// <summary>
        /// handling the closure of the disposable object
        /// </summary>
        /// <param name="disposing">if called directly from the script</param>
        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                this.isDisposed = disposing;
            }
        }
        #endregion

        #region Retry methods

        /// <summary>
        /// Helper method for trying to resetablish the remoting connection
        /// </summary>
        /// <param name="d">The sdelegate that is to be invoked multiple times untill either it succeds or an exception is thrown</param>
        /// <param name="args">The arguments of the delegate</param>
        /// <returns></returns>
        private object RemoteInvoke(Delegate d, object[] args)
        {
            // Overload used by nearly every forwarding method; it takes the wait time from the
            // shared CallAndWait instance.
            return RemoteInvoke(d, args, _callAndWaitRemoting.DefaultCallAndWaitSleepTime);
        }

        /// <summary>
        /// Helper method for trying to resetablish the remoting connection
        /// </summary>
        /// <param name="d">The sdelegate that is to be invoked multiple times untill either it succeds or an exception is thrown</param>
        /// <param name="args">The arguments of the delegate</param>
        /// <param name="callAndWaitSleepTime">Still time between retries</param>
        /// <returns></returns>
        private object RemoteInvoke(Delegate d, object[] args, int callAndWaitSleepTime)
        {
            // Same ten-attempt scheme as HookObject: errors from attempts one to nine are
            // swallowed, the tenth is rethrown, and a successful call returns at once with the
            // delegate's result.
            int tries = 10;
            do
            {
                try
                {
                    // For a void delegate the result is whatever CallAndWait returns; callers of
                    // void methods discard it.
                    return _callAndWaitRemoting.Invoke(false, false, d, args, callAndWaitSleepTime);
                }
                catch (Exception exception)
                {
                    // should only happen if we fail with multiple tries
                    if (tries - 1 == 0)
                    {
                        // Only the last attempt's exception reaches the caller; earlier failures
                        // leave no trace.
                        throw exception;
                    }
                }
            } while (--tries > 0);
            // Every loop pass either returns or, on the last pass, throws, so this line exists
            // because C# needs a return after the loop.
            return null;
        }
        #endregion

        #region IAdminInteraction Members

        public void SetPreventionUseState(int newState)
        {
            // Each forwarding method builds its delegate against _interactionObject before
            // RemoteInvoke runs, so with no proxy hooked the failure happens there, outside the
            // retry loop.
            RemoteInvoke(new SetPreventionUseStateDelegate(_interactionObject.SetPreventionUseState), new object[] { newState });
        }

        public string MailServerRescanStatus()
        {
            // Results are cast with as, so a value of an unexpected type becomes null rather than
            // throwing.
            return RemoteInvoke(new MailServerRescanStatusDelegate(_interactionObject.MailServerRescanStatus), null) as string;
        }

        public UserEmailListEx GetPellaLorFolderEmailList(string userID)
        {
            return RemoteInvoke(new GetPellaLorFolderEmailListDelegate(_interactionObject.GetPellaLorFolderEmailList), new object[] { userID }) as UserEmailListEx;
        }

        public bool ValidateCredentials(DataSet userAccountInfo, bool encrypted)
        {
            // Value-type results are unboxed with a direct cast, so a null or wrongly typed result
            // throws instead of returning a default.
            return (bool)RemoteInvoke(new ValidateCredentialsDelegate(_interactionObject.ValidateCredentials), new object[] { userAccountInfo, encrypted });
        }

        public PeriodicalStatisticsEx GetUserPeriodStatistics(string userIdentifier, DateTime startDate, DateTime endDate)
        {
            return RemoteInvoke(new GetUserPeriodStatisticsDelegate(_interactionObject.GetUserPeriodStatistics), new object[] { userIdentifier, startDate, endDate }) as PeriodicalStatisticsEx;
        }

        public void SetStatisticsConfiguration(PeriodicalStatisticsEx config, int userGroupID)
        {
            RemoteInvoke(new SetStatisticsConfigurationDelegate(_interactionObject.SetStatisticsConfiguration), new object[] { config, userGroupID });
        }

        public UserListEx GetUserList()
        {
            return RemoteInvoke(new GetUserListDelegate(_interactionObject.GetUserList), null) as UserListEx;
        }

        public UserListEx GetUserList(int page, int pageSize, String searchString, string sortString)
        {
            // Overloaded remote methods need their own delegate types, which is why this one uses
            // the numbered GetUserListDelegate2 to pick the four-argument overload.
            return RemoteInvoke(new GetUserListDelegate2(_interactionObject.GetUserList), new object[] { page, pageSize, searchString, sortString }) as UserListEx;
        }

        public DataSet GetUserDirectorySettings()
        {
            return RemoteInvoke(new GetUserDirectorySettingsDelegate(_interactionObject.GetUserDirectorySettings), null) as DataSet;
        }

        public DataSet GetRuntimeLog()
        {
            return RemoteInvoke(new GetRuntimeLogDelegate(_interactionObject.GetRuntimeLog), null) as DataSet;
        }

        public void SetDataManagerSettings(DataSet pDataManagerSettings)
        {
            RemoteInvoke(new SetDataManagerSettingsDelegate(_interactionObject.SetDataManagerSettings), new object[] { pDataManagerSettings });
        }

        public string[] GetDomains()
        {
            return RemoteInvoke(new GetDomainsDelegate(_interactionObject.GetDomains), null) as string[];
        }

        public DataSet GetSEMToolbarSettings(int userGroupID)
        {
            return RemoteInvoke(new GetSEMToolbarSettingsDelegate(_interactionObject.GetSEMToolbarSettings), new object[] { userGroupID }) as DataSet;
        }

        public void MailServerStartRescan(string[] userIDs, bool doScanAll)
        {
            RemoteInvoke(new MailServerStartRescanDelegate(_interactionObject.MailServerStartRescan), new object[] { userIDs, doScanAll });
        }

        public void MailServerStartRescan()
        {
            RemoteInvoke(new MailServerStartRescanDelegate2(_interactionObject.MailServerStartRescan), null);
        }

        public DataSet GetSinkRegistrations()
        {
            return RemoteInvoke(new GetSinkRegistrationsDelegate(_interactionObject.GetSinkRegistrations), null) as DataSet;
        }

        public void CreateClientMessage(string body, string uniqueUserID)
        {
            RemoteInvoke(new CreateClientMessageDelegate(_interactionObject.CreateClientMessage), new object[] { body, uniqueUserID });
        }

        public DataSet GetCoreLog(DateTime date)
        {
            return RemoteInvoke(new GetCoreLogDelegate(_interactionObject.GetCoreLog), new object[] { date }) as DataSet;
        }

        public string AddProductKey(string newProductKey, int productKeyType)
        {
            return RemoteInvoke(new AddProductKeyDelegate(_interactionObject.AddProductKey), new object[] { newProductKey, productKeyType }) as string;
        }

        public void SetDefaultDomain(string domain)
        {
            RemoteInvoke(new SetDefaultDomainDelegate(_interactionObject.SetDefaultDomain), new object[] { domain });
        }

        public void SetUserDirectorySettings(DataSet ds)
        {
            RemoteInvoke(new SetUserDirectorySettingsDelegate(_interactionObject.SetUserDirectorySettings), new object[] { ds });
        }

        public void SetDefaultMailboxEnabled(bool value)
        {
            RemoteInvoke(new SetDefaultMailboxEnabledDelegate(_interactionObject.SetDefaultMailboxEnabled), new object[] { value });
        }

        public DataSet GetErrorLogFileList()
        {
            return RemoteInvoke(new GetErrorLogFileListDelegate(_interactionObject.GetErrorLogFileList), null) as DataSet;
        }

        public void RemoveGhostRegistrations(DataSet dsGhostRegistrations)
        {
            RemoteInvoke(new RemoveGhostRegistrationsDelegate(_interactionObject.RemoveGhostRegistrations), new object[] { dsGhostRegistrations });
        }

        public DataSet GetSuperUserAccountInfo(string symmetricPasswordstring)
        {
            return RemoteInvoke(new GetSuperUserAccountInfoDelegate(_interactionObject.GetSuperUserAccountInfo), new object[] { symmetricPasswordstring }) as DataSet;
        }

        public void ClearUserStatistics(string userIdentifier)
        {
            RemoteInvoke(new ClearUserStatisticsDelegate(_interactionObject.ClearUserStatistics), new object[] { userIdentifier });
        }

        public InstallationDetailsEx GetInstallationDetails()
        {
            return RemoteInvoke(new GetInstallationDetailsDelegate(_interactionObject.GetInstallationDetails), null) as InstallationDetailsEx;
        }

        public void InstallOWA()
        {
            RemoteInvoke(new InstallOWADelegate(_interactionObject.InstallOWA), null);
        }

        public string SetSuperUserAccountInfo(DataSet userAccountInfo, bool encrypted)
        {
            return RemoteInvoke(new SetSuperUserAccountInfoDelegate(_interactionObject.SetSuperUserAccountInfo), new object[] { userAccountInfo, encrypted }) as string;
        }

        public int GetDefaultLanguage(int userGroupID)
        {
            // Unboxed with a direct cast, so the remote call must return an int; null or any other
            // type throws.
            return (int)RemoteInvoke(new GetDefaultLanguageDelegate(_interactionObject.GetDefaultLanguage), new object[] { userGroupID });
        }

        public void RestartService()
        {
            RemoteInvoke(new RestartServiceDelegate(_interactionObject.RestartService), null);
        }

        public bool CheckFilterEnabled(string username, string domain)
        {
            return (bool)RemoteInvoke(new CheckFilterEnabledDelegate(_interactionObject.CheckFilterEnabled), new object[] { username, domain });
        }

        public PeriodicalStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate, int userGroupID)
        {
            return RemoteInvoke(new GetGlobalPeriodStatisticsDelegate(_interactionObject.GetGlobalPeriodStatistics), new object[] { startDate, endDate, userGroupID }) as PeriodicalStatisticsEx;
        }

        public DataSet GetMailServerSettings()
        {
            return RemoteInvoke(new GetMailServerSettingsDelegate(_interactionObject.GetMailServerSettings), null) as DataSet;
        }

        public void SetPostProcessing(DataSet value, int userGroupID)
        {
            RemoteInvoke(new SetPostProcessingDelegate(_interactionObject.SetPostProcessing), new object[] { value, userGroupID });
        }

        public void ClearCache()
        {
            RemoteInvoke(new ClearCacheDelegate(_interactionObject.ClearCache), null);
        }

        public string SetUserAccountInfo(DataSet userAccountInfo, bool encrypted)
        {
            return RemoteInvoke(new SetUserAccountInfoDelegate(_interactionObject.SetUserAccountInfo), new object[] { userAccountInfo, encrypted }) as string;
        }

        public void SetUserSettings(string userUniqueID, string filterGUID, StringDictionary userFilterSettings)
        {
            RemoteInvoke(new SetUserSettingsDelegate(_interactionObject.SetUserSettings), new object[] { userUniqueID, filterGUID, userFilterSettings });
        }

        public void SetUserSettings(string userUniqueID, DataSet userFilterSettings)
        {
            RemoteInvoke(new SetUserSettingsDelegate2(_interactionObject.SetUserSettings), new object[] { userUniqueID, userFilterSettings });
        }

        public void GetErrorLogSettings(out EXCEPTION_LOG_TYPE type, out EXCEPTION_LOG_LEVEL level)
        {
            // Out parameters must be assigned on every path, so defaults are set first and are
            // what the caller gets when the connection test returns false.
            type = default(EXCEPTION_LOG_TYPE);
            level = default(EXCEPTION_LOG_LEVEL);
            // This method makes its remote call without RemoteInvoke: it checks the connection
            // first and then calls the proxy directly, so the settings read itself is not retried.
            if (TestAdministrationConnection())
            {
                // The call goes straight to the proxy, filling both out parameters from the
                // server.
                _interactionObject.GetErrorLogSettings(out type, out level);
            }
        }

        public void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async)
        {
            RemoteInvoke(new UpdateDelegate(_interactionObject.Update), new object[] { updateProductType, updateType, languageLCID, async });
        }

        public DataSet GetDataManagerSettings()
        {
            return RemoteInvoke(new GetDataManagerSettingsDelegate(_interactionObject.GetDataManagerSettings), null) as DataSet;
        }

        public DataSet GetDataProviderSettings(string pDataProviderGuid)
        {
            return RemoteInvoke(new GetDataProviderSettingsDelegate(_interactionObject.GetDataProviderSettings), new object[] { pDataProviderGuid }) as DataSet;
        }

        public void UnAssignPartnerInfo()
        {
            RemoteInvoke(new UnAssignPartnerInfoDelegate(_interactionObject.UnAssignPartnerInfo), null);
        }

        public void ClearGroupStatistics(string groupIdentifier)
        {
            RemoteInvoke(new ClearGroupStatisticsDelegate(_interactionObject.ClearGroupStatistics), new object[] { groupIdentifier });
        }

        public DataSet GetUserAccountInfo(string symmetricPasswordstring)
        {
            return RemoteInvoke(new GetUserAccountInfoDelegate(_interactionObject.GetUserAccountInfo), new object[] { symmetricPasswordstring }) as DataSet;
        }

        public void SetActiveDirectoryGroups(ADGroupList groups)
        {
            RemoteInvoke(new SetActiveDirectoryGroupsDelegate(_interactionObject.SetActiveDirectoryGroups), new object[] { groups });
        }

        public string[,] GetAllText()
        {
            return RemoteInvoke(new GetAllTextDelegate(_interactionObject.GetAllText), null) as string[,];
        }

        public void SetSEMToolbarImage(byte[] data, int userGroupID)
        {
            RemoteInvoke(new SetSEMToolbarImageDelegate(_interactionObject.SetSEMToolbarImage), new object[] { data, userGroupID });
        }

        public PeriodicalStatisticsEx GetGroupPeriodStatistics(string groupIdentifier, DateTime startDate, DateTime endDate)
        {
            return RemoteInvoke(new GetGroupPeriodStatisticsDelegate(_interactionObject.GetGroupPeriodStatistics), new object[] { groupIdentifier, startDate, endDate }) as PeriodicalStatisticsEx;
        }

        public ADGroupList GetActiveDirectoryGroups()
        {
            return RemoteInvoke(new GetActiveDirectoryGroupsDelegate(_interactionObject.GetActiveDirectoryGroups), null) as ADGroupList;
        }

        public void ConfigureCOM()
        {
            RemoteInvoke(new ConfigureCOMDelegate(_interactionObject.ConfigureCOM), null);
        }

        public DataSet CheckForUpdate(UpdateProductTypeEnum updateProductType, int languageLCID)
        {
            return RemoteInvoke(new CheckForUpdateDelegate(_interactionObject.CheckForUpdate), new object[] { updateProductType, languageLCID }) as DataSet;
        }

        public UserGroupListEx GetUserGroups()
        {
            return RemoteInvoke(new GetUserGroupsDelegate(_interactionObject.GetUserGroups), null) as UserGroupListEx;
        }

        public void SetUserList(UserListEx values)
        {
            RemoteInvoke(new SetUserListDelegate(_interactionObject.SetUserList), new object[] { values });
        }

        public DataSet GetUserSettings(string userUniqueId)
        {
            return RemoteInvoke(new GetUserSettingsDelegate(_interactionObject.GetUserSettings), new object[] { userUniqueId }) as DataSet;
        }

        public void SetRescanOptions(DataSet options)
        {
            RemoteInvoke(new SetRescanOptionsDelegate(_interactionObject.SetRescanOptions), new object[] { options });
        }

        public string[] GetPublicKey()
        {
            return RemoteInvoke(new GetPublicKeyDelegate(_interactionObject.GetPublicKey), null) as string[];
        }

        public bool SendTestMail(String uniqueUserID)
        {
            return (bool)RemoteInvoke(new SendTestMailDelegate(_interactionObject.SendTestMail), new object[] { uniqueUserID });
        }

        public void SetInstallationDetails(InstallationDetailsEx dsValue)
        {
            RemoteInvoke(new SetInstallationDetailsDelegate(_interactionObject.SetInstallationDetails), new object[] { dsValue });
        }

        public bool GetDefaultMailboxEnabled()
        {
            return (bool)RemoteInvoke(new GetDefaultMailboxEnabledDelegate(_interactionObject.GetDefaultMailboxEnabled), null);
        }

        public void SetActivityLogSettings(ACTIVITY_TYPE value)
        {
            RemoteInvoke(new SetActivityLogSettingsDelegate(_interactionObject.SetActivityLogSettings), new object[] { value });
        }

        public EXCEPTION_LOG_LEVEL GetErrorLevel()
        {
            // The remote result is unboxed straight to the enum type, so a null result throws.
            return (EXCEPTION_LOG_LEVEL)RemoteInvoke(new GetErrorLevelDelegate(_interactionObject.GetErrorLevel), null);
        }

        public ProductKeys GetProductKeys()
        {
            return RemoteInvoke(new GetProductKeysDelegate(_interactionObject.GetProductKeys), null) as ProductKeys;
        }

        public DataSet GetErrorLog(DateTime date)
        {
            return RemoteInvoke(new GetErrorLogDelegate(_interactionObject.GetErrorLog), new object[] { date }) as DataSet;
        }

        public DataSet GetPublicFoldersOptions()
        {
            return RemoteInvoke(new GetPublicFoldersOptionsDelegate(_interactionObject.GetPublicFoldersOptions), null) as DataSet;
        }

        public string GetUpdateStatus()
        {
            return RemoteInvoke(new GetUpdateStatusDelegate(_interactionObject.GetUpdateStatus), null) as string;
        }

        public void SetUpdateSettings(DataSet newSettings)
        {
            RemoteInvoke(new SetUpdateSettingsDelegate(_interactionObject.SetUpdateSettings), new object[] { newSettings });
        }

        public DataSet GetUpdateSettings()
        {
            return RemoteInvoke(new GetUpdateSettingsDelegate(_interactionObject.GetUpdateSettings), null) as DataSet;
        }

        public DataSet GetActivityLog(DateTime date)
        {
            return RemoteInvoke(new GetActivityLogDelegate(_interactionObject.GetActivityLog), new object[] { date }) as DataSet;
        }

        public void SetCoreLogSettings(DataSet ds)
        {
            RemoteInvoke(new SetCoreLogSettingsDelegate(_interactionObject.SetCoreLogSettings), new object[] { ds });
        }

        public TopListsEx GetTopLists(int count, int userGroupID)
        {
            return RemoteInvoke(new GetTopListsDelegate(_interactionObject.GetTopLists), new object[] { count, userGroupID }) as TopListsEx;
        }

        public void SetFilterSettings(string filterGUID, int userGroupID, DataSet value)
        {
            RemoteInvoke(new SetFilterSettingsDelegate(_interactionObject.SetFilterSettings), new object[] { filterGUID, userGroupID, value });
        }

        public void SetMailServerSettings(DataSet pNewSettings)
        {
            RemoteInvoke(new SetMailServerSettingsDelegate(_interactionObject.SetMailServerSettings), new object[] { pNewSettings });
        }

        public DataSet GetCoreLogFileList()
        {
            return RemoteInvoke(new GetCoreLogFileListDelegate(_interactionObject.GetCoreLogFileList), null) as DataSet;
        }

        public bool IsHostedExchange()
        {
            return (bool)RemoteInvoke(new IsHostedExchangeDelegate(_interactionObject.IsHostedExchange), null);
        }

        public void SetPublicFoldersOptions(DataSet options)
        {
            RemoteInvoke(new SetPublicFoldersOptionsDelegate(_interactionObject.SetPublicFoldersOptions), new object[] { options });
        }

        public void SetSEMToolbarSettings(DataSet newSettings, int userGroupID)
        {
            RemoteInvoke(new SetSEMToolbarSettingsDelegate(_interactionObject.SetSEMToolbarSettings), new object[] { newSettings, userGroupID });
        }

        public ADMINISTRATION_STATUS GetWebAdministrationStatus(string username)
        {
            // As with the other enum results, the boxed value is cast directly, so a null result
            // throws.
            return (ADMINISTRATION_STATUS)RemoteInvoke(new GetWebAdministrationStatusDelegate(_interactionObject.GetWebAdministrationStatus), new object[] { username });
        }

        public DataSet GetEngineSettings()
        {
            return RemoteInvoke(new GetEngineSettingsDelegate(_interactionObject.GetEngineSettings), null) as DataSet;
        }

        public ACTIVITY_TYPE GetActivityLogSettings()
        {
            return (ACTIVITY_TYPE)RemoteInvoke(new GetActivityLogSettingsDelegate(_interactionObject.GetActivityLogSettings), null);
        }

        public void SetFilterOrdering(string[] filterGUIDs)
        {
            RemoteInvoke(new SetFilterOrderingDelegate(_interactionObject.SetFilterOrdering), new object[] { filterGUIDs });
        }

        public void SetEngineSettings(DataSet pNewSettings)
        {
            RemoteInvoke(new SetEngineSettingsDelegate(_interactionObject.SetEngineSettings), new object[] { pNewSettings });
        }

        public void SetDefaultLanguage(int langID, int userGroupID)
        {
            RemoteInvoke(new SetDefaultLanguageDelegate(_interactionObject.SetDefaultLanguage), new object[] { langID, userGroupID });
        }

        public string GetDefaultDomain()
        {
            return RemoteInvoke(new GetDefaultDomainDelegate(_interactionObject.GetDefaultDomain), null) as string;
        }

        public PeriodicalStatisticsEx GetStatisticsConfiguration(int userGroupID)
        {
            return RemoteInvoke(new GetStatisticsConfigurationDelegate(_interactionObject.GetStatisticsConfiguration), new object[] { userGroupID }) as PeriodicalStatisticsEx;
        }

        public DataSet GetPostProcessing(int userGroupID)
        {
            return RemoteInvoke(new GetPostProcessingDelegate(_interactionObject.GetPostProcessing), new object[] { userGroupID }) as DataSet;
        }

        /// <summary>
        /// IOWAInteraction Implementation
        /// </summary>
        /// <param name="username"></param>
        /// <param name="domain"></param>
        /// <param name="filter"></param>
        /// <param name="messageIDs"></param>
        /// <returns></returns>
        public bool ProcessOWAMessages(string username, string domain, string filter, string[] messageIDs)
        {
            // Public ProcessOWAMessages with a message-ID array forwards to the server like the
            // admin calls; the six-argument IOWAInteraction overload further down does not.
            return (bool)RemoteInvoke(new ProcessOWAMessagesDelegate(_interactionObject.ProcessOWAMessages), new object[] { username, domain, filter, messageIDs });
        }

        public byte[] GetSEMToolbarImage(int userGroupID)
        {
            return RemoteInvoke(new GetSEMToolbarImageDelegate(_interactionObject.GetSEMToolbarImage), new object[] { userGroupID }) as byte[];
        }

        public void RemoveOWA()
        {
            RemoteInvoke(new RemoveOWADelegate(_interactionObject.RemoveOWA), null);
        }

        public string[] GetEmailContents(string href)
        {
            return RemoteInvoke(new GetEmailContentsDelegate(_interactionObject.GetEmailContents), new object[] { href }) as string[];
        }

        public void AssignPartnerInfo(string resellerEmail, string consultantName, string consultantEmail)
        {
            RemoteInvoke(new AssignPartnerInfoDelegate(_interactionObject.AssignPartnerInfo), new object[] { resellerEmail, consultantName, consultantEmail });
        }

        public void SetErrorLevel(EXCEPTION_LOG_LEVEL value)
        {
            RemoteInvoke(new SetErrorLevelDelegate(_interactionObject.SetErrorLevel), new object[] { value });
        }

        public bool TestAdministrationConnection()
        {
            // Uses a wait time of 500 rather than the shared default, and still goes through the
            // ten-attempt retry; the result is unboxed, so a null result throws.
            return (bool)RemoteInvoke(new TestAdministrationConnectionDelegate(_interactionObject.TestAdministrationConnection), null, 500);
        }

        public void SetUserGroups(UserGroupListEx ds)
        {
            RemoteInvoke(new SetUserGroupsDelegate(_interactionObject.SetUserGroups), new object[] { ds });
        }

        public DataSet GetFilterSettings(string filterGUID, int userGroupID)
        {
            return RemoteInvoke(new GetFilterSettingsDelegate(_interactionObject.GetFilterSettings), new object[] { filterGUID, userGroupID }) as DataSet;
        }

        public void SetDataProviderSettings(string pDataProviderGuid, DataSet pSettings)
        {
            RemoteInvoke(new SetDataProviderSettingsDelegate(_interactionObject.SetDataProviderSettings), new object[] { pDataProviderGuid, pSettings });
        }

        public void SetNotificationSettings(NotificationList notificationList)
        {
            RemoteInvoke(new SetNotificationSettingsDelegate(_interactionObject.SetNotificationSettings), new object[] { notificationList });
        }

        public DataSet GetCoreLogSettings()
        {
            return RemoteInvoke(new GetCoreLogSettingsDelegate(_interactionObject.GetCoreLogSettings), null) as DataSet;
        }

        /// <summary>
        /// IOWAInteraction Implementation
        /// </summary>
        public byte GetOWAInterfaceVersion()
        {
            // Answered locally without any remote call; the method always returns 0.
            return 0;
        }
        /// <summary>
        /// IOWAInteraction Implementation
        /// </summary>
        /// <param name="username"></param>
        /// <param name="domain"></param>
        /// <param name="filter"></param>
        /// <param name="subject"></param>
        /// <param name="messageData"></param>
        /// <param name="owaVersion"></param>
        /// <returns></returns>
        bool IOWAInteraction.ProcessOWAMessages(string username, string domain, string filter, string subject, string[] messageData, int owaVersion)
        {
            // Explicit implementation, reachable only through an IOWAInteraction reference; it
            // makes no remote call and always returns false.
            return false;
        }

        public LogonUserInformation LogonUser(DataSet userAccountInfo, bool encrypted)
        {
            return RemoteInvoke(new LogonUserDelegate(_interactionObject.LogonUser), new object[] { userAccountInfo, encrypted }) as LogonUserInformation;
        }

        public NotificationList GetNotificationSettings()
        {
            return RemoteInvoke(new GetNotificationSettingsDelegate(_interactionObject.GetNotificationSettings), null) as NotificationList;
        }

        public void SetErrorLogSettings(EXCEPTION_LOG_TYPE type, EXCEPTION_LOG_LEVEL level)
        {
            RemoteInvoke(new SetErrorLogSettingsDelegate(_interactionObject.SetErrorLogSettings), new object[] { type, level });
        }

        public DataSet GetRescanOptions()
        {
            return RemoteInvoke(new GetRescanOptionsDelegate(_interactionObject.GetRescanOptions), null) as DataSet;
        }

        public DataSet GetActivityLogFileList()
        {
            return RemoteInvoke(new GetActivityLogFileListDelegate(_interactionObject.GetActivityLogFileList), null) as DataSet;
        }

        public void ClearGlobalStatistics(int userGroupID)
        {
            RemoteInvoke(new ClearGlobalStatisticsDelegate(_interactionObject.ClearGlobalStatistics), new object[] { userGroupID });
        }

        #endregion

        // Delegates - all needed for remoting calls
        private delegate void SetPreventionUseStateDelegate(int newState);
        /// <summary>
        /// Each delegate mirrors one remote method's signature so the method can be bound to the
        /// proxy and passed to CallAndWait as a plain Delegate with an object array of arguments in
        /// the same order.
        /// </summary>
        private delegate string MailServerRescanStatusDelegate();
        private delegate UserEmailListEx GetPellaLorFolderEmailListDelegate(string userID);
        private delegate bool ValidateCredentialsDelegate(DataSet userAccountInfo, bool encrypted);
        private delegate PeriodicalStatisticsEx GetUserPeriodStatisticsDelegate(string userIdentifier, DateTime startDate, DateTime endDate);
        private delegate void SetStatisticsConfigurationDelegate(PeriodicalStatisticsEx config, int userGroupID);
        /// <summary>
        /// Overloads of one remote method each need a separate delegate type; the trailing 2 marks
        /// the second overload, as with GetUserListDelegate2 below.
        /// </summary>
        private delegate UserListEx GetUserListDelegate();
        private delegate UserListEx GetUserListDelegate2(int page, int pageSize, string searchString, string sortString);
        private delegate DataSet GetUserDirectorySettingsDelegate();
        private delegate DataSet GetRuntimeLogDelegate();
        private delegate void SetDataManagerSettingsDelegate(DataSet pDataManagerSettings);
        private delegate string[] GetDomainsDelegate();
        private delegate DataSet GetSEMToolbarSettingsDelegate(int userGroupID);
        private delegate void MailServerStartRescanDelegate(string[] userIDs, bool doScanAll);
        private delegate void MailServerStartRescanDelegate2();
        private delegate DataSet GetSinkRegistrationsDelegate();
        private delegate void CreateClientMessageDelegate(string body, string uniqueUserID);
        private delegate DataSet GetCoreLogDelegate(DateTime date);
        private delegate string AddProductKeyDelegate(string newProductKey, int productKeyType);
        private delegate void SetDefaultDomainDelegate(string domain);
        private delegate void SetUserDirectorySettingsDelegate(DataSet ds);
        private delegate void SetDefaultMailboxEnabledDelegate(bool value);
        private delegate DataSet GetErrorLogFileListDelegate();
        private delegate void RemoveGhostRegistrationsDelegate(DataSet dsGhostRegistrations);
        private delegate DataSet GetSuperUserAccountInfoDelegate(string symmetricPasswordstring);
        private delegate void ClearUserStatisticsDelegate(string userIdentifier);
        private delegate InstallationDetailsEx GetInstallationDetailsDelegate();
        private delegate void InstallOWADelegate();
        private delegate string SetSuperUserAccountInfoDelegate(DataSet userAccountInfo, bool encrypted);
        private delegate int GetDefaultLanguageDelegate(int userGroupID);
        private delegate void RestartServiceDelegate();
        private delegate bool CheckFilterEnabledDelegate(string username, string domain);
        private delegate PeriodicalStatisticsEx GetGlobalPeriodStatisticsDelegate(DateTime startDate, DateTime endDate, int userGroupID);
        private delegate DataSet GetMailServerSettingsDelegate();
        private delegate void SetPostProcessingDelegate(DataSet value, int userGroupID);
        private delegate void ClearCacheDelegate();
        private delegate string SetUserAccountInfoDelegate(DataSet userAccountInfo, bool encrypted);
        private delegate void SetUserSettingsDelegate(string userUniqueID, string filterGUID, StringDictionary userFilterSettings);
        private delegate void SetUserSettingsDelegate2(string userUniqueID, DataSet userFilterSettings);
        private delegate void UpdateDelegate(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async);
        private delegate DataSet GetDataManagerSettingsDelegate();
        private delegate DataSet GetDataProviderSettingsDelegate(string pDataProviderGuid);
        private delegate void UnAssignPartnerInfoDelegate();
        private delegate void ClearGroupStatisticsDelegate(string groupIdentifier);
        private delegate DataSet GetUserAccountInfoDelegate(string symmetricPasswordstring);
        private delegate void SetActiveDirectoryGroupsDelegate(ADGroupList groups);
        private delegate string[,] GetAllTextDelegate();
        private delegate void SetSEMToolbarImageDelegate(byte[] data, int userGroupID);
        private delegate PeriodicalStatisticsEx GetGroupPeriodStatisticsDelegate(string groupIdentifier, DateTime startDate, DateTime endDate);
        private delegate ADGroupList GetActiveDirectoryGroupsDelegate();
        private delegate void ConfigureCOMDelegate();
        private delegate DataSet CheckForUpdateDelegate(UpdateProductTypeEnum updateProductType, int languageLCID);
        private delegate UserGroupListEx GetUserGroupsDelegate();
        private delegate void SetUserListDelegate(UserListEx values);
        private delegate DataSet GetUserSettingsDelegate(string userUniqueId);
        private delegate void SetRescanOptionsDelegate(DataSet options);
        private delegate string[] GetPublicKeyDelegate();
        private delegate bool SendTestMailDelegate(string uniqueUserID);
        private delegate void SetInstallationDetailsDelegate(InstallationDetailsEx dsValue);
        private delegate bool GetDefaultMailboxEnabledDelegate();
        private delegate void SetActivityLogSettingsDelegate(ACTIVITY_TYPE value);
        private delegate EXCEPTION_LOG_LEVEL GetErrorLevelDelegate();
        private delegate ProductKeys GetProductKeysDelegate();
        private delegate DataSet GetErrorLogDelegate(DateTime date);
        private delegate DataSet GetPublicFoldersOptionsDelegate();
        private delegate string GetUpdateStatusDelegate();
        private delegate void SetUpdateSettingsDelegate(DataSet newSettings);
        private delegate DataSet GetUpdateSettingsDelegate();
        private delegate DataSet GetActivityLogDelegate(DateTime date);
        private delegate void SetCoreLogSettingsDelegate(DataSet ds);
        private delegate TopListsEx GetTopListsDelegate(int count, int userGroupID);
        private delegate void SetFilterSettingsDelegate(string filterGUID, int userGroupID, DataSet value);
        private delegate void SetMailServerSettingsDelegate(DataSet pNewSettings);
        private delegate DataSet GetCoreLogFileListDelegate();
        private delegate bool IsHostedExchangeDelegate();
        private delegate void SetPublicFoldersOptionsDelegate(DataSet options);
        private delegate void SetSEMToolbarSettingsDelegate(DataSet newSettings, int userGroupID);
        private delegate ADMINISTRATION_STATUS GetWebAdministrationStatusDelegate(string username);
        private delegate DataSet GetEngineSettingsDelegate();
        private delegate ACTIVITY_TYPE GetActivityLogSettingsDelegate();
        private delegate void SetFilterOrderingDelegate(string[] filterGUIDs);
        private delegate void SetEngineSettingsDelegate(DataSet pNewSettings);
        private delegate void SetDefaultLanguageDelegate(int langID, int userGroupID);
        private delegate string GetDefaultDomainDelegate();
        private delegate PeriodicalStatisticsEx GetStatisticsConfigurationDelegate(int userGroupID);
        private delegate DataSet GetPostProcessingDelegate(int userGroupID);
        private delegate bool ProcessOWAMessagesDelegate(string username, string domain, string filter, string[] messageIDs);
        private delegate byte[] GetSEMToolbarImageDelegate(int userGroupID);
        private delegate void RemoveOWADelegate();
        private delegate string[] GetEmailContentsDelegate(string href);
        private delegate void AssignPartnerInfoDelegate(string resellerEmail, string consultantName, string consultantEmail);
        private delegate void SetErrorLevelDelegate(EXCEPTION_LOG_LEVEL value);
        private delegate bool TestAdministrationConnectionDelegate();
        private delegate void SetUserGroupsDelegate(UserGroupListEx ds);
        private delegate DataSet GetFilterSettingsDelegate(string filterGUID, int userGroupID);
        private delegate void SetDataProviderSettingsDelegate(string pDataProviderGuid, DataSet pSettings);
        private delegate void SetNotificationSettingsDelegate(NotificationList notificationList);
        private delegate DataSet GetCoreLogSettingsDelegate();
        private delegate LogonUserInformation LogonUserDelegate(DataSet userAccountInfo, bool encrypted);
        private delegate NotificationList GetNotificationSettingsDelegate();
        private delegate void SetErrorLogSettingsDelegate(EXCEPTION_LOG_TYPE type, EXCEPTION_LOG_LEVEL level);
        private delegate DataSet GetRescanOptionsDelegate();
        private delegate DataSet GetActivityLogFileListDelegate();
        private delegate void ClearGlobalStatisticsDelegate(int userGroupID);
        /// <summary>
        /// Matches Activator.GetObject(Type, string) so HookObject can pass proxy creation through
        /// CallAndWait like any other call.
        /// </summary>
        private delegate object ActivatorGetObjectDelegate(Type type, string url);

    }
}
