using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.MailGateway.Administration.Client;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The MailGateway site's jobs through its web methods, as the browser calls them, with the gateway service beside it.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewaySiteTests : IClassFixture<GatewaySite>
	{
		private static readonly Guid Pop3Connector = new Guid("{55B64F00-6020-4180-8598-835922DF4F21}");
		private static readonly Guid WindowsUpdateMonitor = new Guid("{9B5994B5-E561-4740-A738-B9E69D5DD23B}");
		private readonly GatewaySite _site;

		public MailGatewaySiteTests(GatewaySite site)
		{
			_site = site;
		}

		[Fact]
		public void TheSolutionAdministratorSignsInThroughTheLoginPageAndAWrongPasswordIsRefused()
		{
			SiteClient browser = new SiteClient(_site.Installation);
			Assert.Contains("loginForm", browser.Get("/login"));
			Assert.Equal(HttpStatusCode.Unauthorized, browser.SignIn(null, GatewaySite.AdministratorName, "wrong"));
			Assert.Equal(HttpStatusCode.Found, browser.Send("GET", "/home", null));

			Assert.Equal(HttpStatusCode.NoContent, browser.SignIn(null, GatewaySite.AdministratorName, GatewaySite.AdministratorPassword));
			browser.Get("/home");
			// the solution administrator's pages: the connectors (routings) admit no lower level
			browser.Get("/routings");
		}

		[Fact]
		public void ADomainAddedIsListed()
		{
			SiteClient browser = _site.SignedIn();
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/domain",
				"{\"DomainName\":\" Added.Test \",\"DomainType\":0,\"UsergroupID\":\"" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "\"}"));

			Assert.Contains("added.test", browser.Get("/wm/domains"));
		}

		[Fact]
		public void ADomainsPageBeyondTheLastIsEmpty()
		{
			SiteClient browser = _site.SignedIn();
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/domain",
				"{\"DomainName\":\"paged.test\",\"DomainType\":0,\"UsergroupID\":\"" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "\"}"));

			string page;
			Assert.Equal(HttpStatusCode.OK, browser.Send("GET", "/wm/domains?pageNumber=50&pageSize=10", null, out page));
			Assert.DoesNotContain("paged.test", page);
		}

		[Fact]
		public void AMailboxAddedIsFound()
		{
			SiteClient browser = _site.SignedIn();
			Assert.Equal(HttpStatusCode.NoContent, browser.AddMailbox("mailbox", "Mailbox-1", "mailbox@company.test", (int)SecurityTypeEnum.User));

			// the grid's search of the e-mail addresses equal to the term, with the matches alone
			string found = browser.Get("/wm/getmailboxes?searchTerm=MAILBOX%40company.test&searchFieldIndex=2&searchFieldType=1&searchResultType=1&forceRefresh=true");
			Assert.Contains("mailbox@company.test", found);
			Assert.DoesNotContain("administrator@company.test", found);
		}

		[Fact]
		public void AMailboxOfAnAddressThatIsNotValidIsRefusedWithTheSitesTextForIt()
		{
			SiteClient browser = _site.SignedIn();
			string answer;
			Assert.Equal(HttpStatusCode.NotAcceptable, browser.AddMailbox("invalid", "Invalid-1", "invalid.company.test", (int)SecurityTypeEnum.User, out answer));
			Assert.Contains("Not a valid e-mail address", answer);
		}

		[Fact]
		public void ThePluginsPageListsThePluginServicesThatHaveAnAdministrationAndTheirSettingsAnswer()
		{
			SiteClient browser = _site.SignedIn();
			string services = browser.Get("/wm/pluginservices");
			// the POP3 connector and the update monitor have their pages, the quarantine's store has none
			Assert.Contains(Pop3Connector.ToString(), services);
			Assert.Contains(WindowsUpdateMonitor.ToString(), services);
			Assert.DoesNotContain("6d349eeb-3c6d-4700-ab92-54f59b219d2e", services);

			Assert.Contains("\"PollInterval\":", browser.Get("/wm/pluginservicesettings?pluginServiceGuid=" + MailGatewayPolicyTests.Base64(Pop3Connector)));
			Assert.Contains("\"Settings\":", browser.Get("/wm/pluginservicesettings?pluginServiceGuid=" + MailGatewayPolicyTests.Base64(WindowsUpdateMonitor)));
		}

		[Fact]
		public void ARoutingConnectorSavedCarriesTheMailOfItsDomainToTheOrganisationsServer()
		{
			SiteClient browser = _site.SignedIn();
			int receiverPort;
			string received = _site.Installation.StartReceiver(out receiverPort);
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/domain",
				"{\"DomainName\":\"routed.test\",\"DomainType\":0,\"UsergroupID\":\"" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "\"}"));
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/routingconnector",
				"{\"Name\":\"Organisation\",\"Type\":1,\"Enabled\":true,\"AddressList\":[{\"Address\":\"127.0.0.1\",\"Port\":" + receiverPort
				+ "}],\"Domains\":[\"routed.test\"]}"));
			// one for the mail of the organisation to the outside alone
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/routingconnector",
				"{\"Name\":\"Smarthost\",\"Type\":1,\"Enabled\":true,\"AddressList\":[{\"Address\":\"127.0.0.1\",\"Port\":2525}],\"Domains\":[\"*\"],"
				+ "\"SupportsInboundMailDirection\":false,\"SupportsOutboundMailDirection\":true}"));

			// the outbound connectors' grid lists them with their settings
			string routings;
			Assert.Equal(HttpStatusCode.OK, browser.Send("POST", "/wm/routings", "{\"RoutingType\":1}", out routings));
			Assert.Contains("\"SupportsInboundMailDirection\":true,\"SupportsOutboundMailDirection\":false,\"SupportsInternalMailDirection\":false,"
				+ "\"UniqueID\":", routings);
			Assert.Contains("\"SupportsInboundMailDirection\":false,\"SupportsOutboundMailDirection\":true", routings);
			Assert.Contains("\"Name\":\"Organisation\"", routings);
			Assert.Contains("routed.test", routings);

			// the service hands the domain's mail to the connector's server
			Assert.StartsWith("250", _site.Installation.SendMail("someone@sender.test", "user@routed.test", "routed"));
			Assert.Contains("X-Envelope-To: user@routed.test", GatewayInstallation.WaitForMail(received));
		}

		[Fact]
		public void AUsergroupAdministratorIsKeptToTheirOwnUsergroupAndTheSolutionAdministratorIsNot()
		{
			SiteClient administrator = _site.SignedIn();
			Assert.Equal(HttpStatusCode.NoContent, administrator.AddMailbox("groupadministrator", "Group-4711", "groupadministrator@company.test",
				(int)SecurityTypeEnum.UsergroupAdministrator));
			SiteClient groupAdministrator = new SiteClient(_site.Installation);
			Assert.Equal(HttpStatusCode.NoContent, groupAdministrator.SignIn(null, "groupadministrator", "Group-4711"));

			// a domain of their own usergroup is theirs to add
			Assert.Equal(HttpStatusCode.NoContent, groupAdministrator.Send("POST", "/wm/domain",
				"{\"DomainName\":\"own.test\",\"DomainType\":0,\"UsergroupID\":\"" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "\"}"));
			// the global usergroup's domain is not (the site's requests name a GUID by the Base64 of its bytes)
			string globalDomain = Uri.EscapeDataString(Convert.ToBase64String(_site.GlobalDomainID.ToByteArray()));
			Assert.Equal(HttpStatusCode.NonAuthoritativeInformation, groupAdministrator.Send("DELETE", "/wm/domain?uniqueID=" + globalDomain, null));
			// the solution administrator's every usergroup is
			Assert.Equal(HttpStatusCode.NoContent, administrator.Send("DELETE", "/wm/domain?uniqueID=" + globalDomain, null));

			// nor is the filter order of the global usergroup's policy, though the query names their own policy
			string ownPolicy = Regex.Match(groupAdministrator.Get("/wm/getpolicies"), "\"PolicyGuid\":\"([^\"]+)\"").Groups[1].Value;
			Guid globalPolicy;
			IEnterpriseAdminInteraction service = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, MailGatewayClientAdministrationInterface>.GetCurrent(
				() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => _site.Installation.IpcPort);
			try
			{
				globalPolicy = service.CreateNewPolicy("Global", PluginUsergroupConstants.GLOBAL_USERGROUPID, new Guid(ownPolicy));
			}
			finally
			{
				IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, MailGatewayClientAdministrationInterface>.ReleaseObject();
			}
			Assert.Equal(HttpStatusCode.Forbidden, groupAdministrator.Send("POST", "/wm/filterorder?policyGuid=" + MailGatewayPolicyTests.Base64(new Guid(ownPolicy)),
				"{\"PolicyGuid\":\"" + globalPolicy + "\",\"FilterGuids\":[\"" + InboundSenderFilter.MODULE_GUID + "\"],\"MailDirection\":" + (int)MailDirectionEnum.Inbound + "}"));
		}

		/// <summary>
		/// The service's Microsoft Update monitor, asked by the solution administrator through the site to check, lists the
		/// missing updates that its helper (in the installation's WUA folder) reads from the Windows Update Agent.
		/// </summary>
		[Fact]
		public void TheUpdateMonitorAskedToCheckListsTheMissingUpdatesThatItsHelperFinds()
		{
			// the agent's stand-in reads its updates from its own folder, the helper's
			File.WriteAllText(Path.Combine(_site.Installation.Root, "WUA", "Updates.xml"),
				"<Updates><Update Title=\"Security Update (KB100)\" MsrcSeverity=\"Critical\" /></Updates>");
			SiteClient browser = _site.SignedIn();
			string monitor = "/wm/" + BitConverter.ToString(WindowsUpdateMonitor.ToByteArray()).Replace("-", "").ToLowerInvariant();

			Assert.Equal(HttpStatusCode.NoContent, browser.Send("GET", monitor + "checknow", null));
			string updates = "";
			for (int wait = 0; wait != 600 && !updates.Contains("KB100"); wait++)
			{
				Thread.Sleep(100);
				updates = browser.Get(monitor + "getwindowsupdates");
			}
			Assert.Contains("Security Update (KB100)", updates);
		}
	}
}

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// A usergroup created through the site, in an installation of its own: the others' solution administrator works in
	/// the default usergroup while it is the only one besides the global usergroup.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayUsergroupTests
	{
		[Fact]
		public void TheSolutionAdministratorCreatesAUsergroup()
		{
			using (GatewayInstallation installation = new GatewayInstallation())
			{
				installation.Start();
				SiteClient browser = new SiteClient(installation);
				Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());

				// a new usergroup carries no ID until the usergroup directory gives it one
				Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/usergroup", "{\"Name\":\"Branch office\"}"));
				Assert.Contains("Branch office", browser.Get("/wm/usergroups"));
			}
		}
	}
}

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The statistics page of the site reading what the gateway counted: the gateway's engine processes (and counts) mail
	/// only behind its licence login, which the test's own call does in the engine's process (see GatewayBehindLogin).
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayStatisticsTests
	{
		[Fact]
		public void TheStatisticsPageReadsTheMailTheGatewayFiltered()
		{
			using (GatewayInstallation installation = new GatewayInstallation())
			using (GatewayBehindLogin engine = new GatewayBehindLogin(installation))
			{
				installation.Launch("SFW3C.dll", installation.WebPort);
				SiteClient browser = new SiteClient(installation);
				Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());
				Assert.Equal(HttpStatusCode.NoContent, browser.Send("POST", "/wm/domain",
					"{\"DomainName\":\"company.test\",\"DomainType\":0,\"UsergroupID\":\"" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "\"}"));
				// a mailbox whose mail is filtered
				Assert.Equal(HttpStatusCode.NoContent, browser.AddMailbox("counted", "Counted-1", "counted@company.test", (int)SecurityTypeEnum.User, 6));
				browser.Get("/statistics");

				Assert.StartsWith("250", installation.SendMail("someone@sender.test", "counted@company.test", "counted"));

				// the engine writes its counts every ten seconds; the page asks for the inbound mail of the usergroup
				string request = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"StartDate\":\"" + DateTime.UtcNow.AddDays(-2).ToString("s")
					+ "\",\"EndDate\":\"" + DateTime.UtcNow.AddDays(2).ToString("s") + "\",\"MailDirection\":1}")));
				string statistics = null;
				for (int attempt = 0; attempt != 60 && (statistics == null || statistics.Contains("\"TotalStatistics\":{\"Processed\":0,")); attempt++)
				{
					Thread.Sleep(2000);
					statistics = browser.Get("/wm/periodstatistics?req=" + request);
				}
				Assert.Contains("\"TotalStatistics\":{\"Processed\":1,", statistics);
			}
		}
	}
}
