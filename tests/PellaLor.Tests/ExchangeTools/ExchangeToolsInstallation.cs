using System;
using System.IO;
using PellaLor.Tests.MailGatewayTools;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// An installation of the Exchange edition for its tools run as programs: the gateway tools' installation (bin/ in
	/// App/bin, its registry, home and browser log) with bin/Data removed and bin/Exchange laid over, as the edition's
	/// installation is; its tools start through the launcher from PellaLor.Exchange.dll. The Exchange Management Shell's
	/// stand-in keeps its journal in the installation (Journal).
	/// </summary>
	internal sealed class ExchangeToolsInstallation : IDisposable
	{
		public readonly GatewayToolsInstallation Installation = new GatewayToolsInstallation();

		public ExchangeToolsInstallation()
		{
			Directory.Delete(Path.Combine(Installation.Programs, "Data"), true);
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange"), Installation.Programs, false);
			foreach (string file in Directory.GetFiles(Installation.Programs, "PellaLor.Tests.*"))
				File.Delete(file);
			Installation.Environment["EXCHANGE_MANAGEMENT_SHELL_JOURNAL"] = Journal;
		}

		public string Root
		{
			get { return Installation.Root; }
		}

		/// <summary>The edition's configuration file (SharedConfiguration.xml of db/Configuration).</summary>
		public string SharedConfiguration
		{
			get { return Path.Combine(Installation.ConfigurationPath, "SharedConfiguration.xml"); }
		}

		/// <summary>The commands the Exchange Management Shell's stand-in was given, one a line.</summary>
		public string Journal
		{
			get { return Path.Combine(Root, "ExchangeManagementShell.journal"); }
		}

		/// <summary>Runs `SFService.exe StartApplication name PellaLor.Exchange.dll` with the parameters to its end.</summary>
		public int Run(string name, out string output, params string[] parameters)
		{
			return Installation.RunApplicationOf("PellaLor.Exchange.dll", name, out output, parameters);
		}

		/// <summary>What the edition's logs of a kind hold (ErrorLogs, ActivityLogs, or a tool's own folder).</summary>
		public string Logs(string kind)
		{
			string text = "";
			foreach (string folder in new[] { Path.Combine(Root, "Logs", kind), Path.Combine(Root, "Logs", "Exchange", kind) })
				if (Directory.Exists(folder))
					foreach (string file in Directory.GetFiles(folder))
						text += File.ReadAllText(file);
			return text;
		}

		public void Dispose()
		{
			Installation.Dispose();
		}
	}
}
