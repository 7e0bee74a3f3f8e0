/*
 * A modal dialog that edits one advanced block-action range of a policy. The range consists of a
 * spam-score window, set with a 0–100 slider and two linked text boxes, plus the mail filter the
 * range applies to. The caller sets the mail direction, the policy GUID, the range GUID and the
 * action type, all of which are held in view state. BuildPage creates the controls, and
 * PolicyActionType must already be set at that point because it chooses a label.
 * OnInitializeDialog fills those controls, so it depends on BuildPage having run. Loading and
 * saving both go through GetPolicyList, which limits policies to the current user group and may
 * reset or auto-select the policy GUID. Save and delete write through the administration factory,
 * clear the cached policy list, and close with COMMAND_UPDATE or COMMAND_DELETE.
 */
using System;
using System.Web.UI;
using System.Globalization;
using System.Collections.Generic;
using PellaLor.Common.Web.Controls;
using System.Web.UI.WebControls;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Data;

using Plg = PellaLor.Common.Plugin.v1;
using PolicySettings = PellaLor.Common.Policy.Settings.PolicySettings;
using AdministrationFactory = PellaLor.Common.Web.Administration.Client.ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// This modal dialog allows email administrator to set a specific configuration for a specific policy.
    /// </summary>
    public sealed class ModalDialogConfigurePolicyActionRange : PellaLor.Common.Web.Controls.ModalDialog
    {
        #region Fields

        /// <summary>
        /// Initial dialog size, applied in the constructor. It can still be changed through Width
        /// and Height afterwards.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;

        private const int DEFAULT_HEIGHT_IN_PIXELS = 400;

        /// <summary>
        /// The command delete.
        /// </summary>
        internal const string COMMAND_DELETE = "delete";

        /// <summary>
        /// The command update.
        /// </summary>
        internal const string COMMAND_UPDATE = "update";

        #endregion

        #region Control members

        /// <summary>
        /// Control.
        /// </summary>
        private TabCtrl _tabCtrl;

        /// <summary>
        /// Control.
        /// </summary>
        private ExRangeSlider _rangeSlider;

        /// <summary>
        /// Control.
        /// </summary>
        private ExImageButton _btnSaveChanges;

        /// <summary>
        /// Control.
        /// </summary>
        private ExImageButton _btnCancel;

        /// <summary>
        /// Control.
        /// </summary>
        private ExImageButton _btnDelete;

        /// <summary>
        /// Control.
        /// </summary>
        private TextBox _txtMinSpamScore;

        /// <summary>
        /// Control.
        /// </summary>
        private TextBox _txtMaxSpamScore;

        /// <summary>
        /// Control.
        /// </summary>
        private Control _plcConfiguration;

        /// <summary>
        /// Control.
        /// </summary>
        private DropDownList _ddlMailFilter;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ModalDialogConfigurePolicyActionRange()
        {
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region Public properties

        #region MailDirection

        /// <summary>
        /// Gets or sets the mail direction.
        /// </summary>
        /// <value>The mail direction.</value>
        public Plg.MailDirectionEnum MailDirection
        {
            get
            {
                // Never set means Inbound.
                object o = ViewState["MailDirection"];
                return o == null ? Plg.MailDirectionEnum.Inbound : (Plg.MailDirectionEnum)o;
            }
            set
            {
                ViewState["MailDirection"] = value;
            }
        }

        #endregion

        #region CurrentPolicyGUID

        /// <summary>
        /// Gets or sets the current policy GUID.
        /// </summary>
        /// <value>The current policy GUID.</value>
        public Guid CurrentPolicyGUID
        {
            get
            {
                // A Guid is stored as its 16-byte array. A missing entry reads as Guid.Empty,
                // which the rest of the dialog treats as "no policy chosen".
                byte[] b = ViewState["CurrentPolicyGuid"] as byte[];
                
                if (b == null)
                {
                    return Guid.Empty;
                }
                
                return new Guid(b);
            }
            set
            {
                ViewState["CurrentPolicyGuid"] = value.ToByteArray();
            }
        }
        #endregion

        #region CurrentPolicyActionRangeGuid

        /// <summary>
        /// Gets or sets the current policy action range GUID.
        /// </summary>
        /// <value>The current policy action range GUID.</value>
        public Guid CurrentPolicyActionRangeGuid
        {
            get
            {
                // Stored the same way as CurrentPolicyGUID. A missing entry reads as Guid.Empty.
                byte[] b = ViewState["CurrentPolicyActionRangeGuid"] as byte[];

                if (b == null)
                {
                    return Guid.Empty;
                }

                return new Guid(b);
            }
            set
            {
                ViewState["CurrentPolicyActionRangeGuid"] = value.ToByteArray();
            }
        }

        #endregion

        #region PolicyActionType

        /// <summary>
        /// Gets or sets the type of the policy action.
        /// </summary>
        /// <value>The type of the policy action.</value>
        public PolicyAction.PolicyActionTypeEnum PolicyActionType
        {
            get
            {
                object o = ViewState["PolicyActionType"];
                // Defaults to ListPolicy. BuildPage uses this value to choose label 34 for list
                // policies and label 35 for any other type.
                return o == null ? PolicyAction.PolicyActionTypeEnum.ListPolicy : (PolicyAction.PolicyActionTypeEnum)o;
            }

            set
            {
                ViewState["PolicyActionType"] = value;
            }
        }

        #endregion

        #endregion

        #region Private methods

        #region GetPolicyList

        /// <summary>
        /// Loads installation details and the policy list from the cache and returns the policies
        /// visible to this user group. As a side effect it validates, and possibly sets,
        /// CurrentPolicyGUID, so callers must read that property only after this call.
        /// </summary>
        private void GetPolicyList(out InstallationDetails insDetails, out PolicySettingsListEx list, out List<PolicySettings> policyList)
        {
            insDetails = EnterpriseCacheManager.GetInstallationDetails(true);
            list = EnterpriseCacheManager.GetPolicyList(true);

            // For a specific user group, only that group's policies are kept. For the global
            // group, every policy that does not belong to the global group is kept. Example:
            // UsergroupID = global returns the policies of all other groups.
            policyList = list.Policies.FindAll(
                    delegate(PolicySettings ps)
                    {
                        return UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID
                               ? ps.UsergroupID == UsergroupID
                               : ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID;
                    });

            // A stored policy GUID that is not in the filtered list is cleared, so a GUID from
            // another group or a policy that no longer exists is not used.
            if (CurrentPolicyGUID != Guid.Empty)
            {
                if (policyList.FindIndex(delegate(PolicySettings ps) { return ps.PolicyGuid == CurrentPolicyGUID; }) == -1)
                {
                    CurrentPolicyGUID = Guid.Empty;
                }
            }

            // With exactly one candidate and no current choice, that policy is picked
            // automatically. With zero or several candidates the GUID stays empty, and the later
            // GetPolicy lookup receives Guid.Empty.
            if (policyList.Count == 1 && CurrentPolicyGUID == Guid.Empty)
            {
                CurrentPolicyGUID = policyList[0].PolicyGuid;
            }
        }

        #endregion

        #region GetFilterName

        /// <summary>
        /// Resolves a mail filter's display name by loading its administration plugin. It returns
        /// an empty string when installation details are missing, no filter with that GUID exists
        /// for the current MailDirection, the filter has no admin type, plugin creation fails, or
        /// any exception is thrown, including from the cast. Callers skip filters whose name comes
        /// back empty.
        /// </summary>
        private string GetFilterName(Guid mailFilterGuid)
        {
            BasePluginAdministration admin = null;
            InstallationDetails insDetails = EnterpriseCacheManager.GetInstallationDetails(true);

            if (insDetails != null)
            {
                // Only the filters registered for the dialog's current MailDirection are searched.
                InstallationDetails.FilterInformation fi = insDetails.GetFilters(MailDirection).Find(delegate(Plg.Client.Filter.MailFilterInformationProviderBase fi1) { return mailFilterGuid.Equals(fi1.FilterGuid); });

                if (fi != null)
                {
                    try
                    {
                        string filename = fi.Filename;
                        Type adminType = fi.AdminTypeName;
                        
                        if (adminType != null)
                        {
                            if (BasePluginAdministration.CreatePluginAdmin(filename, adminType.FullName, null, out admin))
                            {
                                admin.LanguageID = LanguageID;

                                Plg.Client.Filter.MailFilterLicenseTypeRequiredEnum licenseType = ((Plg.Client.Web.Controls.MailFilterAdministration)admin).LicenseTypeRequired;

                                // The finally block still runs after this return, so the plugin
                                // admin is disposed even on success.
                                return admin.ModuleFullName;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // The plugin admin is released on every path where it was created,
                        // including when an exception was swallowed.
                        if (admin != null)
                        {
                            admin.Dispose();
                            admin = null;
                        }
                    }
                }
            }

            return string.Empty;
        }

        #endregion

        #endregion

        #region Overwritten events

        #region OnInitializeDialog

        /// <summary>
        /// Loads the range identified by the view-state GUIDs into the slider, text boxes and
        /// filter drop-down. When either the policy or the range cannot be found, it falls back to
        /// a 0–100 window.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            PolicyActionListRangeSettings actionList = null;
            InstallationDetails insDetails;
            PolicySettingsListEx list;
            List<PolicySettings> policyList;

            GetPolicyList(out insDetails, out list, out policyList);

            if (insDetails != null && list != null && policyList != null)
            {
                // The lookup runs against the full list, but with the CurrentPolicyGUID that
                // GetPolicyList may just have cleared or auto-selected.
                PolicySettings policy = list.GetPolicy(CurrentPolicyGUID);

                if (policy != null)
                {
                    // Finds the range with CurrentPolicyActionRangeGuid among this policy's
                    // advanced block-action ranges for the mail direction. The result is null when
                    // no such range exists.
                    actionList = PolicyActionListRangeSettings.GetPolicyActionRangeList(policy.GetAdvancedBlockActionRangeSettings(MailDirection),
                                                                                        CurrentPolicyActionRangeGuid);

                    if (actionList != null)
                    {
                        // The slider takes integers. The text boxes use the invariant culture, so
                        // their text does not depend on the page culture.
                        _rangeSlider.ValueOne = Convert.ToInt32(actionList.RangeMin);
                        _rangeSlider.ValueTwo = Convert.ToInt32(actionList.RangeMax);

                        _txtMinSpamScore.Text = actionList.RangeMin.ToString(CultureInfo.InvariantCulture);
                        _txtMaxSpamScore.Text = actionList.RangeMax.ToString(CultureInfo.InvariantCulture);

                        bool found = false;
                        // The drop-down offers only the filters configured on this policy for the
                        // current direction whose names resolve. Each item's value is the filter
                        // GUID as a string, which the save handler parses back.
                        foreach (PolicyMailFilterSettings mf in policy.GetMailFilterSettings(MailDirection))
                        {
                            string filterName = GetFilterName(mf.MailFilterGuid);
                            if (!string.IsNullOrEmpty(filterName))
                            {
                                ListItem li = new ListItem(filterName, mf.MailFilterGuid.ToString());

                                if (mf.MailFilterGuid == actionList.MailFilterGuid)
                                {
                                    li.Selected = true;
                                    found = true;
                                }

                                _ddlMailFilter.Items.Add(li);
                            }
                        }

                        // The empty-GUID entry is inserted at the top after the loop. An item
                        // already marked Selected in the loop keeps its selection.
                        _ddlMailFilter.Items.Insert(0, new ListItem(Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 36), Guid.Empty.ToString()));

                        // The first entry is selected when the range's filter is not among the
                        // listed ones. This happens, for example, when the range stores Guid.Empty
                        // or when its filter's name failed to resolve.
                        if (!found)
                        {
                            _ddlMailFilter.SelectedIndex = 0;
                        }
                    }
                }
            }

            // The fallback applies when no policy or no range was found. In that case the
            // drop-down is left without any items.
            if (actionList == null)
            {
                _rangeSlider.ValueOne = Convert.ToInt32(0);
                _rangeSlider.ValueTwo = Convert.ToInt32(100);

                _txtMinSpamScore.Text = 0.ToString(CultureInfo.InvariantCulture);
                _txtMaxSpamScore.Text = 100.ToString(CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region BuildPage

        protected override void BuildPage()
        {
            // The title is computed here and also embedded in the header row below.
            Title = Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 38);

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            // The tab strip has a single Configuration tab and no click handler. It serves as a
            // header above the configuration table.
            _tabCtrl.AddTab(Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.Configuration));

            this._btnSaveChanges = new ExImageButton();
            this._btnSaveChanges.ID = "_btnSaveChanges";
            this._btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Save);
            this._btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);

            this._btnCancel = new ExImageButton();
            this._btnCancel.ID = "_btnCancel";
            this._btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel);
            this._btnCancel.Click += new EventHandler(this._btnCancel_Click);

            this._btnDelete = new ExImageButton();
            this._btnDelete.ID = "_btnDelete";
            this._btnDelete.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Delete);
            this._btnDelete.Click += new EventHandler(this._btnDelete_Click);

            this._txtMinSpamScore = new TextBox();
            this._txtMinSpamScore.ID = "_txtMinSpamScore";

            this._txtMaxSpamScore = new TextBox();
            this._txtMaxSpamScore.ID = "_txtMaxSpamScore";

            // The slider runs from 0 to 100 in steps of 5 and is linked to both text boxes.
            // Sliding updates the boxes, and editing a box moves the slider. The save handler
            // reads only the slider values.
            this._rangeSlider = new ExRangeSlider();
            this._rangeSlider.ID = "_rangeSlider";
            this._rangeSlider.Min = Convert.ToInt32(0);
            this._rangeSlider.Max = Convert.ToInt32(100);
            this._rangeSlider.UpdateFirstTextBoxOnSlideControl = this._txtMinSpamScore;
            this._rangeSlider.UpdateSecondTextBoxOnSlideControl = this._txtMaxSpamScore;
            this._rangeSlider.Width = Unit.Percentage(100);
            this._rangeSlider.Step = 5;
            this._rangeSlider.UpdateSliderOnTextboxUpdate = true;

            this._ddlMailFilter = new DropDownList();
            this._ddlMailFilter.ID = "_ddlMailFilter";

            // A plain Control groups the configuration table and its inputs so they can be added
            // to the page as one unit.
            this._plcConfiguration = new Control();
            this._plcConfiguration.ID = "_plcConfiguration";
            this._plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" +
                                                                   "<tr><td colspan=\"2\" style=\"vertical-alignment:top;padding-top:15px;\">" + Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 32) + "</td></tr>" +
                                                                   "<tr><td colspan=\"2\">" + Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 29) + ":<br/><br/>"));
            this._plcConfiguration.Controls.Add(this._rangeSlider);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" +
                                                                   "<tr><td style=\"white-space:nowrap;\">" + Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 30) + ":</td><td style=\"width:99%;\">"));
            this._plcConfiguration.Controls.Add(this._txtMinSpamScore);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr>" +
                                                                    "<tr><td style=\"white-space:nowrap;\">" + Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, 31) + ":</td><td style=\"width:99%;\">"));
            this._plcConfiguration.Controls.Add(this._txtMaxSpamScore);
            // The label above the filter drop-down depends on PolicyActionType, so that property
            // must be set before this method runs.
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">" + Resources.Text.EnterprisePoliciesTextResources.GetText(LanguageID, PolicyActionType == PolicyAction.PolicyActionTypeEnum.ListPolicy ? 34 : 35) + ":</td></tr>"));
            this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td>&nbsp;</td><td>"));
            this._plcConfiguration.Controls.Add(this._ddlMailFilter);
            this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));

            this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));
            this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>" +
                                                 "<tr><td style=\"padding:8px;\"><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                                                 "<tr><td>"));
            this.Controls.Add(_tabCtrl);
            this.Controls.Add(new LiteralControl("</td></tr>" +
                                                 "<tr><td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>" +
                                                 "<tr><td>"));
            this.Controls.Add(_plcConfiguration);
            this.Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));

            // Delete goes in the left bottom cell. Save and Cancel go in the right cell, separated
            // by a non-breaking space.
            this.LeftBottomCell.Controls.Add(_btnDelete);
            this.RightBottomCell.Controls.Add(_btnSaveChanges);
            this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(_btnCancel);
        }

        #endregion

        #endregion

        #region Event Handlers

        #region _btnDelete_Click

        private void _btnDelete_Click(object sender, EventArgs e)
        {
            // The server receives the policy GUID, range GUID, action type and direction that
            // identify the range to remove.
            AdministrationFactory.Current.DeleteAdvancedPolicyActionRange(CurrentPolicyGUID,
                                                                          CurrentPolicyActionRangeGuid,
                                                                          PolicyActionType,
                                                                          MailDirection);

            // Clearing the cache makes later GetPolicyList calls reload the list instead of
            // showing the deleted range.
            EnterpriseCacheManager.ClearPolicyList();
            Close(COMMAND_DELETE);
        }

        #endregion

        #region _btnCancel_Click

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            // Closing without a command tells the opener that nothing changed.
            this.Close();
        }

        #endregion

        #region _btnSaveChanges_Click

        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            InstallationDetails insDetails;
            PolicySettingsListEx list;
            List<PolicySettings> policyList;

            // The policy list is read again on postback. This call may change CurrentPolicyGUID
            // before the lookup below.
            GetPolicyList(out insDetails, out list, out policyList);

            if (insDetails != null && list != null && policyList != null)
            {
                PolicySettings policy = list.GetPolicy(CurrentPolicyGUID);

                if (policy != null)
                {
                    PolicyActionListRangeSettings range = PolicyActionListRangeSettings.GetPolicyActionRangeList(policy.GetAdvancedBlockActionRangeSettings(MailDirection),
                                                                                                                 CurrentPolicyActionRangeGuid);
                    if (range != null)
                    {
                        // The slider integers are converted to unsigned values. Example: slider
                        // positions 25 and 80 store RangeMin 25 and RangeMax 80. The slider's 0
                        // minimum keeps the values non-negative.
                        range.RangeMin = Convert.ToUInt32(_rangeSlider.ValueOne);
                        range.RangeMax = Convert.ToUInt32(_rangeSlider.ValueTwo);
                        // Parses the selected drop-down value. Choosing the first entry stores
                        // Guid.Empty as the range's filter.
                        range.MailFilterGuid = new Guid(_ddlMailFilter.SelectedValue);

                        // The whole modified range object is sent together with the identifiers
                        // that locate it.
                        AdministrationFactory.Current.SetPolicyActionRangeSettings(CurrentPolicyGUID,
                                                                                   CurrentPolicyActionRangeGuid,
                                                                                   PolicyActionType,
                                                                                   range,
                                                                                   MailDirection);

                        // The cache is cleared only after a successful update call, so the next
                        // read reflects the saved values.
                        EnterpriseCacheManager.ClearPolicyList();
                    }
                }
            }

            // COMMAND_UPDATE is returned even when no policy or range was found and nothing was
            // saved.
            Close(COMMAND_UPDATE);
        }

        #endregion

        #endregion
    }
}
