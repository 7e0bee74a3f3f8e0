using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// This page inspects whether plugins are available for the various purpose that
	/// plugins can be used for. The plugins will be displayed in a list where they
	/// can be configured (if they allow it), installed or removed.
	/// </summary>
	public class Plugins : SMTPBasePage, ISMTPTextSection
	{
		#region Constants

		// The number of types a plugin can be
		private const int NUMBER_OF_PLUGINTYPES = 4;

		// Identifiers for the various tabs shown on the page
		private const int TabIDServices = 0;
		/// <summary>
		/// Tab IDs are positions in the order the tabs are added in SFPage_Load. Reordering those
		/// AddTab calls means renumbering these.
		/// </summary>
		private const int TabIDMailProcessors = 1;
		private const int TabIDMailFilters = 2;
		private const int TabIDPolicyActions = 3;
		private const int TabIDAllPlugins = 4;
		/// <summary>
		/// The help tab comes last because it is added last, after All plugins.
		/// </summary>
		private const int TabIDHelp = 5;
		#endregion
		#region TextConstants

		/// <summary>
		/// This is the lookup key for translated text. Renaming it orphans existing translations.
		/// </summary>
		private const string TEXT_SECTION = "SMTPPlugins";
		private const int TextIDPlugins = 0;
		private const int TextIDServices = 1;
		private const int TextIDMailProcessors = 2;
		private const int TextIDEmailFilters = 3;
		private const int TextIDPolicyActions = 4;
		private const int TextIDAllPlugins = 5;
		/// <summary>
		/// The page title reuses entry 0 ("Plugins"), so it has no text of its own. Index 0 is
		/// shared with TextIDPlugins.
		/// </summary>
		private const int TextIDPageTitle = 0;
		private const int TextIDPageDescription = 6;
		private const int TextIDHelpDescription = 7;
		private const int TextIDHelpHeader = 8;

		/// <summary>
		/// The entries must stay in TextID order. The trailing index comments mark the positions
		/// that the constants refer to.
		/// </summary>
		private readonly static string[] TEXT =
		{
			"Plugins", // 0
			"Services",
			"Mail processors",
			"E-mail filters",
			"Policy Actions",
			"All plugins",
			"Configure, install or remove plugins used by |SOLUTION NAME|", //6
			"|SOLUTION NAME| is capable of being extended to suit almost every kind of e-mail processing need.|BR|" + // 7
			"|SOLUTION NAME| is not just a e-mail filter, it is an application server capable of running custom plugins - either developed by yourself, or by a third party developer.|BR|" +
			"|NUMBER OF PLUGINTYPES| types of plugins exists for use in |SOLUTION NAME|:|BR|" +
			"|EMAIL FILTERS|: An e-mail filter is a plugin capable of analysing an e-mail and determining whether or not the e-mail is safe to deliver or not. Examples of e-mail filters in |SOLUTION NAME| is the Community Filter or the Antivirus Filter.|BR|" +
			"|POLICY ACTIONS|: A policy action is a plugin capable of applying an action based on whether the e-mail is safe or not. An example is the Quarantine Policy Action that stores unsafe e-mails in quarantine and blocks the delivery.|BR|" +
			"|SERVICES|: A plugin service is a self-contained component that does not have anything particular to do with the actual filtering of e-mails. Instead it is used to provide added services to |SOLUTION NAME|. An example of this is the POP3 Connector - which downloads e-mails from external e-mail servers and delivers them for scanning by |SOLUTION NAME|.|BR|" +
			"|MAIL PROCESSORS|: A mail processor is a component that is run either just before or just after an e-mail is being scanned by |SOLUTION NAME|. An example of the use for this is the E-mail Storage Copy plugin, that saves a copy of all safe e-mails in a database.|BR|" +
			"More information|BR|" +
			"To read more indepth information of the plugin capabilities of |SOLUTION NAME| or development of dedicated plugins - please refer to the |HELPURL|help system|/HELPURL|.",
			"|SOLUTION NAME| plugin system" // 8
		};

		private string GetText(int textID)
		{
			string text = TextResource.GetText(this.LanguageID, Plugins.TEXT_SECTION, textID, Plugins.TEXT[textID]);
			// Only the help texts are post-processed. Every other ID returns the looked-up text
			// unchanged.
			if (textID == Plugins.TextIDHelpHeader)
			{
				text = string.Format(text, SCAN_TITLE);
			}
			else if (textID == Plugins.TextIDHelpDescription)
			{
				// The header is built through a recursive GetText call, so it goes through the
				// TextIDHelpHeader branch first. The format arguments are positional, so changing
				// their order changes which value lands in which slot of the text.
				text = "<b>" + this.GetText(Plugins.TextIDHelpHeader) + "</b><br/><br/>" +
				string.Format(text,
							  SCAN_TITLE, "<br/><br/>",
							  SCAN_TITLE, "<br/><br/>",
							  Plugins.NUMBER_OF_PLUGINTYPES, SCAN_TITLE,
							  "<br/><br/><br/>",
							  "<b><i>" + this.GetText(Plugins.TextIDEmailFilters) + "</i></b>",
							  SCAN_TITLE, "<br/><br/>",
							  "<b><i>" + this.GetText(Plugins.TextIDPolicyActions) + "</i></b>", "<br/><br/>",
							  "<b><i>" + this.GetText(Plugins.TextIDServices) + "</i></b>",
							  SCAN_TITLE, SCAN_TITLE, "<br/><br/>",
							  "<b><i>" + this.GetText(Plugins.TextIDMailProcessors) + "</i></b>", SCAN_TITLE,
							  "<br/><br/><br/><br/><br/><b>", "</b><br/>", SCAN_TITLE,
							  "<a href=\"" + _ctrlContentTitle.HelpUrl + "\" target=\"" + _ctrlContentTitle.Target + "\">",
							  "</a>");
			}

			return text;
		}

		#endregion
		#region Controls

		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected TabCtrl _tabCtrl;
		protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
		protected Control _plcPluginServices;
		protected ModalDialogConfigurePluginService _dlgConfigurePluginService;
		protected RepeaterPluginServices _repPluginServices;
		protected Control _plcPluginMailProcessors;
		protected Control _plcPluginMailFilters;
		protected Control _plcPluginPolicyActions;
		protected Control _plcPluginHelp;
		protected LiteralControl _lblHelpDescription;

		#endregion

		/// <summary>
		/// This is set by the tab, service-toggle and usergroup handlers. It is read once in
		/// OnPreRender, so several triggers in one postback cause only one bind.
		/// </summary>
		private bool _doDataBind;

		private bool DoDataBind
		{
			get { return this._doDataBind; }
			set { this._doDataBind = value; }
		}

		#region Base class overrides

		/// <summary>
		/// Retrieves the help ID that should be shown for the current state of the page.
		/// </summary>
		protected override int HelpID
		{
			get
			{
				return 0;
			}
		}

		private readonly static Guid _pageGUID = new Guid("{7DAF310A-000B-4bbb-8FD3-B3E88DBE4614}");

		/// <summary>
		/// Retrieves the GUID that specifies the resources that are used by this page.
		/// </summary>
		public override Guid PageGUID
		{
			get { return _pageGUID; }
		}

		/// <summary>
		/// Retrieves the page title and description of the current page.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, Plugins.TextIDPageTitle, Plugins.TEXT[Plugins.TextIDPageTitle]);
			pageDescription = string.Format(TextResource.GetText(languageID, TEXT_SECTION, Plugins.TextIDPageDescription, Plugins.TEXT[Plugins.TextIDPageDescription]), SCAN_TITLE);
		}

		/// <summary>
		/// Retrieves the text resources for this page.
		/// </summary>
		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		/// <summary>
		/// Retrieves the access list that controls the access to this page.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get { return PageAccessListEnum.ModuleLocalAdministration; }
		}

		/// <summary>
		/// Event handler on page load.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// Tab setup only runs on the first request. On postbacks the tab control and the
			// repeater keep their state from the previous request.
			if (!Page.IsPostBack)
			{
				// Ensure that the cache manager has loaded the latest settings.
				CacheManager.ClearInstallationDetails();

				// These six calls define the tab indexes 0–5 that the TabID constants depend on.
				_tabCtrl.AddTab(this.GetText(TextIDServices));
				_tabCtrl.AddTab(this.GetText(TextIDMailProcessors));
				_tabCtrl.AddTab(this.GetText(TextIDEmailFilters));
				_tabCtrl.AddTab(this.GetText(TextIDPolicyActions));
				_tabCtrl.AddTab(this.GetText(TextIDAllPlugins));
				_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 31));

				// Only the Services tab stays visible. The other panels exist, but their tabs are
				// hidden.
				_tabCtrl.TabVisibleState(TabIDMailProcessors, false);
				_tabCtrl.TabVisibleState(TabIDMailFilters, false);
				_tabCtrl.TabVisibleState(TabIDPolicyActions, false);
				_tabCtrl.TabVisibleState(TabIDHelp, false);
				_tabCtrl.TabVisibleState(TabIDAllPlugins, false);

				// ShowPage also sets DoDataBind, so the first request always binds the service
				// list.
				ShowPage(TabIDServices);

				_repPluginServices.LanguageID = this.LanguageID;

				this._autocompleteUsergroupSelector.UsergroupID = this.UsergroupID;
				this._autocompleteUsergroupSelector.LanguageID = this.LanguageID;
			}


			// Adjust the administration state of the page.
			this.SetPageAdministrationState();
		}

		/// <summary>
		/// Adjusts the administration state of the page.
		/// </summary>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			_repPluginServices.AdministrationState = adminAllowed;
		}

		#endregion
		#region Page initialization

		/// <summary>
		/// Initializes the component by associating event handlers.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			// The handlers are attached before base.OnInit, so they are in place before the tab
			// control and repeater can raise events.
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this.HandleTabCtrlClick);
			_repPluginServices.PluginToggleServiceStateClick += new EventHandler(this.HandlePluginToggleServiceStateClick);
			_repPluginServices.PluginConfigureClick += new EventHandler(this.HandlePluginConfigureClick);

			this._autocompleteUsergroupSelector.OnSelectionChanged += new SMTP.Administration.Controls.BaseUsergroupSelector.OnSelectionChangedDelegate(_autocompleteUsergroupSelector_OnSelectionChanged);
		}

		private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
		{
			// The new usergroup is applied, and the rebind is deferred to OnPreRender so it sees
			// the updated UsergroupID.
			this.UsergroupID = usergroupID;
			this.DoDataBind = true;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}

		/// <summary>
		/// Event handler invoked when the CONFIGURE button in the plugin list is clicked.
		/// </summary>
		private void HandlePluginConfigureClick(object sender, EventArgs e)
		{
			ExImageButton imageButton = sender as ExImageButton;
			if (imageButton != null)
			{
				_dlgConfigurePluginService.UsergroupID = this.UsergroupID;
				_dlgConfigurePluginService.LanguageID = this.LanguageID;

				// CommandArgument must be a GUID string. Anything else makes the Guid constructor
				// throw.
				_dlgConfigurePluginService.PluginServiceGUID = new Guid(imageButton.CommandArgument);
				_dlgConfigurePluginService.SecurityType = this.SecurityType;
				_dlgConfigurePluginService.Visible = true;
				// This makes the dialog reload its settings for the selected service instead of
				// keeping its previous state.
				_dlgConfigurePluginService.InitializeDialog = true;
			}
		}
		/// <summary>
		/// Event handler invoked when the START or STOP button in the plugin list is clicked.
		/// </summary>
		private void HandlePluginToggleServiceStateClick(object sender, EventArgs e)
		{
			ExImageButton imageButton = sender as ExImageButton;
			if (imageButton != null)
			{
				// The command argument is constructed by PluginGUID:COMMAND (where command can be START or STOP)
				string constructedCommand = imageButton.CommandArgument;
				int indexOfColon = constructedCommand.IndexOf(":");

				// Parse the parameters from the argument
				Guid pluginServiceGUID = new Guid(constructedCommand.Substring(0, indexOfColon));
				// Everything after the first colon is the command. For example, "…-4614:STOP"
				// gives "STOP".
				string command = constructedCommand.Substring(indexOfColon + 1);

				// Check the command and execute it
				if (command == "START")
					SMTPAdministrationFactory.Current.StartPluginService(pluginServiceGUID);
				else if (command == "STOP")
					SMTPAdministrationFactory.Current.StopPluginService(pluginServiceGUID);

				// Ensure that the cache manager has loaded the latest settings.
				CacheManager.ClearInstallationDetails();

				// Rebind data - which will also update the button text
				this.DoDataBind = true;
			}
		}

		/// <summary>
		/// Catches the clicks in the tab control and navigates to the selected page.
		/// </summary>
		private void HandleTabCtrlClick(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			// The tab ID arrives as an object and is converted to an int that is used as a TabID
			// constant.
			ShowPage(Convert.ToInt32(e.TabID));
		}
		#endregion
		#region Page navigation

		/// <summary>
		/// Shows the page belonging to the selected tab.
		/// </summary>
		private void ShowPage(int index)
		{
			_tabCtrl.SelectedIndex = index;

			// Special case for the all plugins tab
			if (index == TabIDServices || index == TabIDAllPlugins)
				this._plcPluginServices.Visible = true;
			else
				this._plcPluginServices.Visible = false;

			if (index == TabIDMailProcessors || index == TabIDAllPlugins)
				this._plcPluginMailProcessors.Visible = true;
			else
				this._plcPluginMailProcessors.Visible = false;

			this._plcPluginMailFilters.Visible = (index == TabIDMailFilters);
			this._plcPluginPolicyActions.Visible = (index == TabIDPolicyActions);
			this._plcPluginHelp.Visible = (index == TabIDHelp);
			
			// A tab change always rebinds, because the visible panels, and so the data to bind,
			// may have changed.
			this.DoDataBind = true;
		}



		#endregion
		#region Data binding

		/// <summary>
		/// Only visible panels are bound, so hidden tabs cost no data access.
		/// </summary>
		private void BindData()
		{
			if (_plcPluginServices.Visible)
				BindPluginServiceData();
			if (_plcPluginMailProcessors.Visible)
				BindPluginMailProcessorData();
			if (_plcPluginMailFilters.Visible)
				BindPluginMailFilterData();
			if (_plcPluginPolicyActions.Visible)
				BindPluginPolicyActionData();
		}

		/// <summary>
		/// Binds data for the plugin service information.
		/// </summary>
		private void BindPluginServiceData()
		{
			// GetInstallationDetails(true) takes its data from CacheManager, which the START/STOP
			// handler clears first so the states read here are current.
			InstallationDetailsEx installationDetails = CacheManager.GetInstallationDetails(true);

			List<System.Data.DataRow> availableServices = new List<System.Data.DataRow>(installationDetails.PluginService.Count);

			foreach (InstallationDetails.PluginServiceRow pluginRow in installationDetails.PluginService.Rows)
			{
				// A service is listed only if it has an admin type and VisibleTo contains every
				// bit of SecurityType. For example, SecurityType 2 with VisibleTo 3 is listed, but
				// with VisibleTo 1 it is not. A SecurityType of 0 matches every row.
				if (!pluginRow.IsNull("PluginAdminTypeName") && (pluginRow.VisibleTo & (int)this.SecurityType) == (int)this.SecurityType)
				{
					availableServices.Add(pluginRow);
				}
			}

			this._repPluginServices.DataSource = availableServices;
			this._repPluginServices.DataBind();
		}
		/// <summary>
		/// Binds data for the plugin mail processor information.
		/// </summary>
		private void BindPluginMailProcessorData()
		{
		}
		/// <summary>
		/// Binds data for the plugin mail filter information.
		/// </summary>
		private void BindPluginMailFilterData()
		{
		}

		/// <summary>
		/// Binds data for the plugin policy action information.
		/// </summary>
		private void BindPluginPolicyActionData()
		{
		}


		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// The bind happens here, after all postback event handlers have run, so it sees their
			// final state and the flag set by any of them.
			if (DoDataBind)
			{
				this.BindData();
			}

			// Visibility is re-evaluated on every request, because it depends on the current
			// usergroup count and administrator status.
			_autocompleteUsergroupSelector.Visible = (SMTPSecurityManager.IsSolutionAdministrator && CacheManager.GetUsergroups(true).Count != 2);

			// Ensure that the title is set correctly.
			_ctrlContentTitle.Initialize(string.Format("{0} :: {1}", this.GetText(Plugins.TextIDPageTitle), this._tabCtrl.SelectedText), HelpID, this.LanguageID);

			// If the help is selected - set the help description
			if (_plcPluginHelp.Visible)
				_lblHelpDescription.Text = this.GetText(Plugins.TextIDHelpDescription);
		}
	}

}
