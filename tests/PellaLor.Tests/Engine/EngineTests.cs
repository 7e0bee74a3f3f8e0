using System;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.PluginService.Pop3Connector.Service;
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
	/// in force; the plug-in host starts and stops the plug-in services with the engine.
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
	}
}
