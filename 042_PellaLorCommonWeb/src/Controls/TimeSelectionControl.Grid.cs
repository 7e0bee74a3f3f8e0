using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The web control of the weekly grid of hour flags: a table of a check box per day (row, Monday
    /// first) and hour (column), whose ticks are the selections [day, hour].
    /// </summary>
    public sealed partial class TimeSelectionControl
    {
        #region Fields

        private readonly ViewTypeEnum _viewType;
        private CheckBox[,] _checkBoxes;

        #endregion

        #region Constructors

        public TimeSelectionControl(ViewTypeEnum viewType)
        {
            _viewType = viewType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The way the grid is shown.
        /// </summary>
        public ViewTypeEnum ViewType
        {
            get { return _viewType; }
        }

        /// <summary>
        /// The days of the grid.
        /// </summary>
        public int Rows
        {
            get { return DAYS_IN_A_WEEK; }
        }

        /// <summary>
        /// The hours of a day of the grid.
        /// </summary>
        public int Columns
        {
            get { return HOURS_IN_A_DAY; }
        }

        /// <summary>
        /// The language of the day names.
        /// </summary>
        public int LanguageID
        {
            get
            {
                object languageIDObject = ViewState["LanguageID"];
                return languageIDObject == null ? 2057 : (int)languageIDObject;
            }
            set { ViewState["LanguageID"] = value; }
        }

        /// <summary>
        /// The ticked hours, [day, hour]; a grid of another size is read as far as it reaches.
        /// </summary>
        public bool[,] Selections
        {
            get
            {
                EnsureChildControls();
                bool[,] selections = new bool[Rows, Columns];
                for (int day = 0; day != Rows; day++)
                {
                    for (int hour = 0; hour != Columns; hour++)
                    {
                        selections[day, hour] = _checkBoxes[day, hour].Checked;
                    }
                }
                return selections;
            }
            set
            {
                EnsureChildControls();
                for (int day = 0; day != Rows; day++)
                {
                    for (int hour = 0; hour != Columns; hour++)
                    {
                        _checkBoxes[day, hour].Checked = value != null && day < value.GetLength(0) && hour < value.GetLength(1) && value[day, hour];
                    }
                }
            }
        }

        #endregion

        #region Control

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Table; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            _checkBoxes = new CheckBox[Rows, Columns];

            TableRow header = new TableRow();
            header.Cells.Add(new TableHeaderCell());
            for (int hour = 0; hour != Columns; hour++)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.Text = hour.ToString("00");
                header.Cells.Add(cell);
            }
            Controls.Add(header);

            for (int day = 0; day != Rows; day++)
            {
                TableRow row = new TableRow();
                TableHeaderCell dayCell = new TableHeaderCell();
                // the phrases of the days, Monday (39) to Sunday (45)
                dayCell.Text = CommonPhrases.GetText(LanguageID, 39 + day);
                row.Cells.Add(dayCell);
                for (int hour = 0; hour != Columns; hour++)
                {
                    CheckBox checkBox = new CheckBox();
                    checkBox.ID = "h" + day + "_" + hour;
                    _checkBoxes[day, hour] = checkBox;
                    TableCell cell = new TableCell();
                    cell.Controls.Add(checkBox);
                    row.Cells.Add(cell);
                }
                Controls.Add(row);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            foreach (CheckBox checkBox in _checkBoxes)
            {
                checkBox.Enabled = Enabled;
            }
        }

        #endregion
    }
}
