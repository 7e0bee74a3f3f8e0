/*
 * Builds the per-usergroup administration page for a rescan service as a web control with two
 * tabs. The configuration tab edits three settings: whether rescanning is enabled, whether only
 * unread mail is scanned, and a rescan schedule. The help tab shows text. CreateChildControls
 * builds every control, and OnInitializePluginControl then loads the selected usergroup's settings
 * into them. The save and rescan buttons send the usergroup's setting object or its ID back
 * through PluginMethodInvocation. The global usergroup is kept read-only and gets a warning
 * dialog, and the enabled checkbox gates the unread option and the schedule control.
 */
using System;


using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web;
using PellaLor.Common.Web.Controls;

using Text = PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
    internal sealed class RescanServiceAdministration : PluginServiceAdministration
    {
        /// <summary>
        /// Tab indices in the order of the AddTab calls in CreateChildControls; SetVisibleTab
        /// compares against the same values 0 and 1.
        /// </summary>
        private const int TabID_Configuration = 0;

        private const int TabID_Help = 1;

        private CheckBox _chkEnabled;

        /// <summary>
        /// This checkbox and the schedule control below are only usable while _chkEnabled is both
        /// checked and enabled.
        /// </summary>
        private CheckBox _chkOnlyScanUnread;

        private TimeSelectionControl _rescanTimeCtrl;

        private ExImageButton _btnRescanUser;

        private ExImageButton _btnRescanUsergroup;

        private ExImageButton _btnSaveChanges;

        private TabCtrl _tabCtrl;

        /// <summary>
        /// Server-side containers, one per tab; setting their Visible flags shows exactly one tab's
        /// rows at a time.
        /// </summary>
        private Control _plcConfiguration;

        private Control _plcHelp;

        /// <summary>
        /// Sits right after the outer table's opening tag, so any row written into it renders as
        /// the first row of that table.
        /// </summary>
        private LiteralControl _litErrorMsg;

        public RescanServiceAdministration()
        {
        }

        /// <summary>
        /// Hands the supplied settings straight to the base class.
        /// </summary>
        public RescanServiceAdministration(ISettings pluginSettings) : base(pluginSettings)
        {
        }

        /// <summary>
        /// Supplies the settings type this page works with; both the save handler and
        /// OnInitializePluginControl cast the plugin settings to RescanServiceSettings.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new RescanServiceSettings();
        }

        public override string Copyright
        {
            get
            {
                // The year range ends at the current year of the server clock, so the text moves
                // forward each new year.
                return "(c) PellaLor ApS, 2010-" + DateTime.Now.Year;
            }
        }

        /// <summary>
        /// The base passes whether the user may administer, but the global usergroup is forced
        /// read-only even when that is allowed. The unread option and the schedule also require the
        /// enabled box to be checked. For example, allowed with a non-global group and the box
        /// unchecked leaves the buttons enabled but the schedule disabled.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            if (administrationAllowed)
            {
                administrationAllowed = this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID;
            }
            this._btnRescanUser.Enabled = administrationAllowed;
            this._btnRescanUsergroup.Enabled = administrationAllowed;
            this._chkEnabled.Enabled = administrationAllowed;
            this._chkOnlyScanUnread.Enabled = (administrationAllowed && this._chkEnabled.Checked);
            this._rescanTimeCtrl.Enabled = (administrationAllowed && this._chkEnabled.Checked);
            this._btnSaveChanges.Enabled = administrationAllowed;
        }

        public override string ModuleDescription
        {
            get
            {
                return RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDModuleDescription);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDModuleFullName);
            }
        }

        public override string ModuleShortName
        {
            get
            {
                // The module has no separate short name, so the full name is reused.
                return this.ModuleFullName;
            }
        }

        /// <summary>
        /// Builds controls in a fixed order, and the literal HTML fragments open and close table
        /// rows around them. Adding or removing a control must keep those tags balanced. LanguageID
        /// must already be set, because every caption is resolved here.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The base children are created first, so they come before everything added below.
            base.CreateChildControls();
            this._litErrorMsg = new LiteralControl();
            this._litErrorMsg.ID = "_litErrorMsg";
            this._tabCtrl = new TabCtrl();
            this._tabCtrl.ID = "_tabCtrl";
            // Tab 0 is configuration and tab 1 is help; this order must match SetVisibleTab.
            this._tabCtrl.AddTab(Text.CommonPhrases.GetText(this.LanguageID, 37));
            this._tabCtrl.AddTab(Text.CommonPhrases.GetText(this.LanguageID, 31));
            this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);
            this._chkEnabled = new CheckBox();
            this._chkEnabled.ID = "_chkEnabled";
            this._chkEnabled.Text = Text.CommonPhrases.GetText(this.LanguageID, 25);
            // AutoPostBack submits the page as soon as the box is toggled, so CheckedChanged can
            // enable or disable the dependent controls on the server.
            this._chkEnabled.AutoPostBack = true;
            this._chkEnabled.CheckedChanged += new EventHandler(this._chkEnabled_CheckedChanged);
            this._chkOnlyScanUnread = new CheckBox();
            this._chkOnlyScanUnread.ID = "_chkOnlyScanUnread";
            this._chkOnlyScanUnread.Text = RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDOnlyRescanUnreadEmails);
            this._rescanTimeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.TimeSelection);
            this._rescanTimeCtrl.ID = "_rescanTimeCtrl";
            this._rescanTimeCtrl.LanguageID = this.LanguageID;
            this._btnRescanUser = new ExImageButton();
            this._btnRescanUser.ID = "_btnRescanUser";
            this._btnRescanUser.Text = RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDRescanSelectiveUsers);
            this._btnRescanUser.Click += new EventHandler(this._btnRescanUser_Click);
            this._btnRescanUsergroup = new ExImageButton();
            this._btnRescanUsergroup.ID = "_btnRescanUsergroup";
            this._btnRescanUsergroup.Text = RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDStartRescanProcess);
            this._btnRescanUsergroup.Click += new EventHandler(this._btnRescanUsergroup_Click);
            this._btnSaveChanges = new ExImageButton();
            this._btnSaveChanges.ID = "_btnSaveChanges";
            this._btnSaveChanges.Text = Text.CommonPhrases.GetText(this.LanguageID, 0);
            this._btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);
            this._plcConfiguration = new Control();
            this._plcConfiguration.ID = "_plcConfiguration";
            this._plcConfiguration.EnableViewState = true;
            this._plcHelp = new Control();
            this._plcHelp.ID = "_plcHelp";
            this._plcHelp.EnableViewState = true;
            this.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));
            this.Controls.Add(this._litErrorMsg);
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(this._tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img src=\"/images/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            // Both containers are always added, and SetVisibleTab decides which one renders.
            this.Controls.Add(this._plcConfiguration);
            this.Controls.Add(this._plcHelp);
            this.Controls.Add(new LiteralControl("</table>"));
            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td colspan=\"2\">" + RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDConfigurationDescription) + "<br/><br/>"));
            this._plcConfiguration.Controls.Add(this._chkEnabled);
            this._plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            this._plcConfiguration.Controls.Add(this._chkOnlyScanUnread);
            this._plcConfiguration.Controls.Add(new LiteralControl("<br/><br/>" + RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDRescanSchedule) + ":<br/>"));
            this._plcConfiguration.Controls.Add(this._rescanTimeCtrl);
            this._plcConfiguration.Controls.Add(new LiteralControl("<br/></td></tr>"));
            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">"));
            this._plcConfiguration.Controls.Add(this._btnSaveChanges);
            this._plcConfiguration.Controls.Add(new LiteralControl("<br/><br/>&nbsp;<table cellpadding=\"2\" cellspacing=\"2\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            this._plcConfiguration.Controls.Add(this._btnRescanUsergroup);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td><td>"));
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));
            this._plcHelp.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">" + RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDHelpDescription) + "</td></tr>"));
        }

        /// <summary>
        /// Takes the current usergroup's setting object from the plugin settings and overwrites its
        /// enabled flag, unread flag and schedule from the form. It then sends the whole object to
        /// the plugin method SetRescanServerUsergroupSettings, passing the false flag through
        /// unchanged to the base.
        /// </summary>
        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            RescanServiceSettings rescanServiceSettings = base.PluginSettings as RescanServiceSettings;
            RescanServiceUsergroupSetting usergroupSetting = rescanServiceSettings.GetUsergroupSetting(this.UsergroupID);
            usergroupSetting.Enabled = this._chkEnabled.Checked;
            usergroupSetting.OnlyScanUnread = this._chkOnlyScanUnread.Checked;
            usergroupSetting.RescanTime = this._rescanTimeCtrl.Selections;
            base.PluginMethodInvocation("SetRescanServerUsergroupSettings", false, new object[]
            {
                usergroupSetting
            });
        }

        private void _btnRescanUsergroup_Click(object sender, EventArgs e)
        {
            // Only the usergroup ID is sent; the plugin method decides what gets rescanned.
            base.PluginMethodInvocation("RescanUsergroup", false, new object[]
            {
                this.UsergroupID
            });
        }

        private void _btnRescanUser_Click(object sender, EventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both conditions are needed, because a box that is checked but disabled (global group or
        /// no admin rights) must still leave the dependent controls disabled.
        /// OnInitializePluginControl also calls this directly with a null sender.
        /// </summary>
        private void _chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this._chkOnlyScanUnread.Enabled = (this._chkEnabled.Checked && this._chkEnabled.Enabled);
            this._rescanTimeCtrl.Enabled = (this._chkEnabled.Checked && this._chkEnabled.Enabled);
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // SelectedIndex follows the AddTab order, so 0 shows configuration and 1 shows help.
            this.SetVisibleTab(this._tabCtrl.SelectedIndex);
        }

        private void SetVisibleTab(int idx)
        {
            this._plcConfiguration.Visible = (idx == 0);
            this._plcHelp.Visible = (idx == 1);
        }

        /// <summary>
        /// Runs after the child controls exist, since it writes to them. For a real usergroup it
        /// loads that group's settings and reapplies the enable rules by calling the checkbox
        /// handler directly. Setting Checked from code does not raise CheckedChanged. For the
        /// global group it disables the inputs and adds a warning dialog.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            if (this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                RescanServiceSettings rescanServiceSettings = base.GetSettings() as RescanServiceSettings;
                // If the settings are missing or of another type, the controls keep their default
                // values.
                if (rescanServiceSettings != null)
                {
                    RescanServiceUsergroupSetting usergroupSetting = rescanServiceSettings.GetUsergroupSetting(this.UsergroupID);
                    this._chkEnabled.Checked = usergroupSetting.Enabled;
                    this._chkOnlyScanUnread.Checked = usergroupSetting.OnlyScanUnread;
                    this._rescanTimeCtrl.Selections = usergroupSetting.RescanTime;
                    this._chkEnabled_CheckedChanged(null, EventArgs.Empty);
                }
            }
            else
            {
                this._chkEnabled.Enabled = false;
                this._chkOnlyScanUnread.Enabled = false;
                this._rescanTimeCtrl.Enabled = false;
                ModalDialogMessageBox modalDialogMessageBox = new ModalDialogMessageBox();
                modalDialogMessageBox.Title = Text.CommonPhrases.GetText(this.LanguageID, 169);
                modalDialogMessageBox.LanguageID = this.LanguageID;
                modalDialogMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OK;
                modalDialogMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
                modalDialogMessageBox.Width = Unit.Pixel(450);
                modalDialogMessageBox.Height = Unit.Pixel(250);
                modalDialogMessageBox.Message = RescanServiceTextResource.GetText(this.LanguageID, RescanServiceTextResource.TextIDPleaseSelectAUsergroup);
                // The chained assignment sets both Visible and InitializeDialog to true.
                modalDialogMessageBox.InitializeDialog = (modalDialogMessageBox.Visible = true);
                // Appended after the outer table, so the dialog comes last in this control's
                // output.
                base.Controls.Add(modalDialogMessageBox);
            }
            // Each initialization opens on the configuration tab, whatever tab was selected
            // before.
            this.SetVisibleTab(0);
        }

        public override bool ValidateSettings()
        {
            return this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID || true;
        }

        private void PrintErrorMessage(string msg)
        {
            // Replaces any previous message with a single red row spanning both columns.
            this._litErrorMsg.Text = "<tr><td colspan=\"2\" style=\"color:red;\">" + msg + "</td></tr>";
        }
    }
}
