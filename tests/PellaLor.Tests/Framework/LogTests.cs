using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using Xunit;

namespace PellaLor.Tests.Framework
{
	/// <summary>
	/// The logs of a program: each program derives its own and has it read its settings from the
	/// configuration file that its appSettings name, as the services of the product do.
	/// </summary>
	[Collection("Process state")]
	public class LogTests
	{
		private sealed class ProgramActivityLog : ActivityLog
		{
			private ProgramActivityLog() { LoadSettings(); }
			public override ISettings GetSettings() { ActivityLogSettings settings = (ActivityLogSettings)base.GetSettings(); settings.LoadConfigurationSection(); return settings; }
			public static ActivityLog Create() { return (ActivityLog)(_instance = new ProgramActivityLog()); }
		}

		private sealed class ProgramExceptionLog : ExceptionLog
		{
			private ProgramExceptionLog() { LoadSettings(); }
			public override ISettings GetSettings() { ExceptionLogSettings settings = (ExceptionLogSettings)base.GetSettings(); settings.LoadConfigurationSection(); return settings; }
			public static ExceptionLog Create() { return _instance = new ProgramExceptionLog(); }
		}

		private sealed class ProgramCoreLog : CoreLog
		{
			private ProgramCoreLog() { LoadSettings(); }
			public override ISettings GetSettings() { CoreLogSettings settings = (CoreLogSettings)base.GetSettings(); settings.LoadConfigurationSection(); return settings; }
			public static CoreLog Create() { return _instance = new ProgramCoreLog(); }
		}

		[Fact]
		public void TheLogsAreWrittenToTheFilesThatTheirSettingsName()
		{
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Configuration.InstallationPath = root;
			Configuration.LogPath = Path.Combine(root, "Logs");
			Configuration.AppSettings = new NameValueCollection { { "ConfigurationFile", "Settings.xml" } };
			try
			{
				Directory.CreateDirectory(Configuration.ConfigurationPath);
				new ActivityLogSettings { Enabled = true, Activities = ActivityTypeEnum.Startup }.SaveConfigurationSection();
				new ExceptionLogSettings { Enabled = true, LogType = DiagnosticsLogTypeEnum.adFile, LogLevel = ExceptionLevelEnum.Medium }.SaveConfigurationSection();
				new CoreLogSettings { Enabled = true }.SaveConfigurationSection();

				using (ProgramActivityLog.Create())
				using (ProgramExceptionLog.Create())
				using (ProgramCoreLog.Create())
				{
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Ok, "started");
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Ok, "not an activity of the settings");
					ExceptionLog.Publish(new InvalidOperationException("broken"), ExceptionLevelEnum.Critical, new NameValueCollection { { "k", "v" } });
					ExceptionLog.Publish(new InvalidOperationException("below the level"), ExceptionLevelEnum.Low, new NameValueCollection());
					CoreLog.LogMessage("<id@example.com>", "Subject: s", 1, "trace");
				}

				string activities = ReadLogs("ActivityLogs");
				Assert.Contains("started", activities);
				Assert.DoesNotContain("not an activity", activities);
				string errors = ReadLogs("ErrorLogs");
				Assert.Contains("broken", errors);
				Assert.Contains("k=v", errors);
				Assert.DoesNotContain("below the level", errors);
				Assert.Contains("trace", ReadLogs("CoreLogs"));
			}
			finally
			{
				Configuration.AppSettings = null;
				Configuration.InstallationPath = null;
				Configuration.LogPath = null;
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void AFatalErrorIsWrittenWhileTheLogIsOffAndALevelOfFatalWritesNoOtherError()
		{
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Configuration.InstallationPath = root;
			Configuration.LogPath = Path.Combine(root, "Logs");
			Configuration.AppSettings = new NameValueCollection { { "ConfigurationFile", "Settings.xml" } };
			try
			{
				Directory.CreateDirectory(Configuration.ConfigurationPath);
				new ExceptionLogSettings { Enabled = false, LogType = DiagnosticsLogTypeEnum.adFile, LogLevel = ExceptionLevelEnum.Medium }.SaveConfigurationSection();
				using (ProgramExceptionLog.Create())
				{
					ExceptionLog.Publish(new InvalidOperationException("fatal while off"), ExceptionLevelEnum.Fatal, false);
					ExceptionLog.Publish(new InvalidOperationException("error while off"), ExceptionLevelEnum.Important, false);
				}
				new ExceptionLogSettings { Enabled = true, LogType = DiagnosticsLogTypeEnum.adFile, LogLevel = ExceptionLevelEnum.Fatal }.SaveConfigurationSection();
				using (ProgramExceptionLog.Create())
				{
					ExceptionLog.Publish(new InvalidOperationException("below the fatal level"), ExceptionLevelEnum.Important, false);
				}

				string errors = ReadLogs("ErrorLogs");
				Assert.Contains("fatal while off", errors);
				Assert.DoesNotContain("error while off", errors);
				Assert.DoesNotContain("below the fatal level", errors);
			}
			finally
			{
				Configuration.AppSettings = null;
				Configuration.InstallationPath = null;
				Configuration.LogPath = null;
				Directory.Delete(root, true);
			}
		}

		private static string ReadLogs(string folder)
		{
			return string.Concat(Directory.GetFiles(Path.Combine(Configuration.LogPath, folder)).Select(File.ReadAllText));
		}
	}
}
