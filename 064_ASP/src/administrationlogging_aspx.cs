/*
 * Builds the server-side control tree for the logging settings page and hands request processing
 * to the inherited page class. One-time work is kept in static fields shared by every instance:
 * the string resource, the page's file dependency list and the output cache settings. The
 * constructor fills these on first use, then FrameworkInitialize applies them to each new
 * instance. In between, it builds a container, a content block and about forty child controls in
 * render order. Each builder stores its control in a field the class does not declare itself, so
 * the inherited page code can reach the checkboxes, radio buttons and save buttons after the tree
 * exists.
 */
using System.Diagnostics;
using System.Web;
using System.Web.Caching;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ASP {
    /// <summary>
    /// Page handler for the logging administration view. Implementing IRequiresSessionState makes
    /// the runtime load session state, with write access, before ProcessRequest runs. Implementing
    /// IHttpHandler lets this type serve the request directly. Any behaviour beyond building the
    /// tree comes from the inherited AdministrationLogging class.
    /// </summary>
    public class administrationlogging_aspx : PellaLor.SMTP.Administration.AdministrationLogging, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        
        /// <summary>
        /// Static, so every instance of the page shares it. It stays false until the first
        /// constructor has read the string resource and wrapped the dependencies; after that, later
        /// instances skip that work and reuse the stored results.
        /// </summary>
        private static bool __initialized;
        /// <summary>
        /// Holds the string resource read by the first instance. FrameworkInitialize points each
        /// instance at it before the tree is built, because the resource-based literals read their
        /// markup from it.
        /// </summary>
        private static object __stringResource;
        /// <summary>
        /// Wrapped form of the page's dependency list, built once in the constructor.
        /// FrameworkInitialize passes it to AddWrappedFileDependencies for each instance.
        /// </summary>
        private static object __fileDependencies;
        /// <summary>
        /// Created lazily by the first constructor that finds it null, then shared. It is handed to
        /// InitOutputCache on every request.
        /// </summary>
        private static System.Web.UI.OutputCacheParameters __outputCacheSettings;

        /// <summary>
        /// Typed view of the current context's profile. The cast assumes the configured profile
        /// object is a DefaultProfile; any other type makes this getter throw InvalidCastException.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Returning false means handlers named by convention, such as Page_Load, are not bound to
        /// page events automatically. Any event handling must be attached explicitly.
        /// </summary>
        protected override bool SupportAutoEvents
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Casts the context's application instance to the application class type global_asax. The
        /// getter throws InvalidCastException if the running application object is of another type.
        /// </summary>
        protected global_asax ApplicationInstance
        {
            get
            {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Returns the same constant for every instance, so all requests for this page report one
        /// identity for its control layout. The framework uses this value for the page type;
        /// nothing else in this class reads it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public override int GetTypeHashCode() {
            return -1625356593;
        }
        /// <summary>
        /// Adds no behaviour of its own and only forwards to the base implementation. The attribute
        /// makes a debugger treat the method as non-user code, so stepping passes over it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }

        /// <summary>
        /// Runs before FrameworkInitialize for each request's instance. It sets the instance path,
        /// then fills the shared statics if they are still empty, so FrameworkInitialize never sees
        /// them unset after the first construction.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public administrationlogging_aspx() {
            string[] dependencies;
            // Set on every instance, not just the first. The path is per-object state, and
            // relative URLs and resources for the page resolve from it.
            this.AppRelativeVirtualPath = "~/AdministrationLogging.aspx";
            // Only the first construction enters this block. Later instances find the flag true
            // and reuse the stored resource and dependency list.
            if ((ASP.administrationlogging_aspx.__initialized == false)) {
                // Loaded before the flag is set, so any instance that sees the flag as true also
                // finds the resource already stored.
                ASP.administrationlogging_aspx.__stringResource = this.ReadStringResource();
                dependencies = new string[1];
                // The page's only dependency is its own markup file, given as an app-relative
                // path.
                dependencies[0] = "~/AdministrationLogging.aspx";
                // The wrapped list is kept in static form and registered per instance in
                // FrameworkInitialize.
                ASP.administrationlogging_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                // Set last, after both statics above are assigned, so a true flag always means
                // both values exist.
                ASP.administrationlogging_aspx.__initialized = true;
            }
            // Checked apart from the flag above. A null settings object is rebuilt here, whatever
            // the state of the other statics.
            if ((ASP.administrationlogging_aspx.__outputCacheSettings == null)) {
                System.Web.UI.OutputCacheParameters tmp_outputCacheSettings;
                // Built in a local first and published to the static only when complete. Other
                // code never reads a half-configured object through the static.
                tmp_outputCacheSettings = new System.Web.UI.OutputCacheParameters();
                // OutputCacheLocation.None disables output caching, so the page is rendered fresh
                // on every request.
                tmp_outputCacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                ASP.administrationlogging_aspx.__outputCacheSettings = tmp_outputCacheSettings;
            }
        }
        
        /// <summary>
        /// Creates the title control placed in the first table row. It is stored in the inherited
        /// field before being returned, so base-class code can set its content.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl __BuildControl_ctrlContentTitle() {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl ctrlContentTitle;
            ctrlContentTitle = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            // Assigned before the ID is set. The field refers to the same object that ends up in
            // the tree.
            this._ctrlContentTitle = ctrlContentTitle;
            ctrlContentTitle.ID = "_ctrlContentTitle";
            return ctrlContentTitle;
        }
        
        /// <summary>
        /// Heading label for the activity log section. Each of the four section headings is built
        /// the same way.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label __BuildControl_lblStaticActivityLogginSettings() {
            System.Web.UI.WebControls.Label lblStaticActivityLogginSettings;
            lblStaticActivityLogginSettings = new System.Web.UI.WebControls.Label();
            this._lblStaticActivityLogginSettings = lblStaticActivityLogginSettings;
            // The skin is applied before CssClass and EnableViewState are set, so these explicit
            // values override anything the skin sets for the same properties.
            lblStaticActivityLogginSettings.ApplyStyleSheetSkin(this);
            lblStaticActivityLogginSettings.ID = "_lblStaticActivityLogginSettings";
            lblStaticActivityLogginSettings.CssClass = "WorkSpaceSubjectTxt";
            // With view state off, the label's text is not carried across postbacks. Whatever sets
            // the text has to do so on every request.
            lblStaticActivityLogginSettings.EnableViewState = false;
            return lblStaticActivityLogginSettings;
        }
        
        /// <summary>
        /// Master switch for activity logging, placed under the section heading and above the list
        /// of individual activity checkboxes.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogEnabled() {
            System.Web.UI.WebControls.CheckBox chkActivityLogEnabled;
            chkActivityLogEnabled = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogEnabled = chkActivityLogEnabled;
            chkActivityLogEnabled.ApplyStyleSheetSkin(this);
            // The ID becomes part of the posted field name. On postback, the checked state is
            // matched back to this control through it, so renaming it changes which form value the
            // control reads.
            chkActivityLogEnabled.ID = "_chkActivityLogEnabled";
            return chkActivityLogEnabled;
        }
        
        /// <summary>
        /// Literal with an ID but no text. It renders nothing unless its Text is set on this
        /// instance after the tree is built.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblStaticLogActivities() {
            System.Web.UI.LiteralControl lblStaticLogActivities;
            lblStaticLogActivities = new System.Web.UI.LiteralControl();
            this._lblStaticLogActivities = lblStaticLogActivities;
            lblStaticLogActivities.ID = "_lblStaticLogActivities";
            return lblStaticLogActivities;
        }
        
        /// <summary>
        /// First row of the activity checklist. Like the other row checkboxes, it gets only the
        /// page skin and an ID here; its label and checked state are not set in this method.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkSystemStartup() {
            System.Web.UI.WebControls.CheckBox chkSystemStartup;
            chkSystemStartup = new System.Web.UI.WebControls.CheckBox();
            this._chkSystemStartup = chkSystemStartup;
            chkSystemStartup.ApplyStyleSheetSkin(this);
            chkSystemStartup.ID = "_chkSystemStartup";
            return chkSystemStartup;
        }
        
        /// <summary>
        /// Second row of the activity checklist, built the same way as the first row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkSystemShutDown() {
            System.Web.UI.WebControls.CheckBox chkSystemShutDown;
            chkSystemShutDown = new System.Web.UI.WebControls.CheckBox();
            this._chkSystemShutDown = chkSystemShutDown;
            chkSystemShutDown.ApplyStyleSheetSkin(this);
            chkSystemShutDown.ID = "_chkSystemShutDown";
            return chkSystemShutDown;
        }
        
        /// <summary>
        /// Activity checklist row for the message-enqueued option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogMessageEnqueued() {
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageEnqueued;
            chkActivityLogMessageEnqueued = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogMessageEnqueued = chkActivityLogMessageEnqueued;
            chkActivityLogMessageEnqueued.ApplyStyleSheetSkin(this);
            chkActivityLogMessageEnqueued.ID = "_chkActivityLogMessageEnqueued";
            return chkActivityLogMessageEnqueued;
        }
        
        /// <summary>
        /// Activity checklist row for the message-dequeued option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogMessageDequeued() {
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageDequeued;
            chkActivityLogMessageDequeued = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogMessageDequeued = chkActivityLogMessageDequeued;
            chkActivityLogMessageDequeued.ApplyStyleSheetSkin(this);
            chkActivityLogMessageDequeued.ID = "_chkActivityLogMessageDequeued";
            return chkActivityLogMessageDequeued;
        }
        
        /// <summary>
        /// Activity checklist row for the message-bypassed option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogMessageBypassed() {
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageBypassed;
            chkActivityLogMessageBypassed = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogMessageBypassed = chkActivityLogMessageBypassed;
            chkActivityLogMessageBypassed.ApplyStyleSheetSkin(this);
            chkActivityLogMessageBypassed.ID = "_chkActivityLogMessageBypassed";
            return chkActivityLogMessageBypassed;
        }
        
        /// <summary>
        /// Activity checklist row for the processed option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogProcessed() {
            System.Web.UI.WebControls.CheckBox chkActivityLogProcessed;
            chkActivityLogProcessed = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogProcessed = chkActivityLogProcessed;
            chkActivityLogProcessed.ApplyStyleSheetSkin(this);
            chkActivityLogProcessed.ID = "_chkActivityLogProcessed";
            return chkActivityLogProcessed;
        }
        
        /// <summary>
        /// Activity checklist row for the blocked option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogBlocked() {
            System.Web.UI.WebControls.CheckBox chkActivityLogBlocked;
            chkActivityLogBlocked = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogBlocked = chkActivityLogBlocked;
            chkActivityLogBlocked.ApplyStyleSheetSkin(this);
            chkActivityLogBlocked.ID = "_chkActivityLogBlocked";
            return chkActivityLogBlocked;
        }
        
        /// <summary>
        /// Activity checklist row for the ignored option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogIgnored() {
            System.Web.UI.WebControls.CheckBox chkActivityLogIgnored;
            chkActivityLogIgnored = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogIgnored = chkActivityLogIgnored;
            chkActivityLogIgnored.ApplyStyleSheetSkin(this);
            chkActivityLogIgnored.ID = "_chkActivityLogIgnored";
            return chkActivityLogIgnored;
        }
        
        /// <summary>
        /// Activity checklist row for the retry option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogRetry() {
            System.Web.UI.WebControls.CheckBox chkActivityLogRetry;
            chkActivityLogRetry = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogRetry = chkActivityLogRetry;
            chkActivityLogRetry.ApplyStyleSheetSkin(this);
            chkActivityLogRetry.ID = "_chkActivityLogRetry";
            return chkActivityLogRetry;
        }
        
        /// <summary>
        /// Activity checklist row for the plugin option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogPlugin() {
            System.Web.UI.WebControls.CheckBox chkActivityLogPlugin;
            chkActivityLogPlugin = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogPlugin = chkActivityLogPlugin;
            chkActivityLogPlugin.ApplyStyleSheetSkin(this);
            chkActivityLogPlugin.ID = "_chkActivityLogPlugin";
            return chkActivityLogPlugin;
        }
        
        /// <summary>
        /// Last checkbox of the activity checklist. After it comes a blank spacer row, then the
        /// delete option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityLogNotifications() {
            System.Web.UI.WebControls.CheckBox chkActivityLogNotifications;
            chkActivityLogNotifications = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityLogNotifications = chkActivityLogNotifications;
            chkActivityLogNotifications.ApplyStyleSheetSkin(this);
            chkActivityLogNotifications.ID = "_chkActivityLogNotifications";
            return chkActivityLogNotifications;
        }
        
        /// <summary>
        /// Delete option for the activity section. It is the only checkbox in this class that also
        /// gets a custom attribute.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkActivityDelete() {
            System.Web.UI.WebControls.CheckBox chkActivityDelete;
            chkActivityDelete = new System.Web.UI.WebControls.CheckBox();
            this._chkActivityDelete = chkActivityDelete;
            chkActivityDelete.ApplyStyleSheetSkin(this);
            chkActivityDelete.ID = "_chkActivityDelete";
            ((System.Web.UI.IAttributeAccessor)(chkActivityDelete)).SetAttribute("Groupname", "activityLog");
            return chkActivityDelete;
        }
        
        /// <summary>
        /// Save button for the activity section, placed after the delete option. Only its ID is set
        /// in this method; no image, text or click handler is assigned here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveActivityLog() {
            PellaLor.Common.Web.Controls.ExImageButton btnSaveActivityLog;
            btnSaveActivityLog = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveActivityLog = btnSaveActivityLog;
            btnSaveActivityLog.ID = "_btnSaveActivityLog";
            return btnSaveActivityLog;
        }
        
        /// <summary>
        /// Heading for the error logging section. Its style and view-state settings match the other
        /// three section headings.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label __BuildControl_lblStaticErrorLogging() {
            System.Web.UI.WebControls.Label lblStaticErrorLogging;
            lblStaticErrorLogging = new System.Web.UI.WebControls.Label();
            this._lblStaticErrorLogging = lblStaticErrorLogging;
            lblStaticErrorLogging.ApplyStyleSheetSkin(this);
            lblStaticErrorLogging.ID = "_lblStaticErrorLogging";
            lblStaticErrorLogging.CssClass = "WorkSpaceSubjectTxt";
            lblStaticErrorLogging.EnableViewState = false;
            return lblStaticErrorLogging;
        }
        
        /// <summary>
        /// Master switch for error logging, placed directly under its heading.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkErrorLogEnabled() {
            System.Web.UI.WebControls.CheckBox chkErrorLogEnabled;
            chkErrorLogEnabled = new System.Web.UI.WebControls.CheckBox();
            this._chkErrorLogEnabled = chkErrorLogEnabled;
            chkErrorLogEnabled.ApplyStyleSheetSkin(this);
            chkErrorLogEnabled.ID = "_chkErrorLogEnabled";
            return chkErrorLogEnabled;
        }
        
        /// <summary>
        /// Empty literal above the error destination checkboxes. It renders only if its Text is set
        /// later on the instance.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblStaticErrorActivities() {
            System.Web.UI.LiteralControl lblStaticErrorActivities;
            lblStaticErrorActivities = new System.Web.UI.LiteralControl();
            this._lblStaticErrorActivities = lblStaticErrorActivities;
            lblStaticErrorActivities.ID = "_lblStaticErrorActivities";
            return lblStaticErrorActivities;
        }
        
        /// <summary>
        /// First error destination checkbox, the file option, in the error section's inner table.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkErrorLogFile() {
            System.Web.UI.WebControls.CheckBox chkErrorLogFile;
            chkErrorLogFile = new System.Web.UI.WebControls.CheckBox();
            this._chkErrorLogFile = chkErrorLogFile;
            chkErrorLogFile.ApplyStyleSheetSkin(this);
            chkErrorLogFile.ID = "_chkErrorLogFile";
            return chkErrorLogFile;
        }
        
        /// <summary>
        /// Second error destination checkbox, the event option, placed below the file option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkErrorLogEvent() {
            System.Web.UI.WebControls.CheckBox chkErrorLogEvent;
            chkErrorLogEvent = new System.Web.UI.WebControls.CheckBox();
            this._chkErrorLogEvent = chkErrorLogEvent;
            chkErrorLogEvent.ApplyStyleSheetSkin(this);
            chkErrorLogEvent.ID = "_chkErrorLogEvent";
            return chkErrorLogEvent;
        }
        
        /// <summary>
        /// Empty literal that heads the four error-level radio buttons.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.LiteralControl __BuildControl_lblStaticErrorLevel() {
            System.Web.UI.LiteralControl lblStaticErrorLevel;
            lblStaticErrorLevel = new System.Web.UI.LiteralControl();
            this._lblStaticErrorLevel = lblStaticErrorLevel;
            lblStaticErrorLevel.ID = "_lblStaticErrorLevel";
            return lblStaticErrorLevel;
        }
        
        /// <summary>
        /// First of four radio buttons for the error level. All four share one group name, so the
        /// browser lets only one of them be selected at a time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.RadioButton __BuildControl_rdbErrorLevelImportant() {
            System.Web.UI.WebControls.RadioButton rdbErrorLevelImportant;
            rdbErrorLevelImportant = new System.Web.UI.WebControls.RadioButton();
            this._rdbErrorLevelImportant = rdbErrorLevelImportant;
            rdbErrorLevelImportant.ApplyStyleSheetSkin(this);
            rdbErrorLevelImportant.ID = "_rdbErrorLevelImportant";
            // This group name must be the same string on all four level buttons. A button with a
            // different value would be selectable on its own, alongside the others.
            rdbErrorLevelImportant.GroupName = "_grpErrorLevel";
            return rdbErrorLevelImportant;
        }
        
        /// <summary>
        /// Second error-level option, in the same group as the first.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.RadioButton __BuildControl_rdbErrorLevelMedium() {
            System.Web.UI.WebControls.RadioButton rdbErrorLevelMedium;
            rdbErrorLevelMedium = new System.Web.UI.WebControls.RadioButton();
            this._rdbErrorLevelMedium = rdbErrorLevelMedium;
            rdbErrorLevelMedium.ApplyStyleSheetSkin(this);
            rdbErrorLevelMedium.ID = "_rdbErrorLevelMedium";
            rdbErrorLevelMedium.GroupName = "_grpErrorLevel";
            return rdbErrorLevelMedium;
        }
        
        /// <summary>
        /// Third error-level option, in the same group.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.RadioButton __BuildControl_rdbErrorLevelVerbose() {
            System.Web.UI.WebControls.RadioButton rdbErrorLevelVerbose;
            rdbErrorLevelVerbose = new System.Web.UI.WebControls.RadioButton();
            this._rdbErrorLevelVerbose = rdbErrorLevelVerbose;
            rdbErrorLevelVerbose.ApplyStyleSheetSkin(this);
            rdbErrorLevelVerbose.ID = "_rdbErrorLevelVerbose";
            rdbErrorLevelVerbose.GroupName = "_grpErrorLevel";
            return rdbErrorLevelVerbose;
        }
        
        /// <summary>
        /// Fourth error-level option, in the same group. The tree-building code selects none of the
        /// four, so nothing starts checked unless code runs later.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.RadioButton __BuildControl_rdbErrorLevelAny() {
            System.Web.UI.WebControls.RadioButton rdbErrorLevelAny;
            rdbErrorLevelAny = new System.Web.UI.WebControls.RadioButton();
            this._rdbErrorLevelAny = rdbErrorLevelAny;
            rdbErrorLevelAny.ApplyStyleSheetSkin(this);
            rdbErrorLevelAny.ID = "_rdbErrorLevelAny";
            rdbErrorLevelAny.GroupName = "_grpErrorLevel";
            return rdbErrorLevelAny;
        }
        
        /// <summary>
        /// Delete option for the error section. Unlike the activity delete checkbox, it gets no
        /// extra attribute.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkErrorDelete() {
            System.Web.UI.WebControls.CheckBox chkErrorDelete;
            chkErrorDelete = new System.Web.UI.WebControls.CheckBox();
            this._chkErrorDelete = chkErrorDelete;
            chkErrorDelete.ApplyStyleSheetSkin(this);
            chkErrorDelete.ID = "_chkErrorDelete";
            return chkErrorDelete;
        }
        
        /// <summary>
        /// Save button for the error section. Like the other save buttons, only its ID is assigned
        /// here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveErrorLog() {
            PellaLor.Common.Web.Controls.ExImageButton btnSaveErrorLog;
            btnSaveErrorLog = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveErrorLog = btnSaveErrorLog;
            btnSaveErrorLog.ID = "_btnSaveErrorLog";
            return btnSaveErrorLog;
        }
        
        /// <summary>
        /// Heading for the core logging section, which sits in the left column below the error
        /// section.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label __BuildControl_lblStaticCoreLogging() {
            System.Web.UI.WebControls.Label lblStaticCoreLogging;
            lblStaticCoreLogging = new System.Web.UI.WebControls.Label();
            this._lblStaticCoreLogging = lblStaticCoreLogging;
            lblStaticCoreLogging.ApplyStyleSheetSkin(this);
            lblStaticCoreLogging.ID = "_lblStaticCoreLogging";
            lblStaticCoreLogging.CssClass = "WorkSpaceSubjectTxt";
            lblStaticCoreLogging.EnableViewState = false;
            return lblStaticCoreLogging;
        }
        
        /// <summary>
        /// Master switch for core logging. The section has no finer options, only this switch and a
        /// delete checkbox.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkCoreLogEnabled() {
            System.Web.UI.WebControls.CheckBox chkCoreLogEnabled;
            chkCoreLogEnabled = new System.Web.UI.WebControls.CheckBox();
            this._chkCoreLogEnabled = chkCoreLogEnabled;
            chkCoreLogEnabled.ApplyStyleSheetSkin(this);
            chkCoreLogEnabled.ID = "_chkCoreLogEnabled";
            return chkCoreLogEnabled;
        }
        
        /// <summary>
        /// Delete option for the core logging section.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkCoreLogDelete() {
            System.Web.UI.WebControls.CheckBox chkCoreLogDelete;
            chkCoreLogDelete = new System.Web.UI.WebControls.CheckBox();
            this._chkCoreLogDelete = chkCoreLogDelete;
            chkCoreLogDelete.ApplyStyleSheetSkin(this);
            chkCoreLogDelete.ID = "_chkCoreLogDelete";
            return chkCoreLogDelete;
        }
        
        /// <summary>
        /// Save button for the core section. It is the last control in the left column.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveCoreLog() {
            PellaLor.Common.Web.Controls.ExImageButton btnSaveCoreLog;
            btnSaveCoreLog = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveCoreLog = btnSaveCoreLog;
            btnSaveCoreLog.ID = "_btnSaveCoreLog";
            return btnSaveCoreLog;
        }
        
        /// <summary>
        /// Heading for the protocol logging section. It is the first control in the right-hand
        /// column.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Label __BuildControl_lblStaticProtocolLogging() {
            System.Web.UI.WebControls.Label lblStaticProtocolLogging;
            lblStaticProtocolLogging = new System.Web.UI.WebControls.Label();
            this._lblStaticProtocolLogging = lblStaticProtocolLogging;
            lblStaticProtocolLogging.ApplyStyleSheetSkin(this);
            lblStaticProtocolLogging.ID = "_lblStaticProtocolLogging";
            lblStaticProtocolLogging.CssClass = "WorkSpaceSubjectTxt";
            lblStaticProtocolLogging.EnableViewState = false;
            return lblStaticProtocolLogging;
        }
        
        /// <summary>
        /// Protocol option for inbound SMTP traffic.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkProtocolSMTPInbound() {
            System.Web.UI.WebControls.CheckBox chkProtocolSMTPInbound;
            chkProtocolSMTPInbound = new System.Web.UI.WebControls.CheckBox();
            this._chkProtocolSMTPInbound = chkProtocolSMTPInbound;
            chkProtocolSMTPInbound.ApplyStyleSheetSkin(this);
            chkProtocolSMTPInbound.ID = "_chkProtocolSMTPInbound";
            return chkProtocolSMTPInbound;
        }
        
        /// <summary>
        /// Protocol option for outbound SMTP traffic, placed directly below the inbound option.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkProtocolSMTPOutbound() {
            System.Web.UI.WebControls.CheckBox chkProtocolSMTPOutbound;
            chkProtocolSMTPOutbound = new System.Web.UI.WebControls.CheckBox();
            this._chkProtocolSMTPOutbound = chkProtocolSMTPOutbound;
            chkProtocolSMTPOutbound.ApplyStyleSheetSkin(this);
            chkProtocolSMTPOutbound.ID = "_chkProtocolSMTPOutbound";
            return chkProtocolSMTPOutbound;
        }
        
        /// <summary>
        /// Delete option for the protocol section. Two line breaks separate it from the direction
        /// checkboxes.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.CheckBox __BuildControl_chkProtocolDelete() {
            System.Web.UI.WebControls.CheckBox chkProtocolDelete;
            chkProtocolDelete = new System.Web.UI.WebControls.CheckBox();
            this._chkProtocolDelete = chkProtocolDelete;
            chkProtocolDelete.ApplyStyleSheetSkin(this);
            chkProtocolDelete.ID = "_chkProtocolDelete";
            return chkProtocolDelete;
        }
        
        /// <summary>
        /// Save button for the protocol section. It is the last control added to the content block.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnSaveProtocolLog() {
            PellaLor.Common.Web.Controls.ExImageButton btnSaveProtocolLog;
            btnSaveProtocolLog = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnSaveProtocolLog = btnSaveProtocolLog;
            btnSaveProtocolLog.ID = "_btnSaveProtocolLog";
            return btnSaveProtocolLog;
        }
        
        /// <summary>
        /// Fills the content block with the whole form, in render order. Static markup literals are
        /// interleaved with controls built by the helper methods. The result is a three-column
        /// table: the activity, error and core sections on the left, a 9-pixel divider column, and
        /// the protocol section on the right.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.Content __BuildControlMasterContent() {
            PellaLor.Common.Web.Controls.Content MasterContent;
            MasterContent = new PellaLor.Common.Web.Controls.Content();
            this.MasterContent = MasterContent;
            MasterContent.ID = "MasterContent";
            // AddParsedSubObject appends children in call order, and that order is the render
            // order. Moving a call moves the control or markup on the page.
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(MasterContent));
            // Opens the outer table and the title cell, which spans all three columns.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t\t    <tr>\r\n\t\t        <td colspan=\"3\">"));
            // Each helper stores its control in the inherited field, then the control is added
            // here. So the field and the tree always refer to the same object.
            PellaLor.SMTP.Administration.Controls.ContentTitleControl ctrlContentTitle = this.__BuildControl_ctrlContentTitle();
            __parser.AddParsedSubObject(ctrlContentTitle);
            // This literal's markup is taken from the shared string resource rather than an inline
            // string. It works only because FrameworkInitialize sets the resource pointer before
            // building the tree.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(3740, 289, true));
            System.Web.UI.WebControls.Label lblStaticActivityLogginSettings = this.__BuildControl_lblStaticActivityLogginSettings();
            __parser.AddParsedSubObject(lblStaticActivityLogginSettings);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkActivityLogEnabled = this.__BuildControl_chkActivityLogEnabled();
            __parser.AddParsedSubObject(chkActivityLogEnabled);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            System.Web.UI.LiteralControl lblStaticLogActivities = this.__BuildControl_lblStaticLogActivities();
            __parser.AddParsedSubObject(lblStaticLogActivities);
            // Opens the inner table that gives each activity checkbox its own row.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        <table width=\"100%\" border=\"0\">\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkSystemStartup = this.__BuildControl_chkSystemStartup();
            __parser.AddParsedSubObject(chkSystemStartup);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkSystemShutDown = this.__BuildControl_chkSystemShutDown();
            __parser.AddParsedSubObject(chkSystemShutDown);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageEnqueued = this.__BuildControl_chkActivityLogMessageEnqueued();
            __parser.AddParsedSubObject(chkActivityLogMessageEnqueued);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageDequeued = this.__BuildControl_chkActivityLogMessageDequeued();
            __parser.AddParsedSubObject(chkActivityLogMessageDequeued);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogMessageBypassed = this.__BuildControl_chkActivityLogMessageBypassed();
            __parser.AddParsedSubObject(chkActivityLogMessageBypassed);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogProcessed = this.__BuildControl_chkActivityLogProcessed();
            __parser.AddParsedSubObject(chkActivityLogProcessed);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogBlocked = this.__BuildControl_chkActivityLogBlocked();
            __parser.AddParsedSubObject(chkActivityLogBlocked);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogIgnored = this.__BuildControl_chkActivityLogIgnored();
            __parser.AddParsedSubObject(chkActivityLogIgnored);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogRetry = this.__BuildControl_chkActivityLogRetry();
            __parser.AddParsedSubObject(chkActivityLogRetry);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogPlugin = this.__BuildControl_chkActivityLogPlugin();
            __parser.AddParsedSubObject(chkActivityLogPlugin);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityLogNotifications = this.__BuildControl_chkActivityLogNotifications();
            __parser.AddParsedSubObject(chkActivityLogNotifications);
            // Closes the last activity row, then inserts one blank row to set the delete option
            // apart from the checklist.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>&nbsp;</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkActivityDelete = this.__BuildControl_chkActivityDelete();
            __parser.AddParsedSubObject(chkActivityDelete);
            // Closes the delete row and opens the cell that holds the save button, with a line
            // break above it.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr>\r\n\t\t\t                <td>\r\n\t\t\t                    <br />\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ExImageButton btnSaveActivityLog = this.__BuildControl_btnSaveActivityLog();
            __parser.AddParsedSubObject(btnSaveActivityLog);
            // Another resource-based literal. It holds the markup between the activity save button
            // and the error section heading.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(4029, 261, true));
            System.Web.UI.WebControls.Label lblStaticErrorLogging = this.__BuildControl_lblStaticErrorLogging();
            __parser.AddParsedSubObject(lblStaticErrorLogging);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkErrorLogEnabled = this.__BuildControl_chkErrorLogEnabled();
            __parser.AddParsedSubObject(chkErrorLogEnabled);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            System.Web.UI.LiteralControl lblStaticErrorActivities = this.__BuildControl_lblStaticErrorActivities();
            __parser.AddParsedSubObject(lblStaticErrorActivities);
            // Opens the inner table for the error section's destination checkboxes.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        <table width=\"100%\" border=\"0\">\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkErrorLogFile = this.__BuildControl_chkErrorLogFile();
            __parser.AddParsedSubObject(chkErrorLogFile);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkErrorLogEvent = this.__BuildControl_chkErrorLogEvent();
            __parser.AddParsedSubObject(chkErrorLogEvent);
            // Opens the cell that holds the error-level heading and its four radio buttons. Each
            // button sits on its own line, indented by a non-breaking space.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr>\r\n\t\t\t                <td>\r\n\t\t\t                    <br />"));
            System.Web.UI.LiteralControl lblStaticErrorLevel = this.__BuildControl_lblStaticErrorLevel();
            __parser.AddParsedSubObject(lblStaticErrorLevel);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t                    &nbsp;"));
            System.Web.UI.WebControls.RadioButton rdbErrorLevelImportant = this.__BuildControl_rdbErrorLevelImportant();
            __parser.AddParsedSubObject(rdbErrorLevelImportant);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t                    &nbsp;"));
            System.Web.UI.WebControls.RadioButton rdbErrorLevelMedium = this.__BuildControl_rdbErrorLevelMedium();
            __parser.AddParsedSubObject(rdbErrorLevelMedium);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t                    &nbsp;"));
            System.Web.UI.WebControls.RadioButton rdbErrorLevelVerbose = this.__BuildControl_rdbErrorLevelVerbose();
            __parser.AddParsedSubObject(rdbErrorLevelVerbose);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t                    &nbsp;"));
            System.Web.UI.WebControls.RadioButton rdbErrorLevelAny = this.__BuildControl_rdbErrorLevelAny();
            __parser.AddParsedSubObject(rdbErrorLevelAny);
            // Closes the radio cell and adds a blank spacer row before the error delete option.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t                </td>\r\n\t\t\t            </tr>\r\n\t\t\t            <tr><td>&nbsp;</td></tr>\r\n\t\t\t            <tr><td>"));
            System.Web.UI.WebControls.CheckBox chkErrorDelete = this.__BuildControl_chkErrorDelete();
            __parser.AddParsedSubObject(chkErrorDelete);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td></tr>\r\n\t\t\t            <tr>\r\n\t\t\t                <td>\r\n\t\t\t                    <br />\r\n\t\t\t                    "));
            PellaLor.Common.Web.Controls.ExImageButton btnSaveErrorLog = this.__BuildControl_btnSaveErrorLog();
            __parser.AddParsedSubObject(btnSaveErrorLog);
            // Resource-based literal between the error save button and the core section heading.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(4290, 358, true));
            System.Web.UI.WebControls.Label lblStaticCoreLogging = this.__BuildControl_lblStaticCoreLogging();
            __parser.AddParsedSubObject(lblStaticCoreLogging);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkCoreLogEnabled = this.__BuildControl_chkCoreLogEnabled();
            __parser.AddParsedSubObject(chkCoreLogEnabled);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkCoreLogDelete = this.__BuildControl_chkCoreLogDelete();
            __parser.AddParsedSubObject(chkCoreLogDelete);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton btnSaveCoreLog = this.__BuildControl_btnSaveCoreLog();
            __parser.AddParsedSubObject(btnSaveCoreLog);
            // Ends the left column and adds the narrow divider cell with its dotted image. It then
            // opens the right column, fixed at half the table width and aligned to the top.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\t\t\t    <td background=\"images/vdot.gif\" width=\"9\"><img width=\"9\" src=\"/images/tdot.gif\" border=\"0\" alt=\"\"/></td>\r\n\t\t\t    <td style=\"vertical-align:top;width:50%;\">\r\n\t\t\t        "));
            System.Web.UI.WebControls.Label lblStaticProtocolLogging = this.__BuildControl_lblStaticProtocolLogging();
            __parser.AddParsedSubObject(lblStaticProtocolLogging);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkProtocolSMTPInbound = this.__BuildControl_chkProtocolSMTPInbound();
            __parser.AddParsedSubObject(chkProtocolSMTPInbound);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkProtocolSMTPOutbound = this.__BuildControl_chkProtocolSMTPOutbound();
            __parser.AddParsedSubObject(chkProtocolSMTPOutbound);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            System.Web.UI.WebControls.CheckBox chkProtocolDelete = this.__BuildControl_chkProtocolDelete();
            __parser.AddParsedSubObject(chkProtocolDelete);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br /><br />\r\n\t\t\t        "));
            PellaLor.Common.Web.Controls.ExImageButton btnSaveProtocolLog = this.__BuildControl_btnSaveProtocolLog();
            __parser.AddParsedSubObject(btnSaveProtocolLog);
            // Closes the right column, the row and the outer table, which ends the content block's
            // markup.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\t\t\t</tr>\r\n\t\t</table>\r\n\t"));
            return MasterContent;
        }
        
        /// <summary>
        /// Wraps the content block in a container and names the master file that provides the
        /// surrounding layout. The content block is fully built before it is attached.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private PellaLor.Common.Web.Controls.ContentContainer __BuildControlSFContainer() {
            PellaLor.Common.Web.Controls.ContentContainer SFContainer;
            SFContainer = new PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = SFContainer;
            SFContainer.ID = "SFContainer";
            // App-relative path to the master file. The container uses it to render the shared
            // page frame around its content.
            SFContainer.MasterPageFile = "~/PellaLorMaster.ascx";
            // The entire form tree is built here, before the container's parser is used. The
            // container receives a complete block.
            PellaLor.Common.Web.Controls.Content MasterContent = this.__BuildControlMasterContent();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(SFContainer));
            __parser.AddParsedSubObject(MasterContent);
            return SFContainer;
        }
        
        /// <summary>
        /// Root of tree construction. It sets the culture, builds the container with everything
        /// inside it, and adds both the container and a trailing newline to the page passed in.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlTree(ASP.administrationlogging_aspx __ctrl) {
            // Called before any control is created, so culture-dependent setup sees the request's
            // culture from the start.
            this.InitializeCulture();
            PellaLor.Common.Web.Controls.ContentContainer SFContainer = this.__BuildControlSFContainer();
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(SFContainer);
            // A trailing line break after the container, added as the page's last child.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }
        
        /// <summary>
        /// Entry point the framework calls on each new instance, after the constructor has filled
        /// the shared statics. The order of the steps below matters.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            // The base class is set up first, before this page adds its own state.
            base.FrameworkInitialize();
            // Must run before the tree is built. The resource-based literals created inside
            // __BuildControlTree read their markup through this pointer.
            this.SetStringResourcePointer(ASP.administrationlogging_aspx.__stringResource, 0);
            // Builds the full control tree directly onto this instance.
            this.__BuildControlTree(this);
            // Registers the page's markup file from the wrapped dependency list prepared by the
            // first constructor.
            this.AddWrappedFileDependencies(ASP.administrationlogging_aspx.__fileDependencies);
            // Applies the shared settings, whose location is None, so this response is not
            // output-cached.
            this.InitOutputCache(ASP.administrationlogging_aspx.__outputCacheSettings);
        }
    }
}
