/*
 * Writes one flag-image link for each available language ID, then a spacer image, then any child
 * controls.
 */
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class LanguageHeaderCtrl : System.Web.UI.Control 
	{
		protected override void Render(HtmlTextWriter writer) 
		{
			foreach (int i in PellaLor.Enterprise.Web.Text.TextResourceBase.AVAILABLE_LANGUAGES)
			{
					// AbsolutePath carries no query string, so for ID 2 on /admin/x.aspx the link
					// is /admin/x.aspx?langid=2 with image images/lang/2.gif.
					writer.WriteLine("<a href=\"" + System.Web.HttpContext.Current.Request.Url.AbsolutePath + "?langid=" + i + "\"><img src=\"images/lang/" + i + ".gif\" border=\"0\" hspace=\"2\" vspace=\"2\"></a>");
			}
			
			writer.WriteLine("<img src=\"images/tdot.gif\" width=\"10\" border=\"0\"/>");
			
			base.Render (writer);
		}

	}
}
