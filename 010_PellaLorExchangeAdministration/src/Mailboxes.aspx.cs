/*
 * Runs the Exchange mailbox administration page: it lists the mailboxes of the selected usergroup,
 * saves per-mailbox filter and antivirus flags, searches mailboxes and, for solution
 * administrators, creates, edits and deletes usergroups. Wiring happens in OnInit and
 * CreateChildControls, first-request setup in SFPage_Load, and postback handlers then change grid
 * pages, the current usergroup or the cached data. OnPreRender shows the panel for the selected
 * tab and binds its grid, reading users and usergroups from EnterpriseCacheManager. Search results
 * are held in the ASP.NET cache under a per-session key with a five-minute sliding expiry. The
 * page also gives an introduction guide through IGuideProvider.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;

using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Datatypes;

using PellaLor.Enterprise.Administration;

using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Controls.ModalDialog;
using PellaLor.Enterprise.Administration.Controls.Data;

using PellaLor.Exchange.Administration.Controls.ModalDialog;

using PellaLor.Enterprise.Administration.Controls;
using System.Web;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;


namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// Exchange Mailboxes
    /// </summary>
    public class Mailboxes : EnterpriseBasePage, IGuideProvider
    {
        #region implementation of IGuideProvider
        /// <summary>
		/// url of guide page
		/// </summary>
		private const string GUIDE_BASIC_TOUR_REDIRECT_PAGE = "statistics.aspx?tabID=0&guideguid=";

		/// <summary>
		/// basic tour guid
		/// </summary>
		private static readonly Guid GUIDE_BASIC_TOUR = new Guid( "{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}" );
        #endregion

        /// <summary>
        /// Identity of this page, handed out through the PageGUID override.
        /// </summary>
        private static readonly Guid _pageGUID = new Guid( "{75A8CE5A-5503-4022-AAD3-62FB48F0ACE5}" );

        #region constants for page tab id
        /// <summary>
        /// TabIDMailboxes
        /// </summary>
        private const int TabIDMailboxes = 0;
        /// <summary>
        /// TabIDIntelligentRouting
        /// </summary>
        private const int TabIDIntelligentRouting = 1;
        /// <summary>
        /// TabIDWildcardAddress
        /// </summary>
        private const int TabIDWildcardAddress = 2;
        /// <summary>
        /// TabIDCatchAll
        /// </summary>
        private const int TabIDCatchAll = 3;
        /// <summary>
        /// TabIDSearch
        /// </summary>
        private const int TabIDSearch = 4;
        /// <summary>
        /// TabIDUsergroups
        /// </summary>
        private const int TabIDUsergroups = 5;
        #endregion

        #region constants for CACHEKEY_MAILBOXSEARCH
        /// <summary>
        /// Suffix joined to the authentication session ID to build the cache key for search
        /// results, so each session keeps its own results; session ID "abc" gives the key
        /// "abcCACHEKEY_MAILBOXSEARCH".
        /// </summary>
        private const string CACHEKEY_MAILBOXSEARCH = "CACHEKEY_MAILBOXSEARCH";
        #endregion

        #region page controls
        /// <summary>
        /// ASP.NET fills these protected fields from the markup controls with the same IDs;
        /// InitializeComponent and SFPage_Load dereference them, so each must exist in the .aspx.
        /// </summary>
        protected ContentContainer SFContainer;
        protected PellaLor.Common.Web.Controls.Content MasterContent;
        protected ContentTitleControl _ctrlContentTitle;
        protected TabCtrl _tabCtrl;
        protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
        /// <summary>
        /// One dialog serves both the mailbox grid and the search result grid, because both grids
        /// raise ConfigureMailboxClick into the same handler.
        /// </summary>
        protected ExchangeModalDialogConfigureMailbox _dlgConfigureMailbox;
        protected ModalDialogImportFile _dlgImport;
        protected Control _plcMailboxes;
        protected DataGridMailboxes _dgMailboxes;
        protected PellaLor.Common.Web.Controls.Data.DataPager _pagerMailboxes;
        /// <summary>
        /// The page size chosen here drives both the mailbox grid and the usergroup grid.
        /// </summary>
        protected MailBoxSelectionBox _msbPager;
        protected LiteralControl _lblStaticCheckAll;
        protected LiteralControl _lblStaticUncheckAll;
        protected ExImageButton _btnLeftSave;
        protected ExImageButton _btnLeftRefresh;
        protected ExImageButton _btnRefresh;
        protected ExImageButton _btnSave;
        protected Control _plcSearch;
        protected MailboxSearchControl _ctrlSearchMailbox;
        protected DataGridMailboxes _dgMailboxesSearchResult;
        protected PellaLor.Common.Web.Controls.Data.DataPager _pagerMailboxesSearchResult;
        /// <summary>
        /// Page size source for the search result grid only; BindSearchData ignores a value of -1.
        /// </summary>
        protected MailBoxSelectionBox _msbSearchPager;
        protected Control _plcUsergroups;
        protected ModalDialogConfigureUsergroup _dlgConfigureUsergroup;
        protected ExchangeModalDialogDeleteUsergroup _dlgDeleteUsergroup;
        protected DataGridUsergroups _dgUsergroups;
        protected PellaLor.Common.Web.Controls.Data.DataPager _pagerUsergroups;
        protected ExImageButton _btnCreateNewUsergroup;
        #endregion

        #region private member variables
        /// <summary>
        /// Per-request flag; a new page instance starts it at false, handlers set it, and
        /// OnPreRender reads it after ShowPage has also set it.
        /// </summary>
        private bool _doDataBind;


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
		#endregion

		#region page properties
		/// <summary>
		/// Passed to the content title in OnPreRender; zero is returned for this page.
		/// </summary>
		protected override int HelpID
		{
			get 
			{ 
				return 0; 
			}
		}

		public override Guid PageGUID
		{
		  get
		  {
			  return _pageGUID;
		  }
		}

        /// <summary>
        /// Supplies the localized page title and description for the requested language.
        /// </summary>
        public override void GetPageInformation( int languageID, out string pageTitle, out string pageDescription )
        {
            pageTitle = EnterpriseMailboxesTextResources.GetText( languageID, EnterpriseMailboxesTextResources.MailBoxesPageTitle );
            pageDescription = EnterpriseMailboxesTextResources.GetText( languageID, EnterpriseMailboxesTextResources.MailBoxesPageDescription );
        }

		/// <summary>
		/// Limits the page to the SolutionAdmin access level.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.SolutionAdmin;
			}
		}
		#endregion

		#region overrides
		/// <summary>
		/// Base state is applied first, then both save buttons follow it, so a viewer without admin
		/// rights can see the grid but cannot submit flag changes.
		/// </summary>
		protected override void SetPageAdministrationState( bool adminAllowed )
		{
			base.SetPageAdministrationState (adminAllowed);
            _btnSave.Enabled = adminAllowed;
            _btnLeftSave.Enabled = adminAllowed;
		}

		/// <summary>
		/// Admin state is reapplied to the grid on every request; everything inside the IsPostBack
		/// check runs only on the first GET and relies on the controls keeping their values across
		/// postbacks.
		/// </summary>
		protected override void SFPage_Load( object sender, EventArgs e )
		{
            _dgMailboxes.AdministrationState = AdministrationAllowed;

			if ( !Page.IsPostBack )
			{
                _dgMailboxes.LanguageID = LanguageID;
                _dgMailboxes.UsergroupID = EnterpriseSecurityManager.GetUserGroupID();

                _dgUsergroups.LanguageID = LanguageID;
                _dgUsergroups.UsergroupID = EnterpriseSecurityManager.GetUserGroupID();

                _ctrlSearchMailbox.LanguageID = LanguageID;
                _ctrlSearchMailbox.UsergroupID = UsergroupID;

                // Tabs are added in the order that matches the TabID constants: 0 mailboxes, 1 to
                // 3 the extended SMTP tabs, 4 search, 5 usergroups.
                _tabCtrl.AddTab( EnterpriseMailboxesTextResources.GetText( LanguageID, 1 ) );
                // The three extended SMTP tabs link to the plugin page with eSmtpTabID 0, 1 and 2;
                // names 0, 1 and 2 of TabNames land on indices 1, 2 and 3, matching
                // TabIDIntelligentRouting, TabIDWildcardAddress and TabIDCatchAll.
                _tabCtrl.AddTab( ExtendedSMTPFilteringTextResource.GetMultipleEntryText( LanguageID, ExtendedSMTPFilteringTextResource.TabNames )[0], "Plugins.aspx?pguid=" + ExtendedSMTPFilteringServiceConstants.MODULE_GUID.ToString( "D" ) + "&eSmtpTabID=" + 0 );
                _tabCtrl.AddTab( ExtendedSMTPFilteringTextResource.GetMultipleEntryText( LanguageID, ExtendedSMTPFilteringTextResource.TabNames )[1], "Plugins.aspx?pguid=" + ExtendedSMTPFilteringServiceConstants.MODULE_GUID.ToString( "D" ) + "&eSmtpTabID=" + 1 );
                _tabCtrl.AddTab( ExtendedSMTPFilteringTextResource.GetMultipleEntryText( LanguageID, ExtendedSMTPFilteringTextResource.TabNames )[2], "Plugins.aspx?pguid=" + ExtendedSMTPFilteringServiceConstants.MODULE_GUID.ToString( "D" ) + "&eSmtpTabID=" + 2 );
                _tabCtrl.AddTab( CommonPhrases.GetText( LanguageID, CommonPhrases.Search ) );

                // Only solution administrators get tab 5; for everyone else index TabIDUsergroups
                // does not exist, and ShowPage also guards against it.
                if ( EnterpriseSecurityManager.IsSolutionAdministrator )
                {
                    _tabCtrl.AddTab( EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesTabTitleUsergroups ) );
                }

                // Installation details decide which tabs are visible for the detected Exchange
                // version.
                InstallationDetailsEx details = (EnterpriseCacheManager.GetInstallationDetails( true ) as InstallationDetailsEx);

                // Exchange 2000, 2003 and 2007 show the three extended SMTP tabs; any other
                // version value hides them.
                switch ( details.ExchangeServerVersion )
                {
                    case Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000:
                    case Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003:
                    case Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007:
                        {
                            _tabCtrl.TabVisibleState( TabIDIntelligentRouting, true );
                            _tabCtrl.TabVisibleState( TabIDCatchAll, true );
                            _tabCtrl.TabVisibleState( TabIDWildcardAddress, true );

                            break;
                        }
                    default:
                        {
                            _tabCtrl.TabVisibleState( TabIDIntelligentRouting, false );
                            _tabCtrl.TabVisibleState( TabIDCatchAll, false );
                            _tabCtrl.TabVisibleState( TabIDWildcardAddress, false );

                            break;
                        }
                }

                // The usergroup selector and both page-size boxes get the page's current usergroup
                // and language.
                _autocompleteUsergroupSelector.UsergroupID = UsergroupID;
                _autocompleteUsergroupSelector.LanguageID = LanguageID;

                _msbPager.UsergroupID = UsergroupID;
                _msbPager.LanguageID = LanguageID;
                _msbSearchPager.UsergroupID = UsergroupID;
                _msbSearchPager.LanguageID = LanguageID;

                // Left and right button pairs get the same captions because each pair shares one
                // click handler.
                _btnRefresh.Text = EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesRefresh );
                _btnLeftRefresh.Text = EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesRefresh );
                _btnSave.Text = CommonPhrases.GetText( LanguageID, CommonPhrases.Save );
                _btnLeftSave.Text = CommonPhrases.GetText( LanguageID, CommonPhrases.Save );

                _btnCreateNewUsergroup.Text = EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesClickHereToAddNewUsergroup );
            }
		}

        /// <summary>
        /// Runs on every request, so the localized labels, the pager info text and the
        /// SearchComplete subscription are all restored before postback events fire;
        /// base.CreateChildControls is called last.
        /// </summary>
        protected override void CreateChildControls()
        {
            _lblStaticCheckAll.Text = EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesCheckAll );
            _lblStaticUncheckAll.Text = EnterpriseMailboxesTextResources.GetText( LanguageID, EnterpriseMailboxesTextResources.MailBoxesUncheckAll );

            _ctrlSearchMailbox.SearchComplete += new BaseSearchControl.OnSearchComplete( _ctrlSearchMailbox_SearchComplete );

            _pagerMailboxes.PageInfoText = CommonPhrases.GetText( LanguageID, CommonPhrases.DataGridPageInfo );

			base.CreateChildControls ();
		}
		#endregion

        #region search mailbox control event handling
        /// <summary>
        /// The previous result list is dropped before the new one is stored, so a null result
        /// leaves no entry and BindSearchData then shows an empty list.
        /// </summary>
        private void _ctrlSearchMailbox_SearchComplete( object sender, Common.Plugin.v1.UserDirectory.PluginUserList results )
        {
            // remove the previous entry and store the new search results
            string cacheKey = EnterpriseSecurityManager.GetAuthenticationSessionID() + CACHEKEY_MAILBOXSEARCH;
            HttpContext.Current.Cache.Remove( cacheKey );

            if ( results != null )
            {
                // No absolute expiry and a five-minute sliding window: the results stay as long as
                // the session reads them at least once every five minutes.
                HttpContext.Current.Cache.Add( cacheKey, results, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan( 0, 5, 0 ), System.Web.Caching.CacheItemPriority.Normal, null );
            }

            // a new result list starts on its first page
            _dgMailboxesSearchResult.CurrentPageIndex = 0;
            // The pager counts from 1 while the grid counts from 0, so both reset lines point to
            // the same first page.
            _pagerMailboxesSearchResult.CurrentIndex = 1;

            // data rebind
            DoDataBind = true;
        }
        #endregion

        #region datagrid event handling
        /// <summary>
        /// Both save buttons land here; the mailbox grid's checkbox state is written back before
        /// the rebind is requested.
        /// </summary>
        private void _btnSave_Click( object sender, EventArgs e )
		{
            UpdateMailboxListData( _dgMailboxes );

			DoDataBind = true;
		}

        /// <summary>
        /// For each user whose ID the grid reports, the state is rebuilt from scratch: an ID in
        /// both checkbox lists gets FilterEnabled|VirusFilterEnabled, an ID in only the filter list
        /// gets FilterEnabled, and an ID in neither gets 0, so an unchecked box clears the flag.
        /// </summary>
        private static void UpdateMailboxListData( DataGridMailboxes dgMailboxes )
		{
            List<string> filterEnabled = dgMailboxes.FilterEnabled;
            List<string> antivirusEnabled = dgMailboxes.AntivirusEnabled;

            // Only the users the grid reports are looked up, so users outside the grid keep their
            // state.
            List<Guid> uniqueUserIDs = dgMailboxes.UniqueUserIDs;
            // only get the selected users from cache
            PluginUserList users = EnterpriseCacheManager.GetUserList( true ).GetUniqueIDUsers( uniqueUserIDs );

            // The foreach casts each entry to IExchangeUser, so an entry of another type raises
            // InvalidCastException; null entries are skipped below.
            foreach ( Exchange.UserDirectory.IExchangeUser user in users )
            {
                if ( user != null )
                {
                    // Starts empty so that only the flags checked in this postback end up set.
                    UserStateEnum userState = 0;

                    if ( filterEnabled.Contains( user.UniqueID.ToString() ) )
                    {
                        userState |= UserStateEnum.FilterEnabled;
                    }

                    if ( antivirusEnabled.Contains( user.UniqueID.ToString() ) )
                    {
                        userState |= UserStateEnum.VirusFilterEnabled;
                    }

                    // The whole UserState is replaced, not merged, so only the two flags above can
                    // survive a save.
                    user.UserState = userState;
                }
            }

            // now write back the modified data to cache
            EnterpriseCacheManager.SetUserList( users, false );

            // and finally remove the ForceRefresh Flag after the save has been performed
            EnterpriseCacheManager.ClearUserList();
		}

        #region implementation of InitializeComponent
        /// <summary>
        /// OnInit method override - Adding event handlers
        /// </summary>
        protected override void OnInit( EventArgs e )
        {
            // Handlers are attached before base.OnInit so they are in place before any postback
            // event is raised.
            InitializeComponent();
            base.OnInit( e );
        }

        /// <summary>
        /// Shared handlers: both save buttons, both refresh buttons and both mailbox grids each use
        /// one method, so a change to that method affects every control wired to it.
        /// </summary>
        private void InitializeComponent()
        {
            _btnSave.Click += new System.EventHandler( _btnSave_Click );
            _btnLeftSave.Click += new System.EventHandler( _btnSave_Click );

            _pagerMailboxes.Command += new System.Web.UI.WebControls.CommandEventHandler( _pagerMailboxes_Command );
            _pagerUsergroups.Command += new System.Web.UI.WebControls.CommandEventHandler( _pagerUsergroups_Command );

            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler( _tabCtrl_Click );
            _btnCreateNewUsergroup.Click += new EventHandler( _btnCreateNewUsergroup_Click );

            _dgMailboxes.ConfigureMailboxClick += new EventHandler( _dgMailboxes_ConfigureMailboxClick );
            _dlgConfigureMailbox.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgConfigureMailbox_OnModalDialogClose );

            _dgMailboxesSearchResult.ConfigureMailboxClick += new EventHandler( _dgMailboxes_ConfigureMailboxClick );
            _pagerMailboxesSearchResult.Command += new System.Web.UI.WebControls.CommandEventHandler( _pagerMailboxesSearchResult_Command );

            _dgUsergroups.ConfigureUsergroupClick += new EventHandler( _dgUsergroups_ConfigureUsergroupClick );
            _dgUsergroups.DeleteUsergroupClick += new EventHandler( _dgUsergroups_DeleteUsergroupClick );
            _dlgConfigureUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgConfigureUsergroup_OnModalDialogClose );
            _dlgDeleteUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgDeleteUsergroup_OnModalDialogClose );

            _msbPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange( _msbPager_OnMailboxSelectionIndexChange );
            _msbSearchPager.OnMailboxSelectionIndexChange += new MailBoxSelectionBox.OnMailboxSelectionBoxIndexChange( _msbSearchPager_OnMailboxSelectionIndexChange );

            _autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate( _autocompleteUsergroupSelector_OnSelectionChanged );

            _btnRefresh.Click += new EventHandler( _btnRefresh_Click );
            _btnLeftRefresh.Click += new EventHandler( _btnRefresh_Click );
        }
        #endregion


        /// <summary>
        /// Asks the administration client to refresh the user list, then clears the cached list
        /// before the rebind.
        /// </summary>
        private void _btnRefresh_Click( object sender, EventArgs e )
        {
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.RefreshUserList();

            EnterpriseCacheManager.ClearUserList();

            DoDataBind = true;
        }

        /// <summary>
        /// Only requests a rebind; BindSearchData reads the new page size from the selector itself.
        /// </summary>
        private void _msbSearchPager_OnMailboxSelectionIndexChange( object sender, int entriesPerPage )
        {
            DoDataBind = true;
        }

        /// <summary>
        /// Only requests a rebind; BindMailboxData and BindUsergroupData read the new size from
        /// _msbPager.
        /// </summary>
        private void _msbPager_OnMailboxSelectionIndexChange( object sender, int entriesPerPage )
        {
            DoDataBind = true;
        }

        #region autocomplete usergroup selector event handling
        /// <summary>
        /// Switching usergroup updates the page and the search control, clears the old search and
        /// returns the mailbox grid and all three pagers to their first page.
        /// </summary>
        private void _autocompleteUsergroupSelector_OnSelectionChanged( Guid usergroupID )
        {
            UsergroupID = usergroupID;
            _ctrlSearchMailbox.UsergroupID = usergroupID;

            _ctrlSearchMailbox.Clear();

            _dgMailboxes.CurrentPageIndex = 0;

            _pagerMailboxes.CurrentIndex = 1;
            _pagerUsergroups.CurrentIndex = 1;
            _pagerMailboxesSearchResult.CurrentIndex = 1;

            DoDataBind = true;
        }
        #endregion

        #region ExDataPager event handling
        /// <summary>
        /// The command argument is a 1-based page number; argument "3" sets grid page index 2 and
        /// pager index 3. A non-numeric argument makes Convert.ToInt32 throw.
        /// </summary>
        private void _pagerMailboxes_Command( object sender, CommandEventArgs e )
        {
            int pageIndex = Convert.ToInt32( e.CommandArgument );

            _dgMailboxes.CurrentPageIndex = pageIndex - 1;

            _pagerMailboxes.CurrentIndex = pageIndex;

            DoDataBind = true;
        }

        /// <summary>
        /// Same 1-based to 0-based mapping as the mailbox pager, applied to the search result grid.
        /// </summary>
        private void _pagerMailboxesSearchResult_Command( object sender, CommandEventArgs e )
        {
            int pageIndex = Convert.ToInt32( e.CommandArgument );

            _dgMailboxesSearchResult.CurrentPageIndex = pageIndex - 1;

            _pagerMailboxesSearchResult.CurrentIndex = pageIndex;

            DoDataBind = true;
        }

        /// <summary>
        /// Same 1-based to 0-based mapping, applied to the usergroup grid.
        /// </summary>
        private void _pagerUsergroups_Command( object sender, CommandEventArgs e )
        {
            int pageIndex = Convert.ToInt32( e.CommandArgument );

            _dgUsergroups.CurrentPageIndex = pageIndex - 1;

            _pagerUsergroups.CurrentIndex = pageIndex;

            DoDataBind = true;
        }
        #endregion

        #region modal dialog configuration mailbox event handling
        /// <summary>
        /// The dialog result has the form TAG:id and is split at the first colon;
        /// "SAVE:&lt;guid&gt;" gives tag SAVE and the user ID. Results without a colon, or with
        /// other tags, do nothing.
        /// </summary>
        private void _dlgConfigureMailbox_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
        {
            if ( e != null && e.Result != null )
            {
                int indexOfSplit = e.Result.IndexOf( ':' );
                if ( indexOfSplit != -1 )
                {
                    string tag = e.Result.Substring( 0, indexOfSplit );
                    string uniqueUserID = e.Result.Substring( indexOfSplit + 1 );

                    if ( tag == "SAVE" )
                    {
                        // check for special cases - the user was a normal usergroup admin and his security level changes
                        Guid guid = new Guid(uniqueUserID);

                        // Editing one's own mailbox can change one's security type; the cookie is
                        // rewritten with the new values and page access is checked again, so a
                        // lowered level takes effect at once.
                        if (guid.Equals(EnterpriseSecurityManager.GetUserUniqueID()))
                        {
                            IExchangeUser exchangeUser = EnterpriseCacheManager.GetUserList(true).GetUser(guid) as IExchangeUser;
                            if (exchangeUser.SecurityType != EnterpriseSecurityManager.GetUserSecurityType())
                            {
                                EnterpriseSecurityManager.WriteAuthenticationTicketCookie(exchangeUser.UniqueID, exchangeUser.SecurityType, exchangeUser.UsergroupID, exchangeUser.LanguageID, exchangeUser.Username);
                                CheckAccessAllowed();
                            }
                        }

                        DoDataBind = true;
                    } 
                    else if ( tag == "DELETE" )
                    {
                        // Deleting one's own mailbox logs the session out instead of rebinding.
                        if ( new Guid( uniqueUserID ).Equals( EnterpriseSecurityManager.GetUserUniqueID() ) )
                        {
                            EnterpriseSecurityManager.Logout();
                        } 
                        else
                        {
                            DoDataBind = true;
                        }
                    }

                    // On the search tab the search is run again so the cached results reflect the
                    // saved or deleted user.
                    if ( DoDataBind && _tabCtrl.SelectedIndex == TabIDSearch )
                    {
                        _ctrlSearchMailbox.PerformSearch();
                    }
                }
            }
        }

        /// <summary>
        /// The sender is the row's button, and its CommandArgument holds the user's unique ID;
        /// senders that are not ExImageButton are ignored.
        /// </summary>
        private void _dgMailboxes_ConfigureMailboxClick( object sender, EventArgs e )
        {
            ExImageButton button = sender as ExImageButton;

            if ( button != null )
            {
                _dlgConfigureMailbox.UsergroupID = UsergroupID;
                _dlgConfigureMailbox.LanguageID = LanguageID;
                _dlgConfigureMailbox.SecurityType = SecurityType;

                _dlgConfigureMailbox.UniqueUserID = new Guid( button.CommandArgument );
                _dlgConfigureMailbox.CreateNew = false;
                // InitializeDialog makes the dialog load the chosen user, and CreateNew false
                // marks it as an edit of an existing mailbox.
                _dlgConfigureMailbox.InitializeDialog = true;
                _dlgConfigureMailbox.Visible = true;
            }
        }
        #endregion

        #region modal dialog configuration usergroup event handling
        /// <summary>
        /// Same pattern as the mailbox dialog: the button's CommandArgument carries the usergroup
        /// ID to edit.
        /// </summary>
        private void _dgUsergroups_ConfigureUsergroupClick( object sender, EventArgs e )
        {
            ExImageButton button = sender as ExImageButton;

            if ( button != null )
            {
                _dlgConfigureUsergroup.LanguageID = LanguageID;
                _dlgConfigureUsergroup.CreateNewUsergroup = false;

                _dlgConfigureUsergroup.UsergroupID = new Guid( button.CommandArgument );
                _dlgConfigureUsergroup.SecurityType = SecurityType;

                _dlgConfigureUsergroup.InitializeDialog = true;
                _dlgConfigureUsergroup.Visible = true;
            }
        }

        /// <summary>
        /// Results are compared as strings: CREATED and REFRESH only rebind, DELETE is passed on to
        /// the delete handler with this dialog as sender, and any other result, null included, does
        /// nothing.
        /// </summary>
        private void _dlgConfigureUsergroup_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
        {
            if ( e.Result == "CREATED" )
            {
                // select the global usergroup in the autocomplete box only if there is more than one usergroup besides it
                if ( EnterpriseCacheManager.GetUsergroups( true ).Count > EnterpriseUsergroupConstants.MINIMUM_USERGROUPS )
                {
                    _autocompleteUsergroupSelector.UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
                }

                // data rebind
                DoDataBind = true;
                return;
            }

            if ( e.Result == "REFRESH" )
            {
                // data rebind
                DoDataBind = true;
                return;
            }

            if ( e.Result == "DELETE" )
            {
                _dlgDeleteUsergroup_OnModalDialogClose( sender, e );
            }
        }

        /// <summary>
        /// Handles DELETE from either the delete dialog or the configure dialog, whose UsergroupID
        /// names the group being removed.
        /// </summary>
        private void _dlgDeleteUsergroup_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
        {
            string result = e.Result;

            if ( result == "DELETE" || result == "DELETE" )
            {
                IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups( true );

                // When exactly the minimum number of usergroups remains, the page switches to the
                // first usergroup in the list that is not the global one.
                if ( usergroups.Count == EnterpriseUsergroupConstants.MINIMUM_USERGROUPS )
                {
                    foreach( IUsergroup usergroup in usergroups )
                    {
                        if ( usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID )
                        {
                            UsergroupID = usergroup.UsergroupID;
                            break;
                        }
                    }
                }

                // The sender is checked as either dialog type to read the group being deleted; if
                // that is the page's current group, the page and selector fall back to the global
                // usergroup.
                if ( 
                    ( sender is EnterpriseModalDialogDeleteUsergroup 
                        && UsergroupID == (sender as EnterpriseModalDialogDeleteUsergroup).UsergroupID )
                    || ( sender is ModalDialogConfigureUsergroup 
                        && UsergroupID == (sender as ModalDialogConfigureUsergroup).UsergroupID ) )
                {
                    _autocompleteUsergroupSelector.UsergroupID = UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
                }

                // data rebind
                DoDataBind = true;
                return;
            }
        }

        /// <summary>
        /// The default and global usergroups are never deleted here; a group with users goes
        /// through the delete dialog, an empty group is deleted at once.
        /// </summary>
        private void _dgUsergroups_DeleteUsergroupClick( object sender, EventArgs e )
        {
            ExImageButton button = sender as ExImageButton;

            if ( button != null )
            {
                Guid usergroupID = new Guid( button.CommandArgument );

                // check for defaultgroup
                if ( usergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID && usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID )
                {
                    // now check, wether usergroup has users
                    PluginUserList users = EnterpriseCacheManager.GetUserList( true ).GetUsergroupUsers( usergroupID );

                    // if there are users, then do modal dialog
                    if ( users.Count > 0 )
                    {
                        _dlgDeleteUsergroup.LanguageID = LanguageID;
                        _dlgDeleteUsergroup.UsergroupID = usergroupID;
                        _dlgDeleteUsergroup.SecurityType = SecurityType;

                        _dlgDeleteUsergroup.InitializeDialog = true;
                        _dlgDeleteUsergroup.Visible = true;
                    }
                    else
                    {
                        // An empty group is deleted without confirmation, and the selector is
                        // moved to the global group so it does not keep pointing at the removed
                        // group.
                        EnterpriseModalDialogDeleteUsergroup.DeleteUsergroup( usergroupID );
                        
                        // remove this usergroup from the searchbox
                        if ( usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID )
                        {
                            _autocompleteUsergroupSelector.UsergroupID = UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
                        }
                    }
                }
            }
        }
        #endregion

        #region Usergroup create event handling
        /// <summary>
        /// Guid.Empty together with CreateNewUsergroup true opens the configure dialog for a new
        /// usergroup.
        /// </summary>
        private void _btnCreateNewUsergroup_Click( object sender, EventArgs e )
        {
            _dlgConfigureUsergroup.LanguageID = LanguageID;
            _dlgConfigureUsergroup.CreateNewUsergroup = true;

            _dlgConfigureUsergroup.UsergroupID = Guid.Empty;
            _dlgConfigureUsergroup.SecurityType = SecurityType;

            _dlgConfigureUsergroup.InitializeDialog = true;
            _dlgConfigureUsergroup.Visible = true;
        }
        #endregion

        /// <summary>
        /// TabID is converted to the tab index; choosing the search tab always clears the previous
        /// search input.
        /// </summary>
        private void _tabCtrl_Click( object sender, TabCtrl.TabCtrlEventArgs e )
        {
            int index = Convert.ToInt32( e.TabID );

            ShowPage( index );

            if ( index == TabIDSearch )
            {
                _ctrlSearchMailbox.Clear();
            }
		}

        /// <summary>
        /// ShowPage makes at most one panel visible, so at most one grid is bound; the extended
        /// SMTP tab indices match no panel, so nothing is bound for them.
        /// </summary>
        private void BindData()
        {
            if ( _plcMailboxes.Visible )
            {
                BindMailboxData();
            } 
            else if ( _plcSearch.Visible )
            {
                BindSearchData();
            } 
            else if ( _plcUsergroups.Visible )
            {
                BindUsergroupData();
            }
        }

        /// <summary>
        /// Grid paging is reset only when the selector's size differs from the grid's; int.MaxValue
        /// means all rows, so paging is turned off. Choosing 25 on a grid of 10 turns paging on,
        /// sets size 25 and returns to page index 0.
        /// </summary>
        private void BindMailboxData()
        {
            //
            // datagrid pager setup and initialisation
            if ( _dgMailboxes.PageSize != _msbPager.DisplayMailBoxesPerPage )
            {
                if ( _msbPager.DisplayMailBoxesPerPage != int.MaxValue )
                {
                    _dgMailboxes.AllowPaging = true;
                    _dgMailboxes.PagerStyle.PageButtonCount = 10;
                    _dgMailboxes.PageSize = _msbPager.DisplayMailBoxesPerPage;
                    _dgMailboxes.CurrentPageIndex = 0;
                }
                else
                {
                    _dgMailboxes.PageSize = _msbPager.DisplayMailBoxesPerPage;
                    _dgMailboxes.AllowPaging = false;
                }
            }

            // The antivirus column is shown only when the installation reports VIRUSfighter as
            // available.
            bool VIRUSfighterAvailable = EnterpriseCacheManager.GetInstallationDetails( true ).VIRUSfighterAvailable;
            _dgMailboxes.AntivirusColumnState = VIRUSfighterAvailable ? ExDataGrid.ColumnState.Visible : ExDataGrid.ColumnState.Invisible;

            // if available - bind data to the datagrid
            _dgMailboxes.DataSource = EnterpriseCacheManager.GetUserList( true ).GetUsergroupUsers( ( UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ? Guid.Empty : UsergroupID ) );
            // DataGrid.PageCount is computed during DataBind, so the pager's page count must be
            // read after this call.
            _dgMailboxes.DataBind();

            //
            // setup datagrid pager
            _pagerMailboxes.PageCount = _dgMailboxes.PageCount;
        }

        /// <summary>
        /// Uses the mailbox page-size selector for the usergroup grid too, and always turns paging
        /// on, even when the size is int.MaxValue.
        /// </summary>
        private void BindUsergroupData()
        {
            //
            // datagrid pager setup and initialisation
            if ( _dgUsergroups.PageSize != _msbPager.DisplayMailBoxesPerPage )
            {
                _dgUsergroups.AllowPaging = true;
                _dgUsergroups.PagerStyle.PageButtonCount = 10;
                _dgUsergroups.PageSize = _msbPager.DisplayMailBoxesPerPage;
                _dgUsergroups.CurrentPageIndex = 0;
            }

            // A new list without the global usergroup is built, so the cached usergroup list is
            // left unchanged; capacity is Count - 1 because one entry is dropped.
            IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups( true );

            // now remove the global usergroup from the list...
            // duplicate the list because i don't want to modify the orinigal cache data
            List<IUsergroup> usergroupsList = new List<IUsergroup>( usergroups.Count - 1 );

            foreach ( IUsergroup usergroup in usergroups )
            {
                if ( usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID )
                {
                    usergroupsList.Add( usergroup );
                }
            }
            
            // bind list as datasource
            _dgUsergroups.DataSource = usergroupsList;
            _dgUsergroups.DataBind();

            //
            // setup datagrid pager
            _pagerUsergroups.PageCount = _dgUsergroups.PageCount;
        }

        /// <summary>
        /// A missing or expired cache entry yields an empty list, so the grid renders no rows
        /// instead of failing.
        /// </summary>
        private void BindSearchData()
        {
            string cacheKey = EnterpriseSecurityManager.GetAuthenticationSessionID() + CACHEKEY_MAILBOXSEARCH;

            PluginUserList searchResults = HttpContext.Current.Cache[cacheKey] as PluginUserList;

            if ( searchResults == null )
            {
                searchResults = new PluginUserList();
            }

            int displayPerPage = _msbSearchPager.DisplayMailBoxesPerPage;
            // A value of -1 from the selector leaves the grid's paging as it is; int.MaxValue
            // turns paging off.
            if ( displayPerPage != -1 && _dgMailboxesSearchResult.PageSize != displayPerPage )
            {
                if ( displayPerPage != int.MaxValue )
                {
                    _dgMailboxesSearchResult.AllowPaging = true;
                    _dgMailboxesSearchResult.PagerStyle.PageButtonCount = 10;
                    _dgMailboxesSearchResult.PageSize = displayPerPage;
                    _dgMailboxesSearchResult.CurrentPageIndex = 0;
                }
                else
                {
                    _dgMailboxesSearchResult.AllowPaging = false;
                }
            }

            // Here VIRUSfighter availability is derived from a non-empty version string, unlike
            // the VIRUSfighterAvailable flag used on the mailbox tab.
            string virusFighterVersion = EnterpriseCacheManager.GetInstallationDetails( true ).VIRUSfighterVersion;
            bool virusFighterAvailable = !String.IsNullOrEmpty( virusFighterVersion );

            _dgMailboxesSearchResult.DataSource = searchResults;
            // The antivirus column is addressed by fixed index 3, so reordering the grid's columns
            // changes which column this hides.
            _dgMailboxesSearchResult.SetColumnState( 3, virusFighterAvailable ? ExDataGrid.ColumnState.Visible : ExDataGrid.ColumnState.Invisible );
            _dgMailboxesSearchResult.DataBind();

            _pagerMailboxesSearchResult.PageCount = _dgMailboxesSearchResult.PageCount;
        }

        /// <summary>
        /// A non-administrator reaching the usergroups index is sent to the logout page; Redirect
        /// with endResponse true ends the request, so the lines after it do not run.
        /// </summary>
        private void ShowPage( int index )
        {
            if ( index == TabIDUsergroups && !EnterpriseSecurityManager.IsSolutionAdministrator )
            {
                Page.Response.Buffer = true;
                Page.Response.Redirect( "/SecureLogout.aspx", true );

                DoDataBind = false;
                return;
            }

			// Exactly one of these can be true; for indices 1 to 3 all three panels are hidden.
			_plcMailboxes.Visible = ( index == TabIDMailboxes );
			_plcSearch.Visible = ( index == TabIDSearch );
			_plcUsergroups.Visible = ( index == TabIDUsergroups );

            // Set every time the panels are switched, so OnPreRender's bind runs on every request
            // that is not redirected.
            DoDataBind = true;
		}

		/// <summary>
		/// Runs after all postback handlers: the panel follows the tab control's selected index,
		/// then the visible grid is bound with the state those handlers left.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender (e);

			int index = _tabCtrl.SelectedIndex;
			ShowPage (index);

            if ( DoDataBind )
            {
                BindData();
            }

            // The usergroup selector is shown only to solution administrators, only when the
            // usergroup count differs from the minimum, and never on the usergroups tab.
            bool showAutocompleteUsergroupSelector = EnterpriseSecurityManager.IsSolutionAdministrator && EnterpriseCacheManager.GetUsergroups( true ).Count != EnterpriseUsergroupConstants.MINIMUM_USERGROUPS && !( _tabCtrl.SelectedIndex == TabIDUsergroups );
            _autocompleteUsergroupSelector.Visible = showAutocompleteUsergroupSelector;

            // Equivalent to "not the usergroups tab, or a solution administrator"; the title reads
            // "<page text> :: <tab text>".
            if ( ( index != TabIDUsergroups ) 
                || ( index == TabIDUsergroups && EnterpriseSecurityManager.IsSolutionAdministrator ) )
            {
                _ctrlContentTitle.Initialize( String.Format( "{0} :: {1}", EnterpriseMailboxesTextResources.GetText( LanguageID, TextID ), _tabCtrl.SelectedText ), HelpID, LanguageID );
            }
		}
		#endregion

        #region implementation of IGuideProvider
        /// <summary>
		/// provide necessary guide commands to the specified guidemanager
		/// </summary>
		/// <param name="guideManager">guidemanager to which to provide commands</param>
        /// <param name="guideGuid">guid of current guide beeing played</param>
		public void EmitGuideCommands( IGuideManager guideManager, Guid guideGuid )
		{
			// Makes sure the child controls exist before the guide reads UsergroupID or the
			// mailbox dialog.
			EnsureChildControls();

			// Only the basic tour is handled; any other guide GUID emits no commands.
			if ( guideGuid == GUIDE_BASIC_TOUR )
			{
				// make the helptext and its arrow visible
				guideManager.SetVisible( guideManager.HelpTextID );
				guideManager.SetVisible( guideManager.ArrowID );

				// check if we are in global usergroup, then show corresponding message
				if ( UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID )
				{
					// In the global usergroup the guide shows three messages and redirects to the
					// current URL without moving on to the mailbox dialog.
					guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_InGlobal_ToBeContinued ), GUIDE_MESSAGE_TIMEOUT );
					guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_InGlobal_SelectUsergroupPlease ), GUIDE_MESSAGE_TIMEOUT );
					guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_SwitchToLocalPart ), GUIDE_MESSAGE_TIMEOUT );
					guideManager.Redirect( Request.Url.ToString() );
				}
				else
				{
                    // With only the minimum number of usergroups the guide explains configuring
                    // the unassigned group; otherwise it prompts a click to continue.
                    if ( EnterpriseCacheManager.GetUsergroups( true ).Count == EnterpriseUsergroupConstants.MINIMUM_USERGROUPS )
                    {
                        guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_InGlobal_ToBeContinued ), GUIDE_MESSAGE_TIMEOUT );
                        guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_ConfigureUnassigned ), GUIDE_MESSAGE_TIMEOUT );
                    }
                    else
                    {
					    guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_ClickHereToContinue ), GUIDE_MESSAGE_TIMEOUT );
                    }

					// The mailbox dialog adds its own guide commands between this page's messages.
					_dlgConfigureMailbox.EmitGuideCommands( guideManager );

					guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.Exchange_Mailboxes_Guide_End ), GUIDE_MESSAGE_TIMEOUT );

					// Redirects to the statistics tab with the tour GUID appended in its default
					// hyphenated text form.
					guideManager.Redirect( GUIDE_BASIC_TOUR_REDIRECT_PAGE + GUIDE_BASIC_TOUR );
				}
			}
		}

		/// <summary>
		/// Lists the single basic tour this page offers, with a localized title and description.
		/// </summary>
		public Triplet<Guid, string, string>[] GuideList
		{
			get
			{
				return new Triplet<Guid, string, string>[]	{ 
															  new Triplet<Guid, string, string>( GUIDE_BASIC_TOUR, IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.GuideTitle ), IntroductionGuideTextResources.GetText( LanguageID, IntroductionGuideTextResources.GuideDescription_Mailboxes ) )
														};
			}
		}
		#endregion
    }
}
