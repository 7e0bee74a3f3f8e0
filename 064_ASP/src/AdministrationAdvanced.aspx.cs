/*
 * Builds the whole control tree of the advanced administration page in code and leaves all
 * behaviour to the AdministrationAdvanced base class it derives from. FrameworkInitialize first
 * points the page at its string resource and then calls __BuildControlTree. That method adds one
 * content container holding one content control, which holds a title, a tab control and five
 * hidden panels. Each panel's builder calls small per-control builders in the order their output
 * must appear. Every builder stores its new control in a member of the page, which is how later
 * code reaches it. The string resource, file dependencies and output cache settings sit in static
 * fields, filled by the first instance constructed and reused by all later ones.
 */
namespace ASP {
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.Adapters;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    
    
    /// <summary>
    /// Page class for AdministrationAdvanced.aspx. It builds the whole control tree in code and
    /// leaves behaviour to the PellaLor.SMTP.Administration.AdministrationAdvanced base class.
    /// IRequiresSessionState gives the page read/write session access, so requests from the same
    /// session are serialized while it runs.
    /// </summary>
    public class administrationadvanced_aspx : PellaLor.SMTP.Administration.AdministrationAdvanced, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// Becomes true once a constructor has loaded the string resource and the file dependency
        /// list. Because it is static, it is shared by every instance of the page in the
        /// application domain, so later constructions skip that loading and reuse the stored
        /// objects.
        /// </summary>
        private static bool @__initialized;
        
        /// <summary>
        /// Holds the object returned by ReadStringResource. FrameworkInitialize passes it to
        /// SetStringResourcePointer on every request. Each CreateResourceBasedLiteralControl call
        /// then reads its text out of it by offset and length.
        /// </summary>
        private static object @__stringResource;
        
        /// <summary>
        /// Wrapped list of the files this page depends on, built from the page's own path alone.
        /// FrameworkInitialize registers it on each new instance through
        /// AddWrappedFileDependencies.
        /// </summary>
        private static object @__fileDependencies;

        /// <summary>
        /// Output cache settings shared by every instance. It stays null until the first
        /// constructor creates it, and FrameworkInitialize hands it to InitOutputCache on each
        /// request.
        /// </summary>
        private static System.Web.UI.OutputCacheParameters @__outputCacheSettings;

        /// <summary>
        /// Sets the page's app-relative path, then runs two lazy static initialisations. The first
        /// instance loads the string resource and wraps the dependency list. Any instance that
        /// finds the cache settings still null creates them. Later instances only set the path and
        /// reuse what the statics already hold.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public administrationadvanced_aspx() {
            string[] dependencies;
            // This app-relative path is the same string placed as the single entry of the
            // dependency list below, so the page is tied to its own markup file.
            this.AppRelativeVirtualPath = "~/AdministrationAdvanced.aspx";
            // Guarded by the static flag so that reading the resource and wrapping the dependency
            // list run on the first construction and not on every request.
            if ((administrationadvanced_aspx.@__initialized == false)) {
                administrationadvanced_aspx.@__stringResource = this.ReadStringResource();
                // The array has exactly one entry, so the page's own markup file is the only
                // dependency passed in through this list.
                dependencies = new string[1];
                dependencies[0] = "~/AdministrationAdvanced.aspx";
                administrationadvanced_aspx.@__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                // The flag is set last, after both fields have been assigned, so a false flag
                // never stands beside only half-filled static state.
                administrationadvanced_aspx.@__initialized = true;
            }
            // Checked apart from the flag above. A null value means no earlier instance has stored
            // settings yet.
            if ((administrationadvanced_aspx.@__outputCacheSettings == null)) {
                System.Web.UI.OutputCacheParameters outputCacheSettings = new System.Web.UI.OutputCacheParameters();
                // OutputCacheLocation.None turns output caching off for this page. Every request
                // therefore runs the full page lifecycle instead of receiving a stored copy of an
                // earlier response.
                outputCacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                administrationadvanced_aspx.@__outputCacheSettings = outputCacheSettings;
            }
        }

        /// <summary>
        /// Gives typed access to the current request's profile. The cast throws
        /// InvalidCastException if the context holds a profile of another type, and it yields null
        /// if the context holds none.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Returning false turns off automatic wiring of handlers such as Page_Load by method name.
        /// Any page event handler must be attached explicitly or placed in an override. A method
        /// that only carries such a name is never called.
        /// </summary>
        protected override bool SupportAutoEvents {
            get {
                return false;
            }
        }
        
        /// <summary>
        /// Hides the inherited member with one typed as global_asax. The cast throws if the running
        /// application object is of a different type.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Creates the content title control and gives it its fixed ID. Nothing else is set here,
        /// so the title it shows stays at its default unless later code assigns one.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl @__BuildControl_ctrlContentTitle() {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            // The member is assigned before the ID is set and before the control joins any parent.
            // The content area's builder attaches the returned control afterwards, so the member
            // already refers to it by then.
            this._ctrlContentTitle = @__ctrl;
            @__ctrl.ID = "_ctrlContentTitle";
            return @__ctrl;
        }

        /// <summary>
        /// Creates the top tab control and records it in _tabCtrl. The content area places it
        /// directly before the five panels. Only its ID is set here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.TabCtrl @__BuildControl_tabCtrl() {
            PellaLor.Common.Web.Controls.TabCtrl @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.TabCtrl();
            this._tabCtrl = @__ctrl;
            @__ctrl.ID = "_tabCtrl";
            return @__ctrl;
        }

        /// <summary>
        /// Builds the heading label of the user directory section. ApplyStyleSheetSkin runs before
        /// anything else. The theme's skin values therefore come first, and the explicit ID,
        /// CssClass and EnableViewState set after it win wherever both touch the same property.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticUserDirectorySubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticUserDirectorySubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticUserDirectorySubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            // With view state off, the label's text is not carried across postbacks. The text has
            // to be set again on every request, postbacks included, or the label renders empty.
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the literal that holds the user directory explanation. Like the heading it keeps
        /// no view state, so its text must be supplied on each request. As a Literal it renders no
        /// wrapping element of its own.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticUserDirectoryInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticUserDirectoryInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticUserDirectoryInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the first of the two user directory radio buttons. Only the skin and the ID are
        /// applied here, so GroupName, Text and Checked keep whatever the skin or later code gives
        /// them.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.RadioButton @__BuildControl_rdbDatabaseUserDirectory() {
            System.Web.UI.WebControls.RadioButton @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.RadioButton();
            this._rdbDatabaseUserDirectory = @__ctrl;
            // Applied before the ID and any other assignment, so the skin supplies defaults that
            // explicit settings can still override.
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_rdbDatabaseUserDirectory";
            return @__ctrl;
        }

        /// <summary>
        /// Second user directory radio button, built exactly like the first. The panel adds it
        /// directly after the first, with a single line break between them.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.RadioButton @__BuildControl_rdbActiveDirectoryUserDirectory() {
            System.Web.UI.WebControls.RadioButton @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.RadioButton();
            this._rdbActiveDirectoryUserDirectory = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_rdbActiveDirectoryUserDirectory";
            return @__ctrl;
        }

        /// <summary>
        /// Builds the warning dialog of the user directory section as a Warning message box with
        /// Yes and No buttons. The panel places it just before the save button of the same section.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ModalDialogMessageBox @__BuildControl_dlgSaveUserDirectoryTypeWarning() {
            PellaLor.Common.Web.Controls.ModalDialogMessageBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ModalDialogMessageBox();
            this._dlgSaveUserDirectoryTypeWarning = @__ctrl;
            @__ctrl.ID = "_dlgSaveUserDirectoryTypeWarning";
            @__ctrl.MessageBoxType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
            @__ctrl.ButtonType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            // Hidden from the start, so it renders nothing until code sets Visible to true. It
            // still exists in the tree, so its properties can be set while it is hidden.
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the save button of the user directory section, placed after the warning dialog
        /// in the same cell. This builder sets only the ID, so image, text and click handling keep
        /// their defaults here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnSaveUserDirectoryType() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveUserDirectoryType = @__ctrl;
            @__ctrl.ID = "_btnSaveUserDirectoryType";
            return @__ctrl;
        }

        /// <summary>
        /// Heading label of the service section. It follows the same pattern as the other headings:
        /// skin first, then the WorkSpaceSubjectTxt class and no view state.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticServiceInfoSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticServiceInfoSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticServiceInfoSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Literal for the service explanation text. Its view state is off, so the text must be set
        /// on every request.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticServiceInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticServiceInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticServiceInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Literal for the service status. The panel's markup wraps it in an i element, so its text
        /// appears in italics. Because view state is off, a postback that does not set it again
        /// renders it empty.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblServiceStatus() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblServiceStatus = @__ctrl;
            @__ctrl.ID = "_lblServiceStatus";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// First of the two restart buttons in the service section. The panel's markup separates it
        /// from the second button with a non-breaking space.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnServiceRestart() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnServiceRestart = @__ctrl;
            @__ctrl.ID = "_btnServiceRestart";
            return @__ctrl;
        }

        /// <summary>
        /// Second restart button of the service section. The cluster panel builds its own restart
        /// button, _btnClusterRestartBtnTwo, so the two are different controls with different IDs.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnClusterRestart() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnClusterRestart = @__ctrl;
            @__ctrl.ID = "_btnClusterRestart";
            return @__ctrl;
        }

        /// <summary>
        /// Literal for the manual restart text at the foot of the service area. A resource-based
        /// text chunk follows it and carries the layout on into the performance area.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticRestartManually() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticRestartManually = @__ctrl;
            @__ctrl.ID = "_lblStaticRestartManually";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the performance section, styled like the other section headings and without
        /// view state.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticPerformanceSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticPerformanceSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticPerformanceSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Performance counter checkbox. Unlike the labels and literals, it keeps the default view
        /// state setting, and only the skin and ID are applied.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.CheckBox @__BuildControl_chkPerformanceCounters() {
            System.Web.UI.WebControls.CheckBox @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.CheckBox();
            this._chkPerformanceCounters = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_chkPerformanceCounters";
            return @__ctrl;
        }

        /// <summary>
        /// Keep-alive checkbox, placed under the counter checkbox with one line break between them.
        /// It keeps the default view state setting, like that one.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.CheckBox @__BuildControl_chkKeepAlive() {
            System.Web.UI.WebControls.CheckBox @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.CheckBox();
            this._chkKeepAlive = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_chkKeepAlive";
            return @__ctrl;
        }

        /// <summary>
        /// Creates the processor scheduling dialog, hidden at first, so it renders nothing until it
        /// is made visible. It sits just above the button that configures the application profile.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureProcessorScheduling @__BuildControl_dlgModalDialogConfigureProcessorScheduling() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureProcessorScheduling @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureProcessorScheduling();
            this._dlgModalDialogConfigureProcessorScheduling = @__ctrl;
            @__ctrl.ID = "_dlgModalDialogConfigureProcessorScheduling";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Button placed after the scheduling dialog in the performance area. Only its ID is set
        /// here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnConfigureApplicationProfile() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnConfigureApplicationProfile = @__ctrl;
            @__ctrl.ID = "_btnConfigureApplicationProfile";
            return @__ctrl;
        }

        /// <summary>
        /// Save button of the performance section. It renders after two line breaks below the
        /// profile button.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnSavePerformanceSettings() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSavePerformanceSettings = @__ctrl;
            @__ctrl.ID = "_btnSavePerformanceSettings";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the default language section. The cell that holds this section starts with a
        /// line break before the heading.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticDefaultLanguageSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticDefaultLanguageSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticDefaultLanguageSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Explanation literal of the default language section, with view state off.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticUserGroupDefaultLanguageInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticUserGroupDefaultLanguageInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticUserGroupDefaultLanguageInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the language selector with nothing but its ID. Which languages it lists and
        /// which one it selects are not set here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.LanguageSelector @__BuildControl_ctrlLanguageSelector() {
            PellaLor.Common.Web.Controls.LanguageSelector @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.LanguageSelector();
            this._ctrlLanguageSelector = @__ctrl;
            @__ctrl.ID = "_ctrlLanguageSelector";
            return @__ctrl;
        }

        /// <summary>
        /// Save button of the default language section. The resource-based text added after it
        /// leads into the cache section.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnSaveUserGroupDefaultLanguage() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveUserGroupDefaultLanguage = @__ctrl;
            @__ctrl.ID = "_btnSaveUserGroupDefaultLanguage";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the cache section, styled like the other headings.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticCacheSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticCacheSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticCacheSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Explanation literal of the cache section, with view state off, so its text must be set
        /// on each request.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticCacheInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticCacheInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticCacheInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Clear-cache button. After it the panel closes the cell and opens the one that holds the
        /// time zone placeholder.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnClearCache() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnClearCache = @__ctrl;
            @__ctrl.ID = "_btnClearCache";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the time zone section. It is built as the first control inside the time zone
        /// placeholder.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticTimeZoneSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticTimeZoneSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticTimeZoneSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Explanation literal shown beside the time zone list. The placeholder's markup puts it in
        /// a top-aligned cell that does not wrap.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticTimeZoneLanguageInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticTimeZoneLanguageInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticTimeZoneLanguageInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the installation time zone drop-down. View state is switched on explicitly, so
        /// its item list survives a postback without being filled again. The posted selection can
        /// then be matched against the restored items.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.DropDownList @__BuildControl_ddlInstallationTimeZone() {
            System.Web.UI.WebControls.DropDownList @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.DropDownList();
            this._ddlInstallationTimeZone = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_ddlInstallationTimeZone";
            @__ctrl.EnableViewState = true;
            return @__ctrl;
        }

        /// <summary>
        /// Save button of the time zone section. It sits in a right-aligned cell spanning both
        /// columns of the placeholder's table.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnSaveTimeZone() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveTimeZone = @__ctrl;
            @__ctrl.ID = "_btnSaveTimeZone";
            return @__ctrl;
        }

        /// <summary>
        /// Builds the time zone placeholder as a plain Control that is hidden at the start. Its
        /// children are the heading, the explanation, the drop-down and the save button, with table
        /// markup around them. Because the placeholder is nested inside the advanced panel, it
        /// renders only when both it and that panel are visible.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcTimeZone() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcTimeZone = @__ctrl;
            @__ctrl.ID = "_plcTimeZone";
            // Hidden by default. Its children are still built and attached below, so code can read
            // and change them even while none of them renders.
            @__ctrl.Visible = false;
            // Children are added through IParserAccessor in render order. Each LiteralControl
            // carries the markup between two controls, so reordering or dropping a call changes or
            // breaks the HTML.
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                        "));
            System.Web.UI.WebControls.Label __ctrl1 = this.@__BuildControl_lblStaticTimeZoneSubject();
            @__parser.AddParsedSubObject(__ctrl1);
            // This text opens a table and its first row. The matching closing tags come from the
            // last literal of this method, so the two must stay paired.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t                            <br /><br />\r\n\t\t                            <table>\r\n\t\t                                <tr>\r\n\t\t                                    <td style=\"white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.WebControls.Literal __ctrl2 = this.@__BuildControl_lblStaticTimeZoneLanguageInfo();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t                                    <td>&nbsp;"));
            System.Web.UI.WebControls.DropDownList __ctrl3 = this.@__BuildControl_ddlInstallationTimeZone();
            @__parser.AddParsedSubObject(__ctrl3);
            // Closes the first row and opens a second one whose single cell spans two columns and
            // aligns right, to hold the save button.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t                                </tr>\r\n\t\t                                <tr>\r\n\t\t                                    <td colspan=\"2\" style=\"text-align:right\"><br />"));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl4 = this.@__BuildControl_btnSaveTimeZone();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t                                </tr>\r\n\t\t                            </table>\r\n\t\t                        "));
            return @__ctrl;
        }

        /// <summary>
        /// Builds the advanced panel, hidden at the start, which emits a single table row. In order
        /// it holds the user directory settings, a separator cell, the service, restart and
        /// performance controls, the language and cache controls, and then a cell for the time zone
        /// placeholder. Each control comes from its own builder and is attached exactly where its
        /// output must appear.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcAdvanced() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcAdvanced = @__ctrl;
            @__ctrl.ID = "_plcAdvanced";
            // Starts hidden, like every other top-level panel in the content area.
            @__ctrl.Visible = false;
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Opens the row and its first cell at half the table width. The last literal of this
            // method closes both.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            <tr>\r\n\t\t\t                <td valign=\"top\" width=\"50%\">\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl1 = this.@__BuildControl_lblStaticUserDirectorySubject();
            @__parser.AddParsedSubObject(__ctrl1);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Literal __ctrl2 = this.@__BuildControl_lblStaticUserDirectoryInfo();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.RadioButton __ctrl3 = this.@__BuildControl_rdbDatabaseUserDirectory();
            @__parser.AddParsedSubObject(__ctrl3);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.RadioButton __ctrl4 = this.@__BuildControl_rdbActiveDirectoryUserDirectory();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ModalDialogMessageBox __ctrl5 = this.@__BuildControl_dlgSaveUserDirectoryTypeWarning();
            @__parser.AddParsedSubObject(__ctrl5);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl6 = this.@__BuildControl_btnSaveUserDirectoryType();
            @__parser.AddParsedSubObject(__ctrl6);
            // Ends the user directory cell and adds a narrow separator cell with rowspan 5 that
            // draws a dotted image. It then opens the top-aligned cell for the service section.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                </td>\r\n\t\t\t                <td width=\"9\" background=\"images/vdot.gif\" rowspan=\"5\"><img src=\"/images/tdot.gif\" width=\"9\" border=\"0\" alt=\"\"/></td>\r\n\t\t\t                <td valign=\"top\">\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl7 = this.@__BuildControl_lblStaticServiceInfoSubject();
            @__parser.AddParsedSubObject(__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Literal __ctrl8 = this.@__BuildControl_lblStaticServiceInfo();
            @__parser.AddParsedSubObject(__ctrl8);
            // This text and the next one wrap the status literal in an i element, then add line
            // breaks before the restart buttons.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <i>"));
            System.Web.UI.WebControls.Literal __ctrl9 = this.@__BuildControl_lblServiceStatus();
            @__parser.AddParsedSubObject(__ctrl9);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</i><br/><br />\r\n\t\t\t\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl10 = this.@__BuildControl_btnServiceRestart();
            @__parser.AddParsedSubObject(__ctrl10);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t\t\t\t        &nbsp;\r\n\t\t\t\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl11 = this.@__BuildControl_btnClusterRestart();
            @__parser.AddParsedSubObject(__ctrl11);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t\t\t\t        <br/><br/><br/>\r\n\t\t\t\t\t\t        "));
            System.Web.UI.WebControls.Literal __ctrl12 = this.@__BuildControl_lblStaticRestartManually();
            @__parser.AddParsedSubObject(__ctrl12);
            // Reads 432 characters of the page's string resource starting at offset 0; the last
            // argument marks that text as ASCII-only. The next chunk starts at 432, exactly where
            // this one ends, and every later chunk continues the same way: 432+378=810,
            // 810+300=1110, and so on. The chunks therefore tile the resource in the same order
            // the builders run.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(0, 432, true));
            System.Web.UI.WebControls.Label __ctrl13 = this.@__BuildControl_lblStaticPerformanceSubject();
            @__parser.AddParsedSubObject(__ctrl13);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.CheckBox __ctrl14 = this.@__BuildControl_chkPerformanceCounters();
            @__parser.AddParsedSubObject(__ctrl14);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.CheckBox __ctrl15 = this.@__BuildControl_chkKeepAlive();
            @__parser.AddParsedSubObject(__ctrl15);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br/><br/>\r\n\t\t\t                    "));
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureProcessorScheduling __ctrl16 = this.@__BuildControl_dlgModalDialogConfigureProcessorScheduling();
            @__parser.AddParsedSubObject(__ctrl16);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl17 = this.@__BuildControl_btnConfigureApplicationProfile();
            @__parser.AddParsedSubObject(__ctrl17);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br/><br/>\t\t\t                    \r\n\t\t\t\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl18 = this.@__BuildControl_btnSavePerformanceSettings();
            @__parser.AddParsedSubObject(__ctrl18);
            // Ends the performance cell and opens another top-aligned cell, starting with a line
            // break, for the default language section.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                </td>\r\n\t\t\t                <td valign=\"top\">\r\n\t\t\t                    <br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl19 = this.@__BuildControl_lblStaticDefaultLanguageSubject();
            @__parser.AddParsedSubObject(__ctrl19);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Literal __ctrl20 = this.@__BuildControl_lblStaticUserGroupDefaultLanguageInfo();
            @__parser.AddParsedSubObject(__ctrl20);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.LanguageSelector __ctrl21 = this.@__BuildControl_ctrlLanguageSelector();
            @__parser.AddParsedSubObject(__ctrl21);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\t\t\t                    \r\n\t\t\t                    <br/><br/>\r\n\t\t\t\t\t\t\t\t"));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl22 = this.@__BuildControl_btnSaveUserGroupDefaultLanguage();
            @__parser.AddParsedSubObject(__ctrl22);
            // Resource chunk from offset 432, 378 characters long, between the language save
            // button and the cache heading. It ends at 810, where the installation panel's first
            // chunk begins.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(432, 378, true));
            System.Web.UI.WebControls.Label __ctrl23 = this.@__BuildControl_lblStaticCacheSubject();
            @__parser.AddParsedSubObject(__ctrl23);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Literal __ctrl24 = this.@__BuildControl_lblStaticCacheInfo();
            @__parser.AddParsedSubObject(__ctrl24);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl25 = this.@__BuildControl_btnClearCache();
            @__parser.AddParsedSubObject(__ctrl25);
            // Ends the cache cell and opens the top-aligned cell that holds the time zone
            // placeholder.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                </td>\r\n\t\t\t                <td valign=\"top\">\r\n\t\t\t                    "));
            // The time zone placeholder is built and attached here, so it becomes a child of the
            // advanced panel and is hidden whenever that panel is.
            System.Web.UI.Control __ctrl26 = this.@__BuildControl_plcTimeZone();
            @__parser.AddParsedSubObject(__ctrl26);
            // Closes the last cell and the row opened at the start of this panel.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                </td>\r\n\t\t\t            </tr>\r\n\t\t\t        "));
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the product registration area, the first control in the installation panel's
        /// left cell.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblProductRegistration() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblProductRegistration = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblProductRegistration";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates an empty LiteralControl with only an ID. A LiteralControl renders its Text as
        /// written, with no wrapping element, so the value later assigned is all that appears in
        /// its table cell. The same holds for every header and value literal below.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompanyHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyHeader = @__ctrl;
            @__ctrl.ID = "_lblCompanyHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Value literal for the company. The markup before it places it in a top-aligned cell to
        /// the right of its header.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompany() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompany = @__ctrl;
            @__ctrl.ID = "_lblCompany";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the contact row. Like every header in these tables it sits in a bold,
        /// non-wrapping, top-aligned cell with bottom and right padding.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompanyContactHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyContactHeader = @__ctrl;
            @__ctrl.ID = "_lblCompanyContactHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Contact value literal, paired with the header above in one table row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompanyContact() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyContact = @__ctrl;
            @__ctrl.ID = "_lblCompanyContact";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the e-mail row, in the same bold cell style as the other headers.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompanyEmailHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyEmailHeader = @__ctrl;
            @__ctrl.ID = "_lblCompanyEmailHeader";
            return @__ctrl;
        }

        /// <summary>
        /// E-mail value literal, in the second cell of its row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCompanyEmail() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyEmail = @__ctrl;
            @__ctrl.ID = "_lblCompanyEmail";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the installation identifier row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblInstallationIDHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblInstallationIDHeader = @__ctrl;
            @__ctrl.ID = "_lblInstallationIDHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Installation identifier value literal, rendered in its own row under the e-mail row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblInstallationID() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblInstallationID = @__ctrl;
            @__ctrl.ID = "_lblInstallationID";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the toolkit user identifier row, the last data row before the edit controls.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblToolkitUserIDHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblToolkitUserIDHeader = @__ctrl;
            @__ctrl.ID = "_lblToolkitUserIDHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Toolkit user identifier value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblToolkitUserID() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblToolkitUserID = @__ctrl;
            @__ctrl.ID = "_lblToolkitUserID";
            return @__ctrl;
        }

        /// <summary>
        /// Creates the dialog for editing registration details, hidden at first. It is placed in
        /// the right-aligned cell that also holds the edit button.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails @__BuildControl_dlgModalDialogEditRegistrationsDetails() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails();
            this._dlgModalDialogEditRegistrationsDetails = @__ctrl;
            @__ctrl.ID = "_dlgModalDialogEditRegistrationsDetails";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Edit button for the registration details, rendered right after the hidden dialog in the
        /// same cell.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnEditProductRegistration() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnEditProductRegistration = @__ctrl;
            @__ctrl.ID = "_btnEditProductRegistration";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the platform area, styled like the other headings and without view state.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblInstallationPlatform() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblInstallationPlatform = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblInstallationPlatform";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Header of the platform name row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblPlatformNameHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblPlatformNameHeader = @__ctrl;
            @__ctrl.ID = "_lblPlatformNameHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Platform name value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblPlatformName() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblPlatformName = @__ctrl;
            @__ctrl.ID = "_lblPlatformName";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the platform type row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblPlatformTypeHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblPlatformTypeHeader = @__ctrl;
            @__ctrl.ID = "_lblPlatformTypeHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Platform type value literal. The resource-based chunk after it closes the platform rows
        /// before the version heading.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblPlatformType() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblPlatformType = @__ctrl;
            @__ctrl.ID = "_lblPlatformType";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the version information area, styled like the other headings.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblVersionInfoDetails() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblVersionInfoDetails = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblVersionInfoDetails";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Header of the engine version row, the first row of the version table.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblEngineVersionHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblEngineVersionHeader = @__ctrl;
            @__ctrl.ID = "_lblEngineVersionHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Engine version value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblEngineVersion() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblEngineVersion = @__ctrl;
            @__ctrl.ID = "_lblEngineVersion";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the core version row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCoreVersionHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCoreVersionHeader = @__ctrl;
            @__ctrl.ID = "_lblCoreVersionHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Core version value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblCoreVersion() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCoreVersion = @__ctrl;
            @__ctrl.ID = "_lblCoreVersion";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the antivirus engine version row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusEngineVersionHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusEngineVersionHeader = @__ctrl;
            @__ctrl.ID = "_lblAntivirusEngineVersionHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Antivirus engine version value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusEngineVersion() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusEngineVersion = @__ctrl;
            @__ctrl.ID = "_lblAntivirusEngineVersion";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the antivirus definition version row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusDefinitionVersionHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusDefinitionVersionHeader = @__ctrl;
            @__ctrl.ID = "_lblAntivirusDefinitionVersionHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Antivirus definition version value literal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusDefinitionVersion() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusDefinitionVersion = @__ctrl;
            @__ctrl.ID = "_lblAntivirusDefinitionVersion";
            return @__ctrl;
        }

        /// <summary>
        /// Header of the antivirus definition date row, the last row of the version table.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusDefinitionDateHeader() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusDefinitionDateHeader = @__ctrl;
            @__ctrl.ID = "_lblAntivirusDefinitionDateHeader";
            return @__ctrl;
        }

        /// <summary>
        /// Antivirus definition date value literal. The markup after it closes its row, the table
        /// and the left cell.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.LiteralControl @__BuildControl_lblAntivirusDefinitionDate() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblAntivirusDefinitionDate = @__ctrl;
            @__ctrl.ID = "_lblAntivirusDefinitionDate";
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the plugins area in the right-hand cell of the installation row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblPlugins() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblPlugins = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblPlugins";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Second tab control, for the plugins area, separate from the top one in _tabCtrl. Only
        /// its ID is set here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.TabCtrl @__BuildControl_tabPlugins() {
            PellaLor.Common.Web.Controls.TabCtrl @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.TabCtrl();
            this._tabPlugins = @__ctrl;
            @__ctrl.ID = "_tabPlugins";
            return @__ctrl;
        }

        /// <summary>
        /// Plugin information placeholder, the only placeholder on this page built with Visible set
        /// to true. It gets no children here, so anything it renders must be added to it later.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcPluginInfo() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcPluginInfo = @__ctrl;
            @__ctrl.ID = "_plcPluginInfo";
            @__ctrl.Visible = true;
            return @__ctrl;
        }

        /// <summary>
        /// Extended plugin information placeholder, empty and hidden at the start. It renders
        /// nothing until code makes it visible and fills it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcPluginExtendedInfo() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcPluginExtendedInfo = @__ctrl;
            @__ctrl.ID = "_plcPluginExtendedInfo";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Builds the installation panel, hidden at the start, as a single row. The left cell holds
        /// the registration, platform and version tables. The right cell holds the plugins heading,
        /// the plugin tab control and the two plugin placeholders. Header and value literals are
        /// attached in pairs, and each pair forms one table row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcInstallation() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcInstallation = @__ctrl;
            @__ctrl.ID = "_plcInstallation";
            @__ctrl.Visible = false;
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Opens the row and its left cell at half the width, top-aligned.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            <tr>\r\n\t\t\t                <td style=\"vertical-align:top;width:50%;\">\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl1 = this.@__BuildControl_lblProductRegistration();
            @__parser.AddParsedSubObject(__ctrl1);
            // Resource chunk at offset 810, 300 characters long, between the registration heading
            // and the first header cell.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(810, 300, true));
            System.Web.UI.LiteralControl __ctrl2 = this.@__BuildControl_lblCompanyHeader();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl3 = this.@__BuildControl_lblCompany();
            @__parser.AddParsedSubObject(__ctrl3);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl4 = this.@__BuildControl_lblCompanyContactHeader();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl5 = this.@__BuildControl_lblCompanyContact();
            @__parser.AddParsedSubObject(__ctrl5);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl6 = this.@__BuildControl_lblCompanyEmailHeader();
            @__parser.AddParsedSubObject(__ctrl6);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl7 = this.@__BuildControl_lblCompanyEmail();
            @__parser.AddParsedSubObject(__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl8 = this.@__BuildControl_lblInstallationIDHeader();
            @__parser.AddParsedSubObject(__ctrl8);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl9 = this.@__BuildControl_lblInstallationID();
            @__parser.AddParsedSubObject(__ctrl9);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n                                    <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl10 = this.@__BuildControl_lblToolkitUserIDHeader();
            @__parser.AddParsedSubObject(__ctrl10);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl11 = this.@__BuildControl_lblToolkitUserID();
            @__parser.AddParsedSubObject(__ctrl11);
            // Closes the last data row and opens a right-aligned row spanning two cells, for the
            // dialog and the edit button.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\t\t\t                            \r\n\t\t\t                            <td colspan=\"2\" style=\"vertical-align:top;text-align:right;\">\r\n\t\t\t                                "));
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogEditRegistrationsDetails __ctrl12 = this.@__BuildControl_dlgModalDialogEditRegistrationsDetails();
            @__parser.AddParsedSubObject(__ctrl12);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\t\t\t                                \r\n\t\t\t                                "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl13 = this.@__BuildControl_btnEditProductRegistration();
            @__parser.AddParsedSubObject(__ctrl13);
            // Resource chunk at offset 1110, 356 characters long; another follows the platform
            // heading at 1466 with 300 characters. Since 1110+356=1466 and 1466+300=1766, each
            // chunk begins where the previous one ends.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(1110, 356, true));
            System.Web.UI.WebControls.Label __ctrl14 = this.@__BuildControl_lblInstallationPlatform();
            @__parser.AddParsedSubObject(__ctrl14);
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(1466, 300, true));
            System.Web.UI.LiteralControl __ctrl15 = this.@__BuildControl_lblPlatformNameHeader();
            @__parser.AddParsedSubObject(__ctrl15);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl16 = this.@__BuildControl_lblPlatformName();
            @__parser.AddParsedSubObject(__ctrl16);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl17 = this.@__BuildControl_lblPlatformTypeHeader();
            @__parser.AddParsedSubObject(__ctrl17);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl18 = this.@__BuildControl_lblPlatformType();
            @__parser.AddParsedSubObject(__ctrl18);
            // Chunk at offset 1766 with 463 characters, followed after the version heading by one
            // at 2229 with 306. Since 1766+463=2229 and 2229+306=2535, the second ends where the
            // first cluster chunk starts.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(1766, 463, true));
            System.Web.UI.WebControls.Label __ctrl19 = this.@__BuildControl_lblVersionInfoDetails();
            @__parser.AddParsedSubObject(__ctrl19);
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(2229, 306, true));
            System.Web.UI.LiteralControl __ctrl20 = this.@__BuildControl_lblEngineVersionHeader();
            @__parser.AddParsedSubObject(__ctrl20);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl21 = this.@__BuildControl_lblEngineVersion();
            @__parser.AddParsedSubObject(__ctrl21);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl22 = this.@__BuildControl_lblCoreVersionHeader();
            @__parser.AddParsedSubObject(__ctrl22);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl23 = this.@__BuildControl_lblCoreVersion();
            @__parser.AddParsedSubObject(__ctrl23);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl24 = this.@__BuildControl_lblAntivirusEngineVersionHeader();
            @__parser.AddParsedSubObject(__ctrl24);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl25 = this.@__BuildControl_lblAntivirusEngineVersion();
            @__parser.AddParsedSubObject(__ctrl25);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl26 = this.@__BuildControl_lblAntivirusDefinitionVersionHeader();
            @__parser.AddParsedSubObject(__ctrl26);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl27 = this.@__BuildControl_lblAntivirusDefinitionVersion();
            @__parser.AddParsedSubObject(__ctrl27);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                        <tr>\r\n\t\t\t                            <td style=\"font-weight:bold;white-space:nowrap;vertical-align:top;padding-bottom:10px;padding-right:10px;\">"));
            System.Web.UI.LiteralControl __ctrl28 = this.@__BuildControl_lblAntivirusDefinitionDateHeader();
            @__parser.AddParsedSubObject(__ctrl28);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                            <td style=\"vertical-align:top;\">"));
            System.Web.UI.LiteralControl __ctrl29 = this.@__BuildControl_lblAntivirusDefinitionDate();
            @__parser.AddParsedSubObject(__ctrl29);
            // Closes the last version row, the table and the left cell, then opens the top-aligned
            // right-hand cell for the plugins area.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                        </tr>\r\n\t\t\t                    </table>\r\n                            </td>\r\n                            <td style=\"vertical-align:top;\">\r\n\t\t                        "));
            System.Web.UI.WebControls.Label __ctrl30 = this.@__BuildControl_lblPlugins();
            @__parser.AddParsedSubObject(__ctrl30);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t                        <br /><br />\r\n\t\t                        "));
            PellaLor.Common.Web.Controls.TabCtrl __ctrl31 = this.@__BuildControl_tabPlugins();
            @__parser.AddParsedSubObject(__ctrl31);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t                        "));
            System.Web.UI.Control __ctrl32 = this.@__BuildControl_plcPluginInfo();
            @__parser.AddParsedSubObject(__ctrl32);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t                        "));
            System.Web.UI.Control __ctrl33 = this.@__BuildControl_plcPluginExtendedInfo();
            @__parser.AddParsedSubObject(__ctrl33);
            // Closes the right-hand cell and the row opened at the start of this panel.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                            </td>\r\n                        </tr>\r\n\t\t\t        "));
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the cluster section.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticClusterSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticClusterSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticClusterSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Explanation literal of the cluster section, with view state off.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Literal @__BuildControl_lblStaticClusterSubjectInfo() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblStaticClusterSubjectInfo = @__ctrl;
            @__ctrl.ID = "_lblStaticClusterSubjectInfo";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Heading of the cluster instances list.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStaticClusterInstancesSubject() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStaticClusterInstancesSubject = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStaticClusterInstancesSubject";
            @__ctrl.CssClass = "WorkSpaceSubjectTxt";
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }

        /// <summary>
        /// Creates the instances repeater with only its ID. Its data and item layout are not set
        /// here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterGridInstances @__BuildControl_repGridInstances() {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterGridInstances @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterGridInstances();
            this._repGridInstances = @__ctrl;
            @__ctrl.ID = "_repGridInstances";
            return @__ctrl;
        }

        /// <summary>
        /// Add-server dialog, hidden at the start and placed under the instances repeater.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddClusterServer @__BuildControl_dlgAddClusterServer() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddClusterServer @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddClusterServer();
            this._dlgAddClusterServer = @__ctrl;
            @__ctrl.ID = "_dlgAddClusterServer";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Button for adding a cluster server, placed in the left cell of the button table.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnAddClusterServer() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnAddClusterServer = @__ctrl;
            @__ctrl.ID = "_btnAddClusterServer";
            return @__ctrl;
        }

        /// <summary>
        /// Restart button of the cluster panel, in the right-aligned cell. Its ID differs from
        /// _btnClusterRestart in the advanced panel, so both controls exist in the tree at once as
        /// separate controls.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnClusterRestartBtnTwo() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnClusterRestartBtnTwo = @__ctrl;
            @__ctrl.ID = "_btnClusterRestartBtnTwo";
            return @__ctrl;
        }

        /// <summary>
        /// Builds the cluster panel, hidden at the start. In order it holds the heading, the
        /// explanation, the instances heading, the repeater between two resource chunks, the
        /// add-server dialog, and a two-cell table for the add and restart buttons.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcCluster() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcCluster = @__ctrl;
            @__ctrl.ID = "_plcCluster";
            @__ctrl.Visible = false;
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            <tr>\r\n\t\t\t                <td valign=\"top\">\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl1 = this.@__BuildControl_lblStaticClusterSubject();
            @__parser.AddParsedSubObject(__ctrl1);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br />\r\n\t\t\t                    "));
            System.Web.UI.WebControls.Literal __ctrl2 = this.@__BuildControl_lblStaticClusterSubjectInfo();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                    <br /><br /><br />\t\t\t                    \r\n\t\t\t                    "));
            System.Web.UI.WebControls.Label __ctrl3 = this.@__BuildControl_lblStaticClusterInstancesSubject();
            @__parser.AddParsedSubObject(__ctrl3);
            // Chunk at offset 2535 with 458 characters before the repeater, and one at 2993 with
            // 435 after it. Since 2535+458=2993 and 2993+435=3428, the second ends where the
            // content area's chunk starts.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(2535, 458, true));
            PellaLor.SMTP.Administration.Controls.Data.RepeaterGridInstances __ctrl4 = this.@__BuildControl_repGridInstances();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(2993, 435, true));
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddClusterServer __ctrl5 = this.@__BuildControl_dlgAddClusterServer();
            @__parser.AddParsedSubObject(__ctrl5);
            // Opens a full-width table with cell spacing 4, whose single row holds the two
            // buttons.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                <br /><br />\r\n                                <table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\">\r\n                                    <tr>\r\n                                        <td>"));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl6 = this.@__BuildControl_btnAddClusterServer();
            @__parser.AddParsedSubObject(__ctrl6);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                                        <td align=\"right\">"));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl7 = this.@__BuildControl_btnClusterRestartBtnTwo();
            @__parser.AddParsedSubObject(__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                                    </tr>\r\n                                </table>\r\n                            </td>\r\n                        </tr>\r\n\t\t\t        "));
            return @__ctrl;
        }

        /// <summary>
        /// Security placeholder, empty and hidden. It renders nothing until code makes it visible
        /// and adds content.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcSecurity() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcSecurity = @__ctrl;
            @__ctrl.ID = "_plcSecurity";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Data storage placeholder, also empty and hidden at the start.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.Control @__BuildControl_plcDataStorage() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            this._plcDataStorage = @__ctrl;
            @__ctrl.ID = "_plcDataStorage";
            @__ctrl.Visible = false;
            return @__ctrl;
        }

        /// <summary>
        /// Builds the content control that holds the visible layout: a title row, the top tab
        /// control, a resource chunk, then the five panels in a fixed order. A literal that closes
        /// two tables ends it. The control is stored in MasterContent before anything is added to
        /// it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.Content @__BuildControlMasterContent() {
            PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Content();
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t\t    <tr>\r\n\t\t        <td>"));
            PellaLor.SMTP.Administration.Controls.ContentTitleControl __ctrl1 = this.@__BuildControl_ctrlContentTitle();
            @__parser.AddParsedSubObject(__ctrl1);
            // Closes the title row and opens the row and cell that hold the tab control.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t    </tr>\r\n\t\t    <tr>\r\n\t\t\t\t<td>\r\n\t\t\t\t\t<br/>"));
            PellaLor.Common.Web.Controls.TabCtrl __ctrl2 = this.@__BuildControl_tabCtrl();
            @__parser.AddParsedSubObject(__ctrl2);
            // Last resource chunk, at offset 3428 with 312 characters, ending at 3740. It sits
            // between the tab control and the panels.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(3428, 312, true));
            // The five panels are added back to back with no text between them. The three that
            // have content each start their markup with a table row. All five start hidden, so by
            // default none of them renders.
            System.Web.UI.Control __ctrl3 = this.@__BuildControl_plcAdvanced();
            @__parser.AddParsedSubObject(__ctrl3);
            System.Web.UI.Control __ctrl4 = this.@__BuildControl_plcInstallation();
            @__parser.AddParsedSubObject(__ctrl4);
            System.Web.UI.Control __ctrl5 = this.@__BuildControl_plcCluster();
            @__parser.AddParsedSubObject(__ctrl5);
            System.Web.UI.Control __ctrl6 = this.@__BuildControl_plcSecurity();
            @__parser.AddParsedSubObject(__ctrl6);
            System.Web.UI.Control __ctrl7 = this.@__BuildControl_plcDataStorage();
            @__parser.AddParsedSubObject(__ctrl7);
            // Closes an inner table, the cell and row around it, and the outer table opened at the
            // start of this method.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        </table>\r\n\t\t\t    </td>\r\n\t\t\t</tr>\r\n        </table>\r\n\t"));
            return @__ctrl;
        }

        /// <summary>
        /// Creates the outermost container, gives it the app-relative path of a master user control
        /// file, and adds the content control as its single child. The container is stored in
        /// SFContainer.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private PellaLor.Common.Web.Controls.ContentContainer @__BuildControlSFContainer() {
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            PellaLor.Common.Web.Controls.Content __ctrl1 = this.@__BuildControlMasterContent();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
            return @__ctrl;
        }

        /// <summary>
        /// Fills the page with its controls. InitializeCulture runs first, so any culture it sets
        /// is in place before any control is created. The container then becomes the page's only
        /// child. The parameter is the page itself, since FrameworkInitialize passes this.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void @__BuildControlTree(administrationadvanced_aspx @__ctrl) {
            this.InitializeCulture();
            PellaLor.Common.Web.Controls.ContentContainer __ctrl1 = this.@__BuildControlSFContainer();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
        }

        /// <summary>
        /// Sets up the page before its lifecycle runs. The string resource pointer is set before
        /// the tree is built, because every CreateResourceBasedLiteralControl call reads from it.
        /// The file dependencies and output cache settings follow, both taken from the static
        /// fields the constructor filled.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            this.SetStringResourcePointer(administrationadvanced_aspx.@__stringResource, 0);
            this.@__BuildControlTree(this);
            this.AddWrappedFileDependencies(administrationadvanced_aspx.@__fileDependencies);
            this.InitOutputCache(administrationadvanced_aspx.@__outputCacheSettings);
        }

        /// <summary>
        /// Returns a fixed constant instead of computing one. The framework uses the page type's
        /// hash code when it handles view state for this page.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override int GetTypeHashCode() {
            return -691173645;
        }

        /// <summary>
        /// Hands the request straight to the base implementation, which runs the full page
        /// lifecycle. This override adds nothing of its own.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
