/*
 * Shows a modal dialog where an administrator configures one plugin service and starts or stops
 * it. The service GUID comes from the secure query string on the first request and is then kept in
 * view state as a byte array, together with the dirty flag, the started flag and the settings
 * object. BuildPage lays out the header, the error area and a dynamic placeholder, and the
 * placeholder calls back into the dialog to create the plugin's own administration control.
 * OnPreRender then reads that control for the heading text and to decide whether the start/stop
 * panel is shown. Toggling the service marks the dialog dirty, so that a later close or cancel
 * reloads the parent, and Close clears every view state key the dialog uses.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlTypes;
using System.ServiceProcess;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Administration.Controls.Plugin;


namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogConfigurePluginService : SecureModalDialog, IEnterpriseTextSection
    {
        #region Constructor region

        public ModalDialogConfigurePluginService()
        {
            // The dialog has a fixed size of 600 by 500 pixels.
            Width = System.Web.UI.WebControls.Unit.Pixel(600);
            Height = System.Web.UI.WebControls.Unit.Pixel(500);
        }

        #endregion

        #region Text resource region

        /// <summary>
        /// Each constant is both an index into TEXT and the text ID passed to TextResource.GetText
        /// under TEXT_SECTION, with TEXT[index] as the English fallback, so the constants and the
        /// array must stay aligned.
        /// </summary>
        private const int TextResource_PluginService = 0;
        private const int TextResource_ServiceState = 1;
        private const int TextResourse_StartService = 2;
        private const int TextResource_StopService = 3;
        private const int TextResource_ConfigurePluginService = 4;
        private const int TextResource_SavePluginService = 5;
        private const int TextResource_CancelPluginService = 6;
        private const int TextResource_ClosePluginConfiguration = 7;
        private const string TEXT_SECTION = "EnterpriseModalDialogConfigurePluginService";

        private static readonly string[] TEXT = new string[] {
            "Plugin Service",
            "Service state",
            "Start service",
            "Stop service",
            "Configure Plugin Service",
            "Save Plugin settings",
            "Cancel Plugin changes",
            "Close Plugin configuration"
        };

        #endregion

        #region Properties region

        /// <summary>
        /// Set only by the start/stop toggle, and a missing view state entry reads as false; close
        /// and cancel copy it into DoPostBackOnClose.
        /// </summary>
        private bool IsDirty
        {
            get
            {
                object obj = ViewState["IsDirty"];
                return (obj != null && Convert.ToBoolean(obj));
            }
            set { ViewState["IsDirty"] = value;
            }
        }

        /// <summary>
        /// _isStarted defaults to true, so when neither view state nor the installation details
        /// know the service, the dialog treats it as running and offers Stop.
        /// </summary>
        private bool _isStarted = true;
        public bool IsStarted
        {
            get
            {
                // Once a value is stored in view state it wins; otherwise the installation details
                // are read, and the result is stored through the setter so later postbacks skip
                // the lookup.
                object obj = ViewState["IsStarted"];
                if (obj != null)
                {
                    _isStarted = Convert.ToBoolean(obj);
                }
                else
                {
                    InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
                    if (details != null)
                    {
                        InstallationDetails.PluginServiceInformation srv = details.GetPluginService(PluginServiceGUID);
                        
                        if (srv != null)
                        {
                            
                            // Assigning the property rather than the field writes both _isStarted
                            // and view state.
                            IsStarted = srv.IsStarted;
                        }
                    }
                }
                return _isStarted;
            }
            set
            {
                ViewState["IsStarted"] = _isStarted = value;
            }
        }

        private Guid _usergroupID = Guid.Empty;

        private Guid _pluginServiceGUID = Guid.Empty;
        public Guid PluginServiceGUID
        {
            get
            {
                // Guid.Empty means not yet resolved in this request; view state holds the GUID as
                // the 16-byte array that the setter writes.
                if (_pluginServiceGUID == Guid.Empty)
                {
                    object obj = ViewState["PluginServiceGUID"];
                    if (obj != null && obj is byte[])
                    {
                        _pluginServiceGUID = new Guid(obj as byte[]);
                    }
                    else
                    {
                        // On the first request the GUID is read from the secure query string and
                        // stored through the setter. A missing key leaves it empty, which makes
                        // BuildPage build nothing, and a value that is not a GUID string makes the
                        // Guid constructor throw.
                        string pluginServiceGUID = ((NameValueCollection)SecureQueryString)["PluginServiceGUID"];
                        obj = pluginServiceGUID;
                        if (pluginServiceGUID != null)
                        {
                            _pluginServiceGUID = new Guid(obj as string);
                            PluginServiceGUID = _pluginServiceGUID;
                        }
                    }
                    
                }
                return _pluginServiceGUID;
            }
            set
            {
                _pluginServiceGUID = value;
                ViewState["PluginServiceGUID"] = _pluginServiceGUID.ToByteArray();
            }
        }

        private ISettings _pluginServiceSettings;
        /// <summary>
        /// Returns null while no GUID is known. Otherwise it fetches the settings from the admin
        /// interaction once and keeps them in view state, and setting null forces the next read to
        /// fetch them again.
        /// </summary>
        private ISettings PluginServiceSettings
        {
            get
            {
                if (PluginServiceGUID != Guid.Empty)
                {
                    _pluginServiceSettings = ViewState["PluginServiceSettings"] as ISettings;
                    if (_pluginServiceSettings == null)
                    {
                        ViewState["PluginServiceSettings"] = _pluginServiceSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPluginServiceSettings(PluginServiceGUID);
                    }
                    return _pluginServiceSettings;
                }
                return null;
            }
            set
            {
                ViewState["PluginServiceSettings"] = _pluginServiceSettings = value;
            }
        }

        #endregion

        #region Controls

        private System.Web.UI.LiteralControl _errorMessage;
        private ExImageButton _btnCancel;
        private ExImageButton _btnClose;
        private ExImageButton _btnToggleServiceStatus;
        private System.Web.UI.WebControls.Literal _lblServiceState;
        private System.Web.UI.Control _pnlServiceState;
        private System.Web.UI.WebControls.Literal _lblPluginServiceName;
        private PluginServiceDynamicControlsPlaceHolder _plcAdminControl;
        #endregion

        protected override void CreateChildControls()
        {
            // The localized title is set before the base builds its children.
            Title = TextResource.GetText(LanguageID, TEXT_SECTION, TextResource_ConfigurePluginService, TEXT[TextResource_ConfigurePluginService]);

            base.CreateChildControls();
            ChildControlsCreated = true;
        }
        
        protected override void BuildPage()
        {
            //Don't build if there is no plugin service
            if (PluginServiceGUID == Guid.Empty) return;

            // On a fresh open, settings left in view state are dropped so that the dialog loads
            // current ones from the server.
            if (InitializeDialog)
            {
                PluginServiceSettings = null;
            }
            _pluginServiceSettings = PluginServiceSettings;

            // Closing reloads the parent only when a close or cancel follows a start/stop toggle;
            // see _btnClose_Click and _btnCancel_Click.
            DoPostBackOnClose = false;

            // The placeholder gets the service GUID string as its current section ID;
            // CreateDynamicControls parses it back into a Guid to build the plugin's admin
            // control.
            _plcAdminControl = new PluginServiceDynamicControlsPlaceHolder(this);
            _plcAdminControl.ID = "_plcAdminControl";
            _plcAdminControl.CurrentControlSectionID = PluginServiceGUID.ToString();


            InstallationDetails.PluginServiceInformation plugin = GetPluginServiceDetails(PluginServiceGUID);
            // The literal stays empty unless the installation details mark the service as
            // certified, in which case it shows the certified icon.
            System.Web.UI.LiteralControl isCertifiedImage = new System.Web.UI.LiteralControl("");
            if (plugin != null && plugin.IsCertified)
            {
                isCertifiedImage.Text = "<img src=\"img/pluginCertified.png\" style=\"border-width:0px;\"/>";
            }
            
            // _errorMessage sits inside the inner table, so AppendErrorMessage adds whole table
            // rows to it.
            _errorMessage = new System.Web.UI.LiteralControl("");

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextResource_CancelPluginService, TEXT[TextResource_CancelPluginService]);
            _btnCancel.Click += _btnCancel_Click;

            _btnClose = new ExImageButton();
            _btnClose.ID = "_btnClose";
            _btnClose.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextResource_ClosePluginConfiguration, TEXT[TextResource_ClosePluginConfiguration]);
            _btnClose.Click += _btnClose_Click;

            _btnToggleServiceStatus = new ExImageButton();
            _btnToggleServiceStatus.ID = "_btnToggleServiceStatus";
            // The button is labelled with the action it will take: Stop while the service is
            // started, Start while it is stopped.
            var serviceStatusTextResource = IsStarted ? TextResource_StopService : TextResourse_StartService;
            _btnToggleServiceStatus.Text = TextResource.GetText(LanguageID, TEXT_SECTION, serviceStatusTextResource, TEXT[serviceStatusTextResource]);
            _btnToggleServiceStatus.Click += _btnToggleServiceStatus_Click;

            _lblServiceState = new System.Web.UI.WebControls.Literal();
            _lblServiceState.ID = "_lblServiceState";
            // Phrase 18 of CommonPhrases is shown while the service is started and phrase 19
            // otherwise; the toggle handler uses the same pair.
            var textUnknown = IsStarted ? 18 : 19;
            _lblServiceState.Text = "<i>" + CommonPhrases.GetText(LanguageID, textUnknown) + "</i>";

            _pnlServiceState = new System.Web.UI.Control();
            _pnlServiceState.ID = "_pnlServiceState";
            

            _lblPluginServiceName = new System.Web.UI.WebControls.Literal();
            _lblPluginServiceName.ID = "_lblPluginServiceName";

            #region Controls

            // The outer table has a header row with the service name and the certified icon, then
            // a row holding an inner table for errors and the plugin's own controls.
            Controls.Add(new System.Web.UI.LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));
            Controls.Add(new System.Web.UI.LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">"));
            Controls.Add(_lblPluginServiceName);
            Controls.Add(new System.Web.UI.LiteralControl("</td><td>"));
            Controls.Add(isCertifiedImage);
            Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td colspan=\"2\">"));
            Controls.Add(new System.Web.UI.LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(_errorMessage);

            Controls.Add(new System.Web.UI.LiteralControl("<tr><td>"));
            Controls.Add(_plcAdminControl);
            Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));


            Controls.Add(new System.Web.UI.LiteralControl("</table></td></tr>"));

            // The state label and the toggle button go in the dialog's left bottom cell, next to
            // Close in the right cell.
            _pnlServiceState.Controls.Add(new System.Web.UI.LiteralControl(TextResource.GetText(LanguageID, TEXT_SECTION, TextResource_ServiceState, TEXT[TextResource_ServiceState]) + ": "));
            _pnlServiceState.Controls.Add(_lblServiceState);
            _pnlServiceState.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;"));
            _pnlServiceState.Controls.Add(_btnToggleServiceStatus);
            
            LeftBottomCell.Controls.Add(_pnlServiceState);
            RightBottomCell.Controls.Add(_btnClose);

            


            Controls.Add(new System.Web.UI.LiteralControl("</table>"));
            #endregion

            // Runs last so that every control it may adjust has already been created.
            SetPageAdministrationState();
        }

        void _btnClose_Click(object sender, EventArgs e)
        {
            // The parent is reloaded on close only if the service was started or stopped while the
            // dialog was open.
            DoPostBackOnClose = IsDirty;
            Close();
        }

        #region SetPageAdministrationState

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Reading AdminControl calls EnsureChildControls on the placeholder, so the plugin
            // control is built by now. Its module name fills the header, and its
            // ServiceStatusVisible flag decides whether the start/stop panel is shown.
            if (_plcAdminControl.AdminControl != null)
            {
                _lblPluginServiceName.Text = _plcAdminControl.AdminControl.ModuleFullName;
                _pnlServiceState.Visible = (_plcAdminControl.AdminControl as PluginServiceAdministration).ServiceStatusVisible;
            }
        }

        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            if (_plcAdminControl.AdminControl != null)
            {
                // The plugin control inherits the dialog's security type, so it can restrict its
                // own inputs.
                _plcAdminControl.AdminControl.SecurityType = SecurityType;
            }


            // Only a global admin may start or stop a service. While the panel is visible, a
            // service marked as a system plugin can't be toggled by anyone.
            _btnToggleServiceStatus.Enabled = EnterpriseSecurityManager.GetUserSecurityType() == SecurityTypeEnum.GlobalAdmin;
            

            if (_pnlServiceState.Visible)
            {
                var srv = GetPluginServiceDetails(PluginServiceGUID);
                if (srv != null && srv.IsSystemPlugin)
                {
                    _btnToggleServiceStatus.Enabled = false;
                }
            }
        }

        #endregion

        #region Private methods

        private void AppendErrorMessage(Exception ex)
        {
            AppendErrorMessage(ex.Message);
        }

        private void AppendErrorMessage(string message)
        {
            // EnsureChildControls makes sure _errorMessage exists even when this is called before
            // the page is built; messages accumulate within one request.
            EnsureChildControls();
            _errorMessage.Text += "<tr><td><font color=\"red\">" + message + "</font></td></tr>";
        }

        /// <summary>
        /// Returns null when the installation details are unavailable or when GetPluginService
        /// returns null for the GUID.
        /// </summary>
        private static InstallationDetails.PluginServiceInformation GetPluginServiceDetails(Guid pluginServiceModuleGUID)
        {
            InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
            if (details != null)
            {
                return details.GetPluginService(pluginServiceModuleGUID);
            }
            return null;
        }
    
        /// <summary>
        /// Loads the plugin's admin control from the file and type recorded in the installation
        /// details, then wires it to the user group, module GUID, admin interaction, language and
        /// user time zone. Its ID is the normalized GUID string. An exception is shown as an error
        /// row, and whenever no control results a generic error row is added too, so a failure can
        /// show two rows.
        /// </summary>
        private bool GetPluginServiceAdministration(Guid pluginServiceModuleGUID,
                                                    ISettings pluginServiceSettings,
                                                    out CustomPluginAdministration adminCtrl)
        {
            adminCtrl = null;

            InstallationDetails.PluginServiceInformation pluginService = GetPluginServiceDetails(pluginServiceModuleGUID);
            if (pluginService != null)
            {
                try
                {
                    string filename = pluginService.Filename;
                    Type adminTypeName = pluginService.AdminTypeName;

                    BasePluginAdministration pluginAdmin;

                    // Creation counts as successful only if CreatePluginAdmin returns true and the
                    // object is a CustomPluginAdministration.
                    if (BasePluginAdministration.CreatePluginAdmin(filename, 
                                                                   adminTypeName.FullName,
                                                                   pluginServiceSettings,
                                                                   out pluginAdmin) 
                        && 
                        pluginAdmin is CustomPluginAdministration)
                    {

                        adminCtrl = pluginAdmin as CustomPluginAdministration;
                        adminCtrl.UsergroupID = UsergroupID;
                        adminCtrl.ModuleGUID = pluginServiceModuleGUID;
                        adminCtrl.ServerInteraction.RemotingHandle = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                        adminCtrl.LanguageID = LanguageID;
                        adminCtrl.TimeZone = EnterpriseSecurityManager.GetUserTimeZone();
                        ((System.Web.UI.Control)adminCtrl).ID = ASPNetHelper.NormalizeControlID(pluginServiceModuleGUID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    AppendErrorMessage(ex);
                }
            }

            if (adminCtrl == null)
            {
                AppendErrorMessage("Could not create Plugin Service Administration");
            }

            return (adminCtrl != null);
        }

        private void _btnToggleServiceStatus_Click(object sender, EventArgs e)
        {
            // IsDirty is set before the server call, so it stays set even if the start or stop
            // call throws.
            IsDirty = true;
            if (IsStarted)
            {
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.StopPluginService(PluginServiceGUID);
            }
            else
            {
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.StartPluginService(PluginServiceGUID);
            }
            // The flag is flipped locally rather than re-read from the installation details, and
            // the button label and state text are rebuilt from the new value with the same IDs
            // that BuildPage uses.
            IsStarted = !IsStarted;
            var textResourceID = IsStarted ? TextResource_StopService : TextResourse_StartService;
            _btnToggleServiceStatus.Text = TextResource.GetText(LanguageID, TEXT_SECTION, textResourceID, TEXT[textResourceID]);
            var textResourceState = IsStarted ? 18 : 19;
            _lblServiceState.Text = "<i>" + CommonPhrases.GetText(LanguageID, textResourceState) + "</i>";
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            // Same rule as close: the parent is reloaded only after a start/stop toggle.
            DoPostBackOnClose = IsDirty;
            Close();
        }

        public override void Close(string result)
        {

            // Every view state key this dialog uses is dropped, so the next open reads the GUID,
            // state and settings afresh; the child controls are cleared before the base closes.
            PluginServiceSettings = null;

            ViewState["IsDirty"] = null;
            ViewState["IsStarted"] = null;
            ViewState["UserGroupID"] = null;
            ViewState["PluginServiceGUID"] = null;
            ViewState["PluginServiceSettings"] = null;


            Controls.Clear();
            base.Close(result);
        }

        #endregion

        #region PluginDynamicControlsPlaceHolder region

        /// <summary>
        /// Hosts the plugin's admin control. The base placeholder drives CreateDynamicControls with
        /// a section ID, and this class calls back into the dialog for the settings and for
        /// creating the control.
        /// </summary>
        private sealed class PluginServiceDynamicControlsPlaceHolder : DynamicControlsPlaceHolder
        {
            public PluginServiceDynamicControlsPlaceHolder(ModalDialogConfigurePluginService parent)
            {
                _parent = parent;
            }

            private readonly ModalDialogConfigurePluginService _parent;
            private CustomPluginAdministration _adminCtrl;

            protected override void CreateDynamicControls(string controlSectionID, ControlSectionType controlSectionType)
            {
                // On a rebuild the cached settings are dropped, so the plugin receives freshly
                // loaded ones.
                if (controlSectionType == ControlSectionType.SectionNeedsRebuild)
                {
                    _parent.PluginServiceSettings = null;
                }

                if (_parent.GetPluginServiceAdministration(new Guid(controlSectionID), _parent.PluginServiceSettings, out _adminCtrl))
                {
                    // The plugin initializes its controls only for the current section and only on
                    // the dialog's first build.
                    _adminCtrl.InitializePluginControl = controlSectionID == CurrentControlSectionID && _parent.InitializeDialog;
                    Controls.Add(_adminCtrl);
                }
            }

            public CustomPluginAdministration AdminControl
            {
                get
                {
                    // EnsureChildControls runs CreateDynamicControls if it hasn't run yet; the
                    // result stays null when creation failed.
                    EnsureChildControls();
                    return _adminCtrl;
                }
            }
        }

        #endregion
    }
}
