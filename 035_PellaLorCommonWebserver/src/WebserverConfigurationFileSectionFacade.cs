/*
 * Keeps the webserver's network, access-restriction and logging settings in memory and moves them
 * to and from the "Webserver" section of the shared configuration file. LoadConfigurationSection
 * fills each field from that section, passing a fallback value with every key, and rebuilds the IP
 * list from a semicolon-separated string. It then copies the enabled and auto-delete flags from
 * the activity-log and exception-log settings objects. Callers change values through the
 * properties between calls, and SaveConfigurationSection writes them back the same way.
 */
namespace PellaLor.Common.Webserver
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using PellaLor.Common.Data;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Net;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Webserver.Diagnostics;

    internal sealed class WebserverConfigurationFileSectionFacade : IConfigurationFileSectionFacade
    {
        private SecurityIPAccessTypeEnum _securityIPAccessType;

        private bool _activityLoggingEnabled;

        private bool _errorLoggingEnabled;

        private bool _autoDeleteLogFiles;

        private string _networkInterface = "0.0.0.0";

        private int _networkPort = WhitelabelConfiguration.AdministrationPort;

        /// <summary>
        /// Until LoadConfigurationSection runs this is PublicAccess, but a load that finds no
        /// SecurityType key gives OnlyLocalAllowed, so the value depends on whether a load has
        /// happened.
        /// </summary>
        private SecurityGenericAccessTypeEnum _securityGenericAccessType = SecurityGenericAccessTypeEnum.PublicAccess;

        /// <summary>
        /// Readonly, and the property hands out this same instance. Load clears and refills it
        /// rather than replacing it, so a list a caller already holds stays the live one.
        /// </summary>
        private readonly List<IPAddress> _securityIPAddressList = new List<IPAddress>();

        internal WebserverConfigurationFileSectionFacade()
        {
        }

        internal string NetworkInterface
        {
            get
            {
                return _networkInterface;
            }

            set
            {
                _networkInterface = value;
            }
        }

        internal int NetworkPort
        {
            get
            {
                return _networkPort;
            }

            set
            {
                _networkPort = value;
            }
        }

        internal SecurityGenericAccessTypeEnum SecurityGenericAccessType
        {
            get
            {
                return _securityGenericAccessType;
            }

            set
            {
                _securityGenericAccessType = value;
            }
        }

        internal SecurityIPAccessTypeEnum SecurityIPAccessType
        {
            get
            {
                return _securityIPAccessType;
            }

            set
            {
                _securityIPAccessType = value;
            }
        }

        /// <summary>
        /// No setter: callers add or remove addresses on the returned list itself, and Save writes
        /// whatever it holds at that moment.
        /// </summary>
        internal List<IPAddress> SecurityIPAddressList
        {
            get
            {
                return _securityIPAddressList;
            }
        }

        internal bool ActivityLoggingEnabled
        {
            get
            {
                return _activityLoggingEnabled; 
            }

            set
            {
                _activityLoggingEnabled = value; 
            }
        }

        internal bool ErrorLoggingEnabled
        {
            get
            {
                return _errorLoggingEnabled;
            }

            set
            {
                _errorLoggingEnabled = value;
            }
        }

        internal bool AutoDeleteLogFiles
        {
            get
            {
                return _autoDeleteLogFiles;
            }

            set
            {
                _autoDeleteLogFiles = value;
            }
        }

        public void LoadConfigurationSection()
        {
            string sFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
            using (ConfigurationFileManager cfm = new ConfigurationFileManager(sFileName))
            {
                // Only the first section named "Webserver" is read, here and in Save.
                ConfigurationFileManager.ConfigurationFileSection cfs = cfm.GetSection("Webserver")[0];

                _networkInterface = cfs.GetString("NetworkInterface", "0.0.0.0");
                _networkPort = cfs.GetInt32("Port", WhitelabelConfiguration.AdministrationPort);
                // The stored byte is cast straight to the enum, so any number in the file becomes
                // the field's value with no check that it names a member.
                _securityGenericAccessType = (SecurityGenericAccessTypeEnum)cfs.GetByte("SecurityType", (byte)SecurityGenericAccessTypeEnum.OnlyLocalAllowed);
                _securityIPAccessType = (SecurityIPAccessTypeEnum)cfs.GetByte("AccessRestrictionType", (byte)SecurityIPAccessTypeEnum.DefaultGrantedAccess);

                // Cleared first so that a second load replaces the addresses instead of appending
                // a second copy of them.
                _securityIPAddressList.Clear();
                string currentIPAddress;
                string configContent = cfs.GetString("AccessIPAddresses", "");
                foreach (string ip in configContent.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    currentIPAddress = ip.Trim();
                    if (IPConfig.IsIPAddress(currentIPAddress))
                    {
                        _securityIPAddressList.Add(IPAddress.Parse(currentIPAddress));
                    }
                }
            }

            // The logging flags are not stored in the Webserver section but in each logger's own
            // settings. AutoDeleteLogFiles is read from the activity log alone.
            ActivityLogSettings activitySettings = (((IPluginConfigurable<ISettings>)WebserverActivityLog.CreateLogger()).GetSettings() as ActivityLogSettings);
            activitySettings.LoadConfigurationSection();
            _activityLoggingEnabled = activitySettings.Enabled;
            _autoDeleteLogFiles = activitySettings.AutoDelete;

            ExceptionLogSettings errorSettings = (((IPluginConfigurable<ISettings>)WebserverExceptionLog.CreateLogger()).GetSettings() as ExceptionLogSettings);
            errorSettings.LoadConfigurationSection();
            _errorLoggingEnabled = errorSettings.Enabled;
        }

        public void SaveConfigurationSection()
        {
            string sFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
            using (ConfigurationFileManager cfm = new ConfigurationFileManager(sFileName))
            {
                ConfigurationFileManager.ConfigurationFileSection cfs = cfm.GetSection("Webserver")[0];

                cfs.SetValue("NetworkInterface", _networkInterface);
                cfs.SetValue("Port", _networkPort);
                cfs.SetValue("SecurityType", (byte)_securityGenericAccessType);
                cfs.SetValue("AccessRestrictionType", (byte)_securityIPAccessType);

                StringBuilder configContent = new StringBuilder(128);
                foreach (IPAddress ip in _securityIPAddressList)
                {
                    if (configContent.Length != 0)
                    {
                        configContent.Append(';');
                    }
                    configContent.Append(ip.ToString());
                }
                // An empty list removes the key instead of writing an empty string. Load reads a
                // missing key as "", which yields the same empty list.
                if (configContent.Length != 0)
                {
                    cfs.SetValue("AccessIPAddresses", configContent.ToString());
                }
                else
                {
                    cfs.RemoveValue("AccessIPAddresses");
                }

                if (_networkInterface.Equals("0.0.0.0"))
                {
                    cfs.RemoveValue("AdministrationLocation");
                }
                else
                {
                    cfs.SetValue("AdministrationLocation", _networkInterface);
                }
            }

            ActivityLogSettings activitySettings = (((IPluginConfigurable<ISettings>)WebserverActivityLog.CreateLogger()).GetSettings() as ActivityLogSettings);
            // The settings are reloaded from the file before the two flags are overwritten, so the
            // save carries the file's other values along with the new flags.
            activitySettings.LoadConfigurationSection();
            activitySettings.Enabled = _activityLoggingEnabled;
            activitySettings.AutoDelete = _autoDeleteLogFiles;
            activitySettings.SaveConfigurationSection();

            ExceptionLogSettings errorSettings = (((IPluginConfigurable<ISettings>)WebserverExceptionLog.CreateLogger()).GetSettings() as ExceptionLogSettings);
            errorSettings.LoadConfigurationSection();
            errorSettings.Enabled = _errorLoggingEnabled;
            // The single AutoDeleteLogFiles value goes to both logs, so after a save both hold the
            // same flag even if they differed in the file.
            errorSettings.AutoDelete = _autoDeleteLogFiles;
            errorSettings.SaveConfigurationSection();
        }
    }
}
