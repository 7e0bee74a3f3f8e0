using System;
using System.Web;
using System.Web.UI;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Writes the shared page head tags; each Output flag turns off one group of them.
	/// </summary>
	public class HeaderCtrl : Control 
	{
		private bool _javaScript = true;
		/// <summary>
		/// Gets or sets a value indicating whether OutputJavaScript.
		/// 指示 OutputJavaScript 的取值或設定值。
		/// </summary>
		public bool OutputJavaScript
		{
			get { return _javaScript; }
			set { _javaScript = value; }
		}

		private bool _css = true;
		/// <summary>
		/// Gets or sets a value indicating whether OutputCSS.
		/// 指示 OutputCSS 的取值或設定值。
		/// </summary>
		public bool OutputCSS
		{
			get { return _css; }
			set { _css = value; }
		}

		private bool _rss = true;
		/// <summary>
		/// Gets or sets a value indicating whether OutputRSS.
		/// 指示 OutputRSS 的取值或設定值。
		/// </summary>
		public bool OutputRSS
		{
			get { return _rss; }
			set { _rss = value; }
		}

		/// <summary>
		/// Read once per control instance; a value set through RSSUrl replaces it.
		/// </summary>
		private string _rssUrl = DataInterface.GetRSSUrl();
		/// <summary>
		/// Gets or sets the RSSUrl.
		/// </summary>
		public string RSSUrl
		{
			get { return _rssUrl; }
			set { _rssUrl = value; }
		}

		protected override void Render(HtmlTextWriter writer) 
		{
			// The version query string changes the script and style URLs after an upgrade, so
			// browsers fetch the new files instead of cached ones.
			string strVersion = "ver=" + PellaLor.Enterprise.Administration.DataFunctions.PellaLorVersion();

			writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html;charset=utf-8\"></meta>");

			if (_javaScript) 
			{
				writer.WriteLine("<script type=\"text/javascript\" src=\"JS/XPMenuPanel.js?" + strVersion + "\"></script>");
				writer.WriteLine("<script type=\"text/javascript\" src=\"JS/sem.js?" + strVersion + "\"></script>");
				writer.WriteLine("<script type=\"text/javascript\" src=\"JS/ajax.js?" + strVersion + "\"></script>");
				writer.WriteLine("<script type=\"text/javascript\" src=\"JS/crypt.js?" + strVersion + "\"></script>");

			}

			if (_css) 
			{
				writer.WriteLine("<link rel=\"stylesheet\" type=\"text/css\" href=\"CSS/XPClassic.css?" + strVersion + "\"></link>");
 			}

			if (_rss) 
			{
				writer.WriteLine("<link rel=\"alternate\" type=\"application/rss+xml\" title=\"PellaLor Exchange Module - Latest News\" href=\"" + _rssUrl + "\"></link>");
			}

			writer.WriteLine("<link rel=\"SHORTCUT ICON\" href=\"favicon.ico\"></link>");

			//refresh page in to obligt Login
			if (PellaLor.Enterprise.Web.Controls.SecurePage.IsFormsLogin)
			{
				// With forms login, the browser goes to the logout page with reason=1 once
				// LOGINTIMEOUT_SECONDS pass without a new page load.
				writer.WriteLine("<META HTTP-EQUIV=\"Refresh\" CONTENT=\"" + PellaLor.Enterprise.Web.Controls.SecurePage.LOGINTIMEOUT_SECONDS + ";URL=SecurityLogout.aspx?reason=1\"></META>");
			}

			// Child controls render after the head tags.
			base.Render (writer);
		}

	}
}
