/*
 * Builds the web administration panel for a mail filter whose detection mode is fixed by a
 * filter-type flag value given to the constructor. CreateChildControls builds two three-step
 * sliders, four clean-type radio buttons and a two-tab layout with a configuration body and an
 * about body. OnInitializePluginControl then loads the stored settings into those controls and
 * picks the visible tab by license state. Reading PluginSettings goes the other way, copying the
 * control state back into the settings object held by the base class, for the current mail
 * direction only. The controls must exist before either of these runs, since both use the control
 * fields without null checks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Policy.Filter.Fenvonix;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.Fenvonix
{
	/// <summary>
	/// Summary description for FenvonixFilterAdministration.
	/// </summary>
	public abstract class FenvonixFilterAdministration : MailFilterAdministration
	{
		#region constants
		/// <summary>
		/// Applied to the control's Height at the start of CreateChildControls.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
		/// <summary>
		/// Shared GroupName for the four clean-type radio buttons, so the browser lets only one of
		/// them be checked at a time.
		/// </summary>
		private const string RADIOBUTTON_GROUP_CLEANTYPE = "rdbgrpcleantype";
		#endregion

		#region public members

		/// <summary>
		/// Tab indexes used by SetVisibleTab; they match the order of the two AddTab calls in
		/// CreateChildControls, so the first tab added is configuration and the second is about.
		/// </summary>
		private const int TabID_Configuration = 0;
		private const int TabID_About = 1;

		/// <summary>
		/// Created in CreateChildControls; this and every control field below stay null until that
		/// method has run.
		/// </summary>
		private TabCtrl _tabCtrl;

		/// <summary>
		/// Containers for the two tab bodies; SetVisibleTab shows one of them for index 0 or 1 and
		/// hides both for any other index.
		/// </summary>
		private Control _plcConfiguration;
		private Control _plcAbout;

		/// <summary>
		/// Each button stands for one CleanTypeEnum value, mapped in the PluginSettings getter and
		/// in OnInitializePluginControl.
		/// </summary>
		private RadioButton _rdbCleanTypeReplaceEmail;
		private RadioButton _rdbCleanTypeReplaceEmailAndAttach;
		private RadioButton _rdbCleanTypeDeleteEmail;
		private RadioButton _rdbCleanTypeLeaveEmailIntact;

		/// <summary>
		/// Both sliders run from 0 to 2 in steps of 1; the position is the value read by the getter
		/// and set by OnInitializePluginControl.
		/// </summary>
		private ExSlider _sliderScanType;
		private ExSlider _sliderHeuristicsLevel;

		/// <summary>
		/// Labels placed above slider positions 0, 1 and 2; OnPreRender wraps each in a clickable
		/// div that moves its slider to that position.
		/// </summary>
		private LiteralControl _litScanTypeQuick;
		private LiteralControl _litScanTypeNormal;
		private LiteralControl _litScanTypeFull;
		private LiteralControl _litHeuristicLevelOff;
		private LiteralControl _litHeuristicLevelNormal;
		private LiteralControl _litHeuristicLevelHigh;
		#endregion

		#region private members
		/// <summary>
		/// Flag value that may combine Antivirus and Spyware; it selects the detection flags, texts
		/// and image. Set only by the constructors.
		/// </summary>
		private readonly FenvonixFilterTypeEnum _filterType;
		#endregion

		#region constructors
		/// <summary>
		/// default (empty constructor)
		/// </summary>
		private FenvonixFilterAdministration()
		{
		}

		/// <summary>
		/// constructor initializing internal properties
		/// </summary>
		protected FenvonixFilterAdministration(FenvonixFilterTypeEnum filterType)
		{
			// The filter type cannot change after construction, so all type-dependent texts and
			// the image are fixed for this instance.
			_filterType = filterType;
		}

		/// <summary>
		/// Consuctor initializing internal properties
		/// </summary>
		protected FenvonixFilterAdministration(FenvonixFilterTypeEnum filterType, ISettings settings)
			: base(settings)
		{
			// Same as the other constructor but also hands the settings to the base class, which
			// PluginSettings and OnInitializePluginControl later cast to FenvonixFilterSettings.
			_filterType = filterType;
		}
		#endregion

		#region CreatePluginAdministration Methods
		/// <summary>
		/// create plugin settings
		/// </summary>
		protected override ISettings CreateDefaultSettings()
		{
			// Supplies the concrete settings type that the PluginSettings getter and
			// OnInitializePluginControl cast base.PluginSettings to.
			return new FenvonixFilterSettings();
		}
		#endregion

		#region BasePluginSettings Methods
		/// <summary>
		/// Gets or Sets the PluginSettings
		/// </summary>
		public override ISettings PluginSettings
		{
			get
			{
				// The getter rebuilds the settings from the controls on every read and writes them
				// into the object held by the base class. It does not return a copy. If the base
				// settings are not FenvonixFilterSettings, the cast yields null and the next line
				// throws.
				FenvonixFilterSettings viruseFighterSettings = base.PluginSettings as FenvonixFilterSettings;
				// DetectionType is cleared and rebuilt from the filter-type flags on each read.
				// Example: Antivirus | Spyware sets both Antivirus and Anti_Spyware; Spyware alone
				// sets only Anti_Spyware.
				viruseFighterSettings.DetectionType = FenvonixFilterSettings.DetectionTypeEnum.None;
				if ((_filterType & FenvonixFilterTypeEnum.Antivirus) == FenvonixFilterTypeEnum.Antivirus)
				{
					viruseFighterSettings.DetectionType |= FenvonixFilterSettings.DetectionTypeEnum.Antivirus;
				}
				if ((_filterType & FenvonixFilterTypeEnum.Spyware) == FenvonixFilterTypeEnum.Spyware)
				{
					viruseFighterSettings.DetectionType |= FenvonixFilterSettings.DetectionTypeEnum.Anti_Spyware;
				}

				// Positions map in order 0 Quick, 1 Normal, 2 Full; a slider value outside 0..2
				// matches no case and leaves ScanType as it was.
				switch (_sliderScanType.Value)
				{
					case 0:
						viruseFighterSettings.ScanType = FenvonixFilterSettings.ScanTypeEnum.Quick;
						break;
					case 1:
						viruseFighterSettings.ScanType = FenvonixFilterSettings.ScanTypeEnum.Normal;
						break;
					case 2:
						viruseFighterSettings.ScanType = FenvonixFilterSettings.ScanTypeEnum.Full;
						break;
				}
				// Positions map in order 0 Off, 1 Normal, 2 High; any other value leaves
				// HeuristicLevel unchanged.
				switch (_sliderHeuristicsLevel.Value)
				{
					case 0:
						viruseFighterSettings.HeuristicLevel = FenvonixFilterSettings.HeuristicLevelEnum.Off;
						break;
					case 1:
						viruseFighterSettings.HeuristicLevel = FenvonixFilterSettings.HeuristicLevelEnum.Normal;
						break;
					case 2:
						viruseFighterSettings.HeuristicLevel = FenvonixFilterSettings.HeuristicLevelEnum.High;
						break;
				}
				// Falls back to replace-and-attach when no button is checked; the else-if chain
				// means the earliest checked button in this order decides.
				FenvonixFilterSettings.CleanTypeEnum infectedMailVirus = FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal;
				if (_rdbCleanTypeReplaceEmail.Checked)
				{
					infectedMailVirus = FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContent;
				}
				else if (_rdbCleanTypeReplaceEmailAndAttach.Checked)
				{
					infectedMailVirus = FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal;
				}
				else if (_rdbCleanTypeDeleteEmail.Checked)
				{
					infectedMailVirus = FenvonixFilterSettings.CleanTypeEnum.DeleteEmail;
				}
				else if (_rdbCleanTypeLeaveEmailIntact.Checked)
				{
					infectedMailVirus = FenvonixFilterSettings.CleanTypeEnum.LeaveEmailIntact;
				}

				// Only the clean type for the current direction is written; the other two keep
				// whatever the settings object already held, and an unlisted direction writes none
				// of them.
				switch (MailDirection)
				{
					case MailDirectionEnum.Incoming:
						viruseFighterSettings.CleanTypeInbound = infectedMailVirus;
						break;
					case MailDirectionEnum.Outgoing:
						viruseFighterSettings.CleanTypeOutbound = infectedMailVirus;
						break;
					case MailDirectionEnum.Internal:
						viruseFighterSettings.CleanTypeInternal = infectedMailVirus;
						break;
					default:
						break;
				}
				return viruseFighterSettings;
			}
			set
			{
				// Stored as given; the getter later casts it, so it has to be a
				// FenvonixFilterSettings for reads to succeed.
				base.PluginSettings = value;
			}
		}
		#endregion

		#region SetControlAdministrationStatusCallback Methods
		/// <summary>
		/// method being called by base class to enable or disable controls according registry signed or unsigned status
		/// </summary>
		/// <param name="administrationAllowed"></param>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
			// OnInitializePluginControl also sets Enabled on three of these buttons for outgoing
			// mail, so whichever of the two runs last decides their state.
			_rdbCleanTypeReplaceEmail.Enabled = administrationAllowed;
			_rdbCleanTypeReplaceEmailAndAttach.Enabled = administrationAllowed;
			_rdbCleanTypeLeaveEmailIntact.Enabled = administrationAllowed;
			_rdbCleanTypeDeleteEmail.Enabled = administrationAllowed;
			_sliderHeuristicsLevel.Enabled = administrationAllowed;
			_sliderScanType.Enabled = administrationAllowed;
		}
		#endregion

		#region PluginProperties Methods
		/// <summary>
		/// Gets the plugin module description
		/// </summary>
		public override string ModuleDescription
		{
			get
			{
				// Matches the exact flag value: Antivirus alone and Antivirus | Spyware share one
				// text, Spyware alone gets another, and any other value, such as no flags, returns
				// an empty string.
				switch (_filterType)
				{
					case FenvonixFilterTypeEnum.Antivirus:
					case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, 13);
					case FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, 14);
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the plugin module full name to display
		/// </summary>
		public override string ModuleFullName
		{
			get
			{
				// Same filter-type mapping as ModuleDescription; the result also becomes the image
				// alt text and the heading of the about tab.
				switch (_filterType)
				{
					case FenvonixFilterTypeEnum.Antivirus:
					case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, -2147483640);
					case FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, -2147483639);
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the plugin module short name, used to save bandwidth when communicating with the plugin manager
		/// </summary>
		public override string ModuleShortName
		{
			get
			{
				// Same filter-type mapping as the other two name properties.
				switch (_filterType)
				{
					case FenvonixFilterTypeEnum.Antivirus:
					case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, 11);
					case FenvonixFilterTypeEnum.Spyware:
						return FenvonixFilterTextResource.GetText(LanguageID, 12);
					default:
						return string.Empty;
				}
			}
		}
		#endregion

		#region WebControl Methods
		/// <summary>
		/// Called to create child web controls needed.
		/// </summary>
		protected override void CreateChildControls()
		{
			Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			_sliderScanType = new ExSlider();
			_sliderScanType.ID = "_sliderScanType";
			_sliderScanType.Min = 0;
			_sliderScanType.Max = 2;
			_sliderScanType.Step = 1;
			_sliderScanType.Width = Unit.Percentage(100);
			// Each label is one entry of a multi-entry text; the index chosen here decides which
			// entry sits over which slider position, so changing it changes the visible label but
			// not the saved value.
			_litScanTypeQuick = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 4)[1]);
			_litScanTypeNormal = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 4)[0]);
			_litScanTypeFull = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 4)[2]);

			_sliderHeuristicsLevel = new ExSlider();
			_sliderHeuristicsLevel.ID = "_sliderHeuristicsLevel";
			_sliderHeuristicsLevel.Min = 0;
			_sliderHeuristicsLevel.Max = 2;
			_sliderHeuristicsLevel.Step = 1;
			_sliderHeuristicsLevel.Width = Unit.Percentage(100);
			_litHeuristicLevelOff = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 5)[1]);
			_litHeuristicLevelNormal = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 5)[0]);
			_litHeuristicLevelHigh = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 5)[2]);

			// The four buttons take entries 0 to 3 of one multi-entry text, in the same order they
			// are later added to the configuration panel.
			_rdbCleanTypeReplaceEmail = new RadioButton();
			_rdbCleanTypeReplaceEmail.ID = "_rdbCleanTypeReplaceEmail";
			_rdbCleanTypeReplaceEmail.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
			_rdbCleanTypeReplaceEmail.Text = FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 3)[0];
			_rdbCleanTypeReplaceEmailAndAttach = new RadioButton();
			_rdbCleanTypeReplaceEmailAndAttach.ID = "_rdbCleanTypeReplaceEmailAndAttach";
			_rdbCleanTypeReplaceEmailAndAttach.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
			_rdbCleanTypeReplaceEmailAndAttach.Text = FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 3)[1];
			_rdbCleanTypeDeleteEmail = new RadioButton();
			_rdbCleanTypeDeleteEmail.ID = "_rdbDeleteEmail";
			_rdbCleanTypeDeleteEmail.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
			_rdbCleanTypeDeleteEmail.Text = FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 3)[2];
			_rdbCleanTypeLeaveEmailIntact = new RadioButton();
			_rdbCleanTypeLeaveEmailIntact.ID = "_rdbLeaveEmailIntact";
			_rdbCleanTypeLeaveEmailIntact.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
			_rdbCleanTypeLeaveEmailIntact.Text = FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, 3)[3];

			// A tab click raises _tabCtrl_Click, which shows the panel for the newly selected
			// index.
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 37));
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 31));
			_tabCtrl.Click += _tabCtrl_Click;

			_plcConfiguration = new Control();
			_plcAbout = new Control();

			// The chosen embedded resource name feeds the image URL on both tabs; Antivirus alone
			// and combined with Spyware share one image.
			string img = string.Empty;
			switch (_filterType)
			{
				case FenvonixFilterTypeEnum.Antivirus:
				case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
					img = "PellaLor.Common.Policy.Filter.Fenvonix.Resources.Web.Images.virusfighter_box.jpg";
					break;
				case FenvonixFilterTypeEnum.Spyware:
					img = "PellaLor.Common.Policy.Filter.Fenvonix.Resources.Web.Images.SPYWAREfighter_box.jpg";
					break;
			}
			// Both panels emit table rows, so they only form valid markup when added between the
			// opening and closing table literals at the end of this method.
			_plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><img src=\"" + Web.Controls.ASPNetHelper.XHTML_UrlEncode(ResourceExtractionHttpHandler.BuildResourceUrl(this, img, "image/jpg")) + "\" style=\"float:right;border-width=0px;\" alt=\"" + ModuleFullName + "\"/>"));
			_plcConfiguration.Controls.Add(new LiteralControl(FenvonixFilterTextResource.GetText(LanguageID, 1) + "<br/>"));

			_plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:250px;\">"));
			_plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"text-align:left;width:33%;\">"));
			_plcConfiguration.Controls.Add(_litScanTypeQuick);
			_plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"text-align:center;width:34%;\">"));
			_plcConfiguration.Controls.Add(_litScanTypeNormal);
			_plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"text-align:right;width:33%;\">"));
			_plcConfiguration.Controls.Add(_litScanTypeFull);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\">"));
			_plcConfiguration.Controls.Add(_sliderScanType);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));

			_plcConfiguration.Controls.Add(new LiteralControl("<br/><br/>" + FenvonixFilterTextResource.GetText(LanguageID, 2) + "<br/>"));
			_plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:250px;\">"));
			_plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"text-align:left;width:33%;\">"));
			_plcConfiguration.Controls.Add(_litHeuristicLevelOff);
			_plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"text-align:center;width:34%;\">"));
			_plcConfiguration.Controls.Add(_litHeuristicLevelNormal);
			_plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"text-align:right;width:33%;\">"));
			_plcConfiguration.Controls.Add(_litHeuristicLevelHigh);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\">"));
			_plcConfiguration.Controls.Add(_sliderHeuristicsLevel);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));
			// The heading above the clean-type buttons depends only on whether the Antivirus flag
			// is set.
			_plcConfiguration.Controls.Add(new LiteralControl("<br/><br/>" + FenvonixFilterTextResource.GetText(LanguageID, ((_filterType & FenvonixFilterTypeEnum.Antivirus) == FenvonixFilterTypeEnum.Antivirus) ? -2147483642 : -2147483641) + "<br/><br/>"));
			_plcConfiguration.Controls.Add(_rdbCleanTypeReplaceEmail);
			_plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
			_plcConfiguration.Controls.Add(_rdbCleanTypeReplaceEmailAndAttach);
			_plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
			_plcConfiguration.Controls.Add(_rdbCleanTypeDeleteEmail);
			_plcConfiguration.Controls.Add(new LiteralControl("<br/>"));
			_plcConfiguration.Controls.Add(_rdbCleanTypeLeaveEmailIntact);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

			// The about panel holds only literals rebuilt by each CreateChildControls call, so it
			// keeps no view state.
			_plcAbout.EnableViewState = false;
			_plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\">"));
			_plcAbout.Controls.Add(new LiteralControl("<img src=\"" + Web.Controls.ASPNetHelper.XHTML_UrlEncode(ResourceExtractionHttpHandler.BuildResourceUrl(this, img, "image/jpg")) + "\" style=\"float:right;border-width=0px;\" alt=\"" + ModuleFullName + "\"/>"));
			_plcAbout.Controls.Add(new LiteralControl("<b>" + ModuleFullName + "</b><br/><br/>" + FenvonixFilterTextResource.GetText(LanguageID, ((_filterType & FenvonixFilterTypeEnum.Antivirus) == FenvonixFilterTypeEnum.Antivirus) ? -2147483647 : int.MinValue)));

			// Outer table: tab header row, a divider row, then the two panels' rows, closed last.
			Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			Controls.Add(_plcConfiguration);
			Controls.Add(_plcAbout);
			Controls.Add(new LiteralControl("</table>"));

			// Called only after every child control exists and is in Controls.
			base.CreateChildControls();
		}
		#endregion

		#region Control Event Methods
		/// <summary>
		/// Called when plugin control is initialized.
		/// </summary>
		protected override void OnInitializePluginControl()
		{
			// Reads base.PluginSettings directly; reading this.PluginSettings would instead copy
			// the still-default control state into the settings. Null settings leave the controls
			// at their defaults.
			FenvonixFilterSettings settings = base.PluginSettings as FenvonixFilterSettings;
			if (settings != null)
			{
				switch (settings.ScanType)
				{
					case FenvonixFilterSettings.ScanTypeEnum.Quick:
						_sliderScanType.Value = 0;
						break;
					case FenvonixFilterSettings.ScanTypeEnum.Normal:
						_sliderScanType.Value = 1;
						break;
					case FenvonixFilterSettings.ScanTypeEnum.Full:
						_sliderScanType.Value = 2;
						break;
				}
				switch (settings.HeuristicLevel)
				{
					case FenvonixFilterSettings.HeuristicLevelEnum.Off:
						_sliderHeuristicsLevel.Value = 0;
						break;
					case FenvonixFilterSettings.HeuristicLevelEnum.Normal:
						_sliderHeuristicsLevel.Value = 1;
						break;
					case FenvonixFilterSettings.HeuristicLevelEnum.High:
						_sliderHeuristicsLevel.Value = 2;
						break;
				}
				// Starts with the inbound value, so an unlisted direction still shows the inbound
				// choice.
				FenvonixFilterSettings.CleanTypeEnum infectedMailVirus = settings.CleanTypeInbound;
				switch (MailDirection)
				{
					case MailDirectionEnum.Incoming:
						infectedMailVirus = settings.CleanTypeInbound;
						break;
					case MailDirectionEnum.Outgoing:
						infectedMailVirus = settings.CleanTypeOutbound;

						// For outgoing mail only the delete button stays enabled here, though the
						// stored choice is still shown checked.
						_rdbCleanTypeLeaveEmailIntact.Enabled = false;
						_rdbCleanTypeReplaceEmail.Enabled = false;
						_rdbCleanTypeReplaceEmailAndAttach.Enabled = false;
						break;
					case MailDirectionEnum.Internal:
						infectedMailVirus = settings.CleanTypeInternal;
						break;
					default:
						break;
				}
				// A stored value matching none of the cases leaves every button unchecked, and the
				// getter then falls back to replace-and-attach.
				switch (infectedMailVirus)
				{
					case FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContent:
						_rdbCleanTypeReplaceEmail.Checked = true;
						break;
					case FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal:
						_rdbCleanTypeReplaceEmailAndAttach.Checked = true;
						break;
					case FenvonixFilterSettings.CleanTypeEnum.DeleteEmail:
						_rdbCleanTypeDeleteEmail.Checked = true;
						break;
					case FenvonixFilterSettings.CleanTypeEnum.LeaveEmailIntact:
						_rdbCleanTypeLeaveEmailIntact.Checked = true;
						break;
				}
			}

			// Without a valid license a modal message is added to Controls and the about tab is
			// shown instead of the configuration tab.
			if (HasValidLicense)
			{
				SetVisibleTab(TabID_Configuration);
			}
			else
			{
				ModalDialogMessageBox license = new ModalDialogMessageBox();
				license.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OK;
				license.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Information;
				license.Width = Unit.Pixel(450);
				license.Height = Unit.Pixel(250);
				switch (_filterType)
				{
					case FenvonixFilterTypeEnum.Antivirus:
					case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
						license.Message = FenvonixFilterTextResource.GetText(LanguageID, -2147483646);
						break;
					case FenvonixFilterTypeEnum.Spyware:
						license.Message = FenvonixFilterTextResource.GetText(LanguageID, -2147483645);
						break;
				}
				license.InitializeDialog = true;
				license.Visible = true;
				Controls.Add(license);
				SetVisibleTab(TabID_About);
			}
		}
		#endregion

		#region PluginMethods
		/// <summary>
		/// Validates settings in administration module.
		/// </summary>
		public override bool ValidateSettings()
		{
			// No checks: every combination the controls allow is accepted.
			return true;
		}
		#endregion

		#region private methods

		/// <summary>
		/// Tab control click handler; the tab's SelectedIndex is already the clicked tab here.
		/// </summary>
		void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		private void SetVisibleTab(int idx)
		{
			// Keeps the tab header and both panels in step; called on init, on tab clicks and at
			// pre-render.
			_tabCtrl.SelectedIndex = idx;
			_plcConfiguration.Visible = (idx == TabID_Configuration);
			_plcAbout.Visible = (idx == TabID_About);
		}
		#endregion

		#region public methods
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Runs after base pre-render; each label's current text is wrapped in a div whose
			// click runs the slider's script for that position, so clicking a label moves its
			// slider there.
			_litScanTypeQuick.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderScanType.GetChangeValueJavaScript(0) + "\">" + _litScanTypeQuick.Text + "</div>";
			_litScanTypeNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderScanType.GetChangeValueJavaScript(1) + "\">" + _litScanTypeNormal.Text + "</div>";
			_litScanTypeFull.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderScanType.GetChangeValueJavaScript(2) + "\">" + _litScanTypeFull.Text + "</div>";

			_litHeuristicLevelOff.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderHeuristicsLevel.GetChangeValueJavaScript(0) + "\">" + _litHeuristicLevelOff.Text + "</div>";
			_litHeuristicLevelNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderHeuristicsLevel.GetChangeValueJavaScript(1) + "\">" + _litHeuristicLevelNormal.Text + "</div>";
			_litHeuristicLevelHigh.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderHeuristicsLevel.GetChangeValueJavaScript(2) + "\">" + _litHeuristicLevelHigh.Text + "</div>";

			// Re-applies panel visibility from the tab's current index so the rendered panel
			// matches the selected tab after all events of the request.
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}
		#endregion
	}
}
