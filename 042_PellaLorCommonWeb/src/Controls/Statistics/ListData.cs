/*
 * Renders a small HTML summary table of statistics from a bound DataSet, DataTable or DataRow
 * array. Data binding triggers CreateBoundData, which totals the Processed, Blocked and Ignored
 * columns. It then appends table rows for those totals, plus optional spam-ratio, money-saved and
 * time-saved rows, into a StringBuilder kept on the control. Render later writes that buffer
 * inside a span and swaps each cid: image placeholder for the matching icon URL. If DataBind was
 * never called, or DataSource is null, the span is empty.
 */
using System;
using System.Text;
using System.Data;
using System.IO;

using PellaLor.Common.Web.Controls.Resources.Text;
using PellaLor.Common.Datatypes;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls.Statistics
{
	[ParseChildren(false)]
	public sealed class ListData : Control
	{
		private const string DATA_PROCESSED_FIELD = "Processed";
		private const string DATA_BLOCKED_FIELD = "Blocked";
		private const string DATA_IGNORED_FIELD = "Ignored";

		private int _langID = 2057;
		/// <summary>
		/// Holds the markup from the latest successful data binding. Render and InnerHtml both read
		/// it, and CreateBoundData clears it before rebuilding.
		/// </summary>
		private readonly StringBuilder _htmlStringBuilder = new StringBuilder();				

		private string _titleString = string.Empty;				
		private bool GenerateRatioBool = true;
		private bool GenerateTimeSavedBool = true;
		private bool GenerateMoneySavedBool = true;
		/// <summary>
		/// Amount credited per blocked item in the money-saved row; with this default, 1000 blocked
		/// gives 40.00.
		/// </summary>
		private double _dblMoneySavedRatio = 0.04;
		private string _moneySavedCurrencySymbol = "$";
		private object dataSource;
		private DataSourceType type;
		private Guid _usergroupID = Guid.Empty;

		/// <summary>
		/// Set by the UsergroupID setter, so rows are filtered only when a group was assigned, even
		/// if that group is Guid.Empty.
		/// </summary>
		private bool _usergroupIDGiven;
		private bool _showInformationIcon = true;

		public object DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				// The order of the type checks decides the recorded kind. A null value matches
				// this first branch and is stored as the DataSet kind; CreateBoundData then
				// returns early for it. Any type not listed throws ArgumentException.
				if (value == null || value is DataSet)
				{
					dataSource = value;
					type = DataSourceType.adDataSet;
				}
				else if (value == null || value is DataTable)
				{
					dataSource = value;
					type = DataSourceType.adDataTable;
				}
				else if (value == null || value is DataRow[])
				{
					dataSource = value;
					type = DataSourceType.adDataRows;
				}
				else
				{
					throw new ArgumentException("DataSource must be assigned a DataTable");
				}
			}
		}
		public string InnerHtml
		{
			get
			{
				return _htmlStringBuilder.ToString();
			}

		}
		public Guid UsergroupID { get { return _usergroupID; } set { _usergroupID = value; _usergroupIDGiven = true; } }
		public double MoneySavedRatio { get { return _dblMoneySavedRatio; } set { _dblMoneySavedRatio = value; } }
		public string MoneySavedCurrencySymbol { get { return _moneySavedCurrencySymbol; } set { _moneySavedCurrencySymbol = value; } }
		public string Title { get { return _titleString; } set { _titleString = value; } }
		public bool CreateSPAMRatio { get { return GenerateRatioBool; } set { GenerateRatioBool = value; } }
		public bool CreateTimeSaved { get { return GenerateTimeSavedBool; } set { GenerateTimeSavedBool = value; } }
		public bool CreateMoneySaved { get { return GenerateMoneySavedBool; } set { GenerateMoneySavedBool = value; } }
		public int LanguageID { get { return _langID; } set { _langID = value; } }
		public bool ShowInformationIcon
		{
			get { return _showInformationIcon; }
			set { _showInformationIcon = value; }
		}

		public Stream BlockedIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\blocked.gif");
				// Each read opens a new read-only FileStream on the icon file, which the caller
				// owns and must dispose. A missing file makes the FileStream constructor throw.
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public string BlockedIconUrl
		{
			get
			{
				// Site-root relative URL of the same icon; Render substitutes it for the
				// cid:blocked placeholder in the built markup.
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/blocked.gif");
			}
		}

		public Stream IgnoredIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\ignored.gif");
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public string IgnoredIconUrl
		{
			get
			{
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/ignored.gif");
			}
		}

		public Stream ProcessedIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\processed.gif");
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public string ProcessedIconUrl
		{
			get
			{
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/processed.gif");
			}
		}

		public Stream MoneySavedIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\moneysaved.gif");
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public string MoneySavedIconUrl
		{
			get
			{
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/moneysaved.gif");
			}
		}

		public Stream TimeSavedIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\timesaved.gif");
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}
		public string TimeSavedIconUrl
		{
			get
			{
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/timesaved.gif");
			}
		}

		public Stream SpamRatioIconStream
		{
			get
			{
				string path = Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Web\\Images\\Statistics\\Icons\\spamratio.gif");
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}
		public string SpamRatioIconUrl
		{
			get
			{
				return ASPNetHelper.XHTML_UrlEncode("/Resources/Common/Web/Images/Statistics/Icons/spamratio.gif");
			}
		}

		/// <summary>
		/// Throws ArgumentException naming the first missing column, checked in the order
		/// Processed, Blocked, Ignored; otherwise returns true. The ref parameter is never
		/// reassigned here.
		/// </summary>
		private static bool ValidateDataTable(ref DataTable dt)
		{
			if (!dt.Columns.Contains(DATA_PROCESSED_FIELD))
			{
				throw new ArgumentException("DataTable does not contain the DataProcessedField", "DataProcessedField");
			}
			if (!dt.Columns.Contains(DATA_BLOCKED_FIELD))
			{
				throw new ArgumentException("DataTable does not contain the DataBlockedField", "DataBlockedField");
			}
			if (!dt.Columns.Contains(DATA_IGNORED_FIELD))
			{
				throw new ArgumentException("DataTable does not contain the DataIgnoredField", "DataIgnoredField");
			}
			return true;
		}

		private enum DataSourceType
		{
			adDataSet,
			adDataTable,
			adDataRows
		}

		/// <summary>
		/// Returns without touching the buffer when no data source is set, so markup from an
		/// earlier binding stays in place.
		/// </summary>
		private void CreateBoundData()
		{
			if (dataSource == null)
			{
				return;
			}
			string phraseGenericTotal = StatisticsTextResource.GetText(LanguageID, 7);
			string phraseBlocked = StatisticsTextResource.GetText(LanguageID, 6);
			string phraseIgnored = StatisticsTextResource.GetText(LanguageID, 5);
			string phraseSpamRatio = StatisticsTextResource.GetText(LanguageID, 4);
			string phraseTimeSaved = StatisticsTextResource.GetText(LanguageID, 8);
			string phraseTimeSavedInMinutes = StatisticsTextResource.GetText(LanguageID, 9);
			string phraseTimeSavedInHours = StatisticsTextResource.GetText(LanguageID, 10);
			string phraseTimeSavedInDays = StatisticsTextResource.GetText(LanguageID, 11);
			string phraseTimeSavedInWeeks = StatisticsTextResource.GetText(LanguageID, 12);
			string phraseTimeSavedInMonths = StatisticsTextResource.GetText(LanguageID, 13);
			string phraseTimeSavedInYears = StatisticsTextResource.GetText(LanguageID, 14);
			StatisticsTextResource.GetText(LanguageID, 15);
			string phraseMoneySaved = StatisticsTextResource.GetText(LanguageID, 16);

			#region Build InnerHtml
			// Resetting Length empties the buffer, so repeated DataBind calls replace the table
			// instead of appending a second one.
			_htmlStringBuilder.Length = 0;
			_htmlStringBuilder.Append("<table border=0 cellspacing=\"2\" width=\"250\" style=\"background-color:#efefef;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\">");
			// Add Title
			_htmlStringBuilder.Append("<tr><td colspan=\"2\"><span style=\"white-space:nowrap;font-weight:bold;padding-bottom:6px;\">" + Title + "</span></td><td style=\"vertical-align:top;text-align:right;\">" + (_showInformationIcon ? "<img src=\"images/information_14x14.gif\" style=\"border-width:0px;\"/>" : "") + "</td></tr>");
			// Add Body
			#region Add Stats Lines
			DataRow[] dataRows;
			if (type == DataSourceType.adDataSet)
			{
				DataSet ds = dataSource as DataSet;
				// Only the table named StatisticsData is read. If that table is absent, dt is null
				// and ValidateDataTable throws NullReferenceException.
				DataTable dt = ds.Tables["StatisticsData"];
				ValidateDataTable(ref dt);
				if (_usergroupIDGiven)
				{
					// Compares the usergroupID column, converted to a string, with the Guid's
					// default string form. Sorting by TimeStamp ascending keeps rows with equal
					// timestamps adjacent for the totaling loop below.
					dataRows = dt.Select("Convert(usergroupID,'System.String')='" + _usergroupID + "'", "TimeStamp ASC");
				}
				else
				{
					dataRows = dt.Select("", "TimeStamp ASC");
				}
			}
			else if (type == DataSourceType.adDataTable)
			{
				DataTable dt = dataSource as DataTable;
				ValidateDataTable(ref dt);
				if (_usergroupIDGiven)
				{
					dataRows = dt.Select("Convert(usergroupID,'System.String')='" + _usergroupID + "'", "TimeStamp ASC");
				}
				else
				{
					dataRows = dt.Select("", "TimeStamp ASC");
				}
			}
			else
			{
				// A DataRow array is used in its given order, with no column check, filter or
				// sort. The per-timestamp grouping below therefore depends on the caller ordering
				// the rows by TimeStamp.
				dataRows = dataSource as DataRow[];
			}
			DateTime currentDateTime = DateTime.MinValue;
			long totalProcessed = 0;
			long totalBlocked = 0;
			long totalIgnored = 0;
			long tempTotalProcessed = 0;
			long tempTotal;
			// Processed is counted once per distinct TimeStamp, using the largest value among the
			// rows that share it. Blocked and Ignored are summed over every row, and DBNull cells
			// add nothing. Example: rows (t1, 50), (t1, 80), (t2, 30) give Processed 80 + 30 =
			// 110. TimeStamp must be a non-null DateTime, or the cast throws InvalidCastException.
			foreach (DataRow dr in dataRows)
			{
				if (currentDateTime != (DateTime)dr["TimeStamp"])
				{
					currentDateTime = (DateTime)dr["TimeStamp"];
					totalProcessed += tempTotalProcessed;
					tempTotalProcessed = 0;
				}

				tempTotal = 0;

				if (dr[DATA_PROCESSED_FIELD] != DBNull.Value)
				{
					tempTotal = Convert.ToInt64(dr[DATA_PROCESSED_FIELD]);
					if (tempTotal > tempTotalProcessed) tempTotalProcessed = tempTotal;
				}
				if (dr[DATA_BLOCKED_FIELD] != DBNull.Value)
				{
					tempTotal = Convert.ToInt64(dr[DATA_BLOCKED_FIELD]);
					totalBlocked += tempTotal;
				}
				if (dr[DATA_IGNORED_FIELD] != DBNull.Value)
				{
					tempTotal = Convert.ToInt64(dr[DATA_IGNORED_FIELD]);
					totalIgnored += tempTotal;
				}
			}
			// Adds the final group's maximum, which no later timestamp change inside the loop
			// would flush.
			totalProcessed += tempTotalProcessed;
			tempTotalProcessed = 0;

			#region Processed
			// The cid: image sources are placeholders that Render replaces with the icon URLs.
			_htmlStringBuilder.Append("<tr><td style=\"width:26px;vertical-align:top;\"><img src=\"cid:processed\" /></td>");
			_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseGenericTotal);
			_htmlStringBuilder.AppendFormat("<td style=\"vertical-align:top;text-align:right;\">{0}&nbsp;</td>", totalProcessed);
			_htmlStringBuilder.Append("</tr>");
			#endregion
			#region Blocked
			_htmlStringBuilder.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:blocked\" /></td>");
			_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseBlocked);
			_htmlStringBuilder.AppendFormat("<td style=\"vertical-align:top;text-align:right;\">{0}&nbsp;</td>", totalBlocked);
			_htmlStringBuilder.Append("</tr>");
			#endregion
			#region Ignored
			_htmlStringBuilder.Append("<tr><td style=\"vertical-align:top;width:26px;\"><img src=\"cid:ignored\" /></td>");
			_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseIgnored);
			_htmlStringBuilder.AppendFormat("<td style=\"vertical-align:top;text-align:right;\">{0}&nbsp;</td>", totalIgnored);
			_htmlStringBuilder.Append("</tr>");
			#endregion
			#region SPAM Ratio
			if (CreateSPAMRatio)
			{
				_htmlStringBuilder.Append("<tr>");
				_htmlStringBuilder.Append("<td style=\"vertical-align:top;width:26px;\"><img src=\"cid:spamratio\" /></td>");
				_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseSpamRatio);
				_htmlStringBuilder.Append("<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">");
				// Gives Blocked as a percentage of Processed: 30 blocked of 120 processed gives
				// 25. With both totals zero the division is NaN and shows 0. With Processed zero
				// and Blocked above zero it is infinity, which the clamp below turns into 100.
				// Convert.ToInt32 rounds to the nearest integer, taking halves to even.
				float spamRatio = (float)(Convert.ToDouble(totalBlocked) / Convert.ToDouble(totalProcessed) * 100);
				if (float.IsNaN(spamRatio))
				{
					spamRatio = 0;
				}
				if (spamRatio > 100)
				{
					spamRatio = 100;
				}
				_htmlStringBuilder.Append(Convert.ToString(Convert.ToInt32(spamRatio)));
				_htmlStringBuilder.Append("&nbsp;%&nbsp;</td></tr>");
			}
			#endregion
			#region Money Saved
			if (GenerateMoneySavedBool)
			{
				_htmlStringBuilder.Append("<tr>");
				_htmlStringBuilder.Append("<td style=\"vertical-align:top;width:26px;\"><img src=\"cid:moneysaved\" /></td>");
				_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseMoneySaved);
				_htmlStringBuilder.Append("<td style=\"white-space:nowrap;vertical-align:top;text-align:right;\">");
				double moneySaved = (Convert.ToDouble(totalBlocked) * _dblMoneySavedRatio);
				// The amount is formatted with two decimals in the selected language's number
				// format and placed after the currency symbol.
				_htmlStringBuilder.AppendFormat("{0} {1}", _moneySavedCurrencySymbol, Conversion.ConvertToCultureNumberFormat(moneySaved, 2, LanguageID));
				_htmlStringBuilder.Append("&nbsp;</td></tr>");
			}
			#endregion
			#region Time Saved
			if (CreateTimeSaved)
			{
				_htmlStringBuilder.Append("<tr>");
				_htmlStringBuilder.Append("<td style=\"vertical-align:top;width:26px;\"><img src=\"cid:timesaved\" /></td>");
				_htmlStringBuilder.AppendFormat("<td style=\"width:100%;vertical-align:top;white-space:nowrap;\">&nbsp;{0}:</td>", phraseTimeSaved);
				_htmlStringBuilder.Append("<td style=\"vertical-align:top;text-align:right;white-space:nowrap;\">");
				// Splits totalBlocked * 7 into mixed-radix parts by 60, 60, 24, 30 and 12, with
				// the variable names kept as given. Example: 100 blocked gives 700, which yields
				// seconds 40, minutes 11 and every larger part 0.
				long totalMinutes = totalBlocked * 7;
				int seconds = (int)(totalMinutes % 60);
				totalMinutes = (totalMinutes - seconds) / 60;
				int minutes = (int)(totalMinutes % 60);
				totalMinutes = (totalMinutes - minutes) / 60;
				int hours = (int)(totalMinutes % 24);
				totalMinutes = (totalMinutes - hours) / 24;
				int days = (int)(totalMinutes % 30);
				totalMinutes = (totalMinutes - days) / 30;
				int months = (int)(totalMinutes % 12);
				long years = (totalMinutes - months) / 12;
				// Leading zero parts are skipped, but once one part is written, every smaller part
				// is written too, even when zero. The final phrase is written unconditionally, so
				// the 700 example produces only the last two lines.
				bool addedMeasurement = false;
				if (years > 0)
				{
					_htmlStringBuilder.AppendFormat(phraseTimeSavedInYears + "&nbsp;<br/>", years);
					addedMeasurement = true;
				}
				if (months > 0 || addedMeasurement)
				{
					_htmlStringBuilder.AppendFormat(phraseTimeSavedInMonths + "&nbsp;<br/>", months);
					addedMeasurement = true;
				}
				if (days > 0 || addedMeasurement)
				{
					_htmlStringBuilder.AppendFormat(phraseTimeSavedInWeeks + "&nbsp;<br/>", days);
					addedMeasurement = true;
				}
				if (hours > 0 || addedMeasurement)
				{
					_htmlStringBuilder.AppendFormat(phraseTimeSavedInDays + "&nbsp;<br/>", hours);
					addedMeasurement = true;
				}
				if (minutes > 0 || addedMeasurement)
				{
					_htmlStringBuilder.AppendFormat(phraseTimeSavedInHours + "&nbsp;<br/>", minutes);
					addedMeasurement = true;
				}
				_htmlStringBuilder.AppendFormat(phraseTimeSavedInMinutes, seconds);
				_htmlStringBuilder.Append("&nbsp;</td></tr>");
			}
			#endregion
			#endregion
			// End
			_htmlStringBuilder.Append("</table>");
			#endregion
		}
		/// <summary>
		/// Builds the markup during data binding, so the control renders whatever the most recent
		/// DataBind produced.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			CreateBoundData();
		}
		protected override void Render(HtmlTextWriter writer)
		{
			try
			{
				// View state is switched off at render time; the output comes from the buffer, not
				// from restored state.
				EnableViewState = false;
				if (Visible)
				{
					Pair<string,string>[] mimeElements = new Pair<string,string>[]
					{
						new Pair<string,string>("cid:processed",ProcessedIconUrl),
						new Pair<string,string>("cid:ignored",IgnoredIconUrl),
						new Pair<string,string>("cid:blocked",BlockedIconUrl),
						new Pair<string,string>("cid:moneysaved",MoneySavedIconUrl),
						new Pair<string,string>("cid:timesaved",TimeSavedIconUrl),
						new Pair<string,string>("cid:spamratio",SpamRatioIconUrl)
					};
					writer.Write("<span id=\"" + ClientID + "\">");
					// Functions.Replace receives the buffer together with the placeholder-to-URL
					// pairs. The URL properties are evaluated again on every render.
					writer.Write(Functions.Replace(_htmlStringBuilder.ToString(), mimeElements));
					writer.Write("</span>");
				}
			}
			catch (Exception ex)
			{
				// Any exception during rendering is written into the page as text instead of
				// propagating. Anything already written, such as the opening span, stays in the
				// output.
				writer.Write("Failed to generate ListData:<br />");
				writer.Write(ex.Message);
			}
		}
	}
}
