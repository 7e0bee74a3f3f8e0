using System;
using System.Collections;
using System.Windows.Forms;
using PellaLor.Enterprise.Tools.IIS;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// The uninstallation's work (/u, /uninstall), the installation's undone: the service stopped and removed, the
	/// administration web site and the COM+ components removed. Each step runs even when one before it failed; unless
	/// silent, the steps that failed are shown at the end.
	/// </summary>
	internal sealed class UnInstall
	{
		public void DoWork(bool silent)
		{
			ArrayList failed = new ArrayList();
			Run("Stop service", delegate { ServiceHelper.StopPellaLorService(); }, failed);
			Run("Remove service", delegate { ServiceHelper.RemovePellaLorService(); }, failed);
			Run("Remove Administration web", delegate { IISHelper.RemoveAdministrationWeb(); }, failed);
			ArrayList comPlusPackageList = new ArrayList();
			Run("Remove COM+ components", delegate { COMHelper.RemoveCOMPlus(ref comPlusPackageList); }, failed);
			if (!silent && failed.Count != 0)
			{
				MessageBox.Show(string.Join(System.Environment.NewLine, (string[])failed.ToArray(typeof(string))), "Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			System.Environment.ExitCode = failed.Count == 0 ? 0 : -1;
		}

		private static void Run(string step, MethodInvoker work, ArrayList failed)
		{
			try
			{
				work();
			}
			catch (Exception ex)
			{
				failed.Add(step + ": " + ex.Message);
			}
		}
	}
}
