/*
 * Shows a modal dialog that creates a policy, either with default settings or by copying the
 * settings of an existing policy picked from a drop-down. BuildPage creates every control and lays
 * them out with literal HTML table fragments. OnInitializeDialog, which relies on those controls
 * existing, fills the drop-down from the cached policy list and preselects the default-settings
 * option. On save the name is checked, the chosen policy's Guid is parsed, and
 * SMTPAdministrationFactory creates the policy. The cached policy list is then cleared and the
 * dialog closes with a "SAVE:" result carrying the new id. Validation errors appear as a red row
 * at the top of the outer table.
 */
namespace PellaLor.SMTP.Administration.Controls.ModalDialog {
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using PellaLor.SMTP.Resources.Text;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common;
	using PellaLor.Common.Web;
	using PellaLor.Common.Web.Controls;
	using System;
	

	public sealed class ModalDialogCreatePolicy : ModalDialog, ISMTPTextSection {

		/// <summary>
		/// Dialog size in pixels, applied by the constructor.
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;

		/// <summary>
		/// Tab indexes; SetTabSelection shows the configuration panel only for index 0.
		/// </summary>
		private const int TabIDConfiguration = 0;
		private const int TabIDHelp = 1;

		/// <summary>
		/// Shared group name makes the two radio buttons mutually exclusive in the browser.
		/// </summary>
		private const string GROUPNAME_SETTINGCOPYTYPE = "SETTINGCOPYTYPE";

		private const string TEXT_SECTION = "SMTPModalDialogCreatePolicy";

		/// <summary>
		/// Each ID is an index into TEXT, which also supplies the English fallback.
		/// </summary>
		private const int TextIDCreateNewPolicy = 0;
		private const int TextIDNameOfNewPolicy = 1;
		private const int TextIDPleaseEnterTheNameOfTheNewPolicy = 2;
		private const int TextIDCreateWithDefaultSettings = 3;
		private const int TextIDCopySettingsFromExistingPolicy = 4;

		private static readonly string[] TEXT = {
													"Create new policy",
													"Name of new policy",
													"Please enter the name of the new policy",
													"Create with default settings",
													"Copy settings from existing policy"
												};

		private ExTextBox _txtPolicyName;
		private TabCtrl _tabCtrl;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private LiteralControl _lblErrorMessage;
		private RadioButton _rdbCreateWithDefaultSettings;
		private RadioButton _rdbCopySettingsFromPolicy;
		private SortableDropDownList _ddlPolicyList;
		private Control _plcConfiguration;

		/// <summary>
		/// Looks up the text in the "SMTPModalDialogCreatePolicy" section, falling back to
		/// TEXT[textID]; an ID outside 0 to 4 throws IndexOutOfRangeException before the lookup
		/// runs.
		/// </summary>
		private string GetText(int textID) {
			return TextResource.GetText(base.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		public  ModalDialogCreatePolicy() {
			Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		protected override void BuildPage() {
			// Set first because the header row built further down copies Title into its literal
			// HTML.
			Title = GetText(TextIDCreateNewPolicy);

			// Starts empty and hidden; SetErrorMessage later fills it with a whole table row and
			// shows it.
			_lblErrorMessage = new LiteralControl(String.Empty);
			_lblErrorMessage.Visible = false;

			// Tab control:
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			// Policy configuration tab
			_tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, CommonPhrases.PhraseIDPolicyConfiguration));

			_txtPolicyName = new ExTextBox();
			_txtPolicyName.ID = "_txtPolicyName";
			_txtPolicyName.WaterMarkText = GetText(TextIDNameOfNewPolicy);
			_txtPolicyName.Width = Unit.Percentage(100);
			
			_btnSaveChanges = new ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);
			_btnSaveChanges.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.PhraseIDSaveChanges);		

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Click += new EventHandler(_btnCancel_Click);
			_btnCancel.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.PhraseIDCancel);

			_rdbCreateWithDefaultSettings = new RadioButton();
			_rdbCreateWithDefaultSettings.ID = "_rdbCreateWithDefaultSettings";
			_rdbCreateWithDefaultSettings.GroupName = GROUPNAME_SETTINGCOPYTYPE;
			_rdbCreateWithDefaultSettings.Text = GetText(TextIDCreateWithDefaultSettings);

			_rdbCopySettingsFromPolicy = new RadioButton();
			_rdbCopySettingsFromPolicy.ID = "_rdbCopySettingsFromPolicy";
			_rdbCopySettingsFromPolicy.GroupName = GROUPNAME_SETTINGCOPYTYPE;
			_rdbCopySettingsFromPolicy.Text = GetText(TextIDCopySettingsFromExistingPolicy);

			_ddlPolicyList = new SortableDropDownList();
			_ddlPolicyList.ID = "_ddlPolicyList";

			_plcConfiguration = new Control();
			_plcConfiguration.ID = "_plcConfiguration";

			// Each literal opens tags that the next literal closes, so the order of these Add
			// calls fixes the HTML nesting; reordering them breaks the table markup.
			_plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" +
																"<tr><td colspan=\"2\" style=\"vertical-align:top;padding-top:15px;\">" + GetText(TextIDPleaseEnterTheNameOfTheNewPolicy) + ":<br/><br/></td></tr>"));
			_plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + GetText(TextIDNameOfNewPolicy) + ":&nbsp;</td><td style=\"width:100%;\">"));
			_plcConfiguration.Controls.Add(_txtPolicyName);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" +
				"<tr><td rowspan=\"4\">&nbsp;</td><td>"));
			_plcConfiguration.Controls.Add(_rdbCreateWithDefaultSettings);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" +
				"<tr><td>"));
			_plcConfiguration.Controls.Add(_rdbCopySettingsFromPolicy);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" + 
				"<tr><td style=\"padding-left:20px;\">"));
			_plcConfiguration.Controls.Add(_ddlPolicyList);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" +
				"<tr><td style=\"padding-top:30px;text-align:right;white-space:nowrap;\">"));
			_plcConfiguration.Controls.Add(_btnSaveChanges);
			_plcConfiguration.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
			_plcConfiguration.Controls.Add(_btnCancel);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));

			// The error label built above is rendered as the first row of the outer table.
			Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));
			Controls.Add(_lblErrorMessage);
			// Title is copied into the markup here, so changing Title after BuildPage does not
			// change the header.
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>" +
				"<tr><td style=\"padding:8px;\"><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td>"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img src=\"/images/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>" +
				"<tr><td>"));
			Controls.Add(_plcConfiguration);
			Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));

			// ClientID is read after the drop-down is placed in the control tree, so the id
			// includes its naming containers; the scripts only toggle the list in the browser
			// without posting back.
			_rdbCreateWithDefaultSettings.Attributes.Add("onclick", "javascript:document.getElementById('" + _ddlPolicyList.ClientID + "').disabled=true;return true;");
			_rdbCopySettingsFromPolicy.Attributes.Add("onclick", "javascript:document.getElementById('" + _ddlPolicyList.ClientID + "').disabled=false;return true;");

		}

		protected override void OnInitializeDialog() {
			// Tab control and help section:
			SetTabSelection(TabIDConfiguration);

			// Add policy combobox entries
			PellaLor.Common.Policy.Settings.PolicySettingsListEx policies = CacheManager.GetPolicyList(true);
			// The global usergroup sees every policy; any other usergroup sees only its own
			// policies.
			foreach(PellaLor.Common.Policy.Settings.PolicySettings policy in (base.UsergroupID == PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID) ? policies.Policies : policies.GetUsergroupPolicies(base.UsergroupID)) {
				// The shown name is HTML-encoded, and the value is the policy Guid string that the
				// save handler parses back.
				_ddlPolicyList.Items.Add(new ListItem(Functions.HtmlEncode(policy.Name), policy.PolicyGuid.ToString()));
			}
			_ddlPolicyList.Sort();

			// Defaults to creating with default settings, so the policy list starts disabled in
			// the browser as well.
			_rdbCreateWithDefaultSettings.Checked = true;
			// Browsers do not submit disabled fields; only the copy radio button's onclick script
			// enables the list again.
			_ddlPolicyList.Attributes["disabled"] = "disabled";
		}

		/// In case an Exception occures set error message.
		/// <param name="ex">Exception whose message is shown.</param>
		private void SetErrorMessage(Exception ex) {
			SetErrorMessage(ex.Message);
		}

		private void SetErrorMessage(string msg) {
			// The message is inserted as raw HTML inside a table row, because the literal sits
			// directly in the outer table.
			_lblErrorMessage.Text = "<tr><td style=\"color:red;\">" + msg + "</td></tr>";
			_lblErrorMessage.Visible = true;
		}

		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e) {
			// Re-applies the selected index so the panel's visibility follows the chosen tab.
			SetTabSelection(_tabCtrl.SelectedIndex);
		}

		private void SetTabSelection(int index) {
			_tabCtrl.SelectedIndex = index;

			// Controls
			_plcConfiguration.Visible = (index == TabIDConfiguration);
		}

		private void _btnCancel_Click(object sender, EventArgs e) {
			// Closes with no result, so nothing is created.
			Close();
		}

		private void _btnSaveChanges_Click(object sender, EventArgs e) {
			// A missing name reuses the prompt text as the error and keeps the dialog open.
			if(_txtPolicyName.IsEmpty) {
				SetErrorMessage(GetText(TextIDPleaseEnterTheNameOfTheNewPolicy));
				return;
			}

			// Guid.Empty stays the value passed to CreateNewPolicy when the default-settings
			// option is chosen.
			Guid copyFromPolicyID = Guid.Empty;
			if(_rdbCopySettingsFromPolicy.Checked) {
				try {
					// An empty policy list leaves SelectedValue as "", which makes the Guid
					// constructor throw FormatException; that case is shown as an error instead.
					copyFromPolicyID = new Guid(_ddlPolicyList.SelectedValue);
				} catch(FormatException ex) {
					SetErrorMessage(ex);
					return;
				}
			}

			// The name is trimmed, so "  Sales " is saved as "Sales".
			Guid newPolicyGUID = SMTPAdministrationFactory.Current.CreateNewPolicy(_txtPolicyName.Text.Trim(), base.UsergroupID, copyFromPolicyID);
			// A Guid.Empty result counts as failure, and the dialog then closes without a SAVE
			// result.
			if(newPolicyGUID != Guid.Empty) {
				// Empty policy list cache
				CacheManager.ClearPolicyList();

				// The result is "SAVE:" followed by the Guid in its default hyphenated
				// 36-character form.
				Close("SAVE:" + newPolicyGUID.ToString());
				return;
			}

			Close();
		}
	}
}
