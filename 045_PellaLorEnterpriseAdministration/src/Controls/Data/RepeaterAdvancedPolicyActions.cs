/*
 * Renders one block per policy-action range. Each block has a toggle button and a range
 * description, and the selected range also gets an expanded editor listing its policy actions plus
 * a control for adding more. The repeater's data items are PolicyActionListRangeSettings, and
 * every child control reads its item back from its RepeaterItem naming container while data
 * binding. Which range is expanded is decided by comparing each item's RangeGuid with
 * PolicyActionRangeGuid, which is kept in ViewState along with the language, usergroup, security
 * type and action type. Clicks from nested controls go through private parent methods that raise
 * the public events.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
    /// <summary>
    /// Repeater item to represent a talos ranges.
    /// </summary>
    /// <remarks>
    /// <para>This repeater is intended to be used to set policies. E.g. it is an advanced structure compared
    /// with <see cref="RepeaterCommunicationList">repeater communication list</see>.</para>
    /// </remarks>
    public sealed class RepeaterAdvancedPolicyActions : Repeater
    {
        #region TemplateChoosePolicyRange
        /// <summary>
        /// Template for choosing talos range.
        /// </summary>
        private sealed class TemplateChoosePolicyRange : ITemplate
        {
            /// <summary>
            /// Back-reference used to read the parent's ViewState-backed settings and to route
            /// child clicks to the parent's private handlers; the nested class can reach those
            /// private members.
            /// </summary>
            readonly RepeaterAdvancedPolicyActions _parent;
            public TemplateChoosePolicyRange(RepeaterAdvancedPolicyActions parent)
            {
                _parent = parent;
            }
            /// <summary>
            /// Builds the control tree for one range. Both the collapsed and the expanded view are
            /// always created, and data binding later hides one of them, so the control tree stays
            /// the same shape on every request whichever range is selected.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                // The toggle button shown in both states; its CommandArgument is filled with the
                // range Guid during binding so the click handler can tell which range was pressed.
                ExImageButton _btnMainConfig = new ExImageButton
                {
                    Text = EnterprisePoliciesTextResources.GetText(_parent.LanguageID, 38)
                };
                _btnMainConfig.DataBinding += btnMainPolicyActionRangeConfiguration_DataBinding;
                _btnMainConfig.Click += btnMainPolicyActionRangeConfiguration_Click;

                // Range description for the collapsed view; the expanded view gets its own literal
                // bound by the same handler, because a control instance can sit in only one
                // parent.
                Literal _litRange = new Literal();
                _litRange.DataBinding += litRangeDescription_DataBinding;

                #region collapsed view
                //when collapsed, only show the range and maintenance button (container)
                Control _collapsedView = new Control();
                // Visible only when this item is not the selected range, so it is the complement
                // of the expanded view.
                _collapsedView.DataBinding += pnlCollapsedView_DataBinding;
                _collapsedView.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
                _collapsedView.Controls.Add(_litRange);
                _collapsedView.Controls.Add(new LiteralControl("</td></tr></table>"));
                #endregion
                #region expanded view
                // Nested repeater for the range's actions; its clicks bubble straight to the
                // parent's PolicyActionClicked, which raises OnPolicyActionClicked.
                RepeaterPolicyActions _repPolicyActions = new RepeaterPolicyActions();
                _repPolicyActions.DataBinding += repPolicyActions_DataBinding;
                _repPolicyActions.OnPolicyActionClick += _parent.PolicyActionClicked;

                Literal _litRange2 = new Literal();
                _litRange2.DataBinding += litRangeDescription_DataBinding;

                //ddl to add more policy actions
                EnterpriseAddPolicyActionControl _addPolicyAction = new EnterpriseAddPolicyActionControl();
                // Each instantiated add control subscribes its ClearSelection to the parent's
                // private event, so one ClearAddPolicyActionSelection call resets every row's
                // selection.
                _addPolicyAction.DataBinding += ddlAddPolicyAction_DataBinding;
                _addPolicyAction.Clicked += _parent.AddPolicyActionClicked;
                _parent.OnClearAddPolicyActionSelection += _addPolicyAction.ClearSelection;

                // Second button inside the expanded view; it shares the main button's click
                // handler, so pressing it reports the same range Guid.
                ExImageButton _btnHide = new ExImageButton
                {
                    Text = EnterprisePoliciesTextResources.GetText(_parent.LanguageID, 38)
                };
                _btnHide.DataBinding += btnConfigurePolicyActionRange_DataBinding;
                _btnHide.Click += btnMainPolicyActionRangeConfiguration_Click;

                // Start and end literals wrap the whole block in an outer table; both are shown
                // only for the selected range, so the opening and closing tags always appear
                // together.
                Literal _litGrayboxStart = new Literal();
                _litGrayboxStart.DataBinding += litExpandGrayboxStart_DataBinding;
                Literal _litGrayboxEnd = new Literal();
                _litGrayboxEnd.DataBinding += litExpandGrayboxEnd_DataBinding;

                Control _expandedView = new Control();
                _expandedView.DataBinding += pnlExpandedView_DataBinding;
                _expandedView.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;\"><tr><td><table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
                _expandedView.Controls.Add(_litRange2);
                _expandedView.Controls.Add(new LiteralControl("</td><td valign=\"top\">"));
                _expandedView.Controls.Add(_btnHide);
                _expandedView.Controls.Add(new LiteralControl("</td></tr></table></td></tr><tr><td style=\"padding-top:5px;\">"));
                _expandedView.Controls.Add(_repPolicyActions);
                _expandedView.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding-top:10px;\">"));
                _expandedView.Controls.Add(_addPolicyAction);
                _expandedView.Controls.Add(new LiteralControl("</td></tr></table>"));
                #endregion

                // Order matters: the graybox start must precede and the end follow the inner
                // table, or the emitted HTML nests wrongly.
                container.Controls.Add(_litGrayboxStart);
                container.Controls.Add(new LiteralControl(
                    "<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td valign=\"top\">"));
                container.Controls.Add(_btnMainConfig);
                container.Controls.Add(new LiteralControl("</td><td>"));
                container.Controls.Add(_collapsedView);
                container.Controls.Add(_expandedView);
                container.Controls.Add(new LiteralControl("</td></tr></table>"));
                container.Controls.Add(_litGrayboxEnd);
            }

            void litExpandGrayboxStart_DataBinding(object sender, EventArgs e)
            {
                Literal lit = (Literal)sender;
                RepeaterItem container = (RepeaterItem)lit.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                // Opens a full-width shaded table that frames the selected range;
                // litExpandGrayboxEnd_DataBinding supplies the closing tags.
                lit.Text = "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;background-color:#e0e0e0;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\"><tr><td>";
                lit.Visible = dataItem.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
            }

            void litExpandGrayboxEnd_DataBinding(object sender, EventArgs e)
            {
                Literal lit = (Literal)sender;
                RepeaterItem container = (RepeaterItem)lit.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                lit.Text = "</td></tr></table>";
                lit.Visible = dataItem.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
            }
            /// <summary>
            /// Shared click handler for both toggle buttons; it forwards the range Guid to the
            /// parent, which raises OnPolicyActionRangeConfigureClicked.
            /// </summary>
            void btnMainPolicyActionRangeConfiguration_Click(object sender, EventArgs e)
            {
                ExImageButton _btn = (ExImageButton)sender;
                // The CommandArgument must hold the Guid string written during binding; the Guid
                // constructor throws if it cannot be parsed.
                Guid _policyActionRangeGuid = new Guid(_btn.CommandArgument);
                _parent.PolicyActionRangeClicked(_policyActionRangeGuid);
            }
            /// <summary>
            /// Stores the range Guid on the hide button; the code is the same as
            /// btnMainPolicyActionRangeConfiguration_DataBinding.
            /// </summary>
            static void btnConfigurePolicyActionRange_DataBinding(object sender, EventArgs e)
            {
                ExImageButton _btn = (ExImageButton)sender;
                RepeaterItem container = (RepeaterItem)_btn.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _btn.CommandArgument = dataItem.RangeGuid.ToString();
            }
            /// <summary>
            /// Hands the add control everything it needs from the parent and from this range,
            /// including the current action list and the range Guid that is passed back in the
            /// Clicked event.
            /// </summary>
            void ddlAddPolicyAction_DataBinding(object sender, EventArgs e)
            {
                EnterpriseAddPolicyActionControl _ddl = (EnterpriseAddPolicyActionControl)sender;
                RepeaterItem container = (RepeaterItem)_ddl.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _ddl.LanguageID = _parent.LanguageID;
                _ddl.UsergroupID = _parent.UsergroupID;
                _ddl.SetPolicyActionList(dataItem.PolicyActionSettings);
                _ddl.SecurityType = _parent.SecurityType;
                _ddl.PolicyActionRangeGuid = dataItem.RangeGuid;
            }

            /// <summary>
            /// Writes the range bounds through format text 39 and then appends a second line. With
            /// no mail filter, that line is text 36. With a filter, a plugin admin object is
            /// created only to read its ModuleFullName.
            /// </summary>
            void litRangeDescription_DataBinding(object sender, EventArgs e)
            {
                Literal _lit = (Literal)sender;
                RepeaterItem container = (RepeaterItem)_lit.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _lit.Text = string.Format(
                    EnterprisePoliciesTextResources.GetText(_parent.LanguageID, 39),
                    dataItem.RangeMin,
                    dataItem.RangeMax);

                //get filter
                if (dataItem.MailFilterGuid != Guid.Empty)
                {
                    // Kept outside the try so the finally block can dispose whatever
                    // CreatePluginAdmin produced.
                    BasePluginAdministration _filter = null;
                    // If the installation details or the filter entry cannot be found, nothing is
                    // appended and only the range text remains.
                    InstallationDetails _installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);
                    Guid _filterGuid = dataItem.MailFilterGuid;
                    if (_installationDetails != null)
                    {
                        InstallationDetails.FilterInformation _filterInformation = _installationDetails.GetFilter(_filterGuid);
                        if (_filterInformation != null)
                        {
                            try
                            {
                                string _fileName = _filterInformation.Filename;
                                Type _adminTypeName = _filterInformation.AdminTypeName;

                                // A filter entry without an admin type cannot be loaded, so no
                                // filter line is added.
                                if (_adminTypeName != null)
                                {
                                    // CreatePluginAdmin reports success through its return value;
                                    // only then is the out parameter used.
                                    if (BasePluginAdministration.CreatePluginAdmin(_fileName, _adminTypeName.FullName, null, out _filter))
                                    {
                                        _filter.LanguageID = _parent.LanguageID;
                                        // Appends the filter name using text 40 for inbound
                                        // actions and text 41 otherwise. Because PolicyActionType
                                        // defaults to Outbound, an unset type uses 41.
                                        _lit.Text = _lit.Text + "<br/>" +
                                                    string.Format(
                                                        EnterprisePoliciesTextResources.GetText(
                                                            _parent.LanguageID,
                                                            _parent.PolicyActionType ==
                                                            PolicyAction.PolicyActionTypeEnum.Inbound
                                                                ? 40
                                                                : 41),
                                                        _filter.ModuleFullName);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // Runs after success or after a swallowed exception, so the plugin
                                // admin object is disposed once whether or not the text was
                                // appended.
                                if (_filter != null)
                                {
                                    _filter.Dispose();
                                    _filter = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Branch for a range with an empty MailFilterGuid.
                    _lit.Text = _lit.Text + "<br/>" +
                                EnterprisePoliciesTextResources.GetText(_parent.LanguageID, 36);
                }
            }
            /// <summary>
            /// Configures the nested repeater for this range; only its DataSource is assigned here,
            /// and the nested repeater binds its own items later.
            /// </summary>
            void repPolicyActions_DataBinding(object sender, EventArgs e)
            {
                RepeaterPolicyActions _rep = (RepeaterPolicyActions)sender;
                RepeaterItem container = (RepeaterItem)_rep.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _rep.LanguageID = _parent.LanguageID;
                _rep.PolicyActionType = _parent.PolicyActionType;
                _rep.PolicyActionRangeGuid = dataItem.RangeGuid;
                _rep.DataSource = dataItem.PolicyActionSettings;
            }
            void pnlExpandedView_DataBinding(object sender, EventArgs e)
            {
                Control _panel = (Control)sender;
                RepeaterItem container = (RepeaterItem)_panel.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                // Exactly one of this view and the collapsed view is visible per item; if
                // PolicyActionRangeGuid is Guid.Empty, every range shows collapsed, unless a range
                // itself has an empty Guid.
                _panel.Visible = dataItem.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
            }
            void pnlCollapsedView_DataBinding(object sender, EventArgs e)
            {
                Control _panel = (Control)sender;
                RepeaterItem container = (RepeaterItem)_panel.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _panel.Visible = !dataItem.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
            }
            /// <summary>
            /// Puts the range Guid into the main toggle button so its click can identify the range.
            /// </summary>
            static void btnMainPolicyActionRangeConfiguration_DataBinding(object sender, EventArgs e)
            {
                ExImageButton _btn = (ExImageButton)sender;
                RepeaterItem container = (RepeaterItem)_btn.NamingContainer;
                PolicyActionListRangeSettings dataItem = (PolicyActionListRangeSettings)container.DataItem;

                _btn.CommandArgument = dataItem.RangeGuid.ToString();
            }
        }
        #endregion

        #region delegate
        /// <summary>
        /// Delegate for range configuration clicks.
        /// </summary>
        public delegate void PolicyActionRangeConfigurationClicked(Guid policyActionRangeGuid);
        #endregion
        #region event handling
        /// <summary>
        /// Event for policy action clicked.
        /// </summary>
        public event RepeaterPolicyActions.PolicyActionClick OnPolicyActionClicked;
        /// <summary>
        /// Event for policy action range configuration clicked.
        /// </summary>
        public event PolicyActionRangeConfigurationClicked OnPolicyActionRangeConfigureClicked;
        /// <summary>
        /// Event for add policy action sclick.
        /// </summary>
        public event EnterpriseAddPolicyActionControl.OnAdd OnAddPolicyAction;
        /// <summary>
        /// Event for clicked add button.
        /// </summary>
        event EnterpriseAddPolicyActionControl.OnClearSelection OnClearAddPolicyActionSelection;
        #endregion
        #region PolicyActionRangeGuid
        /// <summary>
        /// The policy aciton range that is currently selected.
        /// </summary>
        /// <remarks>
        /// <para>Is instantiated as unexpanded as a default (e.g. unselected).</para>
        /// </remarks>
        public Guid PolicyActionRangeGuid
        {
            get
            {
                // Stored as a byte array from Guid.ToByteArray and rebuilt with the Guid byte
                // constructor, so the two must stay paired.
                byte[] _val = ViewState["rangeGuid"] as byte[];

                // Nothing stored means no range is selected, so every item renders collapsed.
                if (_val == null) return Guid.Empty;

                return new Guid(_val);
            }
            set
            {
                ViewState["rangeGuid"] = value.ToByteArray();
            }
        }
        #endregion
        #region PolicyActionType
        /// <summary>
        /// The type of policy action e.g. inbound or outbound
        /// </summary>
        public PolicyAction.PolicyActionTypeEnum PolicyActionType
        {
            get
            {
                object _val = ViewState["policyActionType"];

                // Unset defaults to Outbound, which makes the filter line use text 41.
                if (_val == null) return PolicyAction.PolicyActionTypeEnum.Outbound;

                return (PolicyAction.PolicyActionTypeEnum)_val;
            }
            set
            {
                ViewState["policyActionType"] = value;
            }
        }
        #endregion
        #region LanguageID
        /// <summary>
        /// See <see cref="EnterpriseAddPolicyActionControl.LanguageID">EnterpriseAddPolicyActionControl.LanguageID</see>.
        /// </summary>
        public int LanguageID
        {
            // The getter is private, so only this class and its nested template can read the
            // value; 2057 is returned when it was never set.
            private get
            {
                object _val = ViewState["LanguageID"];

                if (_val == null) return 2057;

                return Convert.ToInt32(_val);
            }
            set
            {
                ViewState["LanguageID"] = value;
            }
        }
        #endregion
        #region UsergroupID
        /// <summary>
        /// See <see cref="EnterpriseAddPolicyActionControl.UsergroupID">EnterpriseAddPolicyActionControl.UsergroupID</see>.
        /// </summary>
        public Guid UsergroupID
        {
            private get
            {
                // Same byte-array round trip as PolicyActionRangeGuid; unset gives Guid.Empty.
                byte[] _val = ViewState["UsergroupID"] as byte[];

                if (_val == null) return Guid.Empty;

                return new Guid(_val);
            }
            set
            {
                ViewState["UsergroupID"] = value.ToByteArray();
            }
        }
        #endregion
        #region SecurityType
        /// <summary>
        /// See <see cref="EnterpriseAddPolicyActionControl.SecurityType">EnterpriseAddPolicyActionControl.SecurityType</see>.
        /// </summary>
        public SecurityTypeEnum SecurityType
        {
            private get
            {
                object _val = ViewState["SecurityType"];

                // Unset defaults to UserAccount before being handed to each add control.
                if (_val == null) return SecurityTypeEnum.UserAccount;

                return (SecurityTypeEnum)_val;
            }
            set
            {
                ViewState["SecurityType"] = value;
            }
        }
        #endregion
        /// <summary>
        /// See <see cref="EnterpriseAddPolicyActionControl.ClearSelection">EnterpriseAddPolicyActionControl.ClearSelection</see>.
        /// </summary>
        public void ClearAddPolicyActionSelection()
        {
            // Does nothing when no rows have been instantiated, because then nothing has
            // subscribed.
            if (OnClearAddPolicyActionSelection != null)
            {
                OnClearAddPolicyActionSelection();
            }
        }
        #region OnInit
        /// <summary>
        /// See <see cref="Control.OnInit">Control.OnInit</see>.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The template is assigned before base.OnInit, so it is in place before the repeater
            // creates any items.
            InitializeComponent();

            base.OnInit(e);
        }
        #endregion
        #region InitializeComponent
        /// <summary>
        /// Create the templates.
        /// </summary>
        private void InitializeComponent()
        {
            CreateTemplate();
        }
        #endregion

        private void CreateTemplate()
        {
            ItemTemplate = new TemplateChoosePolicyRange(this);
        }

        #region AddPolicyActionClicked
        /// <summary>
        /// Hook for add policy action button.
        /// </summary>
        /// <param name="policyActionRangeGuid">The policy action range the action was clicked for.</param>
        /// <param name="policyActionGuid">The policy action that was clicked.</param>
        private void AddPolicyActionClicked(Guid policyActionRangeGuid, Guid policyActionGuid)
        {
            // The private event handlers are null-checked so a click with no page subscriber is
            // ignored.
            if (OnAddPolicyAction != null)
            {
                OnAddPolicyAction(policyActionRangeGuid, policyActionGuid);
            }
        } 
        #endregion
        #region PolicyActionClicked
        /// <summary>
        /// Hook for policy action clicks.
        /// </summary>
        /// <param name="policyActionRangeGuid">The policy action range the policy action is set for.</param>
        /// <param name="policyActionGuid">The policy action that was clicked.</param>
        private void PolicyActionClicked(Guid policyActionRangeGuid, Guid policyActionGuid)
        {
            if (OnPolicyActionClicked != null)
            {
                OnPolicyActionClicked(policyActionRangeGuid, policyActionGuid);
            }
        } 
        #endregion
        #region PolicyActionRangeClicked
        /// <summary>
        /// Policy action range que clicked.
        /// </summary>
        private void PolicyActionRangeClicked(Guid policyActionRangeGuid)
        {
            // Raised by the toggle buttons; the new PolicyActionRangeGuid is not set here and is
            // left to the subscriber.
            if (OnPolicyActionRangeConfigureClicked != null)
            {
                OnPolicyActionRangeConfigureClicked(policyActionRangeGuid);
            }
        } 
        #endregion
    }
}
