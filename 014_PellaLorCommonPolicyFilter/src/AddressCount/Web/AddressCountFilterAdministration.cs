/*
 * Builds the web administration panel for the address-count mail filter. The panel has two tabs: a
 * configuration tab with TO and CC threshold text boxes and an expand-distribution-groups check
 * box, and an about tab. CreateChildControls builds the control tree, and
 * OnInitializePluginControl copies the stored settings into the controls. ValidateSettings accepts
 * only whole numbers from 0 to 1000 and writes red error text next to each bad field, and the
 * PluginSettings getter writes the control values back into the settings object held by the base
 * class. The distribution-group row and its about text stay visible only when the base
 * MailDirection is outbound, and tabs switch by toggling Visible on two placeholder controls.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.AddressCount.Web
{
	public sealed class AddressCountFilterAdministration : MailFilterAdministration
	{
		/// <summary>
		/// These indices follow the order of the AddTab calls in CreateChildControls, where
		/// Configuration is added first and About second.
		/// </summary>
		private const int TabID_Configuration = 0;
		private const int TabID_About = 1;

		/// <summary>
		/// These are inclusive bounds checked by the static ValidateSettings, and they are also
		/// passed as the two format arguments of the range error message.
		/// </summary>
		private const int MIN_COUNT = 0;
		private const int MAX_COUNT = 1000;

		private TextBox _txtToCount = null;
		private TextBox _txtCcCount = null;
		private CheckBox _chkExpandDistributionGroups = null;
		private Control _plcConfiguration = null;
		private Control _plcExpandDistributionGroups = null;
		private Control _plcAbout = null;
		private Control _plcAboutExpandDistributionGroups = null;
		/// <summary>
		/// These literals sit directly after each text box and stay empty until a failed
		/// ValidateSettings writes red error HTML into them.
		/// </summary>
		private LiteralControl _litErrorToCount = null;
		private LiteralControl _litErrorCcCount = null;

		private TabCtrl _tabCtrl = null;

		public AddressCountFilterAdministration() : base()
		{
		}

		public AddressCountFilterAdministration(ISettings settings) : base(settings)
		{
		}

		protected override ISettings CreateDefaultSettings()
		{
			return new AddressCountFilterSettings();
		}

		protected override void SetControlAdministrationStatusCallback(
			bool administrationAllowed)
		{
			// EnsureChildControls runs CreateChildControls if it has not run yet, so the fields
			// written below are not null.
			EnsureChildControls();
			this._txtCcCount.Enabled = administrationAllowed;
			this._txtToCount.Enabled = administrationAllowed;
			this._chkExpandDistributionGroups.Enabled = administrationAllowed;
		}

		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.Advanced; }
		}

		public override ISettings PluginSettings
		{
			get
			{
				// The getter overwrites the base settings object with the current control values
				// and returns that same instance. Convert.ToInt32 throws on empty, non-numeric or
				// out-of-int-range text, so these text boxes must pass ValidateSettings before
				// this getter is read.
				AddressCountFilterSettings settings = base.PluginSettings as AddressCountFilterSettings;
				settings.MailToThresholdCount = Convert.ToInt32(this._txtToCount.Text.Trim());
				settings.CcThresholdCound = Convert.ToInt32(this._txtCcCount.Text.Trim());
				settings.ExpandDistributionGroups = this._chkExpandDistributionGroups.Checked;

				return settings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}

		public override string ModuleDescription
		{
			get {return AddressCountFilterTextResource.GetText(LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ModuleDescription);}
		}

		public override string ModuleFullName
		{
			get {return AddressCountFilterTextResource.GetText(LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ModuleFullName);}
		}

		public override string ModuleShortName
		{
			// The short name reuses the localized full name.
			get {return this.ModuleFullName;}
		}

		public override bool ValidateSettings()
		{
			bool valid = true;

			// Both fields are checked with no early return, so both can show their error text at
			// once.
			if (!ValidateSettings(this._txtToCount))
			{
				this._litErrorToCount.Text = "<br/><span style=\"color:red;\">" +
					string.Format(AddressCountFilterTextResource.GetText(LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ErrorValueEntered), MIN_COUNT, MAX_COUNT) +
					"</span>";
				valid = false;
			}

			if (!ValidateSettings(this._txtCcCount))
			{
				this._litErrorCcCount.Text = "<br/><span style=\"color:red;\">" +
					string.Format(AddressCountFilterTextResource.GetText(LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ErrorValueEntered), MIN_COUNT, MAX_COUNT) +
					"</span>";
				valid = false;
			}

			if (!valid)
			{
				// A failure switches to the configuration tab (index 0) so the error text is
				// visible.
				SetVisibleTab(0);
			}

			return valid;
		}

		/// <summary>
		/// Returns true only when the trimmed text is non-empty, parses as an int, and lies within
		/// MIN_COUNT to MAX_COUNT. For example, " 25 " passes, while "1001", "-1" and "abc" fail.
		/// </summary>
		private static bool ValidateSettings(TextBox textBox)
		{
			string text = textBox.Text.Trim();

			int value;

			return 
			    ( 	text.Length != 0
					&& int.TryParse(text, out value) 
					&& ( value <= MAX_COUNT ) 
					&& ( !(value < MIN_COUNT) ) 
				);
		}

		protected override void CreateChildControls()
		{
			// The order of the Controls.Add calls below sets the order in which the HTML fragments
			// and controls render.
			this._litErrorToCount = new LiteralControl();
			this._litErrorCcCount = new LiteralControl();

			this._txtToCount = new TextBox();
			this._txtToCount.ID = "_txtToCount";
			this._txtCcCount = new TextBox();
			this._txtCcCount.ID = "_txtCcCount";
			this._chkExpandDistributionGroups = new CheckBox();
			this._chkExpandDistributionGroups.ID = "_chkExpandDistributionGroups";

			this._plcConfiguration = new Control();
			this._plcConfiguration.ID = "_plcConfiguration";
			this._plcExpandDistributionGroups = new Control();
			this._plcExpandDistributionGroups.ID = "_plcExpandDistributionGroups";
			this._plcAbout = new Control();
			this._plcAbout.ID = "_plcAbout";
			// The about placeholders keep no view state because their text is rebuilt from
			// resources on every request.
			this._plcAbout.EnableViewState = false;
			this._plcAboutExpandDistributionGroups = new Control();
			this._plcAboutExpandDistributionGroups.ID = "_plcAboutExpandDistributionGroups";
			this._plcAboutExpandDistributionGroups.EnableViewState = false;

			this._tabCtrl = new TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			// These two AddTab calls give tab indices 0 and 1, which match TabID_Configuration and
			// TabID_About.
			this._tabCtrl.AddTab(CommonPhrases.GetText(this.LanguageID, (int)CommonPhrases.TextMessageEnum.Configuration));
			this._tabCtrl.AddTab(CommonPhrases.GetText(this.LanguageID, (int)CommonPhrases.TextMessageEnum.About));
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			this._plcConfiguration.Controls.Add(new LiteralControl(
				"<tr><td colspan=\"2\" style=\"vertical-align:top;padding-top:15px;\">" +
				AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ConfigurationIntroduction) +
				"<br/><br/></td></tr>"
			));
			this._plcConfiguration.Controls.Add(new LiteralControl(
				"<tr><td style=\"vertical-align:top;white-space:nowrap;\">"
			));
			// The same ConfigurationItemLabel resource serves both rows, taking "TO" or "CC" as
			// its format argument.
			this._plcConfiguration.Controls.Add(new LiteralControl(
				string.Format(AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ConfigurationItemLabel), "TO")
			));
			this._plcConfiguration.Controls.Add(new LiteralControl(
				":</td><td style=\"vertical-align:top;width:100%;padding-left:5px;\">")
			);
			this._plcConfiguration.Controls.Add(this._txtToCount);
			this._plcConfiguration.Controls.Add(this._litErrorToCount);
			this._plcConfiguration.Controls.Add(new LiteralControl(
				"</td></tr>"
			));
			this._plcConfiguration.Controls.Add(new LiteralControl(
				"<tr><td style=\"vertical-align:top;white-space:nowrap;\">"
			));
			this._plcConfiguration.Controls.Add(new LiteralControl(
				string.Format(AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ConfigurationItemLabel), "CC")
			));
			this._plcConfiguration.Controls.Add(new LiteralControl(
				":</td><td style=\"vertical-align:top;width:100%;padding-left:5px;\">"
			));
			this._plcConfiguration.Controls.Add(this._txtCcCount);
			this._plcConfiguration.Controls.Add(this._litErrorCcCount);
			this._plcConfiguration.Controls.Add(new LiteralControl(
				"</td></tr>"
			));

			// The distribution-group row has its own placeholder so OnInitializePluginControl can
			// hide the whole row with one Visible flag.
			this._plcExpandDistributionGroups.Controls.Add(new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"vertical-align:top;white-space:nowrap;padding-top:15px;\">" +
				AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.ConfigurationItemLabelExpandDistributionGroups) +
				":</td><td style=\"vertical-align:top;width:100%;padding-left:5px;padding-top:15px;\">"
			));
			this._plcExpandDistributionGroups.Controls.Add(this._chkExpandDistributionGroups);
			this._plcExpandDistributionGroups.Controls.Add(new LiteralControl(
				"</td></tr>"
			));
			// The row is nested inside the configuration placeholder, so it also hides when the
			// about tab is shown.
			this._plcConfiguration.Controls.Add(this._plcExpandDistributionGroups);

			this._plcAbout.Controls.Add(new LiteralControl(
				"<tr><td style=\"vertical-align:top;padding-top:15px;\">" +
				AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.About) +
				"</td></tr>"
			));
			this._plcAboutExpandDistributionGroups.Controls.Add(new LiteralControl(
				"<tr><td style=\"vertical-align:top;padding-top:15px;\">" +
				AddressCountFilterTextResource.GetText(this.LanguageID, (int)AddressCountFilterTextResource.TextMessageEnum.AboutExpandDistributionGroup) +
				"</td></tr>"
			));
			this._plcAbout.Controls.Add(this._plcAboutExpandDistributionGroups);

			// The outer table wraps the tab strip, a separator row and both placeholders, whose
			// literals supply the table rows.
			this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td colspan=\"2\">"));
			this.Controls.Add(this._tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			this.Controls.Add(this._plcConfiguration);
			this.Controls.Add(this._plcAbout);
			this.Controls.Add(new LiteralControl("</table>"));

			// The base implementation runs after all child controls have been added.
			base.CreateChildControls();
		}

		protected override void OnInitializePluginControl()
		{
			// If the stored settings are not AddressCountFilterSettings, the cast yields null. The
			// fields then keep their empty defaults, and the distribution-group placeholders keep
			// their default Visible value of true.
			AddressCountFilterSettings settings = base.PluginSettings as AddressCountFilterSettings;
			if (settings != null)
			{

				this._txtToCount.Text = Conversion.ToStringLookup(settings.MailToThresholdCount);
				this._txtCcCount.Text = Conversion.ToStringLookup(settings.CcThresholdCound);
				this._chkExpandDistributionGroups.Checked = settings.ExpandDistributionGroups;

				// Distribution-group expansion is offered only for outbound mail, so the row and
				// its about text are hidden for any other direction.
				this._plcExpandDistributionGroups.Visible = (base.MailDirection == MailDirectionEnum.Outbound);
				this._plcAboutExpandDistributionGroups.Visible = (base.MailDirection == MailDirectionEnum.Outbound);
			}

			// The panel always opens on the configuration tab, whether or not settings were
			// loaded.
			SetVisibleTab((int)TabID_Configuration);
		}

		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(this._tabCtrl.SelectedIndex);
		}

		private void SetVisibleTab(int idx)
		{
			// This keeps the tab strip selection and the placeholders in step. Index 0 shows only
			// configuration and index 1 shows only about.
			this._tabCtrl.SelectedIndex = idx;
			this._plcConfiguration.Visible = (idx == TabID_Configuration);
			this._plcAbout.Visible = (idx == TabID_About);
		}
	}
}
