using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The server form of a master page: it posts back to the address the browser asked for (the raw URL, so a
    /// rewritten address stays as the user saw it) and writes no name attribute.
    /// </summary>
    public class NoBugForm : HtmlForm
    {
        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            writer.WriteAttribute("method", Method);
            writer.WriteAttribute("action", Page.Request.RawUrl, true);
            Attributes.Remove("action");
            Attributes.Render(writer);
            if (ID != null)
            {
                writer.WriteAttribute("id", ClientID);
            }
        }
    }
}
