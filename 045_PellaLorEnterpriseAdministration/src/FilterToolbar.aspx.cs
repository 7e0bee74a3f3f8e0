/*
 * Runs the administration page for the toolbar settings. It enables or disables the OWA toolbar
 * install and remove buttons, and it edits the SEM toolbar branding (logo image, logo URL,
 * message, message URL) for one user group. SFPage_Load settles which group is current: the page's
 * own group, or in hosted mode the group chosen in a solution selector and kept in ViewState. On
 * the first request it also loads the localized texts and calls BindData. BindData reads the
 * stored settings into the controls and then applies the administration rights. An uploaded logo
 * waits in the ASP.NET cache under "SEMTOOLBAR_IMAGE_TEMPORARY" plus the user name. The ViewState
 * flag "NewToolbarImage" tells the save handler whether to write that image, and the revert
 * handler reuses the save handler with blank values.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration
{
	public class FilterToolbar : PellaLor.Enterprise.Administration.Controls.BasePage
	{												
		#region Constants
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.FilterToolbar;
		/// <summary>
		/// Section key passed with every text lookup; together with an index into TEXT it selects
		/// one localized string.
		/// </summary>
		private const string TEXT_SECTION = "FilterToolbar";
		#endregion
		#region Protected Controls
		protected System.Web.UI.WebControls.Label				_lblStaticWorkspaceHeader;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarHeader;
		protected System.Web.UI.WebControls.Label				_lblStaticOWAToolbarHeader;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolBarInfo;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolBarDownload;
		protected PellaLor.Common.Web.Controls.ExImageButton	_btnDownloadToolbar;
		protected System.Web.UI.WebControls.Label				_lblStaticOWAToolBarInfo;
		protected System.Web.UI.WebControls.Label				_lblStaticOWAToolbarDownload;
		protected PellaLor.Common.Web.Controls.ExImageButton	_btnInstallOWAToolbar;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarConfigHeader;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarConfigInfo;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarLogo;
		protected PellaLor.Enterprise.Administration.Controls.DialogUploadFileBox	_dlgUploadBox;
		protected PellaLor.Enterprise.Web.Controls.DialogOpenButton	_btnSEMToolbarUpload;
		protected PellaLor.Common.Web.Controls.ExImageButton	_btnSEMToolbarRevertToDefault;
		protected PellaLor.Common.Web.Controls.ExImageButton	_btnSEMToolbarSaveSettings;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarUrl;
		protected System.Web.UI.WebControls.TextBox				_txtSEMToolbarLogoUrl;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarMessage;
		protected System.Web.UI.WebControls.TextBox				_txtSEMToolbarMessage;
		protected System.Web.UI.WebControls.Label				_lblStaticSEMToolbarMessageUrl;
		protected System.Web.UI.WebControls.TextBox				_txtSEMToolbarMessageUrl;
		protected System.Web.UI.HtmlControls.HtmlImage			_imgSEMToolbarImage;

		protected SolutionSelector _solutionSelector = null;
		/// <summary>
		/// Group whose SEM toolbar settings are read and saved; it starts as the page's
		/// UserGroupID, and in hosted mode it is replaced by the ViewState value, or -1 when none
		/// is stored yet.
		/// </summary>
		protected int _currentUserGroupID = -1;

		protected PellaLor.Common.Web.Controls.ExImageButton	_btnRemoveOWAToolbar;

		protected PlaceHolder _placeSelectSolution;
		protected PlaceHolder _placeToolbarConfiguration;		
		#endregion

		/// <summary>
		/// Default strings addressed by position: the index given to each GetText call picks the
		/// entry, so index 13 ("Upload image") serves both the upload button and the dialog title,
		/// and entries 19 and 20 are also repeated as literal fallbacks for the postback popup.
		/// </summary>
		private string[] TEXT = new string[] {"Filters - Toolbar",										  // 0
											  "SEM Toolbar",											  // 1
											  "OWA Toolbar",											  // 2
											  "The SEM Toolbar is a plugin for Outlook, that users can choose to install. By doing this they can Block / Unblock messages directly in their Outlook, create their own blacklist and whitelists and configure their own Language Filter settings.",	  // 3
											  "Download the SEM Toolbar for Microsoft Outlook here:",	  // 4
											  "Download",												  // 5
											  "By installation Outlook Web Access Toolbar for PellaLor Exchange Module (OWAToolbar) users can block and unblock messages directly in OWA.",	  // 6
											  "Download and install the OWA toolbar by clicking here:",	  // 7											  
											  "Install OWA toolbar",									  // 8
											  "<br>OWA toolbar is already installed",					  // 9
											  "Configuration of SEM Toolbar",							  // 10
											  "The SEM Toolbar can be modified to brand your organisation directly in Outlook, and give messages to the users through the SEM Toolbar.<p>You can change the logo and make the logo open your intranet etc. when clicked. You can also send out a message to your users and open a specific webpage when clicked.</p><p>The following properties are available for modification:</p>", // 11
											  "Logo:",													  // 12
											  "Upload image",											  // 13
											  "Revert to default",										  // 14
											  "Logo url:",												  // 15
											  "Message:",												  // 16
											  "Message url:",											  // 17
											  "Save configuration",										  // 18
											  "Install OWA Toolbar",									  // 19
											  "Update is downloaded and installed automatically",		  // 20
											  "Remove OWA Toolbar"										  // 21
		};

		#region Event Handling
		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			this._helpID = 8;

			_currentUserGroupID = this.UserGroupID;

			if (this.UserAccessList == DataInterface.PageAccessList.HostedAdministration)
			{
				// Hosted scenario
				// Clear the placeholder
				this._placeSelectSolution.Controls.Clear();
				
				// Dynamically added controls must be recreated on every request, postbacks
				// included, or their events such as OnSolutionChanged would not fire; that is why
				// this block runs before the postback check.
				this._solutionSelector = new SolutionSelector();
				this._solutionSelector.ID = "_solutionSelector";
				this._solutionSelector.OnSolutionChanged += new SolutionSelector.SolutionSelectorEventHandler(this._solutionSelector_OnSolutionChanged);

				// create the controll
				this._placeSelectSolution.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" border=\"0\"><tr><td valign=\"top\">"));
				this._placeSelectSolution.Controls.Add(this._solutionSelector);
				this._placeSelectSolution.Controls.Add(new LiteralControl("</td><td valign=\"top\">"));
				// Moves the configuration placeholder into the table cell beside the selector, so
				// hosted administrators see the group list next to the settings it controls.
				this._placeSelectSolution.Controls.Add(this._placeToolbarConfiguration);
				this._placeSelectSolution.Controls.Add(new LiteralControl("</td></tr></table>"));
				
				// ViewState carries the selected group across postbacks; on the first visit -1 is
				// stored so later loads find a value, and the selector is then set to match it.
				object obj = this.ViewState["CurrentUserGroupID"];
				if (obj != null)
				{
					_currentUserGroupID = Convert.ToInt32(obj);
				}
				else
				{
					this._currentUserGroupID = -1;
					this.ViewState["CurrentUserGroupID"] = this._currentUserGroupID;
				}
				this._solutionSelector.SelectedUserGroupID = _currentUserGroupID;
			}

			if (this.Page.IsPostBack == false)
			{
				string sCacheItemKey;

				// A first load drops any logo this user uploaded earlier but never saved, so a
				// later save cannot write a stale image.
				sCacheItemKey = "SEMTOOLBAR_IMAGE_TEMPORARY" + System.Web.HttpContext.Current.User.Identity.Name;
				System.Web.HttpContext.Current.Cache.Remove(sCacheItemKey);

				// get text from database
				TextResource.GetText(ref _lblStaticWorkspaceHeader,		   this.LanguageID, TEXT_SECTION, 0,  ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarHeader,	   this.LanguageID, TEXT_SECTION, 1,  ref TEXT);
				TextResource.GetText(ref _lblStaticOWAToolbarHeader,	   this.LanguageID, TEXT_SECTION, 2,  ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolBarInfo,		   this.LanguageID, TEXT_SECTION, 3,  ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolBarDownload,	   this.LanguageID, TEXT_SECTION, 4,  ref TEXT);
				TextResource.GetText(ref _btnDownloadToolbar,              this.LanguageID, TEXT_SECTION, 5,  ref TEXT);
				TextResource.GetText(ref _lblStaticOWAToolBarInfo,		   this.LanguageID, TEXT_SECTION, 6,  ref TEXT);
				TextResource.GetText(ref _lblStaticOWAToolbarDownload,	   this.LanguageID, TEXT_SECTION, 7,  ref TEXT);
				TextResource.GetText(ref _btnInstallOWAToolbar,            this.LanguageID, TEXT_SECTION, 8,  ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarConfigHeader, this.LanguageID, TEXT_SECTION, 10, ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarConfigInfo,   this.LanguageID, TEXT_SECTION, 11, ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarLogo,		   this.LanguageID, TEXT_SECTION, 12, ref TEXT);
				TextResource.GetText(ref _btnSEMToolbarUpload,             this.LanguageID, TEXT_SECTION, 13, ref TEXT);
				TextResource.GetText(ref _btnSEMToolbarRevertToDefault,    this.LanguageID, TEXT_SECTION, 14, ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarUrl,		   this.LanguageID, TEXT_SECTION, 15, ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarMessage,	   this.LanguageID, TEXT_SECTION, 16, ref TEXT);
				TextResource.GetText(ref _lblStaticSEMToolbarMessageUrl,   this.LanguageID, TEXT_SECTION, 17, ref TEXT);
				TextResource.GetText(ref _btnSEMToolbarSaveSettings,       this.LanguageID, TEXT_SECTION, 18, ref TEXT);

				// Uses the overload that returns text with TEXT[13] as the fallback, since the
				// dialog title is a property rather than a control passed by ref.
				_dlgUploadBox.Title = TextResourceBase.GetText(this.LanguageID, TEXT_SECTION, 13, TEXT[13]);
				TextResource.GetText(ref _btnRemoveOWAToolbar, this.LanguageID, TEXT_SECTION, 21, TEXT[21]);
				
				// Bind data to controls
				BindData();
			}
			else
			{
				// Identify if the client has administration rights for the page
				base.SetPageAdministrationState();

				// Postbacks skip text loading and BindData, so values typed into the text boxes
				// reach the click handlers unchanged; rights are reapplied and the OWA popup is
				// registered with texts 19 and 20.
				ShowPopUp("_owaToolbarID", 
					TextResourceBase.GetText( this.LanguageID, TEXT_SECTION, 19, "Install OWA Toolbar" ),
					TextResourceBase.GetText( this.LanguageID, TEXT_SECTION, 20, "Update is downloaded and installed automatically" ),
					"images/informationicon.gif"
					,
					true,
					false
					);
			}
		}

		protected override void GetLanguageText()
		{
			GetLanguageText(TEXT, TEXT_SECTION);
		}
		/// <summary>
		/// The install button can only be switched off here, never on. Example: BindData reports
		/// the toolbar installed, so install is off and remove is on; adminAllowed false then turns
		/// remove off as well, while true leaves it on. The else branch covers a hosted Exchange
		/// setup where the user lacks hosted administration access: both OWA buttons are then off
		/// regardless of rights.
		/// </summary>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{	
			if (!DataInterface.IsHostedExchange() ||
				this.UserAccessList == PellaLor.Enterprise.Administration.DataInterface.PageAccessList.HostedAdministration) 
			{
				// The check keeps a button that BindData disabled because the toolbar is installed
				// from being re-enabled by administration rights.
				if(this._btnInstallOWAToolbar.Enabled != false)
				{
					this._btnInstallOWAToolbar.Enabled = adminAllowed;
				}
				if(this._btnInstallOWAToolbar.Enabled == false)
				{
					// Remove is only considered when install is disabled; a remove button left
					// enabled by BindData follows the administration rights.
					if(this._btnRemoveOWAToolbar.Enabled != false)
					{
						this._btnRemoveOWAToolbar.Enabled = adminAllowed;
					}
				}
			}
			else
			{
				this._btnInstallOWAToolbar.Enabled = false;
				this._btnRemoveOWAToolbar.Enabled = false;
			}

			//Save settings toolbar
			_btnSEMToolbarRevertToDefault.Enabled = adminAllowed;
			// The SEM configuration inputs have no installed-state rule, so they simply follow the
			// rights.
			_btnSEMToolbarSaveSettings.Enabled    = adminAllowed;
			_btnSEMToolbarUpload.Enabled          = adminAllowed;
			_txtSEMToolbarLogoUrl.Enabled         = adminAllowed;
			_txtSEMToolbarMessage.Enabled         = adminAllowed;
			_txtSEMToolbarMessageUrl.Enabled      = adminAllowed;
		}


		#endregion


		#region Methods
		protected void BindData()
		{
			DataSet ds = null;
			
	
			try
			{
				// The first row of "UpdateSettings" holds the OWAInstalled flag, which makes
				// install and remove mutually exclusive.
				ds = AdminInterfaceFactory.Current.GetUpdateSettings();
				if (ds != null)
				{
					DataTable dt = ds.Tables["UpdateSettings"];
					DataRow dr = dt.Rows[0];
					bool isOWAinstalled = Convert.ToBoolean(dr["OWAInstalled"]);
					this._btnInstallOWAToolbar.Enabled = !isOWAinstalled;
					this._btnRemoveOWAToolbar.Enabled = isOWAinstalled;
				}

				// The text boxes are overwritten only when a settings row exists for the group;
				// otherwise they keep whatever values they already hold.
				ds = AdminInterfaceFactory.Current.GetSEMToolbarSettings(this._currentUserGroupID);
				if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count != 0)
				{
					DataRow dr = ds.Tables[0].Rows[0];
					this._txtSEMToolbarLogoUrl.Text    = Convert.ToString(DataFunctions.GetField(ref dr, "ToolbarImageUrl"));
					this._txtSEMToolbarMessage.Text      = Convert.ToString(DataFunctions.GetField(ref dr, "ToolbarMessage"));
					this._txtSEMToolbarMessageUrl.Text = Convert.ToString(DataFunctions.GetField(ref dr, "ToolbarMessageUrl"));
				}

				// Identify if the client has administration rights for the page
				base.SetPageAdministrationState();
			}
			catch(Exception ex)
			{	
				// On any failure while loading, every editing control is locked before the error
				// is shown, so nothing is saved over settings that were never read.
				SetPageAdministrationState(false);

				AppendErrorMessage(ex);
			}
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();

			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{   
			this._btnInstallOWAToolbar.Click += new System.EventHandler(this.btnInstallOWAToolbar_Click);
			this._btnSEMToolbarRevertToDefault.Click += new System.EventHandler(this.btnSEMToolbarRevertToDefault_Click);
			this._btnSEMToolbarSaveSettings.Click += new System.EventHandler(this.btnSEMToolbarSaveSettings_Click);
			this._btnRemoveOWAToolbar.Click += new System.EventHandler(this.btnRemoveOWAToolbar_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// The server only disables the button and registers a startup script that calls
		/// DoRemoveOWA in the browser after 1000 ms; the removal itself happens on the client side.
		/// </summary>
		private void btnRemoveOWAToolbar_Click(object sender, System.EventArgs e)
		{
			try
			{
				// disable button
				string sScript = "<script language=\"javascript\">setTimeout(\"DoRemoveOWA()\",1000);</script>";
				PellaLor.Enterprise.Web.Controls.ASPNetHelper.RegisterStartupScript(this.Page, "JS", sScript);
				this._btnRemoveOWAToolbar.Enabled = false;
			}

			catch (Exception ex)
			{
				AppendErrorMessage(ex);
			}
		}

		/// <summary>
		/// Same pattern as removal: a startup script calls DoUpdate('owa', '0') after 1000 ms and
		/// the button is disabled. Both handlers register the script under the key "JS".
		/// </summary>
		private void btnInstallOWAToolbar_Click(object sender, System.EventArgs e)
		{
			try
			{
				// disable button
				string sScript = "<script language=\"javascript\">setTimeout(\"DoUpdate('owa', '0')\",1000);</script>";
				PellaLor.Enterprise.Web.Controls.ASPNetHelper.RegisterStartupScript(this.Page, "JS", sScript);
				this._btnInstallOWAToolbar.Enabled = false;
			}

			catch (Exception ex)
			{
				AppendErrorMessage(ex);
			}
		}

		/// <summary>
		/// Drops any pending upload, blanks all three fields and raises the image flag before
		/// saving. The save handler therefore finds no cached image and writes empty texts, which
		/// restores the default state.
		/// </summary>
		private void btnSEMToolbarRevertToDefault_Click(object sender, System.EventArgs e)
		{
			// prepare to revert back toolbar image to defualt
			string sCacheItemKey = "SEMTOOLBAR_IMAGE_TEMPORARY" + System.Web.HttpContext.Current.User.Identity.Name;
			System.Web.HttpContext.Current.Cache.Remove(sCacheItemKey);

			this._txtSEMToolbarLogoUrl.Text = "";
			this._txtSEMToolbarMessage.Text = "";
			this._txtSEMToolbarMessageUrl.Text = "";
			this.ViewState["NewToolbarImage"] = true;

			// update database with empy values
			btnSEMToolbarSaveSettings_Click(null, EventArgs.Empty);
		}

		/// <summary>
		/// Writes the pending image first, if flagged, then the texts. Resetting the flag to false
		/// afterwards stops a second save from writing the image again.
		/// </summary>
		private void btnSEMToolbarSaveSettings_Click(object sender, System.EventArgs e)
		{
			try
			{
				// save toolbar image if need to save since it is saved to cache 
				// by user upload image
				if (this.ViewState["NewToolbarImage"] != null &&
					Convert.ToBoolean(this.ViewState["NewToolbarImage"]) == true)
				{
					string sCacheItemKey       = "SEMTOOLBAR_IMAGE_TEMPORARY" + System.Web.HttpContext.Current.User.Identity.Name;
					// The image comes from the signed-in user's cache entry; if the entry has
					// expired or was never filled, arrayimage is null and that null is passed on
					// as the image.
					byte[] arrayimage          = System.Web.HttpContext.Current.Cache.Get(sCacheItemKey) as byte[];
					DataInterface.SetToolbarImage(arrayimage, this._currentUserGroupID);
					System.Web.HttpContext.Current.Cache.Remove(sCacheItemKey);
					this.ViewState["NewToolbarImage"] = false;
				}


				// The current settings are fetched so the update goes back through the DataSet
				// shape that GetSEMToolbarSettings returns. With no row for the group no text is
				// stored, though an image flagged above has already been written.
				DataSet ds = AdminInterfaceFactory.Current.GetSEMToolbarSettings(this._currentUserGroupID);

				if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count != 0)
				{
					// corrections
					this._txtSEMToolbarMessage.Text = this._txtSEMToolbarMessage.Text.Trim();
					// Normalizes both URLs before storing them, and the normalized text is written
					// back to the boxes so the user sees exactly what was saved.
					this._txtSEMToolbarLogoUrl.Text = ValidateUrl(this._txtSEMToolbarLogoUrl.Text);
					this._txtSEMToolbarMessageUrl.Text = ValidateUrl(this._txtSEMToolbarMessageUrl.Text);

					//Save Settings
					DataFunctions.SetField(ref ds, "ToolbarImageUrl",     this._txtSEMToolbarLogoUrl.Text);
					DataFunctions.SetField(ref ds, "ToolbarMessage",      this._txtSEMToolbarMessage.Text);
					DataFunctions.SetField(ref ds, "ToolbarMessageUrl",   this._txtSEMToolbarMessageUrl.Text);

					AdminInterfaceFactory.Current.SetSEMToolbarSettings(ds, this._currentUserGroupID);
				}
			}
			catch(Exception ex)
			{
				AppendErrorMessage(ex);
			}
		}
		/// <summary>
		/// An "OK" result marks that a new image is pending; the save handler later reads it from
		/// the cache entry keyed by the user name.
		/// </summary>
		protected void DialogUploadFileBox_DialogClosed(object sender, DialogResultEventArgs e)
		{
			// new image has been loaded
			if (e.Results == "OK")
				this.ViewState["NewToolbarImage"] = true;
		}
		
		protected string ValidateUrl(string url)
		{
			url = url.Trim().Replace(" ", "").ToLower();
			if (url.Length != 0 && (url.StartsWith("http://") == false && url.StartsWith("https://") == false))
			{
				url = "http://" + url;
			}
			return url;
		}

		/// <summary>
		/// Switches the current group and stores it in ViewState so later postbacks keep it. It
		/// clears the pending image flag and the cached upload so an image chosen for one group
		/// cannot be saved to another, then reloads the controls for the new group.
		/// </summary>
		private void _solutionSelector_OnSolutionChanged(object sender, SolutionSelector.SolutionSelectorEventArgs e)
		{
			if (e != null)
			{
				this._currentUserGroupID = e.UserGroupID;
				this.ViewState["CurrentUserGroupID"] = this._currentUserGroupID;

				this.ViewState["NewToolbarImage"] = null;
				string sCacheItemKey = "SEMTOOLBAR_IMAGE_TEMPORARY" + System.Web.HttpContext.Current.User.Identity.Name;
				System.Web.HttpContext.Current.Cache.Remove(sCacheItemKey);
				
				this.BindData();
			}
		}
	}
}
