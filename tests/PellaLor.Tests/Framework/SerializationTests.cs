using System.IO;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using Xunit;

namespace PellaLor.Tests.Framework
{
	public class SerializationTests
	{
		private static DiagnosticsSettings MakeSettings()
		{
			DiagnosticsSettings settings = new DiagnosticsSettings();
			settings.ActivityLogSettings = new ActivityLogSettings { Enabled = true, Activities = ActivityTypeEnum.Startup, RetentionDays = 3 };
			settings.ExceptionLogSettings = new ExceptionLogSettings { Enabled = true, LogLevel = ExceptionLevelEnum.Medium };
			settings.CoreLogSettings = new CoreLogSettings { Enabled = true, RetentionDays = 4 };
			return settings;
		}

		private static void AssertEqualSettings(DiagnosticsSettings expected, DiagnosticsSettings actual)
		{
			ActivityLogSettings activity = Assert.IsType<ActivityLogSettings>(actual.ActivityLogSettings);
			Assert.True(activity.Enabled);
			Assert.Equal(ActivityTypeEnum.Startup, activity.Activities);
			Assert.Equal(3, activity.RetentionDays);
			Assert.Equal(ExceptionLevelEnum.Medium, Assert.IsType<ExceptionLogSettings>(actual.ExceptionLogSettings).LogLevel);
			Assert.Equal(4, Assert.IsType<CoreLogSettings>(actual.CoreLogSettings).RetentionDays);
		}

		[Fact]
		public void AProductClassWrittenBySerializationWriterIsReadBackEqual()
		{
			DiagnosticsSettings settings = MakeSettings();
			byte[] data;
			using (SerializationWriter writer = new SerializationWriter(256))
			{
				writer.WriteObject(settings);
				data = writer.ToArray();
			}

			using (SerializationReader reader = new SerializationReader(data))
			{
				AssertEqualSettings(settings, Assert.IsType<DiagnosticsSettings>(reader.ReadObject()));
			}
		}

		[Fact]
		public void AProductClassWrittenByJsonWriterIsReadBackEqual()
		{
			DiagnosticsSettings settings = MakeSettings();
			StringWriter text = new StringWriter();
			settings.JsonSerialize(new JsonWriter(text));

			DiagnosticsSettings copy = new DiagnosticsSettings();
			copy.JsonDeserialize(new JsonReader(text.ToString()));

			Assert.StartsWith("{\"Activity\":{", text.ToString());
			AssertEqualSettings(settings, copy);
		}
	}
}
