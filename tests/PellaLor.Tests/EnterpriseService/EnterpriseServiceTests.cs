using System;
using System.IO;
using System.Linq;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	public class EnterpriseServiceTests
	{
		/// <summary>
		/// The service PellaLor.exe under mono-service: its engine, not in limbo, loads the directory, the mail-server
		/// connector and the user groups its settings name and starts them (the connector's remoting server answers, the
		/// database is made); the licence sign-in goes to the licence server, which refuses it, and the service runs on
		/// with no product key, as the licence's code leaves it until its failures add up.
		/// </summary>
		[Fact]
		public void TheServiceStartsItsPluginsAndItsLicenceSignInIsRefused()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();

				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), "the connector's remoting server does not answer: " + installation.ExceptionLog);
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Any(line => line.Contains("SignIn"))), "no sign-in reached the licence server: " + installation.ExceptionLog);
				Assert.True(File.Exists(Path.Combine(installation.Root, "db/SQLite/sem.dat")));
				Assert.False(installation.Service.HasExited);
				Assert.DoesNotContain("PellaLor failed to start", installation.ExceptionLog);
				Assert.False(Directory.Exists(Path.Combine(installation.Root, "registry/LocalMachine/software/pellalor/enterprise/licensing")) &&
					File.Exists(Path.Combine(installation.Root, "registry/LocalMachine/software/pellalor/enterprise/licensing/values.xml")));
			}
		}
	}
}
