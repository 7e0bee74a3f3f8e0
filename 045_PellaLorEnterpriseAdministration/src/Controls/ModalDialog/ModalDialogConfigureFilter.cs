/*
 * Hosts a plugin's administration control in a modal dialog so that one filter module of a policy,
 * for one mail direction, can be edited, saved or deleted. The policy GUID, filter module GUID and
 * create-new flag are read from the secure query string on first access and then kept in view
 * state, along with the mail direction and the loaded filter settings. BuildPage lays out the
 * dialog around a placeholder whose CreateDynamicControls asks GetFilterAdministration for the
 * plugin control, filled with settings fetched through the client administration factory. Save
 * validates that control and writes its settings back, delete removes the filter, and both clear
 * the cached policy list and close with a result string. Close wipes the stored keys and child
 * controls.
 */
using System;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Enterprise.Administration.Controls.Plugin;

using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)
using PellaLor.Enterprise.License;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogConfigureFilter : SecureModalDialog
    {
        #region CONSTANTS
        /// <summary>
        /// Starting size only; GetFilterAdministration replaces it with the plugin control's own
        /// width and height when a plugin is found.
        /// </summary>
        private const int WIDTH_IN_PIXELS = 800;
        private const int HEIGHT_IN_PIXELS = 600;

        /// <summary>
        /// Prefixes of the close result, which is built as prefix, policy GUID and filter module
        /// GUID joined by colons, e.g. "DELETE:" followed by the two GUID strings.
        /// </summary>
        internal const string MODALDIALOG_RESULT_DELETE = "DELETE";
        internal const string MODALDIALOG_RESULT_SAVE = "SAVE";
        #endregion

        #region PRIVATE MEMBERS

        #region DYNAMIC CONTROLS
        /// <summary>
        /// Filled by SetErrorMessage with a whole table row, which is why BuildPage places it
        /// between the inner table tags.
        /// </summary>
        private System.Web.UI.LiteralControl _errorMessage = null;
        private ExImageButton _btnSaveChanges = null;
        private ExImageButton _btnCancel = null;
        private ExImageButton _btnDelete = null;
        private FilterDynamicControlsPlaceHolder _plcAdminControl = null;
        private System.Web.UI.WebControls.Literal _lblFilterName = null;
        #endregion

        #endregion

        #region CONSTRUCTORS AND DESTRUCTORS
        public ModalDialogConfigureFilter() : base()
        {
            this.Width = System.Web.UI.WebControls.Unit.Pixel(WIDTH_IN_PIXELS);
            this.Height = System.Web.UI.WebControls.Unit.Pixel(HEIGHT_IN_PIXELS);
        }
        #endregion

        /// <summary>
        /// Falls back to Outgoing when nothing is stored; unlike the GUIDs it is never read from
        /// the query string, so the caller must set it.
        /// </summary>
        public PellaLor.Common.Plugin.v1.MailDirectionEnum MailDirection
        {
            get 
            {
                object mailDirection = this.ViewState["MailDirection"];
                if (mailDirection == null)
                {
                    return MailDirectionEnum.Outgoing;
                }

                return (MailDirectionEnum)mailDirection;
            }
            set { this.ViewState["MailDirection"] = value; }
        }

        public bool CreateNew
        {
            get 
            {
                // View state wins; otherwise the query string value is parsed and written back, so
                // later postbacks no longer depend on the query string. A value Convert.ToBoolean
                // cannot parse, such as "yes", throws FormatException; a value absent from both
                // places gives false.
                object createNew = this.ViewState["createNew"];
                if (createNew != null)
                {
                    return Convert.ToBoolean(createNew);
                }

                string queryString_createNew = this.SecureQueryString["createNew"];
                createNew = queryString_createNew;
                if (queryString_createNew != null)
                {
                    this.CreateNew = Convert.ToBoolean(createNew);
                    return Convert.ToBoolean(createNew);
                }

                return false;
            }
            set { this.ViewState["createNew"] = value; }
        }

        public Guid PolicyGUID
        {
            get 
            {
                // Stored as the Guid's 16-byte array, so only a byte[] is accepted here; anything
                // else falls through to the query string.
                object policyID = this.ViewState["PolicyGUID"];
                if (policyID != null && policyID is byte[])
                {
                    return new Guid(policyID as byte[]);
                }

                string queryString_PolicyGUID = this.SecureQueryString["PolicyGUID"];
                policyID = queryString_PolicyGUID;
                if (queryString_PolicyGUID != null)
                {
                    // The Guid constructor throws FormatException for malformed query string text;
                    // an absent value gives Guid.Empty.
                    Guid policyGUID = new Guid(policyID as String);
                    this.PolicyGUID = policyGUID;
                    return policyGUID;
                }

                return Guid.Empty;
            }
            set { this.ViewState["PolicyGUID"] = value.ToByteArray(); }
        }

        public Guid FilterModuleGUID
        {
            get 
            {
                // Same view state, then query string, pattern as PolicyGUID; Guid.Empty makes
                // BuildPage build nothing.
                object filterModuleGUID = this.ViewState["FilterModuleGUID"];
                if (filterModuleGUID != null && filterModuleGUID is byte[])
                {
                    return new Guid(filterModuleGUID as byte[]);
                }

                string queryString_FilterModuleGUID = this.SecureQueryString["FilterModuleGUID"];
                filterModuleGUID = queryString_FilterModuleGUID;
                if (queryString_FilterModuleGUID != null)
                {
                    Guid filModuleGUID = new Guid(filterModuleGUID as String);
                    this.FilterModuleGUID = filModuleGUID;
                    return filModuleGUID;
                }

                return Guid.Empty;
            }
            set { this.ViewState["FilterModuleGUID"] = value.ToByteArray(); }
        }

        private ISettings FilterSettings
        {
            get
            {
                // Lazily fetched from the server using policy, module and direction, then cached
                // in view state. A null result is not cached, so every read retries the fetch;
                // assigning null forces a fresh load on the next read.
                ISettings filterSettings = this.ViewState["FilterSettings"] as ISettings;
                if (filterSettings == null)
                {
                    filterSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetFilterSettings(
                        this.PolicyGUID,
                        this.FilterModuleGUID,
                        this.MailDirection);
                    if (filterSettings != null)
                    {
                        this.ViewState["FilterSettings"] = filterSettings;
                    }
                }

                return filterSettings;
            }
            set { this.ViewState["FilterSettings"] = value; }
        }

        #region BUILD FUNCTION
        protected override void BuildPage()
        {
            // Without a filter module there is nothing to edit, so no controls are created.
            if (this.FilterModuleGUID == Guid.Empty)
                return;

            // On the dialog's initializing request the cached settings are dropped, so the first
            // display shows current server values rather than ones left from an earlier opening.
            if (this.InitializeDialog)
            {
                this.FilterSettings = null;
            }

            this._errorMessage = new System.Web.UI.LiteralControl("");

            this.Title = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 26);      // Filter properties : 

            this.DoPostBackOnClose = false;

            this._plcAdminControl = new FilterDynamicControlsPlaceHolder(this);
            this._plcAdminControl.ID = "_plcAdminControl";
            // The module GUID doubles as the section ID; CreateDynamicControls parses it back into
            // a Guid and compares it with this value.
            this._plcAdminControl.CurrentControlSectionID = this.FilterModuleGUID.ToString();

            this._btnSaveChanges = new ExImageButton();
            this._btnSaveChanges.ID = "_btnSaveChanges";
            this._btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Save);
            this._btnSaveChanges.Click += new EventHandler(this.btnSaveChanges_Click);

            this._btnCancel = new ExImageButton();
            this._btnCancel.ID = "_btnCancel";
            this._btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel);
            this._btnCancel.Click += new EventHandler(this.btnCancel_Click);

            // The Delete button exists only when editing an existing filter; otherwise the field
            // stays null, which SetPageAdministrationState checks for.
            if (!this.CreateNew)
            {
                this._btnDelete = new ExImageButton();
                this._btnDelete.ID = "_btnDelete";
                this._btnDelete.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Delete);
                this._btnDelete.Click += new EventHandler(this.btnDelete_Click);
            }

            this._lblFilterName = new System.Web.UI.WebControls.Literal();
            this._lblFilterName.ID = "_lblFilterName";

            // Outer table: a header row holding the filter name, then a row with an inner table
            // containing the error row and the plugin control. The closing "</table>" is added
            // after the bottom cells are filled.
            this.Controls.Add(new System.Web.UI.LiteralControl(
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">"));
            this.Controls.Add(this._lblFilterName);
            this.Controls.Add(new System.Web.UI.LiteralControl(
                "</td></tr><tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(this._errorMessage);
            this.Controls.Add(new System.Web.UI.LiteralControl("<tr><td style=\"width:100%;\">"));
            this.Controls.Add(this._plcAdminControl);
            this.Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));
            this.Controls.Add(new System.Web.UI.LiteralControl("</table></td></tr>"));
            if (!this.CreateNew)
            {
                this.LeftBottomCell.Controls.Add(this._btnDelete);
            }
            this.RightBottomCell.Controls.Add(this._btnSaveChanges);
            this.RightBottomCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(this._btnCancel);
            this.Controls.Add(new System.Web.UI.LiteralControl("</table>"));

            // Runs last because the adminAllowed override below reads the placeholder's
            // AdminControl and sets the buttons, all of which must already exist.
            this.SetPageAdministrationState();
        }

        /// <summary>
        /// Event handler for the Cancel button pressing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event handler for the OK button pressing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            // Makes sure the placeholder and plugin control exist while postback events are
            // handled, before AdminControl is read.
            this.EnsureChildControls();
            // Nothing is saved, and the dialog stays open, when no plugin control exists or its
            // ValidateSettings returns false.
            if (this._plcAdminControl.AdminControl != null && this._plcAdminControl.AdminControl.ValidateSettings())
            {
                PellaLor.Common.Web.Administration.Client.ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetFilterSettings(
                    this.PolicyGUID,
                    this.FilterModuleGUID,
                    this.MailDirection,
                    this._plcAdminControl.AdminControl.PluginSettings as PellaLor.Common.Plugin.v1.Client.Filter.IMailFilterSettings);

                // Cleared so that cached policy lists pick up the changed filter.
                EnterpriseCacheManager.ClearPolicyList();

                // A new filter closes with the SAVE result carrying both GUIDs; an edit closes
                // with no result.
                if (this.CreateNew)
                {
                    this.Close(ModalDialogConfigureFilter.MODALDIALOG_RESULT_SAVE + ":" + PolicyGUID.ToString() + ":" + FilterModuleGUID.ToString());
                }
                else
                {
                    this.Close();
                }
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.DeleteMailFilter(this.PolicyGUID,
                this.FilterModuleGUID,
                this.MailDirection);

            // The cached policy list is cleared here as well, so the deleted filter disappears
            // from it.
            EnterpriseCacheManager.ClearPolicyList();

            this.Close(ModalDialogConfigureFilter.MODALDIALOG_RESULT_DELETE + ":" + PolicyGUID.ToString() + ":" + FilterModuleGUID.ToString());
        }

        private void SetErrorMessage(Exception ex)
        {
            this.SetErrorMessage(ex.Message);
        }

        private void SetErrorMessage(string message)
        {
            // The message is shown as a red row inside the inner table.
            this._errorMessage.Text = "<tr><td><font color=\"red\">" + message + "</font><br/></td></tr>";
        }
        #endregion

        /// <summary>
        /// Save and Delete follow the administration right, and the plugin control receives the
        /// dialog's SecurityType. Reading AdminControl calls EnsureChildControls on the
        /// placeholder, so this may create the plugin control.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            if (this._plcAdminControl.AdminControl != null)
            {
                this._plcAdminControl.AdminControl.SecurityType = this.SecurityType;
            }

            if (this._btnSaveChanges != null)
            {
                this._btnSaveChanges.Enabled = adminAllowed;
            }

            if (this._btnDelete != null)
            {
                this._btnDelete.Enabled = adminAllowed;
            }
        }

        /// <summary>
        /// Asks PluginAdministrationHelper for the module's administration control and, when one
        /// exists, configures it: language, security, remoting handle, policy and direction, module
        /// GUID, a normalized control ID and license validity. It also resizes the dialog and shows
        /// the module name. Any exception is shown through SetErrorMessage instead of being
        /// rethrown.
        /// </summary>
        private bool GetFilterAdministration(Guid filterModuleGUID, ISettings filterSettings, out CustomPluginAdministration adminCtrl)
        {
            bool pluginExists = false;
            adminCtrl = null;
            try
            {
                // Assigning inside the condition keeps the helper's answer, so if a later step
                // throws, the method still returns true with a partly configured control.
                if (pluginExists = PluginAdministrationHelper.GetFilterAdministration(filterModuleGUID, filterSettings, out adminCtrl))
                {
                    adminCtrl.LanguageID = this.LanguageID;
                    adminCtrl.SecurityType = this.SecurityType;
                    adminCtrl.ServerInteraction.RemotingHandle = PellaLor.Common.Web.Administration.Client.ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;

                    (adminCtrl as MailFilterAdministration).PolicyGUID = this.PolicyGUID;
                    (adminCtrl as MailFilterAdministration).MailDirection = this.MailDirection;

                    adminCtrl.ModuleGUID = filterModuleGUID;
                    adminCtrl.ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());

                    EnterpriseLicenseDataList licenseData = null;
                    // HasValidLicense becomes false only when the check state contains the
                    // ViolatesLicenseEulaState flag; other flags leave it true. Without license
                    // data the property is left untouched.
                    licenseData = EnterpriseCacheManager.GetLicenseData(true) as EnterpriseLicenseDataList;
                    if (licenseData != null)
                    {
                        PellaLor.Common.License.LicenseKeyCheckStateEnum licenseCheckState;
                        uint overdueDays;
                        licenseData.HasValidLicense(((MailFilterAdministration)adminCtrl).LicenseTypeRequired, out licenseCheckState, out overdueDays);
                        ((MailFilterAdministration)adminCtrl).HasValidLicense = (
                            (licenseCheckState & PellaLor.Common.License.LicenseKeyCheckStateEnum.ViolatesLicenseEulaState) != PellaLor.Common.License.LicenseKeyCheckStateEnum.ViolatesLicenseEulaState);
                    }

                    // The dialog takes the plugin control's own size, overriding the constructor's
                    // 800 by 600.
                    this.Width = adminCtrl.Width;
                    this.Height = adminCtrl.Height;

                    this._lblFilterName.Text = adminCtrl.ModuleFullName;
                }
            }
            catch (Exception ex)
            {
                this.SetErrorMessage(ex);
            }

            return pluginExists;
        }

        /// <summary>
        /// Clears the cached settings and the stored keys so a later opening reads them again from
        /// the query string or server, then removes all child controls before the base close.
        /// MailDirection stays in view state.
        /// </summary>
        public override void Close(string result)
        {
            this.FilterSettings = null;

            this.ViewState["PolicyGUID"] = null;
            this.ViewState["FilterModuleGUID"] = null;
            this.ViewState["usergroupID"] = null;
            this.ViewState["createNew"] = null;

            this.Controls.Clear();

            base.Close(result);
        }

        #region sub classes
        /// <summary>
        /// Placeholder that builds the plugin control on demand through its parent dialog and
        /// exposes it as AdminControl.
        /// </summary>
        private sealed class FilterDynamicControlsPlaceHolder : DynamicControlsPlaceHolder
        {
            private readonly ModalDialogConfigureFilter _parent;
            private CustomPluginAdministration _adminCtrl;

            public FilterDynamicControlsPlaceHolder(ModalDialogConfigureFilter parent)
            {
                this._parent = parent;
            }

            protected override void CreateDynamicControls(string controlSectionID, ControlSectionType controlSectionType)
            {
                if (controlSectionType == ControlSectionType.AdminControl)
                {
                    // For AdminControl sections the parent's cached settings are dropped, so the
                    // control is built from a fresh server fetch.
                    this._parent.FilterSettings = null;
                }

                if (this._parent.GetFilterAdministration(new Guid(controlSectionID), this._parent.FilterSettings, out this._adminCtrl))
                {
                    // Only the current section, and only during dialog initialization, asks the
                    // plugin control to load its initial values.
                    this._adminCtrl.InitializePluginControl = ((controlSectionID == this.CurrentControlSectionID) && this._parent.InitializeDialog);
                    this.Controls.Add(this._adminCtrl);
                }
            }

            public BasePluginAdministration AdminControl
            {
                get
                {
                    // Reading the property builds the child controls first, so the result is null
                    // only when no plugin control was found.
                    this.EnsureChildControls();
                    return this._adminCtrl;
                }
            }
        }
        #endregion
    }
}
