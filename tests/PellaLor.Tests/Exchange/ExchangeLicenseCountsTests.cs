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
	/// system's error count: below 20 it only warns, from the 20th to the 40th it turns the filtering of the mailboxes over the
	/// licences off, after the 40th it blocks the filtering services (every licence disabled).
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
		public void OverTheLicencesTheMailboxesLoseTheirFilteringFromTheTwentiethLoginAndTheServicesAreBlockedAfterTheFortieth()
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
					// the service's own login at its start has ended: from here on each login is one that the site forces
					Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("License :: ")), installation.ErrorLog + installation.ActivityLog);
					Action enableFiltering = delegate
					{
						PluginUserList mailboxes = site.GetUserList();
						foreach (IEnterpriseUser mailbox in mailboxes)
							mailbox.UserState |= UserStateEnum.SpamEnabled;
						site.SetUserList(mailboxes);
					};
					enableFiltering();

					// the logins the site forces (one-way calls), each counted once it has validated the licences
					Func<int> warned = () => Regex.Matches(installation.ActivityLog, "has 2 spam enabled mailboxes, but only 0 spam mailbox licenses").Count;
					Func<int> disabled = () => Regex.Matches(installation.ActivityLog, "has disabled spam filtering on 2 mailboxes").Count;
					for (int seen = warned(); seen < 19; seen = warned())
					{
						site.ForceLogin(Guid.Empty);
						Assert.True(EnterpriseInstallation.WaitFor(() => warned() > seen), installation.ErrorLog + installation.ActivityLog);
					}
					Assert.All(site.GetUserList().Cast<IPluginUser>(), mailbox => Assert.Equal(UserStateEnum.SpamEnabled, mailbox.UserState & UserStateEnum.SpamEnabled));

					site.ForceLogin(Guid.Empty);
					Assert.True(EnterpriseInstallation.WaitFor(() => disabled() == 1), installation.ErrorLog + installation.ActivityLog);
					Assert.Equal(19, warned());
					Assert.All(site.GetUserList().Cast<IPluginUser>(), mailbox => Assert.Equal((UserStateEnum)0, mailbox.UserState & UserStateEnum.SpamEnabled));

					// the administrator turns their filtering on again before each login: up to the 40th each turns it off
					for (int seen = disabled(); seen < 21; seen = disabled())
					{
						enableFiltering();
						site.ForceLogin(Guid.Empty);
						Assert.True(EnterpriseInstallation.WaitFor(() => disabled() > seen), installation.ErrorLog + installation.ActivityLog);
					}
					// the 41st blocks the filtering services (the licences disabled) and leaves the mailboxes as they are
					enableFiltering();
					site.ForceLogin(Guid.Empty);
					Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("has blocked all filtering services")), installation.ErrorLog + installation.ActivityLog);
					Assert.Equal(21, disabled());
					Assert.All(site.GetUserList().Cast<IPluginUser>(), mailbox => Assert.Equal(UserStateEnum.SpamEnabled, mailbox.UserState & UserStateEnum.SpamEnabled));
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, RescanServiceTests.SiteAdministration>.ReleaseObject();
				}
			}
		}
	}
}
