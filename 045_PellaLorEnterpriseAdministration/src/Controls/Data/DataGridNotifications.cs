/*
 * Shows notification subscriptions, one row per NotificationList.NotificationEntityRow. Each row
 * has a solution name, a hidden user-group ID, an encoded email, six flag checkboxes and a delete
 * button. CreateColumns adds the columns from the column-state array in a fixed order and skips
 * any that is HIDDEN. The checkboxes are server-side HtmlInputCheckBox controls, so
 * GetTypedDataSet can read their Checked state back, along with the group ID and email cell text,
 * and build a new NotificationList. A click on the delete button becomes this grid's
 * DeleteCommand, carrying userGroupID:email.
 */
namespace PellaLor.Enterprise.Administration.Controls.Data
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Web.Controls;
    using PellaLor.Enterprise.Web.Text;

    public class DataGridNotifications : DataGrid
    {
        private const string TEXT_SECTION = "SEMDataGridNotifications";

        /// <summary>
        /// Fallback header texts. The indices match the GetText calls in CreateColumns: index 8
        /// heads the first column, and index 7 is used for both the delete header and the button
        /// text.
        /// </summary>
        private static readonly string[] TEXT = {
            "Email address", 
            "Daily stat",
            "Weekly stat",
            "Monthly stat",
            "Update available",
            "Important info",
            "Latest news",
            "Delete",
            "Solution"};

        /// <summary>
        /// Server-side checkbox per row. The same ID is used in every row, and each DataGridItem is
        /// a naming container, so the rendered IDs do not clash.
        /// </summary>
        private class CTemplateCheckboxColumn : CDataGridTemplate
        {
            private string _ctrlName = "";
            private string _fieldName = "";

            public CTemplateCheckboxColumn(string ctrlName, string fieldName)
            {
                this._ctrlName = ctrlName;
                this._fieldName = fieldName;
            }

            public override void InstantiateIn(Control container)
            {
                HtmlInputCheckBox _hiCheckbox = new HtmlInputCheckBox();
                _hiCheckbox.ID = this._ctrlName;
                _hiCheckbox.Name = this._ctrlName;
                _hiCheckbox.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(_hiCheckbox);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                HtmlInputCheckBox _hiCheckbox = (HtmlInputCheckBox)sender;
                DataGridItem container =
                    (DataGridItem)_hiCheckbox.NamingContainer;

                PellaLor.Enterprise.Data.NotificationList.NotificationEntityRow dr = (PellaLor.Enterprise.Data.NotificationList.NotificationEntityRow)container.DataItem;

                // Checked comes from the named boolean field. Value is the row's userGroupID, a
                // colon, then the row's first column; for example, group 5 gives 5: followed by
                // that column's text.
                _hiCheckbox.Checked = Convert.ToBoolean(dr[this._fieldName]);
                _hiCheckbox.Value = Convert.ToString(dr["userGroupID"]) + ":" + Convert.ToString(dr[0]);
            }
        }

        /// <summary>
        /// Delete button per row. This override supplies the command argument as userGroupID:email;
        /// for example, group 5 and email e gives 5:e.
        /// </summary>
        private class CTemplateDeleteNotification : CTemplateExImageButton
        {
            public CTemplateDeleteNotification(
                string text,
                EventHandler evtHandler,
                bool enable,
                DataGrid parentDataGrid) : base(text, evtHandler, enable, parentDataGrid)
            {
            }

            protected override string GetCommandArgument(ref DataRow dr)
            {
                return Convert.ToString(dr["userGroupID"]) + ":" + Convert.ToString(dr["email"]);
            }
        }

        /// <summary>
        /// Looks up the row's user group and shows its name in italics, HTML-encoded.
        /// </summary>
        private class CTemplateSolutionName : CDataGridTemplate
        {
            public CTemplateSolutionName()
            {
            }

            public override void InstantiateIn(Control container)
            {
                LiteralControl _literalControl = new LiteralControl();
                _literalControl.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(_literalControl);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl _literalControl = (LiteralControl)sender;
                DataGridItem container =
                    (DataGridItem)_literalControl.NamingContainer;

                // Every row binding calls DataInterface.GetUserGroups(true) and filters the result
                // with a DataTable Select expression built from the integer userGroupID, such as
                // userGroupID=5. The name of the first match is used.
                UserGroupList.UserGroupRow[] dr =
                    (UserGroupList.UserGroupRow[])DataInterface.GetUserGroups(true).UserGroup.Select(
                        "userGroupID=" + ((PellaLor.Enterprise.Data.NotificationList.NotificationEntityRow)container.DataItem).userGroupID);

                _literalControl.Text = "<i>" + HttpUtility.HtmlEncode(dr[0].name) + "</i>";
            }
        }

        /// <summary>
        /// Sets row styling, then adds up to ten columns in a fixed order. Each column takes the
        /// next state with i++ and is skipped when that state is HIDDEN. GetTypedDataSet reads
        /// cells by position, so it depends on the first nine columns all being present in this
        /// order.
        /// </summary>
        public override void CreateColumns()
        {
            this.InitializeColumns();

            this.AlternatingItemStyle.CssClass = "";
            this.AlternatingItemStyle.BackColor = Color.FromArgb(255, 255, 255);
            this.CellPadding = 4;
            this.CellSpacing = 1;

            int i = 0;

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 8, TEXT[8]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                _column.ItemTemplate = new CTemplateSolutionName();
                // Unlike HIDDEN, INVISIBLE still adds the column, so later cell positions stay
                // fixed, but the column is not rendered.
                _column.Visible = !(this._columnStates[i - 1] == ColumnState.INVISIBLE);
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                BoundColumn _column = new BoundColumn();
                // The group ID column is added but not rendered. GetTypedDataSet reads it back
                // from cell 1.
                _column.Visible = false;
                _column.DataField = "userGroupID";
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                // Reuses the mailbox grid's encoding column, so the email is HTML-encoded in the
                // cell. GetTypedDataSet decodes it again when reading it back.
                BoundColumn _column = new DataGridMailboxes.EncodedBoundColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 0, TEXT[0]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                _column.DataField = "email";
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkStatDaily
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 1, TEXT[1]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkStatDaily", 
                    "statDaily");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkStatWeekly
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 2, TEXT[2]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkStatWeekly",
                    "statWeekly");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkStatMonthly
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 3, TEXT[3]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkStatMonthly",
                    "statMonthly");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkUpdateAvailable
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 4, TEXT[4]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkUpdateAvailable",
                    "updateAvailable");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkExceptionInfo
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 5, TEXT[5]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkExceptionInfo",
                    "exceptionInfo");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkNewsInfo
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 6, TEXT[6]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateCheckboxColumn(
                    "_chkNewsInfo",
                    "newsInfo");
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 7, TEXT[7]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                // The button text reuses header index 7. AdministrationState is passed as the
                // enable flag, and clicks go to _btnDeleteNotificationEntry_Click.
                _column.ItemTemplate = new CTemplateDeleteNotification(
                    TextResourceBase.GetText(this._languageID, TEXT_SECTION, 7, TEXT[7]),
                    new EventHandler(_btnDeleteNotificationEntry_Click),
                    this.AdministrationState, this);
                this.Columns.Add(_column);
            }

            this._columnsCreated = true;
        }

        /// <summary>
        /// Turns a delete button click into this grid's DeleteCommand, with command name DELETE and
        /// the button's CommandArgument. The item is null, so handlers must identify the row from
        /// the argument. Senders that are not an ExImageButton are ignored.
        /// </summary>
        private void _btnDeleteNotificationEntry_Click(object sender, EventArgs e)
        {
            ExImageButton _image = sender as ExImageButton;
            if (_image != null)
            {
                this.OnDeleteCommand(new DataGridCommandEventArgs(null, this, new CommandEventArgs("DELETE", _image.CommandArgument)));
            }
        }

        /// <summary>
        /// Builds a new NotificationList from the grid's current rows rather than from the bound
        /// source. For each row it reads the group ID from cell 1, the email from cell 2, and the
        /// flags from the checkboxes in cells 3 to 8; any flag with no checkbox found keeps its
        /// default of true. Load mode wraps the adds, and AcceptChanges marks the rows Unchanged,
        /// so the result carries no pending inserts.
        /// </summary>
        public NotificationList GetTypedDataSet()
        {
            NotificationList _output = new NotificationList();
            _output.NotificationEntity.BeginLoadData();

            foreach (DataGridItem _item in this.Items)
            {
                int _userGroupID = -1;
                string _email = "";
                bool _chkStatDaily = true, _chkStatWeekly = true, _chkStatMonthly = true, _chkUpdateAvailable = true, _chkExceptionInfo = true, _chkNewsInfo = true;

                for (int _i = 0, _iLen = _item.Cells.Count; _i < _iLen; _i++)
                {
                    if (_i == 1)
                    {
                        // Convert.ToInt32 throws a FormatException if the cell text is not an
                        // integer.
                        _userGroupID = Convert.ToInt32(_item.Cells[_i].Text);
                        continue;
                    }

                    if (_i == 2)
                    {
                        // This is the rendered cell text, so characters HTML-encoded by the
                        // BoundColumn are decoded; an empty value is rendered as &nbsp;.
                        string _cellText = _item.Cells[_i].Text;
                        _email = _cellText == "&nbsp;" ? "" : HttpUtility.HtmlDecode(_cellText);
                        continue;
                    }

                    // Only cells whose first control is an HtmlInputCheckBox reach the switch, and
                    // the cell index decides which flag the checkbox sets.
                    if (_item.Cells[_i].Controls[0] is HtmlInputCheckBox)
                    {
                        HtmlInputCheckBox _ctrl = (HtmlInputCheckBox)_item.Cells[_i].Controls[0];

                        switch (_i)
                        {
                            case 3:
                                _chkStatDaily = _ctrl.Checked;
                                continue;
                            case 4:
                                _chkStatWeekly = _ctrl.Checked;
                                continue;
                            case 5:
                                _chkStatMonthly = _ctrl.Checked;
                                continue;
                            case 6:
                                _chkUpdateAvailable = _ctrl.Checked;
                                continue;
                            case 7:
                                _chkExceptionInfo = _ctrl.Checked;
                                continue;
                            case 8:
                                _chkNewsInfo = _ctrl.Checked;
                                continue;
                        }
                    }
                }

                // Arguments follow the order used here: email, the six flags, then userGroupID.
                _output.NotificationEntity.AddNotificationEntityRow(
                    _email,
                    _chkStatDaily,
                    _chkStatWeekly,
                    _chkStatMonthly,
                    _chkUpdateAvailable,
                    _chkExceptionInfo,
                    _chkNewsInfo,
                    _userGroupID);
            }
            _output.NotificationEntity.EndLoadData();
            _output.NotificationEntity.AcceptChanges();

            return _output;
        }
    }
}
