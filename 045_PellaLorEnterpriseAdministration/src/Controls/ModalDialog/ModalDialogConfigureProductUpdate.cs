#region Using Directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update;
using static PellaLor.Common.Update.UpdateManagerService;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;

#endregion

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Provides a modal dialog that enable users to configure the updates of the specified product and to check whether a new version of it is available.
    /// </summary>
    public sealed class ModalDialogConfigureProductUpdate : SecureModalDialog
    {
        /// <summary>
        /// Pixel size applied to the dialog's Width and Height in the constructor; the height
        /// constant pairs with this width.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;

        /// <summary>
        /// All three schedule radio buttons share this group name, so the browser lets only one of
        /// them be checked at a time.
        /// </summary>
        private const string GROUPNAME_INSTANTIATE_TYPE = "RDBGRBINSTANTIATE";

        #region Member Variables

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
        /// A nested dialog placed in the layout directly after the check button. It is hidden each
        /// time this dialog initializes and shown only by the check-for-update click.
        /// </summary>
        private ModalDialogUpdateEngine _dlgUpdateEngine;

        #endregion Member Variables

        #region Consturctors and Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ModalDialogConfigureProductUpdate()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS); 
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS); 
        }

        #endregion Consturctors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the Guid of the product that will be updated.
        /// </summary>
        /// <remarks>This property uses the viewstate.</remarks>
        internal Guid ProductUpdateGUID
        {
            // The Guid is kept in ViewState as a byte array so it survives postbacks. When nothing
            // has been stored yet, the getter returns Guid.Empty, which BuildPage and the save
            // handler treat as "no product selected".
            get 
            {
                byte[] buffer = ViewState[VIEWSTATE_KEY_PRODUCT_UPDATE_GUID] as byte[];
                if (buffer == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(buffer);
                }
            }
            set 
            {
                // ToByteArray yields 16 bytes, which new Guid(byte[]) in the getter turns back
                // into the same Guid.
                ViewState[VIEWSTATE_KEY_PRODUCT_UPDATE_GUID] = value.ToByteArray();
            }
        }

        private const string VIEWSTATE_KEY_PRODUCT_UPDATE_GUID = "PUG";

        /// <summary>
        /// Passed to Close when settings have been saved. The cancel button calls Close with no
        /// argument, so this value is what separates a save from a cancel.
        /// </summary>
        internal const string UPDATE_UPDATESETTINGS = "UPDATE_UPDATESETTINGS";
        #endregion Properties

        protected override void BuildPage()
        {
            // Without a product Guid, the method returns before any control is created, so the
            // dialog shows no content.
            if (ProductUpdateGUID == Guid.Empty)
            {
                return;
            }

            // Title is set before the layout section because the header literal below embeds Title
            // in its HTML.
            Title = EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, EnterpriseAdministrationUpdateTextPhraseEnum.CONFIGURE_PRODUCT_UPDATE);

            #region Controls

            _btnSaveChanges = new ExImageButton();
            // Fixed IDs let ASP.NET match posted values and click events to these controls when
            // they are rebuilt on postback.
            _btnSaveChanges.ID = "_btnSave";
            _btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, CommonPhraseEnum.SAVE_CHANGES);
            _btnSaveChanges.Click += new EventHandler(_btnSave_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhraseEnum.CANCEL);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            _timeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.METRO);
            _timeCtrl.ID = "_timeCtrl";
            _timeCtrl.LanguageID = LanguageID;

            _rdbDisabled = new RadioButton();
            _rdbDisabled.ID = "_rdbDisabled";
            // Each radio label is the localized text of the initiation type it stands for. The
            // save handler maps the checked button back to that same enum value.
            _rdbDisabled.Text = EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.DISABLED);
            _rdbDisabled.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _rdbManual = new RadioButton();
            _rdbManual.ID = "_rdbManually";
            _rdbManual.Text = EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.MANUAL);
            _rdbManual.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _rdbAutomatic = new RadioButton();
            _rdbAutomatic.ID = "_rdbAutomatic";
            _rdbAutomatic.Text = EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, ProductUpdateInitiationTypeEnum.AUTOMATIC);
            _rdbAutomatic.GroupName = GROUPNAME_INSTANTIATE_TYPE;

            _litProductUpdateName = new Literal();
            _litProductUpdateName.ID = "_litProductUpdateName";
            _litProductUpdateDescription = new Literal();
            _litProductUpdateDescription.ID = "_litProductUpdateDescription";

            _btnCheckForUpdate = new ExImageButton();
            _btnCheckForUpdate.ID = "_btnCheckForUpdate";
            _btnCheckForUpdate.Text = EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, EnterpriseAdministrationUpdateTextPhraseEnum.CHECK_FOR_UPDATE);
            _btnCheckForUpdate.Click += new EventHandler(_btnCheckForUpdate_Click);

            _dlgUpdateEngine = new ModalDialogUpdateEngine();
            _dlgUpdateEngine.ID = "_dlgUpdateEngine";

            #endregion

            #region Layout
            // The layout is an outer table: a header row with the title, a dotted separator row,
            // and a row holding an inner table. The inner table has three sections: product name,
            // description and check button; the schedule radios; and the update-time control
            // spanning both columns.
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
            Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            Controls.Add(new LiteralControl("<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, EnterpriseAdministrationUpdateTextPhraseEnum.UPDATE_PRODUCT_COLON) + ":</td><td style=\"width:99%;\">"));
            Controls.Add(_litProductUpdateName);
            Controls.Add(new LiteralControl("<br/><br/>"));
            Controls.Add(_litProductUpdateDescription);
            Controls.Add(new LiteralControl("<br/><br/><br/>"));
            Controls.Add(_btnCheckForUpdate);
            // Sits beside the check button and stays hidden until that button is clicked.
            Controls.Add(_dlgUpdateEngine);
            Controls.Add(new LiteralControl("<br/><br/></td></tr>" +
                "<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, EnterpriseAdministrationUpdateTextPhraseEnum.UPDATE_SCHEDULE_COLON) + ":</td><td style=\"width:99%;\">"));
            Controls.Add(_rdbAutomatic);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(_rdbManual);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(_rdbDisabled);
            Controls.Add(new LiteralControl("</td></tr>" +
                "<tr><td style=\"font-weight:bold;vertical-align:top;white-space:nowrap;\">" + EnterpriseAdministrationUpdateTextResources.GetText(LanguageID, EnterpriseAdministrationUpdateTextPhraseEnum.PERFORM_UPDATE_AT_COLON) + ":</td><td style=\"width:99%;\">&nbsp;</td></tr>" +
                "<tr><td colspan=\"2\">"));
            Controls.Add(_timeCtrl);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("</table></td></tr>"));


            // Save and Cancel go into the base dialog's RightBottomCell, not into the main table.
            RightBottomCell.Controls.Add(_btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

            // Closes the outer table opened by the first literal of the layout.
            Controls.Add(new LiteralControl("</table>"));
            #endregion

            // Called only after every control exists, because the override at the end of the class
            // sets Enabled on _btnSaveChanges.
            SetPageAdministrationState();
        }

        private void _btnCheckForUpdate_Click(object sender, EventArgs e)
        {
            // The nested dialog is given the product Guid, security type and language before being
            // made visible, so it checks the same product under the same user context.
            _dlgUpdateEngine.ProductUpdateGUID = ProductUpdateGUID;
            _dlgUpdateEngine.SecurityType = SecurityType;
            _dlgUpdateEngine.LanguageID = LanguageID;
            _dlgUpdateEngine.InitializeDialog = true;
            _dlgUpdateEngine.Visible = true;
        }

        /// <summary>
        /// When overridden in a derived class adds additional treatment to the allready existing implementation of the InitializeDialog method.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            // After the base work, the update engine is hidden so that reopening this dialog never
            // shows the result of an earlier check.
            base.OnInitializeDialog();

            _dlgUpdateEngine.Visible = false;

            // If no settings or no entry for this Guid is found, the name, description, time and
            // radio controls keep whatever they held before.
            UpdateSettings updateSettings = EnterpriseCacheManager.GetUpdateManagerSettings(true);
            if (updateSettings != null)
            {
                ProductUpdateSetting productUpdateSetting = updateSettings.GetUpdateSetting(ProductUpdateGUID);
                if (productUpdateSetting != null)
                {
                    _litProductUpdateName.Text = productUpdateSetting.GetModuleFullName(LanguageID);
                    _litProductUpdateDescription.Text = productUpdateSetting.GetModuleDescription(LanguageID);
                    _timeCtrl.Selections = productUpdateSetting.UpdateTime;

                    // All three are cleared first, so an initiation type outside the three cases
                    // leaves none checked rather than a stale choice.
                    _rdbAutomatic.Checked = _rdbDisabled.Checked = _rdbManual.Checked = false;

                    switch (productUpdateSetting.InitiationType)
                    {
                        case ProductUpdateInitiationTypeEnum.DISABLED:
                            _rdbDisabled.Checked = true;
                            break;

                        case ProductUpdateInitiationTypeEnum.MANUAL:
                            _rdbManual.Checked = true;
                            break;

                        case ProductUpdateInitiationTypeEnum.AUTOMATIC:
                            _rdbAutomatic.Checked = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Closes without saving anything; pending radio or time changes are simply discarded.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _btnSave_Click(object sender, EventArgs e)
        {
            // Saving reads the settings again, changes the matching ProductUpdateSetting in place
            // and writes the whole UpdateSettings back. If the Guid is empty, the settings are
            // null or the product has no entry, nothing is written and the dialog stays open.
            if (ProductUpdateGUID != Guid.Empty)
            {
                UpdateSettings updateSettings = EnterpriseCacheManager.GetUpdateManagerSettings(true);
                if (updateSettings != null)
                {
                    ProductUpdateSetting productUpdateSetting = updateSettings.GetUpdateSetting(ProductUpdateGUID);
                    if (productUpdateSetting != null)
                    {
                        // If no radio button is checked, InitiationType keeps its stored value.
                        // The update time, however, is overwritten on every save.
                        if (_rdbDisabled.Checked)
                        {
                            productUpdateSetting.InitiationType = ProductUpdateInitiationTypeEnum.DISABLED;
                        }
                        else if (_rdbManual.Checked)
                        {
                            productUpdateSetting.InitiationType = ProductUpdateInitiationTypeEnum.MANUAL;
                        }
                        else if (_rdbAutomatic.Checked)
                        {
                            productUpdateSetting.InitiationType = ProductUpdateInitiationTypeEnum.AUTOMATIC;
                        }
                        
                        productUpdateSetting.UpdateTime = _timeCtrl.Selections;

                        // The mutated UpdateSettings object is handed back to the cache manager,
                        // which stores it.
                        EnterpriseCacheManager.SetUpdateManagerSettings(updateSettings);

                        // Runs only after the settings were written, so UPDATE_UPDATESETTINGS
                        // tells the caller that data actually changed.
                        Close(UPDATE_UPDATESETTINGS);
                    }
                }
            }
        }

        /// <summary>
        /// Only the Save button is tied to the administration flag. Check-for-update, Cancel and
        /// the inputs stay usable, so a user without administration rights can view the settings
        /// and check for updates but cannot save changes.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            _btnSaveChanges.Enabled = adminAllowed;
        }
    }
}
