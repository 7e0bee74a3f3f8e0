/*
 * Adapts the shared delete-all-core-login application to this SMTP installation by supplying and
 * releasing its data provider. GetDataProvider first points the configuration at this assembly's
 * path plus ".config" and sets the log folder under the installation path. It then returns
 * SMTPDataManager.Current, which Dispose releases when disposing.
 */
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Resources;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Windows.Applications;
using PellaLor.Common.Windows.Applications.DeleteAllCoreLogin;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.Windows.Applications.DeleteAllCoreLogin
{
	public sealed class DeleteAllCoreLoginApplication : PellaLor.Common.Windows.Applications.DeleteAllCoreLogin.DeleteAllCoreLoginApplication
	{
		IDataManager _dbManager;

		public DeleteAllCoreLoginApplication()
			: base()
		{
		}
 
		protected override PellaLor.Common.Data.IDataProvider GetDataProvider()
		{
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
			Configuration.LogPath = Path.Combine(Configuration.InstallationPath, "Logs\\SMTP");
			_dbManager = SMTPDataManager.Current;
			return _dbManager;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _dbManager != null)
			{
				_dbManager.Dispose();
				_dbManager = null;
			}
			base.Dispose(disposing);
		}
	}
}
