/*
 * Start page that moves the browser on with a client script rather than a server redirect. After
 * half a second the script shows a loading dialog. After one second it goes to the page named in
 * the redir query value, or to frontpage.aspx when that value is missing or not a local path. The
 * Load handler is wired in OnInit.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Platform;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration
{
	public class _Default : System.Web.UI.Page
	{
		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;

		private void Page_Load(object sender, EventArgs e)
		{
			// Register startup script
			if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "SFDefault_Redirect"))
			{
				string redirectPage = Page.Request.QueryString["redir"];

				if ( string.IsNullOrEmpty(redirectPage) || !IsLocalPage(redirectPage) )
				{
					redirectPage = "frontpage.aspx";
				}

				string encodedRedirectPage = HttpUtility.JavaScriptStringEncode(HttpUtility.JavaScriptStringEncode(redirectPage));

				string scriptBlock =
					"<script type=\"text/javascript\">\n" +
					"<!--\n" +
					"setTimeout(\"SfCJS.ToggleWaitDialog(true,'Loading...');\", 500);" +
					"setTimeout(\"SfCJS.RedirectPage('" + ASPNetHelper.GetPagePrefixSegment(Page) + encodedRedirectPage + "');\", 1000);\n" +
					"// -->\n" +
					"</script>";
				ASPNetHelper.RegisterClientScriptBlock(Page, "SFDefault_Redirect", scriptBlock);
			}
		}


		/// <summary>
		/// Accepts only relative paths. Control characters, a leading backslash, a leading // or
		/// /\, and a colon before the first /, ? or # all fail. So "config.aspx?t=a:b" passes,
		/// while "javascript:x" and "//host/x" do not.
		/// </summary>
		private static bool IsLocalPage(string page)
		{
			foreach (char c in page)
			{
				if (char.IsControl(c))
					return false;
			}
			string trimmed = page.Trim();
			if (trimmed.Length == 0 || trimmed[0] == '\\')
				return false;
			if (trimmed.Length > 1 && trimmed[0] == '/' && (trimmed[1] == '/' || trimmed[1] == '\\'))
				return false;
			int end = trimmed.IndexOfAny(new char[] { '/', '?', '#' });
			string firstSegment = end < 0 ? trimmed : trimmed.Substring(0, end);
			return firstSegment.IndexOf(':') < 0;
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		protected override void CreateChildControls()
		{
			_lblProductName.Text = EnvironmentEx.ProductName;
			base.CreateChildControls();
		}

		/// <summary>
		/// Label used to print the client product name (PellaLor Mail Gateway)
		/// </summary>
		protected Label _lblProductName;
	}
}
