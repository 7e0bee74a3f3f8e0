using System;
using PellaLor.Common;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.RescanService;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The rescan service of the Exchange edition's service (058), called over the engine's IPC as the site's rescan panel
	/// calls it (RescanServiceAdministration: PluginMethodInvocation of the service's module, its settings read back through
	/// the enterprise administration), from an installation whose engine runs behind the licence login.
	/// </summary>
	[Collection("Process state")]
	public class RescanServiceTests
	{
		static RescanServiceTests()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void TheRescanServiceKeepsAUsergroupsScheduleAndTakesARescanOverIPC()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			// (behind the licence login: with the login refused, the service stops its plug-in services)
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, behindLogin: true))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				IAdminInteraction site = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, SiteAdministration>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
				try
				{
					Guid moduleGUID = new Guid(RescanService.MODULE_GUID);
					Guid usergroupID = Guid.NewGuid();
					RescanServiceUsergroupSetting setting = new RescanServiceUsergroupSetting(usergroupID);
					setting.Enabled = true;
					setting.OnlyScanUnread = true;
					setting.RescanTime[2, 3] = true;
					// the panel's "save": the service stores the usergroup's schedule among its settings (a call that expects no
					// value returns before the service has taken it: it is made again until the schedule is read back)
					RescanServiceUsergroupSetting stored = null;
					Assert.True(EnterpriseInstallation.WaitFor(() =>
					{
						site.PluginMethodInvocation(moduleGUID, "SetRescanServerUsergroupSettings", new object[] { setting }, false);
						System.Threading.Thread.Sleep(500);
						RescanServiceSettings settings = ((IEnterpriseAdminInteraction)site).GetPluginServiceSettings(moduleGUID) as RescanServiceSettings;
						stored = settings == null ? null : settings.GetUsergroupSetting(usergroupID);
						return stored != null && stored.Enabled;
					}), installation.ErrorLog);
					// and its "rescan now", which the service takes without an error
					site.PluginMethodInvocation(moduleGUID, "RescanUsergroup", new object[] { usergroupID }, false);
					Assert.True(stored.OnlyScanUnread);
					Assert.True(stored.RescanTime[2, 3]);
					Assert.False(stored.RescanTime[3, 2]);
					Assert.DoesNotContain("RescanService", installation.ErrorLog);
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, SiteAdministration>.ReleaseObject();
				}
			}
		}

		/// <summary>The site's client of the enterprise administration (as the Exchange site's administration factory gives it).</summary>
		public sealed class SiteAdministration : EnterpriseClientAdministrationInterface
		{
		}
	}
}
