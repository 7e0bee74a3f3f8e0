using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseSite
{
	/// <summary>The older Enterprise line's administration site, served by the product's web server from its installation.</summary>
	public class EnterpriseSiteTests
	{
		[Fact]
		public void TheStartPageSendsAVisitorWhoAsksToSignInToTheLoginWithTheMenuClosed()
		{
			using (EnterpriseSiteInstallation installation = new EnterpriseSiteInstallation())
			{
				installation.Start();
				string page;
				Assert.Equal(HttpStatusCode.OK, installation.Get("/Default.aspx?login=1", out page));
				Assert.Contains("window.location='/SecurityLogin.aspx?type=1'", page);
				// the menu of the master template (XPMenuPanel) is there, its links disabled while no one is signed in
				Assert.Contains("_xpMenuPanel", page);
				Assert.DoesNotContain("href=\"AdministrationDetails.aspx\"", page);

				// without a request to sign in, the start page goes on to the front page
				Assert.Equal(HttpStatusCode.OK, installation.Get("/Default.aspx", out page));
				Assert.Contains("window.location='/frontpage.aspx'", page);
				Assert.Contains("href=\"AdministrationDetails.aspx\"", page);

				// an administration page is not shown to a visitor who has not signed in: the login page is asked for it
				Assert.Equal(HttpStatusCode.Found, installation.Get("/AdministrationDetails.aspx", out page));
				Assert.Contains("SecurityLogin.aspx?ReturnUrl=", installation.LastLocation);
			}
		}
	
		/// <summary>
		/// The secure login signs in against the service PellaLor.exe running beside the site (its administration over
		/// remoting, its directory): a wrong password is refused and stays on the login; the right one gets the forms
		/// ticket and goes back to the administration page asked for, which then shows the service's installation,
		/// its directory's domains, its data providers and its log settings.
		/// </summary>
		[Fact]
		public void TheSecureLoginSignsInAgainstTheServiceAndAWrongPasswordIsRefused()
		{
			string alice = LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret1\n\n");
			using (LdapServer directory = new LdapServer(alice))
			using (EnterpriseInstallation service = new EnterpriseInstallation(directory.Server))
			using (EnterpriseSiteInstallation site = new EnterpriseSiteInstallation())
			{
				int enginePort = TestEnvironment.FreePort();
				site.ConnectToService(service.Root, enginePort);
				service.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(enginePort)), "the administration is not published: " + service.ExceptionLog);
				site.Start();

				string page;
				Assert.Equal(HttpStatusCode.Found, site.Get("/AdministrationDetails.aspx", out page));
				string login = new Uri(new Uri("http://127.0.0.1/"), site.LastLocation).PathAndQuery;
				HttpStatusCode status = site.Get(login, out page);
				Assert.True(status == HttpStatusCode.OK, status + ": " + page);

				string answer;
				status = site.Post(login, page, "_txtUsername=alice&_txtPassword=wrong&_txtDomain=corp&_btnLogin=Login", out answer);
				Assert.True(status == HttpStatusCode.OK, status + ": " + answer);
				Assert.Contains("is not correct", answer);
				Assert.Equal(HttpStatusCode.Found, site.Get("/AdministrationDetails.aspx", out answer));

				Assert.Equal(HttpStatusCode.Found, site.Post(login, page, "_txtUsername=alice&_txtPassword=Secret1&_txtDomain=corp&_btnLogin=Login", out answer));
				Assert.Contains("AdministrationDetails.aspx", site.LastLocation);
				Assert.Equal(HttpStatusCode.OK, site.Get("/AdministrationDetails.aspx", out answer));
				// the details page shows what the service holds: its installation's filters
				Assert.Contains("General Filter", answer);
				// the sender filter's name and description, as its administration control (SenderFilterAdmin, 030) gives them
				Assert.Contains("<b>Sender filter</b><br/>The filter for whitelisting and blacklisting of senders.", answer);
				// the trusted sender filter's (033), whose text table holds only ids, from the line's text resource
				Assert.Contains("<b>Trusted Sender Filter</b><br/>The filter that accepts the mails of trusted senders", answer);
				// the service holds no product key (the licence server refuses): the licence pop-up stays in force
				Assert.Contains("sfPopUpIDs.push('LicenseError')", answer);
				// the security page the domains of its directory, the storage page the data providers of its data manager
				Assert.Equal(HttpStatusCode.OK, site.Get("/AdministrationSecurity.aspx", out answer));
				Assert.Contains("CORP.TEST", answer);
				Assert.Equal(HttpStatusCode.OK, site.Get("/AdministrationStorage.aspx", out answer));
				Assert.Contains("SQLite Data Provider", answer);
				// the product keys page that the licence pop-up links to: the service holds no key, its grid shows the header alone
				Assert.Equal(HttpStatusCode.OK, site.Get("/ProductKeysView.aspx", out answer));
				Assert.Matches("<table[^>]*_dgProductKeys[^>]*>\\s*<tr[^>]*>\\s*<td>Product key</td>(\\s*<td>[^<]*</td>){3}\\s*</tr>\\s*</table>", answer);
				Assert.Contains("sfPopUpIDs.push('LicenseError')", answer);
				// the logging page (its markup's control prefixes registered by the site) the service's error log settings
				Assert.Equal(HttpStatusCode.OK, site.Get("/administration-logging.aspx", out answer));
				Assert.Contains("name=\"ctl00$FormPlaceHolder$_chkErrorLogFile\" checked=\"checked\"", answer);
			}
		}

		/// <summary>
		/// The older line's policy and mailbox dialogs, opened through PellaLor.axd with the addresses their open buttons
		/// encrypt, show a signed-in administrator what the service holds: the user group dialog (DialogConfigureUserGroupPage)
		/// its default user group, the user dialog (DialogChooseUserPage) the mailboxes of its directory.
		/// </summary>
		[Fact]
		public void ThePolicyAndMailboxDialogsShowWhatTheServiceHolds()
		{
			string alice = LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret1\n\n");
			using (LdapServer directory = new LdapServer(alice))
			using (EnterpriseInstallation service = new EnterpriseInstallation(directory.Server))
			using (EnterpriseSiteInstallation site = new EnterpriseSiteInstallation())
			{
				int enginePort = TestEnvironment.FreePort();
				site.ConnectToService(service.Root, enginePort);
				service.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(enginePort)), service.ExceptionLog);
				site.Start();
				string page, answer;
				Assert.Equal(HttpStatusCode.OK, site.Get("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", out page));
				Assert.Equal(HttpStatusCode.Found, site.Post("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", page, "_txtUsername=alice&_txtPassword=Secret1&_txtDomain=corp&_btnLogin=Login", out answer));

				Assert.Equal(HttpStatusCode.OK, site.Get(PellaLor.Common.Security.Cryptography.EncryptUrl("/PellaLor.axd?PellaLor=DialogConfigureUserGroupPage&usergroupID=-1&CreateNewUserGroup=False"), out page));
				Assert.Contains("Configure solution : Default", page);
				Assert.Equal(HttpStatusCode.OK, site.Get(PellaLor.Common.Security.Cryptography.EncryptUrl("/PellaLor.axd?PellaLor=DialogChooseUserPage&userGroupID=-1"), out page));
				Assert.Matches("alice\\s*</td>.*Alice Smith", page.Replace("\n", " "));
			}
		}

		/// <summary>
		/// The dialog that chooses several users (DialogChooseMultipleUsersPage), opened with the users already chosen, lists
		/// the mailboxes of the service's directory with those users ticked.
		/// </summary>
		[Fact]
		public void TheMultipleUsersDialogTicksTheUsersItIsOpenedWith()
		{
			string alice = LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret1\n\n");
			using (LdapServer directory = new LdapServer(alice))
			using (EnterpriseInstallation service = new EnterpriseInstallation(directory.Server))
			using (EnterpriseSiteInstallation site = new EnterpriseSiteInstallation())
			{
				int enginePort = TestEnvironment.FreePort();
				site.ConnectToService(service.Root, enginePort);
				service.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(enginePort)), service.ExceptionLog);
				site.Start();
				string page, answer;
				Assert.Equal(HttpStatusCode.OK, site.Get("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", out page));
				Assert.Equal(HttpStatusCode.Found, site.Post("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", page, "_txtUsername=alice&_txtPassword=Secret1&_txtDomain=corp&_btnLogin=Login", out answer));

				Assert.Equal(HttpStatusCode.OK, site.Get(PellaLor.Common.Security.Cryptography.EncryptUrl("/PellaLor.axd?PellaLor=DialogChooseMultipleUsersPage&userGroupID=-1"), out page));
				string uid = System.Text.RegularExpressions.Regex.Match(page, "<input type=\"checkbox\" value=\"([^\"]+)\"  name=\"chkUserID\"").Groups[1].Value;
				Assert.NotEqual("", uid);
				Assert.Equal(HttpStatusCode.OK, site.Get(PellaLor.Common.Security.Cryptography.EncryptUrl("/PellaLor.axd?PellaLor=DialogChooseMultipleUsersPage&userGroupID=-1&userids=" + uid), out page));
				Assert.Contains("<input type=\"checkbox\" value=\"" + uid + "\" checked name=\"chkUserID\"", page);
			}
		}

		/// <summary>
		/// The log dialog (DialogViewLogPage, opened through PellaLor.axd with the day and the log's type its open script
		/// adds) shows a signed-in administrator the day's activity log of the service, whose settings log its start: the
		/// lines the service wrote, each with its kind and status as the log names them, among them the Exchange connector's
		/// unspecified entries at its start.
		/// </summary>
		[Fact]
		public void TheLogDialogShowsTheServicesActivityLogWithTheKindAndStatusOfEachLine()
		{
			string alice = LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret1\n\n");
			using (LdapServer directory = new LdapServer(alice))
			using (EnterpriseInstallation service = new EnterpriseInstallation(directory.Server))
			using (EnterpriseSiteInstallation site = new EnterpriseSiteInstallation())
			{
				int enginePort = TestEnvironment.FreePort();
				site.ConnectToService(service.Root, enginePort);
				string settings = Path.Combine(service.Root, "registry/LocalMachine/software/pellalor/enterprise/settings/activitylog");
				Directory.CreateDirectory(settings);
				// the start (adStartup) is logged, as unspecified activities always are
				File.WriteAllText(Path.Combine(settings, "values.xml"), "<values><value name=\"LogActivity\" type=\"int\">2</value></values>");
				service.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => service.Log("ActivityLogs").Contains("PellaLor engine started")
					&& service.Log("ActivityLogs").Contains("Microsoft Exchange Integration Initializing")), service.ExceptionLog);
				site.Start();
				string page, answer;
				Assert.Equal(HttpStatusCode.OK, site.Get("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", out page));
				Assert.Equal(HttpStatusCode.Found, site.Post("/SecurityLogin.aspx?ReturnUrl=%2fAdministrationDetails.aspx", page, "_txtUsername=alice&_txtPassword=Secret1&_txtDomain=corp&_btnLogin=Login", out answer));

				Assert.Equal(HttpStatusCode.OK, site.Get(PellaLor.Common.Security.Cryptography.EncryptUrl("/PellaLor.axd?PellaLor=DialogViewLogPage") + "&logdate=" + DateTime.Today.ToString("yyyyMMdd") + "&logtype=0", out page));
				// the engine's start and the connector's, each line with its kind and status as the log names them
				Assert.Contains("<td>adStartup</td><td>Information</td><td align=\"left\">PellaLor engine starting</td>", page);
				Assert.Contains("<td>adStartup</td><td>OK</td><td align=\"left\">PellaLor engine started</td>", page);
				Assert.Contains("<td>adUnspecified</td><td>Information</td><td align=\"left\">Microsoft Exchange Integration Initializing</td>", page);
			}
		}

		/// <summary>
		/// The SEM toolbar's settings of the filter page (FilterToolbar), changed by a signed-in administrator through the
		/// site, reach the service: its user group's configuration in the database holds the new message, and the logo
		/// uploaded through the page's dialog (PellaLor.axd), which hands its result back to the page, its image file, though
		/// another administrator opens the page meanwhile.
		/// </summary>
		[Fact]
		public void AToolbarSettingChangedThroughTheSiteReachesTheService()
		{
			string alice = LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret1\n\n");
			string bob = LdapServer.User(new Guid("62626262-6363-6464-6565-666667676868"), "bob", "Bob", "Jones", "bob@corp.test")
				.Replace("\n\n", "\nuserPassword: Secret2\n\n");
			using (LdapServer directory = new LdapServer(alice + bob))
			using (EnterpriseInstallation service = new EnterpriseInstallation(directory.Server))
			using (EnterpriseSiteInstallation site = new EnterpriseSiteInstallation())
			{
				int enginePort = TestEnvironment.FreePort();
				site.ConnectToService(service.Root, enginePort);
				service.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(enginePort)), service.ExceptionLog);
				// the installation's folder of the user groups' toolbar images
				Directory.CreateDirectory(Path.Combine(service.Root, "Images/Toolbar"));
				site.Start();
				string page, answer;
				Assert.Equal(HttpStatusCode.OK, site.Get("/SecurityLogin.aspx?ReturnUrl=%2fFilterToolbar.aspx", out page));
				Assert.Equal(HttpStatusCode.Found, site.Post("/SecurityLogin.aspx?ReturnUrl=%2fFilterToolbar.aspx", page, "_txtUsername=alice&_txtPassword=Secret1&_txtDomain=corp&_btnLogin=Login", out answer));

				Assert.Equal(HttpStatusCode.OK, site.Get("/FilterToolbar.aspx", out page));
				// the page opens the logo's upload dialog through PellaLor.axd, its address encrypted (the handler factory is registered)
				Assert.Contains("PellaLor_DialogWindow_Open('/PellaLor.axd?enc=", page);
				// the upload dialog opens through PellaLor.axd; its Save takes the image and closes the dialog with the result OK,
				// which the page posts back to its dialog box
				System.Text.RegularExpressions.Match open = System.Text.RegularExpressions.Regex.Match(page, "PellaLor_DialogWindow_Open\\('([^']*)','([^']*)'");
				string dialog = System.Net.WebUtility.HtmlDecode(open.Groups[1].Value), dialogPage;
				Assert.Equal(HttpStatusCode.OK, site.Get(dialog, out dialogPage));
				Assert.Contains("_btnUploadFile", dialogPage);
				// a JPEG, sent with the content type browsers give it, is taken as well
				byte[] jpeg;
				using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
				using (MemoryStream stream = new MemoryStream())
				{
					bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
					jpeg = stream.ToArray();
				}
				Assert.Equal(HttpStatusCode.OK, site.PostFile(dialog, dialogPage, "_btnSave", "_btnUploadFile", "image/jpeg", jpeg, out answer));
				Assert.Contains("PellaLor_DialogWindow_Close('OK')", answer);
				byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
				Assert.Equal(HttpStatusCode.OK, site.PostFile(dialog, dialogPage, "_btnSave", "_btnUploadFile", "image/png", png, out answer));
				Assert.Contains("PellaLor_DialogWindow_Close('OK')", answer);
				// another administrator, in a browser of his own, opens the page before the upload is saved
				CookieContainer alices = site.Cookies;
				site.Cookies = new CookieContainer();
				string other;
				Assert.Equal(HttpStatusCode.OK, site.Get("/SecurityLogin.aspx?ReturnUrl=%2fFilterToolbar.aspx", out other));
				Assert.Equal(HttpStatusCode.Found, site.Post("/SecurityLogin.aspx?ReturnUrl=%2fFilterToolbar.aspx", other, "_txtUsername=bob&_txtPassword=Secret2&_txtDomain=corp&_btnLogin=Login", out other));
				Assert.Equal(HttpStatusCode.OK, site.Get("/FilterToolbar.aspx", out other));
				site.Cookies = alices;
				Assert.Equal(HttpStatusCode.OK, site.Post("/FilterToolbar.aspx", page, "__EVENTTARGET=" + Uri.EscapeDataString(open.Groups[2].Value) + "&__EVENTARGUMENT=OK", out page));
				string content = Uri.EscapeDataString("SFContainer$Master$MasterContent$");
				Assert.Equal(HttpStatusCode.OK, site.Post("/FilterToolbar.aspx", page, "__EVENTTARGET=" + content + "_btnSEMToolbarSaveSettings&__EVENTARGUMENT=" +
					"&" + content + "_txtSEMToolbarLogoUrl=&" + content + "_txtSEMToolbarMessage=Report+spam+with+the+toolbar&" + content + "_txtSEMToolbarMessageUrl=", out answer));
				Assert.Contains("Report spam with the toolbar", answer);

				using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(service.Root, "db/SQLite/sem.dat") + ";Version=3;"))
				{
					connection.Open();
					using (SQLiteCommand command = new SQLiteCommand("SELECT value FROM Configuration WHERE name='toolbarmsg'", connection))
						Assert.Equal("Report spam with the toolbar", Convert.ToString(command.ExecuteScalar()));
				}
				// the uploaded image reached the service: its file for the user group in the installation's toolbar images
				Assert.True(File.Exists(Path.Combine(service.Root, "Images/Toolbar/-1.bmp")));
			}
		}
	}
}
