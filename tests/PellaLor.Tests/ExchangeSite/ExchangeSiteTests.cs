using System.Net;
using PellaLor.Tests.Exchange;
using PellaLor.Tests.MailGateway;
using Xunit;

namespace PellaLor.Tests.ExchangeSite
{
	/// <summary>
	/// The Exchange edition's site (010 on 045's console, its web.config and Global.asax) served by the product's web server
	/// (`SFService.exe Launch SFW3C.dll`) from an installation of the edition (see <see cref="ExchangeInstallation"/>).
	/// </summary>
	[Collection("Process state")]
	public class ExchangeSiteTests
	{
		static ExchangeSiteTests()
		{
			// the edition's assemblies lie in bin/Exchange, where the service's tests find them
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ExchangeServiceTests).TypeHandle);
		}

		/// <summary>
		/// The site's URL rewrite module (ExchangeUrlRewrite) bootstraps the console with the edition's texts, pages and
		/// plug-in dialogs, and its login page is the edition's; a page that needs a signed-in user sends the browser to it.
		/// </summary>
		[Fact]
		public void TheSiteStartsAndServesTheEditionsLoginPage()
		{
			using (ExchangeInstallation installation = new ExchangeInstallation("127.0.0.1:1", false))
			{
				installation.StartSite();
				SiteClient browser = new SiteClient(installation.SiteUrl, installation.WebPort);
				string login = browser.Get("/login");
				Assert.Contains("loginForm", login);
				Assert.Contains("Exchange", login);
				Assert.Equal(HttpStatusCode.Found, browser.Send("GET", "/home", null));
			}
		}
	}
}
