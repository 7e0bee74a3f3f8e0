/*
 * Builds the control trees of two administration pages: one with a title, a content placeholder
 * and a refresh button, and one for product keys and user-group licenses. Each page class derives
 * from its own base page class and adds the controls, the HTML between them and a set of per-type
 * static caches. The constructor fills those caches on the first instance of each type.
 * FrameworkInitialize then uses them in a fixed order: string-resource pointer, control tree, file
 * dependency, output-cache settings. The tree runs page → content container with a master file →
 * content control → HTML literals interleaved with named controls, and each named control is also
 * stored in an inherited field.
 */
namespace ASP {
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Web.Caching;
    using System.Web.Profile;
    using System.Web.Configuration;
    using System.Web.Routing;
    using System.Diagnostics;
    
    
    /// <summary>
    /// Handler class for ~/Webservices/WebServiceList.aspx; it adds only control construction and
    /// static caches to WebServiceList. Implementing IRequiresSessionState makes ASP.NET give each
    /// request read-write session state.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class webservices_webservicelist_aspx : PellaLor.SMTP.Administration.WebServices.WebServiceList, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// Per-class flag guarding the one-time setup in the constructor; being static per type,
        /// the two page classes in this namespace keep separate caches.
        /// </summary>
        private static bool @__initialized;
        
        /// <summary>
        /// String resource read once by the first constructor; CreateResourceBasedLiteralControl
        /// later cuts markup out of it by offset and length, which needs FrameworkInitialize to
        /// have registered it first.
        /// </summary>
        private static object @__stringResource;
        
        /// <summary>
        /// Wrapped form of the single file dependency on this page's .aspx path, built once and
        /// attached to every instance in FrameworkInitialize.
        /// </summary>
        private static object @__fileDependencies;
        
        /// <summary>
        /// Null until the first constructor runs, then shared by all instances; InitOutputCache
        /// receives it on each request.
        /// </summary>
        private static System.Web.UI.OutputCacheParameters @__outputCacheSettings;
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl @__BuildControl_lblSectionTitle() {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            // The control goes into the inherited field before being returned, so the base page's
            // code can reach it by field once the tree is built; the ID assigned next is its
            // naming-container ID.
            this._lblSectionTitle = @__ctrl;
            @__ctrl.ID = "_lblSectionTitle";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.Control @__BuildControl_plcContent() {
            System.Web.UI.Control @__ctrl;
            @__ctrl = new System.Web.UI.Control();
            // A bare Control renders no markup of its own, only whatever children are later added
            // to it; the literal added after it in MasterContent closes the cell it sits in.
            this._plcContent = @__ctrl;
            @__ctrl.ID = "_plcContent";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnRefresh() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            // Only the field and the ID are set for the refresh button in this class; its image,
            // text and click handling are not configured here.
            this._btnRefresh = @__ctrl;
            @__ctrl.ID = "_btnRefresh";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Content @__BuildControlMasterContent() {
            PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Content();
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            // Children are added through IParserAccessor.AddParsedSubObject and render in the
            // order added: table header, title, resource literal, content placeholder, row break,
            // refresh button, table close. Reordering these calls reorders the HTML.
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t        <tr>\r\n\t            <th colspan=\"2\">\r\n\t                <b>"));
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl1;
            @__ctrl1 = this.@__BuildControl_lblSectionTitle();
            @__parser.AddParsedSubObject(@__ctrl1);
            // Takes 267 characters starting at offset 0 of the cached string resource. This works
            // only because FrameworkInitialize set the resource pointer before the tree was built.
            // The true argument marks that slice as ASCII-only text.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(0, 267, true));
            System.Web.UI.Control @__ctrl2;
            @__ctrl2 = this.@__BuildControl_plcContent();
            @__parser.AddParsedSubObject(@__ctrl2);
            // Closes the cell holding _plcContent and opens the row and cell for the refresh
            // button; these strings and the resource slice together must keep the table tags
            // balanced.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("        \r\n\t\t        </td>\r\n\t\t\t</tr>\r\n\t\t    <tr>\r\n\t\t        <td>\r\n\t\t            "));
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl3;
            @__ctrl3 = this.@__BuildControl_btnRefresh();
            @__parser.AddParsedSubObject(@__ctrl3);
            // Ends the refresh cell, row and outer table; nothing follows the button inside
            // MasterContent.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("        \r\n\t\t        </td>\r\n\t\t\t</tr>\r\n\t</table>\r\n\t"));
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ContentContainer @__BuildControlSFContainer() {
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            // Points the container at the master control file by app-relative path; the content
            // control built next becomes the container's only child.
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            PellaLor.Common.Web.Controls.Content @__ctrl1;
            @__ctrl1 = this.@__BuildControlMasterContent();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(@__ctrl1);
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private void @__BuildControlTree(webservices_webservicelist_aspx @__ctrl) {
            // Sets the request culture before any control is created, so culture-dependent work in
            // the constructors and builders below already sees it.
            this.InitializeCulture();
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl1;
            @__ctrl1 = this.@__BuildControlSFContainer();
            // The page itself gets exactly one child, the container, so every other control sits
            // beneath it in the tree.
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(@__ctrl1);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            // The resource pointer must be set before __BuildControlTree, because
            // CreateResourceBasedLiteralControl reads from it while the tree is built; offset 0
            // means the whole cached resource is addressable.
            base.SetStringResourcePointer(@__stringResource, 0);
            this.@__BuildControlTree(this);
            // Ties this instance to the .aspx file dependency cached by the first constructor.
            this.AddWrappedFileDependencies(@__fileDependencies);
            // Applies the shared settings whose location is None, so no output caching happens for
            // this page.
            this.InitOutputCache(@__outputCacheSettings);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override int GetTypeHashCode() {
            // Returns a fixed constant for this page type; the second page returns a different
            // one, and the value must not vary between requests for the same type.
            return 1563894018;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            // Delegates to the base Page so the normal page life cycle runs; nothing is added
            // around it.
            base.ProcessRequest(context);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                // Direct cast, so a profile object of another type throws InvalidCastException
                // rather than returning null.
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        protected global_asax ApplicationInstance {
            get {
                // Same cast pattern for the application object; it assumes the running application
                // instance is the global_asax type.
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public webservices_webservicelist_aspx() {
            string[] dependencies;
            // Set on every instance, whereas the static caches below are filled only by the first
            // instance of this type.
            this.AppRelativeVirtualPath = "~/Webservices/WebServiceList.aspx";
            // Only the first instance per type reads the resource and builds the dependency list;
            // the flag is set after both caches are assigned, and later instances reuse them.
            if ((ASP.webservices_webservicelist_aspx.@__initialized == false)) {
                ASP.webservices_webservicelist_aspx.@__stringResource = this.ReadStringResource();
                dependencies = new string[1];
                dependencies[0] = "~/Webservices/WebServiceList.aspx";
                // Converts the one-element path list into the wrapped form
                // AddWrappedFileDependencies later takes.
                ASP.webservices_webservicelist_aspx.@__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                ASP.webservices_webservicelist_aspx.@__initialized = true;
            }
            // Checked separately from __initialized; settings are created once, and
            // OutputCacheLocation.None disables output caching for the page.
            if ((ASP.webservices_webservicelist_aspx.@__outputCacheSettings == null)) {
                System.Web.UI.OutputCacheParameters outputCacheSettings;
                outputCacheSettings = new System.Web.UI.OutputCacheParameters();
                outputCacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                ASP.webservices_webservicelist_aspx.@__outputCacheSettings = outputCacheSettings;
            }
        }
    }
}
namespace ASP {
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Web.Caching;
    using System.Web.Profile;
    using System.Web.Configuration;
    using System.Web.Routing;
    using System.Diagnostics;
    
    
    /// <summary>
    /// Handler class for ~/Hosted/AdministrationProductKeysHosted.aspx, deriving from
    /// AdministrationProductKeysHosted. It follows the same caching and start-up order as the first
    /// page, with a larger tree and auto-event binding turned off.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class hosted_administrationproductkeyshosted_aspx : PellaLor.SMTP.Administration.Hosted.AdministrationProductKeysHosted, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        private static bool @__initialized;
        
        private static object @__stringResource;
        
        private static object @__fileDependencies;
        
        private static System.Web.UI.OutputCacheParameters @__outputCacheSettings;
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl @__BuildControl_ctrlContentTitle() {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            // Stored in the inherited field so the base page can reach the title control; it
            // renders in the first full-width row of the table.
            this._ctrlContentTitle = @__ctrl;
            @__ctrl.ID = "_ctrlContentTitle";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector @__BuildControl_autocompleteUsergroupSelector() {
            PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector();
            // The user-group selector sits in the right-aligned, three-column cell; only its field
            // and ID are set here.
            this._autocompleteUsergroupSelector = @__ctrl;
            @__ctrl.ID = "_autocompleteUsergroupSelector";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Literal @__BuildControl_txtErrorMsg() {
            System.Web.UI.WebControls.Literal @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Literal();
            // A Literal renders its Text with no wrapping tag, so any error message assigned later
            // appears inline just before the grids.
            this._txtErrorMsg = @__ctrl;
            @__ctrl.ID = "_txtErrorMsg";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.Data.DataGridProductKeys @__BuildControl_dgProductKeys() {
            PellaLor.SMTP.Administration.Controls.Data.DataGridProductKeys @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.Data.DataGridProductKeys();
            this._dgProductKeys = @__ctrl;
            // The skin is applied before the ID and Visible are set, so values set explicitly
            // afterwards take precedence over anything the style sheet theme supplies.
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_dgProductKeys";
            // Hidden when built; a control with Visible false still exists in the tree and its
            // field, but renders nothing until code sets it visible.
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.Data.DataGridUsergroupLicenses @__BuildControl_dgUsergroupLicenses() {
            PellaLor.SMTP.Administration.Controls.Data.DataGridUsergroupLicenses @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.Data.DataGridUsergroupLicenses();
            this._dgUsergroupLicenses = @__ctrl;
            // Built like the product-key grid and added in the same cell right after it; both
            // start hidden, so neither renders unless code shows it.
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_dgUsergroupLicenses";
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label @__BuildControl_lblStatusDescription() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._lblStatusDescription = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_lblStatusDescription";
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("style", "font-weight:bold;");
            // With view state off, any text set on this label is not restored on postback, so it
            // must be assigned again on each request to stay visible.
            @__ctrl.EnableViewState = false;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl @__BuildControl_lblStatusKeyInUse() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            // A LiteralControl with no text yet; it renders only the text later assigned, next to
            // the green flag image in the legend.
            this._lblStatusKeyInUse = @__ctrl;
            @__ctrl.ID = "_lblStatusKeyInUse";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl @__BuildControl_lblStatusKeyReserved() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            // Same empty literal pattern, shown after the yellow flag in the legend.
            this._lblStatusKeyReserved = @__ctrl;
            @__ctrl.ID = "_lblStatusKeyReserved";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl @__BuildControl_lblStatusKeyExpired() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            // Same empty literal pattern, shown after the red flag in the legend.
            this._lblStatusKeyExpired = @__ctrl;
            @__ctrl.ID = "_lblStatusKeyExpired";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnShowSolutionLicense() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            // Placed in the right-aligned div directly before the hidden solution-license dialog.
            this._btnShowSolutionLicense = @__ctrl;
            @__ctrl.ID = "_btnShowSolutionLicense";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogSolutionLicense @__BuildControl_dlgSolutionLicense() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogSolutionLicense @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogSolutionLicense();
            this._dlgSolutionLicense = @__ctrl;
            @__ctrl.ID = "_dlgSolutionLicense";
            // The dialog starts hidden and so renders nothing until code makes it visible.
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Data.DataPager @__BuildControl_pagerProductKeys() {
            PellaLor.Common.Web.Controls.Data.DataPager @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Data.DataPager();
            this._pagerProductKeys = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_pagerProductKeys";
            // Visible is set to true explicitly, unlike the grids and dialogs; the pager renders
            // in the left cell of the row below the table.
            @__ctrl.Visible = true;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox @__BuildControl_msbPager() {
            PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox();
            // Placed in the right-aligned cell of the same row as the DataPager; only its field
            // and ID are set here.
            this._msbPager = @__ctrl;
            @__ctrl.ID = "_msbPager";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnAddProductKey() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            // Sits in the lower-left cell, directly followed by its hidden add-key dialog.
            this._btnAddProductKey = @__ctrl;
            @__ctrl.ID = "_btnAddProductKey";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddProductKey @__BuildControl_dlgAddProductKey() {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddProductKey @__ctrl;
            @__ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddProductKey();
            this._dlgAddProductKey = @__ctrl;
            @__ctrl.ID = "_dlgAddProductKey";
            // Hidden at build time like the solution-license dialog; it renders only after code
            // makes it visible.
            @__ctrl.Visible = false;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label @__BuildControl_plcPellaLorMailboxInfo() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._plcPellaLorMailboxInfo = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_plcPellaLorMailboxInfo";
            // The first of three labels added in sequence inside the inner table; all three start
            // visible, and each can be hidden on its own.
            @__ctrl.Visible = true;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label @__BuildControl_plcMailboxInfoSeparator() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._plcMailboxInfoSeparator = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_plcMailboxInfoSeparator";
            // Added between the two mailbox-info labels; hiding it leaves the other two directly
            // adjacent.
            @__ctrl.Visible = true;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label @__BuildControl_plcVIRUSfighterMailboxInfo() {
            System.Web.UI.WebControls.Label @__ctrl;
            @__ctrl = new System.Web.UI.WebControls.Label();
            this._plcVIRUSfighterMailboxInfo = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "_plcVIRUSfighterMailboxInfo";
            // The second mailbox-info label, closing the inner table's contents; built with the
            // same skin-then-ID-then-Visible order.
            @__ctrl.Visible = true;
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton @__BuildControl_btnUpdate() {
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnUpdate = @__ctrl;
            // Placed in the right-hand cell, followed by the second resource-based literal.
            @__ctrl.ID = "_btnUpdate";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl @__BuildControl_lblBuyProductKey() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            // Empty literal whose text, when assigned, renders at the end of the update cell.
            this._lblBuyProductKey = @__ctrl;
            @__ctrl.ID = "_lblBuyProductKey";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl @__BuildControl_lblBuyProductKeyDescription() {
            System.Web.UI.LiteralControl @__ctrl;
            @__ctrl = new System.Web.UI.LiteralControl();
            // Empty literal rendered in its own full-width row at the bottom of the table.
            this._lblBuyProductKeyDescription = @__ctrl;
            @__ctrl.ID = "_lblBuyProductKeyDescription";
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Content @__BuildControlMasterContent() {
            PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.Content();
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Opens the outer table and the title row; the adjacent string pieces are concatenated
            // into one literal.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t\t    " +
                        "<tr>\r\n\t\t        <td colspan=\"3\">"));
            PellaLor.SMTP.Administration.Controls.ContentTitleControl @__ctrl1;
            @__ctrl1 = this.@__BuildControl_ctrlContentTitle();
            @__parser.AddParsedSubObject(@__ctrl1);
            // Ends the title row and opens the right-aligned, three-column cell for the selector.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t    </tr>\t\r\n\t\t    <tr>\r\n\t\t\t    <td colspan=\"3\" style=\"text-al" +
                        "ign:right;float:right;\">"));
            PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector @__ctrl2;
            @__ctrl2 = this.@__BuildControl_autocompleteUsergroupSelector();
            @__parser.AddParsedSubObject(@__ctrl2);
            // Takes 298 characters from offset 18161 in the cached resource; the later slice at
            // 18459 begins exactly where this one ends (18161 + 298 = 18459).
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(18161, 298, true));
            System.Web.UI.WebControls.Literal @__ctrl3;
            @__ctrl3 = this.@__BuildControl_txtErrorMsg();
            @__parser.AddParsedSubObject(@__ctrl3);
            // The error literal and both grids follow one another with no markup in between, so
            // any message renders directly above the grids.
            PellaLor.SMTP.Administration.Controls.Data.DataGridProductKeys @__ctrl4;
            @__ctrl4 = this.@__BuildControl_dgProductKeys();
            @__parser.AddParsedSubObject(@__ctrl4);
            PellaLor.SMTP.Administration.Controls.Data.DataGridUsergroupLicenses @__ctrl5;
            @__ctrl5 = this.@__BuildControl_dgUsergroupLicenses();
            @__parser.AddParsedSubObject(@__ctrl5);
            // Closes the grid cell and opens a non-wrapping, top-aligned cell for the status
            // legend.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\r\n\t\t\t    <td nowrap valign=\"top\">\r\n\t\t\t        "));
            System.Web.UI.WebControls.Label @__ctrl6;
            @__ctrl6 = this.@__BuildControl_lblStatusDescription();
            @__parser.AddParsedSubObject(@__ctrl6);
            // Each legend entry is a flag image followed by an empty status literal; the order is
            // green, yellow, red.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        <img src=\"/images/flag_green.gif\" border=\"0\" align=\"absbottom" +
                        "\"/>&nbsp;::&nbsp;"));
            System.Web.UI.LiteralControl @__ctrl7;
            @__ctrl7 = this.@__BuildControl_lblStatusKeyInUse();
            @__parser.AddParsedSubObject(@__ctrl7);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        <img src=\"/images/flag_yellow.gif\" border=\"0\" align=\"absb" +
                        "ottom\"/>&nbsp;::&nbsp;"));
            System.Web.UI.LiteralControl @__ctrl8;
            @__ctrl8 = this.@__BuildControl_lblStatusKeyReserved();
            @__parser.AddParsedSubObject(@__ctrl8);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        <img src=\"/images/flag_red.gif\" border=\"0\" align=\"absbotto" +
                        "m\"/>&nbsp;::&nbsp;"));
            System.Web.UI.LiteralControl @__ctrl9;
            @__ctrl9 = this.@__BuildControl_lblStatusKeyExpired();
            @__parser.AddParsedSubObject(@__ctrl9);
            // Ends the legend with spacing and opens a right-aligned div for the license button
            // and its dialog.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        <br /><br /><br />\r\n\t\t\t        <div style=\"text-align:right\">\r\n" +
                        "\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl10;
            @__ctrl10 = this.@__BuildControl_btnShowSolutionLicense();
            @__parser.AddParsedSubObject(@__ctrl10);
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogSolutionLicense @__ctrl11;
            @__ctrl11 = this.@__BuildControl_dlgSolutionLicense();
            @__parser.AddParsedSubObject(@__ctrl11);
            // Closes the legend cell and row, then opens the pager row.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        </div>\r\n\t\t\t    </td>\r\n\t\t\t</tr>\r\n\t\t\t<tr>\r\n\t" +
                        "\t\t    <td>\r\n\t\t\t        "));
            PellaLor.Common.Web.Controls.Data.DataPager @__ctrl12;
            @__ctrl12 = this.@__BuildControl_pagerProductKeys();
            @__parser.AddParsedSubObject(@__ctrl12);
            // Moves to the right-aligned cell that holds the mailbox selection box.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\t\t\t    <td align=\"right\">\r\n\t\t\t        "));
            PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox @__ctrl13;
            @__ctrl13 = this.@__BuildControl_msbPager();
            @__parser.AddParsedSubObject(@__ctrl13);
            // The third cell of the pager row is left empty, keeping three columns; then the next
            // row opens.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\t\t\t    <td></td>\r\n\t\t\t</tr>\r\n\t\t\t<tr>\r\n\t\t\t    <td" +
                        ">\r\n\t\t\t        <br />\r\n\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl14;
            @__ctrl14 = this.@__BuildControl_btnAddProductKey();
            @__parser.AddParsedSubObject(@__ctrl14);
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogAddProductKey @__ctrl15;
            @__ctrl15 = this.@__BuildControl_dlgAddProductKey();
            @__parser.AddParsedSubObject(@__ctrl15);
            // Opens an inner table with no padding that directly receives the three labels below.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t        <br /><br /><br />\r\n\t\t\t        <table cellpadding=\"0\" cellspacin" +
                        "g=\"0\" border=\"0\">\r\n\t\t\t            "));
            System.Web.UI.WebControls.Label @__ctrl16;
            @__ctrl16 = this.@__BuildControl_plcPellaLorMailboxInfo();
            @__parser.AddParsedSubObject(@__ctrl16);
            System.Web.UI.WebControls.Label @__ctrl17;
            @__ctrl17 = this.@__BuildControl_plcMailboxInfoSeparator();
            @__parser.AddParsedSubObject(@__ctrl17);
            System.Web.UI.WebControls.Label @__ctrl18;
            @__ctrl18 = this.@__BuildControl_plcVIRUSfighterMailboxInfo();
            @__parser.AddParsedSubObject(@__ctrl18);
            // Closes the inner table and opens the top-aligned right cell for the update button.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t\t\t</table>\r\n\t\t\t\t\t<br /><br />\r\n\t\t\t    </td>\r\n\t\t\t    <td" +
                        " align=\"right\" valign=\"top\">\r\n\t\t\t        <br />\r\n\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton @__ctrl19;
            @__ctrl19 = this.@__BuildControl_btnUpdate();
            @__parser.AddParsedSubObject(@__ctrl19);
            // Second resource slice: 351 characters from offset 18459, following the first slice
            // contiguously in the same cached resource.
            @__parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(18459, 351, true));
            System.Web.UI.LiteralControl @__ctrl20;
            @__ctrl20 = this.@__BuildControl_lblBuyProductKey();
            @__parser.AddParsedSubObject(@__ctrl20);
            // Ends the row and opens a three-column row for the buy-key description.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t<tr><td colspan=\"3\">"));
            System.Web.UI.LiteralControl @__ctrl21;
            @__ctrl21 = this.@__BuildControl_lblBuyProductKeyDescription();
            @__parser.AddParsedSubObject(@__ctrl21);
            // Closes the last row and the outer table after two line breaks.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br /></td></tr>\r\n        </table>\r\n\t"));
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ContentContainer @__BuildControlSFContainer() {
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            // Same master control file as the first page; the content control becomes the
            // container's only child.
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            PellaLor.Common.Web.Controls.Content @__ctrl1;
            @__ctrl1 = this.@__BuildControlMasterContent();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(@__ctrl1);
            return @__ctrl;
        }
        
        /// <summary> 
        /// Auto-generated method. 
        /// </summary> 
        [System.Diagnostics.DebuggerNonUserCode()]
        private void @__BuildControlTree(hosted_administrationproductkeyshosted_aspx @__ctrl) {
            // Culture is set before any control is constructed, as in the first page.
            this.InitializeCulture();
            PellaLor.Common.Web.Controls.ContentContainer @__ctrl1;
            @__ctrl1 = this.@__BuildControlSFContainer();
            // The container is the page's sole direct child.
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(@__ctrl1);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            // Must run before __BuildControlTree, since both resource-based literals read from
            // this pointer.
            base.SetStringResourcePointer(@__stringResource, 0);
            this.@__BuildControlTree(this);
            this.AddWrappedFileDependencies(@__fileDependencies);
            this.InitOutputCache(@__outputCacheSettings);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override int GetTypeHashCode() {
            // Fixed constant for this page type, distinct from the first page's value.
            return -2047367951;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            // Delegates to the base page's request handling unchanged.
            base.ProcessRequest(context);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                // Direct cast; a profile of another type throws InvalidCastException.
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        protected override bool SupportAutoEvents {
            get {
                // Returning false turns off automatic binding of Page_Load-style methods by name
                // for this page; handlers must be attached explicitly. The first page does not
                // override this and keeps the inherited value.
                return false;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        protected global_asax ApplicationInstance {
            get {
                // Assumes the running application instance is global_asax; any other type throws
                // on the cast.
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public hosted_administrationproductkeyshosted_aspx() {
            string[] dependencies;
            // Set on every instance; only the caches below are limited to the first instance.
            this.AppRelativeVirtualPath = "~/Hosted/AdministrationProductKeysHosted.aspx";
            // One-time per type: read the resource, wrap the dependency, then set the flag last.
            if ((ASP.hosted_administrationproductkeyshosted_aspx.@__initialized == false)) {
                ASP.hosted_administrationproductkeyshosted_aspx.@__stringResource = this.ReadStringResource();
                dependencies = new string[1];
                dependencies[0] = "~/Hosted/AdministrationProductKeysHosted.aspx";
                // Wraps the single .aspx dependency for AddWrappedFileDependencies in
                // FrameworkInitialize.
                ASP.hosted_administrationproductkeyshosted_aspx.@__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                ASP.hosted_administrationproductkeyshosted_aspx.@__initialized = true;
            }
            // Created once per type; location None turns off output caching, so the page is
            // regenerated on every request.
            if ((ASP.hosted_administrationproductkeyshosted_aspx.@__outputCacheSettings == null)) {
                System.Web.UI.OutputCacheParameters outputCacheSettings;
                outputCacheSettings = new System.Web.UI.OutputCacheParameters();
                outputCacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                ASP.hosted_administrationproductkeyshosted_aspx.@__outputCacheSettings = outputCacheSettings;
            }
        }
    }
}
