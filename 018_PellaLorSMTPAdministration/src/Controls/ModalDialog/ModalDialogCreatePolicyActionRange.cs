using System;
using System.Globalization;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Creates an advanced policy action range (a spam score range) within the policy, empty, with the policy's standard
	/// actions or with those of one of its existing ranges. It closes with "CMDSAVE:" and the new range's GUID, which the
	/// policies page selects.
	/// </summary>
	public sealed class ModalDialogCreatePolicyActionRange : PellaLor.Common.Web.Controls.ModalDialog
	{
		#region Private Constants
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;
		private const string RADIOBUTTON_GROUP = "RDBGRP";
		private const string RESULT_DIVIDER = ":";

		private const string CTRLPROP_APGUID = "CurrentPolicyGuid";
		private const string CTRLPROP_APACTIONTYPE = "PolicyActionType";

		private const int PHRASE_SAVE_CHANGES = 0;
		private const int PHRASE_CANCEL = 1;
		#endregion

		#region Public Constants
		internal const string COMMAND_RESULT_SAVE_CHANGES = "CMDSAVE";
		#endregion

		#region Private Controls
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private System.Web.UI.WebControls.TextBox _txtMinSpamScore;
		private System.Web.UI.WebControls.TextBox _txtMaxSpamScore;
		private System.Web.UI.WebControls.DropDownList _ddlList;
		private System.Web.UI.WebControls.RadioButton _rdbCopyFromStandardActionList;
		private System.Web.UI.WebControls.RadioButton _rdbCopyFromExistingAdvancedActionList;
		private System.Web.UI.WebControls.RadioButton _rdbCreateCleanActionRange;
		#endregion

		public ModalDialogCreatePolicyActionRange()
		{
			Width = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#region Public Properties
		/// <summary>
		/// The policy the range is created in.
		/// </summary>
		public Guid CurrentPolicyGUID
		{
			get
			{
				byte[] bytes = ViewState[CTRLPROP_APGUID] as byte[];
				return bytes == null ? Guid.Empty : new Guid(bytes);
			}
			set { ViewState[CTRLPROP_APGUID] = value.ToByteArray(); }
		}

		/// <summary>
		/// The set of policy actions the range belongs to (the advanced block actions).
		/// </summary>
		public PolicyActionTypeEnum PolicyActionType
		{
			get
			{
				object o = ViewState[CTRLPROP_APACTIONTYPE];
				return o == null ? PolicyActionTypeEnum.Blocking : (PolicyActionTypeEnum)o;
			}
			set { ViewState[CTRLPROP_APACTIONTYPE] = value; }
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Offers the policy's existing ranges to copy from, and the whole spam score range.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			_ddlList.Items.Clear();
			PolicySettingsListEx list = CacheManager.GetPolicyList(true);
			PolicySettings selectedPolicy = list == null ? null : list.GetPolicy(CurrentPolicyGUID);
			if (selectedPolicy != null)
			{
				foreach (PolicyActionListRangeSettings pas in selectedPolicy.AdvancedBlockActionRangeSettings)
				{
					_ddlList.Items.Add(new System.Web.UI.WebControls.ListItem(
						"Range " + pas.RangeMin.ToString(CultureInfo.InvariantCulture) + " - " + pas.RangeMax.ToString(CultureInfo.InvariantCulture),
						pas.RangeGuid.ToString()));
				}
			}

			_rdbCopyFromExistingAdvancedActionList.Visible = _ddlList.Visible = _ddlList.Items.Count != 0;
			_rdbCopyFromExistingAdvancedActionList.Checked = _ddlList.Items.Count != 0;
			_rdbCopyFromStandardActionList.Checked = _ddlList.Items.Count == 0;
			_txtMinSpamScore.Text = 0.ToString(CultureInfo.InvariantCulture);
			_txtMaxSpamScore.Text = 100.ToString(CultureInfo.InvariantCulture);
		}

		protected override void BuildPage()
		{
			Title = PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDCreateNewPolicyActionRange);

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

			_rdbCreateCleanActionRange = new System.Web.UI.WebControls.RadioButton();
			_rdbCreateCleanActionRange.ID = "_rdbCreateCleanActionRange";
			_rdbCreateCleanActionRange.Text = PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDCreateEmptyPolicyActionRange);
			_rdbCreateCleanActionRange.GroupName = RADIOBUTTON_GROUP;

			_rdbCopyFromStandardActionList = new System.Web.UI.WebControls.RadioButton();
			_rdbCopyFromStandardActionList.ID = "_rdbCopyFromStandardActionList";
			_rdbCopyFromStandardActionList.Text = PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDCopyDataFromStandardPolicyActionList);
			_rdbCopyFromStandardActionList.GroupName = RADIOBUTTON_GROUP;

			_rdbCopyFromExistingAdvancedActionList = new System.Web.UI.WebControls.RadioButton();
			_rdbCopyFromExistingAdvancedActionList.ID = "_rdbCopyFromExistingAdvancedActionList";
			_rdbCopyFromExistingAdvancedActionList.Text = PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDCopyDataFromExistingPolicyActionRange);
			_rdbCopyFromExistingAdvancedActionList.GroupName = RADIOBUTTON_GROUP;

			_ddlList = new System.Web.UI.WebControls.DropDownList();
			_ddlList.ID = "_ddlList";

			Controls.Add(new System.Web.UI.LiteralControl(
				"<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" +
				"<tr><td class=\"WorkSpaceHeaderTxt\" colspan=\"2\">" + Title + "</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDMinimumSpamScore) + ":</td><td>"));
			Controls.Add(_txtMinSpamScore);
			Controls.Add(new System.Web.UI.LiteralControl(
				"</td></tr><tr><td style=\"white-space:nowrap;\">" + PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDMaximumSpamScore) + ":</td><td>"));
			Controls.Add(_txtMaxSpamScore);
			Controls.Add(new System.Web.UI.LiteralControl("</td></tr><tr><td>&nbsp;</td><td>"));
			Controls.Add(_rdbCreateCleanActionRange);
			Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
			Controls.Add(_rdbCopyFromStandardActionList);
			Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
			Controls.Add(_rdbCopyFromExistingAdvancedActionList);
			Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
			Controls.Add(_ddlList);
			Controls.Add(new System.Web.UI.LiteralControl("</td></tr></table>"));

			RightBottomCell.Controls.Add(_btnSaveChanges);
			RightBottomCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);
		}
		#endregion

		#region Event Handler
		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Creates the range in the service and closes with its GUID.
		/// </summary>
		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			Guid copyRangeFrom = _rdbCopyFromExistingAdvancedActionList.Checked ? new Guid(_ddlList.SelectedValue) : Guid.Empty;

			Guid newGuid = SMTPAdministrationFactory.Current.CreateNewAdvancedPolicyActionRange(CurrentPolicyGUID, PolicyActionType,
				Convert.ToUInt32(_txtMinSpamScore.Text, CultureInfo.InvariantCulture), Convert.ToUInt32(_txtMaxSpamScore.Text, CultureInfo.InvariantCulture),
				_rdbCopyFromStandardActionList.Checked, copyRangeFrom);

			CacheManager.ClearPolicyList();
			Close(COMMAND_RESULT_SAVE_CHANGES + RESULT_DIVIDER + newGuid.ToString());
		}
		#endregion
	}
}
