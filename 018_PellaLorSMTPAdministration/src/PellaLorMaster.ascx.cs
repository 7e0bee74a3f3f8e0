using System;
using System.Text;
using System.Web;
using System.Web.UI;
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Ajax;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.SMTP.Administration.Controls;
using Content=PellaLor.Common.Web.Controls.Content;

namespace PellaLor.SMTP.Administration
{
    public class PellaLorMaster : UserControl
    {
        private const string CopyrightPellaLor = 
        "Copyright <a href=\"http://www.vendor.example\" target=\"_blank\">PellaLor ApS</a> 2004-|CURRENT_YEAR|<br/>All rights reserved";

        protected HeaderCtrl _headerCtrl;
        protected NoBugForm Nobugform1;
        protected LiteralControl _litLogo;
        protected LiteralControl _lblProductName;
        protected LiteralControl _lblVersion;
        protected LiteralControl _lblMasterUsername;
        protected LanguageHeaderCtrl lngHdrCtrl;
        protected GuideManager _guideManager;
        protected ParsingContainer _parseCntErr;
        protected MenuCtrl _menuCtrl;
        protected Region MasterContent;
        protected LiteralControl _lblCopyrightPellaLor;
        protected PopUpBoxManager _popUpManager;
        
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static string SolutionSpecificHeaderCSS;

        /// <summary>
        /// This is the default language until InitializeComponent picks one.
        /// </summary>
        protected int _langID = 2057;
        
        private void Page_Load(object sender, EventArgs e)
        {

            // InitializeComponent only attaches this handler after the same check passes, so this
            // test is a second guard.
            if (!WebPermission.HasAccessCode(WebPermission.AccessCodeEnum.General_BasicGeneralAccess))
            {
                return;
            }

            // The first argument is the registration key; the second is the full URL under the web
            // resources path.
            _headerCtrl.AddJavaScriptSource(
                "Web/Scripts/JavaScript/PellaLor.Solution.js",
                Configuration.WebResourcesPath + "Web/Scripts/JavaScript/PellaLor.Solution.js");

            _headerCtrl.AddCssSource(
                "Web/Scripts/CSS/PellaLor.Solution.css",
                Configuration.WebResourcesPath + "Web/Scripts/CSS/PellaLor.Solution.css");

            _headerCtrl.AddStyleSheetSection("SolutionSpecificHeader", SolutionSpecificHeaderCSS);

            // make sure the Javascript text array is initialized properly
            if (!ASPNetHelper.IsStartupScriptRegistered(
                Page,
                "InitializePellaLorJS"))
            {
                // Builds a JavaScript array holding one inner array of three strings: 'Please
                // wait', then the localized loading and error texts.
                var arString = new StringBuilder(256);

                arString.Append('[');
                arString.Append(
                    "['Please wait','" +
                    CommonPhrases.GetText(LanguageID, CommonPhrases.TextID.Loading) + "','" +
                    CommonPhrases.GetText(LanguageID, CommonPhrases.TextID.Error) +
                    "']");
                arString.Append(']');
                // On document ready, the client library is initialized with the loading text plus
                // "..." and the AJAX handler URL built from an empty string. The text array is
                // then added and SfCJSUi.submitInitialization is called, in that order.
                string jsInitPellaLor =
                    "<script type=\"text/javascript\">\n" +
                    "<!--\n" +
                    "jQuery(document).ready(function(){"+
                    "PellaLor.Common.JavaScript.Initialize" +
                    "('" + CommonPhrases.GetText(LanguageID, CommonPhrases.TextID.Loading) + "...','" + AjaxHttpHandler.BuildHandlerUrl("") + "');" +
                    "PellaLor.Common.JavaScript.AddTextResource(" + arString +
                    ");SfCJSUi.submitInitialization();});\n" +
                    "// -->\n" +
                    "</script>";

                // Registered under the key checked above, so the script is emitted at most once
                // per page even if several controls run this code.
                ASPNetHelper.RegisterStartupScript(Page, "InitializePellaLorJS", jsInitPellaLor);
                
            }
        }

        protected int LanguageID
        {
            get { return _langID; }
            set { _langID = value; }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the language is set and Load is hooked
        /// before the base initialization continues.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            if (!WebPermission.HasAccessCode(WebPermission.AccessCodeEnum.General_BasicGeneralAccess))
            {
                return;
            }

            object langIDString = HttpContext.Current.Request.QueryString["langid"];
            if (langIDString != null)
            {
                LanguageID = Convert.ToInt32(langIDString);
            }
            else
            {
                if (HttpContext.Current.Request.Cookies["SFLanguageID"] != null)
                {
                    LanguageID = Convert.ToInt32(HttpContext.Current.Request.Cookies["SFLanguageID"].Value);
                }
                else
                {
                    // fall back
                    LanguageID = SMTPSecurityManager.GetLanguageID();
                }
            }

            // set the menu information
            _menuCtrl.LanguageID = _langID;
            _menuCtrl.UserSecurityType = SMTPSecurityManager.GetUserSecurityType();

            // set the language header information
            lngHdrCtrl.LanguageID = _langID;

            Load += Page_Load;
        }

        /// <summary>
        /// Header texts are assigned before base.CreateChildControls runs.
        /// </summary>
        protected override void CreateChildControls() 
        {
            // set the header information
            _lblProductName.Text = EnvironmentEx.ProductName;
            // PrepareText processes the template first, then string.Format supplies the current
            // year as argument 0.
            _lblCopyrightPellaLor.Text = string.Format(
                TextResource.PrepareText(CopyrightPellaLor),
                DateTime.Now.Year);
            _lblVersion.Text = EnvironmentEx.ProductVersion;
            _litLogo.Text = "<img src=\"" + 
                Configuration.WebResourcesPath +
                    "Web/Images/PellaLorHeaderLogo.jpg\" alt=\"PellaLor\" class=\"HeaderLogo\"/>";

            base.CreateChildControls();
        }

        #region Static Members

        /// <summary>
        /// Runs once per application domain, before the type is first used. WebResourcesPath is
        /// read only here, so a later change to it does not reach this CSS.
        /// </summary>
        static PellaLorMaster()
        {
            // build the header CSS
            SolutionSpecificHeaderCSS =
                ".HeaderBackground"
                    + "{background-image:url('" + Configuration.WebResourcesPath + "Web/Images/HeaderBackground.jpg');height:114px;vertical-align:top;}"
                + ".HeaderLogo"
                    + "{float:left;margin:0px 25px;border-width:0px;border-style:none;}"
                + ".HeaderVersionTable"
                    + "{float:right;text-align:right;}"
                    + ".HeaderVersionTableBackground "
                    + "{background-image:url('" + Configuration.WebResourcesPath + "Web/Images/PellaLorHeaderCurves.jpg');height:81px;}";
        }
        #endregion

    }
}
