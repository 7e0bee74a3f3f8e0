/*
 * Shows one product update, identified by ProductUpdateGUID kept in ViewState, as a modal dialog
 * with Install and Close buttons. BuildPage creates the controls and lays them out.
 * OnInitializeDialog and SetPageAdministrationState both write to those controls, so they depend
 * on BuildPage having run first. OnInitializeDialog fills the texts from the cached update
 * settings and from CheckForUpdate, and disables Install when nothing is available. Clicking
 * Install looks the setting up again, flags restart-type updates as in progress, starts the update
 * and redirects to the progress handler.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Update;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{    
    //=====================================================================
    public sealed class ModalDialogUpdateEngine :
		SecureModalDialog
	{
        //-------------------------------------------------------------
        private const int DEFAULT_WIDTH_IN_PIXELS = 400;
        /// <summary>
        /// The default size is 400 × 300 pixels, set in the constructor.
        /// </summary>
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        /// <summary>
        /// ViewState key under which the update's GUID is kept as a 16-byte array.
        /// </summary>
        private const string VIEWSTATE_PRODUCT_UPDATE_GUID = "PUG";

        //-------------------------------------------------------------
        private Literal _litUpdateModuleFullName;
        private Literal _litUpdateModuleDescription;
        private Literal _litUpdateWillRequireRestart;
        private TextBox _txtUpdateDescription;
        private ExImageButton _btnInstallUpdate;
        private ExImageButton _btnCancel;

        //-------------------------------------------------------------
        public ModalDialogUpdateEngine()
        {
            // Applied at construction, so a size set by the page afterwards replaces these
            // defaults.
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        //-------------------------------------------------------------
        public Guid ProductUpdateGUID
        {
            // An unset key yields Guid.Empty, which OnInitializeDialog treats as "no update
            // chosen".
            get { byte[] guid = ViewState[VIEWSTATE_PRODUCT_UPDATE_GUID] as byte[];
                  if(guid == null) return Guid.Empty;
                  	return new Guid(guid); }
            set { ViewState[VIEWSTATE_PRODUCT_UPDATE_GUID] = value.ToByteArray(); }
        }

        //-------------------------------------------------------------
        protected override void BuildPage()
        {
            // Title must be set here, before the header markup below, because that string copies
            // its current value.
            Title = AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDUpdateAvailable);

            _txtUpdateDescription = new TextBox();
            _txtUpdateDescription.ID = "_txtUpdateDescription";
            _txtUpdateDescription.TextMode = TextBoxMode.MultiLine;
            _txtUpdateDescription.Width = Unit.Percentage(95.0);
            _txtUpdateDescription.Height = Unit.Pixel(100);

            _litUpdateModuleDescription = new Literal();
            _litUpdateModuleDescription.ID = "_litUpdateModuleDescription";

            _litUpdateModuleFullName = new Literal();
            _litUpdateModuleFullName.ID = "_litUpdateModuleFullName";

            _litUpdateWillRequireRestart = new Literal();
            _litUpdateWillRequireRestart.ID = "_litUpdateWillRequireRestart";
            // Hidden until OnInitializeDialog finds an available update of the restart-requiring
            // type.
            _litUpdateWillRequireRestart.Visible = false;
            
            _btnInstallUpdate = new ExImageButton();
            _btnInstallUpdate.ID = "_btnInstallUpdate";
            _btnInstallUpdate.Text = AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDInstall);
            _btnInstallUpdate.Click += new EventHandler(_btnInstallUpdate_Click);
            
            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.TextIDClose);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            // The HTML is split across literal controls, so the order of the Controls.Add calls is
            // the order of the output. This literal opens the outer table, the header row and the
            // inner table, and the later literals close them.
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"
                + "<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"
                + "<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"
                + "<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"
                + "<tr><td style=\"font-weight:bold;\">"));
            Controls.Add(_litUpdateModuleFullName);
            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding-top:5px;padding-bottom:15px;\">"));
            Controls.Add(_litUpdateModuleDescription);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(_txtUpdateDescription);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(_litUpdateWillRequireRestart);
            Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));
            // The buttons go into the base dialog's RightBottomCell, not into the table built
            // here.
            RightBottomCell.Controls.Add(_btnInstallUpdate);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);
            // Closes the outer table opened by the first literal.
            Controls.Add(new LiteralControl("</table>"));
            
        }

        //-------------------------------------------------------------
        private void _btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        //-------------------------------------------------------------
        private void _btnInstallUpdate_Click(object sender, System.EventArgs e)
        {
            // The setting is fetched again because the one read in OnInitializeDialog was
            // disposed. If the GUID is unknown or empty, the dialog just closes.
            ProductUpdateSetting pus = CacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(ProductUpdateGUID);
            if(pus != null)
            {
                // Both buttons are disabled before the update starts.
                _btnCancel.Enabled = false;
                _btnInstallUpdate.Enabled = false;

                if(pus.UpdateType == ProductUpdateTypeEnum.RequireRestart)
                {
                    // Only restart-requiring updates set the shared in-progress flag; other update
                    // types leave it untouched.
                    CacheManager.IsUpdateInProgress = true;
                }

                SMTPAdministrationFactory.Current.InitiateUpdate(ProductUpdateGUID, true);
                // Buffering holds back page output so the redirect can still be sent. Passing true
                // to Redirect ends the request, so nothing after this line runs.
                Page.Response.Buffer = true;
                Page.Response.Redirect("PellaLor.axd?sfh=UpdateInProgressHttpHandler", true);
            }
            else
            {
                Close();
            }
        }

        //-------------------------------------------------------------
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            // Install follows the administration permission; OnInitializeDialog may still disable
            // it when no update content exists.
            _btnInstallUpdate.Enabled = adminAllowed;
        }

        //-------------------------------------------------------------
        protected override void OnInitializeDialog()
        {
            // With Guid.Empty the dialog keeps its empty literals and an enabled Install button.
            Guid productGuid = ProductUpdateGUID;
            if(productGuid != Guid.Empty)
            {
                ProductUpdateSetting pus = CacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(productGuid);
                if(pus != null)
                {
                    _litUpdateModuleFullName.Text = pus.GetModuleFullName(LanguageID);
                    _litUpdateModuleDescription.Text = pus.GetModuleDescription(LanguageID);

                    bool updateAvailable;
                    string updateDescription;
                    // Availability and the description come back through the out parameters.
                    SMTPAdministrationFactory.Current.CheckForUpdate(productGuid, LanguageID, out updateAvailable, out updateDescription);

                    if(updateAvailable)
                    {
                        _txtUpdateDescription.Text = updateDescription;
                        if(pus.UpdateType == ProductUpdateTypeEnum.RequireRestart)
                        {
                            // The warning text is wrapped in a red font tag and shown below the
                            // description box.
                            _litUpdateWillRequireRestart.Text = "<font color=\"#ff0000\">" + AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDWarningUpdateRequireRestart) + "</font>";
                            _litUpdateWillRequireRestart.Visible = true;
                        }
                    }
                    else
                    {
                        // With no update available, a stock message replaces the description and
                        // Install is disabled.
                        _txtUpdateDescription.Text = AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDNoUpdateContent);
                        _btnInstallUpdate.Enabled = false;
                    }
                    // Disposed once its module name, description and type have been read; nothing
                    // later in this method uses it.
                    pus.Dispose();
                    pus = null;
                }
            }
        }
    }
}
