/*
 * Shows activity log entries in a paged log grid. The base class applies the shared styling first,
 * then four columns are added in a fixed order: timestamp, type, status and message. A column is
 * added only when its slot in the four-entry column-state array is not HIDDEN.
 */
using System;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration.Controls.Data
{
	public class DataGridActivityLogFile : DataGridLogFileBase
	{
		/// <summary>
		/// The array length must equal the number of column blocks in CreateColumns, because each
		/// block reads the next slot in turn.
		/// </summary>
		public DataGridActivityLogFile() : base(new ColumnState[4]) {
		}

		public override void CreateColumns() {
			base.CreateColumns();
			int col = 0;

			// col++ advances for every block, whether or not the column is added. So slot 0 always
			// controls the timestamp and slot 3 always controls the message.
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
				boundCol.DataField = "Status";
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 2, DataGridLogFileBase.TEXT[2]);

				this.Columns.Add(boundCol);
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
	}
}
