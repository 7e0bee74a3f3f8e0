using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Data;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.InstallationDetails
{
	/// <summary>
	/// The installation details (044 InstallationDetails) of an engine, as the administration gets them:
	/// the filters, policy actions and plug-in services the plug-in manager found, kept across the
	/// serialization that carries them over IPC.
	/// </summary>
	[Collection("Process state")]
	public class InstallationDetailsTests
	{
		/// <summary>The outbound address count filter of 014, in bin/Plugins.</summary>
		private static readonly Guid OUTBOUND_ADDRESS_COUNT_FILTER = new Guid("{937EE118-526A-48BD-B40F-99609D8FDA9B}");

		/// <summary>The POP3 connector of 041, a plug-in service of PellaLor.Common.dll.</summary>
		private static readonly Guid POP3_CONNECTOR = new Guid("{55B64F00-6020-4180-8598-835922DF4F21}");

		/// <summary>An edition's details, as 017's InstallationDetailsEx: outbound only, licence state as given.</summary>
		[Serializable]
		private sealed class HarnessInstallationDetails : PellaLor.Enterprise.Data.InstallationDetails
		{
			public HarnessInstallationDetails(PluginHost pluginHost) : base(pluginHost) { }

			private HarnessInstallationDetails(SerializationInfo info, StreamingContext context) : base(info, context) { }

			protected override void SetLicenseDetails(out bool isLicenseDisabled, out bool isLicensePro)
			{
				isLicenseDisabled = false;
				isLicensePro = true;
			}

			protected override void SetSupportedMailDirections(out MailDirectionEnum[] supportedMailDirections)
			{
				supportedMailDirections = new MailDirectionEnum[] { MailDirectionEnum.Outbound };
			}
		}

		[Fact]
		public void TheDetailsOfAnEngineListItsPluginsAndSurviveSerialization()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				harness.StartServices();
				PluginHost pluginHost = (PluginHost)ObjectContainer.ResolveSingleton<IPluginHost>(true);
				HarnessInstallationDetails details = new HarnessInstallationDetails(pluginHost);

				HarnessInstallationDetails copy;
				using (MemoryStream stream = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(stream, details);
					stream.Position = 0;
					copy = (HarnessInstallationDetails)formatter.Deserialize(stream);
				}

				Assert.NotNull(copy.GetFilter(OUTBOUND_ADDRESS_COUNT_FILTER));
				Assert.Contains(copy.GetFilters(MailDirectionEnum.Outbound), f => f.FilterGuid == OUTBOUND_ADDRESS_COUNT_FILTER);
				Assert.Empty(copy.GetFilters(MailDirectionEnum.Inbound));
				Assert.NotNull(copy.GetPluginService(POP3_CONNECTOR));
				Assert.Equal(details.GetPluginService(POP3_CONNECTOR).IsStarted, copy.GetPluginService(POP3_CONNECTOR).IsStarted);
				Assert.NotEmpty(copy.GetPolicyActions(MailDirectionEnum.Outbound));
				Assert.Equal(details.GetPolicyActions(MailDirectionEnum.Outbound).Count, copy.GetPolicyActions(MailDirectionEnum.Outbound).Count);
				Assert.True(copy.IsLicensePro);
				Assert.False(copy.IsLicenseDisabled);
				Assert.Equal(details.UserDirectoryType, copy.UserDirectoryType);
				Assert.Equal(details.VIRUSfighterAvailable, copy.VIRUSfighterAvailable);
				Assert.Equal(details.VIRUSfighterVersion, copy.VIRUSfighterVersion);
			}
		}
	}
}
