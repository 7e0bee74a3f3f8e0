/*
 * Concrete header that preloads the site's own scripts, stylesheets and a startup block, then adds
 * an RSS link to the base output and, for signed-in forms users, an automatic logout refresh. Each
 * resource URL is built by ResourceExtractionHttpHandler from an embedded resource name in
 * ResourceInfo.ResourceAssembly. Scripts are added in the constructor with jQuery before the
 * plugins and site scripts, and the base writes external scripts in that same order.
 */
#region Using directives

using System.Web;
using System.Web.UI;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Platform;
using PellaLor.Common.Resources;

#endregion

namespace PellaLor.Common.Web.Controls
{
	public sealed class HeaderCtrl : BaseHeaderCtrl
	{
		#region Constructors

		private const bool _rss = true;
		/// <summary>
		/// Read once per instance; a null value suppresses the RSS link.
		/// </summary>
		private readonly string _rssUrl = WhitelabelConfiguration.LatestNewsRSSUrl;

		public HeaderCtrl()
		{
			AddJavaScriptSource("JSJQuery", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery-1.11.1.min.js", "text/javascript", ResourceInfo.ResourceAssembly));

			AddJavaScriptSource("JSJQueryPluginBGIFrame", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.bgiframe.pack.js", "text/javascript", ResourceInfo.ResourceAssembly));

			AddJavaScriptSource("JSJQueryPluginAutoComplete", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.autocomplete.js", "text/javascript", ResourceInfo.ResourceAssembly));

			AddJavaScriptSource("JSPellaLor", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.PellaLor.js", "text/javascript", ResourceInfo.ResourceAssembly));
			AddJavaScriptSource("JSCrypt", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.crypt.js", "text/javascript", ResourceInfo.ResourceAssembly));

			AddCssSource("CSSPellaLor", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.CSS.PellaLor.Common.css", "text/css", ResourceInfo.ResourceAssembly));
			AddCssSource("PellaLor.Common.Resources.Web.Scripts.CSS.jQuery.plugin.css", ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.CSS.jQuery.plugin.css", "text/css", ResourceInfo.ResourceAssembly));

			// Runs on document ready; it takes the default int.MinValue index, so it sorts ahead
			// of any indexed block.
			AddScriptBlock("COMMON_STARTUP_JS", 
				"jQuery(document).ready(function()"
				+ "{"
				+ "jQuery('input:text,input:password').each(SfCJSUi.disableTextBoxSubmit);"
				+ "jQuery.supersleight();"
				+ "});");
		}

		#endregion

		#region Methods (Functions)

		protected override void Render(HtmlTextWriter writer)
		{
			// Assigned before base.Render because the base writes the favicon links from this
			// property.
			FavIconUrl = Configuration.WebResourcesPath + "web/img/favicon.ico";

			base.Render(writer);

			// Written after the base output, so this link follows all scripts.
			if (_rssUrl != null)
			{
				writer.WriteLine("<link rel=\"alternate\" type=\"application/rss+xml\" title=\"" + EnvironmentEx.ProductName + " - Latest News\" href=\"" + ASPNetHelper.XHTML_UrlEncode(_rssUrl) + "\"></link>");
			}

			if (SecurePage.IsFormsLogin && HttpContext.Current.Request.IsAuthenticated)
			{
				// 60 * 10 = 600 seconds; a page that is not reloaded within that time navigates to
				// the logout URL.
				const int timeoutSeconds = 60 * 10; // ten min session timeout for forms authentication
				writer.WriteLine("<meta http-equiv=\"refresh\" content=\"" + timeoutSeconds + ";url=/SecureLogout.aspx?reason=1\"></meta>");
			}
		}

		#endregion
	}
}
