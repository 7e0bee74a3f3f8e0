/*
 * Dialog that creates a new policy for the current user group, either with default settings or by
 * copying an existing policy's settings. BuildPage creates the tab, name box, radio pair and
 * policy drop-down, and adds client script that toggles the drop-down with the radios.
 * OnInitializeDialog selects the tab, fills the drop-down from the cached policy list and selects
 * the default option. Save checks the name and reads the source policy guid when copying. It then
 * asks the server interaction to create the policy, clears the cached policy list and closes with
 * "SAVE:{new guid}".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogCreatePolicy : PellaLor.Common.Web.Controls.ModalDialog, IEnterpriseTextSection, ITextSection
    {
        #region constants

        /// <summary>
        /// Fixed dialog size set by the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 400;

        /// <summary>
        /// Only the configuration tab is added, at index 0. SetTabSelection shows the form only
        /// when index 0 is selected.
        /// </summary>
        private const int TabIDConfiguration = 0;
        private const int TabIDHelp = 1;

        /// <summary>
        /// Shared by both radio buttons so the browser keeps exactly one of them checked.
        /// </summary>
        private const string GROUPNAME_SETTINGCOPYTYPE = "SETTINGCOPYTYPE";

        #endregion

        #region language handling

        private const string TEXT_SECTION = "EnterpriseModalDialogCreatePolicy";

        /// <summary>
        /// Entries are indexed by the TextID constants below.
        /// </summary>
        private static readonly string[] TEXT = {"Create new policy",
                                                 "Name of new policy",
                                                 "Please enter the name of the new policy",
                                                 "Create with default settings",
                                                 "Copy settings from existing policy"};

        private const int TextIDCreateNewPolicy = 0;
        private const int TextIDNameOfNewPolicy = 1;
        private const int TextIDPleaseEnterTheNameOfTheNewPolicy = 2;
        private const int TextIDCreateWithDefaultSettings = 3;
        private const int TextIDCopySettingsFromExistingPolicy = 4;

        /// <summary>
        /// Looks the text up by language, section and index, passing the matching array entry as
        /// the last argument. An index outside 0 to 4 throws IndexOutOfRangeException from the
        /// array access before any lookup.
        /// </summary>
        private string GetText(int textID)
        {
            return PellaLor.Common.Resources.Text.TextResource.GetText(base.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        #endregion

        #region private variables

        private PellaLor.Common.Web.Controls.ExTextBox _txtPolicyName;
        
        private PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;

        private PellaLor.Common.Web.Controls.ExImageButton _btnSaveChanges;
        private PellaLor.Common.Web.Controls.ExImageButton _btnCancel;

        /// <summary>
        /// Hidden until SetErrorMessage fills and shows it.
        /// </summary>
        private System.Web.UI.LiteralControl _lblErrorMessage;

        private System.Web.UI.WebControls.RadioButton _rdbCreateWithDefaultSettings;
        private System.Web.UI.WebControls.RadioButton _rdbCopySettingsFromPolicy;
        private PellaLor.Common.Web.Controls.SortableDropDownList _ddlPolicyList;
        #endregion

        #region protected parameters

        /// <summary>
        /// Holds the whole form; SetTabSelection toggles its visibility.
        /// </summary>
        private System.Web.UI.Control _plcConfiguration;

        #endregion

        #region constructor and private parameters

        public ModalDialogCreatePolicy()
        {
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region page building

        /// <summary>
        /// Builds controls only; selection and policy list are filled separately in
        /// OnInitializeDialog.
        /// </summary>
        protected override void BuildPage()
        {
            /* initialize controls */
            base.Title = GetText(TextIDCreateNewPolicy);

            _lblErrorMessage = new LiteralControl(string.Empty);
            _lblErrorMessage.Visible = false;

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = nameof(_tabCtrl);
            
            // The single tab added here is the one TabIDConfiguration (0) refers to.
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.Configuration));

            _txtPolicyName = new ExTextBox();
            _txtPolicyName.ID = nameof(_txtPolicyName);
            _txtPolicyName.WaterMarkText = GetText(TextIDNameOfNewPolicy);
            _txtPolicyName.Width = Unit.Percentage(100);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = nameof(_btnSaveChanges);
            _btnSaveChanges.Click += this._btnSaveChanges_Click;
            _btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Save);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = nameof(_btnCancel);
            _btnCancel.Click += this._btnCancel_Click;
            _btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);

            _rdbCreateWithDefaultSettings = new RadioButton();
            _rdbCreateWithDefaultSettings.ID = nameof(_rdbCreateWithDefaultSettings);
            _rdbCreateWithDefaultSettings.GroupName = GROUPNAME_SETTINGCOPYTYPE;
            _rdbCreateWithDefaultSettings.Text = GetText(TextIDCreateWithDefaultSettings);

            _rdbCopySettingsFromPolicy = new RadioButton();
            _rdbCopySettingsFromPolicy.ID = nameof(_rdbCopySettingsFromPolicy);
            _rdbCopySettingsFromPolicy.GroupName = GROUPNAME_SETTINGCOPYTYPE;
            _rdbCopySettingsFromPolicy.Text = GetText(TextIDCopySettingsFromExistingPolicy);

            _ddlPolicyList = new SortableDropDownList();
            _ddlPolicyList.ID = nameof(_ddlPolicyList);
            
            /* build the controls */
            _plcConfiguration = new Control();
            _plcConfiguration.ID = nameof(_plcConfiguration);
            _plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" +
                                                              "<tr>" +
                                                              "<td colspan=\"2\" style=\"vertical-align:top;padding-top:15px;\">" + 
                                                                    GetText(TextIDPleaseEnterTheNameOfTheNewPolicy) +
                                                                 ":<br/><br/></td>" +
                                                               "</tr>"));
            _plcConfiguration.Controls.Add(new LiteralControl("<tr>" + 
                                                              "<td style=\"white-space:nowrap;\">" + GetText(TextIDNameOfNewPolicy) + ":" + "&nbsp;</td>" +
                                                              "<td style=\"width:100%;\">"));
            _plcConfiguration.Controls.Add(_txtPolicyName);
            _plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                                                              "</tr>" +
                                                              "<tr>" +
                                                              "<td rowspan=\"4\">&nbsp;</td>" +
                                                              "<td>"));
            _plcConfiguration.Controls.Add(_rdbCreateWithDefaultSettings);
            _plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                                                              "</tr>" +
                                                              "<tr>" +
                                                              "<td>"));
            _plcConfiguration.Controls.Add(_rdbCopySettingsFromPolicy);
            _plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                                                              "</tr>" +
                                                              "<tr>" +
                                                              "<td style=\"padding-left:20px;\">"));
            // Indented further so the list reads as belonging to the copy option above it.
            _plcConfiguration.Controls.Add(_ddlPolicyList);
            _plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                                                              "</tr>" +
                                                              "<tr>" +
                                                              "<td style=\"padding-top:30px;text-align:right;white-space:nowrap;\">"));
            _plcConfiguration.Controls.Add(_btnSaveChanges);
            _plcConfiguration.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
            _plcConfiguration.Controls.Add(_btnCancel);
            _plcConfiguration.Controls.Add(new LiteralControl("</td>" +
                                                              "</tr>" +
                                                              "</table>"));

            this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));
            // Placed before the first row of the outer table; SetErrorMessage gives it a full
            // table row.
            this.Controls.Add(_lblErrorMessage);
            // Uses base.Title, which was set at the start of BuildPage.
            this.Controls.Add(new LiteralControl("<tr>" +
                                                 "<td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + base.Title + "</td>" +
                                                 "</tr>" +
                                                 "<tr>" +
                                                 "<td style=\"padding:8px;\"><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                                                   "<tr>" +
                                                   "<td>"));
            this.Controls.Add(_tabCtrl);
            this.Controls.Add(new LiteralControl("</td>" +
                                                 "</tr>" +
                                                 "<tr>" + 
                                                 "<td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td>" +
                                                 "</tr>" +
                                                 "<tr>" +
                                                 "<td>"));
            this.Controls.Add(_plcConfiguration);
            this.Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));

            /* build javascripts */
            _rdbCreateWithDefaultSettings.Attributes.Add("onclick", "javascript:document.getElementById('" + _ddlPolicyList.ClientID + "').disabled=true;return true;");
            // Both scripts read _ddlPolicyList.ClientID after the list is in the control tree, so
            // the rendered ID matches. Choosing defaults disables the list and choosing copy
            // enables it; returning true lets the radio's own click proceed.
            _rdbCopySettingsFromPolicy.Attributes.Add("onclick", "javascript:document.getElementById('" + _ddlPolicyList.ClientID + "').disabled=false;return true;");
        }

        /// <summary>
        /// Runs the dialog's first-show setup: selecting the tab, filling the drop-down and setting
        /// the default choice.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            /* select configuration tab */
            SetTabSelection(TabIDConfiguration);

            /* build policy list */
            PolicySettingsListEx policies = EnterpriseCacheManager.GetPolicyList(true);
            // The global user group sees every policy. Any other group sees only policies whose
            // UsergroupID equals its own, so group 5 would list only group 5's policies.
            foreach (PolicySettings policySettings in base.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ? policies.Policies : policies.Policies.FindAll(delegate(PolicySettings ps) { return ps.UsergroupID == base.UsergroupID; }))
            {
                // The name is HTML-encoded for display. The value is the policy guid as text,
                // which save parses back into a Guid.
                this._ddlPolicyList.Items.Add(new ListItem(PellaLor.Common.Functions.HtmlEncode(policySettings.Name),
                                                           policySettings.PolicyGuid.ToString()));
            }
            // Items are sorted after all are added.
            this._ddlPolicyList.Sort();

            /* select default configuration */
            _rdbCreateWithDefaultSettings.Checked = true;
            // Matches the default radio selection. The list is disabled in the browser only, so
            // the onclick scripts can re-enable it and its selection is posted back.
            _ddlPolicyList.Attributes["disabled"] = "disabled";
        }

        /// <summary>
        /// The markup is a table row, rendered as the first row of the outer table.
        /// </summary>
        private void SetErrorMessage(string msg) {
            _lblErrorMessage.Text = "<tr><td style=\"color:red;\">" + msg + "</td></tr>";
            _lblErrorMessage.Visible = true;
        }

        /// <summary>
        /// Sets the tab control's selection and shows the form only for the configuration tab.
        /// </summary>
        private void SetTabSelection(int index)
        {
            _tabCtrl.SelectedIndex = index;

            _plcConfiguration.Visible = (index == ModalDialogCreatePolicy.TabIDConfiguration);
        }

        #endregion

        private void _btnCancel_Click(object sender, System.EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// On any error the message is shown and the method returns, so nothing is created.
        /// </summary>
        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            /* check for empty policy name */
            if (_txtPolicyName.IsEmpty) {
                SetErrorMessage(GetText(TextIDPleaseEnterTheNameOfTheNewPolicy));
                return;
            }

            /* get policy guid for configuration that shall be duplicated */
            Guid policyGuidForConfiguration = Guid.Empty;
            // Only the copy option reads the drop-down. A selected value that is not a guid throws
            // FormatException, which is reported before any server call. With defaults chosen, the
            // source guid stays Guid.Empty.
            if (_rdbCopySettingsFromPolicy.Checked)
            {
                try
                {
                    policyGuidForConfiguration = new Guid(_ddlPolicyList.SelectedValue);
                }
                catch (FormatException ex)
                {
                    SetErrorMessage(ex.Message);
                    return;
                }
            }

            /* create new policy */
            Guid policyGuid = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CreateNewPolicy(_txtPolicyName.Text.Trim(),
                                                                                                               base.UsergroupID,
                                                                                                               policyGuidForConfiguration);
            // An empty guid from the server closes the dialog without a result. Otherwise the
            // cached policy list is cleared so the new policy appears, and the dialog closes with
            // "SAVE:" followed by the new guid.
            if (policyGuid != Guid.Empty)
            {
                /* back to main form */
                EnterpriseCacheManager.ClearPolicyList();
                base.Close("SAVE:" + policyGuid.ToString());
            }
            else
            {
                base.Close();
            }
        }
    }
}
