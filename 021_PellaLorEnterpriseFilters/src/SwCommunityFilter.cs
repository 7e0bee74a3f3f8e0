using System;
using System.Data;
using System.Collections.Specialized;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;

using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Filters
{	
	/// <summary>
	/// This is the Community Filter Administration class
	/// It is suplementing the SPAMfilterAdmin base class
	/// which connects and loads the stored Settings and enables
	/// manipulating of the filter Settings and administration
	/// behaivour via the effective FilterSettings dataset property
	/// </summary>
	/// 
	[System.Web.UI.ToolboxData("<{0}:CommunityFilterAdmin runat=server></{0}:CommunityFilterAdmin>")]
	public class CommunityFilterAdmin : SPAMfilterAdmin
	{
		/// <summary>
		/// Text resource section of the module
		/// </summary>
		internal const string TEXT_SECTION = "CommunityFilter";
		#region Subcontrols
		/// <summary>
		/// Main layout table
		/// </summary>
		private System.Web.UI.WebControls.Table TblMain;
		/// <summary>
		/// Radiobutton for Disabling the filter
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoDisable;
		/// <summary>
		/// Radiobutton for Setting the Aggressiveness level to "Very Low" (90% Threshold )
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoVeryLow;
		/// <summary>
		/// Radiobutton for Setting the Aggressiveness level to "Low" (70% threshold)
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoLow;
		/// <summary>
		/// Radiobutton for Setting the Aggressiveness level to "Medium" (50% threshold)
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoMedium;
		/// <summary>
		/// Radiobutton for Setting the Aggressiveness level to "High" (30% threshold)
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoHigh;
		/// <summary>
		/// Radiobutton for Setting the Aggressiveness level to "Very High" (10% threshold)
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoVeryHigh;
		/// <summary>
		/// Radiobutton for Setting a Custom Threshold Level.
		/// </summary>
		private System.Web.UI.WebControls.RadioButton RdoCustom;
		/// <summary>
		/// Textbox to Setup custom Settings.
		/// </summary>
		private System.Web.UI.WebControls.TextBox TxtCustom;
		#endregion

		/// <summary>
		/// Localized text defaults
		/// </summary>
		internal static readonly string[] TEXT = CommunityFilter.TEXT;

		#region Constructor
		/// <summary>
		/// Administration constructor
		/// </summary>
		/// <param name="filterSettings"></param>
		public CommunityFilterAdmin(DataSet filterSettings): base(filterSettings)
		{
		}
		#endregion

		#region Properties
		public override string ModuleDescription
		{	// full readable description of the filter
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TEXT[13]);
			}
		}

		public override string ModuleFullName
		{	// full readable name of the filter
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TEXT[12]);
			}
		}

		public override DataSet FilterSettings {
			get {
				// Reading this property also writes the chosen preset into TxtCustom and the row.
				// With Custom or no radio checked, the typed text is used as it stands.
				if (RdoDisable.Checked) {TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_DISABLED); } 
				else if (RdoVeryLow.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_VERY_LOW); }
				else if (RdoLow.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_LOW); } 
				else if (RdoMedium.Checked) { TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_MEDIUM); } 
				else if (RdoHigh.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_HIGH); } 
				else if (RdoVeryHigh.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_VERY_HIGH); }
				// Clamps the text to 0..99. "-5" becomes 0, the same as Disable. Empty or
				// non-numeric text throws in Convert.ToInt32 and falls back to 50.
				try
				{
					int threshold = Convert.ToInt32(TxtCustom.Text);
					if (threshold < 0)
						TxtCustom.Text = "0";
					else if (threshold > 99) 
						TxtCustom.Text = "99";
				}
				catch {	TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_THRESHOLD); }
				// Builds the one-column schema if the base set arrived empty, so that Tables[0]
				// below exists.
				if (base.FilterSettings.Tables.Count == 0) 
				{
					DataTable table = new DataTable();
					table.BeginInit();
					table.Columns.Add(new DataColumn("FilterThreshold", typeof(System.Int32)));
					table.EndInit();
					base.FilterSettings.Tables.Add(table);
				}
				DataRow row = null;
				// The new row is accepted first, so the assignment below leaves it Modified rather
				// than Added.
				if (base.FilterSettings.Tables[0].Rows.Count == 0) 
				{
					row = base.FilterSettings.Tables[0].NewRow();
					row["FilterThreshold"] = CommunityFilterConfiguration.DEFAULT_THRESHOLD;
					base.FilterSettings.Tables[0].BeginLoadData();
					base.FilterSettings.Tables[0].Rows.Add(row);
					base.FilterSettings.Tables[0].EndLoadData();
					base.FilterSettings.Tables[0].AcceptChanges();
				}
				else 
				{
					row = base.FilterSettings.Tables[0].Rows[0];
				}
				// The text is numeric and within 0..99 here because of the clamp above.
				row["FilterThreshold"] = Convert.ToInt32(TxtCustom.Text);
				return base.FilterSettings;
			}
		}
		#endregion

		#region Overridden Methods
		protected override void SetControlAdministrationStatus() {}

		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
			// Writes only the child controls, with no wrapping element of its own.
			foreach (System.Web.UI.Control cControl in Controls) cControl.RenderControl(output);
		}
		#endregion

		#region INIT Events
		/// <summary>
		/// Overridden Method From the Page Control Class
		/// ensures the Configuration of the Designer Generated Subcontrols
		/// </summary>
		/// <param name="e">Event Arguments</param>
		protected override void OnInit(EventArgs e)
		{
			// The sub-controls are built before Load, so their posted values are restored by the
			// time the Load handler reads them.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Set up Control Structure
		/// </summary>
		private void InitializeComponent()
		{
			this.Load +=new EventHandler(this.SenderFilterAdmin_Load);	// load is more appropriate than PreRender as that is triggered after SetControlAdministrationStatus
			TblMain = new System.Web.UI.WebControls.Table();
			this.RdoCustom = new System.Web.UI.WebControls.RadioButton();
			this.RdoCustom.GroupName = "Thresholds";
			this.RdoCustom.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]);
			this.RdoDisable = new System.Web.UI.WebControls.RadioButton();
			this.RdoDisable.GroupName = "Thresholds";
			this.RdoDisable.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1]);
			this.RdoHigh = new System.Web.UI.WebControls.RadioButton();
			this.RdoHigh.GroupName = "Thresholds";
			this.RdoHigh.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]);
			this.RdoLow = new System.Web.UI.WebControls.RadioButton();
			this.RdoLow.GroupName = "Thresholds";
			this.RdoLow.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3]);
			this.RdoMedium = new System.Web.UI.WebControls.RadioButton();
			this.RdoMedium.GroupName = "Thresholds";
			this.RdoMedium.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4]);
			this.RdoVeryHigh = new System.Web.UI.WebControls.RadioButton();
			this.RdoVeryHigh.GroupName = "Thresholds";
			this.RdoVeryHigh.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 5, TEXT[5]);
			this.RdoVeryLow = new System.Web.UI.WebControls.RadioButton();
			this.RdoVeryLow.GroupName = "Thresholds";
			this.RdoVeryLow.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 6, TEXT[6]);
			this.TxtCustom = new System.Web.UI.WebControls.TextBox();
			this.TxtCustom.MaxLength = 2;
			this.TxtCustom.Width = new System.Web.UI.WebControls.Unit(60);
            
			System.Web.UI.LiteralControl line = new System.Web.UI.LiteralControl("<p>");
			this.Controls.Add(line);
			line = new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 7, TEXT[7]));
			this.Controls.Add(line);
			
			// Create filter radio table
			TblMain.CellPadding = 2;
			TblMain.CellSpacing = 2;
			TblMain.BorderWidth = 0;
			System.Web.UI.WebControls.TableRow row = new System.Web.UI.WebControls.TableRow();
			System.Web.UI.WebControls.TableCell cell = new System.Web.UI.WebControls.TableCell();
			cell.Wrap = false;
			cell.ColumnSpan = 2;
			cell.Controls.Add(this.RdoDisable);
			cell.Controls.Add(new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 8, TEXT[8])));
			row.Cells.Add(cell);
			TblMain.Rows.Add(row);
			row = new System.Web.UI.WebControls.TableRow();
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Controls.Add(this.RdoVeryLow);
			row.Cells.Add(cell);
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Controls.Add(this.RdoLow);
			row.Cells.Add(cell);
			TblMain.Rows.Add(row);
			row = new System.Web.UI.WebControls.TableRow();
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Wrap = false;
			cell.ColumnSpan = 2;
			cell.Controls.Add(this.RdoMedium);
			cell.Controls.Add(new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 9, TEXT[9])));
			row.Cells.Add(cell);
			TblMain.Rows.Add(row);
			row = new System.Web.UI.WebControls.TableRow();
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Controls.Add(this.RdoHigh);
			row.Cells.Add(cell);
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Controls.Add(this.RdoVeryHigh);
			row.Cells.Add(cell);
			TblMain.Rows.Add(row);
			row = new System.Web.UI.WebControls.TableRow();
			cell = new System.Web.UI.WebControls.TableCell();
			cell.Wrap = false;
			cell.ColumnSpan = 2;
			cell.Controls.Add(this.RdoCustom);
			cell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;"));
			cell.Controls.Add(this.TxtCustom);
			cell.Controls.Add(new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 10, TEXT[10])));
			row.Cells.Add(cell);
			TblMain.Rows.Add(row);

			this.Controls.Add(TblMain);
			line = new System.Web.UI.LiteralControl("</p>");
			this.Controls.Add(line);

			this.SetControlAdministrationStatus();
		}

		/// <summary>
		/// Page Load Handler
		/// </summary>
		/// <param name="sender">Event Sender Object</param>
		/// <param name="e">Event Argument</param>
		private void SenderFilterAdmin_Load(object sender, EventArgs e)
		{
			// When InitializeFilterAdmin is set, the controls are filled from the stored settings.
			// Otherwise the posted choice is normalized the same way as in the FilterSettings
			// getter.
			if (InitializeFilterAdmin) 
			{                      
				if (base.FilterSettings != null && base.FilterSettings.Tables.Count > 0 && base.FilterSettings.Tables[0].Rows.Count > 0)
				{
					DataRow row = base.FilterSettings.Tables[0].Rows[0];
                    
					// With no row or a null threshold, no radio is checked and the text box stays
					// empty.
					if (!row.IsNull("FilterThreshold"))
					{
						int	 filterThreshold = (int)row["FilterThreshold"];
						switch (filterThreshold) 
						{
							case CommunityFilterConfiguration.DEFAULT_DISABLED:
								RdoDisable.Checked = true;
								break;
							case 100 - CommunityFilterConfiguration.DEFAULT_VERY_LOW:
								RdoVeryLow.Checked = true;
								break;
							case 100 - CommunityFilterConfiguration.DEFAULT_LOW:
								RdoLow.Checked = true;
								break;
							case CommunityFilterConfiguration.DEFAULT_MEDIUM:
								RdoMedium.Checked = true;
								break;
							case 100 - CommunityFilterConfiguration.DEFAULT_HIGH:
								RdoHigh.Checked = true;
								break;
							case 100 - CommunityFilterConfiguration.DEFAULT_VERY_HIGH:
								RdoVeryHigh.Checked = true;
								break;
							// Any value that is not a preset, e.g. 42, selects Custom. A custom 0
							// comes back as Disable, since it equals DEFAULT_DISABLED.
							default:
								RdoCustom.Checked = true;
								break;
						}
						// Set for every choice, so a preset shows its stored number, e.g. 10 for
						// Very Low.
						TxtCustom.Text = filterThreshold.ToString();
						return;
					}
				}
			} else {
				if (RdoDisable.Checked) {TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_DISABLED); } 
				else if (RdoVeryLow.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_VERY_LOW); }
				else if (RdoLow.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_LOW); } 
				else if (RdoMedium.Checked) { TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_MEDIUM); } 
				else if (RdoHigh.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_HIGH); } 
				else if (RdoVeryHigh.Checked) { TxtCustom.Text = Convert.ToString(100 - CommunityFilterConfiguration.DEFAULT_VERY_HIGH); }
				try
				{
					int threshold = Convert.ToInt32(TxtCustom.Text);
					if (threshold < 0)
						TxtCustom.Text = "0";
					else if (threshold > 99) 
						TxtCustom.Text = "99";
				}
				catch {	TxtCustom.Text = Convert.ToString(CommunityFilterConfiguration.DEFAULT_THRESHOLD); }
			}
		}
		#endregion
	}
	#region Configuration
	/// <summary>
	/// This is the Community Filter Configuration Class. It represents
	/// the conceptual exchange point between the GUI and the DB Settings Storage
	/// </summary>
	public class CommunityFilterConfiguration : FilterConfiguration
	{
		/// <summary>
		/// Predefined threshold values
		/// </summary>
		internal const int DEFAULT_DISABLED = 0;
		/// <summary>
		/// These are level percentages as labelled in the UI. The admin control stores each one as
		/// 100 minus the value, so Very Low is stored as 10 and Very High as 90. The six stored
		/// values must stay distinct, because they are case labels in SenderFilterAdmin_Load.
		/// </summary>
		internal const int DEFAULT_VERY_LOW = 90;
		internal const int DEFAULT_LOW = 70;
		internal const int DEFAULT_MEDIUM = 50;
		internal const int DEFAULT_HIGH = 30;
		internal const int DEFAULT_VERY_HIGH = 10;
		internal const int DEFAULT_THRESHOLD = DEFAULT_MEDIUM;
		/// <summary>
		/// Constant for the unique Community Filter Plugin ID
		/// </summary>
		internal const string SW_MODULE_GUID = "{4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92}";
		/// <summary>
		/// Threshold for the community score (it's a member in configuration and is set once)
		/// </summary>
		internal int FilterThreshold = DEFAULT_THRESHOLD;
		/// <summary>
		/// Field for thread synchronization
		/// </summary>
		private readonly ReaderWriterLock	SyncObject = new ReaderWriterLock();

		/// <summary>
		/// Basic Object Constructor
		/// </summary>
		/// <param name="userGroupID">Assigned user group ID</param>
		public CommunityFilterConfiguration(int userGroupID) : base(userGroupID, SW_MODULE_GUID)
		{
			LoadSettings();
		}

		/// <summary>
		/// Load and validate configuration from DB
		/// </summary>
		public override void LoadSettings() 
		{
			DataSet data = GetSettings();
			// The stored value is inverted back here: stored 10 (Very Low) gives 90 and stored 90
			// (Very High) gives 10. Throws if the first table has no row.
			FilterThreshold = 100 - Convert.ToInt32(data.Tables[0].Rows[0]["FilterThreshold"]);
			if (FilterThreshold == 100 - DEFAULT_DISABLED) 
			{
				DoFilterMessage = false;
				DoPostFilterMessage = false;
			} 
			else 
			{
				DoFilterMessage = true;
				DoPostFilterMessage = true;
			}
		}
		/// <summary>
		/// Default Settings DataSet;
		/// </summary>
		private static DataSet DefaultSettings = null;

        /// <summary>
		/// Create dataset with the proper structure
		/// </summary>
		/// <returns>New configuration data structure</returns>
		public static DataSet CreateDataSet() 
		{
			if (DefaultSettings == null ) 
			{
				DefaultSettings = new DataSet();
				DataTable Table = new DataTable();
				Table.BeginInit();
				Table.Columns.Add(new DataColumn("FilterThreshold", typeof(System.Int32)));
				Table.EndInit();
				DefaultSettings.Tables.Add(Table);
			}
			// Clone copies the structure only, with no rows, so callers add rows without touching
			// the shared template.
			return DefaultSettings.Clone();
		}
       

		/// <summary>
		/// Create default settings for the given dataset
		/// </summary>
		/// <param name="ds">DataSet which is to be filled with data</param>
		public static void SetDefaultSettings(ref DataSet ds)
		{
			DataTable	table = ds.Tables[0];
			DataRow		defaultRow = table.NewRow();

			defaultRow["FilterThreshold"] = DEFAULT_THRESHOLD;

			table.BeginLoadData();
			table.Rows.Add(defaultRow);
			table.EndLoadData();
			table.AcceptChanges();
		}
		/// <summary>
		/// Validate dataset structure (by schema and by role)
		/// </summary>
		/// <param name="ds"></param>
		private void ValidateDataSetStructure(ref DataSet ds)
		{
			if (DefaultSettings == null) 
			{
				CreateDataSet();
			}
			// A rebuild is triggered by a different column count or an unknown name. For example,
			// columns FilterThreshold and Extra give 2 against 1, so FilterThreshold is copied and
			// Extra is dropped.
			bool needToRecreateSchema = ds.Tables[0].Columns.Count != DefaultSettings.Tables[0].Columns.Count;
			if (!needToRecreateSchema) 
			{
				foreach (DataColumn column in ds.Tables[0].Columns) 
				{
					if (!DefaultSettings.Tables[0].Columns.Contains(column.ColumnName)) 
					{
						needToRecreateSchema = true;
						break;
					}
				}
			}
			if (needToRecreateSchema) 
			{
				// When the schema differs, the source must hold at least one row.
				DataRow		sourceRow = ds.Tables[0].Rows[0];
				DataSet		defaultData = CreateDataSet();
				SetDefaultSettings(ref defaultData);
				DataRow		targetRow = defaultData.Tables[0].Rows[0];
				targetRow.BeginEdit();
				StringCollection columnNameCollection = new StringCollection();
				foreach (DataColumn column in defaultData.Tables[0].Columns) 
				{
					// Names are lowercased so source columns match whatever their case. Default
					// columns with no source value keep 50.
					columnNameCollection.Add(column.ColumnName.ToLower());
				}
				foreach (DataColumn column in ds.Tables[0].Columns) 
				{
					if (columnNameCollection.Contains(column.ColumnName.ToLower())) 
					{
						targetRow[column.ColumnName] = sourceRow[column.ColumnName];
					}
				}
				targetRow.EndEdit();
				targetRow.AcceptChanges();
				ds = defaultData;
			}
		}

		/// <summary>
		/// Get Configuration Dataset from the DB and/or IIS Memory Cache
		/// </summary>
		/// <returns>DataSet with all readable Settings</returns>
		public override DataSet GetSettings() 
		{
			try 
			{
				SyncObject.AcquireReaderLock();
				DataSet	ds = UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).GetFilterConfiguration(SW_MODULE_GUID);
				if (ds == null) 
				{
					ds = CreateDataSet();
					DataTable table = ds.Tables[0];
					DataRow row			= table.NewRow();
					// Stores the current threshold in inverted form. Right after construction this
					// is 100 - 50 = 50.
					row["FilterThreshold"]	= 100 - FilterThreshold;
					table.BeginLoadData();
					table.Rows.Add(row);
					table.EndLoadData();
					table.AcceptChanges();
				} 
				else 
				{
					ValidateDataSetStructure(ref ds);
				}
				return ds;
			}
			finally 
			{
				SyncObject.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Save an existing configuration to the DB
		/// </summary>
		/// <param name="newSettings">Dataset holding all readable Settings</param>
		public override void SetSettings(DataSet newSettings) 
		{
			// Null or empty input is ignored, and the stored settings are left as they were.
			if (newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0) 
			{
				return;
			}
			try 
			{
				SyncObject.AcquireWriterLock();
				
				UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).SetFilterConfiguration(SW_MODULE_GUID, newSettings);
				// Reloads so that FilterThreshold and both DoFilter flags reflect what was just
				// stored.
				LoadSettings() ;

				
			}
			finally 
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		///	Inherited from FilterConfiguration. Need to override this function to
		/// retrieve the latest settings from the database
		/// </summary>
		protected override void Refresh() 
		{ 
			UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).GetFilterConfiguration(SW_MODULE_GUID, false);
			LoadSettings() ;
		} 

		/// <summary>
		/// Activates the actual Filter Configuration object which contains all mayor information about a filter
		/// </summary>
		/// <param name="userGroupID">Reference to the User Group the Filter is Activated for</param>
		/// <returns>CommunityFilterConfiguration Object </returns>
		public static CommunityFilterConfiguration GetFilterConfiguration(int userGroupID) 
		{
			// Yields null if the object registered under this GUID is not a
			// CommunityFilterConfiguration.
			return FilterConfiguration.GetFilterConfiguration(SW_MODULE_GUID, userGroupID) as CommunityFilterConfiguration;
		}

	}
	#endregion
	
}
#region User Interface
	namespace PellaLor.Enterprise.Filters
	{
	/// <summary>
	/// <p>This is the Community filter User Administration Class.</p>
	/// <p>It is designed to allow a given user to administrate his own user-specific filter settings within the given Group Policy Constrictions.</p>
	/// </summary>
	public class CommunityFilterUserAdmin : SPAMfilterUserAdmin
	{
		internal const string TEXT_SECTION = "CommunityFilter";

		/// <summary>
		/// Localized text defaults
		/// </summary>
		internal static readonly string[] TEXT = CommunityFilter.TEXT;

		/// <summary>
		/// Administration constructor
		/// </summary>
		/// <param name="userSettings">Current UserSettings</param>
		public CommunityFilterUserAdmin(StringDictionary userSettings): base(userSettings)
		{
			
		}
		/// <summary>
		/// Module Description
		/// </summary>
		public override string ModuleDescription
		{	// full readable description of the filter
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TEXT[13]);
			}
		}
		/// <summary>
		/// Module Full Name
		/// </summary>
		public override string ModuleFullName
		{	// full readable name of the filter
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TEXT[12]);
			}
		}
		/// <summary>
		/// NoUserConfigurationAvailableText
		/// </summary>
		protected override string NoUserConfigurationAvailableText	
		{
			get
			{
				// Shown to users in place of settings, since the threshold is set per user group.
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 14, TEXT[14]);
			}
		}
	}	
	#endregion
}
