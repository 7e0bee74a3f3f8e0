using System;
using System.IO;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	[Collection("Process state")]
	public class EnterpriseDataTests
	{
		/// <summary>
		/// 050's data manager finds the SQLite provider (049) in the installation's Data folder, which makes sem.dat from
		/// its schema; a setting, a user and his statistics saved through it are read back.
		/// </summary>
		[Fact]
		public void SettingsUsersAndStatisticsAreSavedAndReadBackThroughTheDataManagerOverSQLite()
		{
			string[] read = InAnInstallation(probe => probe.SaveAndReadBack("0a1b2c3d-0000-4000-8000-00000000abcd", "bob@corp.test", "{0E80578D-63BA-4308-964C-D19335BC25B6}"));

			Assert.Equal(new string[] { "3", "12", "0a1b2c3d-0000-4000-8000-00000000abcd", "1" }, read);
		}

		/// <summary>
		/// A user's state is found by his address, and his statistics of today are read by the hour, one row for each filter
		/// with its own counts.
		/// </summary>
		[Fact]
		public void TodaysStatisticsOfAUserAreReadByTheHourForEachFilter()
		{
			string hour = DateTime.Today.AddHours(DateTime.Now.Hour).ToString("yyyy-MM-dd HH:mm");

			string[] read = InAnInstallation(probe => probe.ReadTodaysStatistics("0a1b2c3d-0000-4000-8000-00000000abce", "dave@corp.test",
				new string[] { "{0E80578D-63BA-4308-964C-D19335BC25B6}", "{7B1C4D2E-0000-4000-8000-0000000000A1}" }));

			// the hour the statistics were written in, when the run crossed into the next one
			string hourAfter = DateTime.Today.AddHours(DateTime.Now.Hour).ToString("yyyy-MM-dd HH:mm");
			if (read.Length > 1 && read[1].StartsWith(hourAfter))
				hour = hourAfter;

			// the state as its value (the toolbar on: 2)
			Assert.Equal(new string[] { "2", hour + " {0E80578D-63BA-4308-964C-D19335BC25B6} 0 1", hour + " {7B1C4D2E-0000-4000-8000-0000000000A1} 1 0" }, read);
		}

		/// <summary>
		/// A sender the trusted sender filter (033) records is found again whatever the case of his address, counted
		/// each time, with the time he was first seen (kept as a file time by 049, read back as the time it was).
		/// </summary>
		[Fact]
		public void ATrustedSenderRecordedIsFoundWithHisCountAndTheTimeHeWasFirstSeen()
		{
			DateTime first = new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Local);

			string[] read = InAnInstallation(probe => probe.LearnTrustedSender("carol@example.test", first));

			Assert.Equal(new string[] { "True", "2", first.ToString("o") }, read);
		}

		/// <summary>
		/// A user group's own language stays its own when its configuration is built again from the top one in a new
		/// domain (as when the service starts again), instead of the top configuration's (2057) replacing it.
		/// </summary>
		[Fact]
		public void AUserGroupsOwnLanguageIsKeptWhenItsConfigurationIsBuiltAgain()
		{
			string[] read = InAnInstallation(probe => new string[] { EnterpriseInstallation.Probe(probe.SetUserGroupLanguage(5, 1031), true).UserGroupLanguage(5).ToString() });

			Assert.Equal(new string[] { "1031" }, read);
		}

		/// <summary>The probe's work in a fresh installation (its own registry and sem.dat), and what it returns.</summary>
		private static string[] InAnInstallation(Func<EnterpriseDataProbe, string[]> work)
		{
			string root = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N"));
			string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			try
			{
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Enterprise"), Path.Combine(root, "bin"), true);
				Directory.CreateDirectory(Path.Combine(root, "db/SQLite"));
				// the line's registry is the installation's own (Mono's registry reads the variable in each domain)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
				string[] read = work(EnterpriseInstallation.Probe(Path.Combine(root, "bin"), true));
				Assert.True(File.Exists(Path.Combine(root, "db/SQLite/sem.dat")));
				return read;
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
				Directory.Delete(root, true);
			}
		}
	}
}
