using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// DataGrid used for displaying the users and the corresponding checkboxes to change multiple mailbox policies.  Used in 
	/// <see cref="SelectAffectedUsers.ascx"/>.
	/// </summary>
	public sealed class DataGridChangeMultipleUsersPolicy : DataGridMailboxesBase
	{
		public DataGridChangeMultipleUsersPolicy()
			: base(DataGridTypeEnum.ChangeMultipleUsersPolicy)
		{
		}

		/// <summary>
		/// The policy GUID.
		/// </summary>
		public global::System.Guid PolicyGUID
		{
			get
			{
				byte[] value = ViewState["PolicyGUID"] as byte[];
				if (value == null)
				{
					return System.Guid.Empty;
				}
				else
				{
					return new global::System.Guid(value);
				}
			}
			set
			{
				ViewState["PolicyGUID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Creates a data grid column based on the columnInfo parameter. Typically, the column is specialized (by overriding this method)
		/// for specialized operations such as bindings or otherwise. Typically, if column specialization is done, the specialized column
		/// must call this base method in cases where the column state is set to <see cref="ExDataGrid.ColumnState.Default"/>.
		/// </summary>
		/// <param name="columnInfo">Column information such as column type and state. The column type enumeration is usually custom
		/// declared and defined by the developer in a derived class based on project specific issues.
		/// </param>
		/// <returns>Newly created column based on the specifications given in the parameter list.</returns>
		protected override DataGridColumn CreateColumn(ColumnInfo columnInfo)
		{
			if (columnInfo.State != ExDataGrid.ColumnState.Ignore)
			{
				TemplateColumn tmplColumn;

				switch (columnInfo.Type)
				{
					case ColumnTypeEnum.ChooseUserCheckbox:
						tmplColumn = new TemplateColumn();
						tmplColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
						tmplColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
						tmplColumn.ItemStyle.Width = Unit.Pixel(30);
						// The policy GUID is captured when the column is created, so it has to be
						// set before the columns are built.
						tmplColumn.ItemTemplate = new CTemplateChooseUsersToChangePolicyCheckBoxColumn(this.PolicyGUID);
						return tmplColumn;
				}
			}

			// Call the base method to create the basic column types
			return base.CreateColumn(columnInfo);
		}

		/// <summary>
		/// Gets and sets a list of unique mailbox ID strings which indicates that the checkbox column being enabled.
		/// </summary>
		public List<string> ChooseUserEnabled
		{
			get
			{
				// Looks up the checkbox column by type, so this works wherever the column sits in
				// the grid.
				return this.CheckboxEnabled(GetColumnTypeIndex(ColumnTypeEnum.ChooseUserCheckbox));
			}
			set
			{
				this.SetCheckboxEnabled(GetColumnTypeIndex(ColumnTypeEnum.ChooseUserCheckbox), value);
			}
		}

		#region CTemplateChooseUserToChangePolicyCheckBoxColumn

		private sealed class CTemplateChooseUsersToChangePolicyCheckBoxColumn : ITemplate
		{
			private readonly Guid _policyGUID;
			public CTemplateChooseUsersToChangePolicyCheckBoxColumn(Guid policyGUID)
			{
				_policyGUID = policyGUID;
			}

			public void InstantiateIn(Control container)
			{
				CheckBox show = new CheckBox();
				show.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(show);
			}

			private void OnDataBinding(object sender, EventArgs e)
			{
				CheckBox show = sender as CheckBox;
				DataGridItem item = show.NamingContainer as DataGridItem;
				IPluginUser user = item.DataItem as IPluginUser;
				// Users already on the target policy appear ticked and locked; only users on other
				// policies can be selected.
				show.Enabled = (user.PolicyGUID != _policyGUID);
				show.Checked = user.PolicyGUID == _policyGUID;
				// The posted value carries the mailbox's unique ID, so the checked boxes can be
				// mapped back to users.
				show.InputAttributes.Add("value", user.UniqueID.ToString());
			}
		}
		#endregion

	}
}
