/*
 * Shows exception log entries in four columns: timestamp, exception type, assembly and message.
 * They are added in that order after the base class applies the shared grid styling. A column is
 * skipped when its slot in the four-entry column-state array is HIDDEN.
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
	public class DataGridExceptionLogFile : DataGridLogFileBase
	{
		/// <summary>
		/// Four slots, matching the four column blocks. A slot's position decides which column it
		/// controls.
		/// </summary>
		public DataGridExceptionLogFile() : base(new ColumnState[4]) {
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
				// Reads the ExceptionType field and uses header index 6 of the shared TEXT table.
				boundCol.DataField = "ExceptionType";
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 6, DataGridLogFileBase.TEXT[6]);

				this.Columns.Add(boundCol);
			}

			if (this._columnStates[col++] != ColumnState.HIDDEN) {
				BoundColumn boundCol = new BoundColumn();
				boundCol.Visible = true;
				boundCol.DataField = "Assembly";
				boundCol.HeaderText = Web.Text.TextResourceBase.GetText(_languageID, DataGridLogFileBase.TEXT_SECTION, 7, DataGridLogFileBase.TEXT[7]);

				this.Columns.Add(boundCol);
			}

			// The message cell uses the shared base template, which reads the Message field from a
			// DataRowView item.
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
