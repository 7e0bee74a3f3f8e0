/*
 * Exposes the SMTP engine's administration operations to a remote administration client through
 * one instance, published under the engine's remoting application name. Most methods forward to a
 * process-wide manager: routing, user and domain directories, policies, plug-in services,
 * statistics, diagnostics logs, clustering or licensing. They turn any exception into a log entry
 * and a neutral result such as null, false, zero or Guid.Empty, so callers have to read those
 * values as possible failures. Most policy edits take a read lock on the policy manager and then
 * on the policy, change the live policy object, then copy it into the stored policy list and save
 * that list. GetInstallationDetails gathers license, antivirus and plug-in data into one typed
 * data set.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.MailSink;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Server;
using PellaLor.Common.Windows;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.License;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Net.Distributed.Messaging;
using PellaLor.SMTP.Plugin.v1.Client.Service;
using PellaLor.SMTP.Plugin.v1.Server;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Web.Controls.Administration;
using ADGroupList = PellaLor.Common.Data.Schemas.ADGroupList;
using ADGroupListEx = PellaLor.Common.Data.Schemas.ADGroupListEx;
using InstallationDetailsEx = PellaLor.SMTP.Data.Schemas.InstallationDetailsEx;
using LogonUserInformationEx = PellaLor.SMTP.Data.Schemas.LogonUserInformationEx;
using PeriodStatisticsEx = PellaLor.Common.Data.Schemas.PeriodStatisticsEx;
using TopMailboxStatisticsEx = PellaLor.Common.Data.Schemas.TopMailboxStatisticsEx;
#endregion

namespace PellaLor.SMTP.Administration
{
    /// <summary>
    /// Collects administration interface calls
    /// </summary>
    public sealed partial class SMTPServerAdministrationInterface : ServerAdministrationInterface, PellaLor.SMTP.Web.Controls.Administration.IAdminInteraction, ISingleton
    {
        #region Singleton
        /// <summary>
        /// Stores the singleton instance of this class
        /// </summary>
        private static readonly SMTPServerAdministrationInterface _instance;

        /// <summary>
        /// Gets the <see cref="Current"/> instance of the singleton object
        /// </summary>
        public static SMTPServerAdministrationInterface Current
        {
            get
            {
                // Null when the static constructor caught an exception while creating the
                // instance, so callers must allow for a missing singleton.
                return _instance;
            }
        }

        /// <summary>
        /// Publishes the interface under the engine's remoting name, which the site's administration client connects to.
        /// </summary>
        private SMTPServerAdministrationInterface()
            : base(WhitelabelConfiguration.EngineRemotingApplicationName)
        {
        }

        /// <summary>
        /// Resolves the static singleton lifetime details.
        /// </summary>
        static SMTPServerAdministrationInterface()
        {
            try
            {
                // Runs once in the type initializer, before the first use of any static member;
                // catching here keeps a failure from becoming a type initialization error and
                // leaves _instance null instead.
                _instance = new SMTPServerAdministrationInterface();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
        }

        /// <summary>
        /// Gets the desired dispose strategy of this <see cref="SMTPServerAdministrationInterface"/> instance.
        /// </summary>
        /// <value>The singleton dispose strategy.</value>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.DisposeOnlyWhenLastUnreferenced;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SMTPServerAdministrationInterface()
        {
            try
            {
                // Finalizer path: Dispose is called with false, the dispose-pattern flag for
                // finalization, and any exception is logged because an exception escaping a
                // finalizer would end the process.
                Dispose(false);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        #endregion

        #region members

        /// <summary>
        /// The value determining whether this <see cref="SMTPServerAdministrationInterface"/>
        /// instance has been disposed of.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// The value determining whether this <see cref="SMTPServerAdministrationInterface"/>
        /// instance has been started.
        /// </summary>
        bool _started;

        /// <summary>
        /// The synchronization lock object of this <see cref="SMTPServerAdministrationInterface"/> instance.
        /// </summary>
        readonly IReaderWriterLock SyncLock = new ReaderWriterLock();
        #endregion

        #region IRemoteAdministration Members

        /// <summary>
        /// Tests the connection from the admin tool.
        /// </summary>
        public bool TestAdministrationConnection()
        {
            // Reaching this method at all proves that the remoting channel works, so the answer is
            // a constant true; a broken connection surfaces as a remoting exception on the calling
            // side instead.
            return true;
        }

        /// <summary>
        /// Casting the client's byte to PerformanceCounterTypeEnum never fails, even for a value
        /// outside the enum's defined members, so such a value reaches GetValue unchanged; any
        /// failure there is logged and reported as 0.
        /// </summary>
        public override long GetPerformanceValue(byte type)
        {
            try
            {
                PerformanceCounterTypeEnum counterType = (PerformanceCounterTypeEnum)type;
                return SMTPPerformanceMonitor.Current.PerformanceCounters.GetValue(counterType);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns the RSA public key as a two-element jagged array with the exponent at index 0
        /// and the modulus at index 1, so the client has to read them in that order; null means
        /// reading the key threw.
        /// </summary>
        public byte[][] GetPublicKey()
        {
            try
            {
                var rsa = Common.Security.Cryptography.PublicKey;
                return new byte[][]{rsa.Exponent, rsa.Modulus};
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Fills the InstallationDetailsEx data set one table after another: installation, policy
        /// actions, filters, plug-in services, mail sinks, user directory. Each table is loaded
        /// between BeginLoadData and EndLoadData and then accepted, so its rows reach the client in
        /// the Unchanged state. An exception stops the filling but is only logged, so a partly
        /// filled data set is still returned; null comes back only if the data set itself could not
        /// be created.
        /// </summary>
        public InstallationDetailsEx GetInstallationDetails()
        {
            // trial becomes true as soon as any license reports IsDisabled, and pro as soon as any
            // reports IsPro; with a null or empty license list both stay false. Example: licenses
            // [disabled, pro] give trial = true and pro = true.
            bool trial = false, pro = false;

            InstallationDetailsEx data = null;
            try
            {
                data = new InstallationDetailsEx();
                List<LicenseData> licenses = SMTPLicenseManagementFactory.Current.GetLicenseData();
                if (licenses != null)
                {
                    foreach (LicenseData license in licenses)
                    {
                        if (license.IsDisabled)
                        {
                            trial = true;
                        }

                        if (license.IsPro)
                        {
                            pro = true;
                        }
                    }
                }

                data.Installation.BeginLoadData();
                {
                    // Without an antivirus core, both version strings stay empty and the date
                    // stays DateTime.MinValue, and these values are still written to the row.
                    string engineVersion = string.Empty, databaseVersion = string.Empty;
                    DateTime databaseDate = DateTime.MinValue;
                    // The using disposes the object obtained from AntivirusCore.Current as soon as
                    // the engine information has been read.
                    using (AntivirusCore av = AntivirusCore.Current)
                    {
                        if (av != null)
                        {
                            av.GetEngineInformation(out engineVersion, out databaseVersion, out databaseDate);
                            // The definition date from the engine is replaced by the one kept in
                            // the configuration, so only the two version strings come from
                            // GetEngineInformation.
                            databaseDate = Configuration.AntivirusDefinitionDate;
                        }
                    }
                    // Exactly one installation row is written; the argument order has to match the
                    // column order of the typed table's generated AddInstallationRow method.
                    data.Installation.AddInstallationRow(
                        Configuration.InstallationID,
                        EnvironmentEx.ProductVersion,
                        SMTPConfiguration.CoreVersion,
                        engineVersion,
                        databaseVersion,
                        databaseDate,
                        Convert.ToByte(SMTPConfiguration.UserDirectoryType),
                        EnvironmentEx.Is64BitMode,
                        trial,
                        false,
                        pro,
                        Configuration.InstallationPath,
                        EnvironmentEx.PlatformName,
                        EnvironmentEx.ProductFrameworkVersion,
                        (byte)SMTPConfiguration.LoginType,
                        Configuration.LastLoginUserID);
                    data.Installation.EndLoadData();
                    data.Installation.AcceptChanges();
                }

                data.PolicyActions.BeginLoadData();
                // Every GUID in PluginOrder is tried as a policy action. Only an instance that
                // exists, has a web administration type and is allowed gets a row, and each
                // instance obtained is passed to ReleaseInstanceOf after use.
                foreach (Guid guid in PluginManager.Current.PluginOrder)
                {
                    // As for filters, the version, path and type name come from the assembly of the
                    // action's administration type (its information provider's WebAdministration).
                    IPolicyAction pluginAdminInfo = PluginManager.Current.NewPolicyActionInstance(guid);
                    if ((pluginAdminInfo != null) && (pluginAdminInfo.InformationProvider.WebAdministration != null) && (pluginAdminInfo.PluginAllowed))
                    {
                        data.PolicyActions.AddPolicyActionsRow(((IPluginModule)pluginAdminInfo).GetModuleFullName(2057),
                                                               System.Reflection.Assembly.GetAssembly(pluginAdminInfo.InformationProvider.WebAdministration).GetName().Version.ToString(4),
                                                               ((IPluginModule)pluginAdminInfo).GetModuleDescription(2057),
                                                               ((IPluginModule)pluginAdminInfo).ModuleGUID,
                                                               System.Reflection.Assembly.GetAssembly(pluginAdminInfo.InformationProvider.WebAdministration).Location,
                                                               pluginAdminInfo.InformationProvider.WebAdministration.FullName,
                                                               ((IPolicyAction)pluginAdminInfo).ActionOrder,
                                                               pluginAdminInfo is ISystemPlugin);
                    }
                    PluginManager.Current.ReleaseInstanceOf(pluginAdminInfo);
                }
                data.PolicyActions.EndLoadData();
                data.PolicyActions.AcceptChanges();

                data.Filters.BeginLoadData();
                // The same GUID order is walked again, this time as mail filters. A filter gets a
                // row only with a global settings administration type and PluginAllowed, and every
                // non-null instance is released whether or not it got a row.
                foreach (Guid guid in PluginManager.Current.PluginOrder)
                {
                    IMailFilter pluginAdminInfo = PluginManager.Current.NewMailFilterInstance(guid);
                    if ((pluginAdminInfo != null))
                    {
                        if ((pluginAdminInfo.InformationProvider.WebGlobalSettingsAdministration != null) && (pluginAdminInfo.PluginAllowed))
                        {
                            // Besides the assembly data, the row takes the filter's
                            // DefaultFilterOrder; the fixed false and null arguments are written
                            // the same for every filter.
                            data.Filters.AddFiltersRow(((IPluginModule)pluginAdminInfo).GetModuleFullName(2057),
                                                       System.Reflection.Assembly.GetAssembly(((IMailFilter)pluginAdminInfo).InformationProvider.WebGlobalSettingsAdministration).GetName().Version.ToString(4),
                                                       ((IPluginModule)pluginAdminInfo).GetModuleDescription(2057),
                                                       ((IPluginModule)pluginAdminInfo).ModuleGUID,
                                                       System.Reflection.Assembly.GetAssembly(((IMailFilter)pluginAdminInfo).InformationProvider.WebGlobalSettingsAdministration).Location,
                                                       ((IMailFilter)pluginAdminInfo).InformationProvider.WebGlobalSettingsAdministration.FullName,
                                                       false,
                                                       ((IMailFilter)pluginAdminInfo).InformationProvider.DefaultFilterOrder,
                                                       null,
                                                       pluginAdminInfo is ISystemPlugin);
                        }
                        PluginManager.Current.ReleaseInstanceOf(pluginAdminInfo);
                    }
                }

                data.Filters.EndLoadData();
                data.Filters.AcceptChanges();

                data.PluginService.BeginLoadData();
                // Services come from the running plug-in host rather than from PluginOrder. One is
                // listed when it has PluginAdmin set or is a system plug-in marked Visible; a null
                // entry fails both tests and is skipped.
                foreach (IPluginService pluginService in Engine.Current.PluginHost.PluginServiceManager.PluginServices)
                {
                    if ((pluginService != null && pluginService.PluginAdmin) ||
                        ((pluginService is ISystemPlugin) &&
                         ((ISystemPlugin)pluginService).Visible))
                    {
                        // The row also carries the started state, the administration control type
                        // name and the certification state. PluginOrder is narrowed with
                        // Convert.ToByte, which throws for a value outside 0 to 255 and so ends
                        // the filling at this table.
                        data.PluginService.AddPluginServiceRow(pluginService.GetModuleFullName(2057),
                                                               System.Reflection.Assembly.GetAssembly(pluginService.GetType()).GetName().Version.ToString(4),
                                                               pluginService.GetModuleDescription(2057),
                                                               pluginService.ModuleGUID,
                                                               pluginService.IsStarted,
                                                               System.Reflection.Assembly.GetAssembly(pluginService.GetType()).Location,
                                                               GetPluginServiceAdministrationTypeName(pluginService),
                                                               Convert.ToByte(pluginService.PluginOrder),
                                                               PluginCertificationManager.Current.IsCertified(pluginService),
                                                               pluginService is ISystemPlugin,
                                                               (byte)pluginService.PluginVisibleTo);
                    }
                }
                data.PluginService.EndLoadData();
                data.PluginService.AcceptChanges();

                data.PluginMailSink.BeginLoadData();
                // Mail sinks need both PluginAdmin and PluginAllowed to appear; unlike services,
                // their administration type name column is left null.
                foreach (IPluginMailSink sink in Engine.Current.PluginHost.PluginMailSinkManager.SinkInstances)
                {
                    if ((sink != null) && (sink.PluginAdmin) && (sink.PluginAllowed))
                    {
                        data.PluginMailSink.AddPluginMailSinkRow(sink.GetModuleFullName(2057),
                                                                 System.Reflection.Assembly.GetAssembly(sink.GetType()).GetName().Version.ToString(4),
                                                                 sink.GetModuleDescription(2057),
                                                                 sink.ModuleGUID,
                                                                 System.Reflection.Assembly.GetAssembly(sink.GetType()).Location,
                                                                 null,
                                                                 Convert.ToByte(sink.PluginOrder),
                                                                 PluginCertificationManager.Current.IsCertified(sink),
                                                                 sink is ISystemPlugin);
                    }
                }
                data.PluginMailSink.EndLoadData();
                data.PluginMailSink.AcceptChanges();

                // The user directory table is opened and accepted without adding rows, so the
                // client always receives it empty.
                data.UserDirectory.BeginLoadData();
                data.UserDirectory.EndLoadData();
                data.UserDirectory.AcceptChanges();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return data;
        }

        /// <summary>
        /// The type name of a plug-in service's administration control, which the site's plug-ins page lists the service by
        /// and creates the control from (in the service's assembly). PluginAdmin only says that there is one: the control
        /// is the PluginServiceAdministration of the service's assembly that bears the service's name (UsergroupDataChecker-
        /// Service: UsergroupDataCheckerAdministration, Pop3ConnectorService: Pop3ConnectorAdministration); null if none.
        /// </summary>
        private static string GetPluginServiceAdministrationTypeName(IPluginService pluginService)
        {
            // The $ anchor cuts only a trailing "Service": "MailService" gives "Mail", while
            // "ServiceHost" stays unchanged.
            string name = System.Text.RegularExpressions.Regex.Replace(pluginService.GetType().Name, "Service$", String.Empty);
            Type[] types;
            // GetTypes throws ReflectionTypeLoadException when some types of the assembly cannot
            // be loaded; the types that did load are taken from the exception, and the null
            // entries it holds are skipped by the type != null test below.
            try { types = pluginService.GetType().Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types; }
            // The first type in assembly order wins: it must be concrete, start with the stripped
            // name (ordinal, case-sensitive) and derive from PluginServiceAdministration. With
            // PluginAdmin false nothing matches, and the loop ends with null.
            foreach (Type type in types)
                if (pluginService.PluginAdmin && type != null && !type.IsAbstract && type.Name.StartsWith(name, StringComparison.Ordinal) &&
                    typeof(PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginServiceAdministration).IsAssignableFrom(type))
                    return type.FullName;
            return null;
        }

        /// <summary>
        /// Gets the routing settings
        /// </summary>
        /// <returns>the routing settings</returns>
        public ISettings GetRoutingList()
        {
            // Null signals a logged failure; DeleteRoutings casts this result to RoutingList and
            // enumerates it.
            try
            {
                return RoutingManager.Current.GetSettings();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Sets the routing settings
        /// </summary>
        /// <param name="settings">routing settings to be set</param>
        public void SetRoutingList(ISettings settings)
        {
            try
            {
                // A failed save is only logged, so the caller gets no sign of the failure.
                RoutingManager.Current.SetSettings(settings);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Gets the smtp list of servers
        /// </summary>
        /// <returns>list of servers</returns>
        public string[] GetServerIPAddresses()
        {
            try
            {
                return RoutingManager.Current.GetServerIPAddresses();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Gets a list of routing errors
        /// </summary>
        /// <returns>A list of routing errors</returns>
        public object[] GetRoutingDomainErrors()
        {
            // Collects each distinct mail domain of every user in the current user directory and
            // asks the routing manager which of them have no outbound route. The result is a
            // two-element array: index 0 is a List<string> of unreachable domains, and index 1 is
            // a bool telling whether remote domains are available. Null means an exception was
            // logged.
            List<string> tokens = new List<string>();
            List<string> unreachableDomains = null;
            bool remoteDomainsAvailable = false;
            try
            {
                PluginUserList userList = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers;
                // One list is reused for all users and cleared after each, so it only ever holds
                // the addresses of the user being processed.
                List<string> smtpAddrList = new List<string>(4);
                for (int index = 0, count = userList.Count; index != count; index++)
                {
                    // getting all smtp domain
                    smtpAddrList.AddRange(userList[index].SecondarySMTPAddresses);
                    smtpAddrList.Add(userList[index].PrimarySMTPAddress);
                    for (int smtpIndex = 0, count2 = smtpAddrList.Count; smtpIndex != count2; smtpIndex++)
                    {
                        string emailAddress = smtpAddrList[smtpIndex].ToLower();
                        MailStrategy.EmailAddressData parts = MailStrategy.SplitEmailAddress(emailAddress);
                        // An address that SplitEmailAddress cannot split gives
                        // EmailAddressData.Empty and is skipped.
                        if ((parts != MailStrategy.EmailAddressData.Empty) &&
                            (!tokens.Contains(parts.Domain)))
                        {
                            tokens.Add(parts.Domain);
                        }
                    }

                    smtpAddrList.Clear();
                }

                // With no domains at all, the routing manager is not asked, and the answer is an
                // empty list with remote domains unavailable.
                if (tokens.Count != 0)
                {
                    List<string> discoveredUnreachableDomains;
                    RoutingManager.Current.DiscoveryOutboundRoute(tokens, out discoveredUnreachableDomains, out remoteDomainsAvailable);
                    // The discovered domains are copied into a new list, and that copy is what the
                    // caller receives.
                    unreachableDomains = new List<string>(discoveredUnreachableDomains);
                }
                else
                {
                    remoteDomainsAvailable = false;
                    unreachableDomains = new List<string>();
                }

                return new object[] { unreachableDomains, remoteDomainsAvailable };
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        public void CheckOutboundRoutings()
        {
            try
            {
                // The result is discarded, so the caller learns nothing about unreachable domains.
                // GetRoutingDomainErrors catches and logs its own exceptions, so this catch only
                // sees what escapes that method.
                GetRoutingDomainErrors();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Checks the validity of an smtp routing address
        /// </summary>
        /// <param name="port"> routing port </param>
        public bool CheckRoutingAddress(string address, ushort port)
        {
            try
            {
                // False covers both a failed check and an exception, which is logged.
                return RoutingManager.Current.CheckRouting(address, port);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public bool CheckRouting(Guid uniqueID)
        {
            try
            {
                return RoutingManager.Current.CheckRouting(uniqueID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        /// <summary>
        /// Removes one usergroup's routes by saving a routing list rebuilt from every route whose
        /// UsergroupID differs; Guid.Empty leaves the routing untouched. Example: routes for groups
        /// G1, G2, G1 with usergroupID G1 save a list that holds only the G2 route.
        /// </summary>
        private void DeleteRoutings(Guid usergroupID)
        {
            if (usergroupID != Guid.Empty)
            {
                RoutingList routes = this.GetRoutingList() as RoutingList;
                RoutingList routesForDelete = new RoutingList();
                foreach (RoutingEntry route in routes)
                {
                    if (route.UsergroupID != usergroupID)
                    {
                        routesForDelete.Add(route);
                    }
                }
                this.SetRoutingList(routesForDelete);
            }
        }

        public override ADGroupList GetActiveDirectoryGroups()
        {
            try
            {
                // Answers with a newly constructed ADGroupListEx and fills nothing into it here.
                return new ADGroupListEx();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public LogonUserInformationEx Login(LogonUserInformationEx loginInfo)
        {
            try
            {
                // The logon data goes to whichever user directory is current at the time of the
                // call; null also comes back when the call throws.
                return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.Login(loginInfo);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return null;
        }

        public PluginUserList GetUserList()
        {
            try
            {
                return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUserList();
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
                ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.SetUserList(list);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Check the given email addresses
        /// </summary>
        public bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
        {
            try
            {
                // False is also the answer when the check throws, so it cannot be told apart from
                // the directory's own false.
                return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.CheckEmailExist(emailAddr, excludeUserIDInCheck);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Check the given email addresses
        /// </summary>
        public string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck)
        {
            try
            {
                return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.CheckOutSMTPAddresses(smtpAddresses, excludeUserIDInCheck);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            // On an exception an empty array is returned rather than null, so callers can
            // enumerate the result without a null check.
            return new string[0];
        }

        /// <summary>
        /// Validates the given user name.
        /// </summary>
        public bool ValidateUsername(string username, Guid excludeUserIDInCheck)
        {
            try
            {
                return ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.ValidateUsername(username, excludeUserIDInCheck);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data)
        {
            // The base class creates the usergroup, and only a non-empty GUID counts as success.
            // The new GUID is then stored in the routing data, and the
            // ROUTINGCREATENEWUSERGROUPROUTINGS event carries that data to its subscribers, so
            // data must not be null when creation succeeds. Exceptions are not caught here.
            Guid guid = base.CreateUsergroup(usergroup);
            if (guid != Guid.Empty)
            {
                data.UsergroupID = guid;
                SolutionEventPool.Current.FireEvent("ROUTINGCREATENEWUSERGROUPROUTINGS", new ObjectEventArgs(data));
            }
            return guid;
        }

        public override void DeleteUsergroup(Guid usergroupID)
        {
            // The base deletion runs first and outside the try, so a failure there reaches the
            // caller and no ROUTINGDELETENEWUSERGROUPROUTINGS event is raised; only failures while
            // firing the event are caught.
            base.DeleteUsergroup(usergroupID);
            try
            {
                SolutionEventPool.Current.FireEvent("ROUTINGDELETENEWUSERGROUPROUTINGS", new ObjectEventArgs(usergroupID));
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
        }

        public void LoginUsergroup(Guid usergroupID, Guid mailboxID)
        {
            try
            {
                // Errors are published at Error level only while the exception log is enabled;
                // otherwise nothing records them.
                SMTPLicenseManagementFactory.Current.LoginNewUsergroup(usergroupID, mailboxID);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
        }

        public void SetUserDirectoryType(UserDirectoryTypeEnum type)
        {
            try
            {
                // This changes the provider's directory type, so later calls that read the
                // provider's Current may reach a different user directory.
                ObjectContainer.ResolveSingleton<UserDirectoryProvider>().SetUserDirectoryType(type);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public ISettings GetUserDirectorySettings()
        {
            try
            {
                // The current directory is cast to IPluginConfigurable; a directory without that
                // interface throws InvalidCastException, which is logged and yields null.
                return ((IPluginConfigurable)ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current).GetSettings();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void SetUserDirectorySettings(ISettings settings)
        {
            try
            {
                ((IPluginConfigurable)ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current).SetSettings(settings);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void UpdateUserListBasedOnCriteria(Guid usergroupID)
        {
            try
            {
                ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.UpdateUserListBasedOnCriteria(usergroupID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void RegenerateAndSendPassword(Guid uniqueUserID)
        {
            IUserDirectory userDirectory = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current;
            // Only a database directory can regenerate passwords; for any other directory type the
            // call does nothing. Exceptions are not caught here and reach the remote caller.
            if (userDirectory.UserDirectoryType == UserDirectoryTypeEnum.DatabaseDirectory)
            {
                (userDirectory as ISMTPDatabaseUserDirectory).RegenerateAndSendPassword(uniqueUserID);
            }
        }

        public IDomainDirectory GetDomainDirectory()
        {
            try
            {
                return ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void AddDomain(IDomain domain)
        {
            // The current directory is cast with as to DomainDirectoryProvider.DomainDirectory;
            // any other implementation gives null, and the resulting NullReferenceException is
            // logged, so the domain is not added.
            try
            {
                (ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current as DomainDirectoryProvider.DomainDirectory).AddDomain(domain);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void UpdateDomain(IDomain domain)
        {
            // Same cast and failure handling as in AddDomain: another directory implementation
            // leaves the domain unchanged, and only a log entry shows it.
            try
            {
                (ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current as DomainDirectoryProvider.DomainDirectory).UpdateDomain(domain);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void DeleteDomain(IDomain domain)
        {
            // Same cast and failure handling as in AddDomain, so a failed deletion is visible only
            // in the log.
            try
            {
                (ObjectContainer.ResolveSingleton<DomainDirectoryProvider>().Current as DomainDirectoryProvider.DomainDirectory).DeleteDomain(domain);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Reorders a policy's inbound mail filters to the sequence of module GUIDs given and saves
        /// the policy. The policy's write lock is held for the whole change, and an array whose
        /// length differs from the number of inbound filters is ignored silently. Example: filters
        /// [A, B, C] with order [C, A, B] are rebuilt as C, A, B. An unknown policy changes
        /// nothing.
        /// </summary>
        public void SetMailFilterOrder(Guid policyGuid, Guid[] mailFilterOrder)
        {
            try
            {
                IPolicy policy = PolicyManager.Current.GetPolicy(policyGuid);
                if (policy != null)
                {
                    using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Write))
                    {
                        if (mailFilterOrder.Length != policy.GetFilters(MailDirectionEnum.Inbound).Count)
                        {
                            return;
                        }

                        List<IMailFilter> newOrderdFilters = new List<IMailFilter>(policy.GetFilters(MailDirectionEnum.Inbound).Count);
                        for (int i = 0; i != mailFilterOrder.Length; i++)
                        {
                            Guid id = mailFilterOrder[i];
                            for (int index = 0; index != policy.GetFilters(MailDirectionEnum.Inbound).Count; index++)
                            {
                                if (((IPluginModule)policy.GetFilters(MailDirectionEnum.Inbound)[index]).ModuleGUID == id)
                                {
                                    newOrderdFilters.Add(policy.GetFilters(MailDirectionEnum.Inbound)[index]);
                                    break;
                                }
                            }
                        }

                        // The list returned by GetFilters is cleared and refilled in place, so the
                        // policy keeps the same list instance and only its content order changes.
                        policy.GetFilters(MailDirectionEnum.Inbound).Clear();
                        policy.GetFilters(MailDirectionEnum.Inbound).AddRange(newOrderdFilters);

                        // Copying the changed policy into the stored policy list and saving that
                        // list makes the new order persist.
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();

                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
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
                return PolicyManager.Current.GetPolicyList();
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
                PolicyManager.Current.SetPolicyList(list);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public ISettings GetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType)
        {
            // The standard action is handled as the advanced case with Guid.Empty as range GUID,
            // so both getters share one path.
            return GetAdvancedPolicyActionSettings(policyGUID, policyActionGUID, Guid.Empty, policyActionType);
        }

        public ISettings GetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType)
        {
            // Reads under read locks, first on the policy manager and then on the policy. A policy
            // action not in the policy yet is answered with CreateDefaultPolicyActionSettings, and
            // an unknown policy or an exception leaves the result null.
            ISettings result = null;
            try
            {
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var lock2 = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            IPolicyAction policyAction;
                            // Guid.Empty selects the standard action list; any other GUID selects
                            // the action inside that advanced range.
                            if (policyActionRangeGuid.Equals(Guid.Empty))
                            {
                                policyAction = policy.GetPolicyAction(policyActionGUID, policyActionType, MailDirectionEnum.Inbound);
                            }
                            else
                            {
                                policyAction = policy.GetAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, MailDirectionEnum.Inbound);
                            }

                            if (policyAction != null)
                            {
                                result = ((IPluginConfigurable)policyAction).GetSettings();
                            }
                            else
                            {
                                result = ((Policy)policy).CreateDefaultPolicyActionSettings(policyActionGUID, policyActionType);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogException(exception);
            }
            return result;
        }

        public void SetPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum policyActionType, ISettings settings)
        {
            SetAdvancedPolicyActionSettings(policyGUID, policyActionGUID, Guid.Empty, policyActionType, settings);
        }

        public void SetAdvancedPolicyActionSettings(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum policyActionType, ISettings settings)
        {
            // A missing action is added to the policy first and then gets the settings, so this
            // call both creates and updates actions. After the policy lock is released, the policy
            // is copied into the stored list and saved while the manager's read lock is still
            // held. An unknown policy does nothing, and an exception is only logged.
            try
            {
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var lock2 = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            if (policyActionRangeGuid.Equals(Guid.Empty))
                            {
                                IPolicyAction policyAction = policy.GetPolicyAction(policyActionGUID, policyActionType, MailDirectionEnum.Inbound);
                                if (policyAction == null)
                                {
                                    policyAction = ((Policy)policy).AddPolicyAction(policyActionGUID, policyActionType, MailDirectionEnum.Inbound);
                                }

                                if (policyAction != null)
                                {
                                    ((IPluginConfigurable)policyAction).SetSettings(settings);
                                }
                            }
                            else
                            {
                                IPolicyAction policyAction = policy.GetAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, MailDirectionEnum.Inbound);
                                if (policyAction == null)
                                {
                                    policyAction = ((Policy)policy).AddAdvancedPolicyAction(policyActionGUID, policyActionType, policyActionRangeGuid, MailDirectionEnum.Inbound);
                                }

                                if (policyAction != null)
                                {
                                    ((IPluginConfigurable)policyAction).SetSettings(settings);
                                }
                            }
                        }

                        // the changed settings are written back into the stored policy list and saved, as the filter settings are
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogException(exception);
            }
        }

        public void ToggleAdvancedPolicyAction(Guid policyGuid, bool useAdvancedPolicyActionRanges)
        {
            try
            {
                // The toggle is always applied to the inbound direction of the policy.
                PolicyManager.Current.ToggleAdvancedPolicyAction(policyGuid, useAdvancedPolicyActionRanges, MailDirectionEnum.Inbound);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public Guid CreateNewAdvancedPolicyActionRange(Guid policyGuid, PolicyActionTypeEnum policyActionType, uint minSpamScore, uint maxSpamScore, bool copyStandardPolicies, Guid copyFromAdvancedPolicyActionRangeGuid)
        {
            try
            {
                return PolicyManager.Current.CreateNewAdvancedPolicyActionRange(policyGuid, policyActionType, MailDirectionEnum.Inbound, minSpamScore,
                                                                                maxSpamScore, copyStandardPolicies,
                                                                                copyFromAdvancedPolicyActionRangeGuid);
            }
            catch (Exception ex)
            {
                LogException(ex);
                // Guid.Empty signals that creation threw, so callers must check for it before
                // using the returned range GUID.
                return Guid.Empty;
            }
        }

        public void SetPolicyActionRangeSettings(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type, PolicyActionListRangeSettings settings)
        {
            try
            {
                // The range settings are applied to the live policy and then saved through the
                // stored policy list; an unknown policy changes nothing.
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGuid);
                    if (policy != null)
                    {
                        ((Policy)policy).SetPolicyActionRangeSettings(policyActionRangeGuid, type, settings, MailDirectionEnum.Inbound);

                        // the changed range is written back into the stored policy list and saved, as the filter settings are
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void DeleteAdvancedPolicyActionRange(Guid policyGuid, Guid policyActionRangeGuid, PolicyActionTypeEnum type)
        {
            try
            {
                // The range is removed under the policy's read lock, then the policy is copied
                // into the stored list and saved; an unknown policy changes nothing.
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGuid);
                    if (policy != null)
                    {
                        using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            ((Policy)policy).DeletePolicyActionRange(policyActionRangeGuid, type, MailDirectionEnum.Inbound);
                        }

                        // the deletion is written back into the stored policy list and saved, as the filter settings are
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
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
                // Guid.Empty signals a failed creation; copySettingsFromPolicyGUID is passed to
                // the manager unchanged.
                return PolicyManager.Current.CreateNewPolicy(policyName, usergroupID, copySettingsFromPolicyGUID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return Guid.Empty;
        }

        public void DeletePolicyAction(Guid policyGUID, Guid policyActionGUID, PolicyActionTypeEnum type)
        {
            DeleteAdvancedPolicyAction(policyGUID, policyActionGUID, Guid.Empty, type);
        }

        public void DeleteAdvancedPolicyAction(Guid policyGUID, Guid policyActionGUID, Guid policyActionRangeGuid, PolicyActionTypeEnum type)
        {
            try
            {
                // Guid.Empty deletes the standard action, and any other GUID deletes the action
                // inside that advanced range; either way the policy is saved afterwards.
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            if (policyActionRangeGuid.Equals(Guid.Empty))
                            {
                                ((Policy)policy).DeletePolicyAction(policyActionGUID, type, MailDirectionEnum.Inbound);
                            }
                            else
                            {
                                ((Policy)policy).DeleteAdvancedPolicyAction(policyActionGUID, type, policyActionRangeGuid, MailDirectionEnum.Inbound);
                            }
                        }

                        // the deletion is written back into the stored policy list and saved, as the filter settings are
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void DeleteMailFilter(Guid policyGUID, Guid mailFilterGUID)
        {
            try
            {
                // Removes the filter from the policy's inbound filters and saves the policy; an
                // unknown policy changes nothing.
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            ((Policy)policy).DeleteMailFilter(mailFilterGUID, MailDirectionEnum.Inbound);
                        }

                        // the deletion is written back into the stored policy list and saved, as the filter settings are
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void DeletePolicy(Guid policyGUID, Guid usergroupID)
        {
            try
            {
                // Only after the manager reports a successful deletion is each user still assigned
                // to the policy moved to the default policy of that user's usergroup. Moved users
                // are cloned with the new PolicyGUID into a fresh list, which is saved only if at
                // least one user moved; users whose usergroup has no default policy are left out
                // of that list.
                if (PolicyManager.Current.DeletePolicy(policyGUID, usergroupID))
                {
                    PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();

                    bool changed = false;
                    PluginUserList newList = new PluginUserList();

                    foreach (ISMTPUser currentDefaultMailbox in ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.GetUserList().GetPolicyUsers(policyGUID))
                    {
                        // The first default policy found for the user's usergroup wins. Example: a
                        // user of group G on the deleted policy P1, where P2 is G's default, is
                        // cloned with PolicyGUID P2.
                        foreach (PolicySettings policy in policyList.Policies)
                        {
                            if ((policy.IsDefault) && (policy.UsergroupID == currentDefaultMailbox.UsergroupID))
                            {
                                ISMTPUser newMailbox = currentDefaultMailbox.Clone() as ISMTPUser;
                                newMailbox.PolicyGUID = policy.PolicyGuid;
                                newList.Add(newMailbox);

                                changed = true;
                                break;
                            }
                        }
                    }

                    if (changed)
                    {
                        // The list passed here holds only the moved users, each as a clone
                        // carrying the new policy GUID.
                        ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.SetUserList(newList);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public ISettings GetFilterSettings(Guid policyGUID, Guid filterGUID)
        {
            // A filter not in the policy yet is answered with CreateDefaultMailFilterSettings; an
            // unknown policy or an exception leaves the result null.
            ISettings result = null;
            try
            {
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            IMailFilter mailFilter = policy.GetMailFilter(filterGUID, MailDirectionEnum.Inbound);
                            if (mailFilter != null)
                            {
                                result = ((IPluginConfigurable)mailFilter).GetSettings();
                            }
                            else
                            {
                                result = ((Policy)policy).CreateDefaultMailFilterSettings(filterGUID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return result;
        }

        public void SetFilterSettings(Guid policyGUID, Guid filterGUID, ISettings settings)
        {
            try
            {
                using (var lock1 = new ReaderWriterLockManager(PolicyManager.Current.SyncRoot, ReaderWriterLockTypeEnum.Read))
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyGUID);
                    if (policy != null)
                    {
                        using (var locker = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.Read))
                        {
                            IMailFilter mailFilter = policy.GetMailFilter(filterGUID, MailDirectionEnum.Inbound);
                            // A filter missing from the policy is added before its settings are
                            // applied, so saving settings is also how a filter is added to a
                            // policy.
                            if (mailFilter == null)
                            {
                                mailFilter = ((Policy)policy).AddMailFilter(filterGUID, MailDirectionEnum.Inbound);
                            }

                            if (mailFilter != null)
                            {
                                ((IPluginConfigurable)mailFilter).SetSettings(settings);
                            }
                        }

                        // the changed settings are written back into the stored policy list and saved, as the filter order is
                        // (the site and the next start read the policy from the list)
                        PolicySettingsListEx policyList = PolicyManager.Current.GetPolicyList();
                        ((Policy)policy).UpdatePolicyInPolicyList(policyList);
                        PolicyManager.Current.SetPolicyList(policyList);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void StartPluginService(Guid moduleGUID)
        {
            try
            {
                // Services are addressed by module GUID; start and stop failures are only logged,
                // so the caller cannot tell whether the state changed.
                Engine.Current.PluginHost.PluginServiceManager.StartPluginService(moduleGUID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void StopPluginService(Guid moduleGUID)
        {
            try
            {
                Engine.Current.PluginHost.PluginServiceManager.StopPluginService(moduleGUID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public ISettings GetPluginServiceSettings(Guid moduleGUID)
        {
            try
            {
                return Engine.Current.PluginHost.PluginServiceManager.GetPluginServiceSettings(moduleGUID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void SetPluginServiceSettings(Guid moduleGUID, ISettings settings)
        {
            try
            {
                // The settings object is cast to IPluginServiceSettings; an object of another type
                // throws InvalidCastException, which is logged.
                Engine.Current.PluginHost.PluginServiceManager.SetPluginServiceSettings(moduleGUID, (IPluginServiceSettings)settings);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, string methodName, object[] parameters)
        {
            try
            {
                // Calls a method by name on a plug-in module inside one policy, always for the
                // inbound direction; null also stands for a logged exception.
                return PolicyManager.Current.PolicyPluginMethodInvocation(policyGUID, moduleGUID, MailDirectionEnum.Inbound, methodName, parameters);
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
                // The host is cast with as to SMTPPluginHost; a host of another type makes the
                // property access throw, which is logged and yields null.
                return (PluginHost.Current as SMTPPluginHost).UsergroupList;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public PeriodStatisticsEx GetGlobalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid uniqueID)
        {
            try
            {
                // The global usergroup GUID is mapped to Guid.Empty before the query, so asking
                // for global statistics and passing Guid.Empty give the same result.
                if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                {
                    usergroupID = Guid.Empty;
                }
                return StatisticsManager.Current.GetPeriodStatistics(startDate, endDate, usergroupID, uniqueID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, ulong numberOfEntries)
        {
            try
            {
                // Same global-to-empty mapping as for the period statistics; numberOfEntries is
                // passed on unchanged.
                if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                {
                    usergroupID = Guid.Empty;
                }
                return StatisticsManager.Current.GetTopMailboxStatistics(startDate, endDate, usergroupID, numberOfEntries);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public ISettings GetEngineSettings()
        {
            try
            {
                return ((IPluginConfigurable)Engine.Current).GetSettings();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void SetEngineSettings(ISettings settings)
        {
            try
            {
                ((IPluginConfigurable)Engine.Current).SetSettings(settings);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void RestartService()
        {
            try
            {
                Engine.Current.RestartService();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public IDiagnosticsSettings GetDiagnosticsSettings()
        {
            SMTPDiagnosticsSettings settings = null;
            try
            {
                // The five log settings are read into a new SMTPDiagnosticsSettings one after
                // another. If one read throws, the object is still returned with the parts read
                // before it, and null comes back only if the object itself cannot be created.
                // ProtocolLogSettings must already hold an SMTPProtocolLogSettings for the inbound
                // and outbound casts to work.
                settings = new SMTPDiagnosticsSettings();
                settings.ActivityLogSettings = ObjectContainer.ResolveSingleton<ActivityLog>().GetSettings();
                settings.CoreLogSettings = ObjectContainer.ResolveSingleton<CoreLog>().GetSettings();
                settings.ExceptionLogSettings = ObjectContainer.ResolveSingleton<ExceptionLog>().GetSettings();
                ((SMTPProtocolLogSettings)settings.ProtocolLogSettings).InboundLogSettings = ObjectContainer.ResolveSingleton<SMTPInboundLog>().GetSettings();
                ((SMTPProtocolLogSettings)settings.ProtocolLogSettings).OutboundLogSettings = ObjectContainer.ResolveSingleton<SMTPOutboundLog>().GetSettings();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return settings;
        }

        public void SetDiagnosticsSettings(IDiagnosticsSettings settings)
        {
            try
            {
                // Logs are updated in a fixed order: activity, core, exception, inbound, outbound.
                // If one throws, the logs before it keep their new settings and the rest are not
                // touched. The argument must be an SMTPDiagnosticsSettings whose protocol part is
                // an SMTPProtocolLogSettings, or the last two casts throw.
                ObjectContainer.ResolveSingleton<ActivityLog>().SetSettings(settings.ActivityLogSettings);
                ObjectContainer.ResolveSingleton<CoreLog>().SetSettings(settings.CoreLogSettings);
                ObjectContainer.ResolveSingleton<ExceptionLog>().SetSettings(settings.ExceptionLogSettings);
                ObjectContainer.ResolveSingleton<SMTPInboundLog>().SetSettings(((SMTPProtocolLogSettings)((SMTPDiagnosticsSettings)settings).ProtocolLogSettings).InboundLogSettings);
                ObjectContainer.ResolveSingleton<SMTPOutboundLog>().SetSettings(((SMTPProtocolLogSettings)((SMTPDiagnosticsSettings)settings).ProtocolLogSettings).OutboundLogSettings);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public override void ClearCache()
        {
            // The engine is reached through ICachingObject to clear its cache; a failure is only
            // logged.
            try
            {
                ((ICachingObject)Engine.Current).ClearCache();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Null signals that reading the cluster settings threw and was logged.
        /// </summary>
        public ISettings GetClusterConfiguration()
        {
            try
            {
                return SMTPDistributedManager.Current.GetSettings();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void SetClusterConfiguration(ISettings configuration)
        {
            try
            {
                SMTPDistributedManager.Current.SetSettings(configuration);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public bool AddCurrentInstanceAsClient(string serverAddress, int serverPort)
        {
            try
            {
                // False covers both a refusal from the distributed manager and a logged exception.
                return SMTPDistributedManager.Current.AddCurrentInstanceAsClient(serverAddress, serverPort);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public void EvictInstanceFromGrid(Guid clientID)
        {
            try
            {
                // Eviction failures are only logged, so the caller cannot tell whether the
                // instance left the grid.
                SMTPDistributedManager.Current.EvictInstanceFromGrid(clientID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void RestartGrid()
        {
            try
            {
                Engine.Current.RestartGrid();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public Data.Schemas.NotificationListEx GetNotificationList()
        {
            try
            {
                // The list is held by the notification manager plug-in service and fetched by
                // calling its GetNotificationList method by name; a result of another type becomes
                // null through the as cast.
                return PluginMethodInvocation(
                    Plugin.v1.Client.Service.NotificationManager.NotificationManagerService.MODULE_GUID,
                    "GetNotificationList",
                    null,
                    true) as Data.Schemas.NotificationListEx;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public void SetNotificationList(Data.Schemas.NotificationListEx list)
        {
            try
            {
                // The list is passed as the single argument to the service's SetNotificationList
                // method, and the return value is ignored.
                PluginMethodInvocation(
                    Plugin.v1.Client.Service.NotificationManager.NotificationManagerService.MODULE_GUID,
                    "SetNotificationList",
                    new object[] { list },
                    false);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public override bool UnblockForcefullyBlockedInstallation(string code)
        {
            try
            {
                // False covers both a rejected code and a logged exception.
                return SMTPLicenseManagementFactory.Current.UnblockForcefullyBlockedInstallation(code);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public override bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, out string processMessage, Guid usergroupID)
        {
            // An out parameter must be assigned on every path, so it is set to empty before the
            // license call, which may throw before assigning it.
            processMessage = string.Empty;
            try
            {
                return SMTPLicenseManagementFactory.Current.UseProductKey(
                    type,
                    licenseKey,
                    languageLCID,
                    out processMessage,
                    usergroupID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }

        public override LicenseDataList GetLicenseData()
        {
            try
            {
                return SMTPLicenseManagementFactory.Current.GetLicenseData();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public LicenseDataList GetLicenseData(Guid usergroupID)
        {
            try
            {
                return SMTPLicenseManagementFactory.Current.GetLicenseData(usergroupID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        // one-way as IAdminInteraction declares it (Mono's remoting takes it from the method that runs, and else answers the call)
        [System.Runtime.Remoting.Messaging.OneWay]
        public override void ForceLogin(Guid usergroupID)
        {
            try
            {
                SMTPLicenseManagementFactory.Current.ForceLogin(usergroupID);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public override void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy)
        {
            IPluginMail smtpMail = null;
            try
            {
                // Builds a multipart mail with a plain-text and an HTML body and hands it to the
                // plug-in host. The mail object is disposed in finally whether sending worked or
                // not, and exceptions are published to the exception log without a level.
                smtpMail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMultipartMail();

                string to = "support@vendor.example";
                // Types other than Sales and Support keep the initial recipient, the same address
                // as for Support.
                switch (type)
                {
                    case SupportContactTypeEnum.Sales:
                        to = "sales@vendor.example";
                        break;
                    case SupportContactTypeEnum.Support:
                        to = "support@vendor.example";
                        break;
                }

                // The sender is normalised once and then used as envelope sender, as copy
                // recipient and, converted again, for the From header.
                string fromValue = MailStrategy.ConvertToSMTPAddress(from);

                List<string> recipients = new List<string>();
                recipients.Add(to);
                // The copy goes only into the envelope recipients; the To header names only the
                // support or sales address, so the sender's copy does not list the sender as a
                // recipient.
                if (sendCopy)
                {
                    recipients.Add(fromValue);
                }

                smtpMail.Subject = subject;
                smtpMail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(fromValue));
                List<MailStrategy.MailboxData> toAddresses = new List<MailStrategy.MailboxData>(1);
                toAddresses.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(to)));
                smtpMail.To = toAddresses;
                smtpMail.TextBody = body;
                // The HTML body is the HTML-encoded text with line breaks normalised: \n becomes
                // \r, pairs \r\r collapse to \r, each remaining \r becomes <br/>, and tabs become
                // spaces. Example: "a\r\nb" becomes "a\r\rb", then "a\rb", then "a<br/>b";
                // "a\r\n\r\nb" ends as "a<br/><br/>b".
                smtpMail.HtmlBody = "<html><body>" + HttpUtility.HtmlEncode(body).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " ") + "</body></html>";

                PluginHost.Current.SendMail(
                    PluginHostCallbackProcessingTypeEnum.Unhandled,
                    fromValue,
                    recipients.ToArray(),
                    smtpMail,
                    null);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                if (smtpMail != null)
                {
                    ((IDisposable)smtpMail).Dispose();
                    smtpMail = null;
                }
            }
        }

        public override void SendDeletedByUserEmail(Guid usergoupID, Guid mailboxID)
        {
            // Not wrapped in a try, so license errors reach the remote caller.
            SMTPLicenseManagementFactory.Current.SendDeletedByUserEmail(usergoupID, mailboxID);
        }

        public void LogActivity(int logType, string logMessage)
        {
            // The message is recorded as an activity event with an unspecified type and an
            // undefined status.
            ActivityLog.LogActivityEvent(
                ActivityTypeEnum.Unspecified,
                ActivityStatusEnum.Undefined,
                logMessage);
        }

        public void PauseOutboundQueue()
        {
            // The four queue methods have no exception handling, so failures reach the remote
            // caller; nothing here tracks whether a queue is already paused before pausing or
            // resuming it.
            Engine.Current.SMTPOutboundQueue.PauseQueue();
        }

        public void ResumeOutboundQueue()
        {
            Engine.Current.SMTPOutboundQueue.ResumeQueue();
        }

        public void PauseInboundQueue()
        {
            Engine.Current.SMTPInboundQueue.PauseQueue();
        }

        public void ResumeInboundQueue()
        {
            Engine.Current.SMTPInboundQueue.ResumeQueue();
        }

        #endregion
    }
}
