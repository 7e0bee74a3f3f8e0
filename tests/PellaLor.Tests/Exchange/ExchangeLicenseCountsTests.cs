using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Exchange.License;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.ExchangeServices;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.Exchange
{
	/// <summary>
	/// The Exchange edition's licence management (ExchangeLicenseManagement) at the logins that no licence server answers: it
	/// counts the directory's mailboxes whose filtering is on against the licences of the licence data in force (here the one
	/// an earlier login stored: the spam product's, disabled, without a key, so none), and counts each such login in the login
	/// system's error count: below 20 it only warns, at the 20th it turns the filtering of the mailboxes over the licences off.
	/// The logins are the site's forced ones over the service's IPC; the service (`SFService.exe Launch PellaLor.Exchange.dll`)
	/// reads its mailboxes from the directory (slapd).
	/// </summary>
	[Collection("Process state")]
	public class ExchangeLicenseCountsTests
	{
		static ExchangeLicenseCountsTests()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void AtTheTwentiethLoginOverTheLicencesTheMailboxesLoseTheirFiltering()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				+ LdapServer.User(new Guid("62626262-6363-6464-6565-666667676868"), "bob", "Bob", "Jones", "bob@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, "", false, delegate(ExchangeInstallation prepared)
			{
				prepared.Store(delegate(PellaLor.Exchange.Data.ExchangeDataManager dataManager)
				{
					LicenseData licence = new LicenseData();
					licence.ProductCode = "SFEXSRV";
					licence.IsDisabled = true;
					ExchangeLicenseDataList licences = new ExchangeLicenseDataList();
					licences.Add(new ExchangeLicenseData(licence));
					dataManager.SetConfigurationValue("License", "LicenseDataList", licences);
				});
				// no licence server at the address of the settings
				string noServer = "http://127.0.0.1:" + TestEnvironment.FreePort() + "/";
				foreach (string file in new[] { "PellaLor.Exchange.dll.config", "SFService.exe.config" })
				{
					string settings = Path.Combine(prepared.Root, "App", "bin", file);
					File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), "http://127\\.0\\.0\\.1:[0-9]+/", noServer));
				}
			}))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				IEnterpriseAdminInteraction site = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, RescanServiceTests.SiteAdministration>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
				try
				{
					// the directory's two mailboxes, their filtering on (as the mailboxes page turns it on)
					Assert.True(EnterpriseInstallation.WaitFor(() => site.GetUserList().Count == 2), installation.ErrorLog + installation.ActivityLog);
					PluginUserList mailboxes = site.GetUserList();
					foreach (IEnterpriseUser mailbox in mailboxes)
						mailbox.UserState |= UserStateEnum.SpamEnabled;
					site.SetUserList(mailboxes);

					// the logins the site forces (one-way calls), each counted once it has validated the licences
					Func<int> counted = () => Regex.Matches(installation.ActivityLog, "has 2 spam enabled mailboxes, but only 0 spam mailbox licenses").Count;
					for (int seen = counted(); seen < 19; seen = counted())
					{
						site.ForceLogin(Guid.Empty);
						Assert.True(EnterpriseInstallation.WaitFor(() => counted() > seen), installation.ErrorLog + installation.ActivityLog);
					}
					Assert.All(site.GetUserList().Cast<IPluginUser>(), mailbox => Assert.Equal(UserStateEnum.SpamEnabled, mailbox.UserState & UserStateEnum.SpamEnabled));

					site.ForceLogin(Guid.Empty);
					Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("has disabled spam filtering on 2 mailboxes")), installation.ErrorLog + installation.ActivityLog);
					Assert.Equal(19, counted());
					Assert.All(site.GetUserList().Cast<IPluginUser>(), mailbox => Assert.Equal((UserStateEnum)0, mailbox.UserState & UserStateEnum.SpamEnabled));
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, RescanServiceTests.SiteAdministration>.ReleaseObject();
				}
			}
		}
	}
}
