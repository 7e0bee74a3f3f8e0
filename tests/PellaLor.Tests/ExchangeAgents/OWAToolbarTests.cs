using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.Data;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeAgents
{
	/// <summary>
	/// The OWA toolbar's module (061's OWAIntegratorHttpModule) in the stand-in of Outlook Web App (bin/OWA), served by
	/// the product's web server (`SFService.exe Launch SFW3C.dll`) from an installation of the Exchange edition whose
	/// registry says Exchange 2016 is installed: it adds the toolbar's script to the start page and answers the toolbar's
	/// commands through the toolbar service of the edition's service (058), over its IPC.
	/// </summary>
	[Collection("Process state")]
	public class OWAToolbarTests
	{
		static OWAToolbarTests()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		[Fact]
		public void TheModuleAddsTheToolbarToOWAsPageAndAnswersItsCommandsThroughTheToolbarService()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				string registry = Path.Combine(installation.Root, "registry", "LocalMachine", "software");
				WriteRegistryKey(Path.Combine(registry, "microsoft", "exchangeserver", "v15"), "");
				WriteRegistryKey(Path.Combine(registry, "microsoft", "exchangeserver", "v15", "setup"),
					"<value name=\"MsiProductMajor\" type=\"int\">15</value><value name=\"MsiProductMinor\" type=\"int\">1</value>");
				WriteRegistryKey(Path.Combine(registry, "pellalor enterprise", "exchange", "owatoolbar"),
					"<value name=\"IpcTcpPort\" type=\"int\">" + installation.IpcPort + "</value>");
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "OWA"), Path.Combine(installation.Root, "App"), false);
				// (the installation's shared configuration names the web server's port; OWA's files are laid over the site's)
				int port = installation.WebPort;

				Process webserver = TestEnvironment.StartIn(Path.Combine(installation.Root, "App", "bin"), Path.Combine(installation.Root, "registry"),
					"mono-service", "--no-daemon \"-l:" + Path.Combine(installation.Root, "webserver.lock") + "\" SFService.exe Launch SFW3C.dll");
				try
				{
					TestEnvironment.WaitUntilListening(webserver, "SFW3C", port);
					string site = "http://127.0.0.1:" + port + "/";

					// the start page gets the toolbar's script, for Exchange 2016, before the end of its head
					Assert.Contains("<title>Outlook Web App</title><script type=\"text/javascript\" src=\"toolbar.semowa?cmd=12&exver=2016\"></script></head><body>Mail of S-1-5-21-7-1001",
						Get(site + "default.aspx", "S-1-5-21-7-1001"));

					// the toolbar's test page asks the toolbar service whether the user is filtered: the service answers (no
					// user of the edition has that SID), so the integration is refused without an error
					string test = Get(site + "toolbar.semowa?cmd=13", "S-1-5-21-7-1001");
					Assert.Contains("Server address: 127.0.0.1:" + installation.IpcPort, test);
					Assert.Contains("0<br/><br/>Integration test failed", test);
					Assert.DoesNotContain("Error occurred", test);
					// (its first call, the service's version, is answered: the toolbar sends the service's current commands)
					Assert.DoesNotContain("OWAGetSEMVersion", installation.ErrorLog);
					Assert.Equal("0", Get(site + "toolbar.semowa?cmd=1", "S-1-5-21-7-1001"));

					// the native filter's library is hidden
					WebException missing = Assert.Throws<WebException>(() => Get(site + "PellaLor.Exchange.Toolbar.ISAPI.dll", null));
					Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);

					// with the service stopped, the toolbar service's call fails and the test page tells it
					TestEnvironment.Terminate(installation.Service, 30000);
					Assert.Contains("Error occurred", Get(site + "toolbar.semowa?cmd=13", "S-1-5-21-7-1001"));
				}
				finally
				{
					TestEnvironment.Terminate(webserver, 30000);
					webserver.Dispose();
				}
			}
		}

		/// <summary>
		/// The configuration the toolbar service sends the Outlook toolbar of a usergroup whose settings (as the site saves them)
		/// let the user change the synchronization type but not the owner of the settings: each permission goes under its key.
		/// </summary>
		[Fact]
		public void TheToolbarsConfigurationGivesTheOwnerChangePermissionOfTheUsergroupsSettings()
		{
			ToolbarServiceUsergroupSettings settings = new ToolbarServiceUsergroupSettings();
			settings.JsonDeserialize(new JsonReader("{\"ClientSynchronizeTypeChangeAllowed\":true,\"ClientPrimaryOwnerOfSettingsChangeAllowed\":false}"));
			string configuration = ToolbarServiceSystemSettings.CreateConfigurationForTransfer(null, settings, new ToolbarUserStatisticsContainer(), "");
			Assert.Contains("::toolbarclientsynctypechangeallowed=1\r\n", configuration);
			Assert.Contains("::toolbarclientsettingsownertypechangeallowed=0\r\n", configuration);
		}

		private static void WriteRegistryKey(string key, string values)
		{
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values>" + values + "</values>");
		}

		/// <summary>A GET of the signed-in user of the SID (OWA's stand-in reads it from its cookie).</summary>
		private static string Get(string url, string sid)
		{
			using (WebClient client = new WebClient())
			{
				if (sid != null)
					client.Headers.Add(HttpRequestHeader.Cookie, "sid=" + sid);
				return client.DownloadString(url);
			}
		}
	}
}
