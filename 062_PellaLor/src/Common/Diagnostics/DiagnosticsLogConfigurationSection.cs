using System;
using System.IO;
using System.Runtime.InteropServices;

using PellaLor.Common.Data;
using PellaLor.Common.IO;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Reads and writes a log's settings in the product configuration file, in the section
    /// LogSettings/&lt;log name&gt; as the protocol logs keep theirs.
    /// </summary>
    [ComVisible(false)]
    internal static class DiagnosticsLogConfigurationSection
    {
        internal const string LOG_SETTINGS_SECTION_NAME = "LogSettings";

        /// <summary>
        /// The configuration file named by the ConfigurationFile application setting, or null when
        /// no file is named.
        /// </summary>
        private static string ConfigurationFilePath
        {
            get
            {
                string fileName = Configuration.AppSettings["ConfigurationFile"];
                return String.IsNullOrEmpty(fileName) ? null : Path.Combine(Configuration.ConfigurationPath, fileName);
            }
        }

        /// <summary>
        /// Calls read with the log's section; without a configuration file the values keep their
        /// defaults and read is not called.
        /// </summary>
        internal static void Load(string logName, Action<ConfigurationFileManager.ConfigurationFileSection> read)
        {
            string path = ConfigurationFilePath;
            if (path != null && FileHelper.FileExists(path))
            {
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(path))
                {
                    read(GetLogSection(configurationFileManager, logName));
                }
            }
        }

        /// <summary>
        /// Calls write with the log's section and saves the file; missing sections are created.
        /// </summary>
        internal static void Save(string logName, Action<ConfigurationFileManager.ConfigurationFileSection> write)
        {
            string path = ConfigurationFilePath;
            if (path != null)
            {
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(path))
                {
                    write(GetLogSection(configurationFileManager, logName));
                }
            }
        }

        private static ConfigurationFileManager.ConfigurationFileSection GetLogSection(ConfigurationFileManager configurationFileManager, string logName)
        {
            return configurationFileManager.GetSection(LOG_SETTINGS_SECTION_NAME)[0].GetSection(logName)[0];
        }
    }
}
