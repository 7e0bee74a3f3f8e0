/*
 * Shows one day's activity, error or core log in a paged, sortable grid inside a secure dialog,
 * with top and bottom buttons that download the log as tab-separated text. The log type and date
 * come from ViewState or the query string, and InitializeComponent uses them to choose the title,
 * the grid subclass and the layout. GetLogData loads the DataSet through AdminInterfaceFactory and
 * caches it under the page title for ten sliding minutes. The bind, paging, sort and export
 * handlers all reuse that cached copy, and the chosen sort expression survives postbacks in
 * ViewState["SORT"].
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.Data;


namespace PellaLor.Enterprise.Administration.Controls
{

  /// <summary>
  /// Dialog page that builds all its controls in code.
  /// </summary>
  public class DialogViewLogPage : DialogSecurePage
  {

    //
    //  STATIC
    //
    #region "STATIC"

    //
    // text resource
    //
    private const string TEXT_SECTION = "SEMDialogViewLogPage";
    /// <summary>
    /// Fallback texts for TextResourceBase.GetText, indexed by the number beside each one: 0 is the
    /// export button label and 1 to 3 are the titles for the three log types.
    /// </summary>
    private static readonly string[] TEXT = new string[] {
                                                           "Export log",                                          // 0
                                                           "Activity Log |date|",      // 1
                                                           "Error Log |date|",          // 2
                                                           "Core Log |date|"            // 3
                                                         };

    #endregion


    // 
    //  CONTROLS
    //
    #region "CONTROLS"

    // export log button
    protected ExImageButton _btnExportLogTop = null;

    // export log button
    protected ExImageButton _btnExportLogBottom = null;

    // log grid
    protected DataGridLogFileBase _dgLogFile = null;

    // log dataView
    protected DataView _dvLog = null;

    #endregion

    //
    // FIELDs
    //
    #region "FIELDS"

    // sort
    protected string _sort = "TimeStamp"; // sorting

    #endregion

    //
    //  PROPERTIES
    //  

    #region "PROPERTIES"

    /// <summary>
    /// Property LogDate
    /// </summary>
    public string LogDate
    {
      get
      {
        // ViewState is checked before the query string, so a value set on this page or carried by
        // a postback overrides the URL.
        object state = ViewState["logdate"];

        if (state != null)
          return Convert.ToString(state);

        state = Request.QueryString["logdate"];

        if (state != null)
          return Convert.ToString(state);
        
        // An empty date makes GetLogData return null, so nothing is bound or exported.
        return "";
      }
      set
      {
        ViewState["logdate"] = value;
      }
    }

    /// <summary>
    /// Log Type
    /// </summary>
    public enum LogType : ushort
    {
      /// <summary>
      /// These numbers are what the logtype query-string parameter must carry.
      /// </summary>
      ACTIVITYLOG = 0,
      EXCEPTIONLOG = 1,
      CORELOG = 2
    }

    /// <summary>
    /// Propery CurrentLogType
    /// </summary>
    public virtual LogType CurrentLogType
    {
      get
      {
        object state = ViewState["logtype"];

        if (state != null)
          return (LogType)state;

        // The value must be a decimal that fits a ushort, or Convert.ToUInt16 throws; for example,
        // "1" gives EXCEPTIONLOG.
        state = Request.QueryString["logtype"];

        if (state != null)
        {
          LogType type = (LogType)Convert.ToUInt16(state);
          // Stores the parsed type in ViewState so later reads and postbacks skip the query
          // string.
          CurrentLogType = type;

          return type;
        }

        return LogType.ACTIVITYLOG;
      }
      set
      {
        ViewState["logtype"] = value;
      }
    }
  

    #endregion

    //
    //  OVERRIDES
    //

    #region "OVERRIDES"

    /// <summary>
    /// OnInit
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      // InitializeComponent
      this.InitializeComponent();

      // base
      base.OnInit (e);
    }

    /// <summary>
    /// InitializeComponent 
    /// </summary>
    protected override void InitializeComponent()
    {
      ShouldPostback = false;

      // set title:
      int textResourceID = 0;
      
      switch (CurrentLogType)
      {
        case LogType.ACTIVITYLOG:
          textResourceID = 1;
          break;
        
        case LogType.EXCEPTIONLOG:
          textResourceID = 2;
          break;
        
        case LogType.CORELOG:
          textResourceID = 3;
          break;
        }

      Title = String.Format(TextResourceBase.GetText(base.LanguageID, TEXT_SECTION, textResourceID, TEXT[textResourceID]),
                            HttpUtility.HtmlEncode(LogDate) );

      // base
      base.InitializeComponent();


      // data grid instance:
      this._dvLog = new DataView();

      switch (CurrentLogType)
      {
        case LogType.ACTIVITYLOG:
          this._dgLogFile = new DataGridActivityLogFile();
          break;
        case LogType.EXCEPTIONLOG:
          this._dgLogFile = new DataGridExceptionLogFile();
          break;
        case LogType.CORELOG:
          this._dgLogFile = new DataGridCoreLogFile(); 
          break;
      }

      this._dgLogFile.PageIndexChanged += new DataGridPageChangedEventHandler(this._dgLogFile_PageChanger);
      this._dgLogFile.SortCommand += new DataGridSortCommandEventHandler(this._dgLogFile_SortCommand);
      this._dvLog.AllowDelete = false;
      this._dvLog.AllowEdit = false;
      this._dvLog.AllowNew = false;
   

      _btnExportLogTop = new ExImageButton();
      _btnExportLogTop.ID = "_btnExportLogTop";
      _btnExportLogTop.Click += new EventHandler(this._btnExportLog_Click);
      _btnExportLogTop.Text = TextResourceBase.GetText(base.LanguageID, TEXT_SECTION, 0, TEXT[0] );
      _btnExportLogTop.ShowWaitDialog = false;

      _btnExportLogBottom = new ExImageButton();
      _btnExportLogBottom.ID = "_btnExportLogBottom";
      _btnExportLogBottom.Click += new EventHandler(this._btnExportLog_Click);
      _btnExportLogBottom.Text = TextResourceBase.GetText(base.LanguageID, TEXT_SECTION, 0, TEXT[0] );
      _btnExportLogBottom.ShowWaitDialog = false;

      this._theForm.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td>"));
      this._theForm.Controls.Add(_btnExportLogTop);
      this._theForm.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
      this._theForm.Controls.Add(_dgLogFile);
      this._theForm.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
      this._theForm.Controls.Add(_btnExportLogBottom);
      this._theForm.Controls.Add(new LiteralControl("</td></tr></table>"));
    }

    /// <summary>
    /// OnLoad
    /// </summary>
    protected override void SFPage_Load(object sender, System.EventArgs e)
    {
      // reload sort filter
      if (ViewState["SORT"] != null)
      {
        // Restores the sort saved by an earlier sort command, which may carry a " DESC" suffix.
        _sort = ViewState["SORT"].ToString();
      }

      // On postbacks only the paging and sort handlers rebind the grid.
      if (!Page.IsPostBack)
      {
        BindData ();
      }
    }

    #endregion

    // 
    // HELPER METHODS
    //
    #region "HELPER METHODS"

    /// <summary>
    /// Bind Method
    /// </summary>
    private void BindData()
    {
      DataSet ds = GetLogData();
      
      if (ds != null)
      {
        // Only the first table of the DataSet is shown.
        this._dvLog.Table = ds.Tables[0];
        // A sort is applied only after a sort command has saved one, so a first load keeps the
        // table's own row order rather than the TimeStamp default.
        if (ViewState["SORT"] != null)
          this._dvLog.Sort = this._sort;
        this._dgLogFile.DataSource = this._dvLog;
        this._dgLogFile.DataBind ();
      }
    } 

    /// <summary>
    /// GetLogData
    /// </summary>
    private DataSet GetLogData()
    {
      DataSet ds = null;

      string date = this.LogDate;

      if (date != "")
      {
        // try to read log files from cache first
        string sessionId = Title;
        // The key is the page title, which InitializeComponent builds from the log type and
        // LogDate.
        ds = HttpContext.Current.Cache.Get(sessionId) as DataSet;

        if (ds == null)
        {
          // LogDate is read as yyyyMMdd: characters 0–3 give the year, 4–5 the month and 6–7 the
          // day. A shorter or non-numeric value throws.
          DateTime logDate = new DateTime(Convert.ToInt32(date.Substring(0, 4)),
                                          Convert.ToInt32(date.Substring(4, 2)),
                                          Convert.ToInt32(date.Substring(6, 2)));
          switch (CurrentLogType)
          {
            case LogType.ACTIVITYLOG:
              ds = AdminInterfaceFactory.Current.GetActivityLog(logDate);
              break;
            
            case LogType.EXCEPTIONLOG:
              ds = AdminInterfaceFactory.Current.GetErrorLog(logDate);
              break;
            
            case LogType.CORELOG:
              ds = AdminInterfaceFactory.Current.GetCoreLog(logDate);
              break;
          }

          if (ds != null)
          {
            // With a sliding expiry, each read within ten minutes keeps the entry alive. Cache.Add
            // leaves an existing entry with the same key in place.
            HttpContext.Current.Cache.Add(sessionId, ds, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
          }
        }
      }

      return ds;
    }

    /// <summary>
    /// _dgLogFile_PageChanger
    /// </summary>
    private void _dgLogFile_PageChanger(object source, DataGridPageChangedEventArgs e) 
    {
      // The index must be set before rebinding so the grid renders the requested page.
      _dgLogFile.CurrentPageIndex = e.NewPageIndex;

      // rebind data
      BindData();
    }

    /// <summary>
    /// log list sorting
    /// </summary>
    private void _dgLogFile_SortCommand(object source, DataGridSortCommandEventArgs e)
    {
      // get the data from cache
      DataSet ds = GetLogData();

      if(ds != null)
      {
        this._dvLog.Table = ds.Tables[0];

        // Clicking the column already in _sort sorts it descending. The saved "X DESC" then
        // reloads into _sort, so the next click on X no longer matches and sorts ascending again.
        if(_sort == e.SortExpression)
        {
          _dvLog.Sort = _sort+" DESC";
        }
        else
        {
          this._sort = e.SortExpression;
          this._dvLog.Sort = this._sort;
        }

        // Saved so SFPage_Load and BindData can reapply it on later requests such as paging.
        ViewState["SORT"] = this._dvLog.Sort;
        this._dgLogFile.DataBind();
      }
    }

    /// <summary>
    /// _btnExportLog_Click
    /// </summary>
    private void _btnExportLog_Click (object sender, EventArgs e)
    {
      if (sender == _btnExportLogTop || sender == _btnExportLogBottom)
      {
        // Exports the whole table in its stored order, ignoring the grid's sort and paging.
        DataSet ds = GetLogData();

        System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);

        // With no data, an empty file is still sent.
        if (ds != null)
        foreach(DataRow r in ds.Tables[0].Rows)
        {
          switch (CurrentLogType)
          {
            case LogType.ACTIVITYLOG:
              // Activity and core rows end in CRLF and error rows end in Environment.NewLine; core
              // rows have five columns and the others have four.
              sb.AppendFormat("{0}\t{1}\t{2}\t{3}" + '\r' + '\n',
                              Convert.ToString(r[0]),
                              Convert.ToString(r[1]),
                              Convert.ToString(r[2]), 
                              Convert.ToString(r[3]));
              break;

            case LogType.EXCEPTIONLOG:
              sb.AppendFormat("{0}\t{1}\t{2}\t{3}" + System.Environment.NewLine,
                              Convert.ToString(r[0]),
                              Convert.ToString(r[1]),
                              Convert.ToString(r[2]), 
                              Convert.ToString(r[3]));
              break;
            
            case LogType.CORELOG:
              sb.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}" + '\r' + '\n',
                              Convert.ToString(r[0]),
                              Convert.ToString(r[1]),
                              Convert.ToString(r[2]), 
                              Convert.ToString(r[3]), 
                              Convert.ToString(r[4]));
              break;
          }
        }

        // ASCII encoding writes one byte per character, so this character count serves as the byte
        // length in the headers.
        int dataLength = sb.Length;
        string filename = Title + ".log";

        // Discards any buffered page output so the response holds only the log text.
        this.Page.Response.Clear ();
        this.Page.Response.Buffer = true;
        this.Page.Response.BufferOutput = true;
        this.Page.Response.ContentEncoding = new System.Text.ASCIIEncoding();
        this.Page.Response.AddHeader("Content-Type", "text/plain");
        this.Page.Response.AddHeader("Content-Length", dataLength.ToString());
        this.Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + filename + "; size=" + dataLength);
        this.Page.Response.Write(sb.ToString ());
        this.Page.Response.Flush();
        // Ends the request so no page markup follows the file.
        this.Page.Response.End();
      }
    }

    #endregion

  }
}
