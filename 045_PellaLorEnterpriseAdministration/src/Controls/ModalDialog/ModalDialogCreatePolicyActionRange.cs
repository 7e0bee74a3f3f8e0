/*
 * Provides a modal dialog for adding a new policy action range to a policy, with a score span and
 * a choice of how to fill the range. BuildPage creates the controls and their HTML layout.
 * OnInitializeDialog relies on those controls to list the selected policy's existing advanced
 * block ranges for the current mail direction, pick a default option and reset the span to 0–100.
 * Mail direction, policy GUID and action type are kept in ViewState across postbacks. On save, the
 * choices go to the administration back end, the cached policy list is cleared and the dialog
 * closes with a result that carries the new range's GUID.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Creates a policy action range within the specified policy. Normally the user will be
	/// able to copy the advanced or standard lists or can start with a blank configuration.
	/// </summary>
	public sealed class ModalDialogCreatePolicyActionRange : PellaLor.Common.Web.Controls.ModalDialog
	{
		#region Private Constants
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;
		/// <summary>
		/// Shared GroupName that makes the three radio buttons mutually exclusive in the browser.
		/// </summary>
		private const string RADIOBUTTON_GROUP = "RDBGRP";
		/// <summary>
		/// Separates the command from the new range GUID in the close result.
		/// </summary>
		private const string RESULT_DIVIDER = ":";

		/// <summary>
		/// ViewState keys behind the MailDirection, CurrentPolicyGUID and PolicyActionType
		/// properties.
		/// </summary>
		private const string CTRLPROP_APMAILDIRECTION = "MailDirection";
		private const string CTRLPROP_APGUID = "CurrentPolicyGuid";
		private const string CTRLPROP_APACTIONTYPE = "PolicyActionType";

		/// <summary>
		/// IDs passed to EnterprisePoliciesTextResources.GetText with the dialog's LanguageID.
		/// </summary>
		private const int TEXTID_WINDOW_TITLE = 25;
		private const int TEXTID_START_BLANK = 26;
		private const int TEXTID_COPY_FROM_STANDARD = 27;
		private const int TEXTID_COPY_FROM_EXISTING_ADVANCED = 28;
		private const int TEXTID_RANGE_PREVIEW = 29;
		private const int TEXTID_MINIMUM_SPAM_SCORE = 30;
		private const int TEXTID_MAXIMUM_SPAM_SCORE = 31;
		private const int TEXTID_SCROLL_USING = 32;
		private const int TEXTID_HOW_WANT_TO_DEAL_WITH_NEW_RANGE = 33;

		/// <summary>
		/// IDs passed to CommonPhrases.GetText.
		/// </summary>
		private const int PHRASE_SAVE_CHANGES = 0;
		private const int PHRASE_CANCEL = 1;
		private const int PHRASE_CONFIGURATION = 37;
		#endregion

		#region Public Constants
		/// <summary>
		/// Start of the close result after a successful save; RESULT_DIVIDER and the new range GUID
		/// follow it.
		/// </summary>
		internal const string COMMAND_RESULT_SAVE_CHANGES = "CMDSAVE";
		#endregion

		#region Private Controls
		private TabCtrl _tabCtrl;
		private ExRangeSlider _rangeSlider;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private System.Web.UI.WebControls.TextBox _txtMinSpamScore;
		private System.Web.UI.WebControls.TextBox _txtMaxSpamScore;


		/// <summary>
		/// Lists the existing advanced ranges; each item's value is a RangeGuid string, which the
		/// save handler parses back into a Guid.
		/// </summary>
		private System.Web.UI.WebControls.DropDownList _ddlList;
		private System.Web.UI.WebControls.RadioButton _rdbCopyFromStandardActionList;
		private System.Web.UI.WebControls.RadioButton _rdbCopyFromExistingAdvancedActionList;
		private System.Web.UI.WebControls.RadioButton _rdbCreateCleanActionRange;

		/// <summary>
		/// Holds the configuration layout, built in BuildPage and placed below the tab control.
		/// </summary>
		private System.Web.UI.Control _plcConfiguration;

		#endregion

		#region Constructor
		public ModalDialogCreatePolicyActionRange()
		{
			// The dialog has a fixed size of 600 by 400 pixels.
			Width = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the mail direction of the action range.
		/// </summary>
		public MailDirectionEnum MailDirection
		{
			get
			{
				// Falls back to Incoming when nothing has been stored yet.
				object o = ViewState[CTRLPROP_APMAILDIRECTION];

				return o == null
							? MailDirectionEnum.Incoming
							: (MailDirectionEnum)o;
			}
			set { ViewState[CTRLPROP_APMAILDIRECTION] = value; }
		}
		
		/// <summary>
		/// Gets or sets the GUID of the policy which will be used in this modal dialog.
		/// </summary>
		public Guid CurrentPolicyGUID
		{
			get
			{
				// The GUID is stored as a byte array; Guid.Empty is returned when nothing is
				// stored.
				byte[] bytes = ViewState[CTRLPROP_APGUID] as byte[];

				return bytes == null
							? Guid.Empty
							: new Guid(bytes);
			}
			set { ViewState[CTRLPROP_APGUID] = value.ToByteArray(); }
		}

		/// <summary>
		/// Action type to use.
		/// </summary>
		public PolicyActionTypeEnum PolicyActionType
		{
			get
			{
				object o = ViewState[CTRLPROP_APACTIONTYPE];

				// Defaults to AdvancedBlockList, the only type for which OnInitializeDialog fills
				// the range list.
				return o == null
							? PolicyActionTypeEnum.AdvancedBlockList
							: (PolicyActionTypeEnum)o;
			}

			set { ViewState[CTRLPROP_APACTIONTYPE] = value; }
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Retrieves a fresh (from cache or from the database, if needed) list of policies.
		/// </summary>
		private void GetPolicyList(out InstallationDetails insDetails, out PolicySettingsListEx list, out List<PolicySettings> policyList)
		{
			// Get cached detailed policy list
			insDetails = EnterpriseCacheManager.GetInstallationDetails(true);
			list = EnterpriseCacheManager.GetPolicyList(true);
			// With the global usergroup, every policy that belongs to another usergroup is kept;
			// otherwise only policies of the dialog's own usergroup are kept.
			policyList = list.Policies.FindAll(delegate(PolicySettings ps)
			{
				return UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID
							? ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID
							: ps.UsergroupID == UsergroupID;
			});

			// A stored policy GUID that is not among the filtered policies is reset to Guid.Empty;
			// the setter writes through to ViewState.
			if (CurrentPolicyGUID != Guid.Empty && policyList.FindIndex(delegate(PolicySettings ps)
			{
				return ps.PolicyGuid == CurrentPolicyGUID;
			}) == -1)
			{
				CurrentPolicyGUID = Guid.Empty;
			}
			// With exactly one candidate policy and none selected, that policy is selected, so a
			// usergroup with one policy needs no further choice.
			if (policyList.Count == 1 && CurrentPolicyGUID == Guid.Empty)
			{
				CurrentPolicyGUID = policyList[0].PolicyGuid;
			}
		}
		#endregion

		#region Protected Methods
		protected override void OnInitializeDialog()
		{
			// Get policy settings List
			InstallationDetails insDetails;
			PolicySettingsListEx list;
			List<PolicySettings> policyList;
			GetPolicyList(out insDetails, out list, out policyList);

			// Fill controls
			if (insDetails != null && list != null && policyList != null)
			{
				// CurrentPolicyGUID may still be Guid.Empty here; a null result leaves the
				// drop-down untouched.
				PolicySettings selectedPolicy = list.GetPolicy(CurrentPolicyGUID);

				// Only advanced block list actions offer copying from an existing range; for other
				// types the list stays empty.
				if (selectedPolicy != null && PolicyActionType == PolicyActionTypeEnum.AdvancedBlockList)
				{
					// Cleared first so that running initialization again does not duplicate items.
					_ddlList.Items.Clear();

					foreach (PolicyActionListRangeSettings pas in 
							selectedPolicy.GetAdvancedBlockActionRangeSettings(MailDirection))
					{
						// Item text uses the invariant culture, e.g. a range from 50 to 100 shows
						// as "Range 50 - 100", and the value is the range GUID.
						_ddlList.Items.Add(
									new System.Web.UI.WebControls.ListItem(
												"Range " + pas.RangeMin.ToString(CultureInfo.InvariantCulture) +
												" - " + pas.RangeMax.ToString(CultureInfo.InvariantCulture),
												pas.RangeGuid.ToString()));
					}
				}
			}

			// With no existing ranges, copying the standard list becomes the default, and both the
			// drop-down and the copy-existing option are disabled and hidden.
			if (_ddlList.Items.Count == 0)
			{
				_rdbCopyFromStandardActionList.Checked = true;

				_ddlList.Enabled = false;
				_ddlList.Visible = false;

				_rdbCopyFromExistingAdvancedActionList.Enabled = false;
				_rdbCopyFromExistingAdvancedActionList.Visible = false;
			}
			else
			{
				// Otherwise the first range is preselected and copying from an existing range
				// becomes the default.
				_ddlList.SelectedIndex = 0;
				_ddlList.Enabled = true;

				_rdbCopyFromExistingAdvancedActionList.Enabled = true;
				_rdbCopyFromExistingAdvancedActionList.Checked = true;
			}

			// Every new range starts with the full 0 to 100 span, and the text boxes show the same
			// values.
			_rangeSlider.ValueOne = Convert.ToInt32(0);
			_rangeSlider.ValueTwo = Convert.ToInt32(100);
			_txtMinSpamScore.Text = 0.ToString(CultureInfo.InvariantCulture);
			_txtMaxSpamScore.Text = 100.ToString(CultureInfo.InvariantCulture);
		}

		protected override void BuildPage()
		{
			// Set page title
			Title = EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_WINDOW_TITLE);

			// Setup controls
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			// The dialog has a single Configuration tab.
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, PHRASE_CONFIGURATION));

			_btnSaveChanges = new ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, PHRASE_SAVE_CHANGES);
			_btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = CommonPhrases.GetText(LanguageID, PHRASE_CANCEL);
			_btnCancel.Click += new EventHandler(_btnCancel_Click);

			_txtMinSpamScore = new System.Web.UI.WebControls.TextBox();
			_txtMinSpamScore.ID = "_txtMinSpamScore";

			_txtMaxSpamScore = new System.Web.UI.WebControls.TextBox();
			_txtMaxSpamScore.ID = "_txtMaxSpamScore";

			// The slider covers 0 to 100 in steps of 5. It writes its two ends into the min and
			// max text boxes and also follows edits made in them.
			_rangeSlider = new ExRangeSlider();
			_rangeSlider.ID = "_rangeSlider";
			_rangeSlider.Min = Convert.ToInt32(0);
			_rangeSlider.Max = Convert.ToInt32(100);
			_rangeSlider.UpdateFirstTextBoxOnSlideControl = _txtMinSpamScore;
			_rangeSlider.UpdateSecondTextBoxOnSlideControl = _txtMaxSpamScore;
			_rangeSlider.Width = System.Web.UI.WebControls.Unit.Percentage(100);
			_rangeSlider.Step = 5;
			_rangeSlider.UpdateSliderOnTextboxUpdate = true;

			_rdbCreateCleanActionRange = new System.Web.UI.WebControls.RadioButton();
			_rdbCreateCleanActionRange.ID = "_rdbCreateCleanActionRange";
			_rdbCreateCleanActionRange.Text = EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_START_BLANK);
			// The same group name on all three buttons lets the browser keep just one checked.
			_rdbCreateCleanActionRange.GroupName = RADIOBUTTON_GROUP;

			_rdbCopyFromStandardActionList = new System.Web.UI.WebControls.RadioButton();
			_rdbCopyFromStandardActionList.ID = "_rdbCopyFromStandardActionList";
			_rdbCopyFromStandardActionList.Text = EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_COPY_FROM_STANDARD);
			_rdbCopyFromStandardActionList.GroupName = RADIOBUTTON_GROUP;

			_rdbCopyFromExistingAdvancedActionList = new System.Web.UI.WebControls.RadioButton();
			_rdbCopyFromExistingAdvancedActionList.ID = "_rdbCopyFromExistingAdvancedActionList";
			_rdbCopyFromExistingAdvancedActionList.Text = EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_COPY_FROM_EXISTING_ADVANCED);
			_rdbCopyFromExistingAdvancedActionList.GroupName = RADIOBUTTON_GROUP;

			_ddlList = new System.Web.UI.WebControls.DropDownList();
			_ddlList.ID = "_ddlList";

			
			// Create configuration controls (must be added to the page by hand)
			_plcConfiguration = new System.Web.UI.Control();
			_plcConfiguration.ID = "_plcConfiguration";

			// The table is split across several LiteralControls with the real controls in between.
			// Tags opened in one literal are closed in a later one, so the order of these Add
			// calls must be kept.
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl(
						"<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" +
						"<tr>" +
							"<td colspan=\"2\" style=\"vertical-alignment:top;padding-top:15px;\">" +
									EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_SCROLL_USING) +
							"</td>" +
						"</tr>" +
						"<tr>" +
							"<td colspan=\"2\">" +
									EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_RANGE_PREVIEW) + 
									":<br/>" + "<br/>"));
			_plcConfiguration.Controls.Add(_rangeSlider);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl(
									"</td>" +
								"</tr>" +
								"<tr>" +
									"<td style=\"white-space:nowrap;\">" +
										EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_MINIMUM_SPAM_SCORE) +":" +
									"</td>" +
									"<td style=\"width:99%;\">"));
			_plcConfiguration.Controls.Add(_txtMinSpamScore);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl(
									"</td>" +
								"</tr>" +
								"<tr>" +
									"<td style=\"white-space:nowrap;\">" +
										EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_MAXIMUM_SPAM_SCORE) +":" +
									"</td>" +
									"<td style=\"width:99%;\">"));
			_plcConfiguration.Controls.Add(_txtMaxSpamScore);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl(
									"</td>" +
								"</tr>" +
								"<tr>" +
									"<td colspan=\"2\">" +
										EnterprisePoliciesTextResources.GetText(LanguageID, TEXTID_HOW_WANT_TO_DEAL_WITH_NEW_RANGE) + ":" +
									"</td>" +
								"</tr>" +
								"<tr>" +
									"<td>" +
										"&nbsp;" +
									"</td>" +
									"<td>" +
										"<br/>"));
			_plcConfiguration.Controls.Add(_rdbCreateCleanActionRange);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl("<br/>"));
			_plcConfiguration.Controls.Add(_rdbCopyFromStandardActionList);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl("<br/>"));
			_plcConfiguration.Controls.Add(_rdbCopyFromExistingAdvancedActionList);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl("<br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"));
			_plcConfiguration.Controls.Add(_ddlList);
			_plcConfiguration.Controls.Add(
				new System.Web.UI.LiteralControl("</td></tr></table>"));

			// Adding controls to the dialog
			Controls.Add(new System.Web.UI.LiteralControl(
				"<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));

			// HEADER
			Controls.Add(new System.Web.UI.LiteralControl(
				"<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>" +
				"<tr><td style=\"padding:8px;\"><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td>"));

			// TABS
			Controls.Add(_tabCtrl);

			// SEPARATOR
			Controls.Add(new System.Web.UI.LiteralControl(
				"</td></tr><tr><td style=\"height:9px;background-image:url('/img/hdot.gif');" +
				"background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/>" +
				"</td></tr>" +
				"<tr><td>"));

			// CONFIGURATION
			Controls.Add(_plcConfiguration);
			Controls.Add(new System.Web.UI.LiteralControl("</td></tr></table></td></tr></table>"));

			// BUTTONS
			RightBottomCell.Controls.Add(_btnSaveChanges);
			// The save and cancel buttons go in the base dialog's bottom-right cell, separated by
			// a non-breaking space.
			RightBottomCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);


			// Attributes for controls which are not mandatory but add some visual improvement
			_rdbCreateCleanActionRange.Attributes.Add("onclick",
				"javascript:document.getElementById('" + _ddlList.ClientID + "').disabled=true;return true;");

			// These handlers only disable the drop-down for the blank and standard options and
			// enable it for copy-existing. They use the drop-down's ClientID, and the server still
			// decides from the radio buttons' Checked state.
			_rdbCopyFromStandardActionList.Attributes.Add("onclick",
				"javascript:document.getElementById('" + _ddlList.ClientID + "').disabled=true;return true;");

			_rdbCopyFromExistingAdvancedActionList.Attributes.Add("onclick",
				"javascript:document.getElementById('" + _ddlList.ClientID + "').disabled=false;return true;");
		}
		#endregion

		#region Event Handler
		/// <summary>
		/// Closes without a result, so nothing is created.
		/// </summary>
		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Close without a result
			Close();
		}

		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			// Choosing the blank option leaves copyStandard false and copyRangeFrom at Guid.Empty.
			bool copyStandard = _rdbCopyFromStandardActionList.Checked;
			Guid copyRangeFrom = Guid.Empty;

			// The drop-down value is parsed only when copying from an existing range is chosen.
			if (_rdbCopyFromExistingAdvancedActionList.Checked)
			{
				copyRangeFrom = new Guid(_ddlList.SelectedValue);
			}

			// Slider values are limited to 0–100, so converting them to unsigned ints cannot fail
			// on a negative number.
			Guid newGuid = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CreateNewAdvancedPolicyActionRange(CurrentPolicyGUID, PolicyActionType, MailDirection,
				Convert.ToUInt32(_rangeSlider.ValueOne), Convert.ToUInt32(_rangeSlider.ValueTwo), copyStandard, copyRangeFrom);

			// Clears the cached policy list so that the next GetPolicyList call loads it again,
			// including the new range.
			EnterpriseCacheManager.ClearPolicyList();
			// Result has the form "CMDSAVE:" followed by the new range GUID in the default Guid
			// format.
			Close(COMMAND_RESULT_SAVE_CHANGES + RESULT_DIVIDER + newGuid.ToString());
		}
		#endregion
	}
}
