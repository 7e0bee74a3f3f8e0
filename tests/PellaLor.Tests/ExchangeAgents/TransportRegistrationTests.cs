using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Transport;
using PellaLor.Tests.Exchange;
using Xunit;

namespace PellaLor.Tests.ExchangeAgents
{
	/// <summary>
	/// The registration of the transport agents with Exchange as the edition's integration asks for it: 058's provider stub
	/// loads 060's TransportRegistrationProvider from the file its app setting names (PellaLor.Exchange.dll.config), which
	/// drives the Exchange Management Shell, here its stand-in (bin/System.Management.Automation.dll), whose journal of a
	/// temporary installation records the commands and answers from them.
	/// </summary>
	[Collection("Process state")]
	public class TransportRegistrationTests
	{
		static TransportRegistrationTests()
		{
			// the edition's assembly lies in bin/Exchange, where the Exchange service's tests find it
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void TheProviderInstallsAndRemovesTheAgentsAndGrantsTheServiceAccountItsRights()
		{
			string root = Path.Combine(Path.GetTempPath(), "transport-" + Guid.NewGuid().ToString("N"));
			string journal = Path.Combine(root, "ExchangeManagementShell.journal");
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange", "Transport"), Path.Combine(root, "Transport"), false);
			string installationPath = Configuration.InstallationPath;
			string assemblyPath = Configuration.AssemblyPath;
			try
			{
				// the organisation: the service account's user, a mailbox database and a client access server
				File.WriteAllLines(journal, new[]
				{
					"New-User -Identity \"CORP\\svc\" -RecipientType \"User\"",
					"New-MailboxDatabase -Identity \"DB1\" -Name \"DB1\"",
					"New-ExchangeServer -Identity \"EX1\" -Name \"EX1\" -IsClientAccessServer $true -DistinguishedName \"CN=EX1,CN=Servers,DC=corp,DC=test\""
				});
				Environment.SetEnvironmentVariable("EXCHANGE_MANAGEMENT_SHELL_JOURNAL", journal);
				Configuration.SetAppSettingsFile(Path.Combine(TestEnvironment.BinPath, "Exchange", "PellaLor.Exchange.dll.config"));
				Configuration.InstallationPath = root;
				Configuration.AssemblyPath = Path.Combine(TestEnvironment.BinPath, "Exchange");

				TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
				Assert.True(provider.Initialize());
				Assert.True(provider.RegisterRoutingAgent(ExchangeServer2007Instance.ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), ExchangeServerVersionEnum.Exchange2007), Convert.ToString(provider.Exception));
				string factory = Path.Combine(root, "Transport", "PellaLor.Exchange.Platform.Exchange.Transport.Factory.dll");
				string commands = File.ReadAllText(journal);
				Assert.Contains("Install-TransportAgent -Name \"" + ExchangeServer2007Instance.ROUTINGAGENT_NAME + "Routing\" -AssemblyPath \"" + factory + "\" -TransportAgentFactory \"PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.RoutingAgentFactory\"", commands, StringComparison.OrdinalIgnoreCase);
				Assert.Contains("TransportAgentFactory \"PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.SmtpReceiveAgentFactory\"", commands, StringComparison.OrdinalIgnoreCase);
				Assert.Equal(TransportRegistrationIntegrationStatusEnum.IntegratedSuccessfully, provider.CheckIntegrationStatus(ExchangeServer2007Instance.ROUTINGAGENT_NAME, ExchangeServerVersionEnum.Exchange2007));

				// the service account's rights: impersonation on the servers
				Assert.True(provider.AddImpersonationRights(ExchangeServerVersionEnum.Exchange2007, "CORP\\svc"), Convert.ToString(provider.Exception));
				commands = File.ReadAllText(journal);
				Assert.Contains("Enable-Mailbox -Identity \"CORP\\svc\" -Database \"DB1\"", commands);
				Assert.Contains("Add-ADPermission -Identity \"CN=EX1,CN=Servers,DC=corp,DC=test\" -User \"CORP\\svc\" -extendedRight \"ms-Exch-EPI-Impersonation\"", commands);
				Assert.Contains("-extendedRight \"ms-Exch-EPI-May-Impersonate\"", commands);

				Assert.True(provider.UnRegisterRoutingAgent(ExchangeServer2007Instance.ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), ExchangeServerVersionEnum.Exchange2007), Convert.ToString(provider.Exception));
				Assert.Contains("Uninstall-TransportAgent -Identity \"" + ExchangeServer2007Instance.ROUTINGAGENT_NAME + "Routing\"", File.ReadAllText(journal), StringComparison.OrdinalIgnoreCase);
				Assert.Equal(TransportRegistrationIntegrationStatusEnum.NotIntegrated, provider.CheckIntegrationStatus(ExchangeServer2007Instance.ROUTINGAGENT_NAME, ExchangeServerVersionEnum.Exchange2007));
			}
			finally
			{
				Environment.SetEnvironmentVariable("EXCHANGE_MANAGEMENT_SHELL_JOURNAL", null);
				Configuration.AppSettings = null;
				Configuration.InstallationPath = installationPath;
				Configuration.AssemblyPath = assemblyPath;
				Directory.Delete(root, true);
			}
		}
	}
}
