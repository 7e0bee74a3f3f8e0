/*
 * Renders a dropdown of policy actions plus an add button, and raises Clicked with the range guid
 * and the chosen action guid when the button is pressed. On each pre-render the list is rebuilt
 * from the installation's policy actions for the current mail direction. It keeps only those that
 * support PolicyActionType, are not in the used list recorded by SetPolicyActionList, and are
 * allowed for the current usergroup. Type, direction, range guid and used guids are held in
 * ViewState, so callers set them once and they survive postbacks. Because the rebuild runs in
 * OnPreRender, after click handlers, used-list changes made by those handlers already show in the
 * same response.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls;
using System.IO;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Resources.Text;
using static PellaLor.Enterprise.Data.InstallationDetails;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Enterprise.Administration.Controls.Plugin;
using PellaLor.Enterprise.Administration;

namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
    /// A compositional control designed for adding policy actions within the policy actions list control.
    /// </summary>
    public sealed class EnterpriseAddPolicyActionControl : PellaLor.Common.Web.Controls.BaseControl
    {
        #region Web controls and events

        /// <summary>
        /// Policy actions dropdown list.
        /// </summary>
        private DropDownList _ddlPolicyActions = null;

        /// <summary>
        /// Add button.
        /// </summary>
        private ExImageButton _btnAdd = null;

        #region Add

        /// <summary>
        /// A delegate for the add event.
        /// </summary>
        /// <param name="policyActionRangeGuid">Policy action range guid.</param>
        /// <param name="policyActionGuid">Policy action guid (from <code>ddlPolicyActions</code>).</param>
        public delegate void OnAdd(Guid policyActionRangeGuid, Guid policyActionGuid);

        /// <summary>
        /// An add event.
        /// </summary>
        public event EnterpriseAddPolicyActionControl.OnAdd Clicked = null;

        #endregion

        #region Clear selection

        /// <summary>
        /// A delegate for clearing the selection.
        /// </summary>
        public delegate void OnClearSelection();

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Policy action type.
        /// </summary>
        public PolicyAction.PolicyActionTypeEnum PolicyActionType
        {
            get
            {
                // ViewState holds the boxed enum; when nothing was set, the control falls back to
                // incoming message handlers.
                object val = this.ViewState["PolicyActionType"];
                if (val == null)
                {
                    return PolicyAction.PolicyActionTypeEnum.IncomingMessageHandler;
                }
                else
                {
                    return (PolicyAction.PolicyActionTypeEnum)val;
                }
            }

            set
            {
                this.ViewState["PolicyActionType"] = value;
            }
        }

        /// <summary>
        /// Mail direction.
        /// </summary>
        public MailDirectionEnum MailDirection
        {
            get
            {
                // Without a stored value, the dropdown lists policy actions for incoming mail.
                object val = this.ViewState["MailDirection"];
                if (val == null)
                {
                    return MailDirectionEnum.IncomingMail;
                }
                else
                {
                    return (MailDirectionEnum)val;
                }
            }

            set
            {
                this.ViewState["MailDirection"] = value;
            }
        }

        /// <summary>
        /// Policy action range guid.
        /// </summary>
        public Guid PolicyActionRangeGuid
        {
            set
            {
                // Stored as its 16-byte form; the getter rebuilds the guid from those bytes.
                this.ViewState["PARG"] = value.ToByteArray();
            }

            get
            {
                byte[] valueAsArray = this.ViewState["PARG"] as byte[];
                if (valueAsArray == null)
                {
                    // Until a range guid is set, Clicked reports Guid.Empty as the range.
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(valueAsArray);
                }
            }
        }

        #endregion

        public EnterpriseAddPolicyActionControl()
		{
		}

        /// <summary>
        /// Resets the ddlPolicyActions selection to the first (hint) item.
        /// </summary>
        public void ClearSelection()
        {
            // Builds the dropdown if it doesn't exist yet on this request, so this method can be
            // called before the child controls would otherwise be created.
            this.EnsureChildControls();
            // Guards the empty list; index 0 is the hint item, or the disabled "nothing to add"
            // item when no action is left.
            if (_ddlPolicyActions.Items.Count > 0)
            {
                _ddlPolicyActions.SelectedIndex = 0;
            }
        }

        #region Used policy actions

        /// <summary>
        /// Records the guids of actions already in use so BindData leaves them out of the dropdown;
        /// only PolicyActionGuid of each entry is kept.
        /// </summary>
        public void SetPolicyActionList(List<PolicyActionSettings> list)
        {
            using (MemoryStream byteFiler = new MemoryStream(list.Count * 16))
            {
                // Writes the guids back to front, 16 bytes each; UsedPolicyActionGuids fills its
                // array from the end, so the two reversals cancel. An empty list stores a
                // zero-length array, which reads back as no used guids.
                for (int i = list.Count - 1; i != -1; i--)
                {
                    byte[] guid = list[i].PolicyActionGuid.ToByteArray();
                    byteFiler.Write(guid, 0, 16);
                }

                this.ViewState["usedPolicyActionGuids"] = byteFiler.ToArray();
            }
        }

        /// <summary>
        /// Decodes the bytes written by SetPolicyActionList: a list [A, B] is stored as B then A,
        /// the loop reads B into index 1 and A into index 0, giving [A, B] again.
        /// </summary>
        private Guid[] UsedPolicyActionGuids
        {
            get
            {
                object obj = this.ViewState["usedPolicyActionGuids"];
                if(obj != null)
                {
                    using(MemoryStream byteFiler = new MemoryStream(obj as byte[], false))
                    {
                        byte[] guid = new byte[16];
                        // Each guid takes 16 bytes, so a 48-byte array yields 3 guids; a trailing
                        // partial block is dropped by the integer division.
                        int capacity = (int)byteFiler.Length / 16;
                        Guid[] policyActionGuids = new Guid[capacity];
                        for(int i = capacity - 1; i != -1; i--)
                        {
                            byteFiler.Read(guid, 0, 16);
                            policyActionGuids[i] = new Guid(guid);
                        }
                        return policyActionGuids;
                    }
                }
                else
                {
                    // Nothing recorded yet means every otherwise matching action is eligible.
                    return new Guid[0];
                }
            }
        }

        #endregion

        #region Build control

        /// <summary>
        /// Creates child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Fixed IDs keep the posted selection and the button click mapped to these controls
            // across postbacks.
            _ddlPolicyActions = new DropDownList();
            _ddlPolicyActions.ID = "_ddlPolicyActions";

            _btnAdd = new ExImageButton();
            _btnAdd.ID = "_btnAdd";
            _btnAdd.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.IDs.Add);
            _btnAdd.ImageAlign = ImageAlign.AbsBottom;
            // The click handler reads the dropdown's SelectedValue and raises Clicked.
            _btnAdd.Click += new EventHandler(this._btnAdd_Click);

            this.Controls.Add(_ddlPolicyActions);
            this.Controls.Add(new LiteralControl("&nbsp;"));
            this.Controls.Add(_btnAdd);

            base.CreateChildControls();
        }

        #endregion

        #region Event handlers

        private void _btnAdd_Click(object sender, EventArgs e)
        {
            // Nothing happens without a subscriber, or when the selected item has an empty value,
            // which is how both the hint item and the "no actions" item are marked.
            if (Clicked != null)
            {
                string selectionValue = _ddlPolicyActions.SelectedValue;
                if (!string.IsNullOrEmpty(selectionValue))
                {
                    // The value parsed here is the PolicyActionGuid string that BindData stored as
                    // the item value.
                    Clicked(this.PolicyActionRangeGuid, new Guid(selectionValue));
                }
            }
        }

        #endregion

        #region Data bind

        private void BindData()
        {
            this.EnsureChildControls();

            // The usergroup's PluginsAllowed list is used below to hide actions this account may
            // not use.
            IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);

            //dropdown list creation
            _ddlPolicyActions.Items.Clear();
            // Items were cleared just above, so every bind rebuilds the list from scratch and any
            // previous selection is lost.
            PolicyAction.PolicyActionTypeEnum policyActionType = this.PolicyActionType;

            List<PolicyActionInformation> policyActionInfos = new List<PolicyActionInformation>();
            Guid[] usedPolicyActionGuids = this.UsedPolicyActionGuids;

            // An action is kept only when it supports the current type, is absent from the used
            // list, and its guid is among the usergroup's allowed plugins; all three checks must
            // pass.
            foreach (PolicyActionInformation policyActionInfo in EnterpriseCacheManager.GetInstallationDetails(true).GetPolicyActions(this.MailDirection))
            {
                //check type
                if (policyActionInfo.SupportsPolicyActionType(policyActionType))
                {
                    //check already used
                    if (Array.FindIndex<Guid>(
                        usedPolicyActionGuids,
                        delegate(Guid policyActionGuid) { return policyActionInfo.PolicyActionGuid.Equals(policyActionGuid); }
                    ) == -1)
                    {
                        // do account type filtering
                        if (Array.FindIndex<Guid>(
                            usergroup.PluginsAllowed,
                            delegate(Guid pluginGuid) { return policyActionInfo.PolicyActionGuid.Equals(pluginGuid); }
                        ) != -1)
                        {
                            policyActionInfos.Add(policyActionInfo);
                        }
                    }
                }
            }

            // Ordered by PolicyActionInformation's own comparison before items are created, so the
            // dropdown follows that order.
            policyActionInfos.Sort();

            //fill the dropdown list
            foreach (PolicyActionInformation policyActionInfo in policyActionInfos)
            {
                CustomPluginAdministration policyActionAdministration = null;
                // An action is listed only when an administration object can be obtained for it;
                // its ModuleFullName, in the control's language, becomes the item text and the
                // action guid string the value.
                if (PluginAdministrationHelper.GetPolicyActionAdministration(
                    policyActionInfo.PolicyActionGuid,
                    null,
                    out policyActionAdministration))
                {
                    policyActionAdministration.LanguageID = this.LanguageID;
                    _ddlPolicyActions.Items.Add(new ListItem(policyActionAdministration.ModuleFullName, policyActionInfo.PolicyActionGuid.ToString()));
                    // The administration object is needed only for the display name, so it is
                    // disposed as soon as the item is added.
                    policyActionAdministration.Dispose(); //dispose here. please.
                    policyActionAdministration = null;
                }
            }

            //post-condition
            if (_ddlPolicyActions.Items.Count == 0)
            {
                // With nothing to offer, a single explanatory item with an empty value is shown
                // and both controls are disabled, so no click can be raised.
                _ddlPolicyActions.Items.Add(new ListItem(EnterprisePoliciesTextResources.GetText(this.LanguageID, EnterprisePoliciesTextResources.IDs.NoPolicyActionsToAdd), string.Empty));
                _ddlPolicyActions.Enabled = false;
                _btnAdd.Enabled = false;
            }
            else
            {
                // Otherwise a hint item with an empty value goes first, which is what
                // ClearSelection returns to; the button's enabled state is left to OnPreRender.
                _ddlPolicyActions.Items.Insert(0, new ListItem(EnterprisePoliciesTextResources.GetText(this.LanguageID, EnterprisePoliciesTextResources.IDs.AddNewPolicyAction), string.Empty));
                _ddlPolicyActions.Enabled = true;
            }
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Rebinding here, after postback events have run, means a used list updated inside a
            // Clicked handler is already reflected in the rendered dropdown.
            this.BindData();
            if (_ddlPolicyActions.Enabled)
            {
                // With actions to offer, the button is enabled only when AdministrationAllowed is
                // true; the disabled case from BindData stays disabled.
                _btnAdd.Enabled = this.AdministrationAllowed;
            }
        }
    }
}
