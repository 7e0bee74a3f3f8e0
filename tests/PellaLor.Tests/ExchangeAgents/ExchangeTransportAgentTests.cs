using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using PellaLor.Common;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeAgents
{
	/// <summary>
	/// The Exchange edition's transport agents (060) as the Exchange transport service runs them: the transport host
	/// stand-in (bin/ExchangeTransport) loads the proxy factories (003) from the installation's Transport folder, which load
	/// the agents from its App\bin, and raises their events for a mail read from a file. The agents ask the edition's
	/// service over its IPC; the installation's registry says the service runs with the agents integrated, as its
	/// integration manager records it. The service's licence login is refused (the licence check stays in force), so its
	/// engine filters no mail and its extended SMTP filtering (a plug-in service) is stopped: its answers are that.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeTransportAgentTests
	{
		private const string FACTORY = "PellaLor.Exchange.Platform.Exchange.Transport.Factory";
		static ExchangeTransportAgentTests()
		{
			// the edition's assembly lies in bin/Exchange, where the Exchange service's tests find it
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		private const string MAIL = "From: mallory@spam.test\r\nTo: alice@corp.test\r\nSubject: offer\r\nMessage-ID: <1@spam.test>\r\n\r\nBuy now.\r\n";

		[Fact]
		public void AMailPassesTheAgentsWithTheVerdictOfTheServiceAndWithoutItWhenTheServiceIsDown()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = StartService(directory))
			{
				string output = RunHost(installation, "--to alice@corp.test --to bob@corp.test");
				Assert.Contains("agent " + FACTORY + ".Agent.RoutingAgentFactory: PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.RoutingAgentOnCategorizedMessage", output);
				Assert.Contains("agent " + FACTORY + ".Agent.SmtpReceiveAgentFactory: PellaLor.Exchange.Platform.Exchange.Transport.Agents.Smtp.SmtpReceiveAgentExtended", output);
				// the engine answered that it filters nothing (it has no licence): the mail goes on unchanged and unmarked,
				// with the sender's data of the session that the receive agent recorded for the engine
				// (the receive agent asked the service's extended SMTP filtering about bob, whom the address book does not know)
				Assert.Contains("property X-SEM-EXTENDED-SMTP-FILTERING-STATE = 0", output);
				Assert.Contains("delivered to alice@corp.test, bob@corp.test", output);
				Assert.Contains("property X-SEM-EXTERNAL-MAILFILTERSENDERDATA", output);
				Assert.DoesNotContain("X-SEM-PROCESSED", output);
				Assert.Contains("Subject: offer\r\nMessage-ID: <1@spam.test>\r\n\r\nBuy now.", output);

				// the service stops (and records that the agents' engine is down): the agents let the mail pass without asking
				TestEnvironment.Terminate(installation.Service, 30000);
				output = RunHost(installation, "--to alice@corp.test --to bob@corp.test");
				Assert.Contains("delivered to alice@corp.test, bob@corp.test", output);
				Assert.DoesNotContain("X-SEM-EXTENDED-SMTP-FILTERING-STATE", output);
			}
		}

		/// <summary>
		/// A mail from outside with the subject and the body frame of the toolbar's settings mail, whose data is no toolbar
		/// command: the resolved message handler does not take it for one, so it goes to the engine as any mail (which
		/// marks nothing, having no licence) and is not marked processed unasked.
		/// </summary>
		[Fact]
		public void AMailThatLooksLikeAToolbarSettingsMailButDoesNotParseIsFilteredAsAnyMail()
		{
			const string toolbarMail = "From: mallory@spam.test\r\nTo: alice@corp.test\r\nSubject: SEM Toolbar configuration e-mail\r\nMessage-ID: <2@spam.test>\r\n\r\n"
				+ "This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n\r\nYou should normally not see this e-mail as "
				+ "it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system "
				+ "administrator which can either fix the problem or disable the SEM Toolbar.\r\n\r\n----- BEGIN DATA -----\r\nAAAA\r\n----- END DATA -----\r\n\r\n[SF221108]\r\n";
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = StartService(directory))
			{
				string output = RunHost(installation, "--to alice@corp.test", toolbarMail);
				Assert.Contains("delivered to alice@corp.test", output);
				Assert.DoesNotContain("X-SEM-PROCESSED", output);
			}
		}

		/// <summary>
		/// The receive agent's checks at RCPT: a recipient of an accepted domain whom the address book does not know is
		/// put to the engine's extended SMTP filtering (whose state the agent keeps with the mail) when the session is an
		/// anonymous one from outside; a session that authenticated is not checked.
		/// </summary>
		[Fact]
		public void TheReceiveAgentAsksTheExtendedSMTPFilteringAboutUnknownRecipientsOfAnonymousSessions()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = StartService(directory))
			{
				string output = RunHost(installation, "--to alice@corp.test --to bob@corp.test --to carol@elsewhere.test");
				// the engine's answer: no extended SMTP filtering (its service is stopped without a licence), so bob is taken
				Assert.Contains("RCPT TO:<bob@corp.test> 250", output);
				Assert.Contains("property X-SEM-EXTENDED-SMTP-FILTERING-STATE = 0", output);
				Assert.Contains("delivered to alice@corp.test, bob@corp.test, carol@elsewhere.test", output);

				output = RunHost(installation, "--to bob@corp.test --authenticated");
				Assert.Contains("delivered to bob@corp.test", output);
				Assert.DoesNotContain("X-SEM-EXTENDED-SMTP-FILTERING-STATE", output);
				Assert.DoesNotContain("SEM-EXTENDED-SMTP-FILTERING-REPORT-EMAIL-DATA", output);
			}
		}

		/// <summary>
		/// Behind the licence login, on a machine whose registry holds Exchange's setup key (so the extended SMTP filtering
		/// runs), its intelligent routing without heuristics, as the site saves it: an unknown recipient one letter off a
		/// mailbox of the directory goes to that mailbox.
		/// </summary>
		[Fact]
		public void WithoutHeuristicsTheIntelligentRoutingRoutesAMistypedRecipientToTheNearestMailbox()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, "<value name=\"EventSinkServiceRunning\" type=\"int\">1</value>", true, delegate(ExchangeInstallation prepared)
			{
				string exchange = Path.Combine(prepared.Root, "registry", "LocalMachine", "software", "microsoft", "exchangeserver", "v15", "setup");
				Directory.CreateDirectory(exchange);
				File.WriteAllText(Path.Combine(exchange, "values.xml"), "<values><value name=\"MsiProductMajor\" type=\"int\">15</value><value name=\"MsiProductMinor\" type=\"int\">1</value></values>");
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange", "Transport"), Path.Combine(prepared.Root, "Transport"), false);
			}))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				IEnterpriseAdminInteraction site = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeServices.RescanServiceTests.SiteAdministration>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
				try
				{
					ExtendedSMTPFilteringServiceSettings settings = new ExtendedSMTPFilteringServiceSettings();
					settings.IntelligentRoutingEnabled = true;
					settings.IntelligentRoutingGreyListingEnabled = false;
					settings.IntelligentRoutingUserStates = ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AllUsers;
					settings.IntelligentRoutingHeuristicsLevel = ExtendedSMTPFilteringHeuristicsEnum.Off;
					site.SetPluginServiceSettings(ExtendedSMTPFilteringServiceConstants.MODULE_GUID, settings);

					string output = RunHost(installation, "--to alicf@corp.test");
					// the state the agent keeps is the intelligent routing's, which the agent asks about alicf
					Assert.Contains("property X-SEM-EXTENDED-SMTP-FILTERING-STATE = 4", output);
					Assert.Contains("delivered to alice@corp.test", output);
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeServices.RescanServiceTests.SiteAdministration>.ReleaseObject();
				}
			}
		}

		/// <summary>
		/// A fresh installation on a machine whose registry holds Exchange's setup key, and whose directory holds the
		/// organisation's server EX1 (this machine's, as the configuration forces it): the service starts without a stall
		/// (its extended SMTP filtering finds its data provider), integrates the agents and records in the installation's
		/// registry that it runs, where the agents read it, so they ask it; stopped, it records that it no longer runs.
		/// </summary>
		[Fact]
		public void WithExchangesSetupKeyTheServiceStartsAndRecordsForTheAgentsThatItRuns()
		{
			using (LdapServer directory = new LdapServer(ExchangeTools.ExchangeIntegrationManagerConsoleTests.Directory
				+ LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, prepare: delegate(ExchangeInstallation prepared)
			{
				string exchange = Path.Combine(prepared.Root, "registry", "LocalMachine", "software", "microsoft", "exchangeserver", "v15", "setup");
				Directory.CreateDirectory(exchange);
				File.WriteAllText(Path.Combine(exchange, "values.xml"), "<values><value name=\"MsiProductMajor\" type=\"int\">15</value><value name=\"MsiProductMinor\" type=\"int\">1</value></values>");
				prepared.ForceExchangeServer("EX1");
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange", "Transport"), Path.Combine(prepared.Root, "Transport"), false);
				ExchangeTools.ExchangeToolsInstallation.SaveServiceAccount(prepared.Root, Path.Combine(prepared.Root, "App", "bin"), "svc", "secret", "CORP");
				// the agents, as the installer's integration installed them
				string factory = Path.Combine(prepared.Root, "Transport", FACTORY + ".dll");
				File.WriteAllLines(Path.Combine(prepared.Root, "ExchangeManagementShell.journal"), new[]
				{
					"Install-TransportAgent -Name \"PellaLorRouting\" -AssemblyPath \"" + factory + "\" -TransportAgentFactory \"" + FACTORY + ".Agent.RoutingAgentFactory\"",
					"Install-TransportAgent -Name \"PellaLorReceive\" -AssemblyPath \"" + factory + "\" -TransportAgentFactory \"" + FACTORY + ".Agent.SmtpReceiveAgentFactory\"",
					"Enable-TransportAgent -Identity \"PellaLorRouting\"",
					"Enable-TransportAgent -Identity \"PellaLorReceive\""
				});
			}))
			{
				Stopwatch started = Stopwatch.StartNew();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				// the engine starts its plug-in services (the extended SMTP filtering among them), then logs in to the licence server
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("LICENSELOGINPERMANENTFAILURE")), installation.ActivityLog);
				Assert.True(started.ElapsedMilliseconds < 20000, started.ElapsedMilliseconds + " ms: " + installation.ActivityLog);
				string values = Path.Combine(installation.Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml");
				Assert.True(EnterpriseInstallation.WaitFor(() => Regex.IsMatch(File.ReadAllText(values), "name=\"EventSinkServiceRunning\"\\s+type=\"string\">True<")), installation.ActivityLog + File.ReadAllText(values));
				Assert.Contains("Integration successfull into EX1", installation.ActivityLog);

				// the receive agent asked the service's extended SMTP filtering about bob, whom the address book does not know
				string output = RunHost(installation, "--to alice@corp.test --to bob@corp.test");
				Assert.Contains("RCPT TO:<bob@corp.test> 250", output);
				Assert.Contains("property X-SEM-EXTENDED-SMTP-FILTERING-STATE = 0", output);
				Assert.Contains("delivered to alice@corp.test, bob@corp.test", output);

				TestEnvironment.Terminate(installation.Service, 30000);
				Assert.True(Regex.IsMatch(File.ReadAllText(values), "name=\"EventSinkServiceRunning\"\\s+type=\"string\">False<"), File.ReadAllText(values) + installation.ActivityLog);
			}
		}

		/// <summary>
		/// An installation of the Exchange edition whose service runs with the agents integrated, and whose Transport
		/// folder holds the agents' factories; returns once the service's IPC answers and its licence login was refused.
		/// </summary>
		private static ExchangeInstallation StartService(LdapServer directory)
		{
			ExchangeInstallation installation = new ExchangeInstallation(directory.Server, "<value name=\"EventSinkServiceRunning\" type=\"int\">1</value>");
			try
			{
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange", "Transport"), Path.Combine(installation.Root, "Transport"), false);
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("LICENSELOGINPERMANENTFAILURE")), installation.ActivityLog);
				return installation;
			}
			catch
			{
				installation.Dispose();
				throw;
			}
		}

		/// <summary>Runs the transport host stand-in for the mail from the outside, with the installation's registry; returns what it wrote.</summary>
		private static string RunHost(ExchangeInstallation installation, string recipients, string content = MAIL)
		{
			string mail = Path.Combine(installation.Root, "mail.eml");
			File.WriteAllText(mail, content);
			string factory = Path.Combine(installation.Root, "Transport", FACTORY + ".dll");
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "ExchangeTransportHost.exe --agent \"" + factory + "\" " + FACTORY + ".Agent.SmtpReceiveAgentFactory --agent \"" + factory + "\" " + FACTORY + ".Agent.RoutingAgentFactory"
				+ " --mail \"" + mail + "\" --from mallory@spam.test " + recipients + " --accepted-domain corp.test --mailbox alice@corp.test --remote-ip 192.0.2.7 --helo spam.test");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WorkingDirectory = Path.Combine(TestEnvironment.BinPath, "ExchangeTransport");
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(installation.Root, "registry");
			using (Process host = Process.Start(startInfo))
			{
				string error = null;
				host.ErrorDataReceived += (sender, e) => { if (e.Data != null) error += e.Data + "\n"; };
				host.BeginErrorReadLine();
				string output = host.StandardOutput.ReadToEnd();
				Assert.True(host.WaitForExit(120000));
				Assert.True(host.ExitCode == 0, output + error);
				return output;
			}
		}
	}
}
