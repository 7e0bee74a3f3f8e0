/*
 * Builds and drives a modal dialog for creating or editing an SMTP user group. BuildPage assembles
 * four tab panels (general configuration, Active Directory membership rules, allowed plug-ins and
 * help) from literal HTML and child controls. OnInitializeDialog fills those panels from the
 * cached user group, or from the global user group as a template when a new group is being
 * created. The save button runs ValidateData and then SaveChanges. Values that must survive
 * postbacks live in ViewState: whether the group is new, whether it is disabled, and the
 * membership evaluation type loaded at start. When the Active Directory membership rule changes,
 * saving waits for a yes/no message box whose close handler calls SaveChanges with or without a
 * membership recomputation. Every successful write clears the affected caches and closes the
 * dialog with a result string.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Administration.Controls.Plugin;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Builds only on what the base dialog exposes: UsergroupID, LanguageID, SecurityType, Title,
	/// Close, the bottom button cells and the BuildPage and OnInitializeDialog overrides. This
	/// class creates, loads and saves the user-group form.
	/// </summary>
	public sealed class ModalDialogConfigureUsergroup :
		SecureModalDialog
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 600;
		/// <summary>
		/// Result strings passed to Close so the opening page can tell a creation, an edit needing
		/// a grid refresh, and a deletion apart. RESULT_USERGROUP_DELETED is also the value
		/// compared against the delete-confirmation dialog's result.
		/// </summary>
		public const string RESULT_USERGROUP_CREATED = "CREATED";
		public const string RESULT_REFRESH_DATAGRID = "REFRESH";
		public const string RESULT_USERGROUP_DELETED = "DELETE";
		/// <summary>
		/// Shared GroupName that makes the three membership radio buttons render as one mutually
		/// exclusive group.
		/// </summary>
		private const string RADIOGROUP_ORGANIZATIONAL_UNITS = "RDBGRPOU";

		private const int DEFALT_PLUGIN_LIST_WIDTH_PIXELS = 200;
		private const int DEFAULT_PLUGIN_LIST_HEIGHT_PIXELS = 150;

		private const int DEFAULT_ORGANIZATIONAL_UNITS_WIDTH_PIXELS = 200;
		private const int DEFAULT_ORGANIZATIONAL_UNITS_HEIGHT_PIXELS = 150;

		private const int DEFAULT_TOPDOMAIN_LIST_WIDTH_PIXELS = 150;
		private const int DEFAULT_TOPDOMAIN_LIST_HEIGHT_PIXELS = 75;

		/// <summary>
		/// Tab indexes in the order AddTab is called in BuildPage. SetSelectedTabIndex and
		/// OnPreRender depend on this order, so reordering the AddTab calls means renumbering these
		/// constants.
		/// </summary>
		private const int TabIDConfiguration = 0;
		private const int TabIDActiveDirectory = 1;
		private const int TabIDPlugins = 2;
		private const int TabIDHelp = 3;

		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancelChanges;
		private ExImageButton _btnDeleteUsergroup;
		private ExImageButton _btnEnableUsergroup;
		private ModalDialogDeleteUsergroup _dlgDeleteUsergroup;
		private TabCtrl _tabCtrl;
		private ExTextBox _txtName;
		private ExTextBox _txtStatisticalMoneyRatio;
		private ExTextBox _txtAdministrationModuleAddress;
		private ExTextBox _txtAdministrationModulePort;
		private DropDownList _ddlAdministrationModuleProtocol;
		private ExTextBox _txtSystemFromAddress;
		private DropDownList _ddlStatisticalCurrencySymbol;
		private LanguageSelector _lngSelector;
		private CheckBox _chkSpamFiltering;
		private CheckBox _chkVirusFiltering;
		/// <summary>
		/// Sits between the tab header and the panels inside the outer table. SetErrorMessage fills
		/// it with a whole table row, so it starts as an empty literal and renders nothing until a
		/// check fails.
		/// </summary>
		private LiteralControl _errorMsg;
		private ExTextBox _txtCompanyName;
		private ExTextBox _txtCompanyContactFullName;
		private ExTextBox _txtCompanyContactEmail;
		/// <summary>
		/// List one holds installed plug-ins that are not allowed; list two holds the allowed ones.
		/// SaveChanges reads only list two.
		/// </summary>
		private DualListbox _lstPlugins;
		private ModalDialogMessageBox _dlgActiveDirectoryUpdateUsersBasedOnCriteria;
		private ExTextBox _txtAddTopDomain;
		private ExImageButton _btnAddTopDomain;
		private ExImageButton _btnRemoveTopDomain;
		private ListBox _lstTopDomains;
		private CheckBox _chkEnableNewPluginsAutomatically;
		private Literal _litUsergroupCreated;
		private TimeZoneSelector _timeZoneSelector;

		/// <summary>
		/// Tree of organizational units whose Criteria property is both loaded in
		/// OnInitializeDialog and read back in ValidateData and SaveChanges. It is enabled only
		/// while the organizational-unit option is selected.
		/// </summary>
		private UsergroupCriteriaSelector _checkboxTreeOrganizationalUnits;
		private RadioButton _rdbNoAutomaticUserMembershipDetermination;
		private RadioButton _rdbDetermineAllNewUsers;
		private RadioButton _rdbDetermineUserMembershipBasedOnOrganizationalUnits;

		/// <summary>
		/// Plain containers, one per tab. SetSelectedTabIndex toggles their Visible flags so that
		/// only the selected tab's panel renders.
		/// </summary>
		private Control _plcConfiguration;
		private Control _plcActiveDirectory;
		private Control _plcPlugins;
		private Control _plcHelp;
		

		public ModalDialogConfigureUsergroup()
		{
			Width = Unit.Pixel( DEFAULT_WIDTH_IN_PIXELS );
			Height = Unit.Pixel( DEFAULT_HEIGHT_IN_PIXELS );
		}

		/// <summary>
		/// Evaluation type the group had when the dialog was loaded. It is kept in ViewState so
		/// ValidateData can compare it with the radio selection on a later postback. It falls back
		/// to no automatic membership when nothing was stored.
		/// </summary>
		private ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum OriginalEvaluationType
		{
			get
			{
				object o = ViewState[ "OriginalEvaluationType" ];
				if ( o == null )
				{
					return ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.NoAutomaticUserMembershipDetermination;
				}
				else
				{
					return (ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum) o;
				}
			}
			set
			{
				ViewState[ "OriginalEvaluationType" ] = value;
			}
		}

		/// <summary>
		/// Defaults to true when ViewState holds nothing, so a dialog whose caller never sets it
		/// behaves as a create dialog. BuildPage, OnInitializeDialog, ValidateData, SaveChanges and
		/// the delete handler all branch on it, so it has to be set before the dialog is built.
		/// </summary>
		public bool CreateNewUsergroup
		{
			get
			{
				object o = ViewState[ "CreateNewUsergroup" ];
				if ( o == null )
				{
					return true;
				}
				else
				{
					return Convert.ToBoolean( o );
				}
			}
			set
			{
				ViewState[ "CreateNewUsergroup" ] = value;
			}
		}

		/// <summary>
		/// Set in OnInitializeDialog when the loaded group has a DeleteTime, and cleared by the
		/// enable button. OnPreRender uses it to decide whether the enable button is shown.
		/// </summary>
		private bool DisabledUsergroup
		{
			get
			{
				object o = ViewState[ "DisabledUsergroup" ];
				if ( o == null )
				{
					return false;
				}
				else
				{
					return Convert.ToBoolean( o );
				}
			}

			set
			{
				ViewState[ "DisabledUsergroup" ] = value;
			}
		}

		protected override void CreateChildControls()
		{
			// Title is composed before base.CreateChildControls runs because the header row
			// written in BuildPage reads Title. The second text switches between the create and
			// edit wording.
			Title = ConfigureUsergroupTextResources.GetText( 2, LanguageID ) +
				" :: " + ConfigureUsergroupTextResources.GetText( ( CreateNewUsergroup ) ? 1 : 0,
				LanguageID );

			base.CreateChildControls();

			// Marks the children as built, so later EnsureChildControls calls, such as the one in
			// SaveChanges, do not build them again.
			ChildControlsCreated = true;
		}

		protected override void BuildPage()
		{
			// Without generator permission, nothing is created: every control field stays null and
			// the dialog renders empty.
			if ( !AppSessionInfo.HasPermissionToGenerator( false, false, false ) )
			{
				return;
			}

			_errorMsg = new LiteralControl( "" );

			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			// These four AddTab calls define tab indexes 0 to 3, which must match the TabID
			// constants.
			_tabCtrl.AddTab( Common.Resources.Text.CommonPhrases.GetText( LanguageID, 37 ) );
			_tabCtrl.AddTab( Common.Resources.Text.CommonPhrases.GetText( LanguageID, DEFAULT_TOPDOMAIN_LIST_HEIGHT_PIXELS ) );
			_tabCtrl.AddTab( Common.Resources.Text.CommonPhrases.GetText( LanguageID, 73 ) );
			_tabCtrl.AddTab( Common.Resources.Text.CommonPhrases.GetText( LanguageID, 31 ) );
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler( _tabCtrl_Click );

			_txtName = new ExTextBox();
			_txtName.ID = "_txtName";
			_txtName.WaterMarkText = ConfigureUsergroupTextResources.GetText( 3, LanguageID );
			_txtName.Width = Unit.Percentage( 99d );

			_ddlAdministrationModuleProtocol = new DropDownList();
			_ddlAdministrationModuleProtocol.ID = "_ddlAdministrationModuleProtocol";
			// HTTP is the only protocol offered. OnInitializeDialog selects it by the text in
			// front of "://" in the stored address, and SaveChanges writes the item text back in
			// front of "://".
			_ddlAdministrationModuleProtocol.Items.Add( new ListItem( "HTTP", "HTTP" ) );

			_timeZoneSelector = new TimeZoneSelector();
			_timeZoneSelector.ID = "_timeZoneSelector";

			_txtAdministrationModuleAddress = new ExTextBox();
			_txtAdministrationModuleAddress.ID = "_txtAdministrationModuleAddress";
			_txtAdministrationModuleAddress.WaterMarkText = ConfigureUsergroupTextResources.GetText( 4, LanguageID );
			_txtAdministrationModuleAddress.Width = Unit.Percentage( 99d );

			_txtAdministrationModulePort = new ExTextBox();
			_txtAdministrationModulePort.ID = "_txtAdministrationModulePort";
			_txtAdministrationModulePort.WaterMarkText = ConfigureUsergroupTextResources.GetText( 5, LanguageID );
			_txtAdministrationModulePort.Width = Unit.Pixel( 40 );

			_txtSystemFromAddress = new ExTextBox();
			_txtSystemFromAddress.ID = "_txtSystemFromAddress";
			_txtSystemFromAddress.WaterMarkText = ConfigureUsergroupTextResources.GetText( 6, LanguageID );
			_txtSystemFromAddress.Width = Unit.Percentage( 99d );

			_ddlStatisticalCurrencySymbol = new DropDownList();
			_ddlStatisticalCurrencySymbol.ID = "_ddlStatisticalCurrencySymbol";

			_lngSelector = new LanguageSelector();
			_lngSelector.ID = "_lngSelector";

			_chkSpamFiltering = new CheckBox();
			_chkSpamFiltering.ID = "_chkSpamFiltering";
			_chkVirusFiltering = new CheckBox();
			_chkVirusFiltering.ID = "_chkVirusFiltering";

			// The confirmation dialog for deleting a group that still has users. Its close handler
			// forwards a deletion result to this dialog's own Close.
			_dlgDeleteUsergroup = new ModalDialogDeleteUsergroup();
			_dlgDeleteUsergroup.ID = "_dlgDeleteUsergroup";
			_dlgDeleteUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgDeleteUsergroup_OnModalDialogClose );

			_txtStatisticalMoneyRatio = new ExTextBox();
			_txtStatisticalMoneyRatio.ID = "_txtStatisticalMoneyRatio";
			_txtStatisticalMoneyRatio.WaterMarkText = ConfigureUsergroupTextResources.GetText( 12, LanguageID );
			_txtStatisticalMoneyRatio.Width = Unit.Percentage( 99d );

			_txtCompanyName = new ExTextBox();
			_txtCompanyName.ID = "_txtCompanyName";
			_txtCompanyName.Width = Unit.Percentage( 99d );

			_txtCompanyContactFullName = new ExTextBox();
			_txtCompanyContactFullName.ID = "_txtCompanyContactFullName";
			_txtCompanyContactFullName.Width = Unit.Percentage( 99d );

			_txtCompanyContactEmail = new ExTextBox();
			_txtCompanyContactEmail.ID = "_txtCompanyContactEmail";
			_txtCompanyContactEmail.Width = Unit.Percentage( 99d );

			_txtAddTopDomain = new ExTextBox();
			_txtAddTopDomain.ID = "_txtAddTopDomain";
			_txtAddTopDomain.Width = Unit.Percentage( 99d );
			_txtAddTopDomain.WaterMarkText = ConfigureUsergroupTextResources.GetText( 32, LanguageID );

			_btnAddTopDomain = new ExImageButton();
			_btnAddTopDomain.ID = "_btnAddTopDomain";
			_btnAddTopDomain.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID, 3 );
			_btnAddTopDomain.Click += new EventHandler( _btnAddTopDomain_Click );

			_btnRemoveTopDomain = new ExImageButton();
			_btnRemoveTopDomain.ID = "_btnRemoveTopDomain";
			_btnRemoveTopDomain.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID, 4 );
			_btnRemoveTopDomain.Click += new EventHandler( _btnRemoveTopDomain_Click );
			_btnRemoveTopDomain.Style[ "vertical-align" ] = "top";
			_btnRemoveTopDomain.Style[ "padding-left" ] = "4px";

			// Multiple selection lets _btnRemoveTopDomain_Click remove several domains in one
			// click.
			_lstTopDomains = new ListBox();
			_lstTopDomains.ID = "_lstTopDomains";
			_lstTopDomains.Width = Unit.Pixel( 150 );
			_lstTopDomains.Height = Unit.Pixel( DEFAULT_TOPDOMAIN_LIST_HEIGHT_PIXELS );
			_lstTopDomains.SelectionMode = ListSelectionMode.Multiple;

			_btnSaveChanges = new ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID, 0 );
			_btnSaveChanges.Click += new EventHandler( _btnSaveChanges_Click );

			_btnCancelChanges = new ExImageButton();
			_btnCancelChanges.ID = "_btnCancelChanges";
			_btnCancelChanges.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID, 1 );
			_btnCancelChanges.Click += new EventHandler( _btnCancelChanges_Click );

			_btnEnableUsergroup = new ExImageButton();
			_btnEnableUsergroup.ID = "_btnEnableUsergroup";
			_btnEnableUsergroup.Text = ConfigureUsergroupTextResources.GetText( 46, LanguageID );
			_btnEnableUsergroup.Click += new EventHandler( _btnEnableUsergroup_Click );
			// Hidden by default; OnPreRender shows it only for a disabled group that is not the
			// default group.
			_btnEnableUsergroup.Visible = false;

			// The delete button exists only when editing, and it is disabled for the default
			// group. btnDeleteUsergroup_Click repeats these checks on the server, so a disabled
			// button cannot delete anything.
			if ( CreateNewUsergroup == false )
			{
				_btnDeleteUsergroup = new ExImageButton();
				_btnDeleteUsergroup.ID = "_btnDeleteUsergroup";
				_btnDeleteUsergroup.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID, 2 );
				_btnDeleteUsergroup.Click += new EventHandler( btnDeleteUsergroup_Click );
				_btnDeleteUsergroup.Enabled = ( UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID );
			}

			_lstPlugins = new DualListbox();
			_lstPlugins.ID = "_lstPlugins";
			_lstPlugins.ListBoxWidth = Unit.Pixel( DEFALT_PLUGIN_LIST_WIDTH_PIXELS );
			_lstPlugins.ListBoxHeight = Unit.Pixel( DEFAULT_PLUGIN_LIST_HEIGHT_PIXELS );
			_lstPlugins.AddListBoxHeader = ConfigureUsergroupTextResources.GetText( 23, LanguageID );
			_lstPlugins.RemoveListBoxHeader = ConfigureUsergroupTextResources.GetText( 24, LanguageID );

			_checkboxTreeOrganizationalUnits = new UsergroupCriteriaSelector();
			_checkboxTreeOrganizationalUnits.ID = "_checkboxTreeOrganizationalUnits";

			_rdbNoAutomaticUserMembershipDetermination = new RadioButton();
			_rdbNoAutomaticUserMembershipDetermination.ID = "_rdbNoAutomaticUserMembershipDetermination";
			_rdbNoAutomaticUserMembershipDetermination.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			_rdbNoAutomaticUserMembershipDetermination.Text = ConfigureUsergroupTextResources.GetText( 49, LanguageID );
			// AutoPostBack makes every change of membership mode post back at once, so
			// _rdbOrganizationalUnit_CheckedChanged can enable or disable the organizational-unit
			// tree before the user goes on.
			_rdbNoAutomaticUserMembershipDetermination.AutoPostBack = true;
			_rdbNoAutomaticUserMembershipDetermination.CheckedChanged += new EventHandler( _rdbOrganizationalUnit_CheckedChanged );

			_rdbDetermineAllNewUsers = new RadioButton();
			_rdbDetermineAllNewUsers.ID = "_rdbDetermineAllUsers";
			_rdbDetermineAllNewUsers.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			_rdbDetermineAllNewUsers.Text = ConfigureUsergroupTextResources.GetText( 50, LanguageID );
			_rdbDetermineAllNewUsers.AutoPostBack = true;
			_rdbDetermineAllNewUsers.CheckedChanged += new EventHandler( _rdbOrganizationalUnit_CheckedChanged );

			_rdbDetermineUserMembershipBasedOnOrganizationalUnits = new RadioButton();
			_rdbDetermineUserMembershipBasedOnOrganizationalUnits.ID = "_rdbDetermineUserMembershipBasedOnOrganizationalUnits";
			_rdbDetermineUserMembershipBasedOnOrganizationalUnits.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			_rdbDetermineUserMembershipBasedOnOrganizationalUnits.Text = ConfigureUsergroupTextResources.GetText( 51, LanguageID );
			_rdbDetermineUserMembershipBasedOnOrganizationalUnits.AutoPostBack = true;
			_rdbDetermineUserMembershipBasedOnOrganizationalUnits.CheckedChanged += new EventHandler( _rdbOrganizationalUnit_CheckedChanged );

			// A yes/no question that stays hidden until _btnSaveChanges_Click finds a changed
			// membership rule. Its answer decides whether SaveChanges recomputes membership.
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria = new ModalDialogMessageBox();
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.ID = "_dlgActiveDirectoryUpdateUsersBasedOnCriteria";
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.Title = ConfigureUsergroupTextResources.GetMultipleEntryText( 29, 0, LanguageID );
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.Message = ConfigureUsergroupTextResources.GetMultipleEntryText( 29, 1, LanguageID );
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.Visible = false;
			_dlgActiveDirectoryUpdateUsersBasedOnCriteria.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgActiveDirectoryUpdateUsersBasedOnCriteria_OnModalDialogClose );

			_chkEnableNewPluginsAutomatically = new CheckBox();
			_chkEnableNewPluginsAutomatically.ID = "_chkEnableNewPluginsAutomatically";
			_chkEnableNewPluginsAutomatically.Text = ConfigureUsergroupTextResources.GetText( 37, LanguageID );

			_plcConfiguration = new Control();
			_plcConfiguration.ID = "_plcConfiguration";

			_plcActiveDirectory = new Control();
			_plcActiveDirectory.ID = "_plcActiveDirectory";

			_plcPlugins = new Control();
			_plcPlugins.ID = "_plcPlugins";

			_plcHelp = new Control();
			_plcHelp.ID = "_plcHelp";

			// Each row literal closes the previous cell and row and opens the next one, so the
			// literals and controls must be added in exactly this order. The grid has six columns
			// so that the address row fits protocol, separator, host, colon and port side by side.
			_plcConfiguration.Controls.Add( new LiteralControl(
				"<table cellpadding=\"4\" cellspacing=\"4\" " +
				"style=\"border-width:0px;width:100%;\">" ) );

			//Name
			_plcConfiguration.Controls.Add( new LiteralControl(
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 8, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtName );

			//Company name
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 19, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtCompanyName );

			//Company contact name
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 20, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtCompanyContactFullName );

			//Company contact email
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 21, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtCompanyContactEmail );


			//System from address row.
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 10, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtSystemFromAddress );

			//TopDomains for outgoing emails (only visible for the specific tab)
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + ConfigureUsergroupTextResources.GetText( 31, LanguageID ) +
				":</td><td style=\"width:100%;\" colspan=\"5\">" ) );
			// The current top-domain list and its remove button share one cell. The add text box
			// and add button follow in the next row.
			_plcConfiguration.Controls.Add( _lstTopDomains );
			_plcConfiguration.Controls.Add( _btnRemoveTopDomain );

			//TopDomains
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + ConfigureUsergroupTextResources.GetText( 30, LanguageID ) +
				":</td><td style=\"width:100%;\" colspan=\"3\">" ) );
			_plcConfiguration.Controls.Add( _txtAddTopDomain );
			_plcConfiguration.Controls.Add( new LiteralControl(
				"<br/>" +
				"<span style=\"" +
				"font-size:80%;" +
				"font-style:italic;" +
				"\">" + ConfigureUsergroupTextResources.GetText( 35, LanguageID ) +
				"</span>" +
				"</td><td colspan=\"2\" style=\"vertical-align:top;\">" ) );
			_plcConfiguration.Controls.Add( _btnAddTopDomain );


			//Administration module address row
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 9, LanguageID ) +
				":</td><td>" ) );
			// Protocol, "://", host, ":" and port occupy five separate cells. Together with the
			// label cell they fill the six-column grid.
			_plcConfiguration.Controls.Add( _ddlAdministrationModuleProtocol );
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td><td style=\"width:1px;\">://</td><td style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _txtAdministrationModuleAddress );
			_plcConfiguration.Controls.Add( new LiteralControl(
				"</td><td style=\"white-space:nowrap;width:1px;\">:</td><td>" ) );
			_plcConfiguration.Controls.Add( _txtAdministrationModulePort );


			//Statistical calculation row
			_plcConfiguration.Controls.Add( new LiteralControl(
				 "</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 11, LanguageID ) +
				":</td><td style=\"width:100%;\" colspan=\"3\">" ) );
			_plcConfiguration.Controls.Add( _txtStatisticalMoneyRatio );
			_plcConfiguration.Controls.Add( new LiteralControl( "</td><td colspan=\"2\">" ) );
			_plcConfiguration.Controls.Add( _ddlStatisticalCurrencySymbol );


			//Culture (GUI language) row
			_plcConfiguration.Controls.Add( new LiteralControl(
				 "</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 7, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _lngSelector );


			//Spam filtering
			_plcConfiguration.Controls.Add( new LiteralControl(
				 "</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 25, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			// Each filtering check box is preceded by an icon image. The check boxes carry no text
			// of their own.
			_plcConfiguration.Controls.Add( new LiteralControl(
				"<img src=\"images/pellaloricon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;" ) );
			_plcConfiguration.Controls.Add( _chkSpamFiltering );
			_plcConfiguration.Controls.Add( new LiteralControl(
				"&nbsp;&nbsp;<img src=\"images/virusfightericon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;" ) );
			_plcConfiguration.Controls.Add( _chkVirusFiltering );


			//Timestamps
			_plcConfiguration.Controls.Add( new LiteralControl(
				 "</td></tr>" +
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 48, LanguageID ) +
				":</td><td colspan=\"5\" style=\"width:100%;\">" ) );
			_plcConfiguration.Controls.Add( _timeZoneSelector );

			//Closing the table
			_plcConfiguration.Controls.Add( new LiteralControl( "</td></tr></table>" ) );
			_plcConfiguration.Controls.Add( _dlgDeleteUsergroup );

			// Active Directory
			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"<table cellpadding=\"4\" cellspacing=\"4\" " +
				"style=\"border-width:0px;width:100%;\">" ) );

			// The Active Directory panel holds a caption, the three mutually exclusive membership
			// radio buttons, and then the organizational-unit tree in its own row.
			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"<tr><td style=\"white-space:nowrap;\">" + ConfigureUsergroupTextResources.GetText( 28, LanguageID ) +
				"</td></tr>" ) );

			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"<tr><td>" ) );
			_plcActiveDirectory.Controls.Add( _rdbNoAutomaticUserMembershipDetermination );
			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"<br/>" ) );
			_plcActiveDirectory.Controls.Add( _rdbDetermineAllNewUsers );
			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"<br/>" ) );
			_plcActiveDirectory.Controls.Add( _rdbDetermineUserMembershipBasedOnOrganizationalUnits );
			_plcActiveDirectory.Controls.Add( new LiteralControl(
				"</tr></td>" +
				"<tr><td>" ) );
			_plcActiveDirectory.Controls.Add( _checkboxTreeOrganizationalUnits );

			_plcActiveDirectory.Controls.Add( new LiteralControl(
				 "</td></tr></table>" ) );

			// Plugins
			_plcPlugins.Controls.Add( new LiteralControl(
				"<table cellpadding=\"4\" cellspacing=\"4\" " +
				"style=\"border-width:0px;width:100%;\">" ) );

			// The plug-in panel holds a caption, the dual list box, and the check box that
			// controls whether plug-ins installed later are enabled for the group automatically.
			_plcPlugins.Controls.Add( new LiteralControl(
				"<tr>" +
				"<td style=\"white-space:nowrap;\">" +
				ConfigureUsergroupTextResources.GetText( 22, LanguageID ) +
				"</td></tr>" +
				"" ) );
			_plcPlugins.Controls.Add( new LiteralControl(
				"<tr><td>" ) );
			_plcPlugins.Controls.Add( _lstPlugins );
			_plcPlugins.Controls.Add( new LiteralControl(
				"</td></tr><tr><td>" ) );
			_plcPlugins.Controls.Add( _chkEnableNewPluginsAutomatically );
			_plcPlugins.Controls.Add( new LiteralControl(
				"</td></tr></table>" ) );

			// Helpfile
			_plcHelp.Controls.Add( new LiteralControl( "<table cellpadding=\"4\" cellspacing=\"4\" " +
				"style=\"border-width:0px;width:100%;\">" +
				"<tr>" +
				"<td>" +
				ConfigureUsergroupTextResources.GetText( 13, LanguageID ) +
				"</td></tr></table>" ) );

			// Add the controls to the page.
			Controls.Add( new LiteralControl( "<table cellpadding=\"0\" cellspacing=\"0\" " +
				"style=\"width:100%;border-width:0px;\">" ) );

			// The header row shows the Title composed in CreateChildControls.
			Controls.Add( new LiteralControl(
				"<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + Title + "</td></tr>" +
				"<tr><td style=\"padding:0px 4px;\">" ) );

			Controls.Add( _tabCtrl );
			Controls.Add( new LiteralControl(
				"</td></tr>" +
				"<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\">" +
				"<img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>" ) );

			// The error literal is placed after the tab row and before the panels, so a message
			// appears above whichever panel is visible.
			Controls.Add( _errorMsg );

			Controls.Add( new LiteralControl( "<tr><td>" ) );
			// All four panels are always added. Visibility, not membership in Controls, decides
			// which one renders.
			Controls.Add( _plcConfiguration );
			Controls.Add( _plcActiveDirectory );
			Controls.Add( _plcPlugins );
			Controls.Add( _plcHelp );
			Controls.Add( _dlgActiveDirectoryUpdateUsersBasedOnCriteria );
			Controls.Add( new LiteralControl( "</td></tr></table>" ) );

			// Same condition as the creation of the delete button above, because the field is null
			// when a new group is being created.
			if ( CreateNewUsergroup == false )
			{
				LeftBottomCell.Controls.Add( _btnDeleteUsergroup );
			}
			LeftBottomCell.Controls.Add( new LiteralControl( "&nbsp;" ) );
			LeftBottomCell.Controls.Add( _btnEnableUsergroup );

			RightBottomCell.Controls.Add( _btnSaveChanges );
			RightBottomCell.Controls.Add( new LiteralControl( "&nbsp;" ) );
			RightBottomCell.Controls.Add( _btnCancelChanges );

			// Setup dual list-box for plug-in management.
			_lstPlugins.AddButtonText = " << ";
			_lstPlugins.RemoveButtonText = " >> ";
			_lstPlugins.SelectionMode = ListSelectionMode.Multiple;

			// Registers, under the key FIXINPUTTEXTWIDTH, a jQuery ready handler that calls
			// FixInputText on the client.
			ASPNetHelper.RegisterClientScriptBlock( Page, "FIXINPUTTEXTWIDTH",
				"jQuery(document).ready(function(){jQuery.FixInputText();});", int.MaxValue );

			// Pressing Enter in the add-domain text box triggers the add button instead of another
			// button in the dialog.
			ASPNetHelper.RegisterDefaultButton( _txtAddTopDomain, _btnAddTopDomain );
		}

		/// <summary>
		/// Enables the organizational-unit tree only for the organizational-unit option.
		/// OnInitializeDialog also calls this handler directly, passing the matching radio button
		/// as sender, to set the initial state. A sender that is none of the three radio buttons
		/// changes nothing.
		/// </summary>
		private void _rdbOrganizationalUnit_CheckedChanged( object sender, EventArgs e )
		{
			if ( sender == _rdbDetermineUserMembershipBasedOnOrganizationalUnits )
			{
				_checkboxTreeOrganizationalUnits.Enabled = true;
			}
			else if ( sender == _rdbNoAutomaticUserMembershipDetermination )
			{
				_checkboxTreeOrganizationalUnits.Enabled = false;
			}
			else if ( sender == _rdbDetermineAllNewUsers )
			{
				_checkboxTreeOrganizationalUnits.Enabled = false;
			}
		}

		private void _btnEnableUsergroup_Click( object sender, EventArgs e )
		{
			// Reads the group from the cache and clears DeleteTime back to DateTime.MinValue,
			// which OnInitializeDialog treats as not disabled. The group is then written straight
			// away, independently of the Save button.
			IUsergroup usergroup = CacheManager.GetUsergroups( true ).GetUsergroup( UsergroupID );

			usergroup.DeleteTime = DateTime.MinValue;
			// Cleared here so that the following OnPreRender hides the enable button again.
			DisabledUsergroup = false;

			SMTPAdministrationFactory.Current.UpdateUsergroup( usergroup );
		}

		private void _btnRemoveTopDomain_Click( object sender, EventArgs e )
		{
			// Removal only edits the list box. The stored TopDomains change only when SaveChanges
			// copies the list box into the group.
			if ( AppSessionInfo.HasPermissionToEditConfiguration( false ) == false )
			{
				return;
			}

			// Selected items are collected first because removing entries from Items while
			// enumerating it with foreach would throw.
			List<ListItem> domainsToBeDeleted = new List<ListItem>( _lstTopDomains.Items.Count );
			foreach ( ListItem item in _lstTopDomains.Items )
			{
				if ( item.Selected == true )
				{
					domainsToBeDeleted.Add( item );
				}
			}

			foreach ( ListItem item in domainsToBeDeleted )
			{
				_lstTopDomains.Items.Remove( item );
			}
		}

		/// <summary>
		/// Adds a trimmed, lower-cased domain to the list after two checks:
		/// MailStrategy.ValidateWildcardDomain must accept it, and it must not already be claimed.
		/// For example, the input " Sales.Local " becomes "sales.local". It is rejected with
		/// message 34 if the list box or another group already holds "sales.local".
		/// </summary>
		private void _btnAddTopDomain_Click( object sender, EventArgs e )
		{
			if ( AppSessionInfo.HasPermissionToEditConfiguration( false ) == false )
			{
				return;
			}

			if ( _txtAddTopDomain.IsEmpty == false )
			{
				string newTopDomain = _txtAddTopDomain.Text.Trim().ToLower();
				if ( MailStrategy.ValidateWildcardDomain( newTopDomain ) == false )
				{
					SetErrorMessage( ConfigureUsergroupTextResources.GetText( 33, LanguageID ) );
					return;
				}

				// The candidates for a clash are the domains currently in the list box plus the
				// stored domains of the other groups.
				List<string> topDomains = new List<string>();

				foreach ( ListItem item in _lstTopDomains.Items )
				{
					topDomains.Add( item.Text );
				}

				foreach ( IUsergroup usergroup in CacheManager.GetUsergroups( true ) )
				{
					// When editing, the group's own stored domains are skipped because the list
					// box already represents them, including removals that are not saved yet. When
					// creating, every existing group counts.
					if ( CreateNewUsergroup == true || usergroup.UsergroupID.Equals( UsergroupID ) == false )
					{
						topDomains.AddRange( usergroup.TopDomains );
					}
				}
				// "*" is exempt from the duplicate check, so several groups, or the same list
				// twice, may hold it.
				if ( newTopDomain != "*" && topDomains.Contains( newTopDomain ) == true )
				{
					SetErrorMessage( ConfigureUsergroupTextResources.GetText( 34, LanguageID ) );
					return;
				}

				_lstTopDomains.Items.Add( newTopDomain );
				// The text box is cleared only after a successful add, so rejected input stays
				// there for correction.
				_txtAddTopDomain.Text = "";
			}
		}

		private void _tabCtrl_Click( object sender, TabCtrl.TabCtrlEventArgs e )
		{
			// TabID arrives as an object and is converted to the numeric index used by the TabID
			// constants.
			SetSelectedTabIndex( Convert.ToInt32( e.TabID ) );
		}

		/// <summary>
		/// Keeps the tab header selection and the visible panel in step. Exactly one panel is
		/// visible for indexes 0 to 3; any other index hides all four.
		/// </summary>
		private void SetSelectedTabIndex( int index )
		{
			_tabCtrl.SelectedIndex = index;

			_plcConfiguration.Visible = ( index == TabIDConfiguration );
			_plcActiveDirectory.Visible = ( index == TabIDActiveDirectory );
			_plcPlugins.Visible = ( index == TabIDPlugins );
			_plcHelp.Visible = ( index == TabIDHelp );
		}


		/// <summary>
		/// Loads the form when the dialog is initialized. When creating, values come from the
		/// global user group as a template, except the name and the time zone. If neither the
		/// edited group nor the global group exists, only the two filter check boxes get a default.
		/// Returns early without loading for callers lacking generator permission, matching
		/// BuildPage.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			if ( AppSessionInfo.HasPermissionToGenerator( false, false, false ) == false )
			{
				return;
			}

			InstallationDetailsEx installationDetail = CacheManager.GetInstallationDetails( true );

			List<String> limitedTable = new List<string>();
			// Fills the currency list from every specific culture's currency symbol, keeping only
			// the first occurrence of each. The order follows culture enumeration, and
			// limitedTable exists only for the duplicate check.
			foreach ( CultureInfo ci in CultureInfo.GetCultures( CultureTypes.SpecificCultures ) )
			{
				if ( String.IsNullOrEmpty( ci.NumberFormat.CurrencySymbol ) == false )
				{
					if ( limitedTable.Contains( ci.NumberFormat.CurrencySymbol ) == false )
					{
						limitedTable.Add( ci.NumberFormat.CurrencySymbol );
						_ddlStatisticalCurrencySymbol.Items.Add( ci.NumberFormat.CurrencySymbol );
					}
				}
			}

			IUsergroupList usergroupList = CacheManager.GetUsergroups( true );

			// The global group is the template for new groups. The edited group's own record is
			// used otherwise.
			Guid usergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
			if ( CreateNewUsergroup == false )
			{
				usergroupID = UsergroupID;
			}

			IUsergroup usergroup = usergroupList.GetUsergroup( usergroupID );
			if ( usergroup != null )
			{
				if ( CreateNewUsergroup == false )
				{
					_txtName.Text = usergroup.Name;
				}

				_txtSystemFromAddress.Text = usergroup.SystemFromAddress;

				_ddlAdministrationModuleProtocol.SelectedValue = usergroup.AdministrationModuleAddress.Substring(
					0, usergroup.AdministrationModuleAddress.IndexOf( "://" ) );

				_txtAdministrationModuleAddress.Text =
					usergroup.AdministrationModuleAddress.Remove( 0,
					usergroup.AdministrationModuleAddress.IndexOf( "://" ) + 3 );
				// Port and ratio are turned into text with Convert.ToString, which uses the
				// current culture. SaveChanges parses them back with the matching Convert calls.
				_txtAdministrationModulePort.Text = Convert.ToString( usergroup.AdministrationModulePort );
				_txtStatisticalMoneyRatio.Text = Convert.ToString( usergroup.StatisticalMoneyRatio );
				_lngSelector.LanguageID = usergroup.DefaultLanguageID;

				_txtCompanyName.Text = usergroup.CompanyName;
				_txtCompanyContactFullName.Text = usergroup.CompanyContactFullName;
				_txtCompanyContactEmail.Text = usergroup.CompanyContactEmail;

				// Each check box is ticked when its flag is set in DefaultUserState. SaveChanges
				// rebuilds the flags from the same two boxes.
				_chkSpamFiltering.Checked =
					( ( usergroup.DefaultUserState & UserStateEnum.SpamFiltering ) == UserStateEnum.SpamFiltering );
				_chkVirusFiltering.Checked =
					( ( usergroup.DefaultUserState & UserStateEnum.VirusFiltering ) == UserStateEnum.VirusFiltering );

				_chkEnableNewPluginsAutomatically.Checked = usergroup.EnableNewPluginsAutomatically;

				if ( _litUsergroupCreated != null )
				{
					_litUsergroupCreated.Text =
						usergroup.ExtendedProperties.UsergroupCreated.ToString( "yyyy-MM-dd HH:mm" );
				}

				// Selects the stored currency symbol by text. If no culture offers that symbol,
				// the drop-down keeps its default first item.
				foreach ( ListItem item in _ddlStatisticalCurrencySymbol.Items )
				{
					if ( item.Text == usergroup.StatisticalCurrencySymbol )
					{
						item.Selected = true;
						break;
					}
				}

				foreach ( String topdomain in usergroup.TopDomains )
				{
					_lstTopDomains.Items.Add( topdomain );
				}

				// DateTime.MinValue marks an active group. Any other DeleteTime marks it disabled,
				// which the enable button in OnPreRender reacts to.
				if ( usergroup.DeleteTime != DateTime.MinValue )
				{
					DisabledUsergroup = true;
				}

				// A new group starts with the server's current time zone rather than the template
				// group's time zone.
				if ( CreateNewUsergroup == false )
				{
					_timeZoneSelector.TimeZoneType = usergroup.TimeZoneType;
				}
				else
				{
					_timeZoneSelector.TimeZoneType = Common.TimeZoneEx.CurrentTimeZone.TimeZoneType;
				}
			}
			else
			{
				// Reached only when no group record was found at all; both filters are then
				// enabled by default.
				_chkVirusFiltering.Checked = true;
				_chkSpamFiltering.Checked = true;
			}


			//Selected organizational units
			if ( Convert.ToByte( installationDetail.Installation[ 0 ][ "UserDirectoryType" ] )
				== (byte) UserDirectoryTypeConstants.UserDirectoryType.ActiveDirectory )
			{
				// criteria is null when no group was found or when its Criteria is not
				// ActiveDirectoryUsergroupCriteriaEx. That case is treated as no automatic
				// membership.
				ActiveDirectoryUsergroupCriteriaEx criteria = ( usergroup != null )
					? usergroup.Criteria as ActiveDirectoryUsergroupCriteriaEx
					: null;

				_checkboxTreeOrganizationalUnits.Criteria = criteria;

				// Every branch below keeps three things in step: the checked radio button,
				// OriginalEvaluationType for change detection in ValidateData, and the tree's
				// Enabled state via the change handler.
				if ( criteria == null )
				{
					_rdbNoAutomaticUserMembershipDetermination.Checked = true;
					//Hack to make sure that it does nothing while initializing.
					OriginalEvaluationType = ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.NoAutomaticUserMembershipDetermination;
					_rdbOrganizationalUnit_CheckedChanged( _rdbNoAutomaticUserMembershipDetermination, EventArgs.Empty );
				}
				else
				{
					if ( criteria.EvaluationType == ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineUserMembershipBasedOnOrganizationalUnits )
					{
						_rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked = true;
						//Hack to make sure that it does nothing while initializing.
						OriginalEvaluationType = ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineUserMembershipBasedOnOrganizationalUnits;
						_rdbOrganizationalUnit_CheckedChanged( _rdbDetermineUserMembershipBasedOnOrganizationalUnits, EventArgs.Empty );
					}
					else if ( criteria.EvaluationType == ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineAllNewUsers )
					{
						_rdbDetermineAllNewUsers.Checked = true;
						//Hack to make sure that it does nothing while initializing.
						OriginalEvaluationType = ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineAllNewUsers;
						_rdbOrganizationalUnit_CheckedChanged( _rdbDetermineAllNewUsers, EventArgs.Empty );
					}
					else if ( criteria.EvaluationType == ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.NoAutomaticUserMembershipDetermination )
					{
						_rdbNoAutomaticUserMembershipDetermination.Checked = true;
						//Hack to make sure that it does nothing while initializing.
						OriginalEvaluationType = ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.NoAutomaticUserMembershipDetermination;
						_rdbOrganizationalUnit_CheckedChanged( _rdbNoAutomaticUserMembershipDetermination, EventArgs.Empty );
					}
				}
			}

			// leftBoxItems ends up in list two (allowed) and availablePlugins in list one (not
			// allowed).
			List<ListItem> leftBoxItems = new List<ListItem>();

			//Available plug-ins
			List<ListItem> availablePlugins = new List<ListItem>();

			//Filters
			foreach ( InstallationDetails.FiltersRow row in installationDetail.Filters.Rows )
			{
				CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> filterAdministration = null;
				if ( PluginAdministrationHelper.GetFilterAdministration(
					row.FilterGUID, null, out filterAdministration ) == true )
				{
					filterAdministration.LanguageID = LanguageID;
					availablePlugins.Add( new ListItem(
						filterAdministration.ModuleFullName, row.FilterGUID.ToString() ) );
					filterAdministration.Dispose();
					filterAdministration = null;
				}
			}

			//Policy actions
			foreach ( InstallationDetails.PolicyActionsRow row in installationDetail.PolicyActions.Rows )
			{
				CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> policyActionsAdministration = null;
				if ( PluginAdministrationHelper.GetPolicyActionAdministration(
					row.PolicyActionGUID, null, out policyActionsAdministration ) == true )
				{
					policyActionsAdministration.LanguageID = LanguageID;
					availablePlugins.Add( new ListItem(
						policyActionsAdministration.ModuleFullName, row.PolicyActionGUID.ToString() ) );
					policyActionsAdministration.Dispose();
					policyActionsAdministration = null;
				}
			}

			//Mail sinks
			foreach ( InstallationDetails.PluginMailSinkRow row in installationDetail.PluginMailSink.Rows )
			{
				CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> administration = null;
				if ( PluginAdministrationHelper.GetMailSinkAdministration(
					row.PluginModuleGUID, null, out administration ) == true )
				{
					administration.LanguageID = LanguageID;
					availablePlugins.Add( new ListItem(
						administration.ModuleFullName, row.PluginModuleGUID.ToString() ) );
					administration.Dispose();
					administration = null;
				}
			}

			//Service plug-ins
			foreach ( InstallationDetails.PluginServiceRow row in installationDetail.PluginService.Rows )
			{
				CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> administration = null;
				if ( PluginAdministrationHelper.GetServicePluginAdministration(
					row.PluginModuleGUID, null, out administration ) == true )
				{
					administration.LanguageID = LanguageID;
					availablePlugins.Add( new ListItem(
						administration.ModuleFullName, row.PluginModuleGUID.ToString() ) );
					administration.Dispose();
					administration = null;
				}
			}


			// A new group starts with every installed plug-in allowed. Swapping the references
			// moves the full list to the allowed side and leaves list one empty.
			if ( CreateNewUsergroup )
			{
				List<ListItem> switchTemp;
				switchTemp = leftBoxItems;
				leftBoxItems = availablePlugins;
				availablePlugins = switchTemp;

				//New user-groups will probably benefit from enabling new plug-ins automatically, this way spam could
				//also be filtered from them in the future.
				_chkEnableNewPluginsAutomatically.Checked = true;
			}
			else if ( usergroup != null )
			{
				// Editing moves each allowed plug-in from the available list to the allowed list
				// by matching its Guid string. An ID in PluginsAllowed with no installed
				// counterpart matches nothing, so it is absent from list two and is not written
				// back by SaveChanges.
				foreach ( Guid pluginID in usergroup.PluginsAllowed )
				{
					ListItem remove = null;

					foreach ( ListItem plugin in availablePlugins )
					{
						if ( plugin.Value == pluginID.ToString() )
						{
							remove = plugin;
							break;
						}
					}

					if ( remove != null )
					{
						availablePlugins.Remove( remove );
						leftBoxItems.Add( remove );
					}
				}

			}

			foreach ( ListItem item in availablePlugins )
			{
				_lstPlugins.ListBoxOneItems.Add( item );
			}

			foreach ( ListItem item in leftBoxItems )
			{
				_lstPlugins.ListBoxTwoItems.Add( item );
			}

			// The dialog always opens on the configuration tab, whichever tab was shown before.
			SetSelectedTabIndex( TabIDConfiguration );

			// The delete confirmation starts hidden and receives the same language, group ID and
			// security type as this dialog, so it acts on the group being edited.
			_dlgDeleteUsergroup.Visible = false;
			_dlgDeleteUsergroup.LanguageID = LanguageID;
			_dlgDeleteUsergroup.UsergroupID = UsergroupID;
			_dlgDeleteUsergroup.SecurityType = SecurityType;
		}

		private void _btnCancelChanges_Click( object sender, EventArgs e )
		{
			// Closes without a result string and without writing anything.
			Close();
		}

		private void _btnSaveChanges_Click( object sender, EventArgs e )
		{
			bool usergroupCriteriaChanged;
			// usergroupCriteriaChanged is meaningful only when the check passes. It tells whether
			// the Active Directory membership rule differs from what was loaded.
			bool checkOK = ValidateData( out usergroupCriteriaChanged );

			if ( checkOK == false )
			{
				return;
			}

			// Does the changed criteria require an update to how users are assigned to an user-group?

			if ( usergroupCriteriaChanged == true )
			{
				// Yes, warn the user.

				_dlgActiveDirectoryUpdateUsersBasedOnCriteria.LanguageID = LanguageID;
				// The chained assignment sets both InitializeDialog and Visible to true. The
				// confirmation dialog is initialized and shown on this response.
				_dlgActiveDirectoryUpdateUsersBasedOnCriteria.InitializeDialog =
					_dlgActiveDirectoryUpdateUsersBasedOnCriteria.Visible = true;

				// The functionality so that information is written to the database will be
				// handled in the
				// "_dlgActiveDirectoryUpdateUsersBasedOnCriteria_OnModalDialogClose"
				// event below
			}
			else
			{
				// No, just save the settings.

				SaveChanges( false );
			}
		}

		/// <summary>
		/// Deletes the edited group, or asks for confirmation when the group has users.
		/// </summary>
		private void btnDeleteUsergroup_Click( object sender, EventArgs e )
		{
			// The default and global groups are never deleted, and there is nothing to delete
			// while creating. In those cases the dialog just closes without a result.
			if ( _btnDeleteUsergroup.Enabled == false ||
				UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID ||
				UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ||
				CreateNewUsergroup )
			{
				Close();
				return;
			}

			List<PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser>  users;
			users = CacheManager.GetUserList( true ).GetUsergroupUsers( UsergroupID );
			// An empty group is deleted at once through the static DeleteUsergroup, and the dialog
			// closes with the deletion result.
			if ( users.Count == 0 )
			{
				// User-group without users, remove the user-group.
				ModalDialogDeleteUsergroup.DeleteUsergroup( UsergroupID );
				Close( RESULT_USERGROUP_DELETED );
			}
			else
			{
				// User-group has users, ask for confirmation before deleting the user-group.

				_dlgDeleteUsergroup.InitializeDialog = true;
				// Deletion then waits for _dlgDeleteUsergroup_OnModalDialogClose.
				_dlgDeleteUsergroup.Visible = true;
			}
		}

		private void _dlgDeleteUsergroup_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
		{
			// Any other result, such as a refusal, leaves this dialog open.
			if ( e.Result == RESULT_USERGROUP_DELETED )
			{
				// User clicked Yes to delete the user-group.

				Close( ModalDialogConfigureUsergroup.RESULT_USERGROUP_DELETED );
			}
		}

		private void _dlgActiveDirectoryUpdateUsersBasedOnCriteria_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
		{
			// Only an explicit "YES" recomputes membership. Closing the question in any other way
			// still saves the settings, without touching membership.
			if ( e.Result == "YES" )
			{
				// Save the changes AND warn the user that this can take some time
				// (time proportionate to how many new users that needs to be added to the user-group.

				SaveChanges( true );

				// Membership may have moved users between groups, so the cached user list is
				// dropped and reread on next use.
				CacheManager.ClearUserList();
			}
			else
			{
				// Save the changes without changing which Active Directory users
				// are part this user-group.

				SaveChanges( false );
			}
		}

		/// <summary>
		/// Writes the form into a new or cached group, stores it, optionally recomputes Active
		/// Directory membership, clears caches and closes. A parse failure sets an error message
		/// and returns without storing. The argument is true only when the user confirmed the
		/// membership update.
		/// </summary>
		private void SaveChanges( bool updateUserListBasedOnCriteria )
		{
			if ( AppSessionInfo.HasPermissionToGenerator( false ) == false )
			{
				return;
			}

			// Guarantees that the form fields exist before they are read, because this method runs
			// from event handlers.
			EnsureChildControls();

			IUsergroup usergroup;
			if ( CreateNewUsergroup == true )
			{
				usergroup = new PellaLor.Common.UserDirectory.Usergroup();
			}
			else
			{
				usergroup = CacheManager.GetUsergroups( true ).GetUsergroup( UsergroupID );
			}

			if ( usergroup != null )
			{
				// parseIndex records which stage was running when an exception occurred. Stage 0
				// covers name, address and port and maps to message 38; stage 1 covers the
				// remaining fields and maps to message 39. For example, port "70000" throws at the
				// range check while the index is 0, giving message 38. A ratio of "abc" fails
				// after the index became 1, giving message 39.
				int parseIndex = 0;
				try
				{
					usergroup.Name = _txtName.Text.Trim();
					usergroup.AdministrationModuleAddress = _ddlAdministrationModuleProtocol.SelectedItem.Text +
						"://" + _txtAdministrationModuleAddress.Text.Trim();
					usergroup.AdministrationModulePort = Convert.ToInt32( _txtAdministrationModulePort.Text.Trim() );
					// 0 to 65535 is the range a TCP port number can take. Values outside it are
					// turned into an exception so that they reach the stage-0 message.
					if ( usergroup.AdministrationModulePort < 0 || usergroup.AdministrationModulePort > 65535 )
					{
						throw new Exception( "Administration module port is not in the allowed range" );
					}
					parseIndex = 1;
					// Parsed with the current culture, which matches the Convert.ToString used
					// when the ratio was loaded.
					usergroup.StatisticalMoneyRatio = Convert.ToSingle( _txtStatisticalMoneyRatio.Text.Trim() );
					usergroup.StatisticalCurrencySymbol = _ddlStatisticalCurrencySymbol.SelectedItem.Text;
					usergroup.SystemFromAddress = _txtSystemFromAddress.Text.Trim();
					usergroup.DefaultLanguageID = _lngSelector.LanguageID;
					usergroup.CompanyName = _txtCompanyName.Text;
					usergroup.CompanyContactFullName = _txtCompanyContactFullName.Text;
					usergroup.CompanyContactEmail = _txtCompanyContactEmail.Text;
					usergroup.EnableNewPluginsAutomatically = _chkEnableNewPluginsAutomatically.Checked;
					usergroup.TimeZoneType = _timeZoneSelector.TimeZoneType;
				}
				catch
				{
					if ( parseIndex == 0 )
					{
						SetErrorMessage( ConfigureUsergroupTextResources.GetText( 38, LanguageID ) );
					}
					else if ( parseIndex == 1 )
					{
						SetErrorMessage( ConfigureUsergroupTextResources.GetText( 39, LanguageID ) );
					}
					return;
				}

				// The list box contents replace the group's TopDomains wholesale, so additions and
				// removals made in the dialog take effect here.
				WildcardList topDomains = new WildcardList();
				foreach ( ListItem item in _lstTopDomains.Items )
				{
					topDomains.Add( item.Text );
				}
				usergroup.TopDomains = topDomains;

				// Rebuilt from None so that an unticked box clears its flag. With both boxes
				// ticked, the result is SpamFiltering OR VirusFiltering.
				usergroup.DefaultUserState = UserStateEnum.None;
				if ( _chkSpamFiltering.Checked == true )
				{
					usergroup.DefaultUserState = ((UserStateEnum)( (byte) usergroup.DefaultUserState 
						| (byte) UserStateEnum.SpamFiltering));
				}
				if ( _chkVirusFiltering.Checked == true )
				{
					usergroup.DefaultUserState = ((UserStateEnum)( (byte) usergroup.DefaultUserState 
						| (byte) UserStateEnum.VirusFiltering));
				}

				List<Guid>
					allowedPlugins = new List<Guid>();

				// Only list two, the allowed side, is stored. Each value is the Guid string set in
				// OnInitializeDialog.
				foreach ( ListItem item in _lstPlugins.ListBoxTwoItems )
				{
					allowedPlugins.Add( new Guid( item.Value ) );
				}
				usergroup.PluginsAllowed = allowedPlugins.ToArray();

				InstallationDetailsEx installationDetail = CacheManager.GetInstallationDetails( true );

				// Belongs to an active directory installation?
				if ( Convert.ToByte( installationDetail.Installation[ 0 ][ "UserDirectoryType" ] )
					== (byte) UserDirectoryTypeConstants.UserDirectoryType.ActiveDirectory )
				{
					// Yes, get the criteria from the owner-drawn box.

					ActiveDirectoryUsergroupCriteriaEx criteria =
						_checkboxTreeOrganizationalUnits.Criteria;

					// "All new users" replaces the tree's LDAP criteria with the organizational
					// units whose ObjectClass Functions.ArrayCompare matches against top, domain
					// and domainDNS, taken from the Active Directory settings.
					if ( _rdbDetermineAllNewUsers.Checked == true )
					{
						criteria.EvaluationType =
							ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineAllNewUsers;

						// Get the DomainController OU.

						SMTPActiveDirectoryUserDirectory.ActiveDirectorySettings
							adSettings = CacheManager.GetUserDirectorySettings( true ) as SMTPActiveDirectoryUserDirectory.ActiveDirectorySettings;

						criteria.LDAPCriterias = adSettings.OrganizationalUnits.FindAll(
							ui => Functions.ArrayCompare(
								ui.ObjectClass, new string[] { "top", "domain", "domainDNS" } ) ).ToArray();
					}
					else if ( _rdbNoAutomaticUserMembershipDetermination.Checked == true )
					{
						criteria.EvaluationType =
							ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.NoAutomaticUserMembershipDetermination;

						// With no automatic membership, the LDAP criteria are emptied, so nothing
						// is evaluated for this group.
						criteria.LDAPCriterias = new ActiveDirectoryUnitInformation[ 0 ];
					}
					else if ( _rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked == true )
					{
						// The organizational-unit mode keeps the LDAP criteria chosen in the tree
						// as they are.
						criteria.EvaluationType =
							ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineUserMembershipBasedOnOrganizationalUnits;
					}

					usergroup.Criteria = criteria;
				}

				// Create new user-group OR update the existing user-group in the database.

				if ( CreateNewUsergroup )
				{
					// CreateUsergroup returns the new ID, which is stored in UsergroupID so that
					// the membership update below and the caller see the new group.
					UsergroupID = SMTPAdministrationFactory.Current.CreateUsergroup( usergroup );
				}
				else
				{
					SMTPAdministrationFactory.Current.UpdateUsergroup( usergroup );
				}

				// Update the users that belongs to the user-group.
				if ( updateUserListBasedOnCriteria == true )
				{
					// Runs only after the group is stored, so the recomputation uses the new
					// criteria.
					SMTPAdministrationFactory.Current.UpdateUserListBasedOnCriteria( UsergroupID );
				}

				// Clean the web-module cache to let changes take effect IMMEDIATELY.
				CacheManager.ClearPolicyList();
				CacheManager.ClearDomainList();
				CacheManager.ClearUsergroups();

				// A creation closes with RESULT_USERGROUP_CREATED and an edit closes with
				// RESULT_REFRESH_DATAGRID.
				Close( CreateNewUsergroup == true
					? ModalDialogConfigureUsergroup.RESULT_USERGROUP_CREATED
					: ModalDialogConfigureUsergroup.RESULT_REFRESH_DATAGRID );
			}
		}

		/// <summary>
		/// Checks required fields and the two e-mail addresses, detects membership-rule changes,
		/// and rejects duplicate names. Returns true when saving may go ahead and reports through
		/// the out flag whether the Active Directory rule changed. Only the last message set stays
		/// visible.
		/// </summary>
		private bool ValidateData( out bool usergroupCriteriaChanged )
		{
			bool checkOk = true;
			usergroupCriteriaChanged = false;

			// Remove white-spaces in the typed-in information.

			_txtName.Text = _txtName.Text.Trim();
			_txtCompanyName.Text = _txtCompanyName.Text.Trim();
			_txtCompanyContactFullName.Text = _txtCompanyContactFullName.Text.Trim();
			_txtCompanyContactEmail.Text = _txtCompanyContactEmail.Text.Trim();
			_txtSystemFromAddress.Text = _txtSystemFromAddress.Text.Trim();

			// Check that entry for name is not empty.
			if ( ( checkOk = ( !_txtName.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 14, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtCompanyName.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 41, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtCompanyContactFullName.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 42, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtCompanyContactEmail.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 43, LanguageID ) );
			}
			else if ( ( checkOk = ( ValidateEmail( _txtCompanyContactEmail.Text ) ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 44, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtAdministrationModuleAddress.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 15, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtAdministrationModulePort.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 16, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtStatisticalMoneyRatio.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 17, LanguageID ) );
			}
			else if ( ( checkOk = ( !_txtSystemFromAddress.IsEmpty ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 18, LanguageID ) );
			}
			else if ( ( checkOk = ( ValidateEmail( _txtSystemFromAddress.Text ) ) ) == false )
			{
				SetErrorMessage( ConfigureUsergroupTextResources.GetText( 45, LanguageID ) );
			}

			IUsergroupList usergroups = CacheManager.GetUsergroups( true );

			// A change counts only when one of the two automatic modes is selected. Switching to
			// no automatic membership never asks for confirmation. For example, a group loaded
			// with the organizational-unit mode and now set to all new users gives true without
			// comparing criteria.
			if ( _rdbDetermineAllNewUsers.Checked || _rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked )
			{
				// Were these radio buttons changed from its original value?
				if ( ( _rdbDetermineAllNewUsers.Checked == true )
					&& ( OriginalEvaluationType != ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineAllNewUsers ) )
				{
					// Yes, the evaluation type was changed from another selection to this selection.
					usergroupCriteriaChanged = true;
				}
				else if ( ( _rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked == true )
					&& ( OriginalEvaluationType != ActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.DetermineUserMembershipBasedOnOrganizationalUnits ) )
				{
					// Yes, the evaluation type was changed from another selection to this selection.
					usergroupCriteriaChanged = true;
				}
				else
				{
					// When the mode is unchanged, the tree's criteria are compared with the stored
					// ones. For a new group the stored ones belong to the global group, the same
					// template loaded into the tree. A missing group counts as a change.
					IUsergroup usergroupData = usergroups.GetUsergroup(
						CreateNewUsergroup == true
						? PluginUsergroupConstants.GLOBAL_USERGROUPID
						: UsergroupID );

					// Check if the LDAP criteria changed
					if ( usergroupData != null )
					{
						ActiveDirectoryUsergroupCriteriaEx existingCriteria = usergroupData.Criteria as ActiveDirectoryUsergroupCriteriaEx;
						ActiveDirectoryUsergroupCriteriaEx newCriteria = _checkboxTreeOrganizationalUnits.Criteria;

						usergroupCriteriaChanged = ( existingCriteria.Equals( newCriteria ) == false );
					}
					else
					{
						usergroupCriteriaChanged = true;
					}
				}
			}

			// Runs even when an earlier check failed, and its message then replaces the earlier
			// one. A name matching another group's name under StringCompareIgnoreCase is rejected.
			// When editing, the group's own entry is skipped so an unchanged name passes.
			foreach ( IUsergroup usergroup in usergroups )
			{
				if (
					( CreateNewUsergroup == true
					|| usergroup.UsergroupID != UsergroupID ) &&
					( Functions.StringCompareIgnoreCase( usergroup.Name, _txtName.Text ) ) )
				{
					SetErrorMessage( ConfigureUsergroupTextResources.GetText( 36, LanguageID ) );
					checkOk = false;
					break;
				}
			}


			return checkOk;
		}

		private bool ValidateEmail( string email )
		{
			// Both e-mail fields in ValidateData go through this one check.
			return MailStrategy.ValidateEmail( email );
		}

		private void SetErrorMessage( string msg )
		{
			// The message is wrapped in a red table row because _errorMsg sits directly inside the
			// outer table. Each call overwrites the previous message.
			_errorMsg.Text =
				"<tr><td style=\"color:#ff0000;\">" +
				msg +
				"</td></tr>";
		}

		protected override void OnPreRender( EventArgs e )
		{
			// The Active Directory tab is shown or hidden on every request according to the
			// installation's directory type, using the same test as OnInitializeDialog and
			// SaveChanges.
			base.OnPreRender( e );

			InstallationDetailsEx installationDetail = CacheManager.GetInstallationDetails( true );

			if ( Convert.ToByte( installationDetail.Installation[ 0 ][ "UserDirectoryType" ] )
				== (byte) UserDirectoryTypeConstants.UserDirectoryType.ActiveDirectory )
			{
				_tabCtrl.TabVisibleState( TabIDActiveDirectory, true );
			}
			else
			{
				_tabCtrl.TabVisibleState( TabIDActiveDirectory, false );
			}
			// For the default group the enable button is left as BuildPage set it. For other
			// groups it follows DisabledUsergroup, so it disappears right after
			// _btnEnableUsergroup_Click clears that flag.
			if ( UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID )
			{
				_btnEnableUsergroup.Visible = DisabledUsergroup;
			}
		}
	}
}
