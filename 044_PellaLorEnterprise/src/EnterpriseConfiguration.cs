/*
 * Reads and writes enterprise settings from two stores: the shared installation-data section, and
 * the configuration file named by the ConfigurationFile app setting under the configuration path.
 * Installation-data setters call AcceptChanges right after each write. ClusterName and IsCluster
 * are computed once by static initializers. The keep-alive flag is cached in a tri-state field
 * after its first read, while UserDirectoryType opens the file again on every access. The
 * greylisting check is a counter rather than a flag, so several callers can enable it
 * independently.
 */
using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Service;
using PellaLor.Enterprise.UserDirectory;
namespace PellaLor.Enterprise
{
    public static class EnterpriseConfiguration
    {
        /// <summary>
        /// Default equals Enabled (1). The update service counts as on only when bit 1 is set and
        /// bit 4 is clear: a stored 3 gives on, and a stored 5 gives off.
        /// </summary>
        [Flags]
        public enum MicrosoftUpdateMonitorEnabledEnum
        {
            Enabled = 1,
            Default = Enabled,
            UserDisabled = 2,
            GlobalMasterServiceSettingsDisabled = 4,
        }
        /// <summary>
        /// Default is UserDisabled (2), so crash diagnostics start off unless an installation-data
        /// value says otherwise.
        /// </summary>
        [Flags]
        public enum CrashDiagnosticsReportManagerEnabledEnum
        {
            Enabled = 1,
            UserDisabled = 2,
            Default = UserDisabled,
            GlobalMasterServiceSettingsDisabled = 4,
            /// <summary>
            /// The getter returns this value whenever the SFProcDiag service is installed, whatever
            /// is stored.
            /// </summary>
            ProcessDiagnosticsServiceInstalled = 8,
            /// <summary>
            /// The name the Mail Gateway's install processor gives <see cref="UserDisabled"/>.
            /// </summary>
            Disabled = UserDisabled,
        }
        private const UserDirectoryTypeEnum DEFAULT_USERDIRECTORYTYPE = UserDirectoryTypeEnum.DatabaseDirectory;
        private static Configuration.ConfigurationSection InstallationData => Configuration.InstallationData;
        /// <summary>
        /// A stored IsCluster of true only counts on one of the two SQL Server 2005 database types;
        /// on any other database type the result is false.
        /// </summary>
        private static bool InitializeIsCluster()
        {
            if (InstallationData.GetBoolean("IsCluster", false))
            {
                switch (Configuration.DatabaseType)
                {
                    case DatabaseTypeEnum.MicrosoftSQLServer2005:
                    case DatabaseTypeEnum.MicrosoftSQLServer2005_SingleFile:
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// When no name is stored, the machine name is saved and committed, so every later read
        /// returns that first name.
        /// </summary>
        private static string InitializeClusterName()
        {
            string retval = InstallationData.GetString("ClusterName", null);
            if (retval == null)
            {
                retval = EnvironmentEx.MachineName;
                InstallationData.SetString("ClusterName", retval);
                InstallationData.AcceptChanges();
            }
            return retval;
        }

        /// <summary>
        /// Seconds between cluster update checks, 60 when the setting is absent.
        /// </summary>
        internal static int ClusterUpdateCheck => InstallationData.GetInt32("ClusterUpdateCheckSeconds", 60);

        /// <summary>
        /// Undefined means the value has not been loaded yet; once loaded or set, it never returns
        /// to Undefined.
        /// </summary>
        private static TriState _adminKeepAlive = TriState.Undefined;
        public static bool AdministrationModuleKeepAlive
        {
            get
            {
                if (_adminKeepAlive == TriState.Undefined)
                {
                    // Caching True before the file check means a missing file leaves the default
                    // true cached, and the file is not probed again.
                    _adminKeepAlive = TriState.True;
                    string fn = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                    if (FileHelper.FileExists(fn))
                    {
                        using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fn))
                        {
                            // Only the first AdministrationModule section is read, and KeepAlive
                            // defaults to true when absent.
                            _adminKeepAlive = configurationFile.GetSection("AdministrationModule")[0].GetBoolean("KeepAlive", true) ? TriState.True : TriState.False;
                        }
                    }
                }
                return _adminKeepAlive == TriState.True;
            }
            set
            {
                // The cache is updated before the write, so later gets return the new value
                // without rereading the file.
                _adminKeepAlive = value ? TriState.True : TriState.False;
                string fn = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fn))
                {
                    configurationFile.GetSection("AdministrationModule")[0].SetValue("KeepAlive", value);
                }
            }
        }
        public static string CoreVersion
        {
            get
            {
                // Reports the file version of sfse.dll in the assembly directory, resolved to a
                // full path.
                return FileHelper.FileVersion(Path.Combine((new DirectoryInfo(Configuration.AssemblyPath)).FullName, "sfse.dll"));
            }
        }
        /// <summary>
        /// Static initializers run in textual order, so the cluster name is resolved and possibly
        /// saved before IsCluster is evaluated.
        /// </summary>
        public static readonly string ClusterName = InitializeClusterName();

        public static readonly bool IsCluster = InitializeIsCluster();

        public static bool DefaultFilteringEnabled => false;

        public static bool DefaultAntivirusFilteringEnabled => false;

        public static UserDirectoryTypeEnum UserDirectoryType
        {
            get
            {
                // DatabaseDirectory is returned when the file is missing or the Type entry is
                // absent; the value is stored in the file as a byte.
                UserDirectoryTypeEnum retval = UserDirectoryTypeEnum.DatabaseDirectory;
                string fn = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                if (FileHelper.FileExists(fn))
                {
                    using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fn))
                    {
                        ConfigurationFileManager.ConfigurationFileSection section = configurationFile.GetSection("UserDirectory")[0];
                        retval = (UserDirectoryTypeEnum)section.GetByte("Type", (byte)retval);
                    }
                }
                return retval;
            }
            set
            {
                string fn = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fn))
                {
                    ConfigurationFileManager.ConfigurationFileSection section = configurationFile.GetSection("UserDirectory")[0];
                    section.SetValue("Type", (byte)value);
                }
            }
        }
        public static MicrosoftUpdateMonitorEnabledEnum MicrosoftUpdateMonitorEnabled
        {
            get
            {
                return (MicrosoftUpdateMonitorEnabledEnum)InstallationData.GetInt32("MicrosoftUpdateMonitorEnabled", (int)MicrosoftUpdateMonitorEnabledEnum.Default);
            }
            set
            {
                InstallationData.SetInt32("MicrosoftUpdateMonitorEnabled", (int)value);
                InstallationData.AcceptChanges();
            }
        }
        public static bool MicrosoftUpdateServiceEnabled
        {
            get
            {
                MicrosoftUpdateMonitorEnabledEnum enabled = MicrosoftUpdateMonitorEnabled;
                // A stored value of 0 has neither bit set, so it reads as disabled.
                return EnumHelper<Enum>.CheckFlag(enabled, MicrosoftUpdateMonitorEnabledEnum.Default) && !EnumHelper<Enum>.CheckFlag(enabled, MicrosoftUpdateMonitorEnabledEnum.GlobalMasterServiceSettingsDisabled);
            }
        }
        public static bool SynchronizeEnterpriseGlobalMasterServiceSettings
        {
            get
            {
                return InstallationData.GetBoolean("SynchronizeEnterpriseGlobalMasterServiceSettings", true);
            }
            set
            {
                InstallationData.SetBoolean("SynchronizeEnterpriseGlobalMasterServiceSettings", value);
                InstallationData.AcceptChanges();
            }
        }
        public static CrashDiagnosticsReportManagerEnabledEnum CrashDiagnosticsReportManagerEnabled
        {
            get
            {
                // The installed-service check runs on every read, so installing or removing
                // SFProcDiag changes the result without any write.
                return (!ServiceHelper.IsServiceInstalled("SFProcDiag") ? (CrashDiagnosticsReportManagerEnabledEnum)InstallationData.GetInt32("CrashDiagnosticsReportManagerEnabled", (int)CrashDiagnosticsReportManagerEnabledEnum.Default) : CrashDiagnosticsReportManagerEnabledEnum.ProcessDiagnosticsServiceInstalled);
            }
            set
            {
                InstallationData.SetInt32("CrashDiagnosticsReportManagerEnabled", (int)value);
                InstallationData.AcceptChanges();
            }
        }
        public static bool EventSinkGreylistingCheckEnabled
        {
            get
            {
                // A count of zero means disabled, and any nonzero count means enabled.
                return InstallationData.GetInt32("EventSinkGreylistingCheckCount", 0) != 0;
            }
            set
            {
                // The read, adjust and write steps happen under the section's lock, so concurrent
                // callers cannot lose an increment or decrement.
                lock (InstallationData.SyncObject)
                {
                    int count = InstallationData.GetInt32("EventSinkGreylistingCheckCount", 0);
                    // Disabling at a count of zero does nothing, so disables cannot push the count
                    // below zero. For example, two enables give 2, and one disable then gives 1,
                    // so the check stays enabled.
                    if ((count != 0) || value)
                    {
                        count = count + (value ? 1 : -1);
                        InstallationData.SetInt32("EventSinkGreylistingCheckCount", count);
                        InstallationData.AcceptChanges();
                    }
                }
            }
        }

    }
}
