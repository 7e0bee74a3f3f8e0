using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Security;

namespace PellaLor.Enterprise.Web.Controls.Statistics
{
	/// <summary>
	/// A control displaying statistics data in a sorted list
	/// </summary>
	[
	ParseChildren(false)
	]
	public class ListData : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Kind of object held in DataSource, set by its setter and read when binding.
		/// </summary>
		private enum DataSourceType
		{
			adDataSet,
			adDataTable,
			adDataRows,
		}

        private static readonly string TEXT_SECTION = "SEMListData";
        /// <summary>
        /// Default labels, also used as fallbacks for the resource lookups. The order of entries is
        /// the resource index, so new entries go at the end.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
                                                                 "Processed",
                                                                 "Blocked",
                                                                 "Ignored",
                                                                 "Ratio",
                                                                 "Time saved",
                                                                 "seconds",
                                                                 "minutes",
                                                                 "hours",
                                                                 "days",
                                                                 "months",
                                                                 "years",
                                                                 "weeks",
                                                                 "Money saved",
                                                             };

		private string _dataProcessedField="Processed";
		private string _dataBlockedField="Blocked";
		private string _dataIgnoredField="Ignored";

        int _langID = PellaLor.Enterprise.Web.Text.TextResourceBase.DEFAULT_LANGUAGE;

		StringBuilder HtmlStringBuilder = new StringBuilder( 1024 );
		string _titleString="";
		bool GenerateRatioBool = true;
		bool GenerateTimeSavedBool=true;
		bool GenerateMoneySavedBool=true;

		/// <summary>
		/// Amount saved per blocked message. It is multiplied by the blocked total and rounded only
		/// by the display format.
		/// </summary>
		double _dblMoneySavedRatio=0.04;

		string _moneySavedCurrencySymbol="$";

		/// <summary>
		/// Only used once UserGroupID has been assigned, as recorded by _userGroupIDGiven.
		/// </summary>
		int _userGroupID = int.MinValue;
		bool _userGroupIDGiven = false;

        private string _txtProcessed = TEXT[0];
        private string _txtBlocked = TEXT[1];
        private string _txtIgnored = TEXT[2];
        private string _txtSpamRatio = TEXT[3];
        private string _txtTimeSaved = TEXT[4];

        private string _txtSeconds = TEXT[5];
        private string _txtMinutes = TEXT[6];
        private string _txtHours = TEXT[7];
        private string _txtDays = TEXT[8];
        private string _txtWeeks = TEXT[11];
        private string _txtMonths = TEXT[9];
        private string _txtYears = TEXT[10];
		
		private string _txtTitleAppend = "statistics";

        private string _txtMoneySaved = TEXT[12];

		/// <summary>
		/// Control class constructor, empty implementation
		/// </summary>
		public ListData()
		{
		}

		object dataSource;

		ListData.DataSourceType type;

		/// <summary>
		/// Set or get the hosted date source. Values from this is shown in the HTML generated in the <see cref="InnerHtml"/> property
		/// </summary>
		public virtual object DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				// A null value takes this first branch and is recorded as a DataSet source.
				// Binding returns on a null source before the kind is read.
				if (value == null || value is DataSet) 
				{
					dataSource = value;
					type = ListData.DataSourceType.adDataSet;
				} 
				else if (value == null || value is DataTable) 
				{
					dataSource = value;
					type = ListData.DataSourceType.adDataTable;
				}
				else if (value == null || value is DataRow[]) 
				{
					dataSource = value;
					type = ListData.DataSourceType.adDataRows;
				}
				else
				{
					throw new ArgumentException( "DataSource must be assigned a DataTable");
				}
			}
		}

		/// <summary>
		/// Read-only property for reading the generated HTML. Use this to save output time in the Form
		/// </summary>
		public string InnerHtml
		{
			get
			{
				return HtmlStringBuilder.ToString();
			}
		}

		/// <summary>
		/// UserGroupID. Set this to limit the search to a certain usergroup
		/// </summary>
		public int UserGroupID 
		{
			get 
			{
				return _userGroupID;
			}
			set 
			{
				_userGroupID=value;
				// The flag, not the value, turns filtering on, so assigning int.MinValue still
				// filters by that id.
				_userGroupIDGiven = true;
			}
		}

		/// <summary>
		/// Ratio used when calculating "money saved": $0.04 pr blocked mail
		/// </summary>
		public double MoneySavedRatio 
		{
			get 
			{
				return _dblMoneySavedRatio;
			}
			set 
			{
				_dblMoneySavedRatio=value;
			}
		}
		/// <summary>
		/// The currency symbol to be used in the money saved calculation
		/// </summary>
		public string MoneySavedCurrencySymbol 
		{
			get 
			{
				return _moneySavedCurrencySymbol;
			}
			set 
			{
				_moneySavedCurrencySymbol=value;
			}
		}
		/// <summary>
		/// The string to be displayed as the title of the generated HTML
		/// </summary>
		public string Title
		{
			get
			{
				return _titleString;
			}
			set
			{
				_titleString=value;
			}
		}

		/// <summary>
		/// Name of the Processed volumn from the assigned datasource. Should only be used when a supplying DataSet, DataTable or DataRow[] class
		/// </summary>
		public string DataProcessField
		{
			set
			{
				_dataProcessedField=value;
			}
			get
			{
				return _dataProcessedField;
			}
		} 

		/// <summary>
		/// Name of the Blocked volumn from the assigned datasource. Should only be used when a supplying DataSet, DataTable or DataRow[] class
		/// </summary>
		public string DataBlockedField
		{
			set
			{
				_dataBlockedField=value;
			}
			get
			{
				return _dataBlockedField;
			}
		}

		/// <summary>
		/// Name of the Ignored volumn from the assigned datasource. Should only be used when a supplying DataSet, DataTable or DataRow[] class
		/// </summary>
		public string DataIgnoredField
		{
			set
			{
				_dataIgnoredField=value;
			}
			get
			{
				return _dataIgnoredField;
			}
		}

		/// <summary>
		/// Text on Ratio row. Set this for translation support. Default value: "Ratio"
		/// </summary>
		public string TxtSPAMRatio
		{
			set
			{
				_txtSpamRatio=value;
			}
			get
			{
				return _txtSpamRatio;
			}
		}

		/// <summary>
		/// Text on Timesaved row. Set this for translation support. Default value: "Time saved"
		/// </summary>
		public string TxtTimeSaved
		{
			set
			{
				_txtTimeSaved=value;
			}
			get
			{
				return _txtTimeSaved;
			}
		}

		/// <summary>
		/// Text on MoneySaved row. Set this for translation support. Default value: "Money saved"
		/// </summary>
		public string TxtMoneySaved
		{
			set
			{
				_txtMoneySaved=value;
			}
			get
			{
				return _txtMoneySaved;
			}
		}

		/// <summary>
        /// Append this to Title when rendering the form. Default value: "statistics"
		/// </summary>
		public string TxtTitleAppend
		{
			set
			{
				_txtTitleAppend=value;
			}
			get
			{
				return _txtTitleAppend;
			}
		}

		/// <summary>
		/// Text on first row. Set this for translation support. Default value: "Processed"
		/// </summary>
		public string TxtProcessed 
		{
			get 
			{
				return _txtProcessed;
			}
			set 
			{
				_txtProcessed=value;
			}
		}
		
		/// <summary>
		/// Text on second row. Set this for translation support. Default value: "Blocked".
		/// </summary>
		public string TxtBlocked
		{
			set
			{
				_txtBlocked=value;
			}
			get
			{
				return _txtBlocked;
			}
		}

		/// <summary>
		/// Text on third row. Set this for translation support. Default value: "Ignored"
		/// </summary>
		public string TxtIgnored
		{
			get
			{
				return _txtIgnored;
			}
			set
			{
				_txtIgnored=value;
			}
		}

		/// <summary>
		/// Compute the Ratio row, computed by Blocked/Processed in percent. Default: true
		/// </summary>
		public bool CreateSPAMRatio 
		{
			get 
			{
				return GenerateRatioBool;
			}
			set 
			{
				GenerateRatioBool=value;
			}
		}

		/// <summary>
		/// Compute the TimeSaved row, computed by blocked * 7s. Default: true
		/// </summary>
		public bool CreateTimeSaved 
		{
			get 
			{
				return GenerateTimeSavedBool;
			}
			set 
			{
				GenerateTimeSavedBool=value;
			}
		}

		/// <summary>
		/// Compute the Moneysaved row, computed by Blocked * 0.04. Default: true
		/// </summary>
		public bool CreateMoneySaved 
		{
			get 
			{
				return GenerateMoneySavedBool;
			}
			set 
			{
				GenerateMoneySavedBool=value;
			}
		}

		public string TxtSeconds
		{
			get
			{
				return _txtSeconds;
			}
			set
			{
				_txtSeconds=value;
			}
		}

		public string TxtMinutes
		{
			get
			{
				return _txtMinutes;
			}
			set
			{
				_txtMinutes=value;
			}
		}

		public string TxtHours
		{
			get
			{
				return _txtHours;
			}
			set
			{
				_txtHours=value;
			}
		}
		
		public string TxtDays
		{
			get
			{
				return _txtDays;
			}
			set
			{
				_txtDays=value;
			}
		}
		
		public string TxtWeeks
		{
			get
			{
				return _txtWeeks;
			}
			set
			{
				_txtWeeks=value;
			}
		}
		
		public string TxtMonths
		{
			get
			{
				return _txtMonths;
			}
			set
			{
				_txtMonths=value;
			}
		}
		
		public string TxtYears
		{
			get
			{
				return _txtYears;
			}
			set
			{
				_txtYears=value;
			}
		}

		public int LanguageID
		{
			get { return _langID; }
			set { _langID = value; }
		}

		/// <summary>
		/// Validate the incoming DataSet
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		private bool ValidateDataSet( ref DataSet ds ) 
		{
			bool CanCompute=true;

			return CanCompute;
		}

		/// <summary>
		/// Validate the incoming DataTable
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		private bool ValidateDataTable( ref DataTable dt ) 
		{
			// A missing column throws an ArgumentException instead of making the result false, so
			// a return always means true.
			bool CanCompute=true;

			if( dt.Columns.Contains( _dataProcessedField )==false )
				throw new ArgumentException( "DataTable does not contain the DataProcessedField", "DataProcessedField" );
			if( dt.Columns.Contains( _dataBlockedField )==false )
				throw new ArgumentException( "DataTable does not contain the DataBlockedField", "DataBlockedField" );
			if( dt.Columns.Contains( _dataIgnoredField )==false )
				throw new ArgumentException( "DataTable does not contain the DataIgnoredField", "DataIgnoredField" );

			return CanCompute;
		}

		private void CreateBoundData() 
		{
            // Labels still holding their default text are loaded from the text resources on bind;
            // values assigned through the matching Txt properties are kept. The third argument must
            // equal the index into TEXT, and weeks sit at 11, after years.
            if( _txtProcessed == TEXT[0] ) _txtProcessed = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 0, TEXT[0] );
            if( _txtBlocked == TEXT[1] ) _txtBlocked = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 1, TEXT[1] );
            if( _txtIgnored == TEXT[2] ) _txtIgnored = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 2, TEXT[2] );
            if( _txtSpamRatio == TEXT[3] ) _txtSpamRatio = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 3, TEXT[3] );
            if( _txtTimeSaved == TEXT[4] ) _txtTimeSaved = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 4, TEXT[4] );

            if( _txtSeconds == TEXT[5] ) _txtSeconds = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 5, TEXT[5] );
            if( _txtMinutes == TEXT[6] ) _txtMinutes = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 6, TEXT[6] );
            if( _txtHours == TEXT[7] ) _txtHours = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 7, TEXT[7] );
            if( _txtDays == TEXT[8] ) _txtDays = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 8, TEXT[8] );
            if( _txtMonths == TEXT[9] ) _txtMonths = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 9, TEXT[9] );
            if( _txtYears == TEXT[10] ) _txtYears = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 10, TEXT[10] );
            if( _txtWeeks == TEXT[11] ) _txtWeeks = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 11, TEXT[11] );

            if( _txtMoneySaved == TEXT[12] ) _txtMoneySaved = PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( _langID, TEXT_SECTION, 12, TEXT[12] );

			// Returns before the builder is cleared, so with no data source InnerHtml and Render
			// keep what an earlier bind of this instance produced, or nothing.
			if(dataSource==null) return;

			// Cleared so that a second bind replaces the table instead of appending to it.
			HtmlStringBuilder.Length=0;
			HtmlStringBuilder.Append( "<table border=0 cellspacing=\"2\" width=\"100%\">");

			// Bind the right DataRows
			DataRow[] dr;
			DataSet ds;
			DataTable dt;

			if( type==ListData.DataSourceType.adDataSet ) 
			{
				ds = dataSource as DataSet;
				// A DataSet source must carry a table named "StatisticsData", otherwise the
				// validation below throws.
				dt = ds.Tables["StatisticsData"];
				// Validate the incoming DataTable
				ValidateDataTable( ref dt );

				if( _userGroupIDGiven )
				{
					// Filtering and sorting also need UserGroupID and TimeStamp columns, which
					// ValidateDataTable does not check.
					dr = dt.Select( "UserGroupID=" + _userGroupID, "TimeStamp ASC");
				}
				else 
				{
					// Don't search by UserGroup
					dr = dt.Select("", "TimeStamp ASC");
				}
			} 
			else if ( type==DataSourceType.adDataTable ) 
			{
				dt = dataSource as DataTable;
				ValidateDataTable( ref dt );
				if( _userGroupIDGiven ) 
				{
					dr = dt.Select( "UserGroupID=" + _userGroupID, "TimeStamp ASC" );
				} 
				else 
				{
					dr = dt.Select("", "TimeStamp ASC");
				}
			} 
			else 
			{
				dr = dataSource as DataRow[];
			}

			DateTime CurrentTimeStamp=DateTime.MinValue;
			long totalProcessed=0;
			long totalBlocked=0;
			long totalIgnored=0;
			long MinuteProcessed=0;
			long CurrentProcessed=0;
			// Processed is counted per TimeStamp group. Within a run of rows that share a
			// TimeStamp, only the largest value counts, and the group maxima are added up. For
			// example, rows (t1,10), (t1,12) and (t2,5) give 12 + 5 = 17. Blocked and ignored are
			// plain sums over every row.
			foreach( DataRow drow in dr ) 
			{
				// A group ends only when the TimeStamp changes, so rows with equal TimeStamp must
				// be adjacent. The Select calls sort by TimeStamp, but a DataRow[] source is
				// walked in the order given. TimeStamp must be a non-null DateTime, or the cast
				// throws.
				if( CurrentTimeStamp!=(DateTime)drow["TimeStamp"] ) 
				{
					CurrentTimeStamp= (DateTime)drow["TimeStamp"];
					totalProcessed+=MinuteProcessed;
					MinuteProcessed=0;
				}

				CurrentProcessed=0;
				if( drow[_dataProcessedField]!=DBNull.Value ) 
				{
					CurrentProcessed = Convert.ToInt64( (_dataProcessedField=="")? drow[0]:drow[_dataProcessedField] );
					if( CurrentProcessed > MinuteProcessed )
						MinuteProcessed = CurrentProcessed;
				}

				if( drow[ _dataBlockedField ]!=DBNull.Value ) 
				{
					CurrentProcessed = Convert.ToInt64( (_dataBlockedField=="")? drow[1]:drow[_dataBlockedField] );
					totalBlocked+= CurrentProcessed;
				}
				if( drow[ _dataIgnoredField ]!=DBNull.Value ) 
				{
					CurrentProcessed = Convert.ToInt64( (_dataIgnoredField=="")? drow[2]:drow[_dataIgnoredField] );
					totalIgnored += CurrentProcessed;
				}
			}
			// Adds the maximum of the last group, which the loop never closes. With no rows the
			// total stays 0.
			totalProcessed+=MinuteProcessed;
			MinuteProcessed=0;

			HtmlStringBuilder.Append( "<tr>" );
			HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/processed.gif") + "\" /></td>" );
			HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtProcessed );
			HtmlStringBuilder.AppendFormat( "<td align=\"right\">{0}&nbsp;</td>", totalProcessed );
			HtmlStringBuilder.Append( "</tr><tr>" );

			HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/blocked.gif") + "\" /></td>" );
			HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtBlocked );
			HtmlStringBuilder.AppendFormat( "<td align=\"right\">{0}&nbsp;</td>", totalBlocked );
			HtmlStringBuilder.Append( "</tr><tr>" );

			HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/ignored.gif") + "\" /></td>" );
			HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtIgnored );
			HtmlStringBuilder.AppendFormat( "<td align=\"right\">{0}&nbsp;</td>", totalIgnored );
			HtmlStringBuilder.Append( "</tr>" );
				
			if( CreateSPAMRatio ) 
			{
				HtmlStringBuilder.Append( "<tr>" );
				HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/spamratio.gif") + "\" /></td>" );
				HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtSpamRatio );
				HtmlStringBuilder.Append( "<td align=\"right\">" );

				// A zero over zero gives NaN, which is shown as 0. Blocked can exceed processed
				// because processed keeps only one maximum per group. With zero processed and some
				// blocked the quotient is infinity. Both of these cases are capped at 100. For
				// example, 30 blocked of 120 processed gives 25.
				float tmp = (float) ( Convert.ToDouble(totalBlocked) / Convert.ToDouble(totalProcessed) *100d );
				if( float.IsNaN( tmp ) )
					tmp = 0;
				else if( tmp > 100 )
					tmp = 100;

				// Convert.ToInt32 rounds half to even, so 12.5 is shown as 12 and 13.5 as 14.
				HtmlStringBuilder.Append( Convert.ToString( Convert.ToInt32( tmp ) ) );

				HtmlStringBuilder.Append( "&nbsp;%&nbsp;</td></tr>" );
			}
                
			if( GenerateMoneySavedBool ) 
			{
				HtmlStringBuilder.Append( "<tr>" );
				HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/moneysaved.gif") + "\" /></td>" );
				HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtMoneySaved );
				HtmlStringBuilder.Append( "<td align=\"right\">" );

				// With the default ratio of 0.04, 37 blocked gives 1.48 and 250 gives 10, since
				// the "0.##" format drops trailing zeros.
				double dblMoneySaved = Convert.ToDouble( totalBlocked )*_dblMoneySavedRatio;

				HtmlStringBuilder.AppendFormat( "{0} {1:0.##}", _moneySavedCurrencySymbol,  dblMoneySaved );
				HtmlStringBuilder.Append( "&nbsp;</td></tr>" );
			}

			// Create timesaved
			if( CreateTimeSaved ) 
			{
				HtmlStringBuilder.Append( "<tr>" );
				HtmlStringBuilder.Append( "<td width=\"26\"><img src=\"" + this.ResolveUrl( "images/timesaved.gif") + "\" /></td>" );
				HtmlStringBuilder.AppendFormat( "<td nowrap=\"true\">&nbsp;{0}:</td>", _txtTimeSaved );
				HtmlStringBuilder.Append( "<td align=\"right\">" );

				// Avg 7 seconds to process each mail
				long SecSaved = (long) totalBlocked * 7;

				int Seconds = Convert.ToInt32( SecSaved % 60 );
				SecSaved = ( SecSaved-Seconds )/60;

				int Minutes = Convert.ToInt32( SecSaved %  60 );
				SecSaved = (SecSaved-Minutes)/60;

				int Hours = Convert.ToInt32(SecSaved %  24);
				SecSaved = (SecSaved-Hours)/24;

				int Days = Convert.ToInt32(SecSaved % 30 );
				SecSaved = (SecSaved-Days)/30;

				int Months = Convert.ToInt32(SecSaved % 12);
				long Years = (SecSaved-Months)/12;
                
				// Once a larger unit is printed, every smaller unit follows even when it is zero,
				// so the list has no gaps. Seconds are always printed.
				bool HasprintedSomething=false;
				if( Years>0 ) { HtmlStringBuilder.AppendFormat( "{0} {1}, ", Years, _txtYears ); HasprintedSomething=true; }
				if( Months>0 || HasprintedSomething ) { HtmlStringBuilder.AppendFormat( "{0} {1}, ", Months, _txtMonths ); HasprintedSomething=true; }
				if( Days>0 || HasprintedSomething ) { HtmlStringBuilder.AppendFormat( "{0} {1}, ", Days, _txtDays); HasprintedSomething=true; }
				if( Hours>0 || HasprintedSomething ) { HtmlStringBuilder.AppendFormat( "{0} {1}, ", Hours, _txtHours); HasprintedSomething=true; }
				if( Minutes>0 || HasprintedSomething ) { HtmlStringBuilder.AppendFormat( "{0} {1}, ", Minutes, _txtMinutes); HasprintedSomething=true; }
				HtmlStringBuilder.AppendFormat( "{0} {1}", Seconds, _txtSeconds );

				HtmlStringBuilder.Append( "&nbsp;</td>" );
				HtmlStringBuilder.Append( "</tr>" );
			}

			HtmlStringBuilder.Append( "</table>" );
		}

		protected override void OnDataBinding(EventArgs e) 
		{
			base.OnDataBinding (e);
			CreateBoundData();
		}

        /// <summary>
        /// Render the control, called from ASP.NET control library when we are constructing the HTML control
        /// </summary>
        /// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer) 
		{
			// Until DataBind has run, no table is produced and only the title span is written.
			// Exceptions raised here are written into the page as their message.
			try
			{
				EnableViewState=false;
				if( this.Visible ) 
				{
					writer.Write("<span class=\"WorkSpaceSubjectTxt\">{0} {1}</span>", Title, TxtTitleAppend );
					writer.Write( HtmlStringBuilder.ToString() );
				}
			}
			catch( Exception ex)
			{
				writer.Write( "Failed to generate ListData:<br />" );
				writer.Write( ex.Message );
			}
		}
	}
}
