using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Settings;
using PellaLor.Tests.SMTPEdition;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.SMTPEditionSite
{
	/// <summary>
	/// The SMTP edition's administration site (018, with 064's generated pages) served by the web server (035) from its
	/// installation, beside SYNENOR, which it reaches over IPC.
	/// </summary>
	[Collection("Process state")]
	public class SMTPSiteTests : IClassFixture<SMTPSite>
	{
		private readonly SMTPSite _site;

		public SMTPSiteTests(SMTPSite site)
		{
			_site = site;
		}

		[Fact]
		public void TheLoginSignsTheAdministratorInOverTheServicesIPCAndRefusesAWrongPassword()
		{
			// a wrong password: the login page again, and no ticket: a page of the site sends the browser to the login
			SMTPSiteClient refused = new SMTPSiteClient(_site);
			Assert.Null(refused.SignIn(SMTPSite.AdministratorName, "wrong"));
			Assert.Contains("SecureLogin.aspx", refused.Redirect("/Frontpage.aspx"));

			// the administrator: signed in, sent to the site's default page, and the front page opens
			SMTPSiteClient client = new SMTPSiteClient(_site);
			Assert.Equal("/Default.aspx", client.SignIn(SMTPSite.AdministratorName, SMTPSite.AdministratorPassword));
			string frontpage = client.Get("/Frontpage.aspx");
			Assert.Contains("<a href=\"/SecureLogout.aspx\">" + SMTPSite.AdministratorName + " ", frontpage);
			Assert.Contains("Registered to:", frontpage);
		}

		[Fact]
		public void TheRoutingPageShowsTheServicesConnectors()
		{
			// the first tab: the inbound connectors, as SYNENOR's routing list holds them (over IPC)
			string page = SignedIn().Get("/AdministrationRouting.aspx");
			Assert.Contains(SMTPSite.InboundConnector, page);
			Assert.DoesNotContain(SMTPSite.OutboundConnector, page);
		}

		[Fact]
		public void TheUpdatePageShowsTheUpdatesOfTheServicesPlugins()
		{
			// the update types SYNENOR's update manager holds: the product's and those of its plug-ins (the stock e-mail
			// filter's engine, whose settings the site reads from the plug-in's own assembly in bin/Plugins)
			string page = SignedIn().Get("/AdministrationUpdate.aspx");
			Assert.Contains("Stock E-mail Filter engine update", page);
		}

		[Fact]
		public void TheStatisticsPageShowsTheServicesStatistics()
		{
			// SYNENOR's totals of all time and of the last 24 hours (no mail yet), read in the user group's time zone
			string page = SignedIn().Get("/Statistics.aspx");
			string text = Regex.Replace(Regex.Replace(page, "<[^>]*>|&nbsp;", " "), "\\s+", " ");
			Assert.Contains("Global statistics Processed: 0 ", text);
			Assert.Contains("Last 24 hours Processed: 0 ", text);
		}

		[Fact]
		public void TheLoggingPageSavesTheActivityLogSettingsInTheService()
		{
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/AdministrationLogging.aspx");
			Assert.DoesNotMatch("_chkActivityLogEnabled\"[^>]*checked", page);

			// the activity log turned on and saved
			string body, location;
			client.PostBack("/AdministrationLogging.aspx", page, "_btnSaveActivityLog", new Dictionary<string, string> { { "_chkActivityLogEnabled", "on" } },
				new Dictionary<string, string>(), out body, out location);

			// SYNENOR holds it: in its configuration file, and on the page as another browser opens it
			Assert.Matches("(?s)<ActivityLog>((?!</ActivityLog>).)*<Enabled>True</Enabled>",
				File.ReadAllText(Path.Combine(_site.Root, "db", "Configuration", "SharedConfiguration.xml")));
			Assert.Matches("_chkActivityLogEnabled\"[^>]*checked", SignedIn().Get("/AdministrationLogging.aspx"));
		}

		[Fact]
		public void TheMailboxesPageShowsTheServicesMailboxesAndDomainsAndSavesANewDomainInTheService()
		{
			// the mailboxes of the default user group and its domains (the second tab), as SYNENOR holds them
			SMTPSiteClient client = SignedIn();
			Assert.Contains("administrator@" + SMTPSite.LocalDomain, client.Get("/Mailboxes.aspx"));
			string page = client.Get("/Mailboxes.aspx?tabID=1");
			Assert.Contains(">" + SMTPSite.LocalDomain + "<", page);

			// a new domain: the dialog refuses a name that is no domain, and saves a valid one
			string body, location;
			client.PostBack("/Mailboxes.aspx", page, "_btnCreateNewDomain", new Dictionary<string, string>(), new Dictionary<string, string>(), out body, out location);
			client.PostBack("/Mailboxes.aspx", body, "_btnSaveChanges", new Dictionary<string, string> { { "_txtDomain", "no domain" } }, new Dictionary<string, string>(), out body, out location);
			Assert.Contains("Please enter a valid domain name", body);
			client.PostBack("/Mailboxes.aspx", body, "_btnSaveChanges", new Dictionary<string, string> { { "_txtDomain", "new.test" } }, new Dictionary<string, string>(), out body, out location);

			// SYNENOR holds it: another browser sees it in the default user group's domains
			Assert.Contains(">new.test<", SignedIn().Get("/Mailboxes.aspx?tabID=1"));
		}

		[Fact]
		public void TheMailboxesPagesTabsOpenThePanelsTheyName()
		{
			// the solution administrator: the page opens on its mailboxes, and the usergroups tab shows the user groups
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/Mailboxes.aspx");
			Assert.Contains("Configuration :: Mailboxes", page);
			Assert.Contains("id=\"SFContainer_Master_MasterContent__dgMailboxes\"", page);
			string body, location;
			client.PostBack("/Mailboxes.aspx", page, "_tabCtrl", new Dictionary<string, string> { { "__EVENTARGUMENT", Tabs(page)["Usergroups"] } },
				new Dictionary<string, string>(), out body, out location);
			Assert.Contains("id=\"SFContainer_Master_MasterContent__dgUsergroups\"", body);
		}

		[Fact]
		public void TheMailboxesPageOffersAUsergroupAdministratorOnlyTabsThatKeepHimSignedIn()
		{
			// the default user group's administrator: the user groups are the solution administrator's alone, and each tab
			// offered, clicked on the page as it opens, shows its panel
			SMTPSiteClient client = new SMTPSiteClient(_site);
			Assert.Equal("/Default.aspx", client.SignIn(SMTPSite.UsergroupAdministratorName, SMTPSite.AdministratorPassword));
			Dictionary<string, string> tabs = Tabs(client.Get("/Mailboxes.aspx"));
			Assert.Equal(new[] { "Mailboxes", "Domains", "Search" }, tabs.Keys);
			foreach (KeyValuePair<string, string> tab in tabs)
			{
				string page = client.Get("/Mailboxes.aspx"), body, location;
				Assert.Equal(HttpStatusCode.OK, client.PostBack("/Mailboxes.aspx", page, "_tabCtrl", new Dictionary<string, string> { { "__EVENTARGUMENT", tab.Value } },
					new Dictionary<string, string>(), out body, out location));
				Assert.Contains("Configuration :: " + tab.Key, body);
			}
		}

		[Fact]
		public void TheProductKeysPageShowsNoKeyAndTheLicencePopUpWhenTheLicenceServerRefuses()
		{
			// SYNENOR's licence login was refused: no licence data, so no mailbox may be filtered and the pages show the
			// pop-up of missing licence data; the administrator's mailbox is filtered
			string page = SignedIn().Get("/AdministrationProductKeys.aspx");
			string text = Regex.Replace(Regex.Replace(page, "<[^>]*>|&nbsp;", " "), "\\s+", " ");
			Assert.Contains("Mailboxes allowed with active product keys: 0 Active mailboxes filtered: 1 ", text);
			Assert.Contains("A possible network connection problem has been detected.", page);
		}

		[Fact]
		public void TheAboutPageShowsTheCopyrightAndTheServicesLicenceTexts()
		{
			// the copyright text with its values, and the licence texts of the outside code SYNENOR names
			string page = SignedIn().Get("/HelpAbout.aspx");
			Assert.Contains("(c) 2008-" + DateTime.Now.Year + " PellaLor ApS - All rights reserved<br/><br/>", page);
			Assert.Contains("This product uses the Blowery HttpCompress library", page);
		}

		[Fact]
		public void TheWebServicesAnswerWithoutASignIn()
		{
			// each web service the security settings enable (WebServices/, open to every caller), with one of its calls:
			// a new token's authorization strings from SYNENOR's secure word,
			SMTPSiteClient client = new SMTPSiteClient(_site);
			string body, location;
			Assert.Equal(HttpStatusCode.OK, client.Send("/WebServices/TokenProvider.asmx/GetAuthorizationStrings", null, out body, out location));
			Assert.Matches("(?s)<ArrayOfString[^>]*>\\s*<string>[0-9A-F]+</string>\\s*<string>[0-9A-F]+</string>\\s*</ArrayOfString>", body);
			// the languages of mailboxes, SYNENOR's user groups, and an address subscribed to a user group's notifications
			Assert.Matches("<GetAllLanguageIDsResult>.*<int>2057</int>", client.Soap("/WebServices/MailboxManager.asmx", "GetAllLanguageIDs", "<attributes />"));
			Assert.Contains("<Second>" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "</Second>",
				client.Soap("/WebServices/UserGroupManager.asmx", "GetAllUsergroupNameGuidList", "<attributes />"));
			Assert.Contains("<AddEmailAddressToNotificationListResponse", client.Soap("/WebServices/NotificationManager.asmx", "AddEmailAddressToNotificationList",
				"<attributes /><emailAddress>notify@" + SMTPSite.LocalDomain + "</emailAddress><usergroupID>" + PluginUsergroupConstants.DEFAULT_USERGROUPID + "</usergroupID>"));

			// 064's generated list of the web services (WebServices/WebServiceList.aspx) names them with their methods
			Assert.Matches("UserGroupManager.*GetAllUsergroupNameGuidList", SignedIn().Get("/WebServices/WebServiceList.aspx"));
		}

		[Fact]
		public void TheWebServiceListsReloadLogsWhySYNENORCouldNotReadTheSecureWord()
		{
			// the secure word written into the shared configuration by hand, unencrypted
			string configuration = Path.Combine(_site.Root, "db", "Configuration", "SharedConfiguration.xml");
			string saved = File.ReadAllText(configuration);
			try
			{
				File.WriteAllText(configuration, saved.Replace("</WebServiceSecurity>", "<SecureWord>secret</SecureWord></WebServiceSecurity>"));
				// the list's reload has SYNENOR read the web services' security settings again: its exception log tells why it failed
				SMTPSiteClient client = SignedIn();
				string body, location;
				client.PostBack("/WebServices/WebServiceList.aspx", client.Get("/WebServices/WebServiceList.aspx"), "_btnRefresh", new Dictionary<string, string>(),
					new Dictionary<string, string>(), out body, out location);
				SMTPServiceTests.ReadLogs(Path.Combine(_site.Root, "Logs", "SMTP", "ErrorLogs"), "WebServiceSecurityConfigurationFacade.LoadConfigurationSection");
			}
			finally
			{
				File.WriteAllText(configuration, saved);
			}
		}

		[Fact]
		public void TheWebServicesUpdateAUserGroupUnderItsUnchangedNameAndAMailboxByItsUniqueID()
		{
			// a user group of the test's own (its creation answers a fault without the licence data the refused licence
			// server did not send, once the group stands in the service)
			SMTPSiteClient client = new SMTPSiteClient(_site);
			string group = "<UsergroupName>Updated group</UsergroupName><StatisticalCurrencySymbol>$</StatisticalCurrencySymbol><CompanyName>Company</CompanyName>"
				+ "<CompanyContactFullName>Contact</CompanyContactFullName><CompanyContactEmail>contact@" + SMTPSite.LocalDomain + "</CompanyContactEmail>"
				+ "<EnableNewPluginsAutomatically>true</EnableNewPluginsAutomatically>";
			client.Soap("/WebServices/UserGroupManager.asmx", "CreateUsergroup", "<attributes>" + group + "<DomainMxRecordData /></attributes>");
			string usergroupID = Regex.Match(client.Soap("/WebServices/UserGroupManager.asmx", "GetAllUsergroupNameGuidList", "<attributes />"),
				"<First>Updated group</First>\\s*<Second>([^<]+)<").Groups[1].Value;

			// updated under its unchanged name with a domain of its own
			Assert.Contains("<UpdateUsergroupResponse", client.Soap("/WebServices/UserGroupManager.asmx", "UpdateUsergroup", "<attributes>" + group
				+ "<DomainMxRecordData><DomainData><DomainName>group.test</DomainName></DomainData></DomainMxRecordData></attributes><usergroupID>" + usergroupID + "</usergroupID>"));

			// a mailbox of the group in its domain, updated by its unique ID to another address
			string mailbox = "<Name>Mailbox</Name><UserName>mailbox</UserName><Password>Secret-1</Password><PrimarySMTPAddress>mailbox@group.test</PrimarySMTPAddress>"
				+ "<UsergroupID>" + usergroupID + "</UsergroupID><LanguageID>2057</LanguageID>";
			string mailboxID = Regex.Match(client.Soap("/WebServices/MailboxManager.asmx", "CreateMailbox", "<attributes>" + mailbox + "</attributes>"),
				"<CreateMailboxResult>([^<]+)<").Groups[1].Value;
			Assert.Contains("<UpdateMailboxResponse", client.Soap("/WebServices/MailboxManager.asmx", "UpdateMailbox", "<attributes>" + mailbox.Replace("mailbox@", "renamed@")
				+ "<UniqueUserID>" + mailboxID + "</UniqueUserID></attributes>"));

			// SYNENOR holds the new address: the mailbox is deleted by it, and the group with it
			Assert.Contains("<DeleteMailboxByPrimarySMTPAddressResponse", client.Soap("/WebServices/MailboxManager.asmx", "DeleteMailboxByPrimarySMTPAddress",
				"<attributes /><primarySMTPAddress>renamed@group.test</primarySMTPAddress>"));
			Assert.Contains("<RemoveUsergroupResponse", client.Soap("/WebServices/UserGroupManager.asmx", "RemoveUsergroup",
				"<attributes /><usergroupID>" + usergroupID + "</usergroupID><removeIfNotEmpty>true</removeIfNotEmpty>"));
		}

		[Fact]
		public void TheAdvancedPageShowsTheServicesUserDirectoryAndTheSupportPageItsContacts()
		{
			// 064's generated advanced page: SYNENOR's user directory (its database), its default language
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/AdministrationAdvanced.aspx");
			Assert.Matches("value=\"_rdbDatabaseUserDirectory\" checked=\"checked\"", page);
			Assert.Matches("value=\"2057\" checked=\"checked\"", page);
			Assert.Contains("Contact PellaLor support", client.Get("/HelpSupport.aspx"));
		}

		[Fact]
		public void ThePoliciesPageShowsTheServicesPolicyAndOpensAFiltersOwnAdministration()
		{
			// 064's generated policies page: SYNENOR's default policy and the mail filters of its plug-ins to add
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/Policies.aspx");
			Assert.Contains("Current policy :: Default policy", page);
			// every filter the user group allows is offered, as the accept actions' tab offers every action
			Assert.Contains(">PellaLor Sender Filter</option>", page);
			string actions, location;
			client.PostBack("/Policies.aspx", page, "_tabPolicy", new Dictionary<string, string> { { "__EVENTARGUMENT", "1" } },
				new Dictionary<string, string>(), out actions, out location);
			Assert.Contains(">PellaLor Quarantine E-mail Policy Action</option>", actions);
			string filter = Regex.Match(page, "<option value=\"([^\"]+)\">PellaLor Caps Lock Filter</option>").Groups[1].Value;

			// a filter to add: the filter dialog shows the plug-in's own administration control (a generic
			// MailFilterAdministration of the plug-in's assembly) with its settings
			string body;
			client.PostBack("/Policies.aspx", page, "_btnAddNewMailFilter", new Dictionary<string, string> { { "_ddlAddNewMailFilter", filter } },
				new Dictionary<string, string>(), out body, out location);
			Assert.Contains("Percentage of capitalized words", body);
		}

		[Fact]
		public void ThePluginsPageListsTheServicesPluginServices()
		{
			// the plug-in services SYNENOR holds with an administration control of their own (the POP3 connector of
			// PellaLor.Common.dll), each with its button to configure it
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/Plugins.aspx");
			Assert.Contains("PellaLor POP3 Connector", page);
			Assert.Contains("alt=\"Configure service\"", page);

			// the button opens the service's dialog with the control the administration type name names (its tabs)
			string body, location;
			string button = Regex.Match(page, "__doPostBack\\('[^']*\\$(_repPluginServices\\$ctl\\d+\\$ctl\\d+)'[^>]*><img id=\"\\w+\" src=\"[^\"]*\" border=\"0\" alt=\"Configure service\"").Groups[1].Value;
			client.PostBack("/Plugins.aspx", page, button, new Dictionary<string, string>(), new Dictionary<string, string>(), out body, out location);
			Assert.Contains("Configure Plugin Service", body);
			Assert.Contains("Mailboxes", body);
			// (the connector's mailbox list, which its control asks the service for, is read back after IPC)
			Assert.DoesNotContain("constructor to deserialize", body);
		}

		[Fact]
		public void AFilterSavedOnThePoliciesPageStandsInTheServicesPolicy()
		{
			// a filter to add, saved in its dialog with its settings: the service sets them on the policy's new filter and
			// writes the policy back into its policy list
			SMTPSiteClient client = SignedIn();
			string page = client.Get("/Policies.aspx");
			// (the first of the two content filters: the Caps Lock filter is the other policies test's)
			string filter = Regex.Match(page, "<option value=\"([^\"]+)\">PellaLor Content Filter</option>").Groups[1].Value;
			string dialog, body, location;
			client.PostBack("/Policies.aspx", page, "_btnAddNewMailFilter", new Dictionary<string, string> { { "_ddlAddNewMailFilter", filter } },
				new Dictionary<string, string>(), out dialog, out location);
			Assert.Contains("Content filter is enabled", dialog);
			client.PostBack("/Policies.aspx", dialog, "_btnSaveChanges", new Dictionary<string, string>(), new Dictionary<string, string>(), out body, out location);

			// the policy read again from the service: the filter stands in its filter list and is no more offered to add
			page = client.Get("/Policies.aspx");
			Assert.Contains("Filters e-mails based on content", page);
			Assert.DoesNotContain("<option value=\"" + filter + "\"", page);
		}

		[Fact]
		public void AnActionAddedAndConfiguredInItsDialogStandsInThePolicyAfterARestartOfTheService()
		{
			// the accept actions' tab offers the prefix subject action; its dialog saved with a prefix
			SMTPSiteClient client = SignedIn();
			string page, dialog, body, location;
			client.PostBack("/Policies.aspx", client.Get("/Policies.aspx"), "_tabPolicy", new Dictionary<string, string> { { "__EVENTARGUMENT", "1" } },
				new Dictionary<string, string>(), out page, out location);
			string action = Regex.Match(page, "<option value=\"([^\"]+)\">PellaLor Prefix Subject Policy Action</option>").Groups[1].Value;
			client.PostBack("/Policies.aspx", page, "_btnAdd", new Dictionary<string, string> { { "_ddlPolicyActions", action } },
				new Dictionary<string, string>(), out dialog, out location);
			client.PostBack("/Policies.aspx", dialog, "_btnSaveChanges", new Dictionary<string, string> { { "_txtPrefixSubject", "[saved-1]" } },
				new Dictionary<string, string>(), out page, out location);
			// the policy read again from the service lists it
			Assert.Contains("<b>PellaLor Prefix Subject Policy Action</b>", page);

			// SYNENOR started again: the action's dialog shows the prefix saved
			_site.RestartSYNENOR();
			string button = Regex.Match(page, "__doPostBack\\('[^']*\\$(_repAcceptActions\\$ctl\\d+\\$ctl\\d+)','" + action + "'\\)").Groups[1].Value;
			client.PostBack("/Policies.aspx", page, button, new Dictionary<string, string>(), new Dictionary<string, string>(), out body, out location);
			Assert.Contains("value=\"[saved-1]\"", body);
		}

		[Fact]
		public void AFilterDeletedInItsDialogStaysDeletedAfterARestartOfTheService()
		{
			// the default policy (saved by the service once the page has asked for it) with the inbound sender filter, as
			// the administration saves it
			SMTPSiteClient client = SignedIn();
			client.Get("/Policies.aspx");
			_site.RestartSYNENOR(delegate(PellaLor.SMTP.Data.SMTPDataManager dataManager)
			{
				PolicySettingsListEx policies = (PolicySettingsListEx)dataManager.GetConfigurationValue("Configuration\\Policy", "Policies");
				policies.Policies.Find(policy => policy.IsDefault).GetMailFilterSettings(MailDirectionEnum.Inbound).Add(
					new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, new SenderFilterSettings()));
				dataManager.SetConfigurationValue("Configuration\\Policy", "Policies", policies);
			});
			string page = ClearCache(client).Get("/Policies.aspx");
			Assert.Contains("<b>PellaLor Sender Filter</b>", page);

			// its dialog deletes it: the policy read again from the service lists it no more, nor after a restart
			string dialog, body, location;
			string button = Regex.Match(page, "__doPostBack\\('[^']*\\$(_repFilters\\$ctl\\d+\\$ctl\\d+)','" + InboundSenderFilter.MODULE_GUID + "'\\)").Groups[1].Value;
			client.PostBack("/Policies.aspx", page, button, new Dictionary<string, string>(), new Dictionary<string, string>(), out dialog, out location);
			client.PostBack("/Policies.aspx", dialog, "_btnDelete", new Dictionary<string, string>(), new Dictionary<string, string>(), out body, out location);
			Assert.DoesNotContain("<b>PellaLor Sender Filter</b>", body);
			_site.RestartSYNENOR();
			Assert.DoesNotContain("<b>PellaLor Sender Filter</b>", ClearCache(client).Get("/Policies.aspx"));
		}

		[Fact]
		public void TheHostedUserGroupPageShowsTheUserGroupsTimeZone()
		{
			// 064's generated user group page of the hosted folder: the default user group's time zone
			Assert.Contains("(GMT+04:30) Kabul", SignedIn().Get("/Hosted/AdministrationUsergroup.aspx"));
		}

		[Fact]
		public void TheHostedUserGroupPageSavesAStatisticalMoneyRatioWithADecimalPoint()
		{
			// the user group's details saved with a ratio of one and a half
			SMTPSiteClient client = SignedIn();
			string body, location;
			client.PostBack("/Hosted/AdministrationUsergroup.aspx", client.Get("/Hosted/AdministrationUsergroup.aspx"), "_btnSaveUsergroupDetails",
				new Dictionary<string, string> { { "_txtCompanyName", "Company" }, { "_txtCompanyContact", "Contact" },
					{ "_txtCompanyContactEmail", "contact@" + SMTPSite.LocalDomain }, { "_txtStatisticalMoney", "1.5" } },
				new Dictionary<string, string>(), out body, out location);

			// SYNENOR holds it: another browser sees the ratio saved
			Assert.Matches("value=\"1.5\"[^>]*_txtStatisticalMoney\"", SignedIn().Get("/Hosted/AdministrationUsergroup.aspx"));
		}

		[Fact]
		public void TheLogoutSignsTheUserOut()
		{
			SMTPSiteClient client = SignedIn();
			client.Get("/Frontpage.aspx");
			client.Redirect("/SecureLogout.aspx");
			Assert.Contains("SecureLogin.aspx", client.Redirect("/Frontpage.aspx"));
		}

		/// <summary>Clears the site's cache of what it read from the service, as the advanced page's button does.</summary>
		private static SMTPSiteClient ClearCache(SMTPSiteClient client)
		{
			string body, location;
			client.PostBack("/AdministrationAdvanced.aspx", client.Get("/AdministrationAdvanced.aspx"), "_btnClearCache", new Dictionary<string, string>(),
				new Dictionary<string, string>(), out body, out location);
			return client;
		}

		/// <summary>The tabs a page's tab control offers: the index each name posts back.</summary>
		private static Dictionary<string, string> Tabs(string page)
		{
			Dictionary<string, string> tabs = new Dictionary<string, string>();
			foreach (Match tab in Regex.Matches(page, "_tabCtrl&quot;,&quot;(\\d+)&quot;[^>]*>([^<]+)</a>"))
			{
				tabs.Add(tab.Groups[2].Value, tab.Groups[1].Value);
			}
			return tabs;
		}

		private SMTPSiteClient SignedIn()
		{
			SMTPSiteClient client = new SMTPSiteClient(_site);
			Assert.Equal("/Default.aspx", client.SignIn(SMTPSite.AdministratorName, SMTPSite.AdministratorPassword));
			return client;
		}
	}
}
