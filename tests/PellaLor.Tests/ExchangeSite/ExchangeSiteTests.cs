using System;
using System.Net;
using System.Text.RegularExpressions;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1.Client.PolicyAction;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Exchange.Administration.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.MailGateway;
using PellaLor.Tests.UserDirectory;
using PellaLor.Tests.WebAdministration;
using Xunit;
using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.ExchangeSite
{
	/// <summary>
	/// The Exchange edition's site (010 on 045's console, its web.config and Global.asax) served by the product's web server
	/// (`SFService.exe Launch SFW3C.dll`) from an installation of the edition (see <see cref="ExchangeInstallation"/>), beside
	/// the edition's service, which reads its mailboxes from the directory (slapd) and whose licence login the licence
	/// server stand-in refuses. The SolutionAdministratorLogin tool's link signs the browser in.
	/// </summary>
	public sealed class ExchangeSite : IDisposable
	{
		private readonly LdapServer _directory;

		internal readonly ExchangeInstallation Installation;

		static ExchangeSite()
		{
			// the edition's assemblies lie in bin/Exchange, where the service's tests find them
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		public ExchangeSite() : this("", null)
		{
		}

		/// <summary>The site of an installation whose directory holds the further entries (LDIF), prepared as given.</summary>
		internal ExchangeSite(string entries, Action<ExchangeInstallation> prepare)
		{
			_directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				+ LdapServer.User(new Guid("62626262-6363-6464-6565-666667676868"), "bob", "Bob", "Jones", "bob@corp.test", "smtp:b.jones@corp.test") + entries);
			try
			{
				Installation = new ExchangeInstallation(_directory.Server, prepare: prepare);
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(Installation.IpcPort)), "the engine's IPC port does not answer: " + Installation.ErrorLog);
				Installation.StartSite();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>A browser signed in by the SolutionAdministratorLogin tool's link.</summary>
		internal SiteClient SolutionAdministrator()
		{
			SiteClient browser = new SiteClient(Installation.SiteUrl, Installation.WebPort);
			Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());
			return browser;
		}

		public void Dispose()
		{
			if (Installation != null)
				Installation.Dispose();
			_directory.Dispose();
		}
	}

	[Collection("Process state")]
	public class ExchangeSiteTests : IClassFixture<ExchangeSite>
	{
		private readonly ExchangeSite _site;

		public ExchangeSiteTests(ExchangeSite site)
		{
			_site = site;
		}

		/// <summary>
		/// The site's URL rewrite module (ExchangeUrlRewrite) bootstraps the console with the edition's texts and pages; its
		/// login page is the edition's, and a page that needs a signed-in user sends the browser to it. The login's web
		/// method asks the service over its IPC, whose directory refuses a wrong password; the solution administrator's link
		/// signs in, with the tool's parameters (p) too.
		/// </summary>
		[Fact]
		public void TheLoginAsksTheServiceWhichRefusesAWrongPasswordAndTheSolutionAdministratorSignsIn()
		{
			SiteClient browser = new SiteClient(_site.Installation.SiteUrl, _site.Installation.WebPort);
			string login = browser.Get("/login");
			Assert.Contains("loginForm", login);
			Assert.Contains("Exchange", login);
			Assert.Equal(HttpStatusCode.Found, browser.Send("GET", "/home", null));
			Assert.Equal(HttpStatusCode.Unauthorized, browser.SignIn(null, "alice", "wrong"));
			Assert.Equal(HttpStatusCode.Found, browser.Send("GET", "/home", null));

			Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());
			browser.Get("/home");

			browser = new SiteClient(_site.Installation.SiteUrl, _site.Installation.WebPort);
			Assert.Equal(HttpStatusCode.Found, browser.Send("GET", new SolutionAdministratorLoginLink().GetUrl(_site.Installation.WebPort)
				+ "&p=" + Conversion.ConvertStringToHexString("mailboxes"), null));
			browser.Get("/home");
		}

		[Fact]
		public void TheMailboxesPageListsTheDirectorysMailboxes()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/mailboxes");
			string mailboxes = browser.Get("/wm/getmailboxes?searchTerm=&searchFieldIndex=0&searchFieldType=0&searchResultType=0&forceRefresh=true");
			Assert.Contains("\"UniqueID\":\"61616161-6262-6363-6464-656566666767\",\"Name\":\"Alice Smith\"", mailboxes);
			Assert.Contains("\"PrimarySMTPAddress\":\"bob@corp.test\",\"SecondarySMTPAddresses\":[\"b.jones@corp.test\"]", mailboxes);
			Assert.Contains("\"TotalCount\":2", mailboxes);
		}

		/// <summary>
		/// The policy page's filter dialog loads the default policy's sender filter settings from the service and saves
		/// them changed; the service holds the change (its policy list, asked over its IPC as the site asks it).
		/// </summary>
		[Fact]
		public void AFilterSettingChangedThroughThePolicyPageReachesTheService()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/policies");
			Guid policyGuid = new Guid(Regex.Match(browser.Get("/wm/getpolicies"), "\"PolicyGuid\":\"([^\"]+)\",\"Name\":\"Default\"").Groups[1].Value);
			string query = "/wm/filtersettings?PolicyGuid=" + Base64(policyGuid) + "&FilterGuid=" + Base64(InboundSenderFilter.MODULE_GUID)
				+ "&MailDirection=" + (int)MailDirectionEnum.Inbound;
			string loaded = browser.Get(query);
			Assert.Contains("\"BlacklistDomains\":[]", loaded);
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("PUT", query, loaded.Replace("\"BlacklistDomains\":[]", "\"BlacklistDomains\":[\"worse.test\"]")));

			IEnterpriseAdminInteraction administration = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.GetCurrent(
				() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => _site.Installation.IpcPort);
			try
			{
				PolicySettingsListEx policies = administration.GetPolicyList();
				PolicyMailFilterSettings senderFilter = policies.GetPolicy(policyGuid).GetMailFilterSettings(MailDirectionEnum.Inbound)
					.Find(filter => filter.MailFilterGuid == InboundSenderFilter.MODULE_GUID);
				Assert.Equal(new[] { "worse.test" }, ((SenderFilterSettings)senderFilter.Settings).GlobalBlackListDomains);
			}
			finally
			{
				IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.ReleaseObject();
			}
		}

		/// <summary>
		/// The licence server refused the service's login: the service holds no licence data, so the product keys page lists
		/// no key and no licensed mailbox, and the licence notice is the network warning the code gives for no licence data;
		/// the page's forced login asks the licence server again.
		/// </summary>
		[Fact]
		public void TheProductKeysPageShowsNoKeyAndTheNetworkWarningWhenTheLicenceLoginIsRefused()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/productkeys");
			string keys = browser.Get("/wm/productkeys");
			Assert.StartsWith("{\"ActiveSpamLicenseCount\":0,\"ActiveSpamFiltered\":0,\"ActiveVirusLicenseCount\":0,\"ActiveVirusFiltered\":0,", keys);
			Assert.EndsWith("\"Data\":[],\"TotalCount\":0,\"PageNumber\":1}", keys);
			// the check for a valid licence (notification type 4)
			Assert.Contains("\"Message\":\"A possible network connection problem has been detected.", browser.Get("/wm/systemnotification?notificationType=4"));
			// the page's forced login (a one-way call): answered at once, the service logs in again, and is refused again
			int refused = _site.Installation.Refused.Length;
			Assert.Equal(HttpStatusCode.NoContent, browser.Send("GET", "/wm/forcelogin", null));
			Assert.True(EnterpriseInstallation.WaitFor(() => _site.Installation.Refused.Length > refused), _site.Installation.ErrorLog);
		}

		/// <summary>
		/// The help and diagnostics page and its web method: the Exchange versions the service knows (none: the directory
		/// names no Exchange server, and the update server cannot be reached).
		/// </summary>
		[Fact]
		public void TheHelpAndDiagnosticsPageShowsTheExchangeVersionsTheServiceKnows()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/diagnostics");
			Assert.Equal("{\"CurrentVersion\":null,\"UpdateVersionList\":null,\"VersionInfoList\":[]}", browser.Get("/wm/exchangediagnosticsinfo"));
		}

		/// <summary>
		/// The plug-ins page opens the extended SMTP filtering service's dialog (under the service's module GUID): its
		/// template filled with the service's texts.
		/// </summary>
		[Fact]
		public void ThePluginsPageOpensTheExtendedSMTPFilteringServicesDialog()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/plugins");
			string dialog = browser.Get("/dlg/" + SiteDialogManager.Name(ExtendedSMTPFilteringServiceConstants.MODULE_GUID));
			Assert.StartsWith("{\"Title\":\"PellaLor Extended SMTP Filtering Service\",\"Body\":\"\\u003cdiv id=\\\"extendedsmtpfiltering\\\">", dialog);
			Assert.Contains("Catch-all mailbox", dialog);
		}

		/// <summary>
		/// A web method that fails answers its JSON error, and the site's exception log (Logs/ErrorLogs, enabled in the
		/// configuration file that the site's web.config names, the service's) takes the error it publishes: the policy web
		/// method asked with a plain GUID, the policy action settings of an action the policy lacks.
		/// </summary>
		[Fact]
		public void AFailingWebMethodAnswersItsJSONErrorAndTheSiteLogsIt()
		{
			SiteClient browser = _site.SolutionAdministrator();
			browser.Get("/policies");
			Guid policyGuid = new Guid(Regex.Match(browser.Get("/wm/getpolicies"), "\"PolicyGuid\":\"([^\"]+)\",\"Name\":\"Default\"").Groups[1].Value);
			string error;
			HttpStatusCode status = browser.Send("GET", "/wm/policy?PolicyGuid=" + policyGuid, null, out error);
			Assert.StartsWith("{\"ErrorCode\":" + (int)status + ",\"Message\":", error);
			string message = Regex.Match(error, "\"Message\":\"([^\"]+)\"").Groups[1].Value;
			Assert.True(EnterpriseInstallation.WaitFor(() => _site.Installation.SiteErrorLog.Contains("JSONException in PellaLor.Common.\n\t" + message)), _site.Installation.SiteErrorLog);
			Assert.Equal(HttpStatusCode.NotFound, browser.Send("GET", MoveToFolderSettings(policyGuid), null, out error));
			Assert.Equal("{\"ErrorCode\":404,\"Message\":\"Not found\"}", error);
		}

		/// <summary>
		/// The move-to-folder action (for the mails the policy's filters block) is added to the default policy through the
		/// policy action settings web method: the service holds it. The directory holds the organisation's Exchange server,
		/// this machine's as the configuration forces it, whose version the action's settings take.
		/// </summary>
		[Fact]
		public void TheMoveToFolderActionIsAddedToAPolicyThroughTheSite()
		{
			using (ExchangeSite site = new ExchangeSite(ExchangeTools.ExchangeIntegrationManagerConsoleTests.Directory, installation => installation.ForceExchangeServer("EX1")))
			{
				SiteClient browser = site.SolutionAdministrator();
				browser.Get("/policies");
				Guid policyGuid = new Guid(Regex.Match(browser.Get("/wm/getpolicies"), "\"PolicyGuid\":\"([^\"]+)\",\"Name\":\"Default\"").Groups[1].Value);
				string error;
				HttpStatusCode status = browser.Send("PUT", MoveToFolderSettings(policyGuid), "{\"CanEdit\":true,\"Settings\":{\"MailboxMoveToFolderName\":\"Junk\"}}", out error);
				Assert.True(status == HttpStatusCode.NoContent, (int)status + ": " + error);

				IEnterpriseAdminInteraction administration = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => site.Installation.IpcPort);
				try
				{
					Assert.True(administration.GetPolicyList().GetPolicy(policyGuid).GetBlockActionsSettings(MailDirectionEnum.Inbound)
						.Exists(action => action.PolicyActionGuid == new Guid(PluginPolicyActionModuleGuidConstants.MoveToFolderPolicyActionModuleGuid_Inbound)), site.Installation.ErrorLog);
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.ReleaseObject();
				}
			}
		}

		/// <summary>
		/// With this machine's Exchange server known (the directory's EX1, forced by the configuration), the service account
		/// saved and the agents not integrated (the Exchange Management Shell knows no transport agent), the mailboxes page
		/// answers.
		/// </summary>
		[Fact]
		public void TheMailboxesPageAnswersWhileTheAgentsAreNotIntegrated()
		{
			using (ExchangeSite site = new ExchangeSite(ExchangeTools.ExchangeIntegrationManagerConsoleTests.Directory, installation =>
			{
				installation.ForceExchangeServer("EX1");
				ExchangeTools.ExchangeToolsInstallation.SaveServiceAccount(installation.Root, System.IO.Path.Combine(installation.Root, "App", "bin"), "svc", "secret", "CORP");
			}))
			{
				string page;
				HttpStatusCode status = site.SolutionAdministrator().Send("GET", "/mailboxes", null, out page);
				Assert.True(status == HttpStatusCode.OK, (int)status + ": " + page + site.Installation.ErrorLog);
			}
		}

		/// <summary>The policy action settings web method's address for the policy's move-to-folder action.</summary>
		private static string MoveToFolderSettings(Guid policyGuid)
		{
			return "/wm/policyactionsettings?PolicyGuid=" + Base64(policyGuid)
				+ "&PolicyActionGuid=" + Base64(new Guid(PluginPolicyActionModuleGuidConstants.MoveToFolderPolicyActionModuleGuid_Inbound))
				+ "&PolicyActionType=" + (int)PolicyActionTypeEnum.FilterAllPolicy + "&MailDirection=" + (int)MailDirectionEnum.Inbound;
		}

		private static string Base64(Guid guid)
		{
			return Uri.EscapeDataString(Convert.ToBase64String(guid.ToByteArray()));
		}
	}
}
