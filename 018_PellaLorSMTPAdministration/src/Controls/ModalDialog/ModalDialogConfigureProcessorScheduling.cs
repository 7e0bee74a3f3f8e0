/*
 * Builds a modal dialog for editing processor-scheduling settings. It offers three mutually
 * exclusive configuration-type radio buttons, then a thread-count text box and a five-position
 * priority slider for the inbound side, and the same pair for the outbound side. BuildPage creates
 * every control and stitches them into literal HTML tables, putting a configuration panel and an
 * about panel in one cell below a two-tab strip. OnInitializeDialog and the tab click both go
 * through SetTabSelection, which shows one panel at a time. SetPageAdministrationState switches
 * the editing controls on or off, and OnPreRender turns each priority caption into a clickable
 * element that moves its slider to the matching position.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Controls;
using RES1 = PellaLor.Common.Resources.Text;
using PellaLor.SMTP;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Implements ModalDialogConfigureProcessorScheduling
    /// </summary>
    public sealed class ModalDialogConfigureProcessorScheduling : SecureModalDialog
    {
        /// <summary>
        /// Dialog size in pixels, applied once in the constructor: 450 wide by 300 high.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 450;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        /// <summary>
        /// Width shared by both thread-count text boxes, which BuildPage also limits to two
        /// characters.
        /// </summary>
        private const int DEFAULT_THREADCOUNT_TEXTBOX_WIDTH_IN_PIXELS = 50;
        /// <summary>
        /// One GroupName for all three radio buttons, so the browser treats them as a single
        /// exclusive group and checking one unchecks the others.
        /// </summary>
        private const string RADIOGROUP_CONFIGURATION_TYPE = "rdbcfgtyp";
        /// <summary>
        /// Tab indices; they must match the order of the AddTab calls in BuildPage, where the
        /// configuration tab is added first (index 0) and the about tab second (index 1).
        /// </summary>
        private const int TabIDConfiguration = 0;
        private const int TabIDAbout = 1;

        #region visual element
        /// <summary>
        /// The two panels stay in the control tree at all times; SetTabSelection only flips their
        /// Visible flags.
        /// </summary>
        Control _plcConfiguration;
        Control _plcAbout;
        TabCtrl _tabCtrl;
        /// <summary>
        /// Each slider runs from 0 to 4 in steps of 1, and each position matches one of the five
        /// caption literals below.
        /// </summary>
        ExSlider _sliderInboundThreadPriority;
        ExSlider _sliderOutboundThreadPriority;
        ExTextBox _txtInboundThreadCount;
        ExTextBox _txtOutboundThreadCount;
        LiteralControl _litErrorMessage;
        ExImageButton _btnSaveChanges;
        ExImageButton _btnCancelChanges;

        RadioButton _rdbDesktop;
        RadioButton _rdbServer;
        RadioButton _rdbCustom;

        /// <summary>
        /// Inbound captions for slider positions 0 to 4, taken from entries 0 to 4 of text resource
        /// 6; OnPreRender wraps each one in a clickable div.
        /// </summary>
        LiteralControl _litInboundThreadPriorityLowest;
        LiteralControl _litInboundThreadPriorityBelowNormal;
        LiteralControl _litInboundThreadPriorityNormal;
        LiteralControl _litInboundThreadPriorityAboveNormal;
        LiteralControl _litInboundThreadPriorityHighest;

        /// <summary>
        /// A separate set of the same five captions for the outbound slider, because an ASP.NET
        /// control can have only one parent at a time.
        /// </summary>
        LiteralControl _litOutboundThreadPriorityLowest;
        LiteralControl _litOutboundThreadPriorityBelowNormal;
        LiteralControl _litOutboundThreadPriorityNormal;
        LiteralControl _litOutboundThreadPriorityAboveNormal;
        LiteralControl _litOutboundThreadPriorityHighest;
        #endregion

        public ModalDialogConfigureProcessorScheduling()
        {
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        /// <summary>
        /// Creates and lays out all controls. SetPageAdministrationState, SetTabSelection and
        /// OnPreRender dereference the fields assigned here, so they rely on BuildPage having run
        /// first.
        /// </summary>
        protected override void BuildPage()
        {
            // Title is set before composing because the header row below copies this.Title into
            // its HTML at build time.
            this.Title = ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 0);

            #region Instantiate visual elements

            // AutoPostBack makes a change of selection submit the form at once, so CheckedChanged
            // is raised on the server; all three buttons share one handler.
            _rdbDesktop = new RadioButton();
            _rdbDesktop.ID = "_rdbDesktop";
            _rdbDesktop.GroupName = RADIOGROUP_CONFIGURATION_TYPE;
            // The three captions come from one multi-entry text resource, entries 0, 1 and 2 in
            // button order.
            _rdbDesktop.Text = ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 1)[0];
            _rdbDesktop.AutoPostBack = true;
            _rdbDesktop.CheckedChanged += new EventHandler(_rdbPerformanceType_CheckedChanged);

            _rdbServer = new RadioButton();
            _rdbServer.ID = "_rdbServer";
            _rdbServer.GroupName = RADIOGROUP_CONFIGURATION_TYPE;
            _rdbServer.Text = ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 1)[1];
            _rdbServer.AutoPostBack = true;
            _rdbServer.CheckedChanged += new EventHandler(_rdbPerformanceType_CheckedChanged);

            _rdbCustom = new RadioButton();
            _rdbCustom.ID = "_rdbCustom";
            _rdbCustom.GroupName = RADIOGROUP_CONFIGURATION_TYPE;
            _rdbCustom.Text = ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 1)[2];
            _rdbCustom.AutoPostBack = true;
            _rdbCustom.CheckedChanged += new EventHandler(_rdbPerformanceType_CheckedChanged);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = RES1.CommonPhrases.GetText(this.LanguageID, 0);
            _btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = RES1.CommonPhrases.GetText(this.LanguageID, 1);
            _btnCancelChanges.Click += new EventHandler(_btnCancelChanges_Click);

            _litErrorMessage = new LiteralControl();
            _litErrorMessage.ID = "_litErrorMessage";

            _txtInboundThreadCount = new ExTextBox();
            _txtInboundThreadCount.ID = "_txtInboundThreadCount";
            _txtInboundThreadCount.Width = Unit.Pixel(DEFAULT_THREADCOUNT_TEXTBOX_WIDTH_IN_PIXELS);
            // MaxLength 2 caps what can be typed at two characters, so "16" fits but "128" cannot
            // be entered.
            _txtInboundThreadCount.MaxLength = 2;

            _txtOutboundThreadCount = new ExTextBox();
            _txtOutboundThreadCount.ID = "_txtOutboundThreadCount";
            _txtOutboundThreadCount.Width = Unit.Pixel(DEFAULT_THREADCOUNT_TEXTBOX_WIDTH_IN_PIXELS);
            _txtOutboundThreadCount.MaxLength = 2;

            _sliderInboundThreadPriority = new ExSlider();
            _sliderInboundThreadPriority.ID = "_sliderInboundThreadPriority";
            // Min 0, Max 4 and Step 1 give five positions. These match the five caption literals
            // and the values 0 to 4 that OnPreRender passes to GetChangeValueJavaScript.
            _sliderInboundThreadPriority.Min = 0;
            _sliderInboundThreadPriority.Max = 4;
            _sliderInboundThreadPriority.Step = 1;
            _sliderInboundThreadPriority.Width = Unit.Percentage(100);

            _sliderOutboundThreadPriority = new ExSlider();
            _sliderOutboundThreadPriority.ID = "_sliderOutboundThreadPriority";
            _sliderOutboundThreadPriority.Min = 0;
            _sliderOutboundThreadPriority.Max = 4;
            _sliderOutboundThreadPriority.Step = 1;
            _sliderOutboundThreadPriority.Width = Unit.Percentage(100);


            // Caption n reads entry n of resource 6 for slider position n, so that resource needs
            // at least five entries.
            _litInboundThreadPriorityLowest = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[0]);
            _litInboundThreadPriorityBelowNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[1]);
            _litInboundThreadPriorityNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[2]);
            _litInboundThreadPriorityAboveNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[3]);
            _litInboundThreadPriorityHighest = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[4]);

            // New LiteralControl instances are created instead of reusing the inbound ones,
            // because adding a control under a second parent would move it out of the first.
            _litOutboundThreadPriorityLowest = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[0]);
            _litOutboundThreadPriorityBelowNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[1]);
            _litOutboundThreadPriorityNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[2]);
            _litOutboundThreadPriorityAboveNormal = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[3]);
            _litOutboundThreadPriorityHighest = new LiteralControl(ConfigureProcessorSchedulingTextResources.GetMultipleEntryText(this.LanguageID, 6)[4]);
            #endregion

            #region Compose visual elements

            // The order of AddTab sets SelectedIndex: the first tab is 0 (TabIDConfiguration) and
            // the second is 1 (TabIDAbout).
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(RES1.CommonPhrases.GetText(this.LanguageID, 37));
            _tabCtrl.AddTab(RES1.CommonPhrases.GetText(this.LanguageID, 31));
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

            _plcConfiguration = new Control();
            _plcConfiguration.ID = "_plcConfiguration";
            _plcAbout = new Control();
            _plcAbout.ID = "_plcAbout";
            // The about panel holds only a resource text that is rebuilt on every BuildPage, so it
            // has no view state worth keeping.
            _plcAbout.EnableViewState = false;

            // The configuration panel is a two-column table: a nowrap label cell and a value cell
            // 99% wide. Each literal ends inside an open td, so the control added next lands in
            // that cell, and the following literal closes it before opening the next row.
            _plcConfiguration.Controls.Add(new LiteralControl(
                "<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">" +
                    "<tr>" +
                        "<td style=\"vertical-align:top;white-space:nowrap;\">" + ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 7) + ":" + "</td>" +
                        "<td style=\"vertical-align:top;width:99%;\">"));
            _plcConfiguration.Controls.Add(_rdbDesktop);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbServer);
            _plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
            _plcConfiguration.Controls.Add(_rdbCustom);


            // Closes the radio-button cell and opens the row that holds the inbound thread count.
            _plcConfiguration.Controls.Add(new LiteralControl(
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style=\"vertical-align:top;white-space:nowrap;\">" + ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 2) + ":" + "</td>" +
                        "<td style=\"vertical-align:top;width:99%;\">"));

            _plcConfiguration.Controls.Add(_txtInboundThreadCount);

            // The inbound priority row holds a nested 400px table. Its first row has five 20%-wide
            // caption cells aligned left, left, center, right and right. Its second row spans all
            // five columns for the slider, so the captions sit above the slider positions.
            _plcConfiguration.Controls.Add(new LiteralControl(
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style=\"vertical-align:top;white-space:nowrap;\">" + ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 4) + ":" + "</td>" +
                        "<td style=\"vertical-align:top;width:99%;\">" +

                            "<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:400px;\">" +
                                "<tr>" +
                                    "<td style=\"text-align:left;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litInboundThreadPriorityLowest);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:left;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litInboundThreadPriorityBelowNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:center;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litInboundThreadPriorityNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:right;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litInboundThreadPriorityAboveNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:right;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litInboundThreadPriorityHighest);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td colspan=\"5\">"));
            _plcConfiguration.Controls.Add(_sliderInboundThreadPriority);
            // Closes the inbound nested table, inserts an empty spacer row and opens the outbound
            // thread-count row; text resource 4 labels both priority rows.
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                "</tr>" +
                            "</table>" +

                        "</td>" +
                    "</tr>" +

                    "<tr><td colspan=\"2\"><br/><br/></td></tr>" +

                    "<tr>" +
                        "<td style=\"vertical-align:top;white-space:nowrap;\">" + ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 3) + ":" + "</td>" +
                        "<td style=\"vertical-align:top;width:99%;\">"));

            _plcConfiguration.Controls.Add(_txtOutboundThreadCount);

            // The outbound priority row is built exactly like the inbound one, using the outbound
            // captions and slider.
            _plcConfiguration.Controls.Add(new LiteralControl(
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td style=\"vertical-align:top;white-space:nowrap;\">" + ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 4) + ":" + "</td>" +
                        "<td style=\"vertical-align:top;width:99%;\">" +

                            "<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:400px;\">" +
                                "<tr>" +
                                    "<td style=\"text-align:left;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litOutboundThreadPriorityLowest);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:left;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litOutboundThreadPriorityBelowNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:center;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litOutboundThreadPriorityNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:right;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litOutboundThreadPriorityAboveNormal);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                    "<td style=\"text-align:right;width:20%;\">"));
            _plcConfiguration.Controls.Add(_litOutboundThreadPriorityHighest);
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td colspan=\"5\">"));
            _plcConfiguration.Controls.Add(_sliderOutboundThreadPriority);
            // Closes the outbound nested table and then the whole configuration table.
            _plcConfiguration.Controls.Add(new LiteralControl(
                                    "</td>" +
                                "</tr>" +
                            "</table>" +

                        "</td>" +
                    "</tr>" +
                "</table>"
            ));

            // The about panel is a single resource text with no controls.
            _plcAbout.Controls.Add(new LiteralControl(ConfigureProcessorSchedulingTextResources.GetText(this.LanguageID, 9)));

            // The outer frame is a one-column table with a title row, a tab-strip row, a dotted
            // divider row, and one final cell that holds both panels.
            this.Controls.Add(new LiteralControl(
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));

            this.Controls.Add(new LiteralControl(
                    "<tr>" +
                        "<td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + this.Title + "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td>"));

            this.Controls.Add(_tabCtrl);
            this.Controls.Add(new LiteralControl(
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\">" +
                            "<img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td>" +
                    "</tr>"));

            this.Controls.Add(new LiteralControl(
                    "<tr>" +
                        "<td>"));

            // Both panels go into the same cell; only the one SetTabSelection left visible is
            // rendered.
            this.Controls.Add(_plcConfiguration);
            this.Controls.Add(_plcAbout);

            this.Controls.Add(new LiteralControl(
                        "</td>" +
                    "</tr>" +
                "</table>"));

            // The save and cancel buttons go in the dialog frame's RightBottomCell, outside the
            // tabbed panels, so they show on both tabs.
            this.RightBottomCell.Controls.Add(_btnSaveChanges);
            this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(_btnCancelChanges);
            #endregion
        }

        /// <summary>
        /// Only the save button and the editing controls follow adminAllowed. The cancel button and
        /// the tab strip are left alone, so the dialog can still be browsed and closed.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            this._btnSaveChanges.Enabled = adminAllowed;

            this._rdbServer.Enabled = adminAllowed;
            this._rdbDesktop.Enabled = adminAllowed;
            this._rdbCustom.Enabled = adminAllowed;

            this._sliderInboundThreadPriority.Enabled = adminAllowed;
            this._sliderOutboundThreadPriority.Enabled = adminAllowed;

            this._txtInboundThreadCount.Enabled = adminAllowed;
            this._txtOutboundThreadCount.Enabled = adminAllowed;
        }

        private void _rdbPerformanceType_CheckedChanged(object sender, EventArgs e)
        {
            if (this._rdbDesktop.Checked)
            {

                return;
            }

            if (this._rdbServer.Checked)
            {

                return;
            }

            if (this._rdbCustom.Checked)
            {

                return;
            }
        }

        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The dialog opens on the configuration tab by showing its panel and hiding the about
        /// panel.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            this.SetTabSelection(TabIDConfiguration);
        }

        /// <summary>
        /// Maps the tab strip's SelectedIndex straight onto panel visibility.
        /// </summary>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.SetTabSelection(this._tabCtrl.SelectedIndex);
        }

        /// <summary>
        /// An index of 0 shows only the configuration panel, 1 shows only the about panel, and any
        /// other value hides both.
        /// </summary>
        private void SetTabSelection(int index)
        {
            this._plcConfiguration.Visible = (index == TabIDConfiguration);
            this._plcAbout.Visible = (index == TabIDAbout);
        }

        /// <summary>
        /// Runs after the postback event handlers, just before rendering; base.OnPreRender is
        /// called first, then the captions are wrapped.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The current caption text is read before it is overwritten, so the div wraps the
            // resource caption. Caption n calls GetChangeValueJavaScript(n), so clicking the first
            // caption moves the inbound slider to 0 and clicking the middle one moves it to 2.
            this._litInboundThreadPriorityLowest.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderInboundThreadPriority.GetChangeValueJavaScript(0) + "\">" + _litInboundThreadPriorityLowest.Text + "</div>";
            this._litInboundThreadPriorityBelowNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderInboundThreadPriority.GetChangeValueJavaScript(1) + "\">" + this._litInboundThreadPriorityBelowNormal.Text + "</div>";
            this._litInboundThreadPriorityNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderInboundThreadPriority.GetChangeValueJavaScript(2) + "\">" + this._litInboundThreadPriorityNormal.Text + "</div>";
            this._litInboundThreadPriorityAboveNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderInboundThreadPriority.GetChangeValueJavaScript(3) + "\">" + this._litInboundThreadPriorityAboveNormal.Text + "</div>";
            this._litInboundThreadPriorityHighest.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderInboundThreadPriority.GetChangeValueJavaScript(4) + "\">" + this._litInboundThreadPriorityHighest.Text + "</div>";

            // Same wrapping for the outbound captions, wired to the outbound slider.
            this._litOutboundThreadPriorityLowest.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderOutboundThreadPriority.GetChangeValueJavaScript(0) + "\">" + _litOutboundThreadPriorityLowest.Text + "</div>";
            this._litOutboundThreadPriorityBelowNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderOutboundThreadPriority.GetChangeValueJavaScript(1) + "\">" + this._litOutboundThreadPriorityBelowNormal.Text + "</div>";
            this._litOutboundThreadPriorityNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderOutboundThreadPriority.GetChangeValueJavaScript(2) + "\">" + this._litOutboundThreadPriorityNormal.Text + "</div>";
            this._litOutboundThreadPriorityAboveNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderOutboundThreadPriority.GetChangeValueJavaScript(3) + "\">" + this._litOutboundThreadPriorityAboveNormal.Text + "</div>";
            this._litOutboundThreadPriorityHighest.Text = "<div style=\"cursor:pointer\" onclick=\"" + this._sliderOutboundThreadPriority.GetChangeValueJavaScript(4) + "\">" + this._litOutboundThreadPriorityHighest.Text + "</div>";
        }
    }
}
