using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;

namespace PellaLor.Common.Platform.Service
{
	/// <summary>
	/// Service installer whose service runs another image than the assembly it is installed from:
	/// the launcher, with the arguments that name the service assembly.
	/// </summary>
	public class ServiceInstallerEx : ServiceInstaller
	{
		/// <summary>
		/// Arguments given to the service image, e.g. Launch "SFSMTP.dll"
		/// </summary>
		public string Arguments { get; set; }

		/// <summary>
		/// Quoted path of the executable that the service manager starts
		/// </summary>
		public string ServiceImagePath { get; set; }

		public bool DelayedStart
		{
			get { return DelayedAutoStart; }
			set { DelayedAutoStart = value; }
		}

		/// <summary>
		/// Installs the service, then points its image at ServiceImagePath and Arguments.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);

			if (!String.IsNullOrEmpty(ServiceImagePath))
			{
				using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, true))
				{
					if (serviceKey != null)
						serviceKey.SetValue("ImagePath", (ServiceImagePath + " " + Arguments).Trim());
				}
			}
		}

		/// <summary>
		/// Runs the installers of the assembly at the given path.
		/// </summary>
		public static void InstallService(string assemblyLocation)
		{
			ManagedInstallerClass.InstallHelper(new string[] { assemblyLocation });
		}

		/// <summary>
		/// Runs the uninstallers of the assembly at the given path.
		/// </summary>
		public static void UninstallService(string assemblyLocation)
		{
			ManagedInstallerClass.InstallHelper(new string[] { "/u", assemblyLocation });
		}
	}
}
