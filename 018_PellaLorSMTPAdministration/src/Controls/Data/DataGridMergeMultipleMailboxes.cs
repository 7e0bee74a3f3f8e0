/*
 * A data grid of mailboxes for picking several users to merge. CreateColumns walks five column
 * slots in a fixed order: hidden unique ID, user type, a checkbox, username and full name. It
 * skips any slot whose state is NoAccess. Each row's checkbox carries the user's unique ID as its
 * value. The username and full name cells show HTML-encoded text after a non-breaking space. All
 * three templates defined here expect the bound data items to be ISMTPUser objects.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.Common.Datatypes;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	public class DataGridMergeMultipleMailboxes
		: DataGridMailboxesBase
	{
		/// <summary>
		/// Slot position of the merge checkbox column, set by CreateColumns. It stays int.MinValue
		/// until then, or when that slot is NoAccess.
		/// </summary>
		private int _chooseUserCheckboxIndex;


		public DataGridMergeMultipleMailboxes()
			: base(DataGridTypeEnum.ChooseUserMultipleToMerge)
		{
			_chooseUserCheckboxIndex = int.MinValue;
		}


		/// <summary>
		/// Passes _chooseUserCheckboxIndex+1 to the base checkbox helpers. With every slot present
		/// the checkbox is slot 2, so 3 is passed; before CreateColumns has run, int.MinValue+1 is
		/// passed.
		/// </summary>
		public List<string> ChooseUserEnabled
		{
			get
			{
				return this.CheckboxEnabled(_chooseUserCheckboxIndex+1);
			}
			set
			{
				this.SetCheckboxEnabled(_chooseUserCheckboxIndex+1, value);
			}
		}


		public override void CreateColumns()
		{
			this.InitializeColumns();
            
			// currColumn advances for every slot, shown or not, so it indexes _columnStates by
			// fixed slot and not by position in Columns. If the unique ID slot is NoAccess, the
			// checkbox still counts as slot 2 although it is only the second grid column.
			int currColumn = 0;

			#region Unique ID
			if (_columnStates[currColumn++] != ColumnState.NoAccess)
			{
				BoundColumn uniqueID = new BoundColumn();
				// The column stays in the grid and is bound to uniqueID, but it is not rendered.
				uniqueID.Visible = false;
				uniqueID.DataField = "uniqueID";
				uniqueID.HeaderText = "UniqueID";
				Columns.Add(uniqueID);
			}
			#endregion


			#region Choose user type
			if (_columnStates[currColumn++] != ColumnState.NoAccess)
			{
				TemplateColumn chooseUserTypeColumn = new TemplateColumn();

				chooseUserTypeColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				chooseUserTypeColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				chooseUserTypeColumn.ItemStyle.Width = Unit.Pixel(30);
				chooseUserTypeColumn.ItemTemplate = new CTemplateUserTypeColumn();
            
				Columns.Add(chooseUserTypeColumn);
			}
			#endregion


			#region Choose username to merge checkbox
			if (_columnStates[currColumn++] != ColumnState.NoAccess)
			{
				TemplateColumn chooseUsersToMergeCheckboxColumn = new TemplateColumn();

				chooseUsersToMergeCheckboxColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				chooseUsersToMergeCheckboxColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				chooseUsersToMergeCheckboxColumn.ItemStyle.Width = Unit.Pixel(30);
				chooseUsersToMergeCheckboxColumn.ItemTemplate = new CTemplatesChooseUsersToMergeCheckboxColumn();
            
				Columns.Add(chooseUsersToMergeCheckboxColumn);
				// currColumn has already been advanced past this slot, so subtracting one gives
				// the slot this column used.
				_chooseUserCheckboxIndex = currColumn-1;
			}
			#endregion


			#region Username
			if (_columnStates[currColumn++] != ColumnState.NoAccess)
			{
				TemplateColumn usernameColumn = new TemplateColumn();

				usernameColumn.HeaderText = "&nbsp;" + DataGridMailboxesTextResources.GetText(base.LanguageID, DataGridMailboxesTextResources.TextIDUsername);
				usernameColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				usernameColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				usernameColumn.ItemTemplate = new CTemplateUsernameColumn();
            
				Columns.Add(usernameColumn);
			}
			#endregion


			#region Fullname
			if (_columnStates[currColumn++] != ColumnState.NoAccess)
			{
				TemplateColumn fullnameColumn = new TemplateColumn();
            
				fullnameColumn.HeaderText = "&nbsp;" + DataGridMailboxesTextResources.GetText(base.LanguageID, DataGridMailboxesTextResources.TextIDFullName);
				fullnameColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				fullnameColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				fullnameColumn.ItemTemplate = new CTemplateFullnameColumn();
            
				Columns.Add(fullnameColumn);
			}
			#endregion

			_columnsCreated = true;
		}


        #region Templates

        private sealed class CTemplatesChooseUsersToMergeCheckboxColumn
            : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                CheckBox chkbox = new CheckBox();

                chkbox.DataBinding += new EventHandler(this.OnDataBinding);
                container.Controls.Add(chkbox);
            }

            /// <summary>
            /// NamingContainer is the grid row, and its DataItem is the bound user. A data item
            /// that is not an ISMTPUser makes dRow null, and reading UniqueID then throws.
            /// InputAttributes puts the value on the input element itself, so each checked row
            /// posts its user's unique ID with the form.
            /// </summary>
            public void OnDataBinding(object sender, EventArgs e)
            {
                // Get the databound checkbox
                CheckBox chkbox = (sender as CheckBox);
                // Get a reference to the container
                DataGridItem dgi = (chkbox.NamingContainer as DataGridItem);
                // Get ref. to data item
                ISMTPUser dRow = dgi.DataItem as ISMTPUser;
                // Set its value
                chkbox.InputAttributes.Add("value", dRow.UniqueID.ToString());
            }
        }

        private sealed class CTemplateUsernameColumn
            : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Literal lbl = new Literal();

                lbl.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(lbl);
            }

            /// <summary>
            /// Encodes the username so any markup in it shows as text. The leading non-breaking
            /// space pads the cell.
            /// </summary>
            private void lbl_DataBinding(object sender, EventArgs e)
            {
                // Get the databound literal control
                Literal lbl = (sender as Literal);
                // Get a reference to the container
                DataGridItem dgi = (lbl.NamingContainer as DataGridItem);
                // Get ref. to data item
                ISMTPUser dRow = dgi.DataItem as ISMTPUser;
                // Update its text
                lbl.Text = "&nbsp;" + Common.Functions.HtmlEncode(dRow.Username);
            }
        }

        private sealed class CTemplateFullnameColumn
            : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Literal lbl = new Literal();

                lbl.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(lbl);
            }

            /// <summary>
            /// Works like the username column but shows the user's Name.
            /// </summary>
            private void lbl_DataBinding(object sender, EventArgs e)
            {
                // Get the databound literal control
                Literal lbl = (sender as Literal);
                // Get a reference to the container
                DataGridItem dgi = (lbl.NamingContainer as DataGridItem);
                // Get ref. to data item
                ISMTPUser dRow = dgi.DataItem as ISMTPUser;
                // Update its text
                lbl.Text = "&nbsp;" + Common.Functions.HtmlEncode(dRow.Name);
            }
        }
        #endregion
	}
}
