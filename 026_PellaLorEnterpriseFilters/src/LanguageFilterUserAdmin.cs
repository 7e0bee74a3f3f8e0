/*
 * Builds the admin web view of a user group's language filter: a block-type choice and one
 * checkbox, flag image and label per language from the embedded list, two languages to a table
 * row. The language list is read once and shared by all instances. On load, when
 * InitializeFilterAdmin is set, the block type and ticked languages come from the user settings.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Filters;

namespace PellaLor.Enterprise.Filters
{
  /// <summary>
  /// This class represent the Admin configuration for the web interface
  /// </summary>
  public class LanguageFilterUserAdmin : SPAMfilterUserAdmin
  {
    #region Constants and input
    internal const string TEXT_SECTION                 = "LanguageFilter";

    /// <summary>
    /// Shares LanguageFilter's text table; each entry is passed to TextResourceBase.GetText along
    /// with its index.
    /// </summary>
    internal static readonly string[]                  TEXT          =  LanguageFilter.TEXT;

    private HtmlInputCheckBox[]                        _chkLanguages = null;
    private HtmlImage[]                                _imgLanguages = null;
    private Label[]                                    _lblLanguages = null;
    private RadioButtonList                            _rdbBlockTypes= null;

    private RadioButton                                _rdbMailTypeProcessAll         = null;
    private RadioButton                                _rdbMailTypeProcessOnlyBelow   = null;
    private TextBox                                    _txtMailMaxSize                = null;
    private RangeValidator                             _rngMailTypeValidator          = null;

    private RadioButton                                _rdbThresholdVeryLow           = null;
    private RadioButton                                _rdbThresholdLow               = null;
    private RadioButton                                _rdbThresholdMedium            = null;
    private RadioButton                                _rdbThresholdHigh              = null;
    private RadioButton                                _rdbThresholdVeryHigh          = null;
    private RadioButton                                _rdbThresholdCustom            = null;
    private TextBox                                    _txtThresholdCustom            = null;
    private RangeValidator                             _rngThresholdCustomValidator   = null;
    #endregion

    /// <summary>
    /// Shared by all instances and built on the first construction, with SyncObject guarding that
    /// first build.
    /// </summary>
    private static DataSet                             _dsLanguages  = null;
    private static readonly object                     SyncObject    = new object();

    #region Constructors
    public LanguageFilterUserAdmin(StringDictionary userSettings):base(userSettings)
    {
      lock(SyncObject)
      {
        if(_dsLanguages == null)
          _dsLanguages = LanguageFilterConfiguration.BuildLanguageDataSet(); 
      }
    }
    #endregion
    
    #region Public Methods
    public override string ModuleDescription
    {
      get
      {
        return TextResourceBase.GetText(this.LanguageID, TEXT_SECTION, 35, TEXT[35]);
      }
    }

    public override string ModuleFullName
    {
      get
      {
        return TextResourceBase.GetText(this.LanguageID, TEXT_SECTION, 36, TEXT[36]);
      }
    }

    protected override string NoUserConfigurationAvailableText
    {
      get
      {
        return "";
      }
    }

    public override bool ConfigurationAvailable
    {
      get { return true; }
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// Hooks the Load handler, then builds the block-type list with items valued '0' and '1',
    /// matching BLOCKTYPE, and disables it. Each LCID row with language 'en', sorted by name, gets
    /// a disabled checkbox valued with its lcid, a label whose text index comes from the lowercase
    /// name (unlisted names use 0, passing the name itself) and the image
    /// images/lang/&lt;lcid&gt;.gif. Mail-size and threshold controls are created hidden, with
    /// ranges 1–99999 and 20–100.
    /// </summary>
    protected override void InitializeComponent()
    {                                                           
      this.Load                                      += new EventHandler(LanguageFilterUserAdmin_Load);
      Table                      table                = new Table();
      ListItemCollection         bockTypes            = new ListItemCollection();
      bockTypes.Add(new ListItem(TextResourceBase.GetText(LanguageID, TEXT_SECTION,  0,TEXT[0 ]),"0"));
      bockTypes.Add(new ListItem(TextResourceBase.GetText(LanguageID, TEXT_SECTION,  1,TEXT[1 ]),"1"));
      this._rdbBlockTypes                            = new RadioButtonList();
      this._rdbBlockTypes.DataSource                 = bockTypes;
      this._rdbBlockTypes.DataBind();
      this._rdbBlockTypes.Enabled                    = false;

      DataView                  dataView             = new DataView(_dsLanguages.Tables["LCID"], "language='en'",  "name",DataViewRowState.CurrentRows);
      
      this._chkLanguages                             = new HtmlInputCheckBox[dataView.Count];
      this._imgLanguages                             = new HtmlImage[dataView.Count];
      this._lblLanguages                             = new Label[dataView.Count];
      
      for(int i = 0; i < dataView.Count; ++i)
      {
        this._chkLanguages[i]                        = new HtmlInputCheckBox();
        this._chkLanguages[i].ID                     = "_chkLanguage_" + i;
        this._chkLanguages[i].Value                  = dataView[i]["lcid"].ToString();
        this._chkLanguages[i].Disabled               = true;


        this._lblLanguages[i]                        = new Label();
        this._lblLanguages[i].ID                     = "_lblLanguage_" + i;
        string name                                  = dataView[i]["name"].ToString();
        int    idx                                   = 0;

        switch(name.ToLower())
        {
          case "arabic":
            idx                                      = 2;
            break;
          case "danish":
            idx                                      = 3;
            break;
          case "german":
            idx                                      = 4;
            break;
          case "finish":
            idx                                      = 5;
            break;
          case "french":
            idx                                      = 6;
            break;
          case "hebrew":
            idx                                      = 7;
            break;
          case "italian":
            idx                                      = 8;
            break;
          case "japanese":
            idx                                      = 9;
            break;
          case "korean":
            idx                                      = 10;
            break;
          case "dutch":
            idx                                      = 11;
            break;
          case "norwegian":
            idx                                      = 12;
            break;
          case "russian":
            idx                                      = 13;
            break;
          case "swedish":
            idx                                      = 14;
            break;
          case "thai":
            idx                                      = 15;
            break;
          case "sami, nothern":
            idx                                      = 16;
            break;
          case "chinese":
            idx                                      = 17;
            break;
          case "english":
            idx                                      = 18;
            break;
          case "spanish":
            idx                                      = 19;
            break;
          default:
            idx                                      = 0;
            break;
        }
        this._lblLanguages[i].Text                   = TextResourceBase.GetText (LanguageID, TEXT_SECTION, idx, name);

        //now the image that goes with this language
        _imgLanguages[i]                             = new HtmlImage();
        _imgLanguages[i].ID                          = "_imgLanguage_" + i;
        _imgLanguages[i].Src                         = "images/lang/" + dataView[i]["lcid"].ToString() + ".gif";
        _imgLanguages[i].Alt                         = _lblLanguages[i].Text;          
        _imgLanguages[i].Border                      = 0;

      }                  
      this._rdbMailTypeProcessAll                    = new RadioButton();
      _rdbMailTypeProcessAll.GroupName               = "ProcessSizeType";
      _rdbMailTypeProcessAll.Text                    = TextResourceBase.GetText(LanguageID,TEXT_SECTION, 20,TEXT[20]);
      _rdbMailTypeProcessAll.ID                      = "_rdbMailTypeProcessAll";
      _rdbMailTypeProcessAll.Visible                 = false;

      this._rdbMailTypeProcessOnlyBelow              = new RadioButton();
      _rdbMailTypeProcessOnlyBelow.GroupName         = "ProcessSizeType";
      _rdbMailTypeProcessOnlyBelow.Text              = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 21,TEXT[21]);
      _rdbMailTypeProcessOnlyBelow.ID                = "_rdbMailTypeProcessOnlyBelow";
      _rdbMailTypeProcessOnlyBelow.Visible           = false;

      this._txtMailMaxSize                           = new TextBox();
      _txtMailMaxSize.MaxLength                      = 5;
      _txtMailMaxSize.Width                          = new Unit(60);
      _txtMailMaxSize.ID                             = "txtMailMaxSize";
      _txtMailMaxSize.Visible                        = false;

      this._rngMailTypeValidator                     = new RangeValidator();
      _rngMailTypeValidator.MinimumValue             = "1";
      _rngMailTypeValidator.MaximumValue             = "99999";
      _rngMailTypeValidator.ControlToValidate        = _txtMailMaxSize.ID;
      _rngMailTypeValidator.Type                     = ValidationDataType.Integer;
      _rngMailTypeValidator.ErrorMessage             = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 22,TEXT[22]);

      _rdbThresholdVeryLow                           = new RadioButton();
      _rdbThresholdVeryLow.Visible                   = false;
      _rdbThresholdVeryLow.GroupName                 = "ThresholdGroup";
      _rdbThresholdVeryLow.Text                      = TextResourceBase.GetText(LanguageID, TEXT_SECTION,23,TEXT[23]);

      _rdbThresholdLow                               = new RadioButton();
      _rdbThresholdLow.Visible                       = false;
      _rdbThresholdLow.GroupName                     = "ThresholdGroup";
      _rdbThresholdLow.Text                          = TextResourceBase.GetText(LanguageID, TEXT_SECTION,24,TEXT[24]);

      _rdbThresholdMedium                            = new RadioButton();
      _rdbThresholdMedium.Visible                    = false;
      _rdbThresholdMedium.GroupName                  = "ThresholdGroup";
      _rdbThresholdMedium.Text                       = TextResourceBase.GetText(LanguageID, TEXT_SECTION,25,TEXT[25]);

      _rdbThresholdHigh                              = new RadioButton();
      _rdbThresholdHigh.Visible                      = false;
      _rdbThresholdHigh.GroupName                    = "ThresholdGroup";
      _rdbThresholdHigh.Text                         = TextResourceBase.GetText(LanguageID, TEXT_SECTION,26,TEXT[26]);

      _rdbThresholdVeryHigh                          = new RadioButton();
      _rdbThresholdVeryHigh.Visible                  = false;
      _rdbThresholdVeryHigh.GroupName                = "ThresholdGroup";
      _rdbThresholdVeryHigh.Text                     = TextResourceBase.GetText(LanguageID, TEXT_SECTION,27,TEXT[27]);

      _rdbThresholdCustom                            = new RadioButton();
      _rdbThresholdCustom.Visible                    = false;
      _rdbThresholdCustom.GroupName                  = "ThresholdGroup";
      _rdbThresholdCustom.Text                       = TextResourceBase.GetText(LanguageID, TEXT_SECTION,28,TEXT[28]);

      _txtThresholdCustom                            = new TextBox();
      _txtThresholdCustom.Visible                    = false;
      _txtThresholdCustom.MaxLength                  =  3;
      _txtThresholdCustom.Width                      = new Unit(60);
      _txtThresholdCustom.ID                         = "txtThresholdCustom";

      _rngThresholdCustomValidator                   = new RangeValidator();
      _rngThresholdCustomValidator.MinimumValue      = "20";
      _rngThresholdCustomValidator.MaximumValue      = "100";
      _rngThresholdCustomValidator.ControlToValidate = _txtThresholdCustom.ID;
      _rngThresholdCustomValidator.Type              = ValidationDataType.Integer;
      _rngThresholdCustomValidator.ErrorMessage      = TextResourceBase.GetText(LanguageID, TEXT_SECTION,29,TEXT[29]);

      Controls.Add(new LiteralControl("<p>"));

      table.CellPadding                              = 2;
      table.CellSpacing                              = 5;
      table.BorderWidth                              = 0;


      TableRow          row                          = new TableRow();
      TableCell         cell                         = new TableCell();
      
      cell.Wrap                                      = false;
      cell.ColumnSpan                                = 2;
      cell.VerticalAlign                             = VerticalAlign.Top;

      string            sText                        = TextResourceBase.GetText(LanguageID,  TEXT_SECTION,30,TEXT[30]);
      cell.Controls.Add (new LiteralControl("<span class=\"WorkSpaceSubjectTxt\">"+ sText +"</span>"));
      
      sText                                          = TextResourceBase.GetText(LanguageID, TEXT_SECTION,31,TEXT[31]);
      cell.Controls.Add(new LiteralControl("<br/>" + sText + "<br/>"));
            
      row.Cells.Add(cell);
      table.Rows.Add(row);

      row                                            = new TableRow();
      cell                                           = new TableCell();     
      cell.Wrap                                      = false;
      cell.ColumnSpan                                = 2;
      cell.VerticalAlign                             = VerticalAlign.Top;
      
      sText                                          = TextResourceBase.GetText(LanguageID, TEXT_SECTION,32,TEXT[32]);
      cell.Controls.Add(new LiteralControl("<b>" + sText + "</b>"));

      cell.Controls.Add(_rdbBlockTypes);
      
      row.Cells.Add(cell);
      table.Rows.Add(row);

      for(int i = 0; i < _chkLanguages.Length; ++i)
      {
        if(i % 2 == 0)
        {
          row                                        = new TableRow();
          table.Rows.Add(row);
        }

        cell                                         = new TableCell();
        cell.Wrap                                    = false;
        cell.VerticalAlign                           = VerticalAlign.Top;
        cell.Controls.Add(_imgLanguages[i]);
        cell.Controls.Add(new LiteralControl("&nbsp;"));
        cell.Controls.Add(_chkLanguages[i]);
        cell.Controls.Add(new LiteralControl("&nbsp;"));
        cell.Controls.Add(_lblLanguages[i]);
        row.Cells.Add(cell);
      }      
      table.Rows.Add(row);
      Controls.Add(table);
      Controls.Add(new LiteralControl("</p>"));
      SetControlAdministrationStatus();
    }
    #endregion

    #region Event Handlers
    protected virtual void LanguageFilterUserAdmin_Load(object sender, EventArgs e)
    {
      if(this.InitializeFilterAdmin)
      {       
        // Index 1 is ALLOW_ALL_BUT, kept when the settings hold no mode.
        this._rdbBlockTypes.SelectedIndex                = 1;
        
        // StringDictionary keys are case-insensitive, so 'mode' and 'MODE' name the same entry,
        // whose value becomes the index directly.
        if(UserSettings.ContainsKey("mode"))
          this._rdbBlockTypes.SelectedIndex              = Convert.ToInt32(UserSettings["MODE"]);

        if(UserSettings.ContainsKey("LCIDS"))
        {
          string sLCIDs                                  = UserSettings["LCIDS"];
       
          if(sLCIDs.Length != 0)
          {                    
            // This list is comma-separated; ParseLCID also sorts it, and each code ticks every
            // checkbox whose value equals its decimal string.
            int[] LCIDs                                  =  LanguageFilterConfiguration.ParseLCID(sLCIDs, ',');
          
            foreach(int LCID in LCIDs)
              foreach(HtmlInputCheckBox chkLang in this._chkLanguages)
                if(chkLang.Value == Convert.ToString(LCID))
                  chkLang.Checked                          = true;
          }         
        } 
      }        
    }
    #endregion
  }
}
