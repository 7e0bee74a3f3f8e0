using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using DalveNia.com.pellalor.licensing.sem;
using DalveNia.Entities.Sem4;
using Xunit;

namespace PellaLor.Tests.Tools
{
	public class DalveNiaTests : IDisposable
	{
		private const string SenderFilter = "{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}";
		private const string OctetUser = "00112233-4455-6677-8899-aabbccddeeff";

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public DalveNiaTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		private static void Execute(string file, string commandText, params SQLiteParameter[] parameters)
		{
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
			{
				connection.Open();
				using (SQLiteCommand command = new SQLiteCommand(commandText, connection))
				{
					command.Parameters.AddRange(parameters);
					command.ExecuteNonQuery();
				}
			}
		}

		private static List<object[]> Rows(string file, string commandText)
		{
			List<object[]> rows = new List<object[]>();
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
			{
				connection.Open();
				using (SQLiteCommand command = new SQLiteCommand(commandText, connection))
				using (SQLiteDataReader reader = command.ExecuteReader())
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row);
					}
			}
			return rows;
		}

		/// <summary>
		/// The tables of the products' SQLite databases, from the schemas that 044's provider and the Mail Gateway's
		/// (063, with the notifications) create their databases from.
		/// </summary>
		private static void CreateV4Database(string file)
		{
			Stream[] schemas =
			{
				typeof(PellaLor.Enterprise.Data.SQLite.DataProvider).Assembly.GetManifestResourceStream("PellaLor.Enterprise.Data.SQLite.Resources.DBStructure.xml"),
				Assembly.LoadFrom(Path.Combine(TestEnvironment.BinPath, "Data", "PellaLor.MailGateway.Data.dll")).GetManifestResourceStream("PellaLor.MailGateway.Data.SQLite.Resources.DBStructure.xml")
			};
			foreach (Stream schema in schemas)
				foreach (XElement table in XDocument.Load(schema).Root.Elements("TableSchema"))
					Execute(file, "CREATE TABLE IF NOT EXISTS " + table.Attribute("name").Value + " (" +
					              string.Join(", ", table.Elements("column").Select(c => c.Attribute("name").Value + " " + c.Attribute("type").Value)) + ");");
		}

		[Fact]
		public void TheMigrationCarriesTheV3DataIntoTheV4DatabaseAndNoKeyWhenTheLicensingServiceRefuses()
		{
			// a SEM 3 database (sem.dat) as the migration reads it: a day's statistics as the UTC file time of its midnight
			long day = new DateTime(2009, 10, 14, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
			string v3 = Path.Combine(_folder, "sem.dat");
			Execute(v3, "CREATE TABLE Configuration (key TEXT, name TEXT, value);" +
			            "CREATE TABLE User (uniqueID TEXT, username TEXT, userState INT, mailboxType INT);" +
			            "CREATE TABLE EmailAddress (email TEXT, uniqueID TEXT);" +
			            "CREATE TABLE Notification (email TEXT, notificationSetting INT);" +
			            "CREATE TABLE Statistic (createtime TEXT, hour INT, uniqueID TEXT, filterGUID TEXT, processed INT, blocked INT, ignored INT, userBlocked INT, userUnBlocked INT, userGroupID INT);" +
			            "CREATE TABLE UserSetting (uniqueID TEXT, filterGUID TEXT, key TEXT, value TEXT);" +
			            @"INSERT INTO Configuration VALUES ('UserGroup\-1\Settings', 'defaultlanguage', 1031), ('UserGroup\-1\Settings', 'PostProcessing', 1)," +
			            "(@filterKey, 'BlockList', 'spam@example.com');" +
			            "INSERT INTO User VALUES (@user, 'anna', 6, 3);" +
			            "INSERT INTO EmailAddress VALUES ('anna@example.com', @user);" +
			            "INSERT INTO Notification VALUES ('anna@example.com', 2), ('nobody@example.com', 1);" +
			            "INSERT INTO Statistic VALUES (@day, 13, @user, @filter, 5, 2, 1, 0, 0, -1);" +
			            "INSERT INTO UserSetting VALUES (@user, @filter, 'Level', '3');",
			            new SQLiteParameter("@filterKey", @"UserGroup\-1\Filters\" + SenderFilter), new SQLiteParameter("@filter", SenderFilter),
			            new SQLiteParameter("@user", OctetUser), new SQLiteParameter("@day", day.ToString()));
			// the v4 database that the installation made, with the user its directory knows
			string v4 = Path.Combine(_folder, "v4.dat");
			CreateV4Database(v4);
			Execute(v4, "INSERT INTO Users VALUES ('c0ffee00-0000-0000-0000-000000000001', 'anna', 'Anna', '', 0, 0, 'group', 'policy', 'policy', 1033, 0);");

			// the program beside its configuration, which names the licence server stand-in on a free port
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			foreach (string file in new[] { "DalveNia.exe", "System.Data.SQLite.dll" })
				File.Copy(Path.Combine(TestEnvironment.BinPath, file), Path.Combine(_folder, file));
			File.WriteAllText(Path.Combine(_folder, "DalveNia.exe.config"),
				File.ReadAllText(Path.Combine(TestEnvironment.BinPath, "DalveNia.exe.config")).Replace("127.0.0.1:8088", "127.0.0.1:" + port));

			ProcessStartInfo serverStart = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "LicenseServer.exe") + "\" " + port);
			serverStart.UseShellExecute = false;
			serverStart.RedirectStandardOutput = true;
			using (Process server = Process.Start(serverStart))
			{
				try
				{
					Assert.Contains("refused", server.StandardOutput.ReadLine());
					ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(_folder, "DalveNia.exe") + "\" \"" + v3 + "\" \"" + v4 + "\"");
					start.UseShellExecute = false;
					start.RedirectStandardOutput = true;
					using (Process migration = Process.Start(start))
					{
						string output = migration.StandardOutput.ReadToEnd();
						migration.WaitForExit();
						Assert.True(migration.ExitCode == 0, output);
					}
				}
				finally
				{
					TestEnvironment.Kill(server);
				}
				// the SignIn reached the licensing service, which refused it
				Assert.Contains("SignIn", server.StandardOutput.ReadToEnd());
			}

			// the v4 user takes the v3 state and default language, in the default user group
			Assert.Equal(new object[] { 6L, 1031L, "9a7c3ea4-4b1c-4a2a-aa37-0715b65fb8fe" }, Rows(v4, "SELECT userState, languageID, usergroupID FROM Users;").Single());
			// a notification gets the unique ID of its address, turned from its octet form; an unknown address none
			Assert.Equal(new[] { "anna@example.com|33221100-5544-7766-8899-aabbccddeeff|2", "nobody@example.com|00000000-0000-0000-0000-000000000000|1" },
				Rows(v4, "SELECT emailAddress || '|' || uniqueID || '|' || notificationType FROM Notifications ORDER BY emailAddress;").Select(r => (string)r[0]));
			// the statistics keep their day and counts, their GUIDs as GuidMap numbers
			Assert.Equal(new object[] { day, 13L, SenderFilter, 5L, 2L, 1L, OctetUser },
				Rows(v4, "SELECT s.createTime, s.hour, f.guid, s.processed, s.blocked, s.ignored, u.guid FROM UserStatistics s JOIN GuidMap f ON f.id=s.filterGUID JOIN GuidMap u ON u.id=s.uniqueID;").Single());
			Assert.Equal(new object[] { day, 5L }, Rows(v4, "SELECT createTime, processed FROM Statistics;").Single());
			// the settings wait under v3Convert for the v4 service; no product key came
			Assert.Equal(new[]
				{
					@"v3Convert\FilterConfig\Filters\" + SenderFilter + "|BlockList|spam@example.com",
					@"v3Convert\PostProcessing|PostProcessing|1",
					@"v3Convert\UserFilterConfig|" + OctetUser + @"\" + SenderFilter + @"\Level|3",
					@"v3Convert\UserPostProcessing|" + OctetUser + "|3",
					@"v3Convert\defaultLanguageID|defaultLanguageID|1031"
				},
				Rows(v4, "SELECT regkey || '|' || name || '|' || value FROM Configuration WHERE name <> 'defaultlanguage' ORDER BY 1;").Select(r => (string)r[0]));
		}

		[Fact]
		public void WithoutItsTwoDatabasesTheMigrationAnswersWithItsUsage()
		{
			string output;
			Assert.Equal(255, TestEnvironment.RunProgram("DalveNia.exe", "sem.dat", out output));
			Assert.Contains("Usage: DalveNia.exe <v3 database> <v4 database>", output);
		}

		[Fact]
		public void OnlyTheUnexpiredKeysOfTheServerProductsAreCarriedOver()
		{
			string future = DateTime.UtcNow.AddYears(1).ToString("yyyyMMddHHmm");
			string past = DateTime.UtcNow.AddDays(-1).ToString("yyyyMMddHHmm");
			ProductKeyInfo[] keys =
			{
				new ProductKeyInfo { ProductKey = "SEM-1", ProductKeyData = "1|Company|SFEXSRV|50|0|0|" + future },
				new ProductKeyInfo { ProductKey = "SEM-EXPIRED", ProductKeyData = "1|Company|SFEXSRV|50|0|0|" + past },
				new ProductKeyInfo { ProductKey = "VF-1", ProductKeyData = "1|Company|VFEXSRV|50|0|0|" + future },
				new ProductKeyInfo { ProductKey = "TOOLBAR-1", ProductKeyData = "1|Company|SFTBSRV|50|0|0|" + future },
				new ProductKeyInfo { ProductKey = "SEM-NO-EXPIRY", ProductKeyData = "1|Company|SFEXSRV|50|0|0" }
			};

			List<ProductKey> carried = DalveNia.Program.GetProductKeys(keys);

			Assert.Equal(new[] { "SFEXSRV SEM-1", "VFEXSRV VF-1" }, carried.Select(k => k.Type + " " + k.Key));
		}
	}
}
