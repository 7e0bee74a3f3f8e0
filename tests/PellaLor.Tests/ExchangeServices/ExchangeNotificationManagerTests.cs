using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Exchange.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.ExchangeTools;
using PellaLor.Tests.UserDirectory;
using PellaLor.Tests.WindowsTools;
using Xunit;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The notification manager of the Exchange edition's engine (058's, over 044's), behind the licence login: the site sets
	/// its notification list and send time over the engine's IPC and restarts it; at its send time it mails the administrator
	/// of the update notification the updates that the update server (here, on 127.0.0.1) offers, through this machine's
	/// Exchange server: the organisation's Exchange 2007 server EX1 of the directory (slapd), forced as this machine's, whose
	/// SMTP service (the SMTP receiver stand-in) the configuration names.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeNotificationManagerTests
	{
		static ExchangeNotificationManagerTests()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void AtItsSendTimeTheNotificationManagerMailsTheUpdatesThroughTheExchangeServersSMTPService()
		{
			string received = Path.Combine(Path.GetTempPath(), "received-" + Guid.NewGuid().ToString("N"));
			string updateServerUrl;
			// an update server that offers a newer version (99.0.0.0) of every module
			using (HttpListener updateServer = TestEnvironment.UpdateServer("99.0.0.0", out updateServerUrl))
			using (SmtpReceiver receiver = new SmtpReceiver(received))
			using (LdapServer directory = new LdapServer(ExchangeIntegrationManagerConsoleTests.Directory))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, "", true, delegate(ExchangeInstallation prepared)
			{
				// EX1 is this machine's Exchange server, its SMTP service the receiver
				string configuration = Path.Combine(prepared.Root, "db", "Configuration", "SharedConfiguration.xml");
				File.WriteAllText(configuration, File.ReadAllText(configuration).Replace("</Root>", "<Exchange><Servers><Server><DirectorySettings><name>EX1</name>"
					+ "<Forced>True</Forced><SMTP>127.0.0.1</SMTP><Port>" + receiver.Port + "</Port></DirectorySettings></Server></Servers></Exchange></Root>"));
				// the update server's address in the edition's settings (its bootstrapper takes its application settings from them)
				string settings = Path.Combine(prepared.Root, "App", "bin", "PellaLor.Exchange.dll.config");
				File.WriteAllText(settings, File.ReadAllText(settings).Replace("<appSettings>", "<appSettings><add key=\"ProductUpdateServerUrl\" value=\"" + updateServerUrl + "update\" />"));
			}))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				IEnterpriseAdminInteraction site = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, RescanServiceTests.SiteAdministration>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
				try
				{
					// the notifications page: an administrator of the update notification, one of the important information only
					NotificationList list = new NotificationList();
					list.Add(new NotificationEntry(Guid.NewGuid(), "admin@corp.test", NotificationTypeEnum.UpdateAvailable, PluginUsergroupConstants.DEFAULT_USERGROUPID));
					list.Add(new NotificationEntry(Guid.NewGuid(), "other@corp.test", NotificationTypeEnum.ImportantInformation, PluginUsergroupConstants.DEFAULT_USERGROUPID));
					site.SetNotificationList(list);
					// the send time the next minute (set well before it begins), the service restarted on the plug-ins page
					if (DateTime.Now.Second >= 50)
						Thread.Sleep(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
					DateTime sendTime = DateTime.Now.AddMinutes(1);
					NotificationManagerSettings settings = new NotificationManagerSettings();
					settings.SendHour = sendTime.Hour;
					settings.SendMinute = sendTime.Minute;
					site.SetPluginServiceSettings(ExchangeNotificationManagerService.MODULE_GUID, settings);
					site.StopPluginService(ExchangeNotificationManagerService.MODULE_GUID);
					site.StartPluginService(ExchangeNotificationManagerService.MODULE_GUID);

					// (its timer's task runs in the minute of the send time)
					DateTime deadline = sendTime.AddSeconds(150);
					while (DateTime.Now < deadline && !(System.IO.Directory.Exists(received) && System.IO.Directory.GetFiles(received).Length != 0))
						Thread.Sleep(250);
					Assert.True(System.IO.Directory.Exists(received) && System.IO.Directory.GetFiles(received).Length != 0,
						"no mail reached the SMTP service: " + installation.ErrorLog + installation.ActivityLog);
					// (the other administrator's entry is of another type: no mail follows for it)
					Thread.Sleep(2000);
					string mail = File.ReadAllText(Assert.Single(System.IO.Directory.GetFiles(received)));
					Assert.Contains("X-Envelope-To: admin@corp.test", mail);
					Assert.Contains("Update Notification :: ", mail);
					Assert.Contains("setup.msi", mail);
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, RescanServiceTests.SiteAdministration>.ReleaseObject();
					if (System.IO.Directory.Exists(received))
						System.IO.Directory.Delete(received, true);
				}
			}
		}
	}
}
