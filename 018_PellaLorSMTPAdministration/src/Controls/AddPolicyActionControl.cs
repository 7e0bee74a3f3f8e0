/*
 * A web control that offers a drop-down of policy action plugins and an add button. Clicking the
 * button raises Clicked with the range GUID and the chosen action GUID. The caller sets the range
 * GUID through PolicyActionRangeGuid and the actions already in use through SetPolicyActionList.
 * Both are kept in view state as raw 16-byte GUID blocks, so they survive postbacks. At
 * pre-render, BindData rebuilds the list from the cached installation details, leaving out actions
 * already in use and actions the user group may not use. The button's state then depends on
 * whether any action is left and whether administration is allowed.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System;
using PellaLor.Common.Web.Controls;
using System.Collections.Generic;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Administration.Controls.Plugin;
using System.Text;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.Common.Policy.Settings;

namespace PellaLor.SMTP.Administration.Controls
{
	public sealed class AddPolicyActionControl
		: BaseControl
	{
		private DropDownList		    _ddlPolicyActions;
		private ExImageButton		    _btnAdd;


		/// <summary>
		/// Raised only when a real action is selected, because the prompt item at index 0 has an
		/// empty value and the click handler skips it.
		/// </summary>
		public event OnAdd Clicked;
		public delegate void OnAdd(Guid policyActionRangeGuid, Guid policyActionGuid);
		/// <summary>
		/// Clears the chosen plugin (<see cref="ClearSelection"/>).
		/// </summary>
		public delegate void OnClearSelection();


		/// <summary>
		/// Stored as the GUID's 16 bytes in view state, and read back as Guid.Empty until a value
		/// has been set.
		/// </summary>
		public Guid PolicyActionRangeGuid
		{
			get
			{
				byte[] bytes = base.ViewState["PARG"] as byte[];
				if (bytes == null)
				{
					return Guid.Empty;
				}
				return new Guid(bytes);
			}
			set
			{
				this.ViewState["PARG"] = value.ToByteArray();
			}
		}


		/// <summary>
		/// Index 0 holds the prompt item, or the disabled placeholder when nothing is available, so
		/// selecting it resets the list to no choice.
		/// </summary>
		public void ClearSelection()
		{
			this.EnsureChildControls();
			if (this._ddlPolicyActions.Items.Count != 0)
            {
                this._ddlPolicyActions.SelectedIndex = 0;
            }
		}


		/// <summary>
		/// Packs the GUIDs back to back, 16 bytes each, starting with the last list item.
		/// UsedPolicyActionGuids reads them in reverse index order, so the decoded array comes back
		/// in list order. An empty list stores an empty array.
		/// </summary>
		public void SetPolicyActionList(List<PolicyActionSettings> list)
		{
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(list.Count * 16))
			{
				for (int index = list.Count - 1; index != -1; --index)
				{
					byte[] guid = list[index].PolicyActionGuid.ToByteArray();
					ms.Write(guid, 0, 16);
				}
				base.ViewState["usedPolicyActionGuids"] = ms.ToArray();
			}
		}


		#region Private methods
		/// <summary>
		/// Decodes the block written by SetPolicyActionList. The integer division drops any
		/// trailing partial block, and a missing view state entry yields an empty array.
		/// </summary>
		private Guid[] UsedPolicyActionGuids
		{
			get
			{
				object bytes = base.ViewState["usedPolicyActionGuids"];
				if (bytes != null)
				{
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes as byte[], false))
					{
						byte[] guid = new byte[16];
						int count = (int)ms.Length / 16;
						Guid[] returnValue = new Guid[count];
						// Filling from the last index undoes the reversed write. For a list A, B
						// the stream holds B then A, so B lands in index 1 and A in index 0.
						for (int index = count - 1; index != -1; --index)
						{
							ms.Read(guid, 0, 16);
							// Guid is a value type, so reusing one read buffer does not change the
							// GUIDs already stored in the array.
							returnValue[index] = new Guid(guid);
						}
						return returnValue;
					}
				}
				return new Guid[0];
			}
		}
		#endregion


		#region Initialization
		protected override void CreateChildControls()
		{
			this._ddlPolicyActions = new DropDownList();
			this._ddlPolicyActions.ID = "_ddlPolicyActions";

			this._btnAdd		= new ExImageButton();
			this._btnAdd.ID		= "_btnAdd";
			this._btnAdd.Text   = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 3);
			this._btnAdd.ImageAlign = ImageAlign.AbsBottom;
			this._btnAdd.Click += new EventHandler(this._btnAdd_Click);

			this.Controls.Add(this._ddlPolicyActions);
            this.Controls.Add(new LiteralControl("&nbsp;"));
			this.Controls.Add(this._btnAdd);

			base.CreateChildControls();
		}
		#endregion


		#region Events
		/// <summary>
		/// SelectedValue still reflects the posted choice here, because ASP.NET raises postback
		/// events before OnPreRender rebuilds the list.
		/// </summary>
		private void _btnAdd_Click(object sender, EventArgs e)
		{
			if (this.Clicked != null)
			{
                string value = this._ddlPolicyActions.SelectedValue;
                if (!string.IsNullOrEmpty(value))
                {
					this.Clicked(this.PolicyActionRangeGuid, new Guid(value));
                }
            }
		}
		#endregion


		private void BindData()
		{
			this.EnsureChildControls();

			IUsergroup user = CacheManager.GetUsergroups(true).GetUsergroup(base.UsergroupID);
            this._ddlPolicyActions.Items.Clear();

            StringBuilder filter = new StringBuilder(256);
            // Builds a DataTable.Select filter with one inequality per used action, joined by AND.
            // For example, two used GUIDs g1 and g2 give "Convert(...)<>'g1' AND
            // Convert(...)<>'g2'". With no used actions the filter is empty, so Select returns
            // every row, sorted by PolicyActionDefaultOrder.
            foreach (Guid usedActionGuid in this.UsedPolicyActionGuids)
            {
                filter.AppendFormat("{0}Convert(policyActionGUID,'System.String')<>'{1}'", (filter.Length == 0) ? string.Empty : " AND ", usedActionGuid.ToString());
            }

            foreach (System.Data.DataRow row in ((InstallationDetails)CacheManager.GetInstallationDetails(true)).PolicyActions.Select(filter.ToString(), "PolicyActionDefaultOrder"))
            {
                InstallationDetails.PolicyActionsRow actionStruct = row as InstallationDetails.PolicyActionsRow;
                // Array.BinarySearch needs PluginsAllowed to be sorted in Guid order, and an
                // unsorted array can miss actions that are allowed.
                if (Array.BinarySearch<Guid>(user.PluginsAllowed, actionStruct.PolicyActionGUID) > -1)
                {
                    CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdmin = null;
                    // Actions whose administration object cannot be obtained are left out. The
                    // object is used only for its display name in the current language and is
                    // disposed at once.
                    if (PluginAdministrationHelper.GetPolicyActionAdministration(actionStruct.PolicyActionGUID, null, out pluginAdmin))
                    {
                        pluginAdmin.LanguageID = base.LanguageID;
						this._ddlPolicyActions.Items.Add(new ListItem(pluginAdmin.ModuleFullName, actionStruct.PolicyActionGUID.ToString()));
                        pluginAdmin.Dispose();
                        pluginAdmin = null;
                    }
                }
            }

            // With no usable action, the list shows a single placeholder with an empty value, and
            // both the list and the button are disabled.
            if (this._ddlPolicyActions.Items.Count == 0)
            {
                // ...No policy action plugins available
                this._ddlPolicyActions.Items.Add(new ListItem(PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDNoPolicyActionsAvailableToAdd), string.Empty));
                this._ddlPolicyActions.Enabled = false;
                this._btnAdd.Enabled = false;
            }
            else
            {
                // ...No policy action plugin selected
                this._ddlPolicyActions.Items.Insert(0, new ListItem(PoliciesTextResource.GetText(LanguageID, PoliciesTextResource.TextIDChoosePolicyActionToAdd), string.Empty));
                this._ddlPolicyActions.Enabled = true;
            }
		}


		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Rebinding on every render keeps the list in step with the current used-action list
			// and user-group permissions.
			this.BindData();

            // When the list is disabled, BindData has already disabled the button. Otherwise the
            // button follows AdministrationAllowed.
            if (_ddlPolicyActions.Enabled)
            {
			    this._btnAdd.Enabled = this.AdministrationAllowed;
            }
		}
	}
}
