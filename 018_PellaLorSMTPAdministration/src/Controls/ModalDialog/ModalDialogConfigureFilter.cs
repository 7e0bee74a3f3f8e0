/*
 * Modal dialog that edits one mail filter of a policy by hosting that filter's plugin
 * administration control. PolicyGUID, FilterModuleGUID and CreateNew come from the secure query
 * string on first use and are then kept in ViewState. BuildPage lays out the frame and a
 * FilterDynamicControlsPlaceHolder, which calls back into GetFilterAdministration to create and
 * configure the plugin control with settings loaded through FilterSettings. Save validates that
 * control and writes its settings through SMTPAdministrationFactory, while delete removes the
 * filter. Both clear the cached policy list, and Close resets the dialog's state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls.Plugin;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Modal dialog for configuring a mail filter of a policy.
	/// </summary>
	public sealed class ModalDialogConfigureFilter : SecureModalDialog
	{
		#region Private fields
		
		/// <summary>
		/// Default dialog size, replaced by the plugin control's own Width and Height once
		/// GetFilterAdministration succeeds.
		/// </summary>
		private const int WIDTH_IN_PIXELS  = 800;
		private const int HEIGHT_IN_PIXELS = 600;
        /// <summary>
        /// Prefixes of the result string passed to Close; the full value is the prefix, the policy
        /// GUID and the filter module GUID joined by colons.
        /// </summary>
        internal const string MODALDIALOG_RESULT_DELETE = "DELETE";
        internal const string MODALDIALOG_RESULT_SAVE = "SAVE";

		#endregion

		#region Controls
		
		private LiteralControl _errorMessage;
		private ExImageButton _btnSaveChanges, _btnCancel, _btnDelete;
		private FilterDynamicControlsPlaceHolder _plcAdminControl;
		private Literal _lblFilterName;

		#endregion

		#region Constructor
		
		public ModalDialogConfigureFilter()
		{
			Width  = Unit.Pixel(WIDTH_IN_PIXELS);
			Height = Unit.Pixel(HEIGHT_IN_PIXELS);
		}

	    #endregion

        #region Properties

        /// <summary>
        /// Reads ViewState first, then falls back to the "createNew" entry of SecureQueryString and
        /// copies it into ViewState, so later postbacks no longer need the query. Returns false
        /// when neither is present. Convert.ToBoolean accepts "true" or "false" text in any letter
        /// case and throws on anything else.
        /// </summary>
        public bool CreateNew
        {
            get
            {
                object vsval = ViewState["createNew"];
                if (vsval != null)
                    return Convert.ToBoolean(vsval);

                string bounced = SecureQueryString["createNew"];
                if (bounced != null)
                {
                    CreateNew = Convert.ToBoolean(bounced);
                    return Convert.ToBoolean(bounced);
                }

                return false;
            }
            set
            {
                ViewState["createNew"] = value;
            }
        }

        /// <summary>
        /// Stored in ViewState as the GUID's 16-byte array. On first access it is parsed from
        /// SecureQueryString and cached the same way, and Guid.Empty means none was supplied. A
        /// query value that is not a GUID makes the Guid constructor throw.
        /// </summary>
        public Guid PolicyGUID 
        {
            get
            {
                object vsval = ViewState["PolicyGUID"];
                if (vsval != null && vsval is byte[])
                    return new Guid((byte[])vsval);

                string bounced = SecureQueryString["PolicyGUID"];
                if (bounced != null)
                {
                    Guid result = new Guid(bounced);
                    PolicyGUID = result;
                    return result;
                }

                return Guid.Empty;
            }
            set
            {
                ViewState["PolicyGUID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Same ViewState-then-query lookup as PolicyGUID; BuildPage renders nothing while this is
        /// Guid.Empty.
        /// </summary>
        public Guid FilterModuleGUID 
        {
            get
            {
                object vsval = ViewState["FilterModuleGUID"];
                if (vsval != null && vsval is byte[])
                    return new Guid((byte[])vsval);

                string bounced = SecureQueryString["FilterModuleGUID"];
                if (bounced != null)
                {
                    Guid result = new Guid(bounced);
                    FilterModuleGUID = result;
                    return result;
                }

                return Guid.Empty;
            }
            set
            {
                ViewState["FilterModuleGUID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Lazily loads the policy's filter settings from the administration factory and caches
        /// non-null results in ViewState, so the stored object must be serializable. Assigning null
        /// forces the next read to reload.
        /// </summary>
        ISettings FilterSettings
        {
            get
            {
                ISettings result = ViewState["FilterSettings"] as ISettings;
                if (result == null)
                {
                    result = SMTPAdministrationFactory.Current.GetFilterSettings(this.PolicyGUID, this.FilterModuleGUID);
                    if (result != null)
                        ViewState["FilterSettings"] = result;
                }
                return result;
            }
            set
            {
                ViewState["FilterSettings"] = value;
            }
        }

        #endregion

        #region Overridden methods - Built
		
		protected override void BuildPage()
		{
            if (FilterModuleGUID == Guid.Empty)
                return; //do nothing

            // On the first display of the dialog the cached settings are dropped, so the plugin
            // control starts from the values the factory currently returns.
            if (InitializeDialog)
            {
                FilterSettings = null;
            }

            base.Title = CommonPhrases.GetText(LanguageID, CommonTextResources.AdministrationModalDialogTitleConfigureFilter);

            _errorMessage = new LiteralControl("");
			DoPostBackOnClose = false;

            this._plcAdminControl = new FilterDynamicControlsPlaceHolder(this);
            _plcAdminControl.ID = "_plcAdminControl";
            // Naming the current section after the module GUID lets the placeholder create the
            // matching plugin control and mark only that one for initialization.
            _plcAdminControl.CurrentControlSectionID = FilterModuleGUID.ToString();

            //init the Save and Cancel buttons
            this._btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = CommonPhrases.GetText(base.LanguageID, CommonTextResources.ButtonSave);
            _btnSaveChanges.Click += new System.EventHandler(btnSaveChanges_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(base.LanguageID, CommonTextResources.ButtonCancel);
            _btnCancel.Click += new System.EventHandler(btnCancel_Click);

            // The delete button is created only when editing an existing filter; otherwise
            // _btnDelete stays null, which the layout below and SetPageAdministrationState both
            // check.
            if (!CreateNew)
            {
                this._btnDelete = new ExImageButton();
                _btnDelete.ID = "_btnDelete";
                _btnDelete.Text = CommonPhrases.GetText(base.LanguageID, CommonTextResources.ButtonDelete);
                _btnDelete.Click += new System.EventHandler(btnDelete_Click);
            }

            _lblFilterName = new Literal();
            _lblFilterName.ID = "_lblFilterName";

            // These fragments open an outer table: its first row holds the filter name and its
            // second row wraps an inner table for the error row and the plugin control. The
            // closing tag added last ends the outer table after the bottom cells are filled.
            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">"));
            this.Controls.Add(_lblFilterName);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            this.Controls.Add(_errorMessage);
            this.Controls.Add(new LiteralControl("<tr><td style=\"width:100%;\">"));
            this.Controls.Add(_plcAdminControl);
            this.Controls.Add(new LiteralControl("</td></tr>"));

            this.Controls.Add(new LiteralControl("</table></td></tr>"));

            if (!CreateNew)
                base.LeftBottomCell.Controls.Add(_btnDelete);
            base.RightBottomCell.Controls.Add(_btnSaveChanges);
            base.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            base.RightBottomCell.Controls.Add(_btnCancel);
            this.Controls.Add(new LiteralControl("</table>"));

			// Runs after every button exists so the override below can enable or disable them.
			base.SetPageAdministrationState();
		}
		
		#endregion

		#region Events
		
		// CANCEL ACTION HANDLER
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
            Close();
		}
		
		// SAVE CHANGES ACTION HANDLER
		private void btnSaveChanges_Click(object sender, System.EventArgs e)
		{
            // Makes sure the placeholder and its plugin control exist before validation, because
            // the click event can be handled before child controls have been built.
            EnsureChildControls(); //always good to have the child controls initialized
			
			// Nothing is saved and the dialog stays open when no plugin control was created or its
			// ValidateSettings returns false.
			if (_plcAdminControl.AdminControl != null && _plcAdminControl.AdminControl.ValidateSettings())
			{
                //save settings
                SMTPAdministrationFactory.Current.SetFilterSettings(this.PolicyGUID, this.FilterModuleGUID, this._plcAdminControl.AdminControl.PluginSettings);
                //clear cache
                CacheManager.ClearPolicyList();
                // A new filter reports back through the result string: "SAVE:", then the policy
                // GUID, a colon and the module GUID, each in hyphenated form. An edited filter
                // closes without a result.
                if (CreateNew)
                {
                    Close(MODALDIALOG_RESULT_SAVE + ":" + this.PolicyGUID.ToString() + ":" + this.FilterModuleGUID.ToString());
                }
                else
                Close();
			}
		}
		
        // DELETE ACTION HANDLER
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            //delete setting
            SMTPAdministrationFactory.Current.DeleteMailFilter(this.PolicyGUID, this.FilterModuleGUID);
            //clear cache
            CacheManager.ClearPolicyList();

            // Deletes without validation and returns a DELETE result in the same colon-separated
            // format as save.
            Close(MODALDIALOG_RESULT_DELETE + ":" + this.PolicyGUID.ToString() + ":" + this.FilterModuleGUID.ToString());
        }

		#endregion

		#region Private methods
		
		private void SetErrorMessage(Exception ex)
		{
            SetErrorMessage(ex.Message);
		}

        private void SetErrorMessage(string message)
        {
            // The message is emitted as a whole table row because _errorMessage sits directly
            // inside the inner table built in BuildPage.
            _errorMessage.Text = "<tr><td><font color=\"red\">" + message + "</font><br/></td></tr>";
        }

        /// <summary>
        /// Extends the base behaviour by passing the dialog's SecurityType to the plugin control
        /// and tying the save and delete buttons to adminAllowed. Reading AdminControl here builds
        /// the placeholder's child controls if they do not exist yet.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            if (_plcAdminControl.AdminControl != null)
                _plcAdminControl.AdminControl.SecurityType = base.SecurityType;

            if (_btnSaveChanges != null)
                this._btnSaveChanges.Enabled = adminAllowed;

            if (_btnDelete != null)
                this._btnDelete.Enabled = adminAllowed;
        }

        /// <summary>
        /// Asks PluginAdministrationHelper for the filter's admin control. When it returns true,
        /// this configures language, security, remoting handle, policy, module GUID and control ID,
        /// sets the license flag, adopts the control's size and shows its name. Any exception is
        /// shown through SetErrorMessage, and result keeps whatever the helper had returned.
        /// </summary>
        private bool GetFilterAdministration(Guid filterModuleGUID, ISettings filterSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            bool result = false;
            adminCtrl = null;

            try
            {
                result = PluginAdministrationHelper.GetFilterAdministration(filterModuleGUID, filterSettings, out adminCtrl);
                //initialize the CustomPluginAdministration
                if (result)
                {
                    adminCtrl.LanguageID = base.LanguageID;
                    adminCtrl.SecurityType = base.SecurityType;
                    
                    adminCtrl.ServerInteraction.RemotingHandle = SMTPAdministrationFactory.Current;

                    //initialize a custom filter
                    (adminCtrl as MailFilterAdministration).PolicyGUID = this.PolicyGUID;

                    adminCtrl.ModuleGUID = filterModuleGUID;
                    adminCtrl.ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());

                    //apply license verification
                    PellaLor.Common.License.LicenseDataList licensedata = null;
                    licensedata = CacheManager.GetLicenseData(true);
                    // When no license data is cached, HasValidLicense is left untouched.
                    if (licensedata != null)
                    {
                        PellaLor.Common.License.LicenseKeyCheckStateEnum licKeyValResult;
                        uint licKeyValResultFlags;

                        // TRIAL marks "no specific license needed": only the InfoServer and
                        // VirusServer requirements map to a key type. Every other requirement
                        // keeps TRIAL, so the control is marked as licensed.
                        PellaLor.Common.License.LicenseKeyTypeEnum requiredLicenseType = PellaLor.Common.License.LicenseKeyTypeEnum.TRIAL;
                        switch ((adminCtrl as MailFilterAdministration).LicenseTypeRequired)
                        {
                            case PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.InfoServer:
                                requiredLicenseType = SMTP.License.SMTPLicenseKeyTypeEnum.SMTPGatewayServer;
                                break;

                            case PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.VirusServer:
                                requiredLicenseType = SMTP.License.SMTPLicenseKeyTypeEnum.VIRUSfighterServer;
                                break;                        
                        }
                        
                        if (requiredLicenseType != PellaLor.Common.License.LicenseKeyTypeEnum.TRIAL)
                        {
                            // Only the Expired flag of the check result matters; any other state
                            // still leaves HasValidLicense true.
                            licensedata.HasValidLicense(requiredLicenseType, out licKeyValResult, out licKeyValResultFlags);

                            (adminCtrl as MailFilterAdministration).HasValidLicense =
                                    !((licKeyValResult & PellaLor.Common.License.LicenseKeyCheckStateEnum.Expired) == PellaLor.Common.License.LicenseKeyCheckStateEnum.Expired);
                        }
                        else
                        {
                            (adminCtrl as MailFilterAdministration).HasValidLicense = true;
                        }
                    }

                    this.Width = adminCtrl.Width;
                    this.Height = adminCtrl.Height;

                    this._lblFilterName.Text = adminCtrl.ModuleFullName;
                }
            }
            catch (Exception ex)
            {
                SetErrorMessage(ex);
            }

            return result;
        }
		#endregion

        #region Overridden methods - Public
        public override void Close(string result)
        {
            // Clears the cached settings, the ViewState keys and all child controls before
            // closing. PolicyGUID and FilterModuleGUID are then read from SecureQueryString again
            // the next time they are used.
            this.FilterSettings = null;
            ViewState["PolicyGUID"] = null;
            ViewState["FilterModuleGUID"] = null;
            ViewState["usergroupID"] = null;
            this.Controls.Clear();

            base.Close(result);
        }
        #endregion
        
        #region Inner classes

        /// <summary>
        /// Placeholder that builds the plugin admin control for a control section whose ID is a
        /// filter module GUID string. It relies on the parent dialog to load settings and configure
        /// the control.
        /// </summary>
        sealed class FilterDynamicControlsPlaceHolder : DynamicControlsPlaceHolder
        {
            ModalDialogConfigureFilter _parent = null;

            public FilterDynamicControlsPlaceHolder(ModalDialogConfigureFilter parent)
            {
                this._parent = parent;
            }

            protected override void CreateDynamicControls(string controlSectionID, ControlSectionType controlSectionType)
            {
                // For a Sub section the parent's cached settings are cleared so they are reloaded
                // from the factory.
                if (controlSectionType == ControlSectionType.Sub)
                    _parent.FilterSettings = null;

                if (_parent.GetFilterAdministration(new Guid(controlSectionID), _parent.FilterSettings, out _adminCtrl))
                {
                    // The plugin is told to initialize only for the current section, and only
                    // while the dialog itself is initializing.
                    _adminCtrl.InitializePluginControl = controlSectionID == this.CurrentControlSectionID && _parent.InitializeDialog;
                    this.Controls.Add(_adminCtrl);
                }
            }

            /// <summary>
            /// Calls EnsureChildControls, so reading this property triggers CreateDynamicControls.
            /// It can be null when no admin control was obtained, which the save handler checks.
            /// </summary>
            public BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> AdminControl
            {
                get
                {
                    EnsureChildControls();
                    return this._adminCtrl;
                }
            }

            CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> _adminCtrl;
        }
        #endregion
	}
}
