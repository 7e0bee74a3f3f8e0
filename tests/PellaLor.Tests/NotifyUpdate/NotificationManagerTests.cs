using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.NotifyUpdate
{
	/// <summary>
	/// The notification manager of the harness's edition (as 017's MailGatewayNotificationManagerService),
	/// a plug-in service of the plug-in paths (this assembly in bin).
	/// </summary>
	internal sealed class HarnessNotificationManagerService : NotificationManagerService<EngineHarness.IHarnessUserDirectory, EngineHarness.HarnessUser>
	{
		protected override MailDirectionEnum[] SupportedMailDirections
		{
			get { return new MailDirectionEnum[] { MailDirectionEnum.Inbound, MailDirectionEnum.Outbound }; }
		}
	}

	/// <summary>
	/// The notification manager of 044, started by the engine's plug-in host with the other plug-in
	/// services: at its daily send time it asks the update manager (through the host) for the updates
	/// of the update server on 127.0.0.1, and sends the update notification, formatted by the engine's
	/// mail formatter, through the host to the administrators in its notification list; an
	/// administrator of another notification type gets none.
	/// </summary>
	[Collection("Process state")]
	public class NotificationManagerTests : IDisposable
	{
		private static readonly Guid MODULE_GUID = HarnessNotificationManagerService.MODULE_GUID;

		private readonly HttpListener _listener;

		public NotificationManagerTests()
		{
			// every module is at an older version than the 99.0.0.0 the server offers
			string server;
			_listener = TestEnvironment.UpdateServer("99.0.0.0", out server);

			Configuration.AppSettings = new NameValueCollection { { "ProductUpdateServerUrl", server + "update" } };
		}

		public void Dispose()
		{
			_listener.Close();
			Configuration.AppSettings = null;
		}

		[Fact]
		public void AtItsSendTimeTheNotificationManagerMailsTheAvailableUpdatesToTheAdministratorsOfTheUpdateNotification()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				// the send time (settings the administration sets) is the next minute; the notification list
				// (through the host, as the editions' run-once sets it) has an administrator of the update
				// notification and one of the important information only
				// (set well before that minute begins: the services take the time when they start)
				if (DateTime.Now.Second >= 55)
				{
					Thread.Sleep(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
				}
				DateTime sendTime = DateTime.Now.AddMinutes(1);
				NotificationManagerSettings settings = new NotificationManagerSettings();
				settings.SendHour = sendTime.Hour;
				settings.SendMinute = sendTime.Minute;
				harness.PluginServiceManager.SetPluginServiceSettings(MODULE_GUID, settings);
				NotificationList list = new NotificationList();
				list.Add(new NotificationEntry(Guid.NewGuid(), "admin@example.org", NotificationTypeEnum.UpdateAvailable, PluginUsergroupConstants.DEFAULT_USERGROUPID));
				list.Add(new NotificationEntry(Guid.NewGuid(), "other@example.org", NotificationTypeEnum.ImportantInformation, PluginUsergroupConstants.DEFAULT_USERGROUPID));
				ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(MODULE_GUID, "SetNotificationList", new object[] { list }, false);

				// the engine starts, and with the licence the test sets its plug-in services run
				harness.StoreLicense(EngineHarness.ValidLicense());
				harness.SetPolicy(harness.NewDefaultPolicy());
				harness.StartServices();
				harness.Login();
				Assert.IsType<HarnessNotificationManagerService>(harness.PluginServiceManager.GetPluginService(MODULE_GUID));
				Assert.True(harness.PluginServiceManager.GetPluginService(MODULE_GUID).IsStarted);

				DateTime deadline = DateTime.UtcNow.AddSeconds(90);
				while (DateTime.UtcNow < deadline && harness.HandedResults.Count == 0)
				{
					Thread.Sleep(250);
				}
				// the other administrator's entry is of another type: no mail follows for it
				Thread.Sleep(2000);

				EngineHarness.Result result = Assert.Single(harness.HandedResults);
				string mail = Encoding.UTF8.GetString(result.Mail.GetMailBytes());
				Assert.Contains("Update Notification :: " + EnvironmentEx.MachineName, result.Mail.Subject);
				Assert.Contains("admin@example.org", mail);
				Assert.Contains(EngineHarness.SYSTEM_FROM_ADDRESS, mail);
				Assert.Contains("X-Mailer: " + WhitelabelConfiguration.ProductName, mail);
				Assert.Contains("setup.msi", mail);
			}
		}
	}
}
