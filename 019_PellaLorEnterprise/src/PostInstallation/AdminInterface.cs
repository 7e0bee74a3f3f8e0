using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Microsoft.Win32;
using PellaLor.Enterprise.Administration.Exchange;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// The wizard's connection to the administration of the service on this server (tcp://127.0.0.1:&lt;engine
	/// port&gt;/PellaLor/Administration, the port from HKLM\Software\PellaLor\Enterprise\Settings\EnginePort, 2412), through
	/// which it hands the service account's credentials over.
	/// </summary>
	internal sealed class AdminInterface
	{
		private static IAdminInteraction _current;

		private AdminInterface()
		{
		}

		public static IAdminInteraction Current
		{
			get
			{
				if (_current == null)
				{
					if (ChannelServices.GetChannel("tcp") == null)
					{
						ChannelServices.RegisterChannel(new TcpClientChannel(), false);
					}
					string port = "2412";
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings"))
					{
						if (key != null)
						{
							port = Convert.ToString(key.GetValue("EnginePort", port));
						}
					}
					_current = (IAdminInteraction)Activator.GetObject(typeof(IAdminInteraction), "tcp://127.0.0.1:" + port + "/PellaLor/Administration");
				}
				return _current;
			}
		}

		/// <summary>Waits up to half a minute for the service's administration to answer; false when it does not.</summary>
		public static bool EnsureConnection()
		{
			for (int attempt = 0; attempt != 60; attempt++)
			{
				try
				{
					if (Current.TestAdministrationConnection())
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
				Thread.Sleep(500);
			}
			return false;
		}
	}
}
