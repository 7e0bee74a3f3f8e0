using System;
using System.Data;
using System.Collections.Generic;
using System.Web.Caching;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;


using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// Summary description for Mailboxes.
	/// </summary>
	public class Mailboxes : SMTPBasePage, IGuideProvider
	{
		#region Page Specific Declarations

		/// <summary>
		/// The basic tour redirect page.
		/// </summary>
		private const string GUIDE_BASIC_TOUR_REDIRECT_PAGE = "statistics.aspx?tabID=0&guideguid=";

		/// <summary>
		/// The display delay of each guide message.
		/// </summary>
		private const int GUIDE_DELAY = 5000;

		#endregion Page Specific Declarations

		#region File Specific Declarations

		/// <summary>
		/// The tab position of the mailbox tab.
		/// </summary>
		const int TabIDMailboxes = 0;

		/// <summary>
		/// The tab position of the domains tab.
		/// </summary>
		const int TabIDDomains = 1;

		/// <summary>
		/// The tab position of the search tab.
		/// </summary>
		const int TabIDSearch = 2;

		/// <summary>
		/// The tab position of the usergroups tab.
		/// </summary>
		const int TabIDUsergroups = 3;

		/// <summary>
		/// The search cache key.
		/// </summary>
		const string CACHEKEY_MAILBOXSEARCH = "CACHEKEY_MAILBOXSEARCH";

		#endregion File Specific Declarations

		#region Private Declarations

		/// <summary>
		/// The page unique identifier.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{75A8CE5A-5503-4022-AAD3-62FB48F0ACE5}");

		/// <summary>
		/// The basic tour guide unique identifier.
		/// </summary>
		private static readonly Guid GUIDE_BASIC_TOUR = new Guid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");

		/// <summary>
		/// Determines whether the page has to be data bound or not in the prerender phase.
		/// </summary>
		private bool _doDataBind;

		/// <summary>
		/// Gets / sets whether the page has to be data bound or not in the prerender phase.
		/// </summary>
		private bool DoDataBind
		{
			get
			{ 
				return _doDataBind; 
			}
			set 
			{ 
				_doDataBind = value; 
			}
		}

		#endregion Private Declarations

		#region Controls

		#region Content Container

		/// <summary>
		/// The content container.
		/// </summary>
		protected ContentContainer SFContainer;

		#endregion Content Container

		#region Master Content Area

		/// <summary>
		/// The master content control.
		/// </summary>	
		protected PellaLor.Common.Web.Controls.Content MasterContent;

		#endregion Master Content Area

		#region Content Title

		/// <summary>
		/// The content title control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ContentTitleControl _ctrlContentTitle;

		#endregion Content Title

		/// <summary>
		/// The tab control.
		/// </summary>
		protected PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;

		/// <summary>
		/// The autocomplete usergroup selector control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector _autocompleteUsergroupSelector;

		#region Modal Dialogs

		/// <summary>
		/// The configure mailboxes modal dialog control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureMailbox _dlgConfigureMailbox;

		/// <summary>
		/// The configure advanced mailbox list modal dialog control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogMailboxListAdvancedConfiguration _dlgMailboxesAdvancedConfiguration;

		/// <summary>
		/// The import file modal dialog control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ModalDialogImportFile _dlgImport;

		#endregion Modal Dialogs

		#region Mailboxes Table

		/// <summary>
		/// The Mailboxes placeholder control.
		/// </summary>
		protected System.Web.UI.Control _plcMailboxes;

		/// <summary>
		/// The mailboxes datagrid.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes _dgMailboxes;

		/// <summary>
		/// The mailboxes datapager.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.Data.DataPager _pagerMailboxes;

		/// <summary>
		/// The mailboxes paging box.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox _msbPager;

		/// <summary>
		/// The literal control to check all mailboxes.
		/// </summary>
		protected System.Web.UI.LiteralControl _lblStaticCheckAll;

		/// <summary>
		/// The literal control to uncheck all mailboxes.
		/// </summary>
		protected System.Web.UI.LiteralControl _lblStaticUncheckAll;

		#endregion Mailboxes Table

		#region Buttons
		
		/// <summary>
		/// The create new mailbox button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnCreateNewMailboxButton;

		/// <summary>
		/// The save left button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnLeftSave;

		/// <summary>
		/// The create new mailbox select usergroup warning literal control.
		/// </summary>
		protected System.Web.UI.LiteralControl _litCreateNewMailboxSelectUsergroupWarning;

		/// <summary>
		/// The refresh mailboxes button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnRefresh;

		/// <summary>
		/// The mailboxes advanced configuration button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnMailboxesAdvancedConfiguration;

		/// <summary>
		/// The save button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnSave;

		#endregion Buttons
	
		#region  Domains Table

		/// <summary>
		/// The Domains placeholder control.
		/// </summary>
		protected System.Web.UI.Control _plcDomains;

		/// <summary>
		/// The configure domain modal dialog control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureDomain _dlgConfigureDomain;

		/// <summary>
		/// The domains datagrid control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.Data.DataGridDomains _dgDomains;

		/// <summary>
		/// The domains datapager control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.Data.DataPager _pagerDomains;

		/// <summary>
		/// The create new domain button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnCreateNewDomain;

		/// <summary>
		/// The create new domain select usergroup warning literal control.
		/// </summary>
		protected System.Web.UI.LiteralControl _litCreateNewDomainSelectUsergroupWarning;

		/// <summary>
		/// The save button control used in the domains gui.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnSaveDomainChanges;

		#endregion Domains Table
 	
		#region Search Table

		/// <summary>
		/// The search placeholder control.
		/// </summary>
		protected System.Web.UI.Control _plcSearch;

		/// <summary>
		/// The mailbox datagrid control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes _dgMailboxesSearchResult;

		/// <summary>
		/// The mailbox datapager control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.Data.DataPager _pagerMailboxesSearchResult;

		/// <summary>
		/// The mailboxes paging box shown in the search gui.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox _msbSearchPager;

		/// <summary>
		/// The search mailbox control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.MailboxSearchControl _ctrlSearchMailbox;

		#endregion Search Table

		#region Usergroups Table

		/// <summary>
		/// The usergroups placeholder control.
		/// </summary>
		protected System.Web.UI.Control _plcUsergroups;

		/// <summary>
		/// The configure useergroup modal dialog control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureUsergroup _dlgConfigureUsergroup;

		/// <summary>
		/// The delete useergroup modal dialog control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogDeleteUsergroup _dlgDeleteUsergroup;

		/// <summary>
		/// The usergroups datagrid control.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.Data.DataGridUsergroups _dgUsergroups;

		/// <summary>
		/// The usergroups datapager control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.Data.DataPager _pagerUsergroups;

		/// <summary>
		/// The mailboxes paging box shown in the search gui.
		/// </summary>
		protected global::PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox _msbUsergroupPager;

		/// <summary>
		/// The create new usergroup button control.
		/// </summary>
		protected global::PellaLor.Common.Web.Controls.ExImageButton _btnCreateNewUsergroup;

		#endregion Usergroups Table

		#endregion Controls

		#region Overrides

		/// <summary>
		/// Gets the help ID.
		/// </summary>
		/// <value></value>
		protected override int HelpID
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the GUID associated with the page.
		/// </summary>
		/// <value></value>
		public override Guid PageGUID
		{
			get
			{
				return _pageGUID;
			}
		}

		/// <summary>
		/// Gets information related to the actual page.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="pageTitle">The page's title.</param>
		/// <param name="pageDescription">The page's description.</param>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = MailboxesTextResources.GetText(languageID, MailboxesTextResources.MAILBOXES_TITLE);
			pageDescription = MailboxesTextResources.GetText(languageID, MailboxesTextResources.MAILBOXES_DESCRIPTION);
		}

		/// <summary>
		/// Gets the text resources for this page.
		/// </summary>
		/// <param name="textSection">The text section.</param>
		/// <param name="textList">The text list.</param>
		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = "SMTPMailboxes";
			textList = MailboxesTextResources.TEXT;
		}

		/// <summary>
		/// Gets the page access list.
		/// </summary>
		/// <value></value>
		protected override PageAccessListEnum PageAccessList
		{
			get	{ return PageAccessListEnum.GlobalSettings; }
		}

		/// <summary>
		/// Sets the state of the page administration.
		/// </summary>
		/// <param name="adminAllowed">if set to <c>true</c> [admin allowed].</param>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			_btnCreateNewDomain.Enabled =
				_btnCreateNewMailboxButton.Enabled =
				_btnSave.Enabled = _btnLeftSave.Enabled =
				_btnMailboxesAdvancedConfiguration.Enabled = adminAllowed;
		}

		/// <summary>
		/// Handles the Load event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			this._dgMailboxes.AdministrationState = base.AdministrationAllowed;
			this._dgDomains.AdministrationState = base.AdministrationAllowed;

			// All the code in this method is run only on the first call of the
			// page - page load events are "fire and forget" and thus do not support
			// retension across postbacks.  We thus want to minimize the amount of
			// code run outside of the !IsPostBack scope.
			if(!Page.IsPostBack)
			{
				this._dgMailboxes.LanguageID = this.LanguageID;
				this._dgMailboxes.UsergroupID = SMTPSecurityManager.GetUserGroupID();
				this._dgDomains.LanguageID = this.LanguageID;
				this._dgDomains.UsergroupID = SMTPSecurityManager.GetUserGroupID();
				this._dgUsergroups.LanguageID = this.LanguageID;
				this._dgUsergroups.UsergroupID = SMTPSecurityManager.GetUserGroupID();

				_ctrlSearchMailbox.LanguageID = this.LanguageID;
				_ctrlSearchMailbox.UsergroupID = this.UsergroupID;

				// Set up tabs, in the order of their tab positions
				this._tabCtrl.AddTab(MailboxesTextResources.GetText(LanguageID, MailboxesTextResources.TextIDMailboxes));
				this._tabCtrl.AddTab(MailboxesTextResources.GetText(LanguageID, MailboxesTextResources.MAILBOXES_TAB_DOMAINS));
				this._tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.Search));
				if (SMTPSecurityManager.IsSolutionAdministrator)
				{
					this._tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.USERGROUPS));
					this._tabCtrl.AddTab(MailboxesTextResources.GetText(LanguageID, MailboxesTextResources.MAILBOXES_TAB_IMPORT));
				}
				
				this._btnCreateNewMailboxButton.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.CREATE_NEW);

				// Only display the create new mailbox button if the directory mode is LocalUsergroup
				this._btnCreateNewMailboxButton.Visible = this._btnMailboxesAdvancedConfiguration.Visible = this._btnCreateNewMailboxButton.Visible = (UserDirectoryTypeEnum)((InstallationDetails)CacheManager.GetInstallationDetails()).Installation.Rows[0][InstallationDetails.COLUMN_USERDIRECTORYTYPE] == UserDirectoryTypeEnum.LocalUsergroup;

				this._btnCreateNewDomain.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.CREATE_NEW_DOMAIN);
				this._btnCreateNewUsergroup.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.CREATE_NEW_USERGROUP);

				this._autocompleteUsergroupSelector.UsergroupID = this.UsergroupID;
				this._autocompleteUsergroupSelector.LanguageID = this.LanguageID;
				
				_msbPager.UsergroupID = this.UsergroupID;
				_msbPager.LanguageID = this.LanguageID;
				
				_msbSearchPager.UsergroupID = this.UsergroupID;
				_msbSearchPager.LanguageID = this.LanguageID;

				_msbUsergroupPager.UsergroupID = this.UsergroupID;
				_msbUsergroupPager.LanguageID = this.LanguageID;
				
				this._btnRefresh.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.REFRESH);

				this._btnSave.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.SAVE);
				this._btnLeftSave.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.SAVE);
				this._btnMailboxesAdvancedConfiguration.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.ADVANCED_SETTINGS);
			}
		}
		
		/// <summary>
		/// Creates the child controls and initializes their text resources.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Initialize pages text resources
			this._lblStaticCheckAll.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.CHECK_ALL);
			this._lblStaticUncheckAll.Text = MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.UNCHECK_ALL);


			_ctrlSearchMailbox.SearchComplete += new BaseSearchControl.OnSearchComplete(_ctrlSearchMailbox_SearchComplete);

			this._pagerMailboxes.PageInfoText = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PAGE);
			this._pagerDomains.PageInfoText = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PAGE);

			this._pagerMailboxesSearchResult.PageInfoText = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PAGE);

			this._pagerUsergroups.PageInfoText = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PAGE);

			base.CreateChildControls();
		}

		/// <summary>
		/// Handles the SearchComplete event of the _ctrlSearchMailbox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="results">The results.</param>
		private void _ctrlSearchMailbox_SearchComplete(object sender, PluginUserList results)
		{
			// Save results in cache
			String key = SMTPSecurityManager.GetAuthenticationSessionID() + CACHEKEY_MAILBOXSEARCH;
			HttpContext.Current.Cache.Remove(key);
			if (results != null)
			{
				// Sliding expiration of five minutes: the results stay cached while the search
				// grid keeps being paged, and drop out five minutes after the last access.
				HttpContext.Current.Cache.Add(key, results, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5,0), CacheItemPriority.Normal, null);
			}
			// a new result list starts on its first page
			this._dgMailboxesSearchResult.CurrentPageIndex = 0;
			this._pagerMailboxesSearchResult.CurrentIndex = 1;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the Click event of the _btnSave control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnSave_Click(object sender, EventArgs e)
		{
			UpdateMailboxListData(_dgMailboxes);

			this.DoDataBind = true;
		}

		/// <summary>
		/// Updates the mailbox list based on the mailbox data grid
		/// </summary>
		/// <param name="dgMailboxes">The data grid of mailboxes being updated on.</param>
		private void UpdateMailboxListData(DataGridMailboxes dgMailboxes)
		{
			// Both lists hold user IDs as strings, so each user's Guid is compared through
			// ToString below.
			List<string> filters = dgMailboxes.FilterEnabled;
			List<string> antivirus = dgMailboxes.AntivirusEnabled;
			List<Guid> uids = dgMailboxes.UniqueUserIDs;

			// only add the mailboxes that are selected
			PluginUserList users = new PluginUserList(CacheManager.GetUserList().GetUniqueIDUsers(uids));

			foreach(ISMTPUser user in users)
			{
				if (user != null)
				{
					// The state starts from None, so a flag left unchecked in the grid is cleared,
					// not kept.
					UserStateEnum cachedUserState = UserStateEnum.None;
					if (filters.Contains(user.UniqueID.ToString()))
						cachedUserState |= UserStateEnum.FilterEnabled;

					if (antivirus.Contains(user.UniqueID.ToString()))
						cachedUserState |= UserStateEnum.AntivirusEnabled;

					user.UserState = cachedUserState;
				}
			}

			// Assign new user list to cache
			CacheManager.SetUserList(users, false);
			// Clear cache
			CacheManager.ClearUserList();
		}

		/// <summary>
		/// Handles the OnInit event of the Page control.
		/// </summary>
		/// <param name="e"><see cref="EventArgs"/></param>
		protected override void OnInit(EventArgs e)
		{
			///
			/// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			///
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Do not modify this method's contents with the Code Editor.
		/// modify it via the designer.
		/// </summary>
		private void InitializeComponent()
		{
			this._btnSaveDomainChanges.Visible = false;

			this._btnSave.Click += new System.EventHandler(this._btnSave_Click);
			this._btnLeftSave.Click += new System.EventHandler(this._btnSave_Click);

			this._pagerMailboxes.Command += new CommandEventHandler(this._pagerMailboxes_Command);
			this._pagerDomains.Command += new CommandEventHandler(this._pagerDomains_Command);
			this._pagerUsergroups.Command += new CommandEventHandler(this._pagerUsergroups_Command);

			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);

			this._btnCreateNewMailboxButton.Click += new System.EventHandler(this.btnCreateNewMailboxButton_Click);
			this._btnCreateNewDomain.Click += new System.EventHandler(this.btnCreateNewDomain_Click);
			this._btnCreateNewUsergroup.Click += new System.EventHandler(this._btnCreateNewUsergroup_Click);

			this._dgMailboxes.ConfigureMailboxClick += new EventHandler(this._dgMailboxes_ConfigureMailboxClick);
			this._dgMailboxes.DataPager = _pagerMailboxes;
			this._dgMailboxes.OnSortColumnClick += new EventHandler(this._dgMailboxes_OnSortColumn);
			
			this._dlgConfigureMailbox.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgConfigureMailbox_OnModalDialogClose);

			this._dgDomains.ConfigureDomainClick += new EventHandler(this._dgDomains_ConfigureDomainClick);
			this._dgDomains.DeleteDomainClick += new EventHandler(this._dgDomains_DeleteDomainClick);
			this._dlgConfigureDomain.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgConfigureDomain_OnModalDialogClose);
			
			this._dgMailboxesSearchResult.ConfigureMailboxClick += new EventHandler(this._dgMailboxes_ConfigureMailboxClick);
			this._pagerMailboxesSearchResult.Command += new CommandEventHandler(this._pagerMailboxesSearchResult_Command);

			this._dgUsergroups.ConfigureUsergroupClick += new EventHandler(this._dgUsergroups_ConfigureUsergroupClick);
			this._dgUsergroups.DeleteUsergroupClick += new EventHandler(this._dgUsergroups_DeleteUsergroupClick);

			this._dgUsergroups.DataPager = _pagerUsergroups;
			this._dgUsergroups.OnSortColumnClick += new EventHandler(this._dgUsergroups_OnSortColumn);

			this._dlgConfigureUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgConfigureUsergroup_OnModalDialogClose);
			this._dlgDeleteUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgDeleteUsergroup_OnModalDialogClose);
			this._autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate(this._autocompleteUsergroupSelector_OnSelectionChanged);

			this._msbPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange(this._msbPager_OnMailboxSelectionIndexChange);
			this._msbSearchPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange(this._msbSearchPager_OnMailboxSelectionIndexChange);
			this._msbUsergroupPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange(this._msbUsergroupPager_OnMailboxSelectionIndexChange);
			this._btnRefresh.Click += new EventHandler(this._btnRefresh_Click);
			this._btnMailboxesAdvancedConfiguration.Click += new EventHandler(_btnMailboxesAdvancedConfiguration_Click);
		}

		/// <summary>
		/// Handles the OnSelectionChanged event of the _autocompleteUsergroupSelector control.
		/// </summary>
		/// <param name="usergroupID">The usergroup ID.</param>
		private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
		{
			// On the usergroups tab the selector is hidden, so selection changes are ignored
			// there.
			if(_tabCtrl.SelectedIndex == TabIDUsergroups) // Usergroups tab
			{
				return;
			}

			UsergroupChanged(usergroupID);
		}

		/// <summary>
		/// Handles the SortColumn event of the _dgUsergroups control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgUsergroups_OnSortColumn(object sender, EventArgs e)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the SortColumn event of the _dgMailboxes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgMailboxes_OnSortColumn(object sender, EventArgs e)
		{
			this.DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnMailboxSelectionIndexChange event of the _msbUsergroupPager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="entriesPerPage">The entries per page.</param>
		private void _msbUsergroupPager_OnMailboxSelectionIndexChange(object sender, int entriesPerPage)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the Click event of the _btnMailboxesAdvancedConfiguration control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void _btnMailboxesAdvancedConfiguration_Click(object sender, EventArgs e)
		{
			// ensure the dialogs have the right language, security type and user group
			this._dlgMailboxesAdvancedConfiguration.LanguageID = this.LanguageID;
			this._dlgMailboxesAdvancedConfiguration.UsergroupID = this.UsergroupID;
			this._dlgMailboxesAdvancedConfiguration.SecurityType = this.SecurityType;
			this._dlgMailboxesAdvancedConfiguration.InitializeDialog = true;
			this._dlgMailboxesAdvancedConfiguration.Visible = true;
		}
		
		/// <summary>
		/// Handles the Click event of the _btnRefresh control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnRefresh_Click(object sender, EventArgs e)
		{
			this.DoDataBind = true;
			CacheManager.ClearUserList();
		}

		/// <summary>
		/// Handles the OnMailboxSelectionIndexChange event of the _msbSearchPager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="entriesPerPage">The entries per page.</param>
		private void _msbSearchPager_OnMailboxSelectionIndexChange(object sender, int entriesPerPage)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnMailboxSelectionIndexChange event of the _msbPager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="entriesPerPage">The entries per page.</param>
		private void _msbPager_OnMailboxSelectionIndexChange(object sender, int entriesPerPage)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Used by the version of OnSelectionChanged that does auto-postback of the selectbox
		/// Changes the usergroup shown on the page.
		/// </summary>
		/// <param name="usergroupID">The new usergroup.</param>
		private void UsergroupChanged(Guid usergroupID)
		{
			this.UsergroupID = usergroupID;
			_ctrlSearchMailbox.UsergroupID = usergroupID;
			_ctrlSearchMailbox.Clear();

			this._dgDomains.CurrentPageIndex = 0;

			this._dgMailboxes.CurrentPageIndex = 0;

			// Pager indexes are 1-based while grid page indexes are 0-based, which is why both are
			// reset separately.
			_pagerMailboxes.CurrentIndex = 1;
			_pagerDomains.CurrentIndex = 1;
			_pagerMailboxesSearchResult.CurrentIndex = 1;
			_pagerUsergroups.CurrentIndex = 1;

			DoDataBind = true;
		}
		/// <summary>
		/// Handles the CommandEventArgs event of the _pagerMailboxes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void _pagerMailboxes_Command(object sender, CommandEventArgs e)
		{
			// The pager's command argument is a 1-based page number; for example, page 3 becomes
			// grid index 2.
			int newPage = System.Convert.ToInt32(e.CommandArgument);
			this._dgMailboxes.CurrentPageIndex = newPage - 1;
			this._pagerMailboxes.CurrentIndex = newPage;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the CommandEventArgs event of the _pagerDomains control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void _pagerDomains_Command(object sender, CommandEventArgs e)
		{
			int newPage = System.Convert.ToInt32(e.CommandArgument);
			this._dgDomains.CurrentPageIndex = newPage - 1;
			this._pagerDomains.CurrentIndex = newPage;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the CommandEventArgs event of the _pagerMailboxesSearchResult control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void _pagerMailboxesSearchResult_Command(object sender, CommandEventArgs e)
		{
			int newPage = System.Convert.ToInt32(e.CommandArgument);
			this._dgMailboxesSearchResult.CurrentPageIndex = newPage - 1;
			this._pagerMailboxesSearchResult.CurrentIndex = newPage;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the CommandEventArgs event of the _pagerUsergroups control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void _pagerUsergroups_Command(object sender, CommandEventArgs e)
		{
			int newPage = System.Convert.ToInt32(e.CommandArgument);
			this._dgUsergroups.CurrentPageIndex = newPage - 1;
			this._pagerUsergroups.CurrentIndex = newPage;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnModalDialogClose event of the _dlgConfigureDomain control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ModalDialogResultEventArgs"/> instance containing the event data.</param>
		private void _dlgConfigureDomain_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// Only a non-empty dialog result triggers a rebind; a plain cancel leaves the grid as
			// it is.
			if(e.Result != null && e.Result.Length != 0)
			{
				this.DoDataBind = true;
			}
		}
		
		/// <summary>
		/// Handles the DeleteDomainClick event of the _dgDomains control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgDomains_DeleteDomainClick(object sender, EventArgs e)
		{
			ExImageButton img = sender as ExImageButton;
			// Deletion also requires administration rights, even if the button was rendered.
			if(img != null && this.AdministrationAllowed)
			{
				IDomain domain = CacheManager.GetDomainList().GetDomain(new Guid(img.CommandArgument));

				SMTPAdministrationFactory.Current.DeleteDomain(domain);

				CacheManager.ClearDomainList();
				this.DoDataBind = true;
			}
		}

		/// <summary>
		/// Handles the ConfigureDomainClick event of the _dgDomains control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgDomains_ConfigureDomainClick(object sender, EventArgs e)
		{
			ExImageButton img = sender as ExImageButton;
			if(img != null)
			{
				this._dlgConfigureDomain.UsergroupID = this.UsergroupID;
				this._dlgConfigureDomain.LanguageID = this.LanguageID;
				this._dlgConfigureDomain.SecurityType = this.SecurityType;
				this._dlgConfigureDomain.UniqueDomainID = new Guid(img.CommandArgument);
				this._dlgConfigureDomain.CreateNew = false;
				this._dlgConfigureDomain.InitializeDialog = true;
				this._dlgConfigureDomain.Visible = true;
			}
		}
		
		/// <summary>
		/// Handles the Click event of the btnCreateNewDomain control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnCreateNewDomain_Click(object sender, EventArgs e)
		{
			// New domains and mailboxes need a concrete usergroup, so nothing happens while the
			// global usergroup is selected.
			if (this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				this._dlgConfigureDomain.CreateNew = true;
				this._dlgConfigureDomain.UsergroupID = this.UsergroupID;
				this._dlgConfigureDomain.LanguageID = this.LanguageID;
				this._dlgConfigureDomain.SecurityType = this.SecurityType;
				this._dlgConfigureDomain.Visible = this._dlgConfigureDomain.InitializeDialog = true;
			}
		}

		/// <summary>
		/// Handles the OnModalDialogClose event of the _dlgConfigureMailbox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ModalDialogResultEventArgs"/> instance containing the event data.</param>
		private void _dlgConfigureMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			if(e != null && e.Result != null)
			{
				// Results have the form "COMMAND:guid". A result without a colon is ignored.
				int index = e.Result.IndexOf(':');
				if (index != -1)
				{
					string command = e.Result.Substring(0, index);
					string uid = e.Result.Substring(index + 1);

					if (command == "SAVE")
					{
						Guid guid = new Guid(uid);
						// When the current administrator edits their own mailbox and the security
						// type has changed, the authentication ticket is rewritten and access is
						// checked again, so the new rights apply at once.
						if (guid.Equals(SMTPSecurityManager.GetUserUniqueID()))
						{
							ISMTPUser user = CacheManager.GetUserList().GetUser(guid) as ISMTPUser;
							if (user.SecurityType != SMTPSecurityManager.GetUserSecurityType())
							{
								SMTPSecurityManager.WriteAuthenticationTicketCookie(user.UniqueID, user.SecurityType, user.UsergroupID, user.LanguageID, user.Username);
								CheckAccessAllowed();
							}
						}
						DoDataBind = true;
					}
					else if (command == "DELETE")
					{
						// Deleting one's own mailbox ends the session; no rebind is requested
						// because the page is left.
						if (new Guid(uid).Equals(SMTPSecurityManager.GetUserUniqueID()))
						{
							SMTPSecurityManager.Logout();
						}
						else
						{
							DoDataBind = true;
						}
					}
					// After a save or delete on the search tab, the search is run again so the
					// cached results reflect the change.
					if(this.DoDataBind && this._tabCtrl.SelectedIndex == TabIDSearch)
					{
						_ctrlSearchMailbox.PerformSearch();
					}
				}
			}
		}

		/// <summary>
		/// Handles the ConfigureMailboxClick event of the _dgMailboxes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgMailboxes_ConfigureMailboxClick(object sender, EventArgs e)
		{
			ExImageButton img = sender as ExImageButton;
			if(img != null)
			{
				this._dlgConfigureMailbox.UsergroupID = this.UsergroupID;
				this._dlgConfigureMailbox.LanguageID = this.LanguageID;
				this._dlgConfigureMailbox.SecurityType = this.SecurityType;
				this._dlgConfigureMailbox.UniqueUserID = new Guid(img.CommandArgument);
				this._dlgConfigureMailbox.CreateNew = false;
				this._dlgConfigureMailbox.InitializeDialog = true;
				this._dlgConfigureMailbox.Visible = true;
			}
		}

		/// <summary>
		/// Handles the Click event of the btnCreateNewMailboxButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnCreateNewMailboxButton_Click(object sender, EventArgs e)
		{
			if (this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				this._dlgConfigureMailbox.CreateNew = true;
				this._dlgConfigureMailbox.UniqueUserID = Guid.Empty;
				this._dlgConfigureMailbox.LanguageID = this.LanguageID;
				this._dlgConfigureMailbox.UsergroupID = this.UsergroupID;
				this._dlgConfigureMailbox.SecurityType = this.SecurityType;
				this._dlgConfigureMailbox.InitializeDialog = true;
				this._dlgConfigureMailbox.Visible = true;
			}
		}

		/// <summary>
		/// Handles the ConfigureUsergroupClick event of the _dgUsergroups control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgUsergroups_ConfigureUsergroupClick(object sender, EventArgs e)
		{
			ExImageButton img = sender as ExImageButton;
			if(img != null)
			{
				ShowConfigureUsergroup(new Guid(img.CommandArgument));
			}
		}

		/// <summary>
		/// Displays the configure usergroup popup
		/// </summary>
		/// <param name="usergroupID">The usergroup ID.</param>
        private void ShowConfigureUsergroup(Guid usergroupID)
        {
            this._dlgConfigureUsergroup.LanguageID = this.LanguageID;
            this._dlgConfigureUsergroup.CreateNewUsergroup = false;
            this._dlgConfigureUsergroup.UsergroupID = usergroupID;
            this._dlgConfigureUsergroup.SecurityType = this.SecurityType;
            this._dlgConfigureUsergroup.InitializeDialog = true;
            this._dlgConfigureUsergroup.Visible = true;
        }

		/// <summary>
		/// Handles the OnModalDialogClose event of the _dlgConfigureUsergroup control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ModalDialogResultEventArgs"/> instance containing the event data.</param>
		private void _dlgConfigureUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			if(e.Result == "CREATED") 
			{
				// More than two groups, including the global group, means the new group is not the
				// only one, so the view falls back to the global usergroup.
				if(CacheManager.GetUsergroups().Count > 2)
				{
					_autocompleteUsergroupSelector.UsergroupID = UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
				}

				DoDataBind = true;
			}
			else if(e.Result == "REFRESH") 
			{
				DoDataBind = true;
			}
			else if(e.Result == "DELETE") 
			{
				_dlgDeleteUsergroup_OnModalDialogClose(sender, e);
			}
		}

		/// <summary>
		/// Handles raising the modal dialog close event.
		/// </summary>
		/// <param name="sender">The modal dialog that the event is handled for.</param>
		/// <param name="e">The <see cref="PellaLor.Common.Web.Controls.ModalDialogResultEventArgs"/> instance containing the event data.</param>
		private void _dlgDeleteUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			if(e.Result == "DELETE")
			{
				IUsergroupList usergroupList = CacheManager.GetUsergroups();
				
				//If there are only two usergroups (global included), then we're looking at the only one left
				if (usergroupList.Count == 2)
				{
					//select the only remaining usergroup
					foreach(IUsergroup group in usergroupList)
					{
						if (group.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
						{
							//We have our One And Only...
							UsergroupID = group.UsergroupID;
						}
					}
				}
				// If the group just deleted is still the one selected, the selection is reset to
				// the global usergroup, whichever dialog raised the delete.
				if (((sender is ModalDialogDeleteUsergroup) && (UsergroupID == ((ModalDialogDeleteUsergroup)sender).UsergroupID)) ||
					((sender is ModalDialogConfigureUsergroup) && (UsergroupID == ((ModalDialogConfigureUsergroup)sender).UsergroupID)))
				{
					_autocompleteUsergroupSelector.UsergroupID = UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
				}
				DoDataBind = true;
			}
		}

		/// <summary>
		/// Handles the DeleteUsergroupClick event of the _dgUsergroups control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgUsergroups_DeleteUsergroupClick(object sender, EventArgs e)
		{
			ExImageButton img = sender as ExImageButton;
			if(img != null)
			{
				Guid usergroupID = new Guid(img.CommandArgument);
				
				//can't delete Default or Global
				if (usergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID && usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					// A group that still has users goes through the confirmation dialog; an empty
					// group is deleted straight away.
					if (CacheManager.GetUserList().GetUsergroupUsers(usergroupID).Count > 0)
					{
						//display the modal dialog warning about deleting a non-empty usergroup
						//with instructions regarding the only options available
						this._dlgDeleteUsergroup.LanguageID = this.LanguageID;
						this._dlgDeleteUsergroup.UsergroupID = usergroupID;
						this._dlgDeleteUsergroup.SecurityType = this.SecurityType;
						this._dlgDeleteUsergroup.InitializeDialog = true;
						this._dlgDeleteUsergroup.Visible = true;
					}
					else
					{
						//We can go ahead and delete the usergroup without confirmation

						//call the static method to do the deletion
						ModalDialogDeleteUsergroup.DeleteUsergroup(usergroupID);

						// This test always passes here because global was excluded above, so the
						// selection always moves to the global usergroup after a direct delete.
						if (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
						{
							//select global as the new groupID
							_autocompleteUsergroupSelector.UsergroupID = UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Handles the Click event of the  _btnCreateNewUsergroup control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnCreateNewUsergroup_Click(object sender, EventArgs e)
		{
			this._dlgConfigureUsergroup.LanguageID = this.LanguageID;
			this._dlgConfigureUsergroup.CreateNewUsergroup = true;
			this._dlgConfigureUsergroup.UsergroupID = Guid.Empty;
			this._dlgConfigureUsergroup.SecurityType = this.SecurityType;
			this._dlgConfigureUsergroup.InitializeDialog = true;
			this._dlgConfigureUsergroup.Visible = true;
		}

		/// <summary>
		/// Handles the Click event of the _tabCtrl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PellaLor.Common.Web.Controls.TabCtrl.TabCtrlEventArgs"/> instance containing the event data.</param>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            int index = System.Convert.ToInt32(e.TabID);
            ShowPage(index);
            // Opening the search tab clears any earlier search criteria.
            if (index == TabIDSearch)
            {
                _ctrlSearchMailbox.Clear();
            }
        }
        
        /// <summary>
		/// Binds the data.
		/// </summary>
		private void BindData()
		{
			if(this._plcMailboxes.Visible)
			{
				BindMailboxData();
			}
			else if(this._plcDomains.Visible)
			{
				BindDomainData();
			}
			else if(this._plcSearch.Visible)
			{
				BindSearchData();
			}
			else if(this._plcUsergroups.Visible)
			{

				BindUsergroupData();
			}
		}

		/// <summary>
		/// Binds the mailbox data.
		/// </summary>
		private void BindMailboxData()
		{
			object virusfighterID = ((InstallationDetails)CacheManager.GetInstallationDetails()).Installation.Rows[0][InstallationDetails.COLUMN_VIRUSFIGHTER_VERSION];
			bool isVIRUSfighterInstalled = false;
			if(!Convert.IsDBNull(virusfighterID))
				if(Convert.ToString(virusfighterID).Length > 0)
					isVIRUSfighterInstalled = true;

			// The page size is changed only when the selection box value differs, and the page
			// index is reset to 0 at that moment so the grid never points past the last page of
			// the new size.
			if (_dgMailboxes.PageSize != _msbPager.DisplayMailBoxesPerPage)
			{
				// Int32.MaxValue stands for showing every mailbox on one page, so paging is
				// switched off instead of using an enormous page size.
				if (_msbPager.DisplayMailBoxesPerPage != Int32.MaxValue)
				{
					_dgMailboxes.AllowPaging = true;
					_dgMailboxes.PagerStyle.PageButtonCount = 10;
					_dgMailboxes.PageSize = _msbPager.DisplayMailBoxesPerPage;
					_dgMailboxes.CurrentPageIndex = 0;
				}
				else
				{
					_dgMailboxes.PageSize = _msbPager.DisplayMailBoxesPerPage; // Set page size - 
					_dgMailboxes.AllowPaging = false;
				}
			}
			// The global usergroup is mapped to Guid.Empty when asking for users; every other
			// usergroup is passed as it stands.
			_dgMailboxes.DataSource = CacheManager.GetUserList().GetUsergroupUsers(this.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ? Guid.Empty : UsergroupID);
			_dgMailboxes.DataBind();
			// The pager's page count is taken from the grid after DataBind, because the grid
			// computes PageCount only while binding.
			_pagerMailboxes.PageCount = _dgMailboxes.PageCount;
		}

		/// <summary>
		/// Binds the domain data.
		/// </summary>
		private void BindDomainData()
		{
			// The domain grid takes its page size from the mailbox selection box, so changing the
			// mailbox page size also repages the domains.
			if (_dgDomains.PageSize != _msbPager.DisplayMailBoxesPerPage)
			{
				_dgDomains.AllowPaging = true;
				_dgDomains.PagerStyle.PageButtonCount = 10;
				_dgDomains.PageSize = _msbPager.DisplayMailBoxesPerPage;
				_dgDomains.CurrentPageIndex = 0;
			}
			_dgDomains.AdministrationState = AdministrationAllowed;
			_dgDomains.DataSource = CacheManager.GetDomainList().GetDomainsByUsergroup(UsergroupID);
			_dgDomains.DataBind();
			_pagerDomains.PageCount = _dgDomains.PageCount;
		}

		/// <summary>
		/// Binds the usergroup data.
		/// </summary>
		private void BindUsergroupData()
		{
			if (_dgUsergroups.PageSize != _msbUsergroupPager.DisplayMailBoxesPerPage)
			{
				_dgUsergroups.AllowPaging = true;
				_dgUsergroups.PagerStyle.PageButtonCount = 10;
				_dgUsergroups.PageSize = _msbUsergroupPager.DisplayMailBoxesPerPage;
				_dgUsergroups.CurrentPageIndex = 0;
			}
			IUsergroupList usergroups = CacheManager.GetUsergroups();
			// The capacity is one less than the group count because the global usergroup is left
			// out of the list. This assumes at least one group is present; an empty list would
			// give a capacity of -1 and throw.
			List<IUsergroup> list = new List<IUsergroup>(usergroups.Count - 1);
			foreach(IUsergroup usergroup in usergroups)
			{
				if (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					list.Add(usergroup);
				}
			}
			_dgUsergroups.DataSource = list;
			_dgUsergroups.DataBind();
			_pagerUsergroups.PageCount = _dgUsergroups.PageCount;
		}

		/// <summary>
		/// Binds the search data.
		/// </summary>
		private void BindSearchData()
		{
			// The key combines the authentication session ID with a fixed suffix, so each
			// logged-in session has its own cached search results, shared with the SearchComplete
			// handler.
			String key = SMTPSecurityManager.GetAuthenticationSessionID() + CACHEKEY_MAILBOXSEARCH;
			PluginUserList results = HttpContext.Current.Cache[key] as PluginUserList;

			// If the cached results have expired or no search has been run yet, an empty list is
			// bound, so the grid shows no rows instead of failing.
			if (results == null)
			{
				results = new PluginUserList();
			}

			int searchPagerCount = this._msbSearchPager.DisplayMailBoxesPerPage;

			// A value of -1 from the search selection box leaves the current page size and paging
			// untouched.
			if ( searchPagerCount != -1 && _dgMailboxesSearchResult.PageSize != searchPagerCount)
			{
				if (searchPagerCount != Int32.MaxValue)
				{
					_dgMailboxesSearchResult.AllowPaging = true;
					_dgMailboxesSearchResult.PagerStyle.PageButtonCount = 10;
					_dgMailboxesSearchResult.PageSize = searchPagerCount;
					_dgMailboxesSearchResult.CurrentPageIndex = 0;
				}
				else
				{
					_dgMailboxesSearchResult.AllowPaging = false;
				}
			}

			//hide / show a full column in the mailbox listing
			object virusfighterID = ((InstallationDetails)CacheManager.GetInstallationDetails()).Installation.Rows[0][InstallationDetails.COLUMN_VIRUSFIGHTER_VERSION];
			bool isVIRUSfighterInstalled = false;
			if(!Convert.IsDBNull(virusfighterID))
				if(Convert.ToString(virusfighterID).Length > 0)
					isVIRUSfighterInstalled = true;
			_dgMailboxesSearchResult.DataSource = results;
			// The antivirus column, header included, is removed whenever the installation row has
			// no antivirus version value; an empty string counts the same as DBNull.
			_dgMailboxesSearchResult.SetColumnState((int)MailboxColumnEnum.Antivirus, isVIRUSfighterInstalled ? PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.Visible : PellaLor.Common.Web.Controls.Data.DataGrid.ColumnState.InvisibleRemoveHeader);

			_dgMailboxesSearchResult.DataBind();

			_pagerMailboxesSearchResult.PageCount = _dgMailboxesSearchResult.PageCount;
		}

		/// <summary>
		/// Shows the page.
		/// </summary>
		/// <param name="index">The index.</param>
		private void ShowPage(int index)
		{
			// Reaching the usergroups tab without solution administrator rights logs the user out.
			// Redirect with true ends the response, so the lines after it are not reached.
			if (index == TabIDUsergroups /* Usergroups tab*/  && !(SMTPSecurityManager.IsSolutionAdministrator))
			{
				Page.Response.Buffer = true;
				Page.Response.Redirect("/SecureLogout.aspx", true);
				DoDataBind = false;
				return;
			}

			this._plcMailboxes.Visible = (index == TabIDMailboxes); // Mailboxes tab
			this._plcDomains.Visible = (index == TabIDDomains); // Domains tab
			this._plcSearch.Visible = (index == TabIDSearch); // Search tab
			this._plcUsergroups.Visible = (index == TabIDUsergroups); // usergroups tab
			DoDataBind = true;
		}

		/// <summary>
		/// Called before a server control is rendered.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// ShowPage runs on every request before binding, so the visible panel always matches
			// the selected tab even without a tab click.
			int index = this._tabCtrl.SelectedIndex;
			ShowPage(index);

			if (DoDataBind)
			{
				BindData();
			}

			//added rule to exclude dropdown to only be showed to administrators with more than one user group
			this._autocompleteUsergroupSelector.Visible = SMTPSecurityManager.IsSolutionAdministrator && CacheManager.GetUsergroups().Count != 2 && !(_tabCtrl.SelectedIndex == TabIDUsergroups) ;
			
			// These checks run after binding and after SetPageAdministrationState; they can only
			// disable the create buttons while the global usergroup is selected, never enable a
			// button that administration rights turned off.
			if(_btnCreateNewDomain.Enabled && _btnCreateNewDomain.Visible)
			{
				if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					_btnCreateNewDomain.Enabled = false;
					_litCreateNewDomainSelectUsergroupWarning.Text = "<span style=\"color:#ff0000;\">" + CommonPhrases.GetText(LanguageID, CommonPhrases.CREATE_NEW_DOMAIN_SELECT_USERGROUP_WARNING) + "</span>";
				}
			}

			if(_btnCreateNewMailboxButton.Enabled && _btnCreateNewMailboxButton.Visible)
			{
				if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					_btnCreateNewMailboxButton.Enabled = false;
					_litCreateNewMailboxSelectUsergroupWarning.Text = "<span style=\"color:#ff0000;\">" + CommonPhrases.GetText(LanguageID, CommonPhrases.CREATE_NEW_DOMAIN_SELECT_USERGROUP_WARNING) + "</span>";
				}
				else
				{
					_btnCreateNewMailboxButton.Enabled = true;
				}
			}

			if(_btnMailboxesAdvancedConfiguration.Enabled && _btnMailboxesAdvancedConfiguration.Visible )
			{
				if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					_btnMailboxesAdvancedConfiguration.Enabled = false;
				}
			}			

			// This condition comes down to: not the usergroups tab, or a solution administrator.
			if(index != TabIDUsergroups  || index == TabIDUsergroups && SMTPSecurityManager.IsSolutionAdministrator)
			{
				this._ctrlContentTitle.Initialize(
					string.Format(
					"{0} :: {1}", 
					MailboxesTextResources.GetText(this.LanguageID, MailboxesTextResources.SECURITY), 
					this._tabCtrl.SelectedText
					), 
					this.HelpID, 
					this.LanguageID
					);
			}
		}
		#endregion Overrides

		#region IGuideProvider Members

		/// <summary>
		/// Emits the guide commands.
		/// </summary>
		/// <param name="guideManager">The guide manager.</param>
		/// <param name="guideGuid">The guide GUID.</param>
		public void EmitGuideCommands(IGuideManager guideManager, Guid guideGuid)
		{
			// The guide refers to child control client IDs, so the controls must exist before
			// commands are emitted.
			this.EnsureChildControls();

			if(guideGuid == GUIDE_BASIC_TOUR)
			{
				guideManager.SetVisible(guideManager.HelpTextID);
				guideManager.SetVisible(guideManager.ArrowID);

				// With the global usergroup selected, the tour first makes the user choose a
				// usergroup by moving to selector index 1 and reloading the page.
				if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_1), GUIDE_DELAY);
					guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_2), GUIDE_DELAY);
					guideManager.Move(guideManager.ArrowID, _autocompleteUsergroupSelector.DisplayedControlClientID);
					guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_3), GUIDE_DELAY);
					guideManager.ChangeSelectIndex(_autocompleteUsergroupSelector.DisplayedControlClientID, 1);
					guideManager.Redirect(Request.Url.ToString());
				}
				else
				{

					if(CacheManager.GetUsergroups().Count == 2)
					{
						guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_1), GUIDE_DELAY);
						guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_HINT_ONE_USERGROUP), GUIDE_DELAY);
					}
					else
					{
						guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_HINT_MULTIPLE_USERGROUP), GUIDE_DELAY);
					}
					guideManager.Move(guideManager.ArrowID, _btnCreateNewMailboxButton.ClientID);
					guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_HINT_START_CREATION), GUIDE_DELAY);
					guideManager.Activate(_btnCreateNewMailboxButton, "1");

					_dlgConfigureMailbox.EmitGuideCommands(guideManager);

					guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_HINT_FINISH1), GUIDE_DELAY);

					// The tour goes on to the statistics page, passing this guide's ID in the
					// query string.
					guideManager.Redirect(GUIDE_BASIC_TOUR_REDIRECT_PAGE + GUIDE_BASIC_TOUR);
				}
			}
		}

		/// <summary>
		/// Gets the guide GUID list.
		/// </summary>
		/// <value></value>
		public Triplet<Guid, string, string>[] GuideList
		{
			get
			{
				return new Triplet<Guid, string, string>[]
					{
						new Triplet<Guid, string, string>( 
							GUIDE_BASIC_TOUR, 
							IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_TITLE),
							IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.INTRODUCTION_GUIDE_DESCRIPTION) 
						)
					};
			}
		}

		#endregion
	}
}
