/*
 * Builds the web administration form for the greylisting filter and moves its settings between the
 * stored settings object and the form. CreateChildControls lays out a tab strip over two panels: a
 * Configuration panel with two minute text boxes and a time grid, and a Help panel of localized
 * text. OnInitializePluginControl copies the stored values into the controls. The PluginSettings
 * getter reads them back, but only after ValidateSettings accepts them. Validation failures are
 * shown as a red row in the error literal at the top of the Configuration panel.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting.Web
{
	/// <summary>
	/// Plugin for GUI Administration
	/// Plugin for administration in the PellaLor web configuration
	/// 
	/// This plugin should not contain any program logic. If you need to
	/// do anything with the settings (except saving and retrieving data to/from
	/// the webform) that should be defined in the plugin service.
	/// </summary>
	public sealed class GreylistingFilterAdministration : MailFilterAdministration
	{
		private const int LISTBOX_WIDTH_IN_PIXELS = 200;
		/// <summary>
		/// Applied as the control's own height in CreateChildControls so the form keeps the same
		/// size on both tabs.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

		/// <summary>
		/// These indices must match the order of the AddTab calls in CreateChildControls:
		/// Configuration is added first and Help second.
		/// </summary>
		private const int TabID_Configuration = 0;
		private const int TabID_Help = 1;

		private ExTextBox _txtAcceptSenderMinutes;
		private ExTextBox _txtAcceptSenderMinutesOfficeHours;
		private TimeSelectionControl _timeCtrl;
		private TabCtrl _tabCtrl;
		private Control _plcConfiguration;
		private Control _plcHelp;
		/// <summary>
		/// First child of the Configuration panel, so an error row set by PrintErrorMessage renders
		/// above all the inputs.
		/// </summary>
		private LiteralControl _errorMsg;

		public GreylistingFilterAdministration()
		{}

		public GreylistingFilterAdministration(IMailFilterSettings settings) : base(settings)
		{}

		/// <summary>
		/// The getter and OnInitializePluginControl both cast base.PluginSettings to this type.
		/// </summary>
		protected override PellaLor.Common.Plugin.v1.ISettings CreateDefaultSettings()
		{
			return new GreylistingFilterSettings();
		}

		/// <summary>
		/// Only the three inputs are switched, so the tab strip stays usable and the Help tab can
		/// still be read when administration is not allowed.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
			_txtAcceptSenderMinutes.Enabled = administrationAllowed;
			_txtAcceptSenderMinutesOfficeHours.Enabled = administrationAllowed;
			_timeCtrl.Enabled = administrationAllowed;
		}

		#region plugin properties
		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.Extended; }
		}

		public override string ModuleDescription
		{
			get 
			{
				return GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_Description); ;
			}
		}

		public override string ModuleFullName
		{
			get 
			{
				return GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_Name);
			}
		}

		/// <summary>
		/// The short name uses the same localized text as the full name.
		/// </summary>
		public override string ModuleShortName
		{
			get { return ModuleFullName; }
		}

		public override PellaLor.Common.Plugin.v1.ISettings PluginSettings
		{
			get
			{
				// Builds the control tree if it does not exist yet, because validation below reads
				// the text boxes and the time grid.
				EnsureChildControls();
				GreylistingFilterSettings settings = (base.PluginSettings as GreylistingFilterSettings);
				// validate setting before saving
				int _acceptSenderMinutes;
				int _acceptSenderMinutesOfficeHours;
				bool[,] officeHours;
				// If validation fails, the settings object is still returned with its previous
				// values untouched, and the error message is left on the form.
				if (ValidateSettings(out _acceptSenderMinutes, out _acceptSenderMinutesOfficeHours, out officeHours))
				{
					settings.OfficeHours = officeHours;
					settings.AcceptSenderMinutes = _acceptSenderMinutes;
					settings.AcceptSenderMinutesOfficeHours = _acceptSenderMinutesOfficeHours;
				}
				return settings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}
		#endregion

		#region web controls

		/// <summary>
		/// Order matters for the HTML: the outer table opens, then come the tab strip row and a
		/// dotted separator row, then both panels. The panels emit their own tr/td markup and so
		/// must sit inside that table before it is closed.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			_errorMsg = new LiteralControl();
			_errorMsg.ID = "_errorMsg";

			_txtAcceptSenderMinutes = new ExTextBox();
			_txtAcceptSenderMinutes.ID = "_txtAcceptSenderMinutes";
			_txtAcceptSenderMinutesOfficeHours = new ExTextBox();
			_txtAcceptSenderMinutesOfficeHours.ID = "_txtAcceptSenderMinutesOfficeHours";

			// The grid's Rows and Columns define the matrix shape that OnInitializePluginControl
			// fills and that validation reads back through Selections.
			_timeCtrl = new TimeSelectionControl(TimeSelectionControl.ViewTypeEnum.LargeTable);
			_timeCtrl.ID = "_timeCtrl";

			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.PHRASE_Configuration));
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.PHRASE_Help));
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			// A bare Control renders only its children, so setting Visible on it shows or hides
			// the whole group of rows at once.
			_plcConfiguration = new Control();
			_plcConfiguration.Controls.Add(_errorMsg);
			_plcConfiguration.Controls.Add(
				new LiteralControl(@"<tr><td style=""vertical-align:top;padding-top:15px;""><b>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_TimeBasedFiltering) +
			                       "</b><br/>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_TimeBasedFilteringDescription) +
			                       @"<br/><br/>"));
			_plcConfiguration.Controls.Add(new LiteralControl(@"<table cellpadding=""0"" cellspacing=""4"" style=""border-width:0px;"">"));
			_plcConfiguration.Controls.Add(
				new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"" colspan=""2""><b>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_DelaysTime) +
			                       "</b></td></tr>"));
			_plcConfiguration.Controls.Add(
				new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_DelaySenderofficeHours) +
			                       @":</td><td style=""width:100%;"">"));
			// The office-hours box is placed first, in the upper row, even though it is declared
			// second.
			_plcConfiguration.Controls.Add(_txtAcceptSenderMinutesOfficeHours);
			_plcConfiguration.Controls.Add(
				new LiteralControl(@"</td></tr><tr><td style=""white-space:nowrap;vertical-align:top;"">" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_DelaySenderoutOfficeHours) +
			                       @":</td><td style=""width:100%;"">"));
			_plcConfiguration.Controls.Add(_txtAcceptSenderMinutes);
			_plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr></table>"));
			_plcConfiguration.Controls.Add(new LiteralControl(@"<br/>" + GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_TimeBasedSettings) + @":<br/>"));
			_plcConfiguration.Controls.Add(_timeCtrl);
			_plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

			// The Help panel reuses the time-based filtering description that also appears on the
			// Configuration panel.
			_plcHelp = new Control();
			_plcHelp.Controls.Add(
				new LiteralControl(@"<tr><td><b>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_Name) +
			                       "</b><br/><br/>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_TimeBasedFilteringDescription) +
			                       "<br/><br/>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_About) +
			                       "<br/><br/><b>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_DelaysTime) +
			                       "</b><br/>" +
			                       GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_DelaysTimeDescription) +
			                       @"</td></tr>"));

			Controls.Add(new LiteralControl(@"<table cellspacing=""0"" cellpadding=""0"" style=""width:100%;border-width:0px;""><tr><td>"));
			Controls.Add(_tabCtrl);
			Controls.Add(
				new LiteralControl(
					@"</td></tr><tr><td colspan=""2"" style=""height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;""><img src=""/img/tdot.gif"" style=""border-width:0px;height:9px;""/></td></tr>"));
			Controls.Add(_plcConfiguration);
			Controls.Add(_plcHelp);
			Controls.Add(new LiteralControl(@"</table>"));
		}

		/// <summary>
		/// Runs after the tab strip has already updated SelectedIndex, so it only needs to sync
		/// which panel is visible.
		/// </summary>
		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		private void SetVisibleTab(int idx)
		{
			// Also sets the strip's index, so calling this from code, as in
			// OnInitializePluginControl, keeps the strip and the panels in step. Any index other
			// than 0 or 1 hides both panels.
			_tabCtrl.SelectedIndex = idx;

			_plcConfiguration.Visible = (idx == TabID_Configuration); ;
			_plcHelp.Visible = (idx == TabID_Help);
		}

		/// <summary>
		/// If the stored settings are not a GreylistingFilterSettings, the controls keep their
		/// current contents. The Configuration tab is selected in either case.
		/// </summary>
		protected override void OnInitializePluginControl()
		{
			GreylistingFilterSettings settings = (base.PluginSettings as GreylistingFilterSettings);
			if (settings != null)
			{
				_txtAcceptSenderMinutes.Text = Convert.ToString(settings.AcceptSenderMinutes);
				_txtAcceptSenderMinutesOfficeHours.Text = Convert.ToString(settings.AcceptSenderMinutesOfficeHours);
				// A fresh matrix sized to the grid is filled from the stored OfficeHours rather
				// than being assigned directly.
				bool[,] newSelections = new bool[_timeCtrl.Rows, _timeCtrl.Columns];
				int index = 0;
				// A foreach over a bool[,] visits elements row by row. The running index is the
				// flat position, which is converted back to a row and column using the grid's
				// column count.
				foreach (bool value in settings.OfficeHours)
				{
					int _row, _column;
					Common.Conversion.ConvertSZArrayIndexToMDAArrayIndex(index, _timeCtrl.Columns, out _row, out _column);
					newSelections[_row, _column] = value;
					index++;
				}
				_timeCtrl.Selections = newSelections;
			}
			SetVisibleTab(TabID_Configuration);
		}

		/// <summary>
		/// Public form used only for its pass/fail result and for its side effect of showing the
		/// error message. The parsed values are discarded.
		/// </summary>
		public override bool ValidateSettings()
		{
			int acceptSenderMinutes, acceptSenderMinutesOfficeHours;
			bool[,] officeHours;
			return ValidateSettings(out acceptSenderMinutes, out acceptSenderMinutesOfficeHours, out officeHours);
		}

		/// <summary>
		/// Validate the settings.
		/// 
		/// Show an error message if invalid, update out parameters if valid.
		/// </summary>
		/// <param name="officeHours">
		/// office hours matrix
		/// </param>
		/// <returns>
		/// True if all settings are valid
		/// </returns>
		private bool ValidateSettings(out int acceptSenderMinutes, out int acceptSenderMinutesOfficeHours, out bool[,] officeHours)
		{
			// Each field is checked separately, without stopping at the first failure, so both are
			// always examined. Only one shared message is shown at the end.
			bool result = true;
			officeHours = null;
			// These defaults survive only when a box is empty, because the short-circuit then
			// skips TryParse. Once TryParse runs it overwrites the value, and a failed parse sets
			// it to 0. Callers use the values only when the method returns true.
			acceptSenderMinutes = 20;
			acceptSenderMinutesOfficeHours = 10;

			// AcceptSenderMinutes
			if (_txtAcceptSenderMinutes.IsEmpty || !int.TryParse(_txtAcceptSenderMinutes.Text.Trim(), out acceptSenderMinutes) ||
			    acceptSenderMinutes < 0)
			{
				result = false;
			}

			// AcceptSenderMinutesOfficeHours
			if (_txtAcceptSenderMinutesOfficeHours.IsEmpty ||
			    (!int.TryParse(_txtAcceptSenderMinutesOfficeHours.Text.Trim(), out acceptSenderMinutesOfficeHours) ||
			     acceptSenderMinutesOfficeHours < 0))
			{
				result = false;
			}

			// The grid selection is read whatever the outcome and has no validity check of its
			// own.
			officeHours = _timeCtrl.Selections;
			if (!result)
			{
				PrintErrorMessage(GreylistingFilterTextResource.GetText(LanguageID, GreylistingFilterTextResource.PHRASE_TimeSettingsError));
			}
			return result;
		}

		/// <summary>
		/// Handle error messages.
		/// </summary>
		/// <param name="errorMessage">
		/// errorMessage
		/// </param>
		private void PrintErrorMessage(string errorMessage)
		{
			// Replaces any earlier message rather than appending to it, and wraps it in a table
			// row because the literal sits inside the panel's table markup.
			_errorMsg.Text = @"<tr><td style=""color:red;"">" + errorMessage + @"</td></tr>";
		}

		#endregion
	}
}
