/*
 * Builds the web administration panel for an IP address filter plugin. It holds a white list and a
 * black list of address entries, each with add, remove, import and export controls, plus an About
 * tab. CreateChildControls builds the whole control tree, and OnInitializePluginControl fills both
 * list boxes from the stored IPAddressFilterSettings. The click handlers then edit the list boxes
 * in place during postbacks, and reading PluginSettings goes the other way by re-parsing every
 * list box item into IExIPAddressEntry arrays. One import dialog serves both lists, told which one
 * by the CommandArgument copied from the clicked link, and the add and import paths refuse an
 * entry that the other list already holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.IPAddress.Web;

namespace PellaLor.Common.Policy.Filter.IPAddress.Web
{
    /// <summary>
    /// Administration control for the IP address filter. The two list boxes are the working copy of
    /// the entries across postbacks, and they are turned back into settings only when
    /// PluginSettings is read.
    /// </summary>
    public sealed class IPAddressFilterAdministration : MailFilterAdministration
    {
        #region Fields

        // Constants

        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

        /// <summary>
        /// Tab indices passed to SetVisibleTab. They must match the order of the AddTab calls in
        /// CreateChildControls, where Configuration is added first and About second.
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_About = 1;

        /// <summary>
        /// Maximum number of characters accepted in either add text box.
        /// </summary>
        private const int TEXTBOX_ADD_MAXLENGTH = 150;

        private const int LISTBOX_HEIGHT_IN_PIXELS = 150;
        private const int LISTBOX_WIDTH_IN_PIXELS = 300;

        /// <summary>
        /// Command arguments that tell the shared add, remove, import and export handlers which
        /// list a control belongs to. A value matching neither constant makes every one of those
        /// handlers do nothing.
        /// </summary>
        private const string CMDARG_WhiteListAddress = "WhiteListAddress";
        private const string CMDARG_BlackListAddress = "BlackListAddress";

        /// <summary>
        /// Group name shared by the enabled and disabled radio buttons, so checking one unchecks
        /// the other.
        /// </summary>
        private const string RADIOBUTTON_GROUP = "IPGRP";

        // Controls

        private SortableListBox _lstWhiteListIPAddresses;
        private SortableListBox _lstBlackListIPAddresses;

        /// <summary>
        /// Each add text box shows a watermark text, and BtnAdd_Click does not parse text equal to
        /// that watermark.
        /// </summary>
        private ExTextBox _txtAddWhiteListAddress;
        private ExTextBox _txtAddBlackListAddress;
        
        private ExImageButton _btnAddWhiteListAddress;
        private ExImageButton _btnAddBlackListAddress;
        private ExImageButton _btnRemoveWhiteListAddress;
        private ExImageButton _btnRemoveBlackListAddress;

        /// <summary>
        /// Both radio buttons post back on change and are handled by _rdbEnabled_CheckedChanged.
        /// </summary>
        private RadioButton _rdbEnabled;
        private RadioButton _rdbDisabled;

        private LinkButton _lnkImportBlackList;
        private LinkButton _lnkImportWhiteList;
        private LinkButton _lnkExportWhiteList;
        private LinkButton _lnkExportBlackList;

        /// <summary>
        /// One import dialog shared by both lists; its CommandArgument records which list the next
        /// import goes into.
        /// </summary>
        private ModalDialogImportFile _dlgImport;

        private TabCtrl _tabCtrl;

        /// <summary>
        /// Containers for the two tab pages; SetVisibleTab shows one and hides the other.
        /// </summary>
        private Control _plcConfiguration;        
        private Control _plcAbout;        

        /// <summary>
        /// Collects the error messages appended by SetErrorMessage; it is created empty in
        /// CreateChildControls.
        /// </summary>
        private LiteralControl _litErrorMessage;

        #endregion

        #region Constructors

        public IPAddressFilterAdministration() { }

        /// <summary>
        /// Builds the control around existing settings, which are handed to the base class.
        /// </summary>
        public IPAddressFilterAdministration(ISettings settings) : base(settings) { }

        #endregion

        #region Public Method, Properties

        /// <summary>
        /// Default settings are an IPAddressFilterSettings, the type that PluginSettings and
        /// OnInitializePluginControl cast to.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new IPAddressFilterSettings();
        }

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.Security; }
        }

        public override string ModuleDescription
        {
            // Text comes from the resource table for the current LanguageID.
            get { return IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Moduledescription); }
        }

        public override string ModuleFullName
        {
            get { return IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Fullname); }
        }

        public override string ModuleShortName
        {
            // Short name reuses the full name.
            get { return this.ModuleFullName; }
        }

        /// <summary>
        /// Reports every settings state as valid. Entries are only checked by
        /// ExIPAddressEntryParser when they are added, imported or read back in PluginSettings.
        /// </summary>
        public override Boolean ValidateSettings() { return true; }

        /// <summary>
        /// Enables or disables the editing controls from the administration flag alone: both list
        /// boxes, the four add and remove buttons and the four import and export links. The text
        /// boxes and radio buttons are left as they are.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(Boolean administrationAllowed)
        {
            this._lstBlackListIPAddresses.Enabled = administrationAllowed;
            this._lstWhiteListIPAddresses.Enabled = administrationAllowed;
            this._btnAddBlackListAddress.Enabled = administrationAllowed;
            this._btnAddWhiteListAddress.Enabled = administrationAllowed;
            this._btnRemoveBlackListAddress.Enabled = administrationAllowed;
            this._btnRemoveWhiteListAddress.Enabled = administrationAllowed;
            this._lnkExportBlackList.Enabled = administrationAllowed;
            this._lnkExportWhiteList.Enabled = administrationAllowed;
            this._lnkImportBlackList.Enabled = administrationAllowed;
            this._lnkImportWhiteList.Enabled = administrationAllowed;
        }

        /// <summary>
        /// Reading rebuilds the settings from the list boxes, so the text that entry.ToString()
        /// wrote on load must parse again. Setting only forwards to the base class; the list boxes
        /// change only when OnInitializePluginControl runs.
        /// </summary>
        public override ISettings PluginSettings
        {
            get 
            {
                // Ensure child controls
                EnsureChildControls();
                // Get plugin settings
                IPAddressFilterSettings settings = base.PluginSettings as IPAddressFilterSettings;
                // Set Enabled value
                settings.Enabled = true;
                // Convert textboxes to array of IP Address entries
                List<IExIPAddressEntry> lst = new List<IExIPAddressEntry>();
                // Array order follows list box order. An empty list box gives an empty array, not
                // null.
                foreach (ListItem item in this._lstWhiteListIPAddresses.Items)
                {
                    // AddRange is used because one item's text may parse into several entries.
                    lst.AddRange(ExIPAddressEntryParser.Parse(item.Text));
                }
                settings.GlobalWhiteList = lst.ToArray();
                // A fresh list is needed because ToArray copied the white list entries; reusing
                // the old list would put them into the black list as well.
                lst = new List<IExIPAddressEntry>();
                foreach (ListItem item in this._lstBlackListIPAddresses.Items)
                {
                    lst.AddRange(ExIPAddressEntryParser.Parse(item.Text));
                }
                settings.GlobalBlackList = lst.ToArray();

                return settings;
            }
            set 
            {
                // Stores the new settings in the base class only; no control changes here.
                base.PluginSettings = value;
            }
        }

        #endregion

        #region Overriden Event handlers

        /// <summary>
        /// Builds the whole control tree, creating and wiring every child control, then lays them
        /// out as HTML table rows made of LiteralControl fragments. Because the markup is split
        /// across fragments, each opening tag needs its closing fragment added later in the same
        /// sequence.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Setting height of plugin's panel
            this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            // Starts empty each time the tree is built; SetErrorMessage appends to it.
            this._litErrorMessage = new LiteralControl("");

            // RadioButton's
            this._rdbEnabled = new RadioButton();
            // Fixed IDs let ASP.NET match posted values and events to the same controls on
            // postback.
            this._rdbEnabled.ID = "_rdbEnabled";
            this._rdbEnabled.GroupName = RADIOBUTTON_GROUP;
            this._rdbEnabled.AutoPostBack = true;
            // Both radio buttons share one handler. It reads only _rdbEnabled.Checked, so it gives
            // the same result whichever button fired.
            this._rdbEnabled.CheckedChanged += new EventHandler(this._rdbEnabled_CheckedChanged);
            this._rdbDisabled = new RadioButton();
            this._rdbDisabled.ID = "_rdbDisabled";
            this._rdbDisabled.GroupName = RADIOBUTTON_GROUP;
            this._rdbDisabled.AutoPostBack = true;
            this._rdbDisabled.CheckedChanged += new EventHandler(this._rdbEnabled_CheckedChanged);

            // List boxes
            this._lstWhiteListIPAddresses = new SortableListBox();
            this._lstWhiteListIPAddresses.ID = "_lstWhiteListIPAddresses";
            // Multiple selection lets the remove button delete several entries at once.
            this._lstWhiteListIPAddresses.SelectionMode = ListSelectionMode.Multiple;
            this._lstWhiteListIPAddresses.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            this._lstWhiteListIPAddresses.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);
            this._lstBlackListIPAddresses = new SortableListBox();
            this._lstBlackListIPAddresses.ID = "_lstBlackListIPAddresses";
            this._lstBlackListIPAddresses.SelectionMode = ListSelectionMode.Multiple;
            this._lstBlackListIPAddresses.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            this._lstBlackListIPAddresses.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

            // Text boxes
            this._txtAddWhiteListAddress = new ExTextBox();
            this._txtAddWhiteListAddress.ID = "_txtAddWhiteListAddress";
            // BtnAdd_Click compares the trimmed text against this watermark to decide whether
            // anything was typed.
            this._txtAddWhiteListAddress.WaterMarkText = IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_AddWhiteListEntry_Hint);
            this._txtAddWhiteListAddress.Width = Unit.Pixel(200);
            this._txtAddWhiteListAddress.MaxLength = TEXTBOX_ADD_MAXLENGTH;
            this._txtAddBlackListAddress = new ExTextBox();
            this._txtAddBlackListAddress.ID = "_txtAddBlackListAddress";
            this._txtAddBlackListAddress.WaterMarkText = IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_AddBlackListEntry_Hint);
            this._txtAddBlackListAddress.Width = Unit.Pixel(200);
            this._txtAddBlackListAddress.MaxLength = TEXTBOX_ADD_MAXLENGTH;

            // Buttons
            this._btnAddWhiteListAddress = new ExImageButton();
            this._btnAddWhiteListAddress.ID = "_btnAddWhiteListAddress";
            // CommandArgument is the only thing BtnAdd_Click uses to choose its text box and list
            // box, which is how both add buttons share one handler.
            this._btnAddWhiteListAddress.CommandArgument = CMDARG_WhiteListAddress;
            this._btnAddWhiteListAddress.Click += new EventHandler(this.BtnAdd_Click);
            this._btnAddWhiteListAddress.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Button_Add);
            this._btnAddWhiteListAddress.Style["margin-top"] = "5px";
            this._btnAddWhiteListAddress.Style["float"] = "left";
            this._btnAddBlackListAddress = new ExImageButton();
            this._btnAddBlackListAddress.ID = "_btnAddBlackListAddress";
            this._btnAddBlackListAddress.CommandArgument = CMDARG_BlackListAddress;
            this._btnAddBlackListAddress.Click += new EventHandler(this.BtnAdd_Click);
            this._btnAddBlackListAddress.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Button_Add);
            this._btnAddBlackListAddress.Style["margin-top"] = "5px";
            this._btnAddBlackListAddress.Style["float"] = "left";

            this._btnRemoveWhiteListAddress = new ExImageButton();
            this._btnRemoveWhiteListAddress.ID = "_btnRemoveWhiteListAddress";
            this._btnRemoveWhiteListAddress.CommandArgument = CMDARG_WhiteListAddress;
            this._btnRemoveWhiteListAddress.Click += new EventHandler(this.BtnRemove_Click);
            this._btnRemoveWhiteListAddress.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Button_Remove);
            this._btnRemoveWhiteListAddress.Style["margin-top"] = "5px";
            this._btnRemoveWhiteListAddress.Style["float"] = "left";
            this._btnRemoveBlackListAddress = new ExImageButton();
            this._btnRemoveBlackListAddress.ID = "_btnRemoveBlackListAddress";
            this._btnRemoveBlackListAddress.CommandArgument = CMDARG_BlackListAddress;
            this._btnRemoveBlackListAddress.Click += new EventHandler(this.BtnRemove_Click);
            this._btnRemoveBlackListAddress.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Button_Remove);
            this._btnRemoveBlackListAddress.Style["margin-top"] = "5px";
            this._btnRemoveBlackListAddress.Style["float"] = "left";

            this._lnkImportWhiteList = new LinkButton();
            this._lnkImportWhiteList.ID = "_lnkImportWhiteList";
            this._lnkImportWhiteList.CommandArgument = CMDARG_WhiteListAddress;
            // Import links only open the dialog. The entries are added when the dialog closes, in
            // _dlgImport_OnModalDialogClose.
            this._lnkImportWhiteList.Click += new EventHandler(this.ImportLink_Click);
            this._lnkImportWhiteList.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Import);
            this._lnkExportWhiteList = new LinkButton();
            this._lnkExportWhiteList.ID = "_lnkExportWhiteList";
            this._lnkExportWhiteList.CommandArgument = CMDARG_WhiteListAddress;
            // Export links stream the list as a text file download from ExportLink_Click.
            this._lnkExportWhiteList.Click += new EventHandler(this.ExportLink_Click);
            this._lnkExportWhiteList.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Export);

            this._lnkImportBlackList = new LinkButton();
            this._lnkImportBlackList.ID = "_lnkImportBlackList";
            this._lnkImportBlackList.CommandArgument = CMDARG_BlackListAddress;
            this._lnkImportBlackList.Click += new EventHandler(this.ImportLink_Click);
            this._lnkImportBlackList.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Import);
            this._lnkExportBlackList = new LinkButton();
            this._lnkExportBlackList.ID = "_lnkExportBlackList";
            this._lnkExportBlackList.CommandArgument = CMDARG_BlackListAddress;
            this._lnkExportBlackList.Click += new EventHandler(this.ExportLink_Click);
            this._lnkExportBlackList.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Export);


            this._dlgImport = new ModalDialogImportFile();
            this._dlgImport.ID = "_dlgImport";
            // The close event is where imported lines are merged into a list.
            this._dlgImport.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgImport_OnModalDialogClose);
            this._dlgImport.LanguageID = this.LanguageID;
            // The dialog stays hidden until ImportLink_Click makes it visible.
            this._dlgImport.Visible = false;

            // Tab control
            this._tabCtrl = new TabCtrl();
            this._tabCtrl.ID = "_tabCtrl";
            // A tab click switches the visible page through SetVisibleTab.
            this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);
            // Tabs
            this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_Configuration));
            // This tab order fixes TabID_Configuration as 0 and TabID_About as 1.
            this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Common_About));

            // Configuration
            this._plcConfiguration = new System.Web.UI.Control();
            // The configuration page opens a row and cell of the outer table built at the end of
            // this method, then a nested table that holds both lists.
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td>"
            ));
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"
            ));
            
            // White list links
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_LabelWhiteList) + " :: " + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_LabelIPAddress) + "</td>"
            ));
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<td style=\"width:" + _lnkImportWhiteList.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"
            ));
            this._plcConfiguration.Controls.Add(this._lnkImportWhiteList);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"
            ));
            this._plcConfiguration.Controls.Add(this._lnkExportWhiteList);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "&nbsp;]</td></tr>"
            ));
            
            // White list
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_AddEntry) + "<br/>"
            ));
            // The add text box and add button sit stacked in the left cell; the list box and
            // remove button sit in the right cell.
            this._plcConfiguration.Controls.Add(this._txtAddWhiteListAddress);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<br/>"
            ));
            this._plcConfiguration.Controls.Add(this._btnAddWhiteListAddress);
            // This cell takes the list box width, so the list and the remove button below it share
            // one column.
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "</td><td style=\"width:" + this._lstWhiteListIPAddresses.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"
            ));
            this._plcConfiguration.Controls.Add(this._lstWhiteListIPAddresses);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<br/>"
            ));
            this._plcConfiguration.Controls.Add(this._btnRemoveWhiteListAddress);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "</td></tr>"
            ));

            // Seperator
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"
            ));
            
            // Black list links
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_LabelBlackList) + " :: " + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_LabelIPAddress) + "</td>"
            ));
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<td style=\"width:" + _lstBlackListIPAddresses.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"
            ));
            this._plcConfiguration.Controls.Add(this._lnkImportBlackList);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"
            ));
            this._plcConfiguration.Controls.Add(this._lnkExportBlackList);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "&nbsp;]</td></tr>"
            ));
            
            // Black list
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + 
                IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Label_AddEntry) + "<br/>"
            ));
            this._plcConfiguration.Controls.Add(this._txtAddBlackListAddress);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<br/>"
            ));
            this._plcConfiguration.Controls.Add(this._btnAddBlackListAddress);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "</td><td style=\"width:" + this._lstBlackListIPAddresses.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"
            ));
            this._plcConfiguration.Controls.Add(this._lstBlackListIPAddresses);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "<br/>"
            ));
            this._plcConfiguration.Controls.Add(this._btnRemoveBlackListAddress);
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "</td></tr>"
            ));

            // Closes the nested table and the outer row opened at the start of the configuration
            // page.
            this._plcConfiguration.Controls.Add(new LiteralControl(
                "</table></td></tr>"
            ));

            // About
            this._plcAbout = new System.Web.UI.Control();
            // The About page is a single outer table row: the module name in bold, followed by a
            // second resource text.
            this._plcAbout.Controls.Add(new LiteralControl(
                "<tr><td><b>" + IPAddressFilterTextResource.GetText(this.LanguageID, IPAddressFilterTextResource.IPAddressFilter_Fullname) + "</b><br/><br/>" +
                IPAddressFilterTextResource.GetText(this.LanguageID, 10) + "</td></tr>"
            ));

            // Add controls
            this.Controls.Add(new LiteralControl(
                "<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"
            ));
            // Controls.Add order sets render order. The import dialog, error messages and tab
            // strip come in the first row, then a separator row, then both tab pages, of which
            // SetVisibleTab leaves one visible.
            this.Controls.Add(this._dlgImport);
            this.Controls.Add(this._litErrorMessage);
            this.Controls.Add(this._tabCtrl);
            this.Controls.Add(new LiteralControl(
                "</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"
            ));
            this.Controls.Add(this._plcConfiguration);
            this.Controls.Add(this._plcAbout);
            this.Controls.Add(new LiteralControl(
                "</table>"
            ));
        }

        #endregion

        #region Internal Method, Properties

        /// <summary>
        /// Editing controls are enabled only while administration is allowed and the enabled radio
        /// button is checked. Example: AdministrationAllowed true with the disabled button checked
        /// gives false for all ten controls.
        /// </summary>
        private void _rdbEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this._lstBlackListIPAddresses.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._lstWhiteListIPAddresses.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._btnAddBlackListAddress.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._btnAddWhiteListAddress.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._btnRemoveBlackListAddress.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._btnRemoveWhiteListAddress.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._lnkExportBlackList.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._lnkExportWhiteList.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._lnkImportBlackList.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
            this._lnkImportWhiteList.Enabled = this.AdministrationAllowed && this._rdbEnabled.Checked;
        }

        /// <summary>
        /// Fills both list boxes from the stored settings, clearing them first so repeated calls do
        /// not duplicate items. When the settings are null or not an IPAddressFilterSettings, the
        /// lists stay empty and the radio buttons keep their state. Either way, the configuration
        /// tab is shown at the end.
        /// </summary>
        protected override void OnInitializePluginControl()
        {
            this._lstWhiteListIPAddresses.Items.Clear();
            this._lstBlackListIPAddresses.Items.Clear();
            IPAddressFilterSettings settings = base.PluginSettings as IPAddressFilterSettings;
            if (settings != null)
            {
                this._rdbEnabled.Checked = settings.Enabled;
                this._rdbDisabled.Checked = !settings.Enabled;
                foreach (IExIPAddressEntry entry in settings.GlobalWhiteList)
                {
                    // Each entry is shown as its ToString() text, which is the form PluginSettings
                    // later parses back.
                    this._lstWhiteListIPAddresses.Items.Add(new ListItem(entry.ToString()));
                }
                foreach (IExIPAddressEntry entry in settings.GlobalBlackList)
                {
                    this._lstBlackListIPAddresses.Items.Add(new ListItem(entry.ToString()));
                }
            }

            // Configuration tab visible by default
            this.SetVisibleTab(TabID_Configuration);
        }

        /// <summary>
        /// Shows the page for the tab the user picked; SetVisibleTab writes the same index back to
        /// the tab control.
        /// </summary>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.SetVisibleTab(this._tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Selects tab idx and shows only its page; an index other than 0 or 1 hides both pages.
        /// Both add text boxes are emptied on every call, so switching tabs drops any half-typed
        /// entry.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            this._tabCtrl.SelectedIndex = idx;
            this._plcConfiguration.Visible = idx == TabID_Configuration;
            this._plcAbout.Visible = idx == TabID_About;

            this._txtAddBlackListAddress.Text = String.Empty;
            this._txtAddWhiteListAddress.Text = string.Empty;
        }

        /// <summary>
        /// Adds the entries typed into the matching text box to its list. The text is trimmed and
        /// skipped if it equals the watermark; otherwise ExIPAddressEntryParser may yield several
        /// entries from one text. An entry already in the other list is rejected with an error
        /// message, and one already in the same list is dropped silently. If parsing throws,
        /// entries added before the throw stay and the rest are skipped.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                string cmdARG = button.CommandArgument;
                ExTextBox txtAdd = null;
                SortableListBox lstAdd = null;
                SortableListBox lstCompare = null;
                // Int32.MinValue remains only when the command argument matches neither list. In
                // that case txtAdd is null, so the value is never used.
                int compareErrorMessage = Int32.MinValue;
                if (cmdARG == CMDARG_WhiteListAddress)
                {
                    txtAdd = this._txtAddWhiteListAddress;
                    lstAdd = this._lstWhiteListIPAddresses;
                    lstCompare = this._lstBlackListIPAddresses;
                    compareErrorMessage = IPAddressFilterTextResource.IPAddressFilter_ErrorMessage_AlreadyExistsInBlackList;
                }
                else if (cmdARG == CMDARG_BlackListAddress)
                {
                    txtAdd = this._txtAddBlackListAddress;
                    lstAdd = this._lstBlackListIPAddresses;
                    lstCompare = this._lstWhiteListIPAddresses;
                    compareErrorMessage = IPAddressFilterTextResource.IPAddressFilter_ErrorMessage_AlreadyExistsInWhiteList;
                }
                if (txtAdd != null)
                {
                    if (lstAdd != null)
                    {
                        string txt = txtAdd.Text.Trim();
                        // Text equal to the watermark is not parsed, but the sort and the clearing
                        // below still run.
                        if (txt != txtAdd.WaterMarkText)
                        {
                            try
                            {
                                foreach (IExIPAddressEntry entry in ExIPAddressEntryParser.Parse(txt))
                                {
                                    if (entry != null)
                                    {
                                        ListItem newItem = new ListItem(entry.ToString());
                                        // ListItem equality compares text and value, and an item
                                        // built from text alone uses that text as its value, so
                                        // this compares the normalized entry text. Example: adding
                                        // to the white list an entry whose text is already in the
                                        // black list shows the AlreadyExistsInBlackList message
                                        // and adds nothing.
                                        if (lstCompare.Items.Contains(newItem))
                                        {
                                            // Several rejected entries from one text each append
                                            // their own message.
                                            this.SetErrorMessage(IPAddressFilterTextResource.GetText(this.LanguageID, compareErrorMessage));
                                        }
                                        else if (!lstAdd.Items.Contains(newItem))
                                        {
                                            lstAdd.Items.Add(newItem);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                        // Sorting the added list box
                        lstAdd.Sort();
                    }
                    // Cleared even when nothing was added, including after an error.
                    txtAdd.Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Removes every selected item of the list named by the button's CommandArgument. Items are
        /// collected first and removed in a second loop, because removing from Items while
        /// enumerating it would throw. With nothing selected, the list is only sorted.
        /// </summary>
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            ExImageButton button = sender as ExImageButton;
            if (button != null)
            {
                string cmdARG = button.CommandArgument;
                SortableListBox lstRemove = null;
                if (cmdARG == CMDARG_WhiteListAddress)
                {
                    lstRemove = this._lstWhiteListIPAddresses;
                }
                else if (cmdARG == CMDARG_BlackListAddress)
                {
                    lstRemove = this._lstBlackListIPAddresses;
                }
                if (lstRemove != null)
                {
                    List<ListItem> remove = new List<ListItem>();
                    foreach (ListItem item in lstRemove.Items)
                    {
                        if (item.Selected)
                        {
                            remove.Add(item);
                        }
                    }
                    foreach (ListItem item in remove)
                    {
                        lstRemove.Items.Remove(item);
                    }
                    // Sorting
                    lstRemove.Sort();
                }
            }
        }

        /// <summary>
        /// Merges the lines read by the import dialog into the list chosen by the dialog's
        /// CommandArgument, which ImportLink_Click set. A Result of "OVERWRITE" empties that list
        /// first; any other non-null result appends. Entries already in either list are skipped
        /// without a message, unlike in BtnAdd_Click. A line whose parsing throws keeps the entries
        /// added before the throw, and the loop moves on to the next line.
        /// </summary>
        private void _dlgImport_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (sender == this._dlgImport && e != null && e.Result != null)
            {
                SortableListBox importList = null;
                SortableListBox compareList = null;
                if (this._dlgImport.CommandArgument == IPAddressFilterAdministration.CMDARG_WhiteListAddress)
                {
                    importList = this._lstWhiteListIPAddresses;
                    compareList = this._lstBlackListIPAddresses;
                }
                else if (this._dlgImport.CommandArgument == IPAddressFilterAdministration.CMDARG_BlackListAddress)
                {
                    importList = this._lstBlackListIPAddresses;
                    compareList = this._lstWhiteListIPAddresses;
                }
                if (importList != null && this._dlgImport.ImportedLines != null)
                {
                    if (e.Result == "OVERWRITE")
                    {
                        // Only the target list is cleared; the other list still blocks matching
                        // entries.
                        importList.Items.Clear();
                    }
                    foreach (string line in this._dlgImport.ImportedLines)
                    {
                        try
                        {
                            foreach (IExIPAddressEntry entry in ExIPAddressEntryParser.Parse(line))
                            {
                                if (line != null)
                                {
                                    ListItem newItem = new ListItem(entry.ToString());
                                    // Example: after an OVERWRITE of the black list, a line
                                    // holding an entry that is in the white list adds nothing, so
                                    // the black list can end up with fewer entries than the file
                                    // had.
                                    if (!compareList.Items.Contains(newItem) && !importList.Items.Contains(newItem))
                                    {
                                        importList.Items.Add(newItem);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    // Sorting
                    importList.Sort();
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces, so all messages raised in one request are shown one after
        /// another in red.
        /// </summary>
        private void SetErrorMessage(string txt)
        {
            this._litErrorMessage.Text +=
                "<div style=\"color:#ff0000;\">" + txt + "</div>"
                ;
        }

        /// <summary>
        /// Points the shared dialog at the clicked link's list and opens it; nothing is imported
        /// until the dialog closes.
        /// </summary>
        private void ImportLink_Click(object sender, EventArgs e)
        {
            LinkButton lnk = sender as LinkButton;
            if (lnk != null)
            {
                this._dlgImport.CommandArgument = lnk.CommandArgument;
                // The chained assignment sets InitializeDialog to true, then sets Visible to the
                // same value.
                this._dlgImport.Visible = this._dlgImport.InitializeDialog = true;
            }
        }

        /// <summary>
        /// Sends the chosen list as a plain text download, with entries joined by semicolons in
        /// list order. Example: items A, B and C give "A;B;C". An empty list writes nothing, and
        /// the page renders as usual.
        /// </summary>
        private void ExportLink_Click(object sender, EventArgs e)
        {
            LinkButton lnk = sender as LinkButton;
            if (lnk != null)
            {
                ListBox exportList = null;
                string fileName = null;
                if (lnk.CommandArgument == IPAddressFilterAdministration.CMDARG_WhiteListAddress)
                {
                    exportList = this._lstWhiteListIPAddresses;
                    fileName = "IPNumberFilter_Whitelist.txt";
                }
                else if (lnk.CommandArgument == IPAddressFilterAdministration.CMDARG_BlackListAddress)
                {
                    exportList = this._lstBlackListIPAddresses;
                    fileName = "IPNumberFilter_Blacklist.txt";
                }
                if (exportList != null)
                {
                    StringBuilder sb = new StringBuilder(1024);
                    foreach (ListItem item in exportList.Items)
                    {
                        if (sb.Length != 0)
                        {
                            sb.Append(';');
                        }
                        sb.Append(item.Text);
                    }
                    if (sb.Length != 0)
                    {
                        // Clears any buffered output so the response holds only the file text.
                        this.Page.Response.Clear();
                        this.Page.Response.Buffer = true;
                        this.Page.Response.BufferOutput = true;
                        this.Page.Response.ContentEncoding = new UTF8Encoding();
                        this.Page.Response.AddHeader("Content-Type", "text/plain");
                        // Both length values come from the StringBuilder's character count.
                        this.Page.Response.AddHeader("Content-Length", PellaLor.Common.Conversion.ToStringLookup(sb.Length));
                        // The attachment disposition makes the browser offer the text as a file
                        // named after the list.
                        this.Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName + "; size=" + PellaLor.Common.Conversion.ToStringLookup(sb.Length));
                        this.Page.Response.Write(sb.ToString());
                        this.Page.Response.Flush();
                        // Ends the response here so no page markup is appended after the file
                        // text.
                        this.Page.Response.End();
                    }
                }
            }
        }

        /// <summary>
        /// While the configuration tab is selected, pairs each add text box with its add button
        /// through ASPNetHelper.RegisterDefaultButton. On the About tab, no such pairing is
        /// registered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this._tabCtrl.SelectedIndex == TabID_Configuration)
            {
                ASPNetHelper.RegisterDefaultButton(this._txtAddWhiteListAddress, this._btnAddWhiteListAddress);
                ASPNetHelper.RegisterDefaultButton(this._txtAddBlackListAddress, this._btnAddBlackListAddress);
            }
        }

        #endregion
    }
}
