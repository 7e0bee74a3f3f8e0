/*
 * A hyperlink whose client-side click first shows a wait dialog for its own client ID, then calls
 * RedirectToMenu with the write-only Url and the current session ID. It also stores a session
 * value while rendering.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class MenuLinkCtrl : HyperLink 
	{
		protected string _url = null;
		public string Url
		{
			set	{ _url = value;}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			Page.Session["test"] = "test";
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "javascript:OnButtonClickWaitDialog('" + this.ClientID + "');javascript:RedirectToMenu('" + _url + "','" + ASPNetHelper.SessionID + "');");

			base.AddAttributesToRender(writer);
		}


	}
}
