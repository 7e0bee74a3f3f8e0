/*
 * Shows a modal dialog describing an available update for one product module and lets an
 * administrator start it. ProductUpdateGUID, kept in view state, selects the update setting from
 * the cached update manager settings. BuildPage lays out the module name, description, a
 * multi-line text box and a hidden restart warning, and OnInitializeDialog fills them after asking
 * the server whether an update exists. Install starts the update through the client administration
 * factory, marking critical updates as in progress, and redirects to the update progress handler;
 * Cancel just closes.
 */
using System;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Update;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogUpdateEngine : SecureModalDialog
    {
        #region CONSTANTS
        /// <summary>
        /// Fixed size for the dialog; nothing in this class changes it later.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 400;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        #endregion

        #region VIEWSTATE KEYSTRINGS
        /// <summary>
        /// View state key under which ProductUpdateGUID is stored.
        /// </summary>
        private const string VIEWSTATE_PRODUCT_UPDATE_GUID = "PUG";
        #endregion

        #region DYNAMIC CONTROLS
        private System.Web.UI.WebControls.Literal _litUpdateModuleFullName = null;
        private System.Web.UI.WebControls.Literal _litUpdateModuleDescription = null;
        private System.Web.UI.WebControls.TextBox _txtUpdateDescription = null;
        private ExImageButton _btnInstallUpdate = null;
        private ExImageButton _btnCancel = null;
        private System.Web.UI.WebControls.Literal _litUpdateWillRequireRestart = null;
        #endregion

        #region CONSTRUCTORS AND DESTRUCTORS
        public ModalDialogUpdateEngine() : base()
        {
            this.Width = System.Web.UI.WebControls.Unit.Pixel(ModalDialogUpdateEngine.DEFAULT_WIDTH_IN_PIXELS);
            this.Height = System.Web.UI.WebControls.Unit.Pixel(ModalDialogUpdateEngine.DEFAULT_HEIGHT_IN_PIXELS);
        }
        #endregion

        #region PRODUCT UPDATE GUID
        public Guid ProductUpdateGUID
        {
            get
            {
                // Stored as a 16-byte array; when nothing is stored the result is Guid.Empty,
                // which OnInitializeDialog treats as nothing to show. There is no query string
                // fallback, so the caller must set it.
                byte[] productGUID = this.ViewState[ModalDialogUpdateEngine.VIEWSTATE_PRODUCT_UPDATE_GUID] as byte[];
                if (productGUID == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(productGUID);
                }
            }
            set
            {
                this.ViewState[ModalDialogUpdateEngine.VIEWSTATE_PRODUCT_UPDATE_GUID] = value.ToByteArray();
            }
        }
        #endregion

        #region BUILD FUNCTION
        protected override void BuildPage()
        {
            this.Title = PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(this.LanguageID, 10);
            // Receives either the server's update description or the up-to-date text from
            // OnInitializeDialog.
            this._txtUpdateDescription = new System.Web.UI.WebControls.TextBox();
            this._txtUpdateDescription.ID = "_txtUpdateDescription";
            this._txtUpdateDescription.TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine;
            this._txtUpdateDescription.Width = System.Web.UI.WebControls.Unit.Percentage(95d);
            this._txtUpdateDescription.Height = System.Web.UI.WebControls.Unit.Pixel(100);

            this._litUpdateModuleDescription = new System.Web.UI.WebControls.Literal();
            this._litUpdateModuleDescription.ID = "_litUpdateModuleDescription";
            this._litUpdateModuleFullName = new System.Web.UI.WebControls.Literal();
            this._litUpdateModuleFullName.ID = "_litUpdateModuleFullName";
            this._litUpdateWillRequireRestart = new System.Web.UI.WebControls.Literal();
            this._litUpdateWillRequireRestart.ID = "_litUpdateWillRequireRestart";
            // Hidden until OnInitializeDialog finds an available critical update.
            this._litUpdateWillRequireRestart.Visible = false;

            this._btnInstallUpdate = new ExImageButton();
            this._btnInstallUpdate.ID = "_btnInstallUpdate";
            this._btnInstallUpdate.Text = PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(this.LanguageID, 13);  // Install Update
            this._btnInstallUpdate.Click += new EventHandler(this._btnInstallUpdate_Click);

            this._btnCancel = new ExImageButton();
            this._btnCancel.ID = "_btnCancel";
            this._btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel);    // Cancel label
            this._btnCancel.Click += new EventHandler(this._btnCancel_Click);

            // Title is set at the top of this method because its text is copied into the header
            // markup here.
            this.Controls.Add(new System.Web.UI.LiteralControl(
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">"
                + this.Title
                + "</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr><tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td style=\"font-weight:bold;\">"));
            this.Controls.Add(this._litUpdateModuleFullName);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td style=\"padding-top:5px;padding-bottom:15px;\">"));
            this.Controls.Add(this._litUpdateModuleDescription);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td>"));
            this.Controls.Add(this._txtUpdateDescription);
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(this._litUpdateWillRequireRestart);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr></table></td></tr>"));
            this.RightBottomCell.Controls.Add(this._btnInstallUpdate);
            this.RightBottomCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(this._btnCancel);
            this.Controls.Add(new System.Web.UI.LiteralControl("</table>"));
        }
        #endregion

        #region EVENT HANDLERS
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void _btnInstallUpdate_Click(object sender, EventArgs e)
        {
            // The setting is looked up again at click time; if it is gone, the dialog simply
            // closes.
            PellaLor.Common.Update.ProductUpdateSetting productUpdateSetting = EnterpriseCacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(this.ProductUpdateGUID);
            if (productUpdateSetting != null)
            {
                // Both buttons are disabled before the update starts.
                this._btnCancel.Enabled = false;
                this._btnInstallUpdate.Enabled = false;

                // Only critical updates set the in-progress flag on the cache manager.
                if (productUpdateSetting.UpdateType == ProductUpdateTypeEnum.Critical)
                {
                    EnterpriseCacheManager.IsUpdateInProgress = true;
                }

                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.InitiateUpdate(this.ProductUpdateGUID, true);
                // Buffering keeps output unsent, so the redirect can still set its headers;
                // passing true ends the response, so nothing after the redirect runs.
                this.Page.Response.Buffer = true;
                this.Page.Response.Redirect("PellaLor.axd?sfh=UpdateInProgressHttpHandler", true);
            }
            else
            {
                this.Close();
            }
        }
        #endregion

        #region SET ADMIN STATE
        /// <summary>
        /// Install follows the administration right while Cancel stays enabled; this dereferences
        /// _btnInstallUpdate, so BuildPage must have run first.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            this._btnInstallUpdate.Enabled = adminAllowed;
        }
        #endregion

        #region ON INITIALIZE FUNCTION
        protected override void OnInitializeDialog()
        {
            // Fills the dialog once on initialization; with an empty GUID or an unknown setting
            // the controls keep their empty text.
            Guid productUpdateGUID = this.ProductUpdateGUID;
            if (productUpdateGUID != Guid.Empty)
            {
                PellaLor.Common.Update.ProductUpdateSetting productUpdateSetting = EnterpriseCacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(productUpdateGUID);
                if (productUpdateSetting != null)
                {
                    this._litUpdateModuleFullName.Text = productUpdateSetting.GetModuleFullName(this.LanguageID);
                    this._litUpdateModuleDescription.Text = productUpdateSetting.GetModuleDescription(this.LanguageID);

                    bool isUpdateAvailable;
                    string updateDescription;
                    // The server reports whether an update is available and, if so, its
                    // description in the dialog's language.
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CheckForUpdate(productUpdateGUID, this.LanguageID, out isUpdateAvailable, out updateDescription);
                    if (isUpdateAvailable)
                    {
                        this._txtUpdateDescription.Text = updateDescription;

                        // The red restart warning is shown only for critical updates.
                        if (productUpdateSetting.UpdateType == ProductUpdateTypeEnum.Critical)
                        {
                            this._litUpdateWillRequireRestart.Text = "<font color=\"#ff0000\">" + PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(this.LanguageID, 15) + "</font>";
                            this._litUpdateWillRequireRestart.Visible = true;
                        }
                    }
                    else
                    {
                        // When no update is available, the up-to-date text replaces the
                        // description and Install is disabled.
                        this._txtUpdateDescription.Text = PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(this.LanguageID, 14);   // The module is up to date
                        this._btnInstallUpdate.Enabled = false;
                    }

                    // The setting is disposed once its texts are read; the click handler fetches
                    // it again instead of keeping this instance.
                    productUpdateSetting.Dispose();
                    productUpdateSetting = null;
                }
            }
        }
        #endregion
    }
}
