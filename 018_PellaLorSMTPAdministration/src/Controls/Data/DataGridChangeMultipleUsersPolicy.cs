/*
 * Builds the columns of a user grid whose rows each carry a checkbox for picking users to move
 * onto the policy in PolicyGUID. PolicyGUID is kept in ViewState, and the nested template copies
 * its value when CreateColumns runs. It must therefore be set before the columns are built, or
 * every row is compared against Guid.Empty. CreateColumns walks fixed slots in _columnStates and
 * records which slot holds the choose column. ChooseUserEnabled then passes that slot to the base
 * grid's checkbox helpers.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections.Generic;
using PellaLor.SMTP.Administration;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Administration.Resources.Text;
using ColumnState = PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	//=====================================================================
	public sealed class DataGridChangeMultipleUsersPolicy :
		DataGridMailboxesBase
	{
        //-----------------------------------------------------------------
        private sealed class CTemplateChooseUsersToChangePolicyCheckBoxColumn :
            ITemplate
        {
            /// <summary>
            /// Copied once at construction, so changing PolicyGUID later does not reach templates
            /// that already exist.
            /// </summary>
            private Guid _policyGUID;

            public CTemplateChooseUsersToChangePolicyCheckBoxColumn(Guid policyGUID)
            {
                _policyGUID = policyGUID;
            }

            /// <summary>
            /// Runs once per row and adds a bare checkbox; its state is set only when the row is
            /// data-bound.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                CheckBox chk = new CheckBox();
                chk.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(chk);
            }

            /// <summary>
            /// The grid's data source must supply IPluginUser items; for anything else pu is null
            /// and reading PolicyGUID throws.
            /// </summary>
            public void OnDataBinding(object sender, EventArgs e)
            {
                CheckBox chk = sender as CheckBox;
                DataGridItem dgI = chk.NamingContainer as DataGridItem;
                IPluginUser pu = dgI.DataItem as IPluginUser;
                // Enabled and Checked are always opposite, so users already on the policy show a
                // ticked box that cannot be cleared, and all other users show an empty box that
                // can be ticked.
                chk.Enabled = (pu.PolicyGUID != _policyGUID);
                chk.Checked = (pu.PolicyGUID == _policyGUID);
                // InputAttributes puts the value on the input element itself, so a posted form
                // field carries the user's UniqueID rather than the default "on".
                chk.InputAttributes.Add("value", pu.UniqueID.ToString());
            }
        }

		//-----------------------------------------------------------------
		private int _chooseUserCheckboxIndex;

		//-----------------------------------------------------------------
		public DataGridChangeMultipleUsersPolicy() : 
			base(DataGridTypeEnum.ChooseUsersToChangePolicy)
		{
			// Int32.MinValue stands for "choose column not created"; it stays so when
			// CreateColumns has not run or that slot is Invisible.
			_chooseUserCheckboxIndex = Int32.MinValue;
		}

		//-----------------------------------------------------------------
		public Guid PolicyGUID
		{
			// A missing ViewState entry, for example on the first request before a setter call,
			// yields Guid.Empty; a value is stored as its 16-byte array form.
			get { byte[] guid = ViewState["PolicyGUID"] as byte[];
			      if(guid == null) return Guid.Empty;
			      	return new Guid(guid); }
			set { ViewState["PolicyGUID"] = value.ToByteArray(); }
		}

        //-----------------------------------------------------------------
		public List<string> ChooseUserEnabled
		{
			// Both accessors use the slot one past the choose column's slot; when that column is
			// created at slot 2 they pass 3, and before then they pass Int32.MinValue + 1.
			get { return CheckboxEnabled(_chooseUserCheckboxIndex + 1); }
			set { SetCheckboxEnabled(_chooseUserCheckboxIndex + 1, value); }
		}

        //-----------------------------------------------------------------
        public override void CreateColumns()
        {
            // Guards against adding a second copy of every column when CreateColumns is called
            // again on the same grid.
            if(_columnsCreated)
                return;

            // Must run before _columnStates is read below.
            InitializeColumns();

            // colIndex advances after every block, even for skipped columns, so slots stay fixed:
            // 0 id, 1 user type, 2 choose, 3 filter, 4 antivirus, 5 e-mail, 6 name.
            int colIndex = 0;

            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                BoundColumn bguid = new BoundColumn();
                // The id column is still added, so it keeps its position among Columns, but it is
                // not rendered.
                bguid.Visible = false;
                bguid.DataField = "uniqueID";
                bguid.HeaderText = "UniqueID";
                Columns.Add(bguid);
            }
            colIndex++;

            // User Type
            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                TemplateColumn tuttype = new TemplateColumn();
                tuttype.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tuttype.ItemStyle.VerticalAlign = VerticalAlign.Top;
                tuttype.ItemStyle.Width = Unit.Pixel(30);
                tuttype.ItemTemplate = new CTemplateUserTypeColumn();
                Columns.Add(tuttype);
            }
            colIndex++;

            // Choose user
            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                TemplateColumn tuttype = new TemplateColumn();
                tuttype.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tuttype.ItemStyle.VerticalAlign = VerticalAlign.Top;
                tuttype.ItemStyle.Width = Unit.Pixel(30);
                tuttype.ItemTemplate = new CTemplateChooseUsersToChangePolicyCheckBoxColumn(PolicyGUID);
                Columns.Add(tuttype);

                // Records the _columnStates slot (2), not the position in Columns; the two differ
                // when earlier slots are Invisible.
                _chooseUserCheckboxIndex = colIndex;
            }
            colIndex++;

            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                TemplateColumn tChkSM = new TemplateColumn();
                tChkSM.HeaderTemplate = new PellaLor.Common.Web.Controls.Data.DataGrid.CImageHeaderTemplate("images/pellaloricon.gif");
                tChkSM.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;

                tChkSM.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tChkSM.ItemStyle.VerticalAlign = VerticalAlign.Top;
                tChkSM.ItemStyle.Width = Unit.Pixel(30);
                // The third argument is true only when the slot just before this one (the choose
                // column, slot 2) is exactly Visible, not merely not Invisible.
                tChkSM.ItemTemplate = new CTemplateCheckUserColumn("chkFilter",
                    UserStateEnum.FilteringUser,
                    _columnStates[colIndex - 1] == ColumnState.Visible);
                Columns.Add(tChkSM);
            }
            colIndex++;

            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                TemplateColumn tChkIDR = new TemplateColumn();
                tChkIDR.HeaderTemplate = new PellaLor.Common.Web.Controls.Data.DataGrid.CImageHeaderTemplate("images/virusfightericon.gif");
                tChkIDR.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;

                tChkIDR.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                tChkIDR.ItemStyle.VerticalAlign = VerticalAlign.Top;
                tChkIDR.ItemStyle.Width = Unit.Pixel(30);
                // Here the previous slot is the filter column (slot 3), so the flag follows that
                // column's state.
                tChkIDR.ItemTemplate = new CTemplateCheckUserColumn("chkAntivirus",
                    UserStateEnum.AntivirusUser,
                    _columnStates[colIndex - 1] == ColumnState.Visible);
                Columns.Add(tChkIDR);
            }
            colIndex++;

            // E-Mail address
            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                BoundColumn b = new BoundColumn();
                b.DataField = SORTABLE_COLUMN_USERNAME;
                b.HeaderText = "&nbsp;" + DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextIDEmail);
                // The leading &nbsp; pads each cell to line up with the header text.
                b.DataFormatString = "&nbsp;{0}";
                b.ItemStyle.VerticalAlign = VerticalAlign.Top;
                Columns.Add(b);
            }
            colIndex++;

            // Name
            if(_columnStates[colIndex] != ColumnState.Invisible)
            {
                BoundColumn b = new BoundColumn();
                b.DataField = "name";
                b.HeaderText = "&nbsp;" + DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextIDName);
                b.DataFormatString = "&nbsp;{0}";
                b.ItemStyle.VerticalAlign = VerticalAlign.Top;
                Columns.Add(b);
            }

            // Set only after all slots are processed, so the guard at the top takes effect from
            // the next call.
            _columnsCreated = true;
        }
	}
}
