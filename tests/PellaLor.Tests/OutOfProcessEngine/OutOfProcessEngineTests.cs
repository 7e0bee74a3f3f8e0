using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using Xunit;

namespace PellaLor.Tests.OutOfProcessEngine
{
	/// <summary>
	/// The update helper OOPE as the engine's update manager runs it: extracted to the temporary folder, it stops the
	/// services it is given (here the web server under mono-service), runs the update script, starts them again and
	/// deletes itself.
	/// </summary>
	[Collection("Process state")]
	public class OutOfProcessEngineTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "oope-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try
			{
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
			}
		}

		private static string Get(string url)
		{
			for (int attempt = 0; attempt != 150; attempt++)
			{
				try
				{
					using (WebClient client = new WebClient())
					{
						return client.DownloadString(url);
					}
				}
				catch (WebException)
				{
					Thread.Sleep(200);
				}
			}
			return null;
		}

		private static int ReadProcessID(string lockFile)
		{
			int processID;
			try
			{
				return int.TryParse(File.ReadAllText(lockFile).Trim(), out processID) ? processID : 0;
			}
			catch (IOException)
			{
				return 0;
			}
		}

		[Fact]
		public void TheUpdateManagersHelperRestartsTheWebServerAroundTheUpdateScriptAndDeletesItself()
		{
			// The web server in an installation of its own, under mono-service with its service name (-n:).
			string programs = Path.Combine(_root, "App", "bin");
			Directory.CreateDirectory(programs);
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			foreach (string file in new[] { "PellaLor.Common.dll", "PellaLor.Common.dll.config", "libwin32.so", "SFService.exe", "SFService.exe.config", "SFW3C.dll", "SFW3C.dll.config" })
			{
				File.Copy(Path.Combine(TestEnvironment.BinPath, file), Path.Combine(programs, file));
			}
			File.WriteAllText(Path.Combine(_root, "App", "Hi.ashx"),
				"<%@ WebHandler Language=\"C#\" Class=\"Hi\" %>\npublic class Hi : System.Web.IHttpHandler { public bool IsReusable { get { return true; } } "
				+ "public void ProcessRequest(System.Web.HttpContext context) { context.Response.Write(\"handled\"); } }");
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"),
				"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + port
				+ "</Port><SecurityType>1</SecurityType></Webserver></Root>");

			string lockFile = Path.Combine(_root, "service.lock");
			string url = "http://127.0.0.1:" + port + "/Hi.ashx";
			string helper = Path.Combine(Path.GetTempPath(), "SFOOPE" + WhitelabelConfiguration.ProductTypeGuid + ".exe");
			string marker = Path.Combine(_root, "updated");
			File.Delete(helper);

			ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", "--no-daemon -n:" + WhitelabelConfiguration.WebserverServiceName
				+ " \"-l:" + lockFile + "\" SFService.exe Launch SFW3C.dll");
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";

			// The service's environment: the helper finds the programs (MONO_PATH) and the command interpreter
			// (%systemroot%\system32\CMD.exe) in bin/ from the temporary folder; its log goes to the installation.
			string monoPath = Environment.GetEnvironmentVariable("MONO_PATH");
			string systemRoot = Environment.GetEnvironmentVariable("systemroot");
			string logPath = Configuration.LogPath;
			Environment.SetEnvironmentVariable("MONO_PATH", TestEnvironment.BinPath);
			Environment.SetEnvironmentVariable("systemroot", TestEnvironment.BinPath);
			Configuration.LogPath = Path.Combine(_root, "Logs");
			int firstProcessID, secondProcessID = 0;
			try
			{
				using (Process.Start(startInfo))
				{
					Assert.Equal("handled", Get(url));
					firstProcessID = ReadProcessID(lockFile);

					UpdateScriptBuilder script = new UpdateScriptBuilder();
					script.AddRunFileCommand("/bin/touch", marker);
					typeof(EnterpriseUpdateManagerService).GetMethod("RunUpdateScript", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(new EnterpriseUpdateManagerService(), new object[] { new StringBuilder(script.ToString()), new[] { WhitelabelConfiguration.WebserverServiceName } });

					for (int wait = 0; wait != 1200; wait++)
					{
						secondProcessID = ReadProcessID(lockFile);
						if (!File.Exists(helper) && secondProcessID != 0 && secondProcessID != firstProcessID)
						{
							break;
						}
						Thread.Sleep(100);
					}

					Assert.False(File.Exists(helper));
					Assert.True(File.Exists(marker));
					Assert.NotEqual(firstProcessID, secondProcessID);
					Assert.Equal("handled", Get(url));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_PATH", monoPath);
				Environment.SetEnvironmentVariable("systemroot", systemRoot);
				Configuration.LogPath = logPath;
				// a helper still at work is ended first, so that it starts no service after the test
				foreach (System.Collections.Generic.KeyValuePair<int, string> working in TestEnvironment.Processes(helper))
				{
					Process.Start("kill", "-KILL " + working.Key).WaitForExit();
				}
				// the service that runs now: the one the helper started, or the first if it was not stopped
				int running = ReadProcessID(lockFile);
				if (running > 0)
				{
					Process.Start("kill", "-TERM " + running).WaitForExit();
				}
				for (int wait = 0; wait != 200 && File.Exists(lockFile); wait++)
				{
					Thread.Sleep(100);
				}
			}
		}
	}
}
