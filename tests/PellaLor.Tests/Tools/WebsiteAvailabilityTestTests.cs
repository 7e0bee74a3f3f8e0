using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PellaLor.Tests.Tools
{
	/// <summary>
	/// 044's website availability test (`SFService.exe StartApplication WebsiteAvailabilityTest PellaLor.Common.dll [seconds]`)
	/// asks the solution website that the shared configuration names for its test web method, /wm/sysdiagtest.
	/// </summary>
	public class WebsiteAvailabilityTestTests
	{
		private static void WriteWebserverConfiguration(ToolInstallation installation, int port)
		{
			File.WriteAllText(installation.SharedConfiguration, "<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface>"
				+ "<AdministrationLocation>127.0.0.1</AdministrationLocation><Port>" + port + "</Port><SecurityType>1</SecurityType></Webserver></Root>");
		}

		[Fact]
		public void TheTestSucceedsOnceTheWebServerServesTheSitesTestMethod()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				int port = TestEnvironment.FreePort();
				WriteWebserverConfiguration(installation, port);
				// the site, served by the product's web server (SFW3C.dll under the service host): its test method answers "1"
				File.WriteAllText(Path.Combine(installation.Root, "App", "Global.asax"),
					"<%@ Application Language=\"C#\" %>\n<script runat=\"server\">\nvoid Application_BeginRequest(object sender, EventArgs e) "
					+ "{ if (Request.Path == \"/wm/sysdiagtest\") { Response.Write(\"1\"); CompleteRequest(); } }\n</script>");

				ProcessStartInfo startInfo = new ProcessStartInfo("mono-service",
					"--no-daemon \"-l:" + Path.Combine(installation.Root, "service.lock") + "\" SFService.exe Launch SFW3C.dll");
				startInfo.UseShellExecute = false;
				startInfo.WorkingDirectory = installation.Programs;
				startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process service = Process.Start(startInfo))
				{
					try
					{
						string output;
						Assert.Equal(0, installation.StartApplication("WebsiteAvailabilityTest", "PellaLor.Common.dll", out output, "60"));
					}
					finally
					{
						TestEnvironment.Terminate(service, 20000);
					}
				}
			}
		}

		[Fact]
		public void WithoutAnAnswerTheTestFailsWhenItsTimeIsUp()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				WriteWebserverConfiguration(installation, TestEnvironment.FreePort());
				Stopwatch watch = Stopwatch.StartNew();
				string output;
				// -1 as the process's exit code
				Assert.Equal(255, installation.StartApplication("WebsiteAvailabilityTest", "PellaLor.Common.dll", out output, "2"));
				Assert.InRange(watch.ElapsedMilliseconds, 2000, 20000);
			}
		}
	}
}
