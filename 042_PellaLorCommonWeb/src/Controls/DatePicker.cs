/*
 * Renders a date entry made of three text boxes for year, month and day, plus a hidden input that
 * a jQuery UI datepicker attaches to. CreateChildControls builds the boxes. The Date property
 * reads and writes them as one DateTime. OnPreRender copies the Enabled flag onto the boxes and
 * registers the localized calendar script. When the user picks a day in the popup, the script
 * splits the chosen yyyy-mm-dd string and fills the three boxes, so on postback the Date getter
 * reads only the text boxes, never the hidden input.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Represents a date picker
    /// </summary>
    public sealed class DatePicker : JQueryUIControl
    {
        /// <summary>
        /// Year, month and day boxes; these are the only source the Date getter reads.
        /// </summary>
        private TextBox _txtYear;
        private TextBox _txtMonth;
        private TextBox _txtDay;
        /// <summary>
        /// Hidden input the datepicker script is bound to; the Date setter keeps it as yyyy-MM-dd,
        /// but the getter never reads it.
        /// </summary>
        private HtmlInputHidden _hdnDate;

        /// <summary>
        /// Creates an instance of PellaLor.Common.Web.Controls.DatePicker.
        /// </summary>
        public DatePicker()
        {

        }

        /// <summary>
        /// Gets or sets a value indicating whether the control allows editing.
        /// </summary>
        /// <value>true if the control allows editing, otherwise false</value>
        public bool Enabled
        {
            get
            {
                // An absent entry means the property was never set, so the control counts as
                // enabled by default.
                object enabled = ViewState["Enabled"];
                return enabled == null || Convert.ToBoolean(enabled);
            }
            set
            {
                ViewState["Enabled"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>DateTime.MinValue if no date is selected or the date selected.</value>
        public DateTime Date
        {
            get
            {
                // Builds the child controls if needed, so reading Date before CreateChildControls
                // has run still finds the boxes.
                EnsureChildControls();
                DateTime date = DateTime.MinValue;

                // Joins the trimmed parts as year-month-day, e.g. 2024, 3, 5 becomes "2024-3-5".
                // An impossible date such as 2023-2-30, or any empty box, makes TryParse fail.
                if (!DateTime.TryParse(_txtYear.Text.Trim() + "-" + _txtMonth.Text.Trim() + "-" + _txtDay.Text.Trim(), out date))
                {
                    // On a failed parse all three boxes are blanked, so merely reading Date also
                    // clears partial or invalid input before it is rendered back.
                    _txtYear.Text = String.Empty;
                    _txtMonth.Text = String.Empty;
                    _txtDay.Text = String.Empty;

                    date = DateTime.MinValue;
                }

                return date;
            }
            set
            {
                EnsureChildControls();

                // DateTime.MinValue is the "no date" marker, so it is written as empty boxes and
                // an empty hidden value rather than as year 1.
                if (value != DateTime.MinValue)
                {
                    // Parts are written without zero padding, e.g. March gives "3", while the
                    // hidden input gets the padded yyyy-MM-dd form.
                    _txtYear.Text = Convert.ToString(value.Year);
                    _txtMonth.Text = Convert.ToString(value.Month);
                    _txtDay.Text = Convert.ToString(value.Day);
                    _hdnDate.Value = value.ToString("yyyy-MM-dd");
                }
                else
                {
                    _txtYear.Text = String.Empty;
                    _txtMonth.Text = String.Empty;
                    _txtDay.Text = String.Empty;
                    _hdnDate.Value = String.Empty;
                }
            }
        }

        /// <summary>
        /// Creates the Server controls for this control.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Fixed IDs give stable client IDs. The script in OnPreRender uses those IDs, and they
            // let posted values land back in the same boxes.
            _txtYear = new TextBox();
            _txtYear.ID = "_txtYear";
            // MaxLength limits typing to four digits for the year and two for the month and the
            // day.
            _txtYear.MaxLength = 4;
            _txtYear.Width = Unit.Pixel(32);

            _txtMonth = new TextBox();
            _txtMonth.ID = "_txtMonth";
            _txtMonth.MaxLength = 2;
            _txtMonth.Width = Unit.Pixel(16);

            _txtDay = new TextBox();
            _txtDay.ID = "_txtDay";
            _txtDay.MaxLength = 2;
            _txtDay.Width = Unit.Pixel(16);

            _hdnDate = new HtmlInputHidden();
            _hdnDate.ID = "_hdnDate";
            
            // Add order is render order: year, month and day separated by literal dashes, then the
            // hidden input.
            Controls.Add(this._txtYear);
            Controls.Add(new LiteralControl(" - "));
            Controls.Add(this._txtMonth);
            Controls.Add(new LiteralControl(" - "));
            Controls.Add(this._txtDay);
            Controls.Add(this._hdnDate);
        }

        /// <summary>
        /// Registers the client script of the date picker before rendering.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // A hidden control gets neither the Enabled sync nor a script.
            if (Visible)
            {
                // Enabled is copied onto each box on every render, so changing it late in the page
                // cycle still takes effect.
                _txtYear.Enabled = _txtMonth.Enabled = _txtDay.Enabled = Enabled;

                // A disabled picker gets no calendar script, so only the disabled boxes render.
                if (Enabled)
                {
                    // Short day names are the first two characters of each localized name. A name
                    // shorter than two characters makes Substring throw
                    // ArgumentOutOfRangeException.
                    StringBuilder dayNamesMin = new StringBuilder(128);
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.SUN).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.MON).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.TUE).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.WED).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.THU).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.FRI).Substring(0, 2) + "',");
                    dayNamesMin.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.SAT).Substring(0, 2) + "'");

                    // Full localized day names, Sunday first, joined as quoted items for the
                    // dayNames array.
                    StringBuilder dayNames = new StringBuilder(128);
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.SUN) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.MON) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.TUE) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.WED) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.THU) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.FRI) + "',");
                    dayNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.SAT) + "'");

                    // Twelve localized month names in calendar order, joined as quoted items for
                    // the monthNames array.
                    StringBuilder monthNames = new StringBuilder(128);
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.JANUARY) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.FEBRUARY) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.MARCH) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.APRIL) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.MAY) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.JUNE) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.JULY) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.AUGUST) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.SEPTEMBER) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.OCTOBER) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.NOVEMBER) + "',");
                    monthNames.Append("'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.DECEMBER) + "'");

                    // In jQuery UI, dateFormat 'yy-mm-dd' gives a four-digit year, so onSelect can
                    // split the string on '-'; e.g. "2024-03-05" fills 2024, 03 and 05. firstDay:1
                    // starts each week on Monday, and buttonImageOnly makes the calendar image
                    // itself the trigger.
                    string script = "<script type=\"text/javascript\">\n<!--\n"
                        + "jQuery(document).ready(function()" 
                        + "{jQuery('#" + _hdnDate.ClientID + "').datepicker(" 
                        + "{dateFormat:'yy-mm-dd'" 
                        + ",showOn:'button'"
                        + ",onSelect:function(date)"
                        + "{var d=date.split('-');"
                        + "jQuery('#" + _txtYear.ClientID + "').val(d[0]);"
                        + "jQuery('#" + _txtMonth.ClientID + "').val(d[1]);"
                        + "jQuery('#" + _txtDay.ClientID + "').val(d[2]);}"
                        + ",buttonImage:'" + ASPNetHelper.GetSolutionWebImage("calendar.gif") + "'" 
                        + ",buttonImageOnly:true" 
                        + ",showStatus:false" 
                        + ",speed:''" 
                        + ",nextText:'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.NEXT_MONTH) + "'" 
                        + ",prevText:'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.PREVIOUS_MONTH) + "'"
                        + ",currentText:'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.TODAY) + "'"
                        + ",monthNames:[" + monthNames.ToString() + "]"
                        + ",clearText:''"
                        + ",closeText:'" + CommonPhrases.GetText(this.LanguageID, CommonPhrases.CLOSE) + "'"
                        + ",dayNames:[" + dayNames.ToString() + "]"
                        + ",firstDay:1"
                        + ",changeFirstDay:false"
                        + ",dayNamesMin:[" + dayNamesMin.ToString() + "]})});\n"
                        + "// -->\n</script>";

                    // The key includes this control's ClientID, so each picker on a page registers
                    // its own script block.
                    ASPNetHelper.RegisterClientScriptBlock(this.Page, "DatePicker" + this.ClientID, script);
                }
            }
        }    
    }
}
