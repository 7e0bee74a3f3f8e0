/*
 * Lets an administrator choose which data provider stores the application's data, and open that
 * provider's own settings control. Every request rebuilds a table of radio buttons and configure
 * buttons from the data manager settings. When ViewState holds a provider GUID, the request also
 * rebuilds that provider's settings control, so the dynamic buttons exist again before their click
 * events are raised. Saving the storage choice checks the posted GUID against the Providers table
 * and writes it back as the DataProviderGUID property. The settings control is loaded by
 * reflection from the provider's ProviderAdmin entry, and its Settings are saved on request.
 */
using System;
using System.Data;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration
{
	///<summary>
	///Administration Storage web form
	///</summary>
	public class AdministrationStorage : BasePage
	{
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.Advanced;
		/// <summary>
		/// Slot 0 is null so that each array index equals the text id passed to the text lookups,
		/// which start at 1.
		/// </summary>
		private readonly string[] TEXT = new string[] {null,
														 "Data Provider",
														 "Select the data provider:", 
														 "Save Data Provider Settings",
														 "Configure",
														 "Save changes",
														 "Cancel changes",
														 "Advanced",
														 "Security",
														 "Data storage",
														 "Administration - Data storage",
														 "Statistics",
														 "Default language"};
		private const string TEXT_SECTION = "AdministrationStorage";

		#region UI - variables
		protected System.Web.UI.WebControls.Label _lblStaticDataStorage;
		protected System.Web.UI.WebControls.Label _lblStaticDataStorageInfo;
		protected System.Web.UI.WebControls.PlaceHolder _placeHolderDataStorage;
		protected System.Web.UI.WebControls.PlaceHolder _placeHolderConfigure;
		protected PellaLor.Common.Web.Controls.ExImageButton _btnSaveStorage;
		protected System.Web.UI.WebControls.Label _lblStaticWorkSpaceHeader;
		protected System.Web.UI.Control _editControl = null;
		/// <summary>
		/// Fallback selection, kept when the settings hold no DataProviderGUID row or when their
		/// first table is Providers.
		/// </summary>
		protected string _selectedGUID = "0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C";
		/// <summary>
		/// GUID of the provider whose settings control is shown; restored from ViewState on each
		/// postback.
		/// </summary>
		protected string _editGuid = "";
		#endregion

		#region WWW Form Designer generated code
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
		protected PellaLor.Enterprise.Administration.Controls.TabCtrl _tabCtrl;

		#endregion

		protected override void SFPage_Load(System.Object sender, System.EventArgs e)
		{
			_helpID = (int)Help.HelpArticles.USER_STORAGE;

			try
			{
				if (!Page.IsPostBack)
				{
					// Tab 4 (index 3) has no URL because it is this page, which is why
					// SelectedIndex is set to 3.
					_tabCtrl.AddTab(TextResourceBase.GetText(LanguageID,TEXT_SECTION,7,TEXT[7]),"AdministrationAdvanced.aspx");
					_tabCtrl.AddTab(TextResourceBase.GetText(LanguageID,TEXT_SECTION,12,TEXT[12]),"AdministrationAdvanced.aspx?tab=1");
					_tabCtrl.AddTab(TextResourceBase.GetText(LanguageID,TEXT_SECTION,8,TEXT[8]),"AdministrationSecurity.aspx");
					_tabCtrl.AddTab(TextResourceBase.GetText(LanguageID,TEXT_SECTION,9,TEXT[9]));
					_tabCtrl.AddTab(TextResourceBase.GetText(LanguageID,TEXT_SECTION,11,TEXT[11]),"AdministrationAdvanced.aspx?tab=4");
					_tabCtrl.SelectedIndex = 3;

					TextResource.GetText(ref _lblStaticDataStorage,LanguageID,TEXT_SECTION,1,TEXT[1]);
					TextResource.GetText(ref _lblStaticDataStorageInfo,LanguageID,TEXT_SECTION,2,TEXT[2]);
					TextResource.GetText(ref _btnSaveStorage,LanguageID,TEXT_SECTION,3,TEXT[3]);
					TextResource.GetText(ref _lblStaticWorkSpaceHeader,LanguageID,TEXT_SECTION,10,TEXT[10]);
				}
			
				// Runs on postbacks too, so the configure buttons are recreated with the same IDs
				// and their Click events can still fire.
				BindData();
				// Rebuilds the settings control opened on an earlier request, so its save and
				// cancel buttons exist when their clicks are handled.
				object o = ViewState["StorageGUID"];
				if (o != null) 
				{
					_editGuid = Convert.ToString(o);
					ShowConfigure(_editGuid);
				}

				SetPageAdministrationState();
					
			}
			catch(Exception ex)
			{
				// Any failure during load is shown as a page error and locks the save button.
				AppendErrorMessage(ex);
				SetPageAdministrationState(false);
			}
		}

		protected override void GetLanguageText()
		{
			GetLanguageText(TEXT,TEXT_SECTION);
		}	

		protected override bool CheckPageAccessList()	
		{
			// The access level must be set before the base check reads it.
			PageAccessList = PAGEACCESSLIST;
			return base.CheckPageAccessList();
		}

		private void BindData()
		{
			// populate table

			bool isAdministrator = true;
			// isAdministrator is always true, so the comparison below only tests whether
			// administration is allowed.
			bool administrationAllowed = AdministrationAllowed();

			DataSet dsDataProviders = AdminInterfaceFactory.Current.GetDataManagerSettings();

			// check the page - if the first table is called "Providers" then we know which storage that is selected
			if (dsDataProviders.Tables[0].TableName != "Providers") 
			{
				// find the GUID of the selected storage
				DataRow[] drSelected = dsDataProviders.Tables[0].Select("Property='DataProviderGUID'");
				// The stored value is trimmed; the radio button match below also ignores case.
				if (drSelected.Length > 0) _selectedGUID = drSelected[0]["value"].ToString().Trim();
			}

			string txtConfigure = TextResourceBase.GetText(LanguageID,TEXT_SECTION,4,TEXT[4]);

			_placeHolderDataStorage.Controls.Clear();

			Table tblStorage = new System.Web.UI.WebControls.Table();
			tblStorage.CellPadding = 0;
			tblStorage.CellSpacing = 2;

			foreach (DataRow dr in dsDataProviders.Tables["Providers"].Rows)
			{
				string erow = dr["guid"].ToString().Trim();
				
				TableRow row = new TableRow();
				TableCell ceell = new TableCell();
				ceell.RowSpan = 2;
				// The button is marked checked when its GUID equals _selectedGUID, ignoring case;
				// all buttons share the name rSelected, so only one value is posted.
				ceell.Controls.Add(new LiteralControl(String.Format("<input type=radio name=rSelected value='{0}' {1}/>",erow, (_selectedGUID.ToLower().CompareTo(erow.ToLower()) == 0)?"checked":"")));
				row.Cells.Add( ceell );
				// row 1
				ceell = new TableCell();
				ceell.Controls.Add(new LiteralControl(String.Format("<b>{0}</b>",dr["FullName"].ToString())));
				row.Cells.Add( ceell );
				ceell = new TableCell();
				ceell.RowSpan = 2;
				// the image button is for configuration of the data source
				ExImageButton imgButton = new ExImageButton();
				// The third argument is true when the provider has no ProviderAdmin entry or
				// administration is not allowed.
				imgButton.SetButtonData(@"PellaLor_Image.axd?PellaLor_Image=ButtonDraw",
										txtConfigure,
										(dr["ProviderAdmin"].ToString().Trim() == "" || administrationAllowed != isAdministrator)
										);
				imgButton.CommandArgument = erow;
				// Hyphens are stripped from the GUID to form a per-provider ID that stays the same
				// across postbacks.
				imgButton.ID = @"_btn" + erow.Replace("-","");
				imgButton.Click += new EventHandler(Configure);
				ceell.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;"));
				ceell.Controls.Add(imgButton);
				row.Cells.Add( ceell );
				tblStorage.Rows.Add(row);
				// row 2 - description
				row = new TableRow();
				ceell = new TableCell();
				ceell.Controls.Add(new LiteralControl(String.Format("&nbsp;&nbsp;{0}",dr["Description"].ToString().Trim())));
				row.Cells.Add( ceell );
				tblStorage.Rows.Add(row);
			}
			_placeHolderDataStorage.Controls.Add(tblStorage);
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			this._btnSaveStorage.Enabled  = adminAllowed;
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this._btnSaveStorage.Click += new System.EventHandler(this.btnSaveStorage_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		#region Button-click methods

		public void btnSaveStorage_Click(object sender, System.EventArgs e)
		{
			// Save the selection of the webform - it should make a difference global.
			if (!AdministrationAllowed())
				return;

			DataSet dsDataProviders = AdminInterfaceFactory.Current.GetDataManagerSettings();

			// The posted GUID is accepted only if it matches a Providers row after trimming,
			// ignoring case; a missing or unknown value returns without saving.
			string postedGuid = Request.Form["rSelected"];
			bool knownProvider = false;
			if (postedGuid != null)
			{
				foreach (DataRow drProvider in dsDataProviders.Tables["Providers"].Rows)
				{
					if (String.Compare(drProvider["guid"].ToString().Trim(), postedGuid.Trim(), true) == 0)
					{
						knownProvider = true;
						break;
					}
				}
			}
			if (!knownProvider)
				return;

			DataRow[] drSelected = dsDataProviders.Tables[0].Select("Property='DataProviderGUID'");
			if (drSelected.Length > 0)
			{
				// This is an exact comparison, so saving the current provider again writes
				// nothing.
				if(drSelected[0]["value"].ToString() == Request.Form["rSelected"])
				{
					return;
				}
			}
			else
			{
				// Assumes the first table's columns are Property then value; the row is selected
				// again so drSelected[0] points at it.
				dsDataProviders.Tables[0].Rows.Add(new object[]{"DataProviderGUID", ""});
				drSelected = dsDataProviders.Tables[0].Select("Property='DataProviderGUID'");
			}

			drSelected[0]["value"] = Request.Form["rSelected"];		

			AdminInterfaceFactory.Current.SetDataManagerSettings(dsDataProviders);

			
			this.Cache.Remove("MAILBOXES_USERLIST");
			// BindData already ran during Load with the old selection, so it runs again to show
			// the saved choice.
			BindData();
		}		
		#endregion

		public void Configure(object sender, EventArgs e)
		{
				
			if (sender is ExImageButton)
			{
				_placeHolderConfigure.Visible = true;
				_placeHolderConfigure.Controls.Clear();
				// CommandArgument carries the provider GUID set in BindData; storing it in
				// ViewState lets Load rebuild this control on the next request.
				_editGuid = ((ExImageButton)sender).CommandArgument;
				this.ViewState["StorageGUID"] = _editGuid;
				ShowConfigure(_editGuid);
			}
	
		}		
				
		private void btnSaveConfig_Click(object sender, EventArgs e)
		{
			// config saved
			DataSet dsProperties = ViewState["PROPERTIES:"+_editGuid] as DataSet;
			AdminInterfaceFactory.Current.SetDataProviderSettings(_editGuid,dsProperties);
		}

		private void ShowConfigure(string guid)
		{
			DataSet dsDataProviders = AdminInterfaceFactory.Current.GetDataManagerSettings();

			DataRow[] drProviders = dsDataProviders.Tables["Providers"].Select(String.Format("GUID='{0}'",guid));
			if (drProviders.Length == 0)
				return;

			bool administrationAllowed = AdministrationAllowed();

			// The entry must hold a type name and an assembly name separated by a comma; token 0
			// is the type and token 1 the assembly.
			string configClass = drProviders[0]["ProviderAdmin"].ToString();

			string[] providerClassTokens = configClass.Split(',');
			Assembly objAssembly = null;

			try
			{
				// Three places are tried in turn: the bare file name, the application's bin/Data
				// folder, then the installation's bin\Data folder. Only FileNotFoundException is
				// caught; other load errors propagate.
				objAssembly = Assembly.LoadFrom(providerClassTokens[1].Trim()+".dll");
			}
			catch(System.IO.FileNotFoundException )
			{
				try
				{
					objAssembly = Assembly.LoadFrom(Server.MapPath(@"bin/Data/"+providerClassTokens[1].Trim()+".dll"));
				}
				catch(System.IO.FileNotFoundException )
				{
					InstallationDetails instDetails = DataInterface.GetInstallationDetails(false) as InstallationDetails;
					if (instDetails != null)
						try
						{
							objAssembly = Assembly.LoadFrom( instDetails.Installation[0].Directory+"\\bin\\Data\\"+providerClassTokens[1].Trim()+".dll");
						}
						catch(System.IO.FileNotFoundException )
						{
							objAssembly = null;
						}
					else objAssembly = null;
				}
			}

			if (objAssembly != null)
			{
				// The type name is matched ignoring case, and the provider's current settings are
				// passed as the only constructor argument. A result that is not a Control shows
				// nothing and reports no error.
				Object control = objAssembly.CreateInstance(providerClassTokens[0].Trim() ,
										 true,
										 System.Reflection.BindingFlags.CreateInstance, 
										 null,
										 new Object[] {AdminInterfaceFactory.Current.GetDataProviderSettings(drProviders[0]["guid"].ToString())}, 
										 System.Threading.Thread.CurrentThread.CurrentCulture, 
										 null);

				_editControl = control as Control;
				
				if (_editControl != null)
				{
					// A fixed ID lets the recreated control pick up its posted values on the next
					// request.
					_editControl.ID = "_ctrlStorage";

					_placeHolderConfigure.Controls.Add(_editControl);
					_placeHolderConfigure.Controls.Add(new LiteralControl("<br/>"));
            
					// Add save and cancel button
            
					ExImageButton btnSave = new ExImageButton();
            
					btnSave.SetButtonData(
						@"PellaLor_Image.axd?PellaLor_Image=ButtonDraw",
						TextResourceBase.GetText(LanguageID,TEXT_SECTION,5,TEXT[5]) ,
						!administrationAllowed
						);
            
					btnSave.ID="_btnSaveConfiguration";
					btnSave.Click += new EventHandler( btnSaveConfiguration_Click );
					this._placeHolderConfigure.Controls.Add(btnSave);
            
					_placeHolderConfigure.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
						
					ExImageButton btnCancel = new ExImageButton();
					btnCancel.SetButtonData(
						@"PellaLor_Image.axd?PellaLor_Image=ButtonDraw",
						TextResourceBase.GetText(LanguageID,TEXT_SECTION,6,TEXT[6]) ,
						!administrationAllowed
						);
					btnCancel.ID="_btnCancelConfiguratin";
					btnCancel.Click += new EventHandler( btnCancelConfiguration_Click );
					_placeHolderConfigure.Controls.Add(btnCancel);
					// The storage choice cannot be saved while a provider's settings are open;
					// save or cancel enables it again.
					_btnSaveStorage.Enabled = false;
				}
			}
			else
			{
				AppendErrorMessage("Could not load Data Provider");
			}
		}


		private void btnSaveConfiguration_Click(object sender, EventArgs e)
		{
			// The configuration of the data provider is saved

			if (_editControl != null) 
			{
				bool administrationAllowed = AdministrationAllowed();
				string providerGuid = _editGuid.ToLower();
				// The control must derive from DataProviderAdmin. The GUID is lowercased before
				// saving, whereas ShowConfigure uses it as posted.
				AdminInterfaceFactory.Current.SetDataProviderSettings(providerGuid,((DataProviderAdmin)_editControl).Settings);
				_placeHolderConfigure.Visible = false;
				_btnSaveStorage.Enabled = administrationAllowed;
			}
		}

		private void btnCancelConfiguration_Click(object sender, EventArgs e)
		{
			// The configuration of the data provider is cancelled and not saved.

			if (_editControl != null) 
			{
				bool administrationAllowed = AdministrationAllowed();
				_placeHolderConfigure.Visible = false;
				_btnSaveStorage.Enabled = administrationAllowed;
			}
		}
		
	}
}
