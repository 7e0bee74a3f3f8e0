/*
 * Edits one product update's settings, chosen by a GUID held in view state as bytes. BuildPage
 * builds the controls only when that GUID is set. OnInitializeDialog fills the name, description,
 * schedule and radio buttons from the settings returned by CacheManager. Save copies the chosen
 * initiation type and schedule back, hands the settings to CacheManager and closes with
 * UPDATE_UPDATESETTINGS. A check button shows a nested update engine dialog for the same GUID, and
 * the save button is enabled only when administration is allowed.
 */
#region Using directives

using System;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Administration.Resources.Text;

#endregion

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Represents a client side modal dialog showing a window where the settings of a product update can be modified.
    /// </summary>
    public sealed class ModalDialogConfigureProductUpdate : PellaLor.Common.Web.Controls.SecureModalDialog
    {
        #region Constants

        /// <summary>
        /// Applied as the dialog size in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;

        /// <summary>
        /// The shared group name makes the three radio buttons mutually exclusive in the browser.
        /// </summary>
        private const string GROUPNAME_INSTANTIATE_TYPE = "RDBGRBINSTANTIATE";

        private const string VIEWSTATE_KEY_PRODUCT_UPDATE_GUID = "PUG";

        /// <summary>
        /// Result passed to Close after a successful save; cancel closes with no result.
        /// </summary>
        internal const string UPDATE_UPDATESETTINGS = "UPDATE_UPDATESETTINGS";

        #endregion Constants

        #region Local fields

        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancel;

        private TimeSelectionControl _timeCtrl;

        private RadioButton _rdbDisabled;
        private RadioButton _rdbManual;
        private RadioButton _rdbAutomatic;

        private Literal _litProductUpdateName;
        private Literal _litProductUpdateDescription;

        private ExImageButton _btnCheckForUpdate;

        /// <summary>
        /// Hidden whenever this dialog initializes and shown by the check-for-update button.
        /// </summary>
        private ModalDialogUpdateEngine _dlgUpdateEngine;

        #endregion Local fields

        #region Constructor

        /// <summary>
        /// Constructor of this type.
        /// </summary>
        public ModalDialogConfigureProductUpdate()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion Constructor

        #region Private properties

        /// <summary>
        /// Gets or sets the product update identifier of the product update to which the property are shown.
        /// </summary>
        internal Guid ProductUpdateGUID
        {
            get 
            {
                // The GUID is kept as its 16-byte array. A missing entry yields Guid.Empty, which
                // BuildPage and save treat as no update chosen.
                byte[] buf = ViewState[VIEWSTATE_KEY_PRODUCT_UPDATE_GUID] as byte[];
                if (buf == null)
                {
                    return Guid.Empty;
                }

                return new Guid(buf);
            }

            set
            {
                ViewState[VIEWSTATE_KEY_PRODUCT_UPDATE_GUID] = value.ToByteArray();
            }
        }

        #endregion Private properties

        #region Protected methods

        protected override void BuildPage()
        {
            // With no GUID, no controls are created, so every control field stays null and nothing
            // is rendered.
            if (ProductUpdateGUID == Guid.Empty)
            {
                return;
            }

            // The title is set before the header row because that row concatenates Title into its
            // markup.
            Title = AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDConfigureProductUpdate);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSave";
            _btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 0);
            _btnSaveChanges.Click += new EventHandler(this._btnSave_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 1);
            _btnCancel.Click += new EventHandler(this._btnCancel_Click);

            _timeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.Compact);
            _timeCtrl.ID = "_timeCtrl";
            _timeCtrl.LanguageID = LanguageID;

            _rdbDisabled = new RadioButton();
            _rdbDisabled.ID = "_rdbDisabled";
            // Each radio label is looked up from the initiation type it stands for.
            _rdbDisabled.Text = AdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.Disabled);
            _rdbDisabled.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _rdbManual = new RadioButton();
            _rdbManual.ID = "_rdbManually";
            _rdbManual.Text = AdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.Manual);
            _rdbManual.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _rdbAutomatic = new RadioButton();
            _rdbAutomatic.ID = "_rdbAutomatic";
            _rdbAutomatic.Text = AdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.Automatic);
            _rdbAutomatic.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _litProductUpdateName = new Literal();
            _litProductUpdateName.ID = "_litProductUpdateName";

            _litProductUpdateDescription = new Literal();
            _litProductUpdateDescription.ID = "_litProductUpdateDescription";

            _btnCheckForUpdate = new ExImageButton();
            _btnCheckForUpdate.ID = "_btnCheckForUpdate";
            _btnCheckForUpdate.Text = AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDCheckForUpdate);
            _btnCheckForUpdate.Click += new EventHandler(this._btnCheckForUpdate_Click);

            _dlgUpdateEngine = new ModalDialogUpdateEngine();
            _dlgUpdateEngine.ID = "_dlgUpdateEngine";

            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                "<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));

            Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

            Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(new LiteralControl("<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDProductUpdate) + ":</td><td style=\"width:99%;\">"));
            Controls.Add(_litProductUpdateName);
            Controls.Add(new LiteralControl("<br/><br/>"));
            Controls.Add(_litProductUpdateDescription);
            Controls.Add(new LiteralControl("<br/><br/><br/>"));
            Controls.Add(_btnCheckForUpdate);
            // The nested dialog sits in the same cell, right after the button that shows it.
            Controls.Add(_dlgUpdateEngine);
            Controls.Add(new LiteralControl("<br/><br/></td></tr>"));

            Controls.Add(new LiteralControl("<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDUpdateType) + ":</td><td style=\"width:99%;\">"));
            Controls.Add(_rdbAutomatic);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(_rdbManual);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(_rdbDisabled);
            Controls.Add(new LiteralControl("</td></tr>"));

            Controls.Add(new LiteralControl("<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDUpdateSchedule) + ":</td><td style=\"width:99%;\">&nbsp;</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td colspan=\"2\">"));
            Controls.Add(_timeCtrl);
            Controls.Add(new LiteralControl("</td></tr>"));

            Controls.Add(new LiteralControl("</table></td></tr>"));

            RightBottomCell.Controls.Add(_btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

            // This closes the outer table in Controls; the buttons above were placed in
            // RightBottomCell instead.
            Controls.Add(new LiteralControl("</table>"));

            // Called once the controls exist, because the bool override below sets
            // _btnSaveChanges.
            SetPageAdministrationState();
        }

        /// <summary>
        /// Shows the update engine dialog.
        /// </summary>
        private void _btnCheckForUpdate_Click(object sender, EventArgs e)
        {
            // The nested dialog gets the same update GUID, security type and language.
            // InitializeDialog set to true asks it to start fresh when it becomes visible.
            _dlgUpdateEngine.ProductUpdateGUID = ProductUpdateGUID;
            _dlgUpdateEngine.SecurityType = SecurityType;
            _dlgUpdateEngine.LanguageID = LanguageID;
            _dlgUpdateEngine.InitializeDialog = true;
            _dlgUpdateEngine.Visible = true;
        }

        protected override void OnInitializeDialog()
        {
            base.OnInitializeDialog();

            // Opening this dialog always starts with the nested update dialog hidden.
            _dlgUpdateEngine.Visible = false;

            // If there are no settings, or no setting for this GUID, the controls keep the values
            // they already have.
            PellaLor.Common.Update.UpdateManagerService.UpdateSettings settings = CacheManager.GetUpdateManagerSettings(true);
            if (settings == null)
            {
                return;
            }

            ProductUpdateSetting setting = settings.GetUpdateSetting(this.ProductUpdateGUID);
            if (setting == null)
            {
                return;
            }

            _litProductUpdateName.Text = setting.GetModuleFullName(this.LanguageID);
            _litProductUpdateDescription.Text = setting.GetModuleDescription(this.LanguageID);

            _timeCtrl.Selections = setting.UpdateTime;

            // All three are cleared before one is checked, so an initiation type outside the three
            // cases leaves none checked.
            _rdbAutomatic.Checked = _rdbDisabled.Checked = _rdbManual.Checked = false;
            switch (setting.InitiationType)
            {
                case ProductUpdateInitiationTypeEnum.Disabled:
                    _rdbDisabled.Checked = true;
                    break;

                case ProductUpdateInitiationTypeEnum.Manual:
                    _rdbManual.Checked = true;
                    break;

                case ProductUpdateInitiationTypeEnum.Automatic:
                    _rdbAutomatic.Checked = true;
                    break;
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Cancel the change.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save the change and close the dialog.
        /// </summary>
        private void _btnSave_Click(object sender, EventArgs e)
        {
            // Save does nothing, and the dialog stays open, if no update is chosen or its setting
            // cannot be found.
            if (ProductUpdateGUID == Guid.Empty)
            {
                return;
            }

            PellaLor.Common.Update.UpdateManagerService.UpdateSettings settings = CacheManager.GetUpdateManagerSettings(true);
            if (settings == null)
            {
                return;
            }

            ProductUpdateSetting setting = settings.GetUpdateSetting(this.ProductUpdateGUID);
            if (setting == null)
            {
                return;
            }

            // If no radio button is checked, InitiationType keeps its previous value.
            if (_rdbDisabled.Checked)
            {
                setting.InitiationType = ProductUpdateInitiationTypeEnum.Disabled;
            }
            else if (_rdbManual.Checked)
            {
                setting.InitiationType = ProductUpdateInitiationTypeEnum.Manual;
            }
            else if (_rdbAutomatic.Checked)
            {
                setting.InitiationType = ProductUpdateInitiationTypeEnum.Automatic;
            }

            setting.UpdateTime = _timeCtrl.Selections;

            // The whole settings object fetched above is handed back to CacheManager, not only the
            // single setting.
            CacheManager.SetUpdateManagerSettings(settings);

            // The dialog closes only after the store call returns.
            Close(UPDATE_UPDATESETTINGS);
        }

        #endregion Private methods

        #region Protected methods

        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            // Only the save button depends on administration rights; cancel and check-for-update
            // stay usable.
            _btnSaveChanges.Enabled = adminAllowed;
        }

        #endregion Protected methods
    }
}
