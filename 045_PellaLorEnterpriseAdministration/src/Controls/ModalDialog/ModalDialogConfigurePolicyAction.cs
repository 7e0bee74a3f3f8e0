/*
 * Modal dialog that edits, creates or deletes one policy action of a policy. The action's identity
 * (policy, action, optional range guid, action type, create flag) is read from ViewState, falling
 * back to the secure query string, and is written back to ViewState on first read so later
 * postbacks keep it. BuildPage lays out the dialog around a nested placeholder. The placeholder
 * loads the plugin's administration control through GetPolicyActionAdministration, which uses the
 * lazily fetched PolicyActionSettings. Save and delete call the plain or the "advanced" server
 * method depending on whether the range guid is empty, then clear the cached policy list and close
 * with a result string. Close wipes the stored identity.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.Plugin;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogConfigurePolicyAction : PellaLor.Common.Web.Controls.SecureModalDialog, IEnterpriseTextSection, ITextSection
    {
        #region constants

        /// <summary>
        /// Starting size only; GetPolicyActionAdministration replaces it with the loaded plugin
        /// control's width and height.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;

        #endregion

        #region language handling
        
        private const string TEXT_SECTION = "EnterpriseModalDialogConfigurePolicyAction";

        /// <summary>
        /// Index 0 is the title prefix; BuildPage picks index 1 or 2 by action type. Each entry is
        /// passed with its index to the text resource lookup.
        /// </summary>
        private static readonly string[] TEXT = {"Configure Policy Action",
                                                 "Accept action",
                                                 "Block action"};

        #endregion

        #region private variables
       
        /// <summary>
        /// Backing cache for PolicyActionSettings; null means the next read asks the server again.
        /// </summary>
        private ISettings _policyActionSettings;

        /// <summary>
        /// Recreated on every BuildPage; SetErrorMessage writes into it, so it must be built before
        /// an error can be shown.
        /// </summary>
        private LiteralControl _errorMessage;

        /// <summary>
        /// _btnDelete is only created for existing actions and stays null when CreateNew is true,
        /// which is why later code null-checks it.
        /// </summary>
        private ExImageButton
            _btnSaveChanges,
            _btnCancel,
            _btnDelete;

        /// <summary>
        /// Holds the plugin administration control; its section ID is the action guid.
        /// </summary>
        private PolicyActionDynamicControlsPlaceHolder _plcAdminControl;

        /// <summary>
        /// Header text, filled with the plugin's ModuleFullName once its control loads.
        /// </summary>
        private System.Web.UI.WebControls.Literal _lblPolicyActionName;
        
        #endregion

        #region public parameters

        /// <summary>
        /// Only ever stored in ViewState, never read from the query string. It defaults to Incoming
        /// when nothing was set.
        /// </summary>
        public MailDirectionEnum MailDirection
        {
            get
            {
                object value = ViewState["MailDirection"];
                return (value != null ? (MailDirectionEnum)value : MailDirectionEnum.Incoming);
            }
            set { this.ViewState["MailDirection"] = value; }
        }

        /// <summary>
        /// ViewState wins; otherwise the query value is parsed, stored through the setter and
        /// returned. With neither present the result is false without storing anything. A query
        /// value that is not a boolean text throws FormatException from Convert.ToBoolean.
        /// </summary>
        public bool CreateNew
        {
            get
            {
                object value = ViewState["createNew"];
                if (value == null)
                {
                    value = SecureQueryString["createNew"];
                    if (value != null)
                    {
                        this.CreateNew = Convert.ToBoolean(value);
                    }
                    else
                    {
                        return false;
                    }
                }
                return Convert.ToBoolean(value);
            }
            set { this.ViewState["createNew"] = value; }
        }

        /// <summary>
        /// Kept in ViewState as a 16-byte array. A query value is parsed with the Guid string
        /// constructor, so malformed text throws FormatException, and a valid one is cached for
        /// later postbacks. Absent everywhere gives Guid.Empty.
        /// </summary>
        public Guid PolicyGUID
        {
            get
            {
                object value = ViewState["PolicyGUID"];
                if (value != null)
                {
                    // A ViewState entry that is not a byte array is ignored and the query string
                    // is consulted instead.
                    if (value is System.Byte[])
                        return new Guid(value as Byte[]);
                }
                value = SecureQueryString["PolicyGUID"];
                if (value != null)
                {
                    Guid guidvalue = new Guid(value as String);
                    this.PolicyGUID = guidvalue;
                    return guidvalue;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set { this.ViewState["PolicyGUID"] = value.ToByteArray(); }
        }

        /// <summary>
        /// Same lookup pattern as PolicyGUID under the "PARG" key. Guid.Empty here selects the
        /// non-advanced get, set and delete server calls throughout the dialog.
        /// </summary>
        public Guid PolicyActionRangeGuid
        {
            get
            {
                object value = ViewState["PARG"];
                if (value != null)
                {
                    if (value is System.Byte[])
                        return new Guid(value as Byte[]);
                }
                value = SecureQueryString["PARG"];
                if (value != null)
                {
                    Guid guidvalue = new Guid(value as String);
                    this.PolicyActionRangeGuid = guidvalue;
                    return guidvalue;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set { this.ViewState["PARG"] = value.ToByteArray(); }
        }
        
        /// <summary>
        /// Same lookup pattern as PolicyGUID. Guid.Empty makes BuildPage return without building
        /// anything.
        /// </summary>
        public Guid PolicyActionGUID
        {
            get
            {
                object value = ViewState["PolicyActionGUID"];
                if (value != null)
                {
                    if (value is System.Byte[])
                        return new Guid(value as Byte[]);
                }
                value = SecureQueryString["PolicyActionGUID"];
                if (value != null)
                {
                    Guid guidvalue = new Guid(value as String);
                    this.PolicyActionGUID = guidvalue;
                    return guidvalue;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set { this.ViewState["PolicyActionGUID"] = value.ToByteArray(); }
        }

        /// <summary>
        /// The query value is the enum's numeric value, read as a byte, for example "1" becomes
        /// (PolicyActionTypeEnum)1. It is stored in ViewState so later reads skip parsing. With no
        /// value anywhere it defaults to AcceptAction.
        /// </summary>
        public PolicyActionTypeEnum PolicyActionType
        {
            get
            {
                object value = ViewState["PolicyActionType"];
                if (value != null)
                {
                    return (PolicyActionTypeEnum)value;
                }
                value = SecureQueryString["PolicyActionType"];
                if (value != null)
                {
                    PolicyActionType = (PolicyActionTypeEnum)Convert.ToByte(value);
                    return (PolicyActionTypeEnum)Convert.ToByte(value);
                }
                return PolicyActionTypeEnum.AcceptAction;
            }
            set { this.ViewState["PolicyActionType"] = value; }
        }
        
        #endregion

        #region protected parameters

        /// <summary>
        /// Lazily fetched on first read. A null answer from the server is not cached, so each later
        /// read asks again. Assigning null forces a fresh fetch; BuildPage, the placeholder and
        /// Close do this.
        /// </summary>
        private ISettings PolicyActionSettings
        {
            get
            {
                if (_policyActionSettings == null)
                {
                    ISettings policyActionSettings = null;
                    // An empty range guid means a plain policy action; otherwise the
                    // range-specific advanced settings are requested with the same identity plus
                    // the range guid.
                    if (this.PolicyActionRangeGuid == Guid.Empty)
                    {
                        policyActionSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPolicyActionSettings(PolicyGUID, PolicyActionGUID, PolicyActionType, this.MailDirection);
                    }
                    else
                    {
                        policyActionSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetAdvancedPolicyActionSettings(PolicyGUID, PolicyActionGUID, this.PolicyActionRangeGuid, PolicyActionType, this.MailDirection);
                    }
                    if (policyActionSettings != null)
                    {
                        _policyActionSettings = policyActionSettings;
                    }
                }
                return _policyActionSettings;
            }
            set { _policyActionSettings = value; }
        }
        
        #endregion

        #region constructor and private parameters

        public ModalDialogConfigurePolicyAction()
        {
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region page building

        /// <summary>
        /// Builds nothing when there is no action guid. On the dialog's initializing pass the
        /// cached settings are dropped, so the plugin control is fed a fresh server copy rather
        /// than a previous one.
        /// </summary>
        protected override void BuildPage()
        {
            if (PolicyActionGUID == Guid.Empty) return;

            if (base.InitializeDialog) {
                this.PolicyActionSettings = null;
            }
            
            /* initialize controls */
            _errorMessage = new LiteralControl(string.Empty);

            // AcceptAction selects text 1 and every other type selects 2. A block action therefore
            // gets the title "Configure Policy Action :: Block action".
            int textID = (this.PolicyActionType == PolicyActionTypeEnum.AcceptAction
                           ? 1
                           : 2);
            
            base.Title = PellaLor.Common.Resources.Text.TextResource.GetText(base.LanguageID, TEXT_SECTION, 0, TEXT[0]) + " :: " + PellaLor.Common.Resources.Text.TextResource.GetText(base.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
            base.DoPostBackOnClose = false;

            _plcAdminControl = new PolicyActionDynamicControlsPlaceHolder(this);
            _plcAdminControl.ID = nameof(_plcAdminControl);
            // The placeholder parses this section ID back into the action guid. It compares
            // incoming section IDs with it to decide whether the plugin control should initialise
            // itself.
            _plcAdminControl.CurrentControlSectionID = PolicyActionGUID.ToString();

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = nameof(_btnSaveChanges);
            _btnSaveChanges.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.Save);
            _btnSaveChanges.Click += this.btnSaveChanges_Click;

            _btnCancel = new ExImageButton();
            _btnCancel.ID = nameof(_btnCancel);
            _btnCancel.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.Cancel);
            _btnCancel.Click += this.btnCancel_Click;
            
            // Delete is offered only for an existing action; the same check below decides whether
            // the button is placed.
            if (!this.CreateNew)
            {
                _btnDelete = new ExImageButton();
                _btnDelete.ID = nameof(_btnDelete);
                _btnDelete.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.Delete);
                _btnDelete.Click += this.btnDelete_Click;
            }
            
            _lblPolicyActionName = new Literal();
            _lblPolicyActionName.ID = nameof(_lblPolicyActionName);
            
            /* build your controls */
            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">" +
                                                 "<tr>" +
                                                 "<td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px\">"));
            // The outer table opened here is closed only at the end of BuildPage, after the
            // buttons go into the base class's bottom cells.
            this.Controls.Add(_lblPolicyActionName);
            this.Controls.Add(new LiteralControl("</td>" +
                                                 "</tr>" +
                                                 "<tr>" +
                                                    "<td height=\"9\" style=\"background-image:url('/img/hdot.gif');\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td>" +
                                                 "</tr>"));
            this.Controls.Add(new LiteralControl("<tr>" +
                                                 "<td>"));
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            // Sits directly inside the inner table; SetErrorMessage later fills it with red
            // markup.
            this.Controls.Add(_errorMessage);
            this.Controls.Add(new LiteralControl("<tr>" +
                                                 "<td>"));
            this.Controls.Add(_plcAdminControl);
            this.Controls.Add(new LiteralControl("</td>" +
                                                 "</tr>"));
            this.Controls.Add(new LiteralControl("</table></td></tr>"));

            if (!this.CreateNew)
            {
                base.LeftBottomCell.Controls.Add(_btnDelete);
            }
            base.RightBottomCell.Controls.Add(_btnSaveChanges);
            base.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            base.RightBottomCell.Controls.Add(_btnCancel);

            this.Controls.Add(new LiteralControl("</table>"));

            // Called last, once both buttons and the placeholder exist.
            base.SetPageAdministrationState();
        }

        #endregion
        
        /// <summary>
        /// Only the exception's Message is shown.
        /// </summary>
        private void SetErrorMessage(Exception ex) {
            SetErrorMessage(ex.Message);
        }

        /// <summary>
        /// The message is inserted as given into a red font tag followed by a line break.
        /// </summary>
        private void SetErrorMessage(string message)
        {
            _errorMessage.Text = "<font color=\"red\">" + message + "</font><br/>";
        }
        
        /// <summary>
        /// The delete call is chosen by the range guid, as for loading and saving. The cached
        /// policy list is cleared so lists are reread. The result string is "DELETE:{policy
        /// guid}:{action guid}:{action type as a number}".
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (PolicyActionRangeGuid == Guid.Empty)
            {
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.DeletePolicyAction(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionType, this.MailDirection);
            }
            else
            {
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.DeleteAdvancedPolicyAction(PolicyGUID, PolicyActionGUID, PolicyActionRangeGuid, this.PolicyActionType, this.MailDirection);
            }
            EnterpriseCacheManager.ClearPolicyList();
            this.Close("DELETE:" + this.PolicyGUID.ToString() + ":" + this.PolicyActionGUID.ToString() + ":" + Convert.ToByte(this.PolicyActionType));
        }
        
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// EnsureChildControls makes sure the placeholder and plugin control exist on this postback
        /// before they are read. If ValidateSettings fails, nothing is saved and the dialog stays
        /// open. The plugin's settings are passed cast to IPolicyActionSettings, which yields null
        /// if they are another type.
        /// </summary>
        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            EnsureChildControls();

            if (_plcAdminControl.AdminControl.ValidateSettings())
            {
                Guid policyActionRangeGuid = this.PolicyActionRangeGuid;
                if (policyActionRangeGuid.Equals(Guid.Empty))
                {
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionType, this.MailDirection, this._plcAdminControl.AdminControl.PluginSettings as IPolicyActionSettings);
                }
                else
                {
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetAdvancedPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionRangeGuid, this.PolicyActionType, this.MailDirection, this._plcAdminControl.AdminControl.PluginSettings as IPolicyActionSettings);
                }
                EnterpriseCacheManager.ClearPolicyList();
                // A newly created action closes with "SAVE:{policy guid}:{action guid}:{type
                // number}"; editing an existing one closes without a result string.
                if (this.CreateNew)
                {
                    this.Close("SAVE:" + this.PolicyGUID.ToString() + ":" + this.PolicyActionGUID.ToString() + ":" + Convert.ToByte(this.PolicyActionType));
                }
                else
                {
                    base.Close();
                }
            }
        }

        /// <summary>
        /// After the base handling, the dialog's SecurityType is passed on to the plugin control,
        /// and Save and Delete are enabled only when administration is allowed. Delete is skipped
        /// when it was never created.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            if (this._plcAdminControl.AdminControl != null)
            {
                this._plcAdminControl.AdminControl.SecurityType = base.SecurityType;
            }
            if (_btnSaveChanges != null)
            {
                this._btnSaveChanges.Enabled = adminAllowed;
            }
            if (this._btnDelete != null)
            {
                this._btnDelete.Enabled = adminAllowed;
            }
        }

        /// <summary>
        /// The helper looks up the plugin control for the action. Only when it succeeds and the
        /// control is a PolicyActionAdministration is the control configured with language,
        /// security, policy guid, mail direction, server handle, module guid and ID. The dialog
        /// also takes the control's size and shows its name. An exception is shown through
        /// SetErrorMessage; the helper's result is returned, which stays false only if the helper
        /// call itself threw.
        /// </summary>
        private bool GetPolicyActionAdministration(Guid policyActionGUID, ISettings policyActionSettings, out CustomPluginAdministration adminCtrl)
        {
            bool returnValue = false;
            adminCtrl = null;
            try
            {
                returnValue = PluginAdministrationHelper.GetPolicyActionAdministration(policyActionGUID, policyActionSettings, out adminCtrl);
                if (returnValue) {
                    if (adminCtrl != null && adminCtrl as PolicyActionAdministration != null) {
                        adminCtrl.LanguageID = base.LanguageID;
                        adminCtrl.SecurityType = this.SecurityType;
                        ((adminCtrl as PolicyActionAdministration).PolicyGUID) = PolicyGUID;
                        (adminCtrl as PolicyActionAdministration).MailDirection = this.MailDirection;
                        adminCtrl.ServerInteraction.RemotingHandle = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                        adminCtrl.ModuleGUID = policyActionGUID;
                        // The control ID is derived from the guid text and normalised by
                        // ASPNetHelper.
                        adminCtrl.ID = ASPNetHelper.NormalizeControlID(policyActionGUID.ToString());
                        base.Width = adminCtrl.Width;
                        base.Height = adminCtrl.Height;
                        _lblPolicyActionName.Text = adminCtrl.ModuleFullName;
                    }
                }
            }
            catch (Exception e)
            {
                this.SetErrorMessage(e);
            }
            return returnValue;
        }

        /// <summary>
        /// Clears the stored state so reusing the dialog does not carry over the previous action.
        /// The "MailDirection" entry is left in ViewState.
        /// </summary>
        public override void Close(string result)
        {
            // Dropping the cached settings and identity keys makes the next use of this dialog
            // read its identity from the query string again.
            this.PolicyActionSettings = null;
            this.ViewState["createNew"] = null;
            this.ViewState["PolicyGUID"] = null;
            this.ViewState["PolicyActionGUID"] = null;
            this.ViewState["PolicyActionType"] = null;
            this.ViewState["PARG"] = null;
            this.ViewState["usergroupID"] = null;
            // Built controls are removed before the base close runs.
            this.Controls.Clear();
            base.Close(result);
        }

        /// <summary>
        /// Placeholder that creates the plugin administration control for a section ID and exposes
        /// it to the dialog.
        /// </summary>
        private sealed class PolicyActionDynamicControlsPlaceHolder : PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder
        {
            private CustomPluginAdministration _adminCtrl;

            /// <summary>
            /// Gives the nested class access to the dialog's private settings and loader.
            /// </summary>
            private readonly ModalDialogConfigurePolicyAction _parent;
            
            public PolicyActionDynamicControlsPlaceHolder(ModalDialogConfigurePolicyAction parent)
            {
                this._parent = parent;
            }

            /// <summary>
            /// For a Control section the parent's cached settings are dropped first, so they are
            /// refetched. The section ID must be a guid string, or the Guid constructor throws. The
            /// control is added only when loading succeeds. It is told to initialise itself only
            /// for the dialog's current section during the initializing pass.
            /// </summary>
            protected override void CreateDynamicControls(string controlSectionID, PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder.ControlSectionType controlSectionType)
            {
                if (controlSectionType == PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder.ControlSectionType.Control)
                {
                    this._parent.PolicyActionSettings = null;
                }
                if (this._parent.GetPolicyActionAdministration(new Guid(controlSectionID), this._parent.PolicyActionSettings, out _adminCtrl))
                {
                    _adminCtrl.InitializePluginControl = controlSectionID == this.CurrentControlSectionID && this._parent.InitializeDialog;
                    
                    this.Controls.Add(_adminCtrl);
                }
            }

            /// <summary>
            /// Forces child control creation before returning the field. The result is null when no
            /// administration control was created.
            /// </summary>
            public BasePluginAdministration AdminControl
            {
                get
                {
                    this.EnsureChildControls();
                    return _adminCtrl;
                }
            }
        }
    }
}
