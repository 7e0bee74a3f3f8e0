using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using Xunit;

namespace PellaLor.Tests.Plugin
{
	/// <summary>
	/// The settings of the policies as the policy manager keeps them: a PolicySettingsListEx stored as
	/// a configuration value of the product's SQLite data provider and read back.
	/// </summary>
	[Collection("Process state")]
	public class PolicySettingsTests : IDisposable
	{
		private sealed class TestDataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider
		{
			public TestDataProvider(string fileName)
				: base("server1")
			{
				DatabaseFileName = fileName;
			}

			public override string DatabaseFileName { get; set; }

			public override bool IsSupportedBySolution
			{
				get { return true; }
			}

			public override string DatabaseLogicalName
			{
				get { return "Test"; }
			}
		}

		/// <summary>A filter's settings: the score it gives.</summary>
		public sealed class ScoreFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings
		{
			public int Score;

			public override uint Version
			{
				get { return 1; }
			}

			public override void SerializeObjectDataCallback(SerializationWriter writer)
			{
				writer.Write(Score);
			}

			public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
			{
				Score = reader.ReadInt32(0);
			}

			public bool Validate()
			{
				return true;
			}

			public IMailFilterSettings Clone()
			{
				return new ScoreFilterSettings { Score = Score };
			}

			public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
			{
			}

			public void JsonSerialize(JsonWriter writer)
			{
			}

			public void JsonDeserialize(JsonReader reader)
			{
			}
		}

		/// <summary>An action's settings: whether it stops the policy's other actions.</summary>
		public sealed class StopActionSettings : PellaLor.Common.Data.Settings, IPolicyActionSettings
		{
			public bool Stop;

			public override uint Version
			{
				get { return 1; }
			}

			public override void SerializeObjectDataCallback(SerializationWriter writer)
			{
				writer.Write(Stop);
			}

			public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
			{
				Stop = reader.ReadBoolean(false);
			}

			public bool Validate()
			{
				return true;
			}

			public IPolicyActionSettings Clone()
			{
				return new StopActionSettings { Stop = Stop };
			}

			public void JsonSerialize(JsonWriter writer)
			{
			}

			public void JsonDeserialize(JsonReader reader)
			{
			}
		}

		private static readonly Guid CONTENT_FILTER = new Guid("{4881EB23-2C55-44f8-AE1D-40BFE93693E1}");
		private static readonly Guid SENDER_FILTER = new Guid("{D92DDB84-07D7-4788-9C85-E92AA7BE3AE5}");
		private static readonly Guid QUARANTINE_ACTION = new Guid("{2A6CA797-369D-4800-85C4-85B71A5F1785}");
		private static readonly Guid DELETE_ACTION = new Guid("{C0A4293A-6725-4A64-AB00-986FB17E232B}");

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public PolicySettingsTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void APolicysFiltersAndActionRangesComeBackFromTheStore()
		{
			Guid usergroupID = Guid.NewGuid();
			PolicySettings policy = new PolicySettings(Guid.NewGuid(), usergroupID, "Default", true);
			List<PolicyMailFilterSettings> inbound = policy.GetMailFilterSettings(MailDirectionEnum.Incoming);
			inbound.Add(new PolicyMailFilterSettings(SENDER_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, null));
			inbound.Add(new PolicyMailFilterSettings(CONTENT_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, new ScoreFilterSettings { Score = 70 }));
			policy.GetMailFilterSettings(MailDirectionEnum.Outbound).Add(new PolicyMailFilterSettings(CONTENT_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, new ScoreFilterSettings { Score = 30 }));
			policy.GetBlockActionsSettings(MailDirectionEnum.Inbound).Add(new PolicyActionSettings(QUARANTINE_ACTION, PolicyActionTypeEnum.Block, null));
			PolicyActionListRangeSettings range = new PolicyActionListRangeSettings(Guid.NewGuid(), 50, 100, CONTENT_FILTER);
			range.PolicyActionSettings.Add(new PolicyActionSettings(DELETE_ACTION, PolicyActionTypeEnum.Block, new StopActionSettings { Stop = true }));
			policy.GetAdvancedBlockActionRangeSettings(MailDirectionEnum.Inbound).Add(range);
			policy.SetUseAdvancedBlockActionList(MailDirectionEnum.Inbound, true);
			PolicySettingsListEx list = new PolicySettingsListEx();
			list.Policies.Add(policy);

			PolicySettingsListEx stored;
			using (TestDataProvider provider = new TestDataProvider("test.dat"))
			{
				Assert.True(provider.ValidateDatabase());
				provider.SetConfigurationValue("Configuration\\Policy", "Policies", list);
				stored = provider.GetConfigurationValue("Configuration\\Policy", "Policies") as PolicySettingsListEx;
			}

			// a copy read back from the database, not the stored instance
			Assert.NotNull(stored);
			Assert.NotSame(list, stored);
			PolicySettings read = Assert.Single(stored.GetUsergroupPolicies(usergroupID));
			Assert.Same(read, stored.GetPolicy(policy.PolicyGuid));
			Assert.Equal("Default", read.Name);
			Assert.True(read.IsDefault);

			// the filters keep their order, their licence type and each its own settings per direction
			List<PolicyMailFilterSettings> filters = read.GetMailFilterSettings(MailDirectionEnum.Inbound);
			Assert.Equal(new[] { SENDER_FILTER, CONTENT_FILTER }, filters.ConvertAll(f => f.MailFilterGuid));
			Assert.Null(filters[0].Settings);
			Assert.Equal(70, Assert.IsType<ScoreFilterSettings>(filters[1].Settings).Score);
			Assert.Equal(MailFilterLicenseTypeRequiredEnum.AntiSpam, filters[1].LicenseTypeRequired);
			Assert.Equal(30, ((ScoreFilterSettings)Assert.Single(read.GetMailFilterSettings(MailDirectionEnum.Outbound)).Settings).Score);
			Assert.Empty(read.GetMailFilterSettings(MailDirectionEnum.Internal));

			// the block actions and the advanced range with its actions
			Assert.Equal(QUARANTINE_ACTION, Assert.Single(read.GetBlockActionsSettings(MailDirectionEnum.Inbound)).PolicyActionGuid);
			Assert.True(read.GetUseAdvancedBlockActionList(MailDirectionEnum.Inbound));
			Assert.False(read.GetUseAdvancedBlockActionList(MailDirectionEnum.Outbound));
			PolicyActionListRangeSettings readRange = PolicyActionListRangeSettings.GetPolicyActionRangeList(
				read.GetAdvancedBlockActionRangeSettings(MailDirectionEnum.Inbound), range.RangeGuid);
			Assert.Equal(50u, readRange.RangeMin);
			Assert.Equal(100u, readRange.RangeMax);
			Assert.Equal(CONTENT_FILTER, readRange.MailFilterGuid);
			PolicyActionSettings action = Assert.Single(readRange.PolicyActionSettings);
			Assert.Equal(DELETE_ACTION, action.PolicyActionGuid);
			Assert.Equal(PolicyActionTypeEnum.Block, action.PolicyActionType);
			Assert.True(Assert.IsType<StopActionSettings>(action.Settings).Stop);
		}
	}
}
