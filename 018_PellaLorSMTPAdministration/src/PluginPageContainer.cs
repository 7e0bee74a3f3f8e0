/*
 * Hosts a plugin-supplied page control inside the standard administration page shell.
 * CreateChildControls asks PluginPageControlHttpHandler for the control. When one is returned, it
 * copies the page's language, security type and usergroup onto it, gives it the administration
 * factory as its remoting handle and adds it to the placeholder. SFPage_Load forces that creation
 * and redirects to the site root on a first request that has no control; otherwise it marks the
 * control for initialization and passes on the current user's ID unless that user is the solution
 * administrator. OnPreRender sends the browser to the login page whenever the control is missing
 * or reports that it requires authentication.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.ModalDialog;

using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration
{
    /// <summary>
    /// Generic page which allows plugins to place their GUI just by 
    /// creating and linking their page aspx with it.
    /// </summary>
    public class PluginPageContainer : SMTPBasePage, ISMTPTextSection
    {
        #region Constants

        private const int HELPID = 0;

        #endregion

        #region Text

        private const string TEXT_SECTION = "SMTPPluginPageContainer";

        private const int TextIDPageTitle = 0;
        private const int TextIDPageDescription = 1;

        private static readonly string[] TEXT = new string[] {
			"Plugin",
			"Generic page which serves as a container for arbitrary plugins"
		};

        #endregion

        #region Controls

        protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;
        protected System.Web.UI.Control _plcPluginPageControl;

        #endregion

        #region Data members

        /// <summary>
        /// Fixed page identity returned by PageGUID.
        /// </summary>
        static readonly Guid _pageGUID = new Guid("{E97161D7-C9A1-43bd-9D0A-C33E729C24B6}");

        /// <summary>
        /// Set in CreateChildControls; it stays null when the handler returns no control, and every
        /// later step checks for that.
        /// </summary>
        private PluginPageControl _pluginPageCtrl;

        #endregion

        #region Accessors

        public override System.Guid PageGUID
        {
            get { return _pageGUID; }
        }

        #endregion

        #region Methods

        public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
        {
            pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
            pageDescription = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]);
        }

        protected override void GetTextResources(out string textSection, out string[] textList)
        {
            textSection = TEXT_SECTION;
            textList = TEXT;
        }

        protected override PageAccessListEnum PageAccessList
        {
            get { return PageAccessListEnum.DefaultNPL; }
        }

        protected override int HelpID
        {
            get { return HELPID; }
        }

        #endregion

        #region Event handling

        protected override void SFPage_Load(object sender, System.EventArgs e)
        {
            CheckForBlockedInstallation = false;

            // Forces CreateChildControls to run now, so _pluginPageCtrl is set before it is tested
            // below.
            EnsureChildControls();

            if (!Page.IsPostBack)
            {
                if (_pluginPageCtrl == null)
                {
                    // The control could not be created
                    Page.Response.Buffer = true;
                    // Output is buffered before the redirect so its headers can still be written.
                    Page.Response.Redirect("/");
                }
                else
                {
                    // The control is marked for initialization only on the first request, not on
                    // postbacks.
                    _pluginPageCtrl.InitializePluginControl = true;

                    //
                    // If the current user is not a Solution Administrator then update
                    // the plugin UI so that it is aware of the current administrator.
                    //
                    Guid currentUserID = SMTPSecurityManager.GetUserUniqueID();
                    // The solution administrator's ID is never passed on, so for that account the
                    // control's CurrentUserID is left unset.
                    if (currentUserID != SMTPSecurityManager.SOLUTION_ADMINISTRATOR_GUID)
                    {
                        _pluginPageCtrl.CurrentUserID = currentUserID;
                    }
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _pluginPageCtrl = PluginPageControlHttpHandler.CreatePluginPageControl();
            if (_pluginPageCtrl != null)
            {
                _pluginPageCtrl.LanguageID = LanguageID;
                _pluginPageCtrl.SecurityType = SecurityType;
                _pluginPageCtrl.UsergroupID = UsergroupID;
                // The cast throws InvalidCastException if the current administration factory does
                // not implement IPluginRemoting.
                _pluginPageCtrl.ServerInteraction.RemotingHandle = (IPluginRemoting)SMTPAdministrationFactory.Current;
                _plcPluginPageControl.Controls.Add(_pluginPageCtrl);
            }
        }

        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            // Update the security type of the plugin control as well.
            if (_pluginPageCtrl != null)
            {
                // SecurityType is copied again after the base call, so the plugin sees the same
                // state the page now has.
                _pluginPageCtrl.SecurityType = SecurityType;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs on every request, postbacks included; the full current URL is URL-encoded so it
            // survives as the ReturnUrl query value.
            if (_pluginPageCtrl == null || _pluginPageCtrl.RequiresAuthentication)
            {
                Page.Response.Buffer = true;
                Page.Response.Redirect("SecureLogin.aspx?ReturnUrl=" + Functions.UrlEncode(Page.Request.Url.ToString()));
            }

            base.OnPreRender(e);
        }

        #endregion
    }
}
