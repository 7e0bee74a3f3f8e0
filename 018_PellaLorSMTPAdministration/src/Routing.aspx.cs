/*
 * Admin page that lists inbound and outbound routing connectors on two tabs and lets the user add,
 * configure and delete them, and also check the outbound ones. Handlers wired in OnInit react to
 * tab, pager, grid, dialog and selector events by changing state, mostly the routing list held by
 * CacheManager, and by setting DoDataBind. Load fills captions only on the first request.
 * OnPreRender binds the visible tab's grid once per request, after every handler has run, and then
 * rebuilds the title. Creating and configuring share one ModalDialogConfigureRoute, whose close
 * result can trigger a deletion or a connection check.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	public class AdministrationRouting : SMTPBasePage, ISMTPTextSection
	{
		private const string TEXT_SECTION = "SMTPAdministrationRouting";

		#region TextIDs

		private const int TextIDAdministrationRouting = 0;
		private const int TextIDInboundConnectors = 1;
		private const int TextIDOutboundConnectors = 2;
		private const int TextIDAddNewConnector = 3;
		private const int TextIDPageTitle = 4;
		private const int TextIDPageDescription = 5;

		#endregion

		#region Controls

		protected ContentContainer SFContainer;
		protected global::PellaLor.Common.Web.Controls.Content MasterContent;
	
		protected ContentTitleControl _ctrlContentTitle;

		protected TabCtrl _tabCtrl;
		protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;

		protected ModalDialogConfigureRoute _dlgConfigureRoute;

		protected Control _plcInboundRoutes;
		protected DataGridInboundRoutes _dgInboundRoutes;
		protected DataPager _pagerInboundRoutes;
		protected ExImageButton _btnCreateNewInboundRouteButton;
		protected ExImageButton _btnSaveInboundRoutes;

		protected Control _plcOutboundRoutes;
		protected DataGridOutboundRoutes _dgOutboundRoutes;
		protected DataPager _pagerOutboundRoutes;
		protected MailBoxSelectionBox _msbOutbound;
		protected ExImageButton _btnCreateNewOutboundRouteButton;
		protected ExImageButton _btnSaveOutboundRoutes;


		#endregion

		#region ISMTPTextSection
		private static readonly Guid _pageGUID = new Guid("{9AD19918-299E-4de8-BB4A-D4F0AC53FA7B}");
		/// <summary>
		/// Order must match the TextID constants 0 to 5, since GetText and GetTextResources index
		/// this array directly.
		/// </summary>
		private static readonly string[] TEXT = {
				 "Adminstration :: Routing"
				,"Inbound connectors"
				,"Outbound connectors"
				,"Add new connector"
				,"Routing"
                , "Provides information about the routings configured in |SOLUTION NAME|. Configure how |SOLUTION NAME| should listen for incoming e-mails and where processed e-mails should be sent to" 
												 };

		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
			// Both format arguments receive the same product name. An English default without {0}
			// or {1} comes through string.Format unchanged.
			pageDescription = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]), "PellaLor Mail Gateway", "PellaLor Mail Gateway");
		}
		protected override int HelpID { get { return 0; } }

		public override Guid PageGUID { get { return _pageGUID; } }

		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}
		#endregion

		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.SMTPAdmin;
			}
		}

		protected override void SFPage_Load(object sender, EventArgs e)
		{
                CheckForRoutingConnectorDefinitions = false;
                CheckForMissingRoutingConnectorDomainDefinitions = false;

				// This runs on postbacks too, before the event handlers and the PreRender bind, so
				// both grids always carry the current access state and language.
				_dgOutboundRoutes.AdministrationState = _dgInboundRoutes.AdministrationState = AdministrationAllowed;
				_dgOutboundRoutes.LanguageID = _dgInboundRoutes.LanguageID = LanguageID;

				if (!Page.IsPostBack)
				{
					_tabCtrl.AddTab(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDInboundConnectors, TEXT[TextIDInboundConnectors]));
					_tabCtrl.AddTab(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDOutboundConnectors, TEXT[TextIDOutboundConnectors]));

					_btnCreateNewInboundRouteButton.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDAddNewConnector, TEXT[TextIDAddNewConnector]);
					_btnCreateNewOutboundRouteButton.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDAddNewConnector, TEXT[TextIDAddNewConnector]);

					_pagerInboundRoutes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
					_pagerOutboundRoutes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);

					
					_btnSaveInboundRoutes.Text = CommonPhrases.GetText(LanguageID, 0);
					_btnSaveOutboundRoutes.Text = CommonPhrases.GetText(LanguageID, 0);

					_autocompleteUsergroupSelector.UsergroupID = UsergroupID;
					_autocompleteUsergroupSelector.LanguageID = LanguageID;

					// Shows the panel for the tab control's current selection and requests a bind
					// for this first request.
					ShowPage(_tabCtrl.SelectedIndex);
				}
        }

		protected override void OnInit(EventArgs e)
		{
			// Handlers are subscribed during Init, so they are attached before any postback event
			// from these controls is raised.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Both create buttons share one handler, which tells them apart by sender. Both grids
		/// share the configure and delete handlers, and only the outbound grid raises CheckRoute.
		/// The save buttons are hidden here on every request.
		/// </summary>
		private void InitializeComponent()
		{
			_pagerInboundRoutes.Command += PagerInboundRoutes_PageChanged;
			_pagerOutboundRoutes.Command += PagerOutboundRoutes_PageChanged;

			_tabCtrl.Click += _tabCtrl_Click;

			_btnSaveInboundRoutes.Click += btnSaveInboundRoutes_Click;
			_btnSaveOutboundRoutes.Click += btnSaveOutboundRoutes_Click;

			_btnSaveInboundRoutes.Visible = _btnSaveOutboundRoutes.Visible = false;

			_btnCreateNewInboundRouteButton.Click += btnCreateNewRouteButton_Click;
			_btnCreateNewOutboundRouteButton.Click += btnCreateNewRouteButton_Click;

			_dlgConfigureRoute.OnModalDialogClose += _dlgConfigureRoute_OnModalDialogClose;

			_dgInboundRoutes.ConfigureRoute += Routes_Configure;
			_dgInboundRoutes.DeleteRoute += Routes_DeleteCommand;
			_dgInboundRoutes.OnSortColumnClick += _dgInboundRoutes_OnSortColumn;

			_dgInboundRoutes.DataPager = _pagerInboundRoutes;


			_dgOutboundRoutes.ConfigureRoute += Routes_Configure;
			_dgOutboundRoutes.DeleteRoute += Routes_DeleteCommand;
			_dgOutboundRoutes.CheckRoute += Routes_CheckConnection;
			_dgOutboundRoutes.OnSortColumnClick += _dgOutboundRoutes_OnSortColumnClick;

			_dgOutboundRoutes.DataPager = _pagerOutboundRoutes;

			_autocompleteUsergroupSelector.OnSelectionChanged += _autocompleteUsergroupSelector_OnSelectionChanged;
            
			_msbOutbound.OnMailboxSelectionIndexChange += _msbOutbound_OnMailboxSelectionIndexChange;
		}

		private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
		{
			UsergroupID = usergroupID;
			DoDataBind = true;
		}

		private void _dgOutboundRoutes_OnSortColumnClick(object sender, EventArgs e)
		{
			DoDataBind = true;
		}

		private void _dgInboundRoutes_OnSortColumn(object sender, EventArgs e)
		{
			DoDataBind = true;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			// Unlike Load, which sets this text only on the first request, this runs whenever the
			// child controls are created, postbacks included.
			_pagerInboundRoutes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
			_pagerOutboundRoutes.PageInfoText = CommonPhrases.GetText(LanguageID, 59);
		}

		/// <summary>
		/// The new size is not taken from the argument. BindOutboundRouteData reads
		/// _msbOutbound.DisplayMailBoxesPerPage itself and returns to the first page when the size
		/// differs.
		/// </summary>
		private void _msbOutbound_OnMailboxSelectionIndexChange(object sender, int entriesPerPage)
		{
			DoDataBind = true;
		}

		private void Routes_Configure(object sender, EventArgs e)
		{
                // The grid raises this event with the clicked button as sender, and its
                // CommandArgument holds the route's Guid as a string.
                ExImageButton configureRouteButton = sender as ExImageButton;

			    if (configureRouteButton != null && configureRouteButton.CommandArgument != null)
			    {
				    // The routing list is indexed by route Guid. The null check below keeps the
				    // dialog closed when the lookup returns no route.
				    RoutingEntry configureRoute = CacheManager.GetRoutingList(true)[new Guid(configureRouteButton.CommandArgument)];

				    if (configureRoute != null)
				    {
					    _dlgConfigureRoute.CreateNew = false;

					    _dlgConfigureRoute.UniqueRouteID = new Guid(configureRouteButton.CommandArgument);
					    _dlgConfigureRoute.UsergroupID = UsergroupID;
					    // Any type other than Inbound opens the dialog as Outbound.
					    _dlgConfigureRoute.RoutingType = configureRoute.Type == RoutingTypeEnum.Inbound ? RoutingTypeEnum.Inbound : RoutingTypeEnum.Outbound;
					    _dlgConfigureRoute.LanguageID = LanguageID;
					    _dlgConfigureRoute.SecurityType = SecurityType;

					    _dlgConfigureRoute.InitializeDialog = true;
					    _dlgConfigureRoute.Visible = true;
				    }
			    }
		}

		private void Routes_DeleteCommand(object sender, EventArgs e)
		{
                ExImageButton deleteRouteButton = sender as ExImageButton;

                if (deleteRouteButton != null && deleteRouteButton.CommandArgument != null)
                {
                    // The list is fetched, changed and written back with SetRoutingList, so the
                    // cache holds the reduced list before the PreRender bind reads it.
                    RoutingList deleteList = CacheManager.GetRoutingList(true);
                    deleteList.Remove(new Guid(deleteRouteButton.CommandArgument));
                    CacheManager.SetRoutingList(deleteList);

                    DoDataBind = true;
                }
		}

		private void Routes_CheckConnection(object sender, EventArgs e)
		{
                ExImageButton checkRouteButton = sender as ExImageButton;

                if (checkRouteButton != null)
                {
                    Guid routeID = new Guid(checkRouteButton.CommandArgument);

                    // The check runs through the administration factory, and then the cached
                    // routing list is cleared before the rebind.
                    SMTPAdministrationFactory.Current.CheckRouting(routeID);
                    CacheManager.ClearRoutingList();

                    DoDataBind = true;
                }
		}

		private void _dlgConfigureRoute_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{

			if(e != null && e.Result != null)
			{
				// The dialog reports its outcome as a prefixed string. For "DELETE:<guid>" the
				// Guid is cut off after the 7-character prefix and passed to Routes_DeleteCommand
				// in a throwaway button, reusing the grid's delete path. For "SAVE:<guid>", cut
				// after 5 characters, the route is checked. A null or other result only rebinds.
				if (e.Result.StartsWith("DELETE:"))
				{
					ExImageButton deleteButton = new ExImageButton();
					deleteButton.CommandArgument = e.Result.Substring("DELETE:".Length);

					Routes_DeleteCommand(deleteButton, EventArgs.Empty);
				}

				else if (e.Result.StartsWith("SAVE:"))
				{
					// Introducing a check after saving new or updated Routes
					Guid routeID = new Guid(e.Result.Substring("SAVE:".Length));
					SMTPAdministrationFactory.Current.CheckRouting(routeID);
				}
			}

			DoDataBind = true;
		}

		private void btnCreateNewRouteButton_Click(object sender, EventArgs e)
		{
			_dlgConfigureRoute.CreateNew = true;
			// CreateNew with Guid.Empty tells the shared dialog that no existing route is being
			// edited.
			_dlgConfigureRoute.UniqueRouteID = Guid.Empty;
			// Reference comparison with the inbound create button. Any other sender opens an
			// outbound route.
			_dlgConfigureRoute.RoutingType = (sender == _btnCreateNewInboundRouteButton) ? RoutingTypeEnum.Inbound : RoutingTypeEnum.Outbound;
			_dlgConfigureRoute.LanguageID = LanguageID;
			_dlgConfigureRoute.UsergroupID = UsergroupID;
			_dlgConfigureRoute.SecurityType = SecurityType;

			_dlgConfigureRoute.InitializeDialog = true;
			_dlgConfigureRoute.Visible = true;
		}

		private void PagerInboundRoutes_PageChanged(object sender, CommandEventArgs e)
		{
			// The pager's argument is a 1-based page number while the grid index is 0-based. For
			// example, page 3 gives CurrentPageIndex 2 and CurrentIndex 3.
			int routeListPage = Convert.ToInt32(e.CommandArgument);
			_dgInboundRoutes.CurrentPageIndex = routeListPage - 1;
			_pagerInboundRoutes.CurrentIndex = routeListPage;

			DoDataBind = true;
		}

		private void PagerOutboundRoutes_PageChanged(object sender, CommandEventArgs e)
		{
			int routeListPage = Convert.ToInt32(e.CommandArgument);

			_dgOutboundRoutes.CurrentPageIndex = routeListPage - 1;
			_pagerOutboundRoutes.CurrentIndex = routeListPage;

			DoDataBind = true;
		}

		private void btnSaveOutboundRoutes_Click(object sender, EventArgs e)
		{
			UpdateOutboundListData();
			DoDataBind = true;
		}

		private void btnSaveInboundRoutes_Click(object sender, EventArgs e)
		{
			UpdateInboundListData();
			DoDataBind = true;
		}

		private void UpdateOutboundListData()
		{

		}

		private void UpdateInboundListData()
		{

		}

		/// <summary>
		/// An auto-property, not kept in view state, so it is false at the start of each request.
		/// Handlers set it, and OnPreRender reads it to decide on a single bind.
		/// </summary>
		private bool DoDataBind { get; set; }

		private void BindData()
		{
			// Binding exceptions are reported through AppendErrorMessage instead of ending the
			// request.
			try
			{
				// Inbound Routing
				if (_plcInboundRoutes.Visible)
				{
					// Inbound is tested first, so at most one grid is bound per request.
					BindInboundRouteData();
				}

				// Outbound Routing
				else if (_plcOutboundRoutes.Visible)
				{
					BindOutboundRouteData();
				}
			}
			catch (Exception ex) { AppendErrorMessage(ex); }
		}

		private void BindInboundRouteData()
		{
			// Only entries of the given type in Normal state are listed.
			_dgInboundRoutes.DataSource = CacheManager.GetRoutingList(true).GetRouteEntries(RoutingTypeEnum.Inbound, RoutingStateEnum.Normal);

			_dgInboundRoutes.DataBind();
			// PageCount is copied after DataBind because the grid computes it while binding.
			_pagerInboundRoutes.PageCount = _dgInboundRoutes.PageCount;
		}

		private void BindOutboundRouteData()
		{
		    List<RoutingEntry> currentList = CacheManager.GetRoutingList(true).GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.Normal);
		    List<RoutingEntry> sortedList = new List<RoutingEntry>(currentList.Count);

            sortedList =  currentList;

            // Implement Paging functionallity based upon choosing the PageSize Setting
            if (_dgOutboundRoutes.PageSize != _msbOutbound.DisplayMailBoxesPerPage)
            {
                // int.MaxValue from the selector means show everything, so paging is switched off.
                // For a change from 10 to 25 per page, paging stays on, PageSize becomes 25 and
                // the grid goes back to page 0, so it never points past the last page.
                _dgOutboundRoutes.AllowPaging = !(_msbOutbound.DisplayMailBoxesPerPage == int.MaxValue);
                _dgOutboundRoutes.PagerStyle.PageButtonCount = 10;
                _dgOutboundRoutes.PageSize = _msbOutbound.DisplayMailBoxesPerPage;
                _dgOutboundRoutes.CurrentPageIndex = 0;
            }

            _dgOutboundRoutes.DataSource = sortedList;
			
            _dgOutboundRoutes.DataBind();
			
            _pagerOutboundRoutes.PageCount = _dgOutboundRoutes.PageCount;
		}

		/// <summary>
		/// e.TabID is the newly chosen tab. ShowPage still sets visibility from
		/// _tabCtrl.SelectedIndex.
		/// </summary>
		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			//Get tab index from e (TabCtrl event arguments),
			//update current tab page index, and redisplay page
			//with proper controls for newly selected tab
			ShowPage(Convert.ToInt32(e.TabID));
		}

		/// <summary>
		/// SelectedIndex 0 shows inbound and 1 shows outbound. Any other value hides both, and
		/// BindData then binds nothing.
		/// </summary>
		private void ShowPage(int index)
		{
			
			// Show tabpage
			_plcInboundRoutes.Visible = (_tabCtrl.SelectedIndex == 0);
			_plcOutboundRoutes.Visible = (_tabCtrl.SelectedIndex == 1);

			DoDataBind = true;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Binding here, after every postback handler, lets a single bind reflect all the
			// changes made in this request.
			base.OnPreRender(e);

			if (DoDataBind)
			{
				BindData();
			}

			// Update header with current tab selection
			_ctrlContentTitle.Initialize(string.Format("{0} :: {1}", TextResource.GetText(LanguageID, TEXT_SECTION, TextIDAdministrationRouting, TEXT[TextIDAdministrationRouting]), _tabCtrl.SelectedText), HelpID, LanguageID);
			// The usergroup selector is hidden on every render, after its properties were set in
			// Load.
			_autocompleteUsergroupSelector.Visible = false;
		}
	}
}
