/*
 * Base web controls for spam filter administration. SPAMfilterAdminBase holds the admin-allowed
 * flag, the init flag and a language id; SPAMfilterAdmin adds a filter-wide settings DataSet, and
 * SPAMfilterUserAdmin a per-user property dictionary. Static helpers turn a DataSet table named by
 * the filter GUID into that dictionary and write it back. During OnInit the user admin control
 * adds a literal holding NoUserConfigurationAvailableText, and Render writes only its child
 * controls.
 */
namespace PellaLor.Enterprise.Filters
{
 using System;
 using System.Data;
 using System.Collections.Specialized;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using PellaLor.Enterprise.Data;

 public abstract class SPAMfilterAdminBase : WebControl, INamingContainer
 {
  #region private variables 

  private bool _adminAllowed = false;
  private bool _initializeFilterAdmin = false;
  private int _langID = 2057; // 2057=english
  #endregion

  protected SPAMfilterAdminBase()
  {
  }

  public int LanguageID 
  {
   get {return _langID;}
   set {_langID = value;}
  }

  #region FilterAminBase protected methods
  protected abstract void SetControlAdministrationStatus();
  #endregion

  #region SPAMfilterAdminBase public methods

  public bool AdministrationAllowed 
  {
   get { return _adminAllowed; }
   set
   {
    _adminAllowed = value;
   }
  }
  
  public bool InitializeFilterAdmin 
  {
   get { return _initializeFilterAdmin; }
   set
   {
    _initializeFilterAdmin = value;
   }
  }
 
  public abstract string ModuleDescription
  {
   get;
  }

  public abstract string ModuleFullName
  {
   get;
  }  

  #endregion 
 }

 public abstract class SPAMfilterAdmin : SPAMfilterAdminBase
 {
  private DataSet _filterSettings = null;

  public SPAMfilterAdmin(DataSet pFilterSettings)
  {
   _filterSettings = pFilterSettings;

   // A null argument becomes an empty DataSet; since only the constructor assigns the field,
   // FilterSettings never returns null.
   if (_filterSettings == null)
   {
    _filterSettings = new DataSet();
   }
  }

  public virtual DataSet FilterSettings 
  {
   get {return _filterSettings;}
  }
 }

 public abstract class SPAMfilterUserAdmin : SPAMfilterAdminBase
 {
  #region public variables	
  protected StringDictionary _userSettings = null;
  #endregion
 
  public SPAMfilterUserAdmin(StringDictionary userSetings)
  {
   _userSettings = userSetings;

   // A null argument becomes an empty dictionary here, though the UserSettings setter can still
   // store null later.
   if (_userSettings == null)
   {
    _userSettings = new StringDictionary();
   }
  }

  #region public properites

  public StringDictionary UserSettings
  {
   get {return _userSettings;}
   set 
   {
    _userSettings = value;
   }
  }

  /// <summary>
  /// Defaults to false; subclasses override this when they offer user settings.
  /// </summary>
  public virtual bool ConfigurationAvailable
  {
   get 
   {
    return false;
   }
  } 
  #endregion

  #region Static FilterUserAdmin functions

  // Generates the user settings dynamically from the database 
  public static StringDictionary GetUserSettingsFromDataSet(string filterGUID, DataSet dsUserFilterSettings)
  {
   StringDictionary userSettings = new StringDictionary();
   // The table is looked up by filter GUID; when no table has that name the lookup yields null and
   // the loop throws. Each row's Property and Value columns become one entry; StringDictionary
   // keys are case-insensitive, so rows "Color" and "color" make Add throw on the second.
   DataTable userFilterTable = dsUserFilterSettings.Tables[filterGUID];

   foreach (DataRow ufsRow in userFilterTable.Rows)
    userSettings.Add(Convert.ToString(ufsRow["Property"]), Convert.ToString(ufsRow["Value"]));

   return userSettings;
  }

  public static DataSet UpdateDataSetWithUsersettings(string filterGUID, DataSet dsUserFilterSettings, StringDictionary userSettings)
  {
   // Replaces every row of the GUID-named table with one row per dictionary entry, filling the
   // first two columns with key and value. Keys come back lowercase, because StringDictionary
   // stores them that way.
   DataTable userFilterTable = dsUserFilterSettings.Tables[filterGUID];
	
   userFilterTable.Rows.Clear();
	
   // BeginLoadData turns off notifications, index upkeep and constraints while the rows are added;
   // EndLoadData turns them back on and checks the constraints.
   userFilterTable.BeginLoadData();
   foreach (string key in userSettings.Keys)
   {
    userFilterTable.Rows.Add(new object[] {key, userSettings[key]} );
   }
   userFilterTable.EndLoadData();
   // AcceptChanges marks the new rows Unchanged, so the DataSet shows no pending changes; the
   // DataSet passed in is changed in place and returned.
   userFilterTable.AcceptChanges();

   return dsUserFilterSettings;
  }

  #endregion

  #region override required functions
  protected abstract String NoUserConfigurationAvailableText {get;}

  protected override void SetControlAdministrationStatus()
  {}

  /// <summary>
  /// Renders each child control directly, with no surrounding tag of its own.
  /// </summary>
  protected override void Render(HtmlTextWriter output)
  {
   foreach(Control render in this.Controls)
   {
    render.RenderControl(output);
   }
  }

  /// <summary>
  /// InitializeComponent runs before base.OnInit, so the Load handler and the literal exist before
  /// the Init event is raised.
  /// </summary>
  protected override void OnInit(EventArgs e)
  {
   InitializeComponent();
   base.OnInit(e);
  }

  /// <summary>
  /// Subclasses that override this without calling the base skip both the Load handler and the
  /// default literal.
  /// </summary>
  protected virtual void InitializeComponent()
  {
   this.Load += new EventHandler(this.SPAMfilterUserAdmin_Load);
   this.Controls.Add(new LiteralControl(NoUserConfigurationAvailableText));
  }
 
  protected virtual void SPAMfilterUserAdmin_Load(object sender, EventArgs e)
  {
   bool init = InitializeFilterAdmin;
  }
  #endregion
 }
}
