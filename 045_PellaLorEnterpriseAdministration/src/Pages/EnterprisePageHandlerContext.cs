/*
 * Collects the output of one page request. HTML fragments and custom script are buffered through
 * the Append methods, then WriteContent emits them between the master page pieces. The page name
 * given to the base is derived from the first URL path segment.
 */
using System;
using System.Web;
using System.Text;


namespace PellaLor.Enterprise.Administration.Pages
{
	public sealed class EnterprisePageHandlerContext : EnterpriseRequestHandlerContext
	{
		private const int DEFAULT_HTML_CAPACITY = 4096;

		private readonly StringBuilder _html;
		private string _customJavaScript;

		internal EnterprisePageHandlerContext(HttpContext context)
			: base(DeterminePageName(context.Request), context)
		{
			// The initial capacity is 4096 characters, and the builder grows past it as needed.
			this._html = new StringBuilder(DEFAULT_HTML_CAPACITY);
			this._customJavaScript = null;
		}

		/// <summary>
		/// The field stays null until the first call, which is how WriteContent knows there is no
		/// custom script to write.
		/// </summary>
		public void AppendCustomJavaScript(string customJavaScript)
		{
			// Scripts are written in the order they were appended (the page's data, then the news
			// ticker check of the page manager).
			this._customJavaScript = this._customJavaScript == null ? customJavaScript : this._customJavaScript + customJavaScript;
		}

		public void AppendHtml(string html)
		{
			this._html.Append(html);
		}

		/// <summary>
		/// Uri.Segments keeps trailing slashes: for /usergroups/edit the segments are /,
		/// usergroups/ and edit, giving the name usergroups. The bare root / gives home, and any
		/// other shape gives null.
		/// </summary>
		private static string DeterminePageName(HttpRequest request)
		{
			string[] segments = request.Url.Segments;

			if (segments.Length >= 2 && segments[0] == "/")
			{
				return segments[1].Replace("/", string.Empty).ToLowerInvariant();
			}

			if (segments.Length == 1 && segments[0] == "/")
			{
				return "home";
			}

			return null;
		}

		/// <summary>
		/// Output order is fixed: script prefix, custom script if any, script postfix, menu HTML,
		/// menu postfix, the buffered page HTML, then the closing postfix. The menu HTML is built
		/// at this point from this context. HTML appended after this call is never written.
		/// </summary>
		internal void WriteContent(string masterPageCustomJavaScriptPrefix, string masterPageCustomJavaScriptPostFix, string masterPageMenuPostfix, string masterPagePostfix)
		{
			this.WriteContent(masterPageCustomJavaScriptPrefix);

			if (this._customJavaScript != null)
			{
				this.WriteContent(this._customJavaScript);
			}

			this.WriteContent(masterPageCustomJavaScriptPostFix);
			this.WriteContent(WebMethods.Menu.EnterpriseMenuWebMethodHandler.GetMenuHtml(this));
			this.WriteContent(masterPageMenuPostfix);
			this.WriteContent(this._html.ToString());
			this.WriteContent(masterPagePostfix);
		}
	}
}
