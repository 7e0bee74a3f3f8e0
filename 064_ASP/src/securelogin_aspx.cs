/*
 * Builds and serves the login page by assembling its whole control tree in code on top of the
 * secure-login base class. The constructor records the page path and fills static caches once per
 * type: a string resource, a file dependency and output-cache settings. FrameworkInitialize then
 * points the page at that resource, builds the tree, registers the dependency and applies the
 * cache settings, in that order. The tree is a content container holding one content control. That
 * control mixes literal table markup with labels, three text boxes, a remember-me check box, a
 * login image button, two hidden dialogs, a forgot-password link and a hidden error literal. Each
 * builder stores its control in an inherited field before returning it, so those fields are set
 * once the tree is built.
 */
namespace ASP {
    using System.Diagnostics;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Compilation;
    using System.Web.Script.Serialization;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    
    
    /// <summary>
    /// IRequiresSessionState makes ASP.NET give each request read-write session state, and
    /// IHttpHandler lets the runtime hand requests for this page straight to ProcessRequest.
    /// </summary>
    public class securelogin_aspx : global::PellaLor.SMTP.Administration.SecureLogin, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// Static one-time flag for the constructor's setup; it is set only after both the string
        /// resource and the dependency list have been stored.
        /// </summary>
        private static bool __initialized;
        
        /// <summary>
        /// Handle from ReadStringResource, shared by all instances; FrameworkInitialize passes it
        /// to SetStringResourcePointer so the resource-based literals can read their text from it.
        /// </summary>
        private static object __stringResource;
        
        /// <summary>
        /// Wrapped dependency list for the page file, built once and added to every instance in
        /// FrameworkInitialize.
        /// </summary>
        private static object __fileDependencies;
        
        /// <summary>
        /// Output-cache settings shared by all instances, created lazily in the constructor and
        /// applied in FrameworkInitialize.
        /// </summary>
        private static global::System.Web.UI.OutputCacheParameters __outputCacheSettings;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public securelogin_aspx() {
            string[] dependencies;
            // Set on every instance, before the static check, so each page object carries its own
            // path even when the caches are already filled.
            this.AppRelativeVirtualPath = "~/SecureLogin.aspx";
            // Only the first construction reads the resource and builds the dependency list; later
            // instances reuse the static values.
            if ((global::ASP.securelogin_aspx.__initialized == false)) {
                global::ASP.securelogin_aspx.__stringResource = this.ReadStringResource();
                dependencies = new string[1];
                dependencies[0] = "~/SecureLogin.aspx";
                global::ASP.securelogin_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                global::ASP.securelogin_aspx.__initialized = true;
            }
            // Guarded by its own null check rather than by the flag, so the settings object is
            // created once and then shared.
            if ((global::ASP.securelogin_aspx.__outputCacheSettings == null)) {
                global::System.Web.UI.OutputCacheParameters __parameters = new global::System.Web.UI.OutputCacheParameters();
                // OutputCacheLocation.None turns off output caching at every location, so each
                // request for this page is rendered anew.
                __parameters.Location = global::System.Web.UI.OutputCacheLocation.None;
                global::ASP.securelogin_aspx.__outputCacheSettings = __parameters;
            }
        }
        
        /// <summary>
        /// Casts the request's profile to DefaultProfile; a profile of another type makes this
        /// getter throw InvalidCastException.
        /// </summary>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Returning false stops the page from wiring handlers such as Page_Load by their names, so
        /// every event handler must be attached explicitly.
        /// </summary>
        protected override bool SupportAutoEvents {
            get {
                return false;
            }
        }
        
        /// <summary>
        /// Casts the running application object to the global_asax type; if the application is of
        /// another type the getter throws.
        /// </summary>
        protected global::ASP.global_asax ApplicationInstance {
            get {
                return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.SMTP.Administration.Controls.ContentTitleControl __BuildControl_ctrlContentTitle() {
            global::PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl;
            @__ctrl = new global::PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            this._ctrlContentTitle = @__ctrl;
            @__ctrl.ID = "_ctrlContentTitle";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblProductCaseSmall() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblProductCaseSmall = @__ctrl;
            @__ctrl.ID = "_lblProductCaseSmall";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblProductCase() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblProductCase = @__ctrl;
            @__ctrl.ID = "_lblProductCase";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblUsergroup() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblUsergroup = @__ctrl;
            @__ctrl.ID = "_lblUsergroup";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ExSecureTextBox __BuildControl_txtUsergroup() {
            global::PellaLor.Common.Web.Controls.ExSecureTextBox @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ExSecureTextBox();
            this._txtUsergroup = @__ctrl;
            @__ctrl.ID = "_txtUsergroup";
            @__ctrl.MaxLength = 100;
            @__ctrl.Width = new global::System.Web.UI.WebControls.Unit(250D, global::System.Web.UI.WebControls.UnitType.Pixel);
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.Control __BuildControl_plcUsergroupName() {
            global::System.Web.UI.Control @__ctrl;
            @__ctrl = new global::System.Web.UI.Control();
            this._plcUsergroupName = @__ctrl;
            @__ctrl.ID = "_plcUsergroupName";
            @__ctrl.Visible = true;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Opens the row and its first cell inside the container, so the row's tags disappear
            // with it when it is hidden.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    <tr>\r\n                                        <td>\r\n                                " +
                            "            "));
            global::System.Web.UI.LiteralControl __ctrl1;
            __ctrl1 = this.__BuildControl_lblUsergroup();
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <td>\r" +
                            "\n                                            "));
            global::PellaLor.Common.Web.Controls.ExSecureTextBox __ctrl2;
            __ctrl2 = this.__BuildControl_txtUsergroup();
            __parser.AddParsedSubObject(__ctrl2);
            // Closes the text-box cell and adds an empty third cell, keeping this row as wide as
            // the three-column rows that follow.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <" +
                            "td>&nbsp;</td>\r\n                                    </tr>\r\n                                "));
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblUsername() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblUsername = @__ctrl;
            @__ctrl.ID = "_lblUsername";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ExSecureTextBox __BuildControl_txtUsername() {
            global::PellaLor.Common.Web.Controls.ExSecureTextBox @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ExSecureTextBox();
            this._txtUsername = @__ctrl;
            @__ctrl.ID = "_txtUsername";
            @__ctrl.MaxLength = 100;
            @__ctrl.Width = new global::System.Web.UI.WebControls.Unit(250D, global::System.Web.UI.WebControls.UnitType.Pixel);
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblPassword() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblPassword = @__ctrl;
            @__ctrl.ID = "_lblPassword";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ExSecureTextBox __BuildControl_txtPassword() {
            global::PellaLor.Common.Web.Controls.ExSecureTextBox @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ExSecureTextBox();
            this._txtPassword = @__ctrl;
            @__ctrl.ID = "_txtPassword";
            @__ctrl.MaxLength = 100;
            @__ctrl.Width = new global::System.Web.UI.WebControls.Unit(250D, global::System.Web.UI.WebControls.UnitType.Pixel);
            @__ctrl.TextMode = global::PellaLor.Common.Web.Controls.ExSecureTextBox.TextModeEnum.Password;
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogForgotPassword __BuildControl_dlgForgotPassword() {
            global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogForgotPassword @__ctrl;
            @__ctrl = new global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogForgotPassword();
            this._dlgForgotPassword = @__ctrl;
            @__ctrl.ID = "_dlgForgotPassword";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogResetPassword __BuildControl_dlgResetPassword() {
            global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogResetPassword @__ctrl;
            @__ctrl = new global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogResetPassword();
            this._dlgResetPassword = @__ctrl;
            @__ctrl.ID = "_dlgResetPassword";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.WebControls.LinkButton __BuildControl_btnForgotPassword() {
            global::System.Web.UI.WebControls.LinkButton @__ctrl;
            @__ctrl = new global::System.Web.UI.WebControls.LinkButton();
            this._btnForgotPassword = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_btnForgotPassword";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblRememberMe() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblRememberMe = @__ctrl;
            @__ctrl.ID = "_lblRememberMe";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.WebControls.CheckBox __BuildControl_chkRememberMe() {
            global::System.Web.UI.WebControls.CheckBox @__ctrl;
            @__ctrl = new global::System.Web.UI.WebControls.CheckBox();
            this._chkRememberMe = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_chkRememberMe";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnLogin() {
            global::PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ExImageButton();
            this._btnLogin = @__ctrl;
            @__ctrl.ID = "_btnLogin";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblLoginError() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblLoginError = @__ctrl;
            @__ctrl.ID = "_lblLoginError";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblDescription() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblDescription = @__ctrl;
            @__ctrl.ID = "_lblDescription";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Web.UI.LiteralControl __BuildControl_lblMicrosoftGoldPartner() {
            global::System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new global::System.Web.UI.LiteralControl();
            this._lblMicrosoftGoldPartner = @__ctrl;
            @__ctrl.ID = "_lblMicrosoftGoldPartner";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.Content __BuildControlMasterContent() {
            global::PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.Content();
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Opens the outer full-width table and a five-column cell for the content title.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("        \r\n        <table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t\t    <tr>\r\n\t\t        <td colspan=\"5\" style=\"padding:2px;\">"));
            global::PellaLor.SMTP.Administration.Controls.ContentTitleControl __ctrl1;
            __ctrl1 = this.__BuildControl_ctrlContentTitle();
            __parser.AddParsedSubObject(__ctrl1);
            // Inserts 779 characters read from the string resource starting at offset 13116; the
            // later blocks continue where each one ends: 13116+779=13895, 13895+281=14176,
            // 14176+273=14449.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(13116, 779, true));
            global::System.Web.UI.LiteralControl __ctrl2;
            __ctrl2 = this.__BuildControl_lblProductCaseSmall();
            __parser.AddParsedSubObject(__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                        </tr>\r\n                        <tr>\r\n                            <td style=\"width:1px;\">"));
            global::System.Web.UI.LiteralControl __ctrl3;
            __ctrl3 = this.__BuildControl_lblProductCase();
            __parser.AddParsedSubObject(__ctrl3);
            // Closes the narrow first cell and opens the left-aligned cell with the inner
            // four-spaced table that holds the input rows.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                            <td style=\"text-align:left;\">\r\n                                <table cellspacing=\"4\" cellpadding=\"0\" style=\"border-width:0px;\">\r\n                                "));
            global::System.Web.UI.Control __ctrl4;
            // The user-group row is added first, so when visible it sits above the user-name row.
            __ctrl4 = this.__BuildControl_plcUsergroupName();
            __parser.AddParsedSubObject(__ctrl4);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    <tr>\r\n                                        <td>\r\n                                            "));
            global::System.Web.UI.LiteralControl __ctrl5;
            __ctrl5 = this.__BuildControl_lblUsername();
            __parser.AddParsedSubObject(__ctrl5);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <td>\r\n                                            "));
            global::PellaLor.Common.Web.Controls.ExSecureTextBox __ctrl6;
            __ctrl6 = this.__BuildControl_txtUsername();
            __parser.AddParsedSubObject(__ctrl6);
            // Resource text between the user-name box and the password label, 281 characters from
            // offset 13895.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(13895, 281, true));
            global::System.Web.UI.LiteralControl __ctrl7;
            __ctrl7 = this.__BuildControl_lblPassword();
            __parser.AddParsedSubObject(__ctrl7);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <td>\r\n                                            "));
            global::PellaLor.Common.Web.Controls.ExSecureTextBox __ctrl8;
            __ctrl8 = this.__BuildControl_txtPassword();
            __parser.AddParsedSubObject(__ctrl8);
            // Both dialogs are added right after the password box with no markup between, so when
            // shown they render inside the password cell.
            global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogForgotPassword __ctrl9;
            __ctrl9 = this.__BuildControl_dlgForgotPassword();
            __parser.AddParsedSubObject(__ctrl9);
            global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogResetPassword __ctrl10;
            __ctrl10 = this.__BuildControl_dlgResetPassword();
            __parser.AddParsedSubObject(__ctrl10);
            // Closes the password cell and opens the third cell, which holds the forgot-password
            // link.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <td>"));
            global::System.Web.UI.WebControls.LinkButton __ctrl11;
            __ctrl11 = this.__BuildControl_btnForgotPassword();
            __parser.AddParsedSubObject(__ctrl11);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                                    </tr>\r\n                                    <tr>\r\n                                        <td>\r\n                                            "));
            global::System.Web.UI.LiteralControl __ctrl12;
            __ctrl12 = this.__BuildControl_lblRememberMe();
            __parser.AddParsedSubObject(__ctrl12);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        </td>\r\n                                        <td>\r\n                                            "));
            global::System.Web.UI.WebControls.CheckBox __ctrl13;
            __ctrl13 = this.__BuildControl_chkRememberMe();
            __parser.AddParsedSubObject(__ctrl13);
            // Resource text between the check box and the login button, 273 characters from offset
            // 14176.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(14176, 273, true));
            global::PellaLor.Common.Web.Controls.ExImageButton __ctrl14;
            __ctrl14 = this.__BuildControl_btnLogin();
            __parser.AddParsedSubObject(__ctrl14);
            // Closes the button cell, adds an empty spacer cell, and opens a row spanning all
            // three columns for the error literal.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                                        <td>&nbsp;</td>\r\n                                    </tr>\r\n                                    <tr>\r\n                                        <td colspan=\"3\">"));
            global::System.Web.UI.LiteralControl __ctrl15;
            __ctrl15 = this.__BuildControl_lblLoginError();
            __parser.AddParsedSubObject(__ctrl15);
            // The largest resource block, 1420 characters from offset 14449, sits between the
            // error literal and the description.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(14449, 1420, true));
            global::System.Web.UI.LiteralControl __ctrl16;
            __ctrl16 = this.__BuildControl_lblDescription();
            __parser.AddParsedSubObject(__ctrl16);
            // Closes the description cell and opens a centered cell for the next literal.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t                <td style=\"text-align:center;\">"));
            global::System.Web.UI.LiteralControl __ctrl17;
            __ctrl17 = this.__BuildControl_lblMicrosoftGoldPartner();
            __parser.AddParsedSubObject(__ctrl17);
            // Closes the inner cells and both tables opened earlier, ending the markup begun by
            // the first literal.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t\t            </tr>\r\n\t\t\t        </table>\r\n                </td>\r\n            </tr>\r\n        </table>\r\n    "));
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ContentContainer __BuildControlSFContainer() {
            global::PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            // The content is rendered inside the shared master control PellaLorMaster.ascx.
            // MasterContent is its only child, which fills the master's placeholder.
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            global::PellaLor.Common.Web.Controls.Content __ctrl1;
            __ctrl1 = this.__BuildControlMasterContent();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControlTree(global::ASP.securelogin_aspx @__ctrl) {
            this.InitializeCulture();
            global::PellaLor.Common.Web.Controls.ContentContainer __ctrl1;
            __ctrl1 = this.__BuildControlSFContainer();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // The container becomes the page's first child, followed by a trailing newline
            // literal.
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            // Offset 0 means the literal offsets passed to CreateResourceBasedLiteralControl count
            // from the start of the resource.
            this.SetStringResourcePointer(global::ASP.securelogin_aspx.__stringResource, 0);
            this.__BuildControlTree(this);
            this.AddWrappedFileDependencies(global::ASP.securelogin_aspx.__fileDependencies);
            this.InitOutputCache(global::ASP.securelogin_aspx.__outputCacheSettings);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override int GetTypeHashCode() {
            return 1624761865;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
