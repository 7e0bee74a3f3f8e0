/*
 * Exchange version of the shared delete-all-core-login application. It hands the base class the
 * Exchange data manager as its data provider and releases that manager on dispose, so Dispose only
 * frees a manager that GetDataProvider has stored.
 */
using System.IO;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Windows.Applications.DeleteAllCoreLogin;
using PellaLor.Exchange.Data;

namespace PellaLor.Exchange.Windows.Applications.DeleteAllCoreLogin
{
    public sealed class DeleteAllCoreLoginApplication : PellaLor.Common.Windows.Applications.DeleteAllCoreLogin.DeleteAllCoreLoginApplication
    {
        private IExchangeDataManager _dbManager;

        public DeleteAllCoreLoginApplication()
        {
        }

        protected override IDataProvider GetDataProvider()
        {
            // The settings file and log path are set before ExchangeDataManager.Current is read.
            // Settings come from the executable's own .config file, and logs go under
            // Logs\Exchange in the installation path.
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            Configuration.LogPath = Path.Combine(Configuration.InstallationPath, @"Logs\Exchange");

            this._dbManager = ExchangeDataManager.Current;

            return this._dbManager;
        }

        protected override void Dispose(bool disposing)
        {
            // The field is cleared after disposing, so a second Dispose call skips the manager.
            if (disposing && this._dbManager != null)
            {
                this._dbManager.Dispose();
                this._dbManager = null;
            }
            base.Dispose(disposing);
        }
    }
}
