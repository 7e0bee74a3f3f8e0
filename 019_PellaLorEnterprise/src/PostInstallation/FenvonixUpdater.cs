using System;
using System.Windows.Forms;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// The antivirus definitions' update (/update:av): the service updates them when its antivirus engine starts, so it
	/// is restarted; unless silent, the outcome is shown.
	/// </summary>
	internal sealed class FenvonixUpdater
	{
		public void DoWork(bool silent)
		{
			bool restarted = ServiceHelper.RestartPellaLorService();
			if (!silent)
			{
				MessageBox.Show(restarted ? "The antivirus definitions are being updated by the PellaLor service." : "The PellaLor service could not be restarted.", "Antivirus update", MessageBoxButtons.OK, restarted ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
			}
			System.Environment.ExitCode = restarted ? 0 : -1;
		}
	}
}
