using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PellaLor.Tests.UserDirectory;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>
	/// An installation of the older Enterprise line in a folder of its own: its programs (bin/Enterprise copied to
	/// bin/), the database folder, a registry of its own (MONO_REGISTRY_PATH) whose installation data names the licence
	/// server stand-in on a free loopback port, the directory server the test gives and a free port for the connector's
	/// remoting server, and the licence server stand-in, whose refusals it collects. The service runs from there.
	/// </summary>
	internal sealed class EnterpriseInstallation : IDisposable
	{
		// the module sections of the Exchange connector (ExchangeServerBase) and of the Active Directory directory
		private const string ConnectorModule = "e000835d-eefb-41e2-afea-d77c7795c78d";
		private const string DirectoryModule = "5b0c7e52-61a4-4c8e-9e55-2d3a4f6b8c17";

		private readonly Process _licenseServer;
		private readonly List<string> _refused = new List<string>();
		private Process _service;

		public EnterpriseInstallation(string directoryServer)
		{
			Directory.CreateDirectory(Path.Combine(Root, "db/SQLite"));
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Enterprise"), BinPath, true);
			RemotingPort = TestEnvironment.FreePort();
			int licensePort = TestEnvironment.FreePort();
			Registry("installation", "<value name=\"Connect\" type=\"string\">http://127.0.0.1:" + licensePort + "/enterprise/connect/license6.asmx</value>" +
				"<value name=\"Identity\" type=\"string\">" + Guid.NewGuid().ToString("D") + "</value>");
			Registry("enterprise/modules/" + ConnectorModule, "<value name=\"Remoting\" type=\"int\">" + RemotingPort + "</value>");
			Registry("enterprise/modules/" + DirectoryModule, "<value name=\"DirectoryServer\" type=\"string\">" + directoryServer + "</value>");

			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "LicenseServer.exe") + "\" " + licensePort);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			_licenseServer = Process.Start(start);
			_licenseServer.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("refused")) lock (_refused) _refused.Add(e.Data); };
			_licenseServer.BeginOutputReadLine();
		}

		public string Root { get; } = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N"));

		public string BinPath
		{
			get { return Path.Combine(Root, "bin"); }
		}

		public int RemotingPort { get; private set; }

		/// <summary>The calls the licence server stand-in refused: "refused &lt;method&gt; &lt;path&gt; &lt;SOAP action&gt;".</summary>
		public string[] Refused
		{
			get { lock (_refused) return _refused.ToArray(); }
		}

		/// <summary>What the installation's exception logs hold.</summary>
		public string ExceptionLog
		{
			get { return Log("ExceptionLogs"); }
		}

		/// <summary>What the installation's logs of the kind (their folder in Logs) hold.</summary>
		public string Log(string kind)
		{
			string folder = Path.Combine(Root, "Logs", kind);
			string text = "";
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
						text += reader.ReadToEnd();
			return text;
		}

		public Process Service
		{
			get { return _service; }
		}

		/// <summary>Starts the service PellaLor.exe under mono-service, as the README does (with -n: the service name by which the line's service control finds it).</summary>
		public void Start(string serviceName = null)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon " + (serviceName == null ? "" : "-n:" + serviceName + " ") + "-l:\"" + Path.Combine(Root, "PellaLor.lock") + "\" PellaLor.exe");
			start.UseShellExecute = false;
			start.WorkingDirectory = BinPath;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			_service = Process.Start(start);
		}

		/// <summary>
		/// Has the Exchange transport host stand-in raise the line's routing agent (053's SFExAgent, from the installation's
		/// programs, where 027 installs it) for a mail submitted from the sender to the recipients, with the installation's
		/// registry; returns what the host writes (the mails it delivers, with their content).
		/// </summary>
		public string Transport(string mail, string from, string to)
		{
			string file = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(file, mail);
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "ExchangeTransport/ExchangeTransportHost.exe") + "\" --agent \"" +
				Path.Combine(BinPath, "PellaLor.Enterprise.Exchange.v8.Agent.dll") + "\" PellaLor.Enterprise.Exchange.v8.AntivirusAgentFactory --mail \"" + file + "\" --from " + from + " --to " + to);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process host = Process.Start(start))
			{
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}

		/// <summary>Waits up to a minute for the condition; false when it did not come.</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			for (int attempt = 0; attempt != 300; attempt++)
			{
				if (condition())
					return true;
				Thread.Sleep(200);
			}
			return false;
		}

		public static bool Listens(int port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			if (_service != null)
			{
				TestEnvironment.Terminate(_service, 30000);
				_service.Dispose();
			}
			TestEnvironment.Kill(_licenseServer);
			_licenseServer.Dispose();
			Directory.Delete(Root, true);
		}

		private void Registry(string key, string values)
		{
			string folder = Path.Combine(Root, "registry/LocalMachine/software/pellalor/" + key);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>" + values + "</values>");
		}

		/// <summary>
		/// A probe in an application domain of the installation's programs (bin/), loaded from there as they are, so that
		/// the line's assemblies it uses are that installation's; with the service's assembly as the domain's entry (its
		/// Main, outside mono-service, only says how it is started) when the line must find its installation from it.
		/// </summary>
		internal static EnterpriseDataProbe Probe(string binPath, bool entryIsService)
		{
			File.Copy(typeof(EnterpriseDataProbe).Assembly.Location, Path.Combine(binPath, Path.GetFileName(typeof(EnterpriseDataProbe).Assembly.Location)), true);
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = binPath;
			AppDomain domain = AppDomain.CreateDomain("PellaLor", null, setup);
			if (entryIsService)
				domain.ExecuteAssembly(Path.Combine(binPath, "PellaLor.exe"));
			return (EnterpriseDataProbe)domain.CreateInstanceAndUnwrap(typeof(EnterpriseDataProbe).Assembly.FullName, typeof(EnterpriseDataProbe).FullName);
		}
	}
}
