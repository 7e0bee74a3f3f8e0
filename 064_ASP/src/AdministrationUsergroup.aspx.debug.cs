/*
 * Builds the server-side control tree for the hosted user group administration page and hands
 * request processing to the page framework. The constructor fills four static fields once per
 * application domain: a string resource handle, the file dependency list and the output cache
 * settings. FrameworkInitialize then uses them in a fixed order: it sets the resource pointer,
 * builds the tree, registers dependencies and applies caching. __BuildControlTree nests
 * SFContainer around MasterContent, which holds a delete dialog, title, tab control, error
 * literal, two initially hidden panels (a group details form and an outbound routes grid) and a
 * hidden route dialog. Each builder stores its control in a field of the base page class, so the
 * base class logic can read and toggle those controls.
 */
namespace ASP {
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    
    
    /// <summary>
    /// The page handler type for the user group page. The _-prefixed control fields, MasterContent
    /// and SFContainer are not declared here, so they come from the base class that holds the page
    /// logic. IRequiresSessionState gives the handler read and write access to session state, and
    /// IHttpHandler lets ASP.NET dispatch requests to it.
    /// </summary>
    public class hosted_administrationusergroup_aspx : PellaLor.SMTP.Administration.Hosted.AdministrationUsergroup, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// Static, so the first instance's constructor sets it and all later instances in the same
        /// application domain share it; it guards the one-time reads of the string resource and the
        /// dependency list.
        /// </summary>
        private static bool __initialized;
        
        /// <summary>
        /// Handle from ReadStringResource. FrameworkInitialize passes it to
        /// SetStringResourcePointer so that CreateResourceBasedLiteralControl can pull static
        /// markup from it.
        /// </summary>
        private static object __stringResource;

        /// <summary>
        /// Wrapped form of the dependency list built in the constructor. AddWrappedFileDependencies
        /// attaches it to every page instance, tying the page to its markup file.
        /// </summary>
        private static object __fileDependencies;

        /// <summary>
        /// Shared output cache settings, created lazily by the first constructor and handed to
        /// InitOutputCache on each request.
        /// </summary>
        private static System.Web.UI.OutputCacheParameters __outputCacheSettings;
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public hosted_administrationusergroup_aspx() {
            string[] dependencies;
            // Set on every instance, not only the first, because each page object needs its own
            // app-relative path for resolving "~/" URLs such as the master page file below.
            this.AppRelativeVirtualPath = "~/Hosted/AdministrationUsergroup.aspx";
            // The first construction reads the resource and dependency list; later instances skip
            // to the cache settings check.
            if ((global::ASP.hosted_administrationusergroup_aspx.__initialized == false)) {
                // Must run before FrameworkInitialize, because SetStringResourcePointer there
                // reads this static value.
                global::ASP.hosted_administrationusergroup_aspx.__stringResource = this.ReadStringResource();
                // The page's own markup file is the single dependency, so the array has length 1.
                dependencies = new string[1];
                dependencies[0] = "~/Hosted/AdministrationUsergroup.aspx";
                global::ASP.hosted_administrationusergroup_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                // The flag is set only after both static values are stored, so a later instance
                // never sees the flag without them.
                global::ASP.hosted_administrationusergroup_aspx.__initialized = true;
            }
            System.Web.UI.OutputCacheParameters cacheSettings;
            // A separate null check rather than the __initialized flag. The settings object is
            // built once and reused for all instances.
            if ((global::ASP.hosted_administrationusergroup_aspx.__outputCacheSettings == null)) {
                cacheSettings = new System.Web.UI.OutputCacheParameters();
                // Location None turns off output caching for this page, so each request re-renders
                // the current group data.
                cacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                global::ASP.hosted_administrationusergroup_aspx.__outputCacheSettings = cacheSettings;
            }
        }
        
        /// <summary>
        /// Casts the request's profile to DefaultProfile. If the configured profile object is of
        /// another type, the cast throws InvalidCastException; a null profile passes through as
        /// null.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Returning false turns off automatic binding of Page_Load-style handler methods. Event
        /// handlers for this page must be attached explicitly, for example in the base class.
        /// </summary>
        protected override bool SupportAutoEvents {
            get {
                return false;
            }
        }

        /// <summary>
        /// Typed access to the application object, assuming the running application instance is a
        /// global_asax; any other type would make the cast throw.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        /// <summary>
        /// Creates the delete confirmation dialog with ConfirmCancel type and OK/Cancel buttons. It
        /// starts hidden, and nothing in this class makes it visible.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ModalDialogMessageBox __BuildControl_dlgDeleteUsergroup() {
            PellaLor.Common.Web.Controls.ModalDialogMessageBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ModalDialogMessageBox();
            // The field is assigned before the properties are set. Every builder follows this
            // pattern, and through these fields the base class reaches the same objects that end
            // up in the tree.
            this._dlgDeleteUsergroup = @__ctrl;
            @__ctrl.ID = "_dlgDeleteUsergroup";
            @__ctrl.MessageBoxType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.MessageBoxTypeEnum.ConfirmCancel;
            @__ctrl.ButtonType = PellaLor.Common.Web.Controls.ModalDialogMessageBox.ButtonTypeEnum.OkCancel;
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl __BuildControl_ctrlContentTitle() {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            this._ctrlContentTitle = @__ctrl;
            @__ctrl.ID = "_ctrlContentTitle";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.TabCtrl __BuildControl_tabCtrl() {
            PellaLor.Common.Web.Controls.TabCtrl @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.TabCtrl();
            this._tabCtrl = @__ctrl;
            @__ctrl.ID = "_tabCtrl";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblErrorMsg() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblErrorMsg = @__ctrl;
            @__ctrl.ID = "_lblErrorMsg";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblUsergroupName() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblUsergroupName = @__ctrl;
            @__ctrl.ID = "_lblUsergroupName";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Literal __BuildControl_lblUsergroupNameValue() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            this._lblUsergroupNameValue = @__ctrl;
            @__ctrl.ID = "_lblUsergroupNameValue";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblCompanyName() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyName = @__ctrl;
            @__ctrl.ID = "_lblCompanyName";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExTextBox __BuildControl_txtCompanyName() {
            PellaLor.Common.Web.Controls.ExTextBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExTextBox();
            this._txtCompanyName = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_txtCompanyName";
            @__ctrl.Width = System.Web.UI.WebControls.Unit.Percentage(99);
            @__ctrl.MaxLength = 200;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblCompanyContact() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyContact = @__ctrl;
            @__ctrl.ID = "_lblCompanyContact";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExTextBox __BuildControl_txtCompanyContact() {
            PellaLor.Common.Web.Controls.ExTextBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExTextBox();
            this._txtCompanyContact = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_txtCompanyContact";
            @__ctrl.Width = System.Web.UI.WebControls.Unit.Percentage(99);
            @__ctrl.MaxLength = 200;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblCompanyContactEmail() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblCompanyContactEmail = @__ctrl;
            @__ctrl.ID = "_lblCompanyContactEmail";
            return @__ctrl;
        }
        
        /// <summary>
        /// Same pattern as the other company text boxes: skin first, then 99% width and a
        /// 200-character limit.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExTextBox __BuildControl_txtCompanyContactEmail() {
            PellaLor.Common.Web.Controls.ExTextBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExTextBox();
            this._txtCompanyContactEmail = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_txtCompanyContactEmail";
            @__ctrl.Width = System.Web.UI.WebControls.Unit.Percentage(99);
            @__ctrl.MaxLength = 200;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblDomains() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblDomains = @__ctrl;
            @__ctrl.ID = "_lblDomains";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.ListBox __BuildControl_lbxTopDomains() {
            System.Web.UI.WebControls.ListBox @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.ListBox();
            this._lbxTopDomains = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lbxTopDomains";
            @__ctrl.Width = System.Web.UI.WebControls.Unit.Percentage(100);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblStatisticalMoney() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblStatisticalMoney = @__ctrl;
            @__ctrl.ID = "_lblStatisticalMoney";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExTextBox __BuildControl_txtStatisticalMoney() {
            PellaLor.Common.Web.Controls.ExTextBox @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExTextBox();
            this._txtStatisticalMoney = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_txtStatisticalMoney";
            @__ctrl.Width = System.Web.UI.WebControls.Unit.Percentage(99);
            @__ctrl.MaxLength = 200;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.DropDownList __BuildControl_ddlStatisticalMoneyCurrencyRatio() {
            System.Web.UI.WebControls.DropDownList @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.DropDownList();
            this._ddlStatisticalMoneyCurrencyRatio = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_ddlStatisticalMoneyCurrencyRatio";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblDefaulLanguage() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblDefaulLanguage = @__ctrl;
            @__ctrl.ID = "_lblDefaulLanguage";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.LanguageSelector __BuildControl_languageSelector() {
            PellaLor.Common.Web.Controls.LanguageSelector @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.LanguageSelector();
            this._languageSelector = @__ctrl;
            @__ctrl.ID = "_languageSelector";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblDefaultState() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblDefaultState = @__ctrl;
            @__ctrl.ID = "_lblDefaultState";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblPellalor() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblPellalor = @__ctrl;
            @__ctrl.ID = "_lblPellalor";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkPellalor() {
            System.Web.UI.WebControls.CheckBox @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.CheckBox();
            this._chkPellalor = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_chkPellalor";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblVirusFighter() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblVirusFighter = @__ctrl;
            @__ctrl.ID = "_lblVirusFighter";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkVirusfighter() {
            System.Web.UI.WebControls.CheckBox @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.CheckBox();
            this._chkVirusfighter = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_chkVirusfighter";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblTimeZone() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            this._lblTimeZone = @__ctrl;
            @__ctrl.ID = "_lblTimeZone";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.TimeZoneSelector __BuildControl_timeZoneSelector() {
            PellaLor.Common.Web.Controls.TimeZoneSelector @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.TimeZoneSelector();
            this._timeZoneSelector = @__ctrl;
            @__ctrl.ID = "_timeZoneSelector";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnDeleteUsergroup() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnDeleteUsergroup = @__ctrl;
            @__ctrl.ID = "_btnDeleteUsergroup";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveUsergroupDetails() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveUsergroupDetails = @__ctrl;
            @__ctrl.ID = "_btnSaveUsergroupDetails";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.Control __BuildControl_plcUsergroupDetails() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            System.Web.UI.IParserAccessor @__parser;
            // The container is used through IParserAccessor because AddParsedSubObject is how
            // markup text and child controls are appended to its Controls collection.
            @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            this._plcUsergroupDetails = @__ctrl;
            @__ctrl.ID = "_plcUsergroupDetails";
            @__ctrl.Visible = false;
            // Opens the details table and the first row. The label that follows sits in a
            // 200px-wide first column, which sets the width of the label column for the whole
            // table.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                        <table cellpadding=\"2\" cellspacing=\"2\" class=\"AdministrationUsergroupTable\">\r\n                            <tr>\r\n                                <td style=\"width:200px;\">\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl1;
            __ctrl1 = this.__BuildControl_lblUsergroupName();
            @__parser.AddParsedSubObject(__ctrl1);
            // Each label is followed by a literal that adds the colon, closes the label cell and
            // opens a two-column value cell. The label text itself comes from the LiteralControl
            // set at run time.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            System.Web.UI.WebControls.Literal __ctrl2;
            __ctrl2 = this.__BuildControl_lblUsergroupNameValue();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl3;
            __ctrl3 = this.__BuildControl_lblCompanyName();
            @__parser.AddParsedSubObject(__ctrl3);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            PellaLor.Common.Web.Controls.ExTextBox __ctrl4;
            __ctrl4 = this.__BuildControl_txtCompanyName();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl5;
            __ctrl5 = this.__BuildControl_lblCompanyContact();
            @__parser.AddParsedSubObject(__ctrl5);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            PellaLor.Common.Web.Controls.ExTextBox __ctrl6;
            __ctrl6 = this.__BuildControl_txtCompanyContact();
            @__parser.AddParsedSubObject(__ctrl6);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl7;
            __ctrl7 = this.__BuildControl_lblCompanyContactEmail();
            @__parser.AddParsedSubObject(__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            PellaLor.Common.Web.Controls.ExTextBox __ctrl8;
            __ctrl8 = this.__BuildControl_txtCompanyContactEmail();
            @__parser.AddParsedSubObject(__ctrl8);
            // The domains row aligns its label to the top, because the list box beside it is
            // taller than one line.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>    \r\n                                <td style=\"vertical-align:top;\">\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl9;
            __ctrl9 = this.__BuildControl_lblDomains();
            @__parser.AddParsedSubObject(__ctrl9);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">\r\n                                    "));
            System.Web.UI.WebControls.ListBox __ctrl10;
            __ctrl10 = this.__BuildControl_lbxTopDomains();
            @__parser.AddParsedSubObject(__ctrl10);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl11;
            __ctrl11 = this.__BuildControl_lblStatisticalMoney();
            @__parser.AddParsedSubObject(__ctrl11);
            // This row differs from the others. Instead of one cell spanning two columns, the
            // value area is split into a cell for the amount text box and a cell for the currency
            // dropdown.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td>                                    \r\n                                    "));
            PellaLor.Common.Web.Controls.ExTextBox __ctrl12;
            __ctrl12 = this.__BuildControl_txtStatisticalMoney();
            @__parser.AddParsedSubObject(__ctrl12);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                                <td>\r\n                                    "));
            System.Web.UI.WebControls.DropDownList __ctrl13;
            __ctrl13 = this.__BuildControl_ddlStatisticalMoneyCurrencyRatio();
            @__parser.AddParsedSubObject(__ctrl13);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl14;
            __ctrl14 = this.__BuildControl_lblDefaulLanguage();
            @__parser.AddParsedSubObject(__ctrl14);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            PellaLor.Common.Web.Controls.LanguageSelector __ctrl15;
            __ctrl15 = this.__BuildControl_languageSelector();
            @__parser.AddParsedSubObject(__ctrl15);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td style=\"vertical-align:top;\">\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl16;
            __ctrl16 = this.__BuildControl_lblDefaultState();
            @__parser.AddParsedSubObject(__ctrl16);
            // The default state row holds two label-and-checkbox pairs stacked with a line break,
            // both in one two-column cell.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl(":\r\n                                </td>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            System.Web.UI.LiteralControl __ctrl17;
            __ctrl17 = this.__BuildControl_lblPellalor();
            @__parser.AddParsedSubObject(__ctrl17);
            // A non-breaking space keeps each label on the same line as its checkbox.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("&nbsp;"));
            System.Web.UI.WebControls.CheckBox __ctrl18;
            __ctrl18 = this.__BuildControl_chkPellalor();
            @__parser.AddParsedSubObject(__ctrl18);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl19;
            __ctrl19 = this.__BuildControl_lblVirusFighter();
            @__parser.AddParsedSubObject(__ctrl19);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("&nbsp;"));
            System.Web.UI.WebControls.CheckBox __ctrl20;
            __ctrl20 = this.__BuildControl_chkVirusfighter();
            @__parser.AddParsedSubObject(__ctrl20);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td style=\"vertical-align:top;\">\r\n                                    "));
            System.Web.UI.LiteralControl __ctrl21;
            __ctrl21 = this.__BuildControl_lblTimeZone();
            @__parser.AddParsedSubObject(__ctrl21);
            // The time zone row has no colon after the label, and its value cell does not span two
            // columns.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                                <td>\r\n                                    "));
            PellaLor.Common.Web.Controls.TimeZoneSelector __ctrl22;
            __ctrl22 = this.__BuildControl_timeZoneSelector();
            @__parser.AddParsedSubObject(__ctrl22);
            // Button row: delete sits left-aligned in the first cell, and save sits right-aligned
            // across the remaining two columns.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td align=\"left\">\r\n                                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl23;
            __ctrl23 = this.__BuildControl_btnDeleteUsergroup();
            @__parser.AddParsedSubObject(__ctrl23);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                                <td colspan=\"2\" align=\"right\">\r\n                                    <br />\r\n                                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl24;
            __ctrl24 = this.__BuildControl_btnSaveUsergroupDetails();
            @__parser.AddParsedSubObject(__ctrl24);
            // Closes the details table; the closing markup must match the opening literal, or the
            // page HTML is left unbalanced.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                        </table>\r\n\t\t\t        "));
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.Data.DataGridOutboundRoutes __BuildControl_dgOutboundRoutes() {
            PellaLor.SMTP.Administration.Controls.Data.DataGridOutboundRoutes @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.Data.DataGridOutboundRoutes();
            this._dgOutboundRoutes = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_dgOutboundRoutes";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Data.DataPager __BuildControl_pagerOutboundRoutes() {
            PellaLor.Common.Web.Controls.Data.DataPager @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Data.DataPager();
            this._pagerOutboundRoutes = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_pagerOutboundRoutes";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnCreateNewOutboundRouteButton() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnCreateNewOutboundRouteButton = @__ctrl;
            @__ctrl.ID = "_btnCreateNewOutboundRouteButton";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveOutboundRoutes() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveOutboundRoutes = @__ctrl;
            @__ctrl.ID = "_btnSaveOutboundRoutes";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.Control __BuildControl_plcOutboundRoutes() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            System.Web.UI.IParserAccessor @__parser;
            @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            this._plcOutboundRoutes = @__ctrl;
            @__ctrl.ID = "_plcOutboundRoutes";
            @__ctrl.Visible = false;
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                        <table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n                            <tr>\r\n                                <td colspan=\"2\">                                    \r\n                                    "));
            PellaLor.SMTP.Administration.Controls.Data.DataGridOutboundRoutes __ctrl1;
            __ctrl1 = this.__BuildControl_dgOutboundRoutes();
            @__parser.AddParsedSubObject(__ctrl1);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    <br />"));
            PellaLor.Common.Web.Controls.Data.DataPager __ctrl2;
            __ctrl2 = this.__BuildControl_pagerOutboundRoutes();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n                                </td>\r\n                            </tr>\r\n                            <tr>\r\n                                <td>\r\n                                    <br />\r\n                                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl3;
            __ctrl3 = this.__BuildControl_btnCreateNewOutboundRouteButton();
            @__parser.AddParsedSubObject(__ctrl3);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                                <td align=\"right\">\r\n                                    <br />\r\n                                    "));
            PellaLor.Common.Web.Controls.ExImageButton __ctrl4;
            __ctrl4 = this.__BuildControl_btnSaveOutboundRoutes();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                </td>\r\n                            </tr>\r\n                        </table>\r\n\t\t\t        "));
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureRoute __BuildControl_dlgConfigureRoute() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureRoute @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureRoute();
            this._dlgConfigureRoute = @__ctrl;
            @__ctrl.ID = "_dlgConfigureRoute";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Content __BuildControlMasterContent() {
            PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Content();
            System.Web.UI.IParserAccessor @__parser;
            @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            PellaLor.Common.Web.Controls.ModalDialogMessageBox __ctrl1;
            __ctrl1 = this.__BuildControl_dlgDeleteUsergroup();
            @__parser.AddParsedSubObject(__ctrl1);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n        <table cellpadding=\"2\" cellspacing=\"2\" border=\"0\" width=\"100%\">\r\n\t\t        <tr>\r\n\t\t            <td>"));
            PellaLor.SMTP.Administration.Controls.ContentTitleControl __ctrl2;
            __ctrl2 = this.__BuildControl_ctrlContentTitle();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t        </tr>\t\r\n\t\t        <tr>\r\n\t\t\t        <td>\r\n\t\t\t\t        <br/>"));
            PellaLor.Common.Web.Controls.TabCtrl __ctrl3;
            __ctrl3 = this.__BuildControl_tabCtrl();
            @__parser.AddParsedSubObject(__ctrl3);
            // This literal's text comes from the page's string resource at the given offset and
            // length, not from an inline string. It only works because SetStringResourcePointer
            // has already run in FrameworkInitialize.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(18810, 271, true));
            System.Web.UI.LiteralControl __ctrl4;
            __ctrl4 = this.__BuildControl_lblErrorMsg();
            @__parser.AddParsedSubObject(__ctrl4);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        </td>\r\n\t\t\t    </tr>\r\n\t\t\t    <tr>\r\n\t\t\t     <td colspan=\"2\">\r\n                    "));
            // Both panels and the route dialog sit back to back in one cell with no markup between
            // them. Which ones appear depends only on their Visible flags, all false at build
            // time.
            System.Web.UI.Control __ctrl5;
            __ctrl5 = this.__BuildControl_plcUsergroupDetails();
            @__parser.AddParsedSubObject(__ctrl5);
            System.Web.UI.Control __ctrl6;
            __ctrl6 = this.__BuildControl_plcOutboundRoutes();
            @__parser.AddParsedSubObject(__ctrl6);
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureRoute __ctrl7;
            __ctrl7 = this.__BuildControl_dlgConfigureRoute();
            @__parser.AddParsedSubObject(__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        </td>\r\n\t\t\t    </tr>\r\n        </table>\r\n    "));
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ContentContainer __BuildControlSFContainer() {
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ContentContainer();
            System.Web.UI.IParserAccessor @__parser;
            @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            PellaLor.Common.Web.Controls.Content __ctrl1;
            __ctrl1 = this.__BuildControlMasterContent();
            @__parser.AddParsedSubObject(__ctrl1);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlTree(hosted_administrationusergroup_aspx __ctrl) {
            this.InitializeCulture();
            PellaLor.Common.Web.Controls.ContentContainer __ctrl1;
            __ctrl1 = this.__BuildControlSFContainer();
            System.Web.UI.IParserAccessor __parser;
            __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            this.SetStringResourcePointer(global::ASP.hosted_administrationusergroup_aspx.__stringResource, 0);
            this.__BuildControlTree(this);
            this.AddWrappedFileDependencies(global::ASP.hosted_administrationusergroup_aspx.__fileDependencies);
            this.InitOutputCache(global::ASP.hosted_administrationusergroup_aspx.__outputCacheSettings);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override int GetTypeHashCode() {
            return -1293091612;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
