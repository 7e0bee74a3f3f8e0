using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Platform.Environment.TestCases
{
    /// <summary>
    /// Texts of the environment test and of its repairs.
    /// </summary>
    internal sealed class EnvironmentTestTextResources : IExchangeTextSection
    {
        #region Resource table

        private const string TEXT_SECTION = "ExchangeEnvironmentTest";

        /// <summary>
        /// Default English texts, indexed by text ID and used as the default for the localized
        /// lookup. The environment test asks for 0..59 by number; the repairs for the rest.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            /* 0 */   "Environment Test",
            /* 1 */   "Testing services",
            /* 2 */   "Testing engine service installed",
            /* 3 */   "Engine service is installed",
            /* 4 */   "Engine service is not installed",
            /* 5 */   "Engine service installed test failed",
            /* 6 */   "Testing webserver service installed",
            /* 7 */   "Webserver service is installed",
            /* 8 */   "Webserver service is not installed",
            /* 9 */   "Webserver service installed test failed",
            /* 10 */  "Testing IPC settings",
            /* 11 */  "Reading the IPC type",
            /* 12 */  "IPC type: |IPCTYPE|",
            /* 13 */  "Failed to read the IPC type",
            /* 14 */  "Testing ports",
            /* 15 */  "Testing engine IPC port |PORT|",
            /* 16 */  "Engine service is running",
            /* 17 */  "Stopping engine service",
            /* 18 */  "Engine service is stopped",
            /* 19 */  "Failed to stop engine service",
            /* 20 */  "Engine service is not running",
            /* 21 */  "Testing whether port |PORT| is free",
            /* 22 */  "Port is free (|TRY| try)",
            /* 23 */  "Port is in use (|TRY| try), retrying",
            /* 24 */  "Engine IPC port |PORT| is available",
            /* 25 */  "Engine IPC port |PORT| is in use by another program",
            /* 26 */  "Starting engine service",
            /* 27 */  "Failed to start engine service",
            /* 28 */  "Engine IPC port test failed",
            /* 29 */  "Testing webserver port |PORT|",
            /* 30 */  "Webserver service is running",
            /* 31 */  "Stopping webserver service",
            /* 32 */  "Webserver service is stopped",
            /* 33 */  "Failed to stop webserver service",
            /* 34 */  "Webserver service is not running",
            /* 35 */  "Webserver port |PORT| is available",
            /* 36 */  "Webserver port |PORT| is in use by another program",
            /* 37 */  "Starting webserver service",
            /* 38 */  "Failed to start webserver service",
            /* 39 */  "Webserver port test failed",
            /* 40 */  "Port tests skipped (the IPC type is not TCP/IP)",
            /* 41 */  "Testing operating system",
            /* 42 */  "Reading operating system information",
            /* 43 */  "Operating system: |NAME|",
            /* 44 */  "Product type: |TYPE|",
            /* 45 */  "Platform: |PLATFORM|",
            /* 46 */  "Operating system version: |VERSION|",
            /* 47 */  "Failed to read operating system information",
            /* 48 */  "Testing process mode",
            /* 49 */  "Testing whether the process runs in 32 bit or 64 bit mode",
            /* 50 */  "The process runs in 32 bit mode",
            /* 51 */  "The process runs in 64 bit mode",
            /* 52 */  "Process mode test failed",
            /* 53 */  "Testing Exchange server",
            /* 54 */  "Determining the Exchange server version",
            /* 55 */  "Exchange server version: |VERSION|",
            /* 56 */  "Failed to determine the Exchange server version",
            /* 57 */  "Environment Test failed",
            /* 58 */  "Environment Test warning",
            /* 59 */  "All Environment tests finished successfully",
            /* 60 */  "Services are not installed",
            /* 61 */  "The engine service or the webserver service is not installed.",
            /* 62 */  "Please reinstall the product.",
            /* 63 */  "Services are not running",
            /* 64 */  "The engine service or the webserver service is not running.",
            /* 65 */  "Start services"
        };

        internal const int TextIDServicesNotInstalled = 60;
        internal const int TextIDServicesNotInstalledDescription = 61;
        internal const int TextIDReinstall = 62;
        internal const int TextIDServicesNotRunning = 63;
        internal const int TextIDServicesNotRunningDescription = 64;
        internal const int TextIDStartServices = 65;

        #endregion

        private EnvironmentTestTextResources()
        {
        }

        /// <summary>
        /// The text in the language, or the English default.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
