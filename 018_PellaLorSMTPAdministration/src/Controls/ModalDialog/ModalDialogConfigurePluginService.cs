/*
 * Shows a secured modal dialog that hosts a plugin's own administration control for one plugin
 * service, shows whether that service is running and lets an administrator start or stop it. The
 * service GUID comes from view state or the secure query string. BuildPage uses it to find the
 * service's row in the cached installation details, load its settings, and lay out an HTML table
 * around a placeholder that builds the plugin control through GetPluginServiceAdministration.
 * IsDirty, IsStarted, the GUID and the settings persist in view state across postbacks, and Close
 * clears them. The close and cancel handlers post back to the caller only after the toggle handler
 * has set IsDirty.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogConfigurePluginService : PellaLor.Common.Web.Controls.SecureModalDialog, PellaLor.SMTP.Resources.Text.ISMTPTextSection, PellaLor.Common.Resources.Text.ITextSection
    {
        /// <summary>
        /// These serve both as indexes into TEXT and as resource IDs for TextResource.GetText, so
        /// each value must match its string's position in TEXT.
        /// </summary>
        const int TextResource_PluginService = 0;
        const int TextResource_ServiceState = 1;
        const int TextResourse_StartService = 2;
        const int TextResource_StopService = 3;
        const int TextResource_ConfigurePluginService = 4;
        const int TextResource_SavePluginService = 5;
        const int TextResource_CancelPluginService = 6;
        const int TextResource_ClosePluginConfiguration = 7;

        const string TEXT_SECTION = "SMTPModalDialogConfigurePluginService";
        /// <summary>
        /// Fallback strings, passed as the last argument of each GetText call and ordered like the
        /// constants above; for example, index 4 gives the dialog title.
        /// </summary>
        static readonly string[] TEXT = new string[] { "Plugin Service", "Service state", "Start service", "Stop service", "Configure Plugin Service", "Save Plugin settings", "Cancel Plugin changes", "Close Plugin configuration" };

        #region Member variables
        Guid _usergroupID;
        Guid _pluginServiceGUID;
        /// <summary>
        /// Backing field for IsStarted; it starts true, so that value is returned when neither view
        /// state nor the installation details provide a state.
        /// </summary>
        Boolean _isStarted;
        /// <summary>
        /// Backing field for PluginServiceSettings; BuildPage also assigns it directly after
        /// reading the property.
        /// </summary>
        PellaLor.Common.Plugin.v1.ISettings _pluginServiceSettings;

        /// <summary>
        /// Receives the red error rows added by AppendErrorMessage; it sits inside the inner table,
        /// so each message renders as its own row.
        /// </summary>
        LiteralControl _errorMessage;

        PellaLor.Common.Web.Controls.ExImageButton _btnCancel;
        PellaLor.Common.Web.Controls.ExImageButton _btnClose;

        PellaLor.Common.Web.Controls.ExImageButton _btnToggleServiceStatus;
        Literal _lblServiceState;
        Control _pnlServiceState;

        Literal _lblPluginServiceName;

        PluginServiceDynamicControlsPlaceHolder _plcAdminControl;
        #endregion

        #region Nested class - PluginServiceDynamicControlsPlaceHolder
        /// <summary>
        /// Builds the plugin's administration control for a section ID that is the service GUID as
        /// a string. It keeps a back reference to the dialog to reach its settings, its helpers and
        /// its InitializeDialog flag.
        /// </summary>
        sealed class PluginServiceDynamicControlsPlaceHolder : PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder
        {
            ModalDialogConfigurePluginService _parent;
            PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> _adminCtrl;

            public PluginServiceDynamicControlsPlaceHolder(ModalDialogConfigurePluginService parent)
            {
                _parent = parent;
            }

            protected override void CreateDynamicControls(string controlSectionID, PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder.ControlSectionType controlSectionType)
            {
                // For any section type other than PlaceHolder, the dialog's settings are cleared,
                // so the PluginServiceSettings getter used just below fetches them again from the
                // factory and stores them in view state.
                if (controlSectionType != PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder.ControlSectionType.PlaceHolder)
                {
                    _parent.PluginServiceSettings = null;
                    // get the service settings for this service
                }

                // controlSectionID must parse as a Guid, because new Guid throws on any other
                // string. If creation fails, an error row has already been added and _adminCtrl
                // stays null, so nothing is added.
                if (_parent.GetPluginServiceAdministration(new Guid(controlSectionID), _parent.PluginServiceSettings, out _adminCtrl))
                {
                    // Ensure we initilize plugin control on post
                    _adminCtrl.InitializePluginControl = (controlSectionID == CurrentControlSectionID && _parent.InitializeDialog);

                    // Add administration control to our own controls to ensure
                    // events are caught by framework
                    Controls.Add(_adminCtrl);
                }
            }

            /// <summary>
            /// EnsureChildControls makes sure the child controls exist before the field is read; a
            /// null result means no administration control was created.
            /// </summary>
            public PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> AdminControl
            {
                get
                {
                    EnsureChildControls();
                    return _adminCtrl;
                }
            }
        }
        #endregion

        /// <summary>
        /// The dialog is fixed at 600 by 500 pixels; IsStarted defaults to true until view state or
        /// the installation details say otherwise.
        /// </summary>
        public ModalDialogConfigurePluginService() :
            base()
        {
            // default attribute values
            this._usergroupID = Guid.Empty;

            this._pluginServiceGUID = Guid.Empty;

            this._isStarted = true;

            this.Width = Unit.Pixel(600);
            this.Height = Unit.Pixel(500);
        }

        #region Properties
        /// <summary>
        /// Only the toggle handler sets this; a missing view state entry reads as false, and Close
        /// removes the entry.
        /// </summary>
        bool IsDirty
        {
            get
            {
                Object obj = ViewState["IsDirty"];

                if (obj == null)
                {
                    return false;
                }

                return Convert.ToBoolean(obj);
            }
            set
            {
                ViewState["IsDirty"] = value;
            }
        }

        /// <summary>
        /// A value in view state wins. Otherwise the service's row in the cached installation
        /// details is read and written back through the setter, so later reads skip the lookup. If
        /// no row matches, the current field value is returned; if the conversion throws, an error
        /// row is also added.
        /// </summary>
        public Boolean IsStarted
        {
            get
            {
                Object obj = ViewState["IsStarted"];
                if (obj != null)
                {
                    _isStarted = Convert.ToBoolean(obj);
                }
                else
                {
                    PellaLor.SMTP.Data.Schemas.InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
                    if (installationDetails != null)
                    {
                        // The filter compares PluginModuleGUID with the GUID's default hyphenated
                        // string form; the first matching row supplies IsStarted.
                        DataRow[] row = installationDetails.PluginService.Select("PluginModuleGUID='" + PluginServiceGUID.ToString() + "'");
                        if (row.Length > 0)
                        {
                            try
                            {
                                this.IsStarted = Convert.ToBoolean(row[0]["IsStarted"]);
                            }
                            catch (Exception exc)
                            {
                                AppendErrorMessage(exc);
                            }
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

        /// <summary>
        /// Resolves lazily: first the field, then the 16-byte array in view state, then the secure
        /// query string. A query string value is parsed and stored through the setter. The result
        /// stays Guid.Empty when none of these has a value, and BuildPage treats that as no service
        /// selected.
        /// </summary>
        public Guid PluginServiceGUID
        {
            get
            {
                if (_pluginServiceGUID == Guid.Empty)
                {
                    Object obj = ViewState["PluginServiceGUID"];
                    if ((obj != null) && (obj is Byte[]))
                    {
                        _pluginServiceGUID = new Guid(obj as Byte[]);
                    }
                    else if ((obj = SecureQueryString["PluginServiceGUID"]) != null)
                    {
                        // new Guid throws a FormatException when the query string value is not a
                        // valid GUID.
                        _pluginServiceGUID = new Guid(obj as String);
                        this.PluginServiceGUID = _pluginServiceGUID;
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

        /// <summary>
        /// Returns null while no GUID is known. Otherwise it uses the copy in view state, or
        /// fetches the settings from the factory and stores them there, so the settings object must
        /// be something view state can persist. Setting null forces a fresh fetch on the next read.
        /// </summary>
        PellaLor.Common.Plugin.v1.ISettings PluginServiceSettings
        {
            get
            {
                if (this.PluginServiceGUID != Guid.Empty)
                {
                    _pluginServiceSettings = ViewState["PluginServiceSettings"] as PellaLor.Common.Plugin.v1.ISettings;
                    if (_pluginServiceSettings == null)
                    {
                        ViewState["PluginServiceSettings"] = _pluginServiceSettings = SMTPAdministrationFactory.Current.GetPluginServiceSettings(this.PluginServiceGUID);
                    }
                    return _pluginServiceSettings;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ViewState["PluginServiceSettings"] = _pluginServiceSettings = value;
            }
        }
        #endregion

        // Routines
        protected override void CreateChildControls()
        {
            // Set title
            base.Title = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextResource_ConfigurePluginService, TEXT[TextResource_ConfigurePluginService]);

            // The title is assigned before the base builds the dialog's controls.
            base.CreateChildControls();

            base.ChildControlsCreated = true;
        }

        /// <summary>
        /// Order matters here. On first display (InitializeDialog) the settings are reset so a
        /// fresh copy is loaded. Then the placeholder gets the GUID as its current section, so the
        /// matching administration control is created and initialised.
        /// </summary>
        protected override void BuildPage()
        {
            if (this.PluginServiceGUID == Guid.Empty)
            {
                // No plugin service selected
                return;
            }

            if (InitializeDialog)
            {
                this.PluginServiceSettings = null;
            }
            // Reading the property refills view state from the factory when it was just cleared.
            _pluginServiceSettings = this.PluginServiceSettings;

            // The caller is only posted back on close when the close or cancel path finds the state dirty.
            this.DoPostBackOnClose = false;

            // create our adminctrl place holder
            _plcAdminControl = new PluginServiceDynamicControlsPlaceHolder(this);
            _plcAdminControl.ID = "_plcAdminControl";
            // This is the string CreateDynamicControls compares controlSectionID against when
            // deciding whether to set InitializePluginControl.
            _plcAdminControl.CurrentControlSectionID = this.PluginServiceGUID.ToString();

            DataRow serviceDetails = GetPluginServiceDetails(this.PluginServiceGUID);

            LiteralControl litCertified;
            litCertified = new LiteralControl("");
            // The certified image is shown only when the service row exists and its isCertified
            // value converts to true; otherwise the literal renders empty.
            if ((serviceDetails != null) && (Convert.ToBoolean(serviceDetails["isCertified"]) == true))
            {
                // Provide certified logo in top
                litCertified.Text = "<img src=\"images/pluginCertified.png\" style=\"border-width:0px;\"/>";
            }

            // This is created before the IsStarted reads below, because the IsStarted getter can
            // call AppendErrorMessage, which writes into this literal.
            _errorMessage = new LiteralControl("");   // Assign a valid blank object reference

            // define cancelbutton
            _btnCancel = new PellaLor.Common.Web.Controls.ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextResource_CancelPluginService, TEXT[TextResource_CancelPluginService]);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            _btnClose = new PellaLor.Common.Web.Controls.ExImageButton();
            _btnClose.ID = "_btnClose";
            _btnClose.Text = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextResource_ClosePluginConfiguration, TEXT[TextResource_ClosePluginConfiguration]);
            _btnClose.Click += new EventHandler(_btnClose_Click);

            _btnToggleServiceStatus = new PellaLor.Common.Web.Controls.ExImageButton();
            _btnToggleServiceStatus.ID = "_btnToggleServiceStatus";
            // A running service offers Stop and a stopped one offers Start; for example, IsStarted
            // true picks index 3.
            Int32 textResourceID = this.IsStarted ? TextResource_StopService : TextResourse_StartService;
            _btnToggleServiceStatus.Text = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, textResourceID, TEXT[textResourceID]);
            _btnToggleServiceStatus.Click += new EventHandler(_btnToggleServiceStatus_Click);

            _lblServiceState = new Literal();
            _lblServiceState.ID = "_lblServiceState";
            // Phrase 18 is used when the service is started and 19 when it is stopped; the toggle
            // handler picks the same pair again after a change.
            int serviceID = this.IsStarted ? 18 : 19;
            _lblServiceState.Text = "<i>" + PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, serviceID) + "</i>";

            _pnlServiceState = new Control();
            _pnlServiceState.ID = "_pnlServiceState";

            _lblPluginServiceName = new Literal();
            _lblPluginServiceName.ID = "_lblPluginServiceName";

            // The outer table has a header row with the plugin name and the certified image, then
            // a row holding an inner table for the error rows and the admin control. The final
            // literal, added after the bottom cells are filled, closes the outer table.
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));
            Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">"));
            Controls.Add(_lblPluginServiceName);
            Controls.Add(new LiteralControl("</td><td>"));
            Controls.Add(litCertified);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            Controls.Add(_errorMessage);
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_plcAdminControl);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("</table></td></tr>"));

            // The state label and toggle button form one panel in the dialog's bottom-left cell,
            // and the close button goes in the bottom-right cell.
            _pnlServiceState.Controls.Add(new LiteralControl(PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, TextResource_ServiceState, TEXT[TextResource_ServiceState]) + ": "));
            _pnlServiceState.Controls.Add(_lblServiceState);
            _pnlServiceState.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
            _pnlServiceState.Controls.Add(_btnToggleServiceStatus);

            base.LeftBottomCell.Controls.Add(_pnlServiceState);
            base.RightBottomCell.Controls.Add(_btnClose);

            Controls.Add(new LiteralControl("</table>"));

            // Ensure that base page manager defines state correct
            SetPageAdministrationState();
        }

        /// <summary>
        /// The caller is posted back only if the service was started or stopped during this dialog
        /// session.
        /// </summary>
        void _btnClose_Click(object sender, EventArgs e)
        {
            // Signal to calling object that something might have been changed
            DoPostBackOnClose = IsDirty;
            Close();
        }

        /// <summary>
        /// The plugin name and the state panel's visibility are taken from the plugin control late
        /// in the page cycle. Reading AdminControl builds the control first if needed, and the
        /// plugin decides whether the state panel shows.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (_plcAdminControl.AdminControl != null)
            {
                _lblPluginServiceName.Text = _plcAdminControl.AdminControl.ModuleFullName;
                _pnlServiceState.Visible = (_plcAdminControl.AdminControl as PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginServiceAdministration).ServiceStatusVisible;
            }
        }

        /// <summary>
        /// Passes the dialog's security type on to the plugin control. The toggle is enabled only
        /// for users whose security type is Administrator, and it is disabled again for system
        /// plugins while the state panel is visible.
        /// </summary>
        protected override void SetPageAdministrationState(Boolean adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);

            if (_plcAdminControl.AdminControl != null)
            {
                _plcAdminControl.AdminControl.SecurityType = this.SecurityType;
            }

            _btnToggleServiceStatus.Enabled = SMTPSecurityManager.GetUserSecurityType() == PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.Administrator;

            if (_pnlServiceState.Visible)
            {
                DataRow serviceDetails = GetPluginServiceDetails(this.PluginServiceGUID);
                if ((serviceDetails != null) && (Convert.ToBoolean(serviceDetails["IsSystemPlugin"]) == true))
                {
                    _btnToggleServiceStatus.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Adds the exception's message as an error row.
        /// </summary>
        void AppendErrorMessage(Exception ex)
        {
            AppendErrorMessage(ex.Message);
        }

        /// <summary>
        /// Calling EnsureChildControls first makes sure _errorMessage exists. Messages accumulate,
        /// each as its own red table row.
        /// </summary>
        void AppendErrorMessage(String message)
        {
            // Be sure we have initialized all controls
            this.EnsureChildControls();

            _errorMessage.Text += "<tr><td><font color=\"red\">" + message + "</font></td></tr>";
        }

        /// <summary>
        /// Returns the first installation-details row whose PluginModuleGUID matches, or null when
        /// the details or the row are missing.
        /// </summary>
        DataRow GetPluginServiceDetails(Guid pluginServiceModuleGUID)
        {
            PellaLor.SMTP.Data.Schemas.InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);
            if (installationDetails != null)
            {
                DataRow[] row = installationDetails.PluginService.Select("PluginModuleGUID='" + pluginServiceModuleGUID.ToString() + "'");
                if (row.Length > 0)
                {
                    return row[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when a control was created and it is a CustomPluginAdministration. In
        /// every other case (no row, creation returned false, a different type, or an exception)
        /// adminCtrl is null and a generic error row is added, after the exception's own message
        /// when there was one.
        /// </summary>
        Boolean GetPluginServiceAdministration(Guid pluginServiceModuleGUID, PellaLor.Common.Plugin.v1.ISettings pluginServiceSettings, out PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
        {
            Boolean retVal = false;

            adminCtrl = null;

            // Get pluginservice
            DataRow serviceDetails = GetPluginServiceDetails(pluginServiceModuleGUID);
            if (serviceDetails != null)
            {
                try
                {
                    String pluginFilename = Convert.ToString(serviceDetails["PluginFilename"]);
                    String classNameAndAssembly = serviceDetails["PluginAdminTypeName"].ToString();
                    // PluginAdminTypeName holds a class name followed by an assembly, separated by
                    // a comma; only the part before the first comma is kept. For example,
                    // "Ns.Admin, PluginAsm" gives "Ns.Admin", while the plugin file comes from
                    // PluginFilename.
                    String className = classNameAndAssembly.Split(',')[0];

                    PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> admCtrl;
                    retVal = PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministrationHelper.CreatePluginAdmin(pluginFilename, className, pluginServiceSettings, out admCtrl);
                    if ((retVal == true) && (admCtrl is PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>))
                    {
                        adminCtrl = admCtrl as PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;

                        adminCtrl.UsergroupID = this.UsergroupID;
                        adminCtrl.ModuleGUID = pluginServiceModuleGUID;
                        adminCtrl.ServerInteraction.RemotingHandle = SMTPAdministrationFactory.Current;
                        adminCtrl.LanguageID = this.LanguageID;
                        // The ID is built from the GUID string each time, so the control
                        // re-created on a postback gets the same ID as before.
                        adminCtrl.ID = PellaLor.Common.Web.Controls.ASPNetHelper.NormalizeControlID(pluginServiceModuleGUID.ToString());
                    }
                }
                catch (Exception exc)
                {
                    AppendErrorMessage(exc);
                }
            }

            if (adminCtrl == null)
            {
                AppendErrorMessage("Could not create Plugin Service Administration");
            }

            return adminCtrl != null;
        }

        /// <summary>
        /// Marks the dialog dirty, then asks the factory to stop or start the service according to
        /// the current state. It flips IsStarted, which is saved in view state, and refreshes the
        /// button and label so this response already shows the new state. If the factory call
        /// throws, IsStarted is not flipped.
        /// </summary>
        void _btnToggleServiceStatus_Click(Object sender, EventArgs e)
        {
            // Ensure we mark that state is dirty
            this.IsDirty = true;

            if (this.IsStarted == true)
            {
                SMTPAdministrationFactory.Current.StopPluginService(this.PluginServiceGUID);
            }
            else
            {
                SMTPAdministrationFactory.Current.StartPluginService(this.PluginServiceGUID);
            }

            this.IsStarted = !this.IsStarted;
            int textResourceID = this.IsStarted ? TextResource_StopService : TextResourse_StartService;
            _btnToggleServiceStatus.Text = PellaLor.Common.Resources.Text.TextResource.GetText(this.LanguageID, TEXT_SECTION, textResourceID, TEXT[textResourceID]);
            textResourceID = this.IsStarted ? 18 : 19;
            _lblServiceState.Text = "<i>" + PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, textResourceID) + "</i>";
        }

        void _btnCancel_Click(object sender, EventArgs e)
        {
            // Signal to calling object that something might have been changed
            DoPostBackOnClose = IsDirty;
            Close();
        }

        /// <summary>
        /// Clears every view state entry the dialog uses, plus its child controls, before the base
        /// close, so later postbacks read none of this session's values back from view state.
        /// </summary>
        public override void Close(string result)
        {
            PluginServiceSettings = null;
            // remove viewstate
            ViewState["IsDirty"] = null;
            ViewState["IsStarted"] = null;
            ViewState["UserGroupID"] = null;
            ViewState["PluginServiceGUID"] = null;
            ViewState["PluginServiceSettings"] = null;

            // remove controls
            Controls.Clear();

            // close
            base.Close(result);
        }
    };
}
