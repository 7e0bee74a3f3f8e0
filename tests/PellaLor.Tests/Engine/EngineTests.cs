using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.PluginService.Pop3Connector.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Tests.Pop3Greylist;
using Pop3DataManager = PellaLor.Common.PluginService.Pop3Connector.Data.DataManager;
using PellaLor.Common.Update;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using PellaLor.Common.Policy.Filter.AddressCount;
using PellaLor.Common.Policy.Settings;
using Xunit;

namespace PellaLor.Tests.Engine
{
	/// <summary>
	/// Mail processed by the engine's mail processor (044 EnterpriseMailProcessor) as an edition
	/// joins it (see <see cref="EngineHarness"/>): the policy's filters run and the licence gate stays
	/// in force; the engine (044 EnterpriseEngine) starts and stops the plug-in services through its
	/// plug-in host, and the POP3 connector hands the mails of a mailbox to the engine.
	/// </summary>
	[Collection("Process state")]
	public class EngineTests
	{
		/// <summary>The outbound address count filter of 014, found by the plug-in manager in bin/Plugins.</summary>
		private static readonly Guid OUTBOUND_ADDRESS_COUNT_FILTER = new Guid("{937EE118-526A-48BD-B40F-99609D8FDA9B}");

		/// <summary>The POP3 connector of 041, a plug-in service of PellaLor.Common.dll.</summary>
		private static readonly Guid POP3_CONNECTOR = new Guid("{55B64F00-6020-4180-8598-835922DF4F21}");

		private static PolicySettings AddressCountPolicy(EngineHarness harness, int maximumRecipients)
		{
			PolicySettings policy = harness.NewDefaultPolicy();
			AddressCountFilterSettings settings = new AddressCountFilterSettings();
			settings.MailToThresholdCount = maximumRecipients;
			policy.GetMailFilterSettings(MailDirectionEnum.Outbound).Add(new PolicyMailFilterSettings(OUTBOUND_ADDRESS_COUNT_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, settings));
			return policy;
		}

		[Fact]
		public void WithTheLicenceTheTestSetsThePolicysFilterBlocksAMailToTooManyRecipients()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				harness.StoreLicense(EngineHarness.ValidLicense());
				harness.Login();
				Assert.True(harness.HasValidLicense);
				Assert.True(harness.ProcessingAllowed);

				harness.SetPolicy(AddressCountPolicy(harness, 2));
				EngineHarness.HarnessUser user = new EngineHarness.HarnessUser("sender@example.test");

				using (CoreMail mail = EngineHarness.CreateMail("sender@example.test", new[] { "a@example.org", "b@example.org", "c@example.org" }, "Hello", "three recipients"))
				{
					EngineHarness.Result result = harness.Process(mail, user, "sender@example.test", "a@example.org", MailDirectionEnum.Outbound);
					Assert.True(result.Processed);
					Assert.Equal(MailFilterResponseEnum.Block, result.Response);
					Assert.Equal(OUTBOUND_ADDRESS_COUNT_FILTER, result.ReasonFilterGuid);
					Assert.Contains("exceed threshold of 2", result.Reason);
				}

				using (CoreMail mail = EngineHarness.CreateMail("sender@example.test", new[] { "a@example.org" }, "Hello", "one recipient"))
				{
					EngineHarness.Result result = harness.Process(mail, user, "sender@example.test", "a@example.org", MailDirectionEnum.Outbound);
					Assert.True(result.Processed);
					Assert.Equal(MailFilterResponseEnum.IsFalsePositive, result.Response);
					Assert.True(result.Forward);
				}
			}
		}

		[Fact]
		public void WithoutAValidLicenceTheEngineRefusesToProcessMailAndStopsThePluginServices()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				// a licence whose key has expired
				LicenseDataList expired = EngineHarness.ValidLicense();
				expired[0].ProductKeys[0] = new LicenseData.ProductKeyData(EngineHarness.LicenseKeyType, "AAAAAAAA-BBBB-CCCC-DDDDDDDDD", 50, DateTime.UtcNow.AddDays(-400), DateTime.UtcNow.AddDays(-35));
				harness.StoreLicense(expired);
				harness.StartServices();
				harness.Login();

				Assert.False(harness.HasValidLicense);
				Assert.False(harness.ProcessingAllowed);
				Assert.False(harness.PluginServiceManager.GetPluginService(POP3_CONNECTOR).IsStarted);

				harness.SetPolicy(AddressCountPolicy(harness, 0));
				using (CoreMail mail = EngineHarness.CreateMail("sender@example.test", new[] { "a@example.org" }, "Hello", "refused"))
				{
					EngineHarness.Result result = harness.Process(mail, new EngineHarness.HarnessUser("sender@example.test"), "sender@example.test", "a@example.org", MailDirectionEnum.Outbound);
					Assert.False(result.Processed);
				}
			}
		}

		[Fact]
		public void TheEngineStartsThePluginServicesOfThePluginPathsThroughItsHostAndStopsThem()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				harness.StoreLicense(EngineHarness.ValidLicense());
				harness.StartServices();
				harness.Login();

				IPluginService updateManager = harness.PluginServiceManager.GetPluginService(UpdateManagerService.MODULE_GUID);
				IPluginService pop3Connector = harness.PluginServiceManager.GetPluginService(POP3_CONNECTOR);
				Assert.IsType<EnterpriseUpdateManagerService>(updateManager);
				Assert.IsType<Pop3ConnectorService>(pop3Connector);
				Assert.True(updateManager.IsStarted);
				Assert.True(pop3Connector.IsStarted);

				harness.StopServices();
				Assert.False(updateManager.IsStarted);
				Assert.False(pop3Connector.IsStarted);
			}
		}

		[Fact]
		public void ThePop3ConnectorStartedWithTheEngineFetchesAMailboxOnThisMachineIntoTheEngine()
		{
			using (EngineHarness harness = new EngineHarness())
			using (TestPop3Server server = new TestPop3Server("bob", "secret"))
			{
				Pop3DataManager.Current.Dispose();
				harness.StoreLicense(EngineHarness.ValidLicense());
				harness.StartServices();
				harness.Login();
				harness.SetPolicy(harness.NewDefaultPolicy());

				EngineHarness.HarnessUser bob = new EngineHarness.HarnessUser("bob@local.example");
				harness.Users.Add(bob);
				server.AddMessage("uid-1", "From: alice@sender.example\r\nTo: bob@remote.example\r\nSubject: fetched\r\n\r\nHello\r\n");

				// the mailbox, as the administration sets it through the connector's plug-in method
				UserList mailboxes = new UserList();
				mailboxes.User.AddUserRow(Guid.NewGuid(), "127.0.0.1", (ushort)server.Port, "bob", "secret", false, true, 15, DateTime.MinValue,
					false, 0, bob.UniqueID, PluginUsergroupConstants.DEFAULT_USERGROUPID);
				IPluginService pop3Connector = harness.PluginServiceManager.GetPluginService(POP3_CONNECTOR);
				pop3Connector.PluginMethodInvocation("SetUserList", new object[] { mailboxes }, false);
				pop3Connector.PluginMethodInvocation("ForceRetrieveAll", new object[0], false);

				Stopwatch stopwatch = Stopwatch.StartNew();
				while (harness.HandedResults.Count == 0 && stopwatch.Elapsed < TimeSpan.FromSeconds(30))
				{
					Thread.Sleep(50);
				}

				EngineHarness.Result result = Assert.Single(harness.HandedResults);
				Assert.True(result.Processed);
				Assert.True(result.Forward);
				string eml = Encoding.ASCII.GetString(result.Mail.GetMailBytes());
				Assert.Contains("Subject: fetched", eml);
				Assert.Contains("X-Original-From: alice@sender.example", eml);
				Pop3DataManager.Current.Dispose();
			}
		}
	}
}
