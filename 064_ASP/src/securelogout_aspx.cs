/*
 * Builds and serves the logout page on top of the secure-logout base class, using the same setup
 * order as the login page but with no string resource. The constructor fills the static file
 * dependency and output-cache settings once, and FrameworkInitialize builds the tree before
 * applying both. The tree is a content container whose only child is an empty content control.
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
    /// Requests get read-write session state through IRequiresSessionState and reach ProcessRequest
    /// through IHttpHandler.
    /// </summary>
    public class securelogout_aspx : global::PellaLor.SMTP.Administration.SecureLogout, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// One-time flag; only the dependency list depends on it, as this page reads no string
        /// resource.
        /// </summary>
        private static bool __initialized;
        
        private static object __fileDependencies;
        
        /// <summary>
        /// Shared cache settings, filled lazily by the constructor's null check.
        /// </summary>
        private static global::System.Web.UI.OutputCacheParameters __outputCacheSettings;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public securelogout_aspx() {
            string[] dependencies;
            this.AppRelativeVirtualPath = "~/SecureLogout.aspx";
            // Only the first instance builds the dependency list for the page file; later
            // instances reuse it.
            if ((global::ASP.securelogout_aspx.__initialized == false)) {
                dependencies = new string[1];
                dependencies[0] = "~/SecureLogout.aspx";
                global::ASP.securelogout_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                global::ASP.securelogout_aspx.__initialized = true;
            }
            if ((global::ASP.securelogout_aspx.__outputCacheSettings == null)) {
                global::System.Web.UI.OutputCacheParameters __parameters = new global::System.Web.UI.OutputCacheParameters();
                // No output caching at any location, so each logout request is handled anew.
                __parameters.Location = global::System.Web.UI.OutputCacheLocation.None;
                global::ASP.securelogout_aspx.__outputCacheSettings = __parameters;
            }
        }
        
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// False, so handlers are not wired by their names and must be attached explicitly.
        /// </summary>
        protected override bool SupportAutoEvents {
            get {
                return false;
            }
        }
        
        protected global::ASP.global_asax ApplicationInstance {
            get {
                return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.Content __BuildControlMasterContent() {
            global::PellaLor.Common.Web.Controls.Content @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.Content();
            this.MasterContent = @__ctrl;
            @__ctrl.ID = "MasterContent";
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::PellaLor.Common.Web.Controls.ContentContainer __BuildControlSFContainer() {
            global::PellaLor.Common.Web.Controls.ContentContainer @__ctrl;
            @__ctrl = new global::PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = @__ctrl;
            @__ctrl.ID = "SFContainer";
            // Uses the same master control file as the login page, so both pages share its
            // surrounding layout.
            @__ctrl.MasterPageFile = "~/PellaLorMaster.ascx";
            global::PellaLor.Common.Web.Controls.Content __ctrl1;
            __ctrl1 = this.__BuildControlMasterContent();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
            return @__ctrl;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControlTree(global::ASP.securelogout_aspx @__ctrl) {
            // Culture is set before the container is created; unlike the login page, no trailing
            // newline literal is added after it.
            this.InitializeCulture();
            global::PellaLor.Common.Web.Controls.ContentContainer __ctrl1;
            __ctrl1 = this.__BuildControlSFContainer();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void FrameworkInitialize() {
            // No SetStringResourcePointer call here, since the tree contains no resource-based
            // literals.
            base.FrameworkInitialize();
            this.__BuildControlTree(this);
            this.AddWrappedFileDependencies(global::ASP.securelogout_aspx.__fileDependencies);
            this.InitOutputCache(global::ASP.securelogout_aspx.__outputCacheSettings);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override int GetTypeHashCode() {
            return 119452867;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
