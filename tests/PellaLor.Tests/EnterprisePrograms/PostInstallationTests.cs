using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PellaLor.Tests.EnterpriseService;
using Xunit;

namespace PellaLor.Tests.EnterprisePrograms
{
	public class PostInstallationTests
	{
		/// <summary>
		/// The post-installation wizard (019) of an installation whose licence server is the stand-in: its pages open in
		/// their order (welcome, proxy, registration), and the registration, sent to the licence server, is refused, so the
		/// wizard stays on that page and shows the refusal.
		/// </summary>
		[Fact]
		public void TheWizardsPagesOpenInOrderAndTheRegistrationIsRefused()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string[] shown = TestEnvironment.RunProbe(installation.BinPath, null, typeof(WizardProbe), "PressNext", Path.Combine(installation.Root, "registry"), "3");

				Assert.Equal(new string[] { "Welcome", "Proxy", "Registration", "Registration" }, shown.Take(4).ToArray());
				Assert.Contains("Refused", shown[4]);
				// (the stand-in's output is read as it comes: its line may follow the wizard's answer)
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Any(line => line.Contains("/Register"))));
			}
		}

		/// <summary>
		/// The wizard's registration with a licence server that answers it without accepting it (an answer, no fault, whose
		/// code is a refusal): the wizard stays on the registration page and shows the failure with the server's answer.
		/// </summary>
		[Fact]
		public void TheWizardStaysOnTheRegistrationPageWhenTheServersAnswerDoesNotAcceptIt()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			using (HttpListener server = new HttpListener())
			{
				int port = TestEnvironment.FreePort();
				server.Prefixes.Add("http://127.0.0.1:" + port + "/");
				server.Start();
				// the installation's licence server (Connect) is this one, which answers each call with a refusal
				string values = Path.Combine(installation.Root, "registry/LocalMachine/software/pellalor/installation/values.xml");
				File.WriteAllText(values, Regex.Replace(File.ReadAllText(values), "127\\.0\\.0\\.1:[0-9]+", "127.0.0.1:" + port));
				server.BeginGetContext(Answer, server);

				string[] shown = TestEnvironment.RunProbe(installation.BinPath, null, typeof(WizardProbe), "PressNext", Path.Combine(installation.Root, "registry"), "3");

				Assert.Equal(new string[] { "Welcome", "Proxy", "Registration", "Registration" }, shown.Take(4).ToArray());
				Assert.Contains("-235: Registration refused", shown[4]);
			}
		}

		/// <summary>Answers a SOAP call of the licence server with a result whose code refuses it.</summary>
		private static void Answer(IAsyncResult call)
		{
			HttpListener server = (HttpListener)call.AsyncState;
			HttpListenerContext context;
			try
			{
				context = server.EndGetContext(call);
				server.BeginGetContext(Answer, server);
			}
			catch (Exception)
			{
				return;
			}
			string method = context.Request.Headers["SOAPAction"].Trim('"').Substring("http://www.pellalor.com/enterprise/".Length);
			byte[] answer = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method
				+ "Response xmlns=\"http://www.pellalor.com/enterprise\"><" + method + "Result><Code>-235</Code><Message>Registration refused</Message></"
				+ method + "Result></" + method + "Response></soap:Body></soap:Envelope>");
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The wizard's pages have the size of its page panel: the proxy page's three options lie within the page, and the
		/// page within the panel.
		/// </summary>
		[Fact]
		public void TheProxyPagesOptionsLieWithinThePage()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string[] options = TestEnvironment.RunProbe(installation.BinPath, null, typeof(WizardProbe), "ProxyOptions", Path.Combine(installation.Root, "registry"));

				Assert.Equal(new string[] { "_rdbNoProxy in", "_rdbYesCustom in", "_rdbYesWindows in" }, options.OrderBy(option => option).ToArray());
			}
		}

		/// <summary>
		/// A cluster switch of the post-installation program on a server that is no cluster node (the cluster service's
		/// stand-in): /silent /cluster:install is refused with the exit code -1.
		/// </summary>
		[Fact]
		public void TheClusterInstallSwitchIsRefusedOnAServerThatIsNoClusterNode()
		{
			string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", "PostInstallation.exe /silent /cluster:install");
				start.UseShellExecute = false;
				start.WorkingDirectory = Path.Combine(TestEnvironment.BinPath, "Enterprise");
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
				start.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process process = Process.Start(start))
				{
					Assert.True(process.WaitForExit(120000));
					Assert.Equal(255, process.ExitCode);
				}
			}
			finally
			{
				if (Directory.Exists(registry))
					Directory.Delete(registry, true);
			}
		}
	}
}
