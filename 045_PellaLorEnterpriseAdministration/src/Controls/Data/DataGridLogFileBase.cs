/*
 * Base for the log grids. Its CreateColumns applies shared styling, sorting and numeric paging,
 * and subclasses call it first before adding their own columns. TEXT_SECTION and TEXT give header
 * texts by index for every log grid, and CTemplateMessage fills a message cell from each bound
 * row.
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
	public class DataGridLogFileBase : DataGrid {
		protected static readonly string TEXT_SECTION = "SEMDataGridLogFile";
		/// <summary>
		/// Subclasses use these indices directly (0 for timestamp through 7 for assembly), so
		/// reordering or inserting entries changes their headers.
		/// </summary>
		protected static readonly string[] TEXT = new string[] {
																  "Timestamp",
																  "type",
																  "Status",
																  "Message",
																  "Handle",
																  "MessageID",
																  "ExceptionType",
																  "Assembly"
															  };

		public DataGridLogFileBase(ColumnState[] defaultColumnStates) : base(defaultColumnStates) {
		}
		
		/// <summary>Create the colums then the grid is loaded the first time</summary>
		public override void CreateColumns() {
			this.InitializeColumns();

			this.BorderColor = System.Drawing.Color.FromArgb(222, 223, 222);
			this.BorderStyle = BorderStyle.None;
			this.BorderWidth = Unit.Pixel(0);			
			this.BackColor = System.Drawing.Color.White;
			this.CellPadding = 6;
			this.GridLines = GridLines.Vertical;
			// No columns are generated from the data, so only the columns that subclasses add
			// after this method will appear.
			this.AutoGenerateColumns = false;
			this.ForeColor = System.Drawing.Color.Black;
			
			this.CssClass = "stats";
			this.Width = Unit.Percentage(95);

			this.AllowSorting = true;
			this.CellSpacing = 10;
			// Shows sixty rows per page, with up to 15 page-number links above and below the grid.
			this.AllowPaging = true;
			this.PageSize = 60;
			this.PagerStyle.Mode = PagerMode.NumericPages;
			this.PagerStyle.Font.Bold = true;
			this.PagerStyle.Position = PagerPosition.TopAndBottom;
			this.PagerStyle.HorizontalAlign = HorizontalAlign.Left;
			this.PagerStyle.PageButtonCount = 15;

			this.ItemStyle.ForeColor = System.Drawing.Color.Black;
			this.ItemStyle.BackColor = System.Drawing.Color.FromArgb(247, 247, 222);

			this.SelectedItemStyle.Font.Bold = true;
			this.SelectedItemStyle.ForeColor = System.Drawing.Color.White;
			this.SelectedItemStyle.BackColor = System.Drawing.Color.FromArgb(206, 93, 90);

			this.AlternatingItemStyle.BackColor = System.Drawing.Color.FromArgb(204, 238, 255);

			this.HeaderStyle.Font.Bold = true;
			this.HeaderStyle.BackColor = System.Drawing.Color.FromArgb(204, 204, 204);
		}

		/// <summary>
		/// Writes the row's Message field into a literal control at bind time, after passing it
		/// through FormatStringForHTML.
		/// </summary>
		protected class CTemplateMessage : DataGrid.CDataGridTemplate {
			public CTemplateMessage() {
			}

			public override void InstantiateIn(Control container) {
				LiteralControl cbState = new LiteralControl();

				cbState.DataBinding += new System.EventHandler(OnDataBinding);

				container.Controls.Add(cbState);
			}

			public void OnDataBinding(Object sender, System.EventArgs e) {
				LiteralControl lit = (LiteralControl)sender;
				DataGridItem container = (DataGridItem)lit.NamingContainer;
				// Needs DataRowView items, as from binding a DataTable or DataView. A source that
				// yields DataRow items would fail this cast.
				DataRowView drv = (DataRowView)container.DataItem;

				lit.Text = this.FormatStringForHTML(System.Convert.ToString(drv["Message"]));
			}
		}

	}
}
