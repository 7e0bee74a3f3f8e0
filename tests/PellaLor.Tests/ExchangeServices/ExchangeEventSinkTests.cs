using System;
using System.Diagnostics;
using System.IO;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The Exchange 2000/2003 store event sink (058's EventSink, which COM+ runs in dllhost on Windows), whose handler the
	/// store stand-in (<see cref="ExchangeStoreEventApplication"/>, with the ADO and CDO stand-ins) calls for a mail delivered
	/// to a mailbox, in an installation whose directory holds the Exchange organisation (whose ID the sink asks the engine for) and whose
	/// registry says the edition's service runs (as its integration records it) and
	/// logs the sink's steps: the sink asks the engine (behind the licence login) over its IPC whether to filter the mail.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeEventSinkTests
	{
		static ExchangeEventSinkTests()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void TheSinkAsksTheServiceAboutAMailOfAMailboxAndFollowsItsAnswer()
		{
			using (LdapServer directory = new LdapServer(ExchangeTools.ExchangeIntegrationManagerConsoleTests.Directory + LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server,
				"<value name=\"EventSinkServiceRunning\" type=\"int\">1</value><value name=\"EventSinkLogEnabled\" type=\"int\">1</value>", true))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);

				// a mail of alice's mailbox: the engine wants it filtered and names the file the sink is to store it in for that
				// (the store stand-in has no content of an item to store, so the sink gives the mail up)
				string output = RaiseSave(installation, "file://./backofficestorage/corp.test/MBX/alice/Inbox/offer.EML", "mallory@spam.test", "<1@spam.test>");
				Assert.Contains("event data 0", output);
				string log = SinkLog(installation);
				Assert.True(log.Contains("PrimaryEventSinkProcessing :: EventSinkShouldFilterEmail successfull"), log + installation.ErrorLog);
				Assert.True(log.Contains("PrimaryEventSinkProcessing :: e-mail storage abandoned ; storedEmlFilename="), log);

				// a mail of a mailbox the directory does not know: the engine does not filter it
				RaiseSave(installation, "file://./backofficestorage/corp.test/MBX/bob/Inbox/offer.EML", "mallory@spam.test", "<2@spam.test>");
				string further = SinkLog(installation).Substring(log.Length);
				Assert.Contains("EventSink startup", further);
				Assert.DoesNotContain("EventSinkShouldFilterEmail successfull", further);
				Assert.DoesNotContain("failed", SinkLog(installation));
			}
		}

		/// <summary>What the sink's activity logs hold (Logs\EventSink of the installation).</summary>
		private static string SinkLog(ExchangeInstallation installation)
		{
			string folder = Path.Combine(installation.Root, "Logs", "EventSink", "ActivityLogs");
			string text = "";
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					text += File.ReadAllText(file);
			return text;
		}

		/// <summary>Raises the store's save event of the item in the sink, with the installation's registry; returns what the store wrote.</summary>
		private static string RaiseSave(ExchangeInstallation installation, string url, string sender, string messageID)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "SFService.exe StartApplication " + ExchangeStoreEventApplication.Name + " \""
				+ typeof(ExchangeStoreEventApplication).Assembly.Location + "\" /-isWindowApp \"/parameters:" + url + "\" \"/parameters:" + sender + "\" \"/parameters:" + messageID + "\"");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = Path.Combine(installation.Root, "App", "bin");
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(installation.Root, "registry");
			using (Process store = Process.Start(startInfo))
			{
				string output = store.StandardOutput.ReadToEnd();
				Assert.True(store.WaitForExit(120000));
				Assert.True(store.ExitCode == 0, output);
				return output;
			}
		}
	}
}
