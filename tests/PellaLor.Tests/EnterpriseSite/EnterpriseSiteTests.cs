using System.Net;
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
	}
}
