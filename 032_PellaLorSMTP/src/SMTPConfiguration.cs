/*
 * Exposes SMTP service settings as static properties backed by two stores. One is a configuration
 * file, whose path joins Configuration.ConfigurationPath with the ConfigurationFile app setting
 * and whose first UserDirectory section holds the directory and login types as bytes. The other is
 * SMTPDataManager.Current's values under Global\Settings. LoginType and
 * AdministrationModuleKeepAlive cache their value in a static field whose Unknown state means not
 * yet read, so only a successful first get touches the store, and their setters update the cache
 * and the store together. UserDirectoryType and CoreVersion keep no cache and read from disk on
 * every get.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using System.Security.Cryptography.X509Certificates;


using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Windows;

using PellaLor.SMTP.Data;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Net;
using PellaLor;
using PellaLor.Common.Datatypes;


namespace PellaLor.SMTP
{
    /// <summary>
    /// Application and plugin configuration settings.
    /// </summary>
    public static class SMTPConfiguration
    {

        #region Constructur

        /// <summary>
        /// Unknown means the value has not yet been loaded from SMTPDataManager.
        /// </summary>
        private static TriState _adminKeepAlive = TriState.Unknown;

        #endregion
        #region Properties

        /// <summary>
        /// Unknown means not loaded. It stays Unknown while the configuration file is missing, so
        /// LoginType keeps retrying the read.
        /// </summary>
        static SMTPLoginTypeEnum _loginType = SMTPLoginTypeEnum.Unknown;
        #endregion
        #region Public Static Properties

        public static string CoreVersion
        {
            get
            {
                // DirectoryInfo turns AssemblyPath into a full path before the file version of
                // sfse.dll is read.
                DirectoryInfo di = new DirectoryInfo(Configuration.AssemblyPath);
                return FileHelper.FileVersion(Path.Combine(di.FullName, "sfse.dll"));
            }
        }

        /// <summary>
        /// Gets the default content filtering state.
        /// By default PellaLor only checks for viruses.
        /// Content filtering must therefore be explicitly enabled.
        /// </summary>
        public static bool DefaultFilteringEnabled
        {
            get
            {
                // By default PellaLor does not perform any content filtering
                // For this to take place it must be explicitly enabled
                return false;
            }
        }

        /// <summary>
        /// Gets the default antivirus filtering state.
        /// </summary>
        public static bool DefaultAntivirusFilteringEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the directory type used to fetch users from.
        /// </summary>
        public static UserDirectoryTypeEnum UserDirectoryType
        {
            get
            {
                UserDirectoryTypeEnum dt;

                // DatabaseDirectory is the result when the file is missing, and it is also the
                // fallback handed to GetByte for a missing Type key.
                dt = UserDirectoryTypeEnum.DatabaseDirectory;

                string sConfigFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                if (FileHelper.FileExists(sConfigFile))
                {
                    using (ConfigurationFileManager cfg = new ConfigurationFileManager(sConfigFile))
                    {
                        ConfigurationFileManager.ConfigurationFileSection section = cfg.GetSection("UserDirectory")[0];
                        // The value is stored as a byte, so the enum round-trips through byte
                        // casts here and in the setter.
                        dt = (UserDirectoryTypeEnum)section.GetByte("Type", (byte)dt);
                    }
                }
                return dt;
            }
            set
            {
                string sConfigFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                // Unlike the getter, this does not check that the file exists. No cache needs
                // updating because the getter rereads the file on every get.
                using (ConfigurationFileManager cfg = new ConfigurationFileManager(sConfigFile))
                {
                    ConfigurationFileManager.ConfigurationFileSection section = cfg.GetSection("UserDirectory")[0];
                    section.SetValue("Type", (byte)value);
                }
            }
        }

        public static SMTPLoginTypeEnum LoginType
        {
            get
            {
                if (_loginType == SMTPLoginTypeEnum.Unknown)
                {
                    string sConfigFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                    if (FileHelper.FileExists(sConfigFile))
                    {
                        using (ConfigurationFileManager cfg = new ConfigurationFileManager(sConfigFile))
                        {
                            ConfigurationFileManager.ConfigurationFileSection section = cfg.GetSection("UserDirectory")[0];
                            // A missing LoginType key yields ComputerNameSAM, which is then cached
                            // like any other value.
                            _loginType = (SMTPLoginTypeEnum)section.GetByte("LoginType", (byte)SMTPLoginTypeEnum.ComputerNameSAM);
                        }
                    }
                }
                return _loginType;
            }
            set
            {
                // The cache is set before the file is written, so later gets return this value
                // without rereading the file.
                _loginType = value;
                string sConfigFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager cfg = new ConfigurationFileManager(sConfigFile))
                {
                    ConfigurationFileManager.ConfigurationFileSection section = cfg.GetSection("UserDirectory")[0];
                    section.SetValue("LoginType", (byte)_loginType);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the SMTP admin module should keep the 
        /// service alive if the user do not open the admin program.
        /// </summary>
        public static bool AdministrationModuleKeepAlive
        {
            get
            {
                if (_adminKeepAlive == TriState.Unknown)
                {
                    object v = SMTPDataManager.Current.GetConfigurationValue("Global\\Settings", "AdministrationKeepAlive");
                    // A missing value counts as true. Otherwise the value goes through
                    // Convert.ToBoolean, so a stored false or "False" gives TriState.False.
                    if (v == null || Convert.ToBoolean(v))
                    {
                        _adminKeepAlive = TriState.True;
                    }
                    else
                    {
                        _adminKeepAlive = TriState.False;
                    }
                }
                return _adminKeepAlive == TriState.True;
            }
            set
            {
                // The cache and the store are updated together, so the getter does not reread the
                // store after a set.
                _adminKeepAlive = (value) ? TriState.True : TriState.False;
                SMTPDataManager.Current.SetConfigurationValue("Global\\Settings", "AdministrationKeepAlive", value);
            }
        }

        /// <summary>
        /// Gets the community core main account ID.
        /// </summary>
        static ulong _communityCoreAccountID = 0;
        public static ulong CommunityCoreAccountID
        {
            get
            {
                if (_communityCoreAccountID == 0)
                {
                    object v = SMTPDataManager.Current.GetConfigurationValue("Global\\Settings", "CommunityCoreAccountID");
                }
                return _communityCoreAccountID;
            }
        }

        #endregion

    }

}
