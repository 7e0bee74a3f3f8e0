/*
 * Shows core log entries in five columns: timestamp, type, handle, message ID and message. They
 * are added after the base class applies the shared grid styling. A column appears only when its
 * slot in the five-entry column-state array is not HIDDEN. The message ID and message cells are
 * filled at data binding by templates that read named fields from each row.
 */
using System;

using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	public class DataGridCoreLogFile : DataGridLogFileBase
	{
		/// <summary>
		/// Five slots, one for each column block below, in the same order.
		/// </summary>
		public DataGridCoreLogFile() : base(new ColumnState[5]) {
		}

		public override void CreateColumns() {
			base.CreateColumns();
			int col = 0;

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				BoundColumn boundCol = new BoundColumn();
				boundCol.Visible = true;
				boundCol.DataField = "DateTime";
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 0, DataGridLogFileBase.TEXT[0]);

				this.Columns.Add(boundCol);
			}

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				BoundColumn boundCol = new BoundColumn();
				boundCol.Visible = true;
				boundCol.DataField = "Type";
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 1, DataGridLogFileBase.TEXT[1]);

				this.Columns.Add(boundCol);
			}

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				BoundColumn boundCol = new BoundColumn();
				boundCol.Visible = true;
				boundCol.DataField = "Handle";
				// Uses header index 4 of the shared TEXT table, so the fallback header is
				// "Handle".
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 4, DataGridLogFileBase.TEXT[4]);

				this.Columns.Add(boundCol);
			}

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				TemplateColumn tempCol = new TemplateColumn();
				tempCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 5, DataGridLogFileBase.TEXT[5]);
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
				tempCol.ItemTemplate = new DataGridCoreLogFile.CTemplateMessageID();

				this.Columns.Add(tempCol);
			}

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				// message
				TemplateColumn tempCol = new TemplateColumn();
				tempCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 3, DataGridLogFileBase.TEXT[3]);
				tempCol.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
				tempCol.ItemTemplate = new DataGridLogFileBase.CTemplateMessage();

				this.Columns.Add(tempCol);
			}
		}

		/// <summary>
		/// Cell template that writes the row's MessageID field into a literal control when the row
		/// is bound.
		/// </summary>
		protected class CTemplateMessageID : DataGrid.CDataGridTemplate {
			public CTemplateMessageID() {
			}

			public override void InstantiateIn(Control container) {
				LiteralControl cbState = new LiteralControl();

				cbState.DataBinding += new System.EventHandler(OnDataBinding);

				container.Controls.Add(cbState);
			}

			public void OnDataBinding(Object sender, System.EventArgs e) {
				LiteralControl lit = (LiteralControl)sender;
				DataGridItem container = (DataGridItem)lit.NamingContainer;
				// The cast needs bound items to be DataRowView, as produced by binding a DataTable
				// or DataView. Any other item type throws here.
				DataRowView drv = (DataRowView)container.DataItem;

				// Convert.ToString turns a DBNull or null field into an empty string before
				// formatting.
				lit.Text = this.FormatStringForHTML(System.Convert.ToString(drv["MessageID"]));
			}
		}
	}
}
