using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace PellaLor.Tests.Webserver
{
	/// <summary>
	/// The web server as it runs in production: `SFService.exe Launch SFW3C.dll` under Debian's service host.
	/// </summary>
	public class WebserverLaunchTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "webserver-launch-" + Guid.NewGuid().ToString("N"));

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

		[Fact]
		public void TheLauncherRunsTheWebServerServiceUnderMonoService()
		{
			// An installation of its own: the programs in App/bin (the installation is bin/../..), the shared
			// configuration in db/Configuration, the web site in App.
			string programs = Path.Combine(_root, "App", "bin");
			Directory.CreateDirectory(programs);
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			foreach (string file in new[] { "PellaLor.Common.dll", "PellaLor.Common.dll.config", "libwin32.so", "SFService.exe", "SFService.exe.config", "SFW3C.dll", "SFW3C.dll.config" })
			{
				File.Copy(Path.Combine(TestEnvironment.BinPath, file), Path.Combine(programs, file));
			}
			File.WriteAllText(Path.Combine(_root, "App", "Hi.ashx"),
				"<%@ WebHandler Language=\"C#\" Class=\"Hi\" %>\npublic class Hi : System.Web.IHttpHandler { public bool IsReusable { get { return true; } } "
				+ "public void ProcessRequest(System.Web.HttpContext context) { context.Response.Write(\"handled \" + (6 * 7)); } }");

			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"),
				"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + port
				+ "</Port><SecurityType>1</SecurityType></Webserver></Root>");

			ProcessStartInfo startInfo = new ProcessStartInfo("mono-service",
				"--no-daemon \"-l:" + Path.Combine(_root, "service.lock") + "\" SFService.exe Launch SFW3C.dll");
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process service = Process.Start(startInfo))
			{
				try
				{
					string answer = null;
					for (int attempt = 0; attempt != 150 && answer == null; attempt++)
					{
						try
						{
							using (WebClient client = new WebClient())
							{
								answer = client.DownloadString("http://127.0.0.1:" + port + "/Hi.ashx");
							}
						}
						catch (WebException)
						{
							Thread.Sleep(200);
						}
					}

					Assert.Equal("handled 42", answer);
				}
				finally
				{
					// The service host stops the service on SIGTERM.
					TestEnvironment.Terminate(service, 20000);
				}
			}
		}
	}
}
