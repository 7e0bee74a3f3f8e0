/*
 * Builds the web administration panel for the combined spam score filter, where a threshold from 0
 * to 100 is picked with radio buttons. Six presets (disabled 0, very low 90, low 70, medium 50,
 * high 30, very high 10) sit alongside a custom button with a text box. OnInitializePluginControl
 * maps the stored FilterThreshold onto the matching button, and any other value selects custom.
 * Every button posts back, and _rdbScore_CheckedChanged writes the preset into the text box and
 * enables or disables it. The PluginSettings getter derives the threshold from the checked button,
 * clamps the text box to 0 to 100 or falls back to 70 on bad input, and stores the result as
 * FilterThreshold.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.CombinedSpamScore.Web
{
	public sealed class CombinedSpamScoreFilterAdministration : MailFilterAdministration
	{
		/// <summary>
		/// This fixed height is applied to the whole panel at the start of CreateChildControls.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

		private const int TabID_Configuration = 0;
		private const int TabID_About = 1;

		/// <summary>
		/// All seven radio buttons share the GroupName "FilterThresholdGroup", so the browser lets
		/// only one be checked at a time.
		/// </summary>
		private RadioButton _rdbDisable = null;
		private RadioButton _rdbVeryLow = null;
		private RadioButton _rdbLow = null;
		private RadioButton _rdbMedium = null;
		private RadioButton _rdbHigh = null;
		private RadioButton _rdbVeryHigh = null;
		private RadioButton _rdbCustom = null;
		private TextBox _txtCustom = null;
		private Label _lblCustomStart = null;
		private Label _lblCustomEnd = null;

		private TabCtrl _tabCtrl = null;
		private Control _plcConfiguration = null;
		private Control _plcAbout = null;

		public CombinedSpamScoreFilterAdministration() : base()
		{
		}

		public CombinedSpamScoreFilterAdministration(ISettings settings) : base(settings)
		{
		}

		protected override ISettings CreateDefaultSettings()
		{
			return new CombinedSpamScoreFilterSettings();
		}

		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get {return MailFilterLicenseTypeRequiredEnum.Advanced;}
		}

		public override string ModuleDescription
		{
			get {return CombinedSpamScoreFilterTextResource.GetText(LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.ModuleDescription);}
		}

		public override string ModuleFullName
		{
			get {return CombinedSpamScoreFilterTextResource.GetText(LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.ModuleFullName);}
		}

		public override string ModuleShortName
		{
			get {return DefaultModuleShortName;}
		}

		/// <summary>
		/// This always returns true because bad custom input is not rejected here. The
		/// PluginSettings getter clamps it or replaces it instead.
		/// </summary>
		public override bool ValidateSettings()
		{
			return true;
		}

		public override ISettings PluginSettings
		{
			get
			{
				CombinedSpamScoreFilterSettings settings = base.PluginSettings as CombinedSpamScoreFilterSettings;

				// When a preset is checked, its value overwrites whatever the text box holds. The
				// typed value is used only when _rdbCustom is checked, or when no button is
				// checked.
				if (this._rdbDisable.Checked)
				{
					this._txtCustom.Text = Convert.ToString(0u);
				}
				else if (this._rdbVeryLow.Checked)
				{
					this._txtCustom.Text = Convert.ToString(90u);
				}
				else if (this._rdbLow.Checked)
				{
					this._txtCustom.Text = Convert.ToString(70u);
				}
				else if (this._rdbMedium.Checked)
				{
					this._txtCustom.Text = Convert.ToString(50u);
				}
				else if (this._rdbHigh.Checked)
				{
					this._txtCustom.Text = Convert.ToString(30u);
				}
				else if (this._rdbVeryHigh.Checked)
				{
					this._txtCustom.Text = Convert.ToString(10u);
				}

				// This clamps the text box value. For example, "150" becomes "100" and "-5"
				// becomes "0". Text that does not parse as an int, such as "abc" or a number
				// beyond int range, throws and is replaced by "70" in the catch.
				try
				{
					int combination = Convert.ToInt32(this._txtCustom.Text);

					if (combination < 0)
					{
						this._txtCustom.Text = "0";
					}
					else
					{
						if (combination > 100)
						{
							this._txtCustom.Text = "100";
						}
					}
				}
				catch
				{
					this._txtCustom.Text = Convert.ToString(70u);
				}

				// After the clamp, the text holds an integer from 0 to 100, so the unsigned
				// conversion succeeds. Reading this property also changes the visible text box
				// content.
				settings.FilterThreshold = Convert.ToUInt32(this._txtCustom.Text);

				return settings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}

		/// <summary>
		/// When administration is not allowed, this disables every radio button and the text box.
		/// The two labels around the text box are left as they are.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
			this._rdbCustom.Enabled = administrationAllowed;
			this._rdbDisable.Enabled = administrationAllowed;
			this._rdbHigh.Enabled = administrationAllowed;
			this._rdbLow.Enabled = administrationAllowed;
			this._rdbMedium.Enabled = administrationAllowed;
			this._rdbVeryHigh.Enabled = administrationAllowed;
			this._rdbVeryLow.Enabled = administrationAllowed;
			this._txtCustom.Enabled = administrationAllowed;
		}

		protected override void CreateChildControls()
		{
			// The height is set from PLUGIN_HEIGHT_IN_PIXELS before any children are built.
			this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			this._rdbDisable = new RadioButton();
			this._rdbDisable.ID = "_rdbDisable";
			this._rdbDisable.GroupName = "FilterThresholdGroup";
			this._rdbDisable.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdNone);
			// AutoPostBack makes each click post back, so CheckedChanged runs on the server and
			// refreshes the text box.
			this._rdbDisable.AutoPostBack = true;
			this._rdbDisable.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbVeryLow = new RadioButton();
			this._rdbVeryLow.ID = "_rdbVeryLow";
			this._rdbVeryLow.GroupName = "FilterThresholdGroup";
			this._rdbVeryLow.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdVeryLow);
			this._rdbVeryLow.AutoPostBack = true;
			this._rdbVeryLow.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbLow = new RadioButton();
			this._rdbLow.ID = "_rdbLow";
			this._rdbLow.GroupName = "FilterThresholdGroup";
			this._rdbLow.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdLow);
			this._rdbLow.AutoPostBack = true;
			this._rdbLow.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbMedium = new RadioButton();
			this._rdbMedium.ID = "_rdbMedium";
			this._rdbMedium.GroupName = "FilterThresholdGroup";
			this._rdbMedium.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdMedium);
			this._rdbMedium.AutoPostBack = true;
			this._rdbMedium.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbHigh = new RadioButton();
			this._rdbHigh.ID = "_rdbHigh";
			this._rdbHigh.GroupName = "FilterThresholdGroup";
			this._rdbHigh.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdHigh);
			this._rdbHigh.AutoPostBack = true;
			this._rdbHigh.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbVeryHigh = new RadioButton();
			this._rdbVeryHigh.ID = "_rdbVeryHigh";
			this._rdbVeryHigh.GroupName = "FilterThresholdGroup";
			this._rdbVeryHigh.Text = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdVeryHigh);
			this._rdbVeryHigh.AutoPostBack = true;
			this._rdbVeryHigh.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._rdbCustom = new RadioButton();
			this._rdbCustom.ID = "_rdbCustom";
			this._rdbCustom.GroupName = "FilterThresholdGroup";
			// The custom button gets no Text of its own. Its caption comes from the two labels
			// placed around the text box.
			this._rdbCustom.AutoPostBack = true;
			this._rdbCustom.CheckedChanged += new EventHandler(this._rdbScore_CheckedChanged);

			this._txtCustom = new TextBox();
			this._txtCustom.ID = "_txtCustom";
			// This initial value of 30 is normally replaced in OnInitializePluginControl.
			this._txtCustom.Text = Convert.ToString(30u);
			this._txtCustom.Width = Unit.Pixel(40);

			string customText = CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThreshold);
			// The FilterThreshold resource is split around its "{0}" so the text box renders
			// inside the sentence. For example, "A {0} B" gives "A &nbsp;" before the box and
			// "&nbsp; B" after it. The resource must contain "{0}": otherwise IndexOf returns -1
			// and Substring throws ArgumentOutOfRangeException.
			int placeholder = customText.IndexOf("{0}", System.StringComparison.InvariantCulture);

			this._lblCustomStart = new Label();
			this._lblCustomStart.ID = "_lblCustomStart";
			this._lblCustomStart.Text = customText.Substring(0, placeholder) + "&nbsp;";

			this._lblCustomEnd = new Label();
			this._lblCustomEnd.ID = "_lblCustomEnd";
			// The "+ 3" skips the three characters of "{0}". The end label gets text only when
			// something follows the placeholder; otherwise it stays empty.
			if ((placeholder + 3) < customText.Length)
			{
				this._lblCustomEnd.Text = "&nbsp;" + customText.Substring(placeholder + 3);
			}

			this._tabCtrl = new TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int)PellaLor.Common.Resources.Text.CommonPhrases.TextMessageEnum.Configuration));
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int)PellaLor.Common.Resources.Text.CommonPhrases.TextMessageEnum.About));
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			this._plcConfiguration = new Control();
			this._plcAbout = new Control();

			// The introduction resource takes the bold open tag and the bold close tag with a line
			// break as its two format arguments.
			this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\">" + string.Format(CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.FilterThresholdConfigurationIntroduction), "<b>", "</b><br/>") + "<br/>"));
			this._plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td colspan=\"2\">"));
			this._plcConfiguration.Controls.Add(this._rdbDisable);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			this._plcConfiguration.Controls.Add(this._rdbVeryLow);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td><td>"));
			this._plcConfiguration.Controls.Add(this._rdbLow);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
			this._plcConfiguration.Controls.Add(this._rdbMedium);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			this._plcConfiguration.Controls.Add(this._rdbHigh);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td><td>"));
			this._plcConfiguration.Controls.Add(this._rdbVeryHigh);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><br/>"));
			this._plcConfiguration.Controls.Add(this._rdbCustom);
			this._plcConfiguration.Controls.Add(this._lblCustomStart);
			this._plcConfiguration.Controls.Add(this._txtCustom);
			this._plcConfiguration.Controls.Add(this._lblCustomEnd);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));

			// The about content keeps no view state because it is rebuilt from resources on every
			// request.
			this._plcAbout.EnableViewState = false;
			this._plcAbout.Controls.Add(new LiteralControl(
				"<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" +
				CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.ModuleFullName) +
				"</b><br/><br/>" +
				CombinedSpamScoreFilterTextResource.GetText(this.LanguageID, (int)CombinedSpamScoreFilterTextResource.TextMessageEnum.About) +
				"</td></tr>"
			));

			this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
			this.Controls.Add(this._tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			this.Controls.Add(this._plcConfiguration);
			this.Controls.Add(this._plcAbout);
			this.Controls.Add(new LiteralControl("</table>"));

			base.CreateChildControls();
		}

		private void _rdbScore_CheckedChanged(object sender, EventArgs e)
		{
			// RadioButton derives from CheckBox, so this cast works for every button wired to this
			// handler.
			CheckBox rdb = sender as CheckBox;

			// The disable preset greys out the text box and both labels and writes 0. Every other
			// preset re-enables them and writes its own value. Custom only re-enables them,
			// keeping the typed text.
			if (rdb == this._rdbDisable)
			{
				this._txtCustom.Enabled = false;
				this._lblCustomStart.Enabled = false;
				this._lblCustomEnd.Enabled = false;
				this._txtCustom.Text = Convert.ToString(0u);
			}
			else if (rdb == this._rdbVeryLow)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
				this._txtCustom.Text = Convert.ToString(90u);
			}
			else if (rdb == this._rdbLow)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
				this._txtCustom.Text = Convert.ToString(70u);
			}
			else if (rdb == this._rdbMedium)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
				this._txtCustom.Text = Convert.ToString(50u);
			}
			else if (rdb == this._rdbHigh)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
				this._txtCustom.Text = Convert.ToString(30u);
			}
			else if (rdb == this._rdbVeryHigh)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
				this._txtCustom.Text = Convert.ToString(10u);
			}
			else if (rdb == this._rdbCustom)
			{
				this._txtCustom.Enabled = true;
				this._lblCustomStart.Enabled = true;
				this._lblCustomEnd.Enabled = true;
			}

			// Tab visibility is re-applied for the tab currently selected in the tab strip after
			// the radio-button postback.
			SetVisibleTab(this._tabCtrl.SelectedIndex);
		}

		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(this._tabCtrl.SelectedIndex);
		}

		private void SetVisibleTab(int idx)
		{
			this._tabCtrl.SelectedIndex = idx;
			// The literal indices 0 and 1 equal TabID_Configuration and TabID_About, in AddTab
			// order.
			this._plcConfiguration.Visible = (idx == 0);
			this._plcAbout.Visible = (idx == 1);
		}

		protected override void OnInitializePluginControl()
		{
			CombinedSpamScoreFilterSettings efsSettings = base.PluginSettings as CombinedSpamScoreFilterSettings;

			if (efsSettings != null)
			{
				// Each preset case checks its button and then calls the change handler directly.
				// This sets the text and enabled state exactly as a user click would.
				switch (efsSettings.FilterThreshold)
				{
					case 0: // None
						this._rdbDisable.Checked = true;
						_rdbScore_CheckedChanged(this._rdbDisable, EventArgs.Empty);
						break;
					case 90: // Very Low
						this._rdbVeryLow.Checked = true;
						_rdbScore_CheckedChanged(this._rdbVeryLow, EventArgs.Empty);
						break;
					case 70: // Low
						this._rdbLow.Checked = true;
						_rdbScore_CheckedChanged(this._rdbLow, EventArgs.Empty);
						break;
					case 50: // Medium
						this._rdbMedium.Checked = true;
						_rdbScore_CheckedChanged(this._rdbMedium, EventArgs.Empty);
						break;
					case 30: // High
						this._rdbHigh.Checked = true;
						_rdbScore_CheckedChanged(this._rdbHigh, EventArgs.Empty);
						break;
					case 10: // Very High
						this._rdbVeryHigh.Checked = true;
						_rdbScore_CheckedChanged(this._rdbVeryHigh, EventArgs.Empty);
						break;
					// Any stored value that is not a preset, for example 42, selects custom and
					// shows that number in the text box.
					default: // Custom
						this._rdbCustom.Checked = true;
						this._txtCustom.Text = Convert.ToString(efsSettings.FilterThreshold);
						break;
				}
			}
			else
			{
				// Default
				this._rdbMedium.Checked = true;
				// This branch runs when the base settings are not CombinedSpamScoreFilterSettings.
				// Because a preset button is checked, the PluginSettings getter later replaces
				// this text with that preset's value.
				this._txtCustom.Text = Convert.ToString(30u);
			}

			// The panel always opens on the configuration tab.
			SetVisibleTab(0);
		}
	}
}
