/*
 * Places an empty menu container on the page and has the browser fill it in. The control adds the
 * menu data script URL to the master page's header control and registers a document-ready call
 * that builds the menu into this control's div. If the header control is not found, no script and
 * no div are added.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web.Controls.Menu
{
    public sealed class MenuCtrl : BaseControl
    {
        string _defaultMenuHide = string.Empty;
        SecurityTypeEnum _userSecurityType = SecurityTypeEnum.RegularUser;

        public string DefaultMenuHide
        {
            get { return _defaultMenuHide; }
            set { _defaultMenuHide = value; }
        }

        public SecurityTypeEnum UserSecurityType
        {
            get { return _userSecurityType; }
            set { _userSecurityType = value; }
        }

        protected override void CreateChildControls()
        {
            EnableViewState = false;			//Disable so we always build a fresh control
            base.CreateChildControls();

            // The script URL carries LanguageID and UserSecurityType, so each combination gets its
            // own cacheable response.
            HeaderCtrl headerCtrl = ASPNetHelper.GetControlOnMasterPage("_headerCtrl", this.Page) as HeaderCtrl;
            if (headerCtrl != null)
            {
                headerCtrl.AddJavaScriptSource("JSMenuData", MenuHttpHandler.BuildHandlerUrl(LanguageID, UserSecurityType));

                // The client-side BuildMenu gets this control's ClientID, which matches the div id
                // added below, and the web resources path.
                string script = "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){PellaLor.Common.JavaScript.Controls.Menu.BuildMenu('" + this.ClientID + "', '" + Configuration.WebResourcesPath + "web');});\n// -->\n</script>";

                ASPNetHelper.RegisterClientScriptBlock(
                    this.Page,
                    "SFJSMENU",
                    script);

                Controls.Add(new LiteralControl("<div id='" + this.ClientID + "'/>"));
            }
            ChildControlsCreated = true;
        }
    }
}
