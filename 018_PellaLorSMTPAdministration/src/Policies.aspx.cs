/*
 * Runs the policy administration page. An administrator picks a policy, either from the policy
 * list or by searching for a mailbox, and then edits its mail filters, accept actions, block
 * actions (as a simple list or as advanced ranges) and assigned mailboxes on four tabs. Control
 * events only open modal dialogs or raise the DoDataBind and DoMailboxDataBind flags, and dialog
 * close handlers parse a result string and raise the flags again. OnPreRender then runs BindData
 * and BindMailboxData at most once per request and finally narrows which buttons are enabled. The
 * selected policy is kept across postbacks in ViewState as CurrentPolicyGUID, seeded from the
 * policyGUID query-string parameter, and the simple or advanced block-action mode is kept in
 * ViewState too. Policy, user, usergroup and installation data come from CacheManager, and the
 * write operations here clear its lists so the next bind reloads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP;
using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Controls.Plugin;
using PellaLor.SMTP.Administration.Resources;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.UserDirectory;
using PolicyAction = PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.SMTP.Administration
{
    public class Policies : SMTPBasePage
    {
        /// <summary>
        /// Tab indexes. They must follow the order in which SFPage_Load adds the four tabs, because
        /// ShowConfigurationSection and PolicyActionRepeater_PolicyActionClick compare
        /// _tabPolicy.SelectedIndex against these values.
        /// </summary>
        private const int TabIDFilterSettings = 0;
        private const int TabIDAcceptActions = 1;
        private const int TabIDBlockActions = 2;
        private const int TabIDMailboxes = 3;

        /// <summary>
        /// Query-string key that CurrentPolicyGUID reads only when neither the field nor ViewState
        /// holds a selection. It lets a link open this page with a policy already selected, and its
        /// value must parse as a Guid.
        /// </summary>
        internal const string SENT_POLICY_GUID_PARAMATER_NAME = "policyGUID";

        protected ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;
        protected ContentTitleControl _ctrlContentTitle;
        protected Control _plcUsergroupSelector;
        protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
        protected LiteralControl _lblStaticPolicyHeaderDescription;
        protected RepeaterPolicies _repChoosePolicy;
        protected MailboxSearchControl _ctrlPolicyByMailbox;
        protected Control _plcConfigurePolicy;
        protected Label _lblPolicyName;
        protected TabCtrl _tabPolicy;
        protected PlaceHolder _plcChoosePolicyActionParent;
        //
        protected ModalDialogConfigureFilter _dlgConfigureFilter;
        protected ModalDialogConfigurePolicyAction _dlgConfigurePolicyAction;
        protected ModalDialogConfigureMailbox _dlgConfigureMailbox;
        //
        protected RepeaterFilters _repFilters;
        protected Control _plcAddNewMailFilter;
        protected DropDownList _ddlAddNewMailFilter;
        protected ExImageButton _btnAddNewMailFilter;
        //
        protected RepeaterPolicyActions _repAcceptActions;
        //
        protected Control _plcBlockActions;
        protected RepeaterPolicyActions _repBlockActions;
        protected AddPolicyActionControl _ddlAddNewBlockPolicyAction;
        protected LinkButton _lnkBlockActionPolicyActionAdvancedToggle;
        //
        protected Control _plcAdvancedBlockActions;
        protected RepeaterAdvancedPolicyActions _repAdvancedBlockActions;
        protected Literal _litAdvancedPolicyActionsMissing;
        protected ModalDialogCreatePolicyActionRange _dlgCreatePolicyActionRange;
        protected ModalDialogConfigurePolicyActionRange _dlgConfigurePolicyActionRange;
        protected ExImageButton _btnAddNewBlockPolicyActionRange;
        protected LinkButton _lnkBlockActionPolicyActionSimpleToggle;
        protected Control _plcAddNewAcceptPolicyAction;
        protected AddPolicyActionControl _ddlAddNewAccepPolicyAction;
        //
        protected DataGridMailboxes _dgMailboxes;
        protected DataPager _pagerMailboxes;
        protected MailBoxSelectionBox _msbPager;
        //
        protected ModalDialogCreatePolicy _dlgCreatePolicy;
        protected ModalDialogChangeMultipleUsersPolicy _dlgChangeMultipleUsersPolicy;
        //	
        protected ExImageButton _btnCreateNewPolicy;
        protected ExImageButton _btnChangeMultipleUsersPolicy;
        protected LiteralControl _litCreateNewPolicySelectUsergroupWarning;
        protected ExImageButton _btnConfigurePolicySettings;
        protected ExImageButton _btnDeletePolicy;
        protected ModalDialogConfigurePolicySettings _dlgConfigurePolicySettings;

        private static readonly Guid _pageGUID = new Guid("{C626891C-1D67-406b-9FCC-F934402F7286}");
        /// <summary>
        /// Set by event handlers while postback events are processed and read in OnPreRender, so
        /// several events in one request still lead to a single bind. Neither flag is stored in
        /// ViewState, so both start false on every request.
        /// </summary>
        private bool _doDataBind = false;
        private bool _doMailboxDataBind = false;
        /// <summary>
        /// Per-request cache of the selected policy. Guid.Empty means it is not loaded yet or no
        /// policy is selected. Read and write it only through CurrentPolicyGUID, which also keeps
        /// ViewState in step.
        /// </summary>
        private Guid _currentPolicyGUID = Guid.Empty;
        /// <summary>
        /// CreateChildControls subscribes these to the ClearSelection methods of the accept and
        /// block add-action drop-downs so ShowConfigurationSection can reset them. They stay null
        /// until that subscription runs.
        /// </summary>
        private event AddPolicyActionControl.OnClearSelection ClearAddAcceptPolicyActionSelection;
        private event AddPolicyActionControl.OnClearSelection ClearAddBlockPolicyActionSelection;

        public Policies ()
        {
            this._currentPolicyGUID = Guid.Empty;
        }

        private bool DoDataBind
        {
            get { return this._doDataBind; }
            set { this._doDataBind = value; }
        }

        private bool DoMailboxDataBind
        {
            get { return this._doMailboxDataBind; }
            set { this._doMailboxDataBind = value; }
        }

        protected override int HelpID
        {
            get { return 0; }
        }

        public override Guid PageGUID
        {
            get { return _pageGUID; }
        }

        public override void GetPageInformation (int languageID, out string pageTitle, out string pageDescription)
        {
            // Title text 14 takes one placeholder, filled with a fixed name. Description text 15
            // is used as it stands.
            pageTitle = string.Format (PoliciesTextResource.GetText (this.LanguageID, 14), "PellaLor");
            pageDescription = PoliciesTextResource.GetText (this.LanguageID, 15);
        }

        protected override void GetTextResources (out string textSection, out string[] textList)
        {
            textSection = "SMTPAdministrationPolicies";
            textList = PoliciesTextResource.TEXT;
        }

        protected override PageAccessListEnum PageAccessList
        {
            get { return PageAccessListEnum.SecuredAccess; }
        }

        /// <summary>
        /// Resolves the selected policy in up to three steps: the field, then the byte array saved
        /// in ViewState, then the policyGUID query-string value. A query value that does not parse
        /// leaves the selection empty. The setter writes both the field and ViewState, so a
        /// selection made during one postback survives to the next.
        /// </summary>
        private Guid CurrentPolicyGUID
        {
            get
            {
                if (this._currentPolicyGUID == Guid.Empty)
                {
                    // The setter stores the Guid as a byte array. When that array is present it is
                    // returned at once, without consulting the query string.
                    byte[] guidBytes = this.ViewState ["CurrentPolicyGUID"] as byte[];
                    if (guidBytes != null)
                    {
                        this._currentPolicyGUID = new Guid (guidBytes);
                        return this._currentPolicyGUID;
                    }
                }

                if (this._currentPolicyGUID == Guid.Empty)
                {
                    // Reached only when no selection has been resolved in this request or saved
                    // before. The query value is cached in the field but not written to ViewState
                    // here; only the setter persists it.
                    string guidString = this.Page.Request.QueryString [SENT_POLICY_GUID_PARAMATER_NAME];
                    if (guidString != null)
                    {
                        try
                        {
                            this._currentPolicyGUID = new Guid (guidString);
                        }
                        catch
                        {
                            this.CurrentPolicyGUID = this._currentPolicyGUID = Guid.Empty;
                        }
                    }
                }

                return this._currentPolicyGUID;
            }
            set
            {
                this._currentPolicyGUID = value;
                this.ViewState ["CurrentPolicyGUID"] = this._currentPolicyGUID.ToByteArray ();
            }
        }

        /// <summary>
        /// Runs on every request after the access check. The policy repeater and the content title
        /// are set up each time. Button texts, the mailbox search control, the tabs and the
        /// usergroup selector are set up only on the first request, which also requests a bind and
        /// opens the filter tab.
        /// </summary>
        protected override void SFPage_Load (object sender, EventArgs e)
        {
            if (! this.CheckAccessAllowed ())
            {
                return;
            }

            this._repChoosePolicy.AdministrationState = this.AdministrationAllowed;
            this._repChoosePolicy.UsergroupID = SMTPSecurityManager.GetUserGroupID ();
            this._repChoosePolicy.LanguageID = this.LanguageID;
            this._repChoosePolicy.CurrentPolicyGUID = this.CurrentPolicyGUID;
            this._ctrlContentTitle.Initialize (PoliciesTextResource.GetText (this.LanguageID, 12) + " :: " + PoliciesTextResource.GetText (this.LanguageID, 13), this.HelpID, this.LanguageID);

            if (!this.Page.IsPostBack)
            {
                this._btnDeletePolicy.Text = PoliciesTextResource.GetText (this.LanguageID, 1);
                this._btnCreateNewPolicy.Text = PoliciesTextResource.GetText (this.LanguageID, 0);
                this._btnChangeMultipleUsersPolicy.Text = PoliciesTextResource.GetText (this.LanguageID, 17);
                this._btnConfigurePolicySettings.Text = PoliciesTextResource.GetText (this.LanguageID, 20);

                this._ctrlPolicyByMailbox.UsergroupID = this.UsergroupID;
                this._ctrlPolicyByMailbox.LanguageID = this.LanguageID;
                this._ctrlPolicyByMailbox.Title = PoliciesTextResource.GetText (this.LanguageID, 16);

                // The tabs are added in the order that TabIDFilterSettings through TabIDMailboxes
                // encode, that is indexes 0 to 3.
                this._tabPolicy.AddTab (PoliciesTextResource.GetText (this.LanguageID, 4));
                this._tabPolicy.AddTab (PoliciesTextResource.GetText (this.LanguageID, 5));
                this._tabPolicy.AddTab (PoliciesTextResource.GetText (this.LanguageID, 6));
                this._tabPolicy.AddTab (PoliciesTextResource.GetText (this.LanguageID, 7));

                this._btnAddNewMailFilter.Text = CommonPhrases.GetText (this.LanguageID, 3);
                // Entry 200 holds several texts: index 1 labels the link into the advanced view
                // and index 0 labels the link back to the simple view.
                this._lnkBlockActionPolicyActionAdvancedToggle.Text = CommonPhrases.GetMultipleEntryText (this.LanguageID, 200) [1];
                this._lnkBlockActionPolicyActionSimpleToggle.Text = CommonPhrases.GetMultipleEntryText (this.LanguageID, 200) [0];
                this._btnAddNewBlockPolicyActionRange.Text = PoliciesTextResource.GetText (this.LanguageID, 21);

                this.DoDataBind = true;

                this._tabPolicy.SelectedIndex = TabIDFilterSettings;
                this.ShowConfigurationSection (TabIDFilterSettings);

                // The usergroup selector is shown only to a solution administrator, and only when
                // the cached usergroup list does not hold exactly two entries.
                this._autocompleteUsergroupSelector.Visible = SMTPSecurityManager.IsSolutionAdministrator &&
                                                              CacheManager.GetUsergroups (true).Count != 2;
                this._autocompleteUsergroupSelector.UsergroupID = this.UsergroupID;
                this._autocompleteUsergroupSelector.LanguageID = this.LanguageID;
            }
        }

        /// <summary>
        /// Opens the policy-action dialog in create mode for a blocking action. The choice can come
        /// from the simple block drop-down or, through OnAddPolicyAction, from inside an advanced
        /// range, whose Guid is passed through. An empty action Guid means nothing was chosen and
        /// is ignored. The usergroup comes from the cached policy settings, not from the page.
        /// </summary>
        private void _ddlAddNewBlockPolicyAction_Clicked (Guid policyActionRangeGuid, Guid policyActionGuid)
        {
            if (!this.CheckAccessAllowed ())
            {
                return;
            }

            if (policyActionGuid != Guid.Empty)
            {
                PolicySettings ps = CacheManager.GetPolicyList (true).GetPolicy (this.CurrentPolicyGUID);

                this._dlgConfigurePolicyAction.CreateNew = true;
                this._dlgConfigurePolicyAction.PolicyGUID = this.CurrentPolicyGUID;
                this._dlgConfigurePolicyAction.PolicyActionGUID = policyActionGuid;
                this._dlgConfigurePolicyAction.PolicyActionRangeGuid = policyActionRangeGuid;
                this._dlgConfigurePolicyAction.PolicyActionType = PolicyAction.PolicyActionTypeEnum.Blocking;
                this._dlgConfigurePolicyAction.UsergroupID = ps.UsergroupID;
                this._dlgConfigurePolicyAction.LanguageID = this.LanguageID;
                this._dlgConfigurePolicyAction.SecurityType = this.SecurityType;
                this._dlgConfigurePolicyAction.InitializeDialog = this._dlgConfigurePolicyAction.Visible = true;
            }
        }

        /// <summary>
        /// Works like the block handler, but with Forwarding as the action type, for the accept
        /// tab. The range Guid is whatever the accept drop-down reports, and BindData sets that to
        /// Guid.Empty.
        /// </summary>
        private void _ddlAddNewAccepPolicyAction_Clicked (Guid policyActionRangeGuid, Guid policyActionGuid)
        {
            if (!this.CheckAccessAllowed ())
            {
                return;
            }

            if (policyActionGuid != Guid.Empty)
            {
                PolicySettings ps = CacheManager.GetPolicyList (true).GetPolicy (this.CurrentPolicyGUID);

                this._dlgConfigurePolicyAction.CreateNew = true;
                this._dlgConfigurePolicyAction.PolicyGUID = this.CurrentPolicyGUID;
                this._dlgConfigurePolicyAction.PolicyActionGUID = policyActionGuid;
                this._dlgConfigurePolicyAction.PolicyActionRangeGuid = policyActionRangeGuid;
                this._dlgConfigurePolicyAction.PolicyActionType = PolicyAction.PolicyActionTypeEnum.Forwarding;
                this._dlgConfigurePolicyAction.UsergroupID = ps.UsergroupID;
                this._dlgConfigurePolicyAction.LanguageID = this.LanguageID;
                this._dlgConfigurePolicyAction.SecurityType = this.SecurityType;
                this._dlgConfigurePolicyAction.InitializeDialog = this._dlgConfigurePolicyAction.Visible = true;
            }
        }

        /// <summary>
        /// Wires every control and dialog event to this page's handlers and sets texts that are
        /// needed on every request. The wiring must happen on each request before postback events
        /// fire, or clicks and dialog results would go unhandled. When access is denied, nothing is
        /// wired.
        /// </summary>
        protected override void CreateChildControls ()
        {
            if (!this.CheckAccessAllowed ())
            {
                return;
            }

            // Header text 3 takes three placeholders: a fixed name and two HTML line-break
            // strings.
            this._lblStaticPolicyHeaderDescription.Text = string.Format (PoliciesTextResource.GetText (this.LanguageID, 3), "PellaLor Mail Gateway", "<br/><br/>", "<br/>");

            this._btnCreateNewPolicy.Click += new EventHandler (this._btnCreateNewPolicy_Click);
            this._btnChangeMultipleUsersPolicy.Click += new EventHandler (this._btnChangeMultipleUsersPolicy_Click);

            this._repChoosePolicy.PolicyClick += new EventHandler (this.repChoosePolicy_PolicyClick);
            this._tabPolicy.Click += new TabCtrl.TabCtrlEventHandler (this.tabPolicy_Click);
            this._repFilters.FilterClick += new EventHandler (this.repFilters_FilterClick);
            // The accept, simple block and advanced block repeaters all share this one click
            // handler, which decides the action type from the selected tab.
            this._repAcceptActions.OnPolicyActionClick += new RepeaterPolicyActions.PolicyActionClick(this.PolicyActionRepeater_PolicyActionClick);
            this._repBlockActions.OnPolicyActionClick += new RepeaterPolicyActions.PolicyActionClick(this.PolicyActionRepeater_PolicyActionClick);
            this._dgMailboxes.ConfigureMailboxClick += new EventHandler (this.dgMailboxes_ConfigureMailboxClick);
            this._dlgConfigureMailbox.OnModalDialogClose += new ModalDialogResultEventHandler (this.dlgConfigureMailbox_OnModalDialogClose);
            this._btnAddNewMailFilter.Click += new EventHandler (this._btnAddNewMailFilter_Click);
            this._dlgConfigurePolicyAction.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgConfigurePolicyAction_OnModalDialogClose);
            this._dlgConfigureFilter.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgConfigureFilter_OnModalDialogClose);
            this._dlgCreatePolicy.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgCreatePolicy_OnModalDialogClose);
            this._btnDeletePolicy.Click += new EventHandler (this._btnDeletePolicy_Click);
            this._dlgChangeMultipleUsersPolicy.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgChangeMultipleUsersPolicy_OnModalDialogClose);

            this._pagerMailboxes.PageInfoText = CommonPhrases.GetText (this.LanguageID, 59);
            this._pagerMailboxes.Command += new CommandEventHandler (this.pagerMailboxes_PageChanged);

            this._autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate (this._autocompleteUsergroupSelector_OnSelectionChanged);
            this._ctrlPolicyByMailbox.SearchComplete += new BaseSearchControl.OnSearchComplete (this._ctrlPolicyByMailbox_SearchComplete);

            this._msbPager.LanguageID = this.LanguageID;
            this._msbPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange (this._msbPager_OnMailboxSelectionIndexChange);

            this._btnConfigurePolicySettings.Click += new EventHandler (this._btnConfigurePolicySettings_Click);
            this._dlgConfigurePolicySettings.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgConfigurePolicySettings_OnModalDialogClose);


            this._ddlAddNewAccepPolicyAction.Clicked += new AddPolicyActionControl.OnAdd (this._ddlAddNewAccepPolicyAction_Clicked);
            this._ddlAddNewBlockPolicyAction.Clicked += new AddPolicyActionControl.OnAdd (this._ddlAddNewBlockPolicyAction_Clicked);
            this._lnkBlockActionPolicyActionAdvancedToggle.Click += new EventHandler (this._lnkBlockActionPolicyActionSimpleAdvancedToggle_Click);
            this._lnkBlockActionPolicyActionSimpleToggle.Click += new EventHandler (this._lnkBlockActionPolicyActionSimpleAdvancedToggle_Click);
            this._btnAddNewBlockPolicyActionRange.Click += new EventHandler (this._btnAddNewBlockPolicyActionRange_Click);
            // Lets ShowConfigurationSection reset the add-action drop-downs through these private
            // events instead of calling the controls directly.
            this.ClearAddAcceptPolicyActionSelection += new AddPolicyActionControl.OnClearSelection (this._ddlAddNewAccepPolicyAction.ClearSelection);
            this.ClearAddBlockPolicyActionSelection += new AddPolicyActionControl.OnClearSelection (this._ddlAddNewBlockPolicyAction.ClearSelection);

            this._repAdvancedBlockActions.OnPolicyActionRangeConfigureClicked += new RepeaterAdvancedPolicyActions.PolicyActionRangeConfigurationClicked (this._repAdvancedBlockActions_OnPolicyActionRangeConfigureClicked);
            this._repAdvancedBlockActions.OnPolicyActionClicked += new RepeaterPolicyActions.PolicyActionClick (this.PolicyActionRepeater_PolicyActionClick);
            // An add request from the advanced repeater reuses the block handler, so actions added
            // inside a range are created with the Blocking type.
            this._repAdvancedBlockActions.OnAddPolicyAction += new AddPolicyActionControl.OnAdd (this._ddlAddNewBlockPolicyAction_Clicked);

            this._dlgCreatePolicyActionRange.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgCreatePolicyActionRange_OnModalDialogClose);
            this._dlgConfigurePolicyActionRange.OnModalDialogClose += new ModalDialogResultEventHandler (this._dlgConfigurePolicyActionRange_OnModalDialogClose);

            // Text 28 followed by text 33 in red, separated by HTML breaks. BindData makes it
            // visible only when the policy has no advanced block-action ranges.
            this._litAdvancedPolicyActionsMissing.Text =
                PoliciesTextResource.GetText (this.LanguageID, 28) +
                "<br/><br/>" +
                "<font color=\"red\">" + PoliciesTextResource.GetText (this.LanguageID, 33) + "</font>" +
                "<br/><br/>";

            base.CreateChildControls ();
        }

        /// <summary>
        /// Results are compared as exact strings. "update" only rebinds. "delete" also clears the
        /// range selected in the advanced repeater before rebinding. Any other result leaves the
        /// page as it is.
        /// </summary>
        private void _dlgConfigurePolicyActionRange_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "update")
            {
                this.DoDataBind = true;
            }
            else if (e.Result == "delete")
            {
                this._repAdvancedBlockActions.PolicyActionRangeGuid = Guid.Empty;
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Expects "CMDSAVE", one separator character and then the new range Guid. Substring(7 + 1)
        /// skips the seven letters plus that character, so "CMDSAVE" followed by a colon and a Guid
        /// opens that Guid as the selected range. Null or other results are ignored.
        /// </summary>
        private void _dlgCreatePolicyActionRange_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result != null && e.Result.StartsWith ("CMDSAVE"))
            {
                this._repAdvancedBlockActions.PolicyActionRangeGuid = new Guid (e.Result.Substring (7 + 1));
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// A click on a range that is not the selected one only selects it and rebinds. A click on
        /// the range that is already selected opens its configuration dialog, so a range that is
        /// not selected needs two clicks to be configured.
        /// </summary>
        private void _repAdvancedBlockActions_OnPolicyActionRangeConfigureClicked (Guid policyActionRangeGuid)
        {
            if (this._repAdvancedBlockActions.PolicyActionRangeGuid == policyActionRangeGuid)
            {
                this._dlgConfigurePolicyActionRange.LanguageID = this.LanguageID;
                this._dlgConfigurePolicyActionRange.UsergroupID = this.UsergroupID;
                this._dlgConfigurePolicyActionRange.PolicyActionType = this._repAdvancedBlockActions.PolicyActionType;
                this._dlgConfigurePolicyActionRange.CurrentPolicyGUID = this.CurrentPolicyGUID;
                this._dlgConfigurePolicyActionRange.CurrentPolicyActionRangeGuid = policyActionRangeGuid;
                this._dlgConfigurePolicyActionRange.Visible = true;
                this._dlgConfigurePolicyActionRange.InitializeDialog = true;
            }
            else
            {
                this._repAdvancedBlockActions.PolicyActionRangeGuid = policyActionRangeGuid;
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Opens the create-range dialog for a blocking range on the current policy. Its close
        /// handler then selects the new range.
        /// </summary>
        private void _btnAddNewBlockPolicyActionRange_Click (object sender, EventArgs e)
        {
            this._dlgCreatePolicyActionRange.LanguageID = this.LanguageID;
            this._dlgCreatePolicyActionRange.UsergroupID = this.UsergroupID;
            this._dlgCreatePolicyActionRange.PolicyActionType = PolicyAction.PolicyActionTypeEnum.Blocking;
            this._dlgCreatePolicyActionRange.CurrentPolicyGUID = this.CurrentPolicyGUID;
            this._dlgCreatePolicyActionRange.Visible = true;
            this._dlgCreatePolicyActionRange.InitializeDialog = true;
        }

        /// <summary>
        /// Both toggle links share this handler and are told apart by sender. Entering the advanced
        /// view clears the selected range, so no range is open at first. The chosen mode is stored
        /// for the policy through SMTPAdministrationFactory, and the cached policy list is cleared
        /// so that BindData reads the new UseAdvancedBlockActionList and copies it into ViewState.
        /// </summary>
        private void _lnkBlockActionPolicyActionSimpleAdvancedToggle_Click (object sender, EventArgs e)
        {
            if (sender == this._lnkBlockActionPolicyActionAdvancedToggle)
            {
                this._repAdvancedBlockActions.PolicyActionRangeGuid = Guid.Empty;
                this._plcAdvancedBlockActions.Visible = true;
                this._plcBlockActions.Visible = false;
            }
            else if (sender == this._lnkBlockActionPolicyActionSimpleToggle)
            {
                this._plcAdvancedBlockActions.Visible = false;
                this._plcBlockActions.Visible = true;
            }

            SMTPAdministrationFactory.Current.ToggleAdvancedPolicyAction (this.CurrentPolicyGUID, this._plcAdvancedBlockActions.Visible);
            CacheManager.ClearPolicyList ();
            this.DoDataBind = true;
        }

        /// <summary>
        /// Only the exact result "SAVE" triggers a rebind.
        /// </summary>
        private void _dlgConfigurePolicySettings_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "SAVE")
            {
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Opens the settings dialog for the current policy. SetPageAdministrationState enables the
        /// button only while a policy is selected, and OnPreRender keeps it enabled only while the
        /// filter repeater holds more than one item.
        /// </summary>
        private void _btnConfigurePolicySettings_Click (object sender, EventArgs e)
        {
            this._dlgConfigurePolicySettings.PolicyGUID = this.CurrentPolicyGUID;
            this._dlgConfigurePolicySettings.LanguageID = this.LanguageID;
            this._dlgConfigurePolicySettings.SecurityType = this.SecurityType;
            this._dlgConfigurePolicySettings.UsergroupID = this.UsergroupID;
            this._dlgConfigurePolicySettings.Visible = true;
            this._dlgConfigurePolicySettings.InitializeDialog = true;
        }

        /// <summary>
        /// The page size passed in is not used here, because BindMailboxData reads it back from
        /// _msbPager. The full bind raised here in turn raises the mailbox bind when a policy is
        /// selected.
        /// </summary>
        private void _msbPager_OnMailboxSelectionIndexChange (object sender, int entriesPerPage)
        {
            this.DoDataBind = true;
        }

        /// <summary>
        /// "UPDATEUSERLIST" is the only result that rebinds.
        /// </summary>
        private void _dlgChangeMultipleUsersPolicy_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "UPDATEUSERLIST")
            {
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Opens the dialog that moves several mailboxes to the current policy, with the page's
        /// usergroup and security type.
        /// </summary>
        private void _btnChangeMultipleUsersPolicy_Click (object sender, EventArgs e)
        {
            this._dlgChangeMultipleUsersPolicy.PolicyGUID = this.CurrentPolicyGUID;
            this._dlgChangeMultipleUsersPolicy.LanguageID = this.LanguageID;
            this._dlgChangeMultipleUsersPolicy.SecurityType = this.SecurityType;
            this._dlgChangeMultipleUsersPolicy.UsergroupID = this.UsergroupID;
            this._dlgChangeMultipleUsersPolicy.Visible = true;
            this._dlgChangeMultipleUsersPolicy.InitializeDialog = true;
        }

        /// <summary>
        /// Selects the policy of the first user the mailbox search found, and clears the selection
        /// when nothing was found. During the bind, GetPolicyList clears that policy again if it is
        /// not among the policies visible for the page's usergroup.
        /// </summary>
        private void _ctrlPolicyByMailbox_SearchComplete (object sender, PluginUserList results)
        {
            this.CurrentPolicyGUID = Guid.Empty;
            if (results != null && results != null)
            {
                PluginUserList users = results;
                if (users.Count > 0)
                {
                    this.CurrentPolicyGUID = users [0].PolicyGUID;
                }
            }

            this.DoDataBind = true;
        }

        /// <summary>
        /// Switching usergroup resets the selected policy, every add-action selection and the open
        /// advanced range, and passes the new group to the controls that hold one. If the new group
        /// has exactly one visible policy, GetPolicyList selects it during the following bind.
        /// </summary>
        private void _autocompleteUsergroupSelector_OnSelectionChanged (Guid usergroupID)
        {
            this.CurrentPolicyGUID = Guid.Empty;
            this.UsergroupID = usergroupID;

            this._repAdvancedBlockActions.ClearAddPolicyActionSelection ();
            this._ddlAddNewAccepPolicyAction.ClearSelection ();
            this._ddlAddNewBlockPolicyAction.ClearSelection ();

            this._repAdvancedBlockActions.PolicyActionRangeGuid = Guid.Empty;
            this._repAdvancedBlockActions.UsergroupID = usergroupID;
            this._ctrlPolicyByMailbox.UsergroupID = usergroupID;

            this.DoDataBind = true;
        }

        /// <summary>
        /// Acts only when a policy is selected. After the delete, both the policy and user caches
        /// are cleared so the next bind reloads them. The filter tab is shown, the selection is
        /// emptied and the mailbox search is cleared.
        /// </summary>
        private void _btnDeletePolicy_Click (object sender, EventArgs e)
        {
            if (this.CurrentPolicyGUID != Guid.Empty)
            {
                SMTPAdministrationFactory.Current.DeletePolicy (this.CurrentPolicyGUID, this.UsergroupID);
                CacheManager.ClearPolicyList ();
                CacheManager.ClearUserList ();
                this.ShowConfigurationSection (TabIDFilterSettings);
                this.CurrentPolicyGUID = Guid.Empty;
                this.DoDataBind = true;
                this._ctrlPolicyByMailbox.Clear ();
            }
        }

        /// <summary>
        /// Opens the create-policy dialog for the page's usergroup. Its close handler selects the
        /// new policy.
        /// </summary>
        private void _btnCreateNewPolicy_Click (object sender, EventArgs e)
        {
            this._dlgCreatePolicy.LanguageID = this.LanguageID;
            this._dlgCreatePolicy.UsergroupID = this.UsergroupID;
            this._dlgCreatePolicy.Visible = true;
            this._dlgCreatePolicy.InitializeDialog = true;
        }

        /// <summary>
        /// The result has the form command, colon, value and is split at the first colon. For
        /// "SAVE:" followed by a Guid, that Guid becomes the current policy and the filter tab is
        /// shown. The mailbox search is cleared on every close, whatever the result.
        /// </summary>
        private void _dlgCreatePolicy_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            this._ctrlPolicyByMailbox.Clear ();
            if (e != null && e.Result != null)
            {
                int pos = e.Result.IndexOf (':');
                if (pos != -1)
                {
                    string cmdName = e.Result.Substring (0, pos);
                    string value = e.Result.Substring (pos + 1);

                    if (cmdName == "SAVE")
                    {
                        this.ShowConfigurationSection (TabIDFilterSettings);
                        this.CurrentPolicyGUID = new Guid (value);
                        this.DoDataBind = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any result that starts with DELETE or SAVE before its first colon rebinds. The text
        /// after the colon is not examined.
        /// </summary>
        private void _dlgConfigureFilter_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result != null)
            {
                int pos = e.Result.IndexOf (':');
                if (pos != -1)
                {
                    string cmdName = e.Result.Substring (0, pos);

                    if (cmdName == "DELETE" || cmdName == "SAVE")
                    {
                        this.DoDataBind = true;
                    }
                }
            }
        }

        private void _dlgConfigurePolicyAction_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (e != null && e.Result != null)
            {
                int pos = e.Result.IndexOf (':');
                if (pos != -1)
                {
                    string cmdName = e.Result.Substring (0, pos);

                    if (cmdName == "DELETE" || cmdName == "SAVE")
                    {
                        this.DoDataBind = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects the empty-valued prompt or placeholder item that BindData puts at the top of the
        /// list, and requires the current policy to exist in the cached list. The filter dialog
        /// then opens in create mode for the chosen filter module and the policy's own usergroup.
        /// </summary>
        private void _btnAddNewMailFilter_Click (object sender, EventArgs e)
        {
            if (this.CheckAccessAllowed ())
            {
                ExImageButton btn = sender as ExImageButton;
                if (btn != null)
                {
                    string filterModuleGUID = this._ddlAddNewMailFilter.SelectedValue;
                    PolicySettings ps = CacheManager.GetPolicyList(true).GetPolicy (this.CurrentPolicyGUID);

                    if (ps != null && !string.IsNullOrEmpty (filterModuleGUID))
                    {
                        this._dlgConfigureFilter.CreateNew = true;
                        this._dlgConfigureFilter.PolicyGUID = this.CurrentPolicyGUID;
                        this._dlgConfigureFilter.FilterModuleGUID = new Guid (filterModuleGUID);
                        this._dlgConfigureFilter.UsergroupID = ps.UsergroupID;
                        this._dlgConfigureFilter.LanguageID = this.LanguageID;
                        this._dlgConfigureFilter.SecurityType = this.SecurityType;
                        this._dlgConfigureFilter.InitializeDialog = this._dlgConfigureFilter.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// "SAVE:" with a user Guid: if that is the signed-in user and their security type differs
        /// from the one in the current ticket, the authentication ticket cookie is rewritten and
        /// the access check repeated, so this request uses the new rights; afterwards only the
        /// mailbox grid is rebound. "DELETE:" of the signed-in user logs them out, while deleting
        /// any other mailbox triggers the full bind.
        /// </summary>
        private void dlgConfigureMailbox_OnModalDialogClose (object sender, ModalDialogResultEventArgs e)
        {
            if (this.CheckAccessAllowed () && e != null && e.Result != null)
            {
                int pos = e.Result.IndexOf (':');
                if (pos != -1)
                {
                    string cmdName = e.Result.Substring (0, pos);
                    string value = e.Result.Substring (pos + 1);

                    if (cmdName == "SAVE")
                    {
                        Guid uniqueUserID = new Guid (value);

                        if (uniqueUserID.Equals (SMTPSecurityManager.GetUserUniqueID ()))
                        {
                            ISMTPUser user = CacheManager.GetUserList (true).GetUser (uniqueUserID) as ISMTPUser;
                            if (user.SecurityType != SMTPSecurityManager.GetUserSecurityType ())
                            {
                                SMTPSecurityManager.WriteAuthenticationTicketCookie (user.UniqueID, user.SecurityType, user.UsergroupID, user.LanguageID, user.Username);
                                this.CheckAccessAllowed ();
                            }
                        }

                        this.DoMailboxDataBind = true;
                    }
                    else if (cmdName == "DELETE")
                    {
                        Guid uniqueUserID = new Guid (value);

                        if (uniqueUserID.Equals (SMTPSecurityManager.GetUserUniqueID ()))
                        {
                            SMTPSecurityManager.Logout ();
                        }
                        else
                        {
                            this.DoDataBind = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pager indexes start at 1 and the grid's CurrentPageIndex starts at 0. A CommandArgument
        /// of 3 shows grid page 2, while the pager keeps 3 as its current index.
        /// </summary>
        private void pagerMailboxes_PageChanged (object sender, CommandEventArgs e)
        {
            int index = Convert.ToInt32 (e.CommandArgument);

            this._dgMailboxes.CurrentPageIndex = index - 1;
            this._pagerMailboxes.CurrentIndex = index;

            this.DoDataBind = true;
        }

        /// <summary>
        /// Opens the filter dialog for an existing filter whose module Guid is the button's
        /// CommandArgument. The usergroup here comes from the signed-in user, not from the policy.
        /// </summary>
        private void repFilters_FilterClick (object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                this._dlgConfigureFilter.CreateNew = false;
                this._dlgConfigureFilter.PolicyGUID = this.CurrentPolicyGUID;
                this._dlgConfigureFilter.FilterModuleGUID = new Guid (btn.CommandArgument);
                this._dlgConfigureFilter.UsergroupID = SMTPSecurityManager.GetUserGroupID ();
                this._dlgConfigureFilter.LanguageID = this.LanguageID;
                this._dlgConfigureFilter.SecurityType = this.SecurityType;
                this._dlgConfigureFilter.InitializeDialog = true;
                this._dlgConfigureFilter.Visible = true;
            }
        }

        private void tabPolicy_Click (object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.ShowConfigurationSection (this._tabPolicy.SelectedIndex);
        }

        /// <summary>
        /// Shows only the controls of the given tab: filters on 0, accept actions on 1, block
        /// actions on 2 in simple or advanced form according to UseAdvancedBlockActionList, and the
        /// mailbox grid, pager and change-users button on 3. Each add control that becomes visible
        /// is reset to its first or empty selection. Nothing changes when access is denied.
        /// </summary>
        private void ShowConfigurationSection (int section)
        {
            if (this.CheckAccessAllowed ())
            {
                this._tabPolicy.SelectedIndex = section;

                this._plcAddNewMailFilter.Visible = this._repFilters.Visible = (section == TabIDFilterSettings);
                this._plcAddNewAcceptPolicyAction.Visible = this._repAcceptActions.Visible = (section == TabIDAcceptActions);

                this._pagerMailboxes.Visible = this._dgMailboxes.Visible = this._msbPager.Visible = (section == TabIDMailboxes);

                if (section == TabIDBlockActions)
                {
                    this._plcAdvancedBlockActions.Visible = this.UseAdvancedBlockActionList;
                    this._plcBlockActions.Visible = ! this.UseAdvancedBlockActionList;
                }
                else
                {
                    this._plcAdvancedBlockActions.Visible = false;
                    this._plcBlockActions.Visible = false;
                }

                this._btnChangeMultipleUsersPolicy.Visible = (section == TabIDMailboxes);


                if (this._plcAddNewMailFilter.Visible)
                {
                    // Index 0 is the prompt or placeholder item that BindData adds.
                    this._ddlAddNewMailFilter.SelectedIndex = 0;
                }
                // These events are null until CreateChildControls subscribes them, hence the null
                // checks.
                if (this._plcAddNewAcceptPolicyAction.Visible && this.ClearAddAcceptPolicyActionSelection != null)
                {
                    this.ClearAddAcceptPolicyActionSelection ();
                }
                if (this._plcBlockActions.Visible && this.ClearAddBlockPolicyActionSelection != null)
                {
                    this.ClearAddBlockPolicyActionSelection ();
                }
                if (this._plcAdvancedBlockActions.Visible)
                {
                    this._repAdvancedBlockActions.ClearAddPolicyActionSelection ();
                }
            }
        }

        protected override void SetPageAdministrationState (bool adminAllowed)
        {
            // the access check alone: CheckAccessAllowed sets the administration state again, which called this anew
            if (this.CheckAccessAllowedInternal ())
            {
                // Create depends on admin rights alone. Delete, settings and change-users also
                // need a selected policy, and in this method delete is enabled only for a cached
                // policy that is not the default one.
                this._btnCreateNewPolicy.Enabled = adminAllowed;

                if (this.CurrentPolicyGUID != Guid.Empty)
                {
                    if (this._btnDeletePolicy != null)
                    {
                        PolicySettings ps = CacheManager.GetPolicyList(true).GetPolicy (this.CurrentPolicyGUID);
                        this._btnDeletePolicy.Enabled = adminAllowed && ps != null && !ps.IsDefault;
                    }

                    this._btnConfigurePolicySettings.Enabled = adminAllowed;
                    this._btnChangeMultipleUsersPolicy.Enabled = adminAllowed;
                }
                else
                {
                    this._btnDeletePolicy.Enabled = false;
                    this._btnConfigurePolicySettings.Enabled = false;
                    this._btnChangeMultipleUsersPolicy.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Stored in ViewState under UABAL. It reads false until BindData or GetPolicyList copies
        /// the selected policy's flag into it.
        /// </summary>
        private bool UseAdvancedBlockActionList
        {
            get
            {
                object o = this.ViewState ["UABAL"];
                if (o == null)
                {
                    return false;
                }
                else
                {
                    return Convert.ToBoolean (o);
                }
            }
            set
            {
                this.ViewState ["UABAL"] = value;
            }
        }

        /// <summary>
        /// Loads installation details and the cached policy list. policyList receives the policies
        /// this page may show: in the global usergroup, every policy belonging to another group;
        /// otherwise only the page usergroup's policies. A selected policy missing from that list
        /// is cleared. If exactly one policy remains and none is selected, it is selected, its
        /// advanced flag is copied and the tab controls are refreshed. When access is denied, all
        /// three outputs are null.
        /// </summary>
        private void GetPolicyList (out InstallationDetailsEx insDetails, out PolicySettingsListEx list, out List<PolicySettings> policyList)
        {
            if (this.CheckAccessAllowed ())
            {
                insDetails = CacheManager.GetInstallationDetails (true);
                list = CacheManager.GetPolicyList (true);
                policyList = list.Policies.FindAll (delegate (PolicySettings ps)
                {
                    if (this.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        return ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID;
                    }
                    else
                    {
                        return ps.UsergroupID == this.UsergroupID;
                    }
                });

                if (this.CurrentPolicyGUID != Guid.Empty)
                {
                    if (policyList.FindIndex (delegate (PolicySettings ps) { return ps.PolicyGuid == this.CurrentPolicyGUID; }) == - 1)
                    {
                        this.CurrentPolicyGUID = Guid.Empty;
                    }
                }

                if (policyList.Count == 1 && this.CurrentPolicyGUID == Guid.Empty)
                {
                    this.CurrentPolicyGUID = policyList [0].PolicyGuid;
                    this.UseAdvancedBlockActionList = policyList [0].UseAdvancedBlockActionList;
                    this.ShowConfigurationSection (this._tabPolicy.SelectedIndex);
                }
            }
            else
            {
                insDetails = null;
                list = null;
                policyList = null;
            }
        }

        /// <summary>
        /// Rebinds the policy list and, when a policy is selected, every tab: filters and the
        /// drop-down of filters that can still be added, accept and block actions, advanced ranges
        /// and the mailbox grid settings. It does not bind the grid itself but raises
        /// DoMailboxDataBind, which OnPreRender checks after this call, so the grid still binds in
        /// the same request. With no policy selected, the configuration area and its buttons are
        /// hidden.
        /// </summary>
        private void BindData ()
        {
            if (this.CheckAccessAllowed ())
            {
                InstallationDetailsEx insDetails;
                PolicySettingsListEx list;
                List<PolicySettings> policyList;
                this.GetPolicyList (out insDetails, out list, out policyList);

                if (this._btnDeletePolicy != null && this.CurrentPolicyGUID != Guid.Empty)
                {
                    // Here delete is enabled when the visible list does not hold exactly one
                    // policy and at least one of its policies is not the default. For example, one
                    // default and one custom policy enable it.
                    this._btnDeletePolicy.Enabled = policyList.Count != 1 && policyList.Find (delegate (PolicySettings ps) { return ! ps.IsDefault; }) != null;
                }

                this._repChoosePolicy.UsergroupID = this.UsergroupID;
                this._repChoosePolicy.LanguageID = this.LanguageID;
                this._repChoosePolicy.AdministrationState = this.AdministrationAllowed;
                this._repChoosePolicy.CurrentPolicyGUID = this.CurrentPolicyGUID;
                this._repChoosePolicy.DataSource = policyList;
                this._repChoosePolicy.DataBind ();

                if (this.CurrentPolicyGUID != Guid.Empty)
                {
                    PolicySettings ps = list.GetPolicy (this.CurrentPolicyGUID);
                    // The default policy shows a common phrase instead of its name. Other policy
                    // names are HTML-encoded.
                    this._lblPolicyName.Text = PoliciesTextResource.GetText(this.LanguageID, PoliciesTextResource.TextIDCurrentPolicy) + " :: " + (ps.IsDefault ? CommonPhrases.GetText(this.LanguageID, 35) : Functions.HtmlEncode (ps.Name));

                    this._plcConfigurePolicy.Visible = this._btnDeletePolicy.Visible = true;
                    this._btnCreateNewPolicy.Enabled = true;
                    this._btnConfigurePolicySettings.Visible = true;

                    // The policy's usergroup supplies PluginsAllowed, which limits the filters
                    // offered below.
                    IUsergroup ug = CacheManager.GetUsergroups (true).GetUsergroup (ps.UsergroupID);

                    // Builds a DataTable.Select expression that excludes filters the policy
                    // already has. With filters A and B it yields
                    // Convert(FilterGUID,'System.String')<>'A' AND
                    // Convert(FilterGUID,'System.String')<>'B'. With no filters the expression
                    // stays empty and Select returns every row.
                    StringBuilder filter = new StringBuilder(256);
                    foreach (PolicyMailFilterSettings pfs in ps.MailFilterSettings)
                    {
                        filter.AppendFormat
                        (
                            "{0}Convert(FilterGUID,'System.String')<>'{1}'",
                            (filter.Length == 0 ? string.Empty : " AND "),                            
                            pfs.MailFilterGuid.ToString()
                        );
                    }

                    this._repFilters.LanguageID = this.LanguageID;
                    // Is64Bit is read from the first row of the installation table, so that row
                    // must exist.
                    this._repFilters.Is64bit = Convert.ToBoolean(insDetails.Installation.Rows[0]["Is64Bit"]);
                    this._repFilters.UsergroupID = this.UsergroupID;
                    this._repFilters.DataSource = ps.MailFilterSettings;
                    this._repFilters.DataBind();

                    this._ddlAddNewMailFilter.Items.Clear();

                    // Candidate filters come back sorted by FilterDefaultOrder, which sets their
                    // order in the drop-down.
                    foreach (DataRow row in CacheManager.GetInstallationDetails(true).Filters.Select(filter.ToString(), "FilterDefaultOrder"))
                    {
                        InstallationDetails.FiltersRow f = (InstallationDetails.FiltersRow)row;
                        // BinarySearch returns a non-negative index only when the Guid is found,
                        // and its answer is reliable only if PluginsAllowed is sorted.
                        if (Array.BinarySearch<Guid>(ug.PluginsAllowed, f.FilterGUID) > -1)
                        {
                            CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> userControl = null;

                            // The administration control is created only to read its display name
                            // in the page language, and it is disposed right after.
                            if (PluginAdministrationHelper.GetFilterAdministration(f.FilterGUID, null, out userControl))
                            {
                                userControl.LanguageID = this.LanguageID;
                                this._ddlAddNewMailFilter.Items.Add(new ListItem(userControl.ModuleFullName, f.FilterGUID.ToString()));
                                userControl.Dispose();
                                userControl = null;
                            }
                        }
                    }

                    // Both branches put an empty-valued item first, which
                    // _btnAddNewMailFilter_Click treats as no choice. With nothing left to add,
                    // the list and its button are disabled; otherwise the button follows
                    // AdministrationAllowed.
                    if (this._ddlAddNewMailFilter.Items.Count == 0)
                    {
                        this._ddlAddNewMailFilter.Items.Add(new ListItem(PoliciesTextResource.GetText(this.LanguageID, PoliciesTextResource.TextIDNoMailFiltersAvailableToAdd), string.Empty));
                        this._btnAddNewMailFilter.Enabled = false;
                        this._ddlAddNewMailFilter.Enabled = false;
                    }
                    else
                    {
                        this._ddlAddNewMailFilter.Items.Insert(0, new ListItem(PoliciesTextResource.GetText(this.LanguageID, PoliciesTextResource.TextIDChooseMailFilterToAdd), string.Empty));
                        this._btnAddNewMailFilter.Enabled = this.AdministrationAllowed;
                        this._ddlAddNewMailFilter.Enabled = true;
                    }

                    // Accept and simple block actions belong to no range, so both repeaters and
                    // drop-downs get Guid.Empty. SetPolicyActionList hands each drop-down the
                    // policy's current action settings.
                    this._repAcceptActions.LanguageID = this.LanguageID;
                    this._repAcceptActions.PolicyActionRangeGuid = Guid.Empty;
                    this._repAcceptActions.PolicyActionType = PolicyAction.PolicyActionTypeEnum.Forwarding;
                    this._repAcceptActions.DataSource = ps.AcceptActionsSettings;
                    this._repAcceptActions.DataBind();

                    this._ddlAddNewAccepPolicyAction.LanguageID = this.LanguageID;
                    this._ddlAddNewAccepPolicyAction.UsergroupID = ps.UsergroupID;
                    this._ddlAddNewAccepPolicyAction.PolicyActionRangeGuid = Guid.Empty;
                    this._ddlAddNewAccepPolicyAction.SetPolicyActionList(ps.AcceptActionsSettings);
                    this._ddlAddNewAccepPolicyAction.SecurityType = this.SecurityType;


                    this._repBlockActions.LanguageID = this.LanguageID;
                    this._repBlockActions.PolicyActionRangeGuid = Guid.Empty;
                    this._repBlockActions.PolicyActionType = PolicyAction.PolicyActionTypeEnum.Blocking;
                    this._repBlockActions.DataSource = ps.BlockActionsSettings;
                    this._repBlockActions.DataBind();

                    this._ddlAddNewBlockPolicyAction.LanguageID = this.LanguageID;
                    this._ddlAddNewBlockPolicyAction.UsergroupID = ps.UsergroupID;
                    this._ddlAddNewBlockPolicyAction.PolicyActionRangeGuid = Guid.Empty;
                    this._ddlAddNewBlockPolicyAction.SetPolicyActionList(ps.BlockActionsSettings);
                    this._ddlAddNewBlockPolicyAction.SecurityType = this.SecurityType;

                    // Keeps ViewState in line with the stored mode so ShowConfigurationSection
                    // shows the right block view.
                    this.UseAdvancedBlockActionList = ps.UseAdvancedBlockActionList;
                    this._litAdvancedPolicyActionsMissing.Visible = ps.AdvancedBlockActionRangeSettings.Count == 0;

                    // A policy with a single range has it opened automatically. With several
                    // ranges, the selection left by earlier clicks is kept.
                    if (ps.AdvancedBlockActionRangeSettings.Count == 1)
                    {
                        this._repAdvancedBlockActions.PolicyActionRangeGuid = ps.AdvancedBlockActionRangeSettings [0].RangeGuid;
                    }

                    this._repAdvancedBlockActions.LanguageID = this.LanguageID;
                    this._repAdvancedBlockActions.UsergroupID = this.UsergroupID;
                    this._repAdvancedBlockActions.SecurityType = this.SecurityType;
                    this._repAdvancedBlockActions.DataSource = ps.AdvancedBlockActionRangeSettings;
                    this._repAdvancedBlockActions.DataBind();

                    // The grid is only configured here. It is bound later in OnPreRender through
                    // DoMailboxDataBind.
                    this._dgMailboxes.LanguageID = this.LanguageID;
                    this._dgMailboxes.UsergroupID = ps.UsergroupID;
                    this._dgMailboxes.AdministrationState = this.AdministrationAllowed;
                    this.DoMailboxDataBind = true;
                }
                else
                {
                    this._plcConfigurePolicy.Visible = false;
                    this._btnChangeMultipleUsersPolicy.Visible = false;
                    this._btnConfigurePolicySettings.Visible = false;
                }
            }
        }

        /// <summary>
        /// Applies the page size chosen in _msbPager before binding. A value of -1 leaves paging as
        /// it is, int.MaxValue turns paging off so every mailbox is shown, and any other value
        /// becomes the page size with ten pager buttons and a return to the first page. A new size
        /// is applied only when it differs from the grid's current one. The grid is then filled
        /// with the current policy's users, with columns 2 and 3 disabled.
        /// </summary>
        private void BindMailboxData()
        {
            if (this.CheckAccessAllowed())
            {
                int displayMailBoxesPerPage = this._msbPager.DisplayMailBoxesPerPage;
                if (displayMailBoxesPerPage != - 1)
                {
                    if (this._dgMailboxes.PageSize != displayMailBoxesPerPage)
                    {
                        if (displayMailBoxesPerPage != int.MaxValue)
                        {
                            this._dgMailboxes.AllowPaging = true;
                            this._dgMailboxes.PagerStyle.PageButtonCount = 10;
                            this._dgMailboxes.PageSize = displayMailBoxesPerPage;
                            this._dgMailboxes.CurrentPageIndex = 0;
                        }
                        else
                        {
                            this._dgMailboxes.AllowPaging = false;
                        }
                    }
                }

                this._dgMailboxes.DataSource = CacheManager.GetUserList(true).GetPolicyUsers(this.CurrentPolicyGUID);
                this._dgMailboxes.SetColumnState(2, PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.Disable);
                this._dgMailboxes.SetColumnState(3, PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.Disable);

                this._dgMailboxes.DataBind();
                // Read after DataBind, because the grid computes PageCount while binding.
                this._pagerMailboxes.PageCount = this._dgMailboxes.PageCount;
            }
        }

        /// <summary>
        /// Opens the mailbox dialog in edit mode for the user whose Guid the button carries as its
        /// CommandArgument.
        /// </summary>
        private void dgMailboxes_ConfigureMailboxClick (object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                this._dlgConfigureMailbox.CreateNew = false;
                this._dlgConfigureMailbox.LanguageID = this.LanguageID;
                this._dlgConfigureMailbox.SecurityType = this.SecurityType;

                this._dlgConfigureMailbox.UniqueUserID = new Guid (btn.CommandArgument);
                this._dlgConfigureMailbox.InitializeDialog = true;
                this._dlgConfigureMailbox.Visible = true;
            }
        }

        /// <summary>
        /// Shared by the accept, simple block and advanced block repeaters. The action type follows
        /// the selected tab: Forwarding on the accept tab and Blocking on any other tab, which
        /// covers both block views.
        /// </summary>
        private void PolicyActionRepeater_PolicyActionClick (Guid policyActionRangeGuid, Guid policyActionGuid)
        {
            this._dlgConfigurePolicyAction.LanguageID = this.LanguageID;
            this._dlgConfigurePolicyAction.PolicyGUID = this.CurrentPolicyGUID;
            this._dlgConfigurePolicyAction.PolicyActionRangeGuid = policyActionRangeGuid;
            this._dlgConfigurePolicyAction.PolicyActionGUID = policyActionGuid;
            this._dlgConfigurePolicyAction.PolicyActionType = (this._tabPolicy.SelectedIndex == TabIDAcceptActions ? PolicyAction.PolicyActionTypeEnum.Forwarding : PolicyAction.PolicyActionTypeEnum.Blocking);

            this._dlgConfigurePolicyAction.CreateNew = false;
            this._dlgConfigurePolicyAction.SecurityType = this.SecurityType;

            this._dlgConfigurePolicyAction.InitializeDialog = true;
            this._dlgConfigurePolicyAction.Visible = true;
        }

        /// <summary>
        /// Selects the clicked policy from the button's CommandArgument and clears the mailbox
        /// search. It then returns to the filter tab with no range open and rebinds.
        /// </summary>
        private void repChoosePolicy_PolicyClick (object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;

            if (btn != null)
            {
                this._ctrlPolicyByMailbox.Clear ();
                this.CurrentPolicyGUID = new Guid (btn.CommandArgument);

                this._tabPolicy.SelectedIndex = 0;
                this._repAdvancedBlockActions.PolicyActionRangeGuid = Guid.Empty;
                this.ShowConfigurationSection (0);
                this.DoDataBind = true;
            }
        }

        /// <summary>
        /// Binds once, after all postback events have set their flags. BindData runs first because
        /// it may raise DoMailboxDataBind. The button adjustments follow base.OnPreRender, so they
        /// act on the state left by the binds and handlers.
        /// </summary>
        protected override void OnPreRender (EventArgs e)
        {
            if (!this.CheckAccessAllowed ())
            {
                return;
            }

            if (this.DoDataBind)
            {
                this.BindData ();
            }

            if (this.DoMailboxDataBind)
            {
                this.BindMailboxData ();
            }

            base.OnPreRender (e);

            // Create and delete are disabled for the global usergroup even when rights and
            // selection would allow them.
            if (this._btnCreateNewPolicy.Enabled)
            {
                this._btnCreateNewPolicy.Enabled = (this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID);
            }
            if (this._btnDeletePolicy.Enabled)
            {
                this._btnDeletePolicy.Enabled = (this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID);
            }

            // Change-users needs admin rights, a visible button (mailbox tab with a policy
            // selected) and a usergroup other than the global one.
            if (this.AdministrationAllowed && this._btnChangeMultipleUsersPolicy.Visible && this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                this._btnChangeMultipleUsersPolicy.Enabled = true;
            }
            else
            {
                this._btnChangeMultipleUsersPolicy.Enabled = false;
            }

            // Policy settings stays enabled only while the filter repeater holds more than one
            // item.
            if (this._btnConfigurePolicySettings.Enabled)
            {
                this._btnConfigurePolicySettings.Enabled = this._repFilters.Items.Count > 1;
            }

            SecurityTypeEnum currentSecurityType = SMTPSecurityManager.GetUserSecurityType();
            // A solution administrator whose create button ended up disabled sees text 173 in red
            // next to it. Everyone else gets the warning hidden.
            if (! this._btnCreateNewPolicy.Enabled && currentSecurityType == SecurityTypeEnum.SolutionAdministrator)
            {
                this._litCreateNewPolicySelectUsergroupWarning.Text = "<span style=\"color:#ff0000;\">" + CommonPhrases.GetText(this.LanguageID, 173) + "</span>";
                this._litCreateNewPolicySelectUsergroupWarning.Visible = true;
            }
            else
            {
                this._litCreateNewPolicySelectUsergroupWarning.Visible = false;
            }
        }
    }
}
