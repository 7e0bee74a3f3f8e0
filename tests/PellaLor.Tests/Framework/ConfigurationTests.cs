using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using Xunit;

namespace PellaLor.Tests.Framework
{
	[Collection("Process state")]
	public class ConfigurationTests
	{
		[Fact]
		public void ASettingsFileIsReadChangedAndSaved()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(file, "<?xml version=\"1.0\"?><Root><Partner><PartnerID>5</PartnerID><Name>PellaLor</Name></Partner></Root>");
			try
			{
				using (ConfigurationFileManager manager = new ConfigurationFileManager(file))
				{
					ConfigurationFileManager.ConfigurationFileSection partner = manager.GetSection("Partner")[0];
					Assert.Equal(5, partner.GetInt32("PartnerID", 0));
					partner.SetValue("PartnerID", 7);
					partner.DeleteValue("Name");
					manager.GetSection("Logging")[0].SetValue("Enabled", true);
				}

				using (ConfigurationFileManager manager = new ConfigurationFileManager(file))
				{
					ConfigurationFileManager.ConfigurationFileSection partner = manager.GetSection("Partner")[0];
					Assert.Equal(7, partner.GetInt32("PartnerID", 0));
					Assert.Equal("none", partner.GetString("Name", "none"));
					Assert.True(manager.GetSection("Logging")[0].GetBoolean("Enabled", false));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void TheProgramsConfigurationIsReadFromItsFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(file, "<configuration><appSettings><add key=\"IpcTcpPort\" value=\"5101\" /><add key=\"ConfigurationFile\" value=\"Settings.xml\" /></appSettings></configuration>");
			try
			{
				Configuration.SetAppSettingsFile(file);
				Assert.Equal("5101", Configuration.AppSettings["IpcTcpPort"]);
				Assert.Equal("Settings.xml", Configuration.AppSettings["ConfigurationFile"]);

				// a missing file leaves no settings behind, not the previous ones
				Configuration.SetAppSettingsFile(file + ".missing");
				Assert.Null(Configuration.AppSettings["IpcTcpPort"]);

				// an entry without a value is passed over, and the entries after it are still read
				File.WriteAllText(file, "<configuration><appSettings><add key=\"IpcTcpAddress\" /><add key=\"IpcTcpPort\" value=\"5101\" /></appSettings></configuration>");
				Configuration.SetAppSettingsFile(file);
				Assert.Equal("5101", Configuration.AppSettings["IpcTcpPort"]);
			}
			finally
			{
				Configuration.AppSettings = null;
				File.Delete(file);
			}
		}
	}
}
