/*
 * Builds a two-tab admin panel for editing a list of DNSBL server names. The Configuration tab has
 * a text box, add and remove buttons, a sortable list box and import/export links; the About tab
 * shows static text. OnInitializePluginControl fills the list box from the stored settings and
 * opens the Configuration tab. After that, every edit touches only the list box until
 * PluginSettings is read, which copies the items back into the settings object.
 * CreateChildControls must run before the handlers and initialization, because it creates every
 * control field they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.DNSBL.Web
{
    /// <summary>
    /// The list box is the working copy of the server list; the settings object gets a new
    /// DNSBLServers array only when the PluginSettings getter runs.
    /// </summary>
    public sealed class DNSBLFilterAdministration : MailFilterAdministration
    {
        /// <summary>
        /// Height of the whole panel, applied in CreateChildControls.
        /// </summary>
        private const int PLUGIN_HEIGHT_IN_PIXELS = 480;
        /// <summary>
        /// These indices match the order of the AddTab calls in CreateChildControls: Configuration
        /// is added first (0) and About second (1).
        /// </summary>
        private const int TabID_Configuration = 0;
        private const int TabID_About = 1;
        /// <summary>
        /// Maximum number of characters the new-server text box accepts.
        /// </summary>
        private const int TEXTBOX_ADD_MAXLENGTH = 150;
        private const int LISTBOX_HEIGHT_IN_PIXELS = 150;
        private const int LISTBOX_WIDTH_IN_PIXELS = 200;

        private SortableListBox _lstDNSBLServers;

        private ExImageButton _btnRemoveSelected;
        private ExImageButton _btnAddServer;
        private ExTextBox _txtNewServer;

        private LinkButton _lnkImport;
        private LinkButton _lnkExport;

        /// <summary>
        /// Starts hidden; the import link shows it, and its close event merges the imported lines
        /// into the list box.
        /// </summary>
        private ModalDialogImportFile _dlgImport;
        private TabCtrl _tabCtrl;
        /// <summary>
        /// Plain containers of raw table-row markup; SetVisibleTab shows at most one of them.
        /// </summary>
        private Control _plcConfiguration;
        private Control _plcAbout;

        /// <summary>
        /// Added above the tab control, so any text appended by SetErrorMessage appears at the top
        /// of the panel.
        /// </summary>
        private LiteralControl _litErrorMessage;

        #region Constructors

        public DNSBLFilterAdministration()
        { }

        public DNSBLFilterAdministration(ISettings settings)
            : base(settings)
        { }

        #endregion

        protected override ISettings CreateDefaultSettings()
        {
            return new DNSBLFilterSettings();
        }

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.Company; }
        }

        /// <summary>
        /// The getter rebuilds DNSBLServers from the list-box item text on each read, keeping list
        /// order, and sets Enabled to true each time; the setter only passes the value to the base
        /// class.
        /// </summary>
        public override ISettings PluginSettings
        {
            get
            {
                var instance = base.PluginSettings as DNSBLFilterSettings;
                instance.Enabled = true;

                // An empty list box gives an empty array here, not null.
                var servers = new List<string>();
                foreach (ListItem listItem in _lstDNSBLServers.Items)
                {
                    servers.Add(listItem.Text);
                }

                instance.DNSBLServers = servers.ToArray();

                return instance;
            }
            set
            {
                base.PluginSettings = value;
            }
        }

        /// <summary>
        /// Turns all editing controls on or off together; the tab control is untouched, so tabs can
        /// still be switched when editing is not allowed.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _lstDNSBLServers.Enabled = administrationAllowed;
            _btnRemoveSelected.Enabled = administrationAllowed;
            _btnAddServer.Enabled = administrationAllowed;
            _txtNewServer.Enabled = administrationAllowed;
            _lnkImport.Enabled = administrationAllowed;
            _lnkExport.Enabled = administrationAllowed;
        }

        public override string ModuleDescription
        {
            get
            {
                return DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.ModuleDescription);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.ModuleFullName);
            }
        }

        public override string ModuleShortName
        {
            // The short name is the same text as the full name.
            get { return this.ModuleFullName; }
        }

        /// <summary>
        /// No checks are made, so any list, including an empty one, is accepted.
        /// </summary>
        public override bool ValidateSettings()
        {
            return true;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The base controls are created first, then the panel height is fixed and this panel's
            // own controls are built and their handlers wired.
            this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            // main error message

            _litErrorMessage = new LiteralControl("");

            // DNSBLServers
            _lstDNSBLServers = new SortableListBox { ID = "_lstDNSBLServers" };
            // Multiple selection lets one Remove click delete several servers.
            _lstDNSBLServers.SelectionMode = ListSelectionMode.Multiple;
            _lstDNSBLServers.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _lstDNSBLServers.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

            // remove button
            _btnRemoveSelected = new ExImageButton { ID = "_btnRemoveSelected" };
            _btnRemoveSelected.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.ButtonRemove);
            _btnRemoveSelected.Click += _btnRemoveSelected_Click;
            _btnRemoveSelected.Style["margin-top"] = "5px";
            _btnRemoveSelected.Style["float"] = "left";

            // add button
            _btnAddServer = new ExImageButton { ID = "_btnAddServer" };
            _btnAddServer.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.ButtonAdd);
            _btnAddServer.Style["margin-top"] = "5px";
            _btnAddServer.Style["float"] = "left";
            _btnAddServer.Click += _btnAddServer_Click;

            // txtNewServer
            _txtNewServer = new ExTextBox { ID = "_txtNewServer" };
            // The description text appears as a watermark while the box is empty.
            _txtNewServer.WaterMarkText = DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.DNSBLServersDescription);
            _txtNewServer.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _txtNewServer.MaxLength = TEXTBOX_ADD_MAXLENGTH;

            // lnkImport
            _lnkImport = new LinkButton();
            _lnkImport.ID = "_lnkImport";
            _lnkImport.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.LinkImport);
            _lnkImport.Click += _lnkImport_Click;

            // lnkExport
            _lnkExport = new LinkButton();
            _lnkExport.ID = "_lnkExport";
            _lnkExport.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.LinkExport);
            _lnkExport.Click += _lnkExport_Click;

            // dlgImport
            _dlgImport = new ModalDialogImportFile { ID = "_dlgImport" };
            _dlgImport.OnModalDialogClose += _dlgImport_OnModalDialogClose;
            _dlgImport.LanguageID = LanguageID;
            // Stays hidden until the import link's click handler makes it visible.
            _dlgImport.Visible = false;

            _tabCtrl = new TabCtrl { ID = "_tabCtrl" };
            _tabCtrl.Click += _tabCtrl_Click;

            // The order of these two calls sets the tab indices that TabID_Configuration and
            // TabID_About refer to.
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.SettingsHeader)); // Configuration
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.AboutHeader)); // About

            // plcConfiguration
            _plcConfiguration = new Control();

            // These literals make the container render as one row of the outer table. The inner
            // table's header row holds the bracketed import/export links. The left cell holds the
            // text box and add button, and the right cell holds the list box and remove button.
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td>"));
            _plcConfiguration.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));
            _plcConfiguration.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.DNSBLServersHeader) + "</td>"));
            _plcConfiguration.Controls.Add(new LiteralControl("<td style=\"width:" + _lnkImport.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
            _plcConfiguration.Controls.Add(_lnkImport);
            _plcConfiguration.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
            _plcConfiguration.Controls.Add(_lnkExport);
            _plcConfiguration.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.DNSBLServersSubHeader) + "<br/>"));
            _plcConfiguration.Controls.Add(_txtNewServer);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_btnAddServer);
            _plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstDNSBLServers.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
            _plcConfiguration.Controls.Add(_lstDNSBLServers);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_btnRemoveSelected);
            _plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl("</table></td></tr>"));

            // plcAbout
            _plcAbout = new Control();
            // The About row shows the module's full name in bold, followed by the about text.
            _plcAbout.Controls.Add(new LiteralControl("<tr><td><b>" + DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.ModuleFullName) + "</b><br/><br/>" + DNSBLFilterTextResource.GetText(LanguageID, (int)DNSBLFilterTextResource.Keys.PluginAboutText) + "</td></tr>"));

            // Controls Building
            this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            this.Controls.Add(_dlgImport);
            this.Controls.Add(_litErrorMessage);
            this.Controls.Add(_tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            this.Controls.Add(_plcConfiguration);
            this.Controls.Add(_plcAbout);
            this.Controls.Add(new LiteralControl("</table>"));
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// Shows the container whose index matches; any index other than 0 or 1 hides both. The
        /// text box is cleared on every switch, so a half-typed server name is discarded.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            var isConfiguration = (idx == TabID_Configuration);
            var isAbout = (idx == TabID_About);

            _plcConfiguration.Visible = isConfiguration;
            _plcAbout.Visible = isAbout;

            _txtNewServer.Text = string.Empty;
        }

        private void _dlgImport_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // Runs only when this dialog raised the event and both a result and the imported lines
            // are present.
            if (sender == _dlgImport && e != null && e.Result != null && _dlgImport.ImportedLines != null)
            {
                // An "OVERWRITE" result clears the list before merging; any other result appends.
                // Example: the list holds {b, a} and the import is {b, c} with a non-overwrite
                // result, which gives a, b, c after sorting.
                if (e.Result == "OVERWRITE")
                {
                    _lstDNSBLServers.Items.Clear();
                }

                foreach (var importLine in _dlgImport.ImportedLines)
                {
                    // Imported lines are added as they arrive, without trimming; Contains skips
                    // exact duplicates.
                    var item = new ListItem(importLine);
                    if (!_lstDNSBLServers.Items.Contains(item))
                    {
                        _lstDNSBLServers.Items.Add(item);
                    }
                }

                _lstDNSBLServers.Sort();
            }
        }

        /// <summary>
        /// Exports the list as one semicolon-joined line. For example, items a and b produce "a;b".
        /// </summary>
        private void _lnkExport_Click(object sender, EventArgs e)
        {
            var linkButton = sender as LinkButton;
            if (linkButton != null)
            {
                var dnsblSevers = this._lstDNSBLServers;
                if (dnsblSevers != null)
                {
                    var exportLines = new StringBuilder(1024);
                    foreach (ListItem item in dnsblSevers.Items)
                    {
                        if (exportLines.Length > 0)
                        {
                            exportLines.Append(';');
                        }
                        exportLines.Append(item.Text);
                    }

                    // With an empty list nothing is sent and the page renders normally. Otherwise
                    // the response is cleared, the text goes out as a UTF-8 plain-text attachment,
                    // and Response.End stops the rest of the page processing.
                    if (exportLines.Length > 0)
                    {
                        Page.Response.Clear();
                        Page.Response.Buffer = true;
                        Page.Response.BufferOutput = true;
                        Page.Response.ContentEncoding = new UTF8Encoding();
                        Page.Response.AddHeader("Content-Type", "text/plain");
                        // Both length values are the character count of the joined text.
                        Page.Response.AddHeader("Content-Length", Common.Conversion.ToStringLookup(exportLines.Length));
                        Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + "DNSBLFilter_Export.txt" + "; size=" + Common.Conversion.ToStringLookup(exportLines.Length));
                        Page.Response.Write(exportLines.ToString());
                        Page.Response.Flush();
                        Page.Response.End();
                    }
                }
            }
        }

        private void _lnkImport_Click(object sender, EventArgs e)
        {
            var linkButton = sender as LinkButton;
            if (linkButton != null)
            {
                // Shows the dialog and flags it to initialize; the import happens later, in the
                // close handler.
                _dlgImport.Visible = _dlgImport.InitializeDialog = true;
            }
        }

        private void _btnAddServer_Click(object sender, EventArgs e)
        {
            // The input is trimmed before use, so "  abc " is added as "abc". The item is added
            // only if no equal item is already in the list, and the list is re-sorted after each
            // add.
            if (!_txtNewServer.IsEmpty)
            {
                var serverToAdd = _txtNewServer.Text.Trim();

                var item = new ListItem(serverToAdd);

                if (!_lstDNSBLServers.Items.Contains(item))
                {
                    _lstDNSBLServers.Items.Add(item);

                    _lstDNSBLServers.Sort();
                }
            }
        }

        private void _btnRemoveSelected_Click(object sender, EventArgs e)
        {
            var btnRemove = sender as ExImageButton;
            if (btnRemove != null)
            {
                // remove all selected server from the control
                var itemsToRemove = new List<ListItem>();

                foreach (ListItem item in _lstDNSBLServers.Items)
                {
                    if (item.Selected)
                    {
                        itemsToRemove.Add(item);
                    }
                }

                foreach (var item in itemsToRemove)
                {
                    _lstDNSBLServers.Items.Remove(item);
                }

                _lstDNSBLServers.Sort();
            }
        }

        private void SetErrorMessage(string txt)
        {
            // Each call adds another red block, so messages pile up instead of replacing one
            // another.
            _litErrorMessage.Text += "<div style=\"color:#ff0000;\">" + txt + "</div>";
        }

        protected override void OnInitializePluginControl()
        {
            // The list is cleared first so that initializing again does not duplicate entries. If
            // the base settings are not DNSBLFilterSettings, the list stays empty.
            _lstDNSBLServers.Items.Clear();
            var settings = base.PluginSettings as DNSBLFilterSettings;
            if (settings != null)
            {
                foreach (var dnsblServerItem in settings.DNSBLServers)
                {
                    _lstDNSBLServers.Items.Add(new ListItem(dnsblServerItem));
                }
            }

            // Opening the Configuration tab also clears the text box.
            SetVisibleTab(TabID_Configuration);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Pressing Enter in the text box triggers Add only while the Configuration tab is
            // shown.
            if (_tabCtrl.SelectedIndex == TabID_Configuration)
            {
                ASPNetHelper.RegisterDefaultButton(_txtNewServer, _btnAddServer);
            }
        }
    }
}
