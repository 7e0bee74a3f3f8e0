/*
 * Builds and runs the modal dialog that creates a user group or edits an existing one, spread over
 * four tabs: Configuration, Active Directory, Plugins and Help. BuildPage creates the controls and
 * lays them out; OnInitializeDialog fills them from the cached group, or from the global group
 * when creating; the save button runs ValidateData and then SaveChanges, which copies the controls
 * back into an IUsergroup and sends it through ClientAdministrationFactory. Flags that must
 * survive postbacks are kept in ViewState: create mode, disabled state, and the Active Directory
 * evaluation type and user types as originally loaded. When saved criteria differ from those
 * originals, a Yes/No/Cancel prompt decides whether membership is re-evaluated. Delete, enable and
 * top-domain buttons act on the same cached group list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Threading;

using PellaLor.Enterprise.Administration.Controls.Plugin;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// 	<para>
	/// This modal dialog is used to create a new usergroup
	/// and to change the configuration of an existing
	/// usergroup.
	/// </para>
	/// </summary>
	public sealed class ModalDialogConfigureUsergroup : SecureModalDialog
	{
		#region Private constants
		/// <summary>
		/// Fixed dialog size; the constructor applies both values as pixel units.
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 600;
		/// <summary>
		/// Result strings passed to Close: CREATED after a new group is saved, REFRESH after an
		/// existing group is saved, and DELETE after a deletion, whether direct or relayed from the
		/// delete dialog.
		/// </summary>
		public const string RESULT_USERGROUP_CREATED = "CREATED";
		public const string RESULT_REFRESH_DATAGRID = "REFRESH";
		public const string RESULT_USERGROUP_DELETED = "DELETE";
		/// <summary>
		/// Shared GroupName for the three membership radio buttons, so the browser treats them as
		/// one exclusive choice.
		/// </summary>
		private const string RADIOGROUP_ORGANIZATIONAL_UNITS = "RDBGRPOU";
		private const int DEFALT_PLUGIN_LIST_WIDTH_PIXELS = 200;
		private const int DEFAULT_PLUGIN_LIST_HEIGHT_PIXELS = 150;
		private const int DEFAULT_TOPDOMAIN_LIST_WIDTH_PIXELS = 150;
		private const int DEFAULT_TOPDOMAIN_LIST_HEIGHT_PIXELS = 75;
		/// <summary>
		/// Tab indexes matching the order of the AddTab calls in BuildPage. SetSelectedTabIndex
		/// uses the same values as the literals 0 to 3, so reordering the tabs means changing both
		/// places.
		/// </summary>
		private const int TabIDConfiguration = 0;
		private const int TabIDActiveDirectory = 1;
		private const int TabIDPlugins = 2;
		private const int TabIDHelp = 3;
		#endregion Private constants

		#region Private members
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancelChanges;
		private ExImageButton _btnDeleteUsergroup;
		private ExImageButton _btnEnableUsergroup;
		/// <summary>
		/// Secondary dialog shown only when the group still has users. Its close handler relays a
		/// DELETE result to this dialog's own Close.
		/// </summary>
		private EnterpriseModalDialogDeleteUsergroup _dlgDeleteUsergroup;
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
		/// Placeholder row between the tab strip and the tab panels. SetErrorMessage replaces its
		/// text with a red table row, and the text is emitted as raw markup.
		/// </summary>
		private LiteralControl _errorMsg;
		private ExTextBox _txtCompanyName;
		private ExTextBox _txtCompanyContactFullName;
		private ExTextBox _txtCompanyContactEmail;
		private DualListbox _lstPlugins;
		/// <summary>
		/// Yes/No/Cancel prompt shown by _btnSaveChanges_Click when ValidateData reports changed
		/// Active Directory criteria. The answer decides how SaveChanges is called.
		/// </summary>
		private ModalDialogMessageBox _dlgActiveDirectoryUpdateUsersBasedOnCriteria;
		private UserTypesSelector _userTypesSelectorCtrl;
		private ExTextBox _txtAddTopDomain;
		private ExImageButton _btnAddTopDomain;
		private ExImageButton _btnRemoveTopDomain;
		private ListBox _lstTopDomains;
		private CheckBox _chkEnableNewPluginsAutomatically;
		/// <summary>
		/// Wraps every top-domain row in a single container, so OnInitializeDialog can hide all of
		/// them at once when the directory is Active Directory.
		/// </summary>
		private Control _plcTopDomains;
		/// <summary>
		/// Tree of organizational units. Its Criteria is loaded from the stored group and read back
		/// in SaveChanges and ValidateData, and it is enabled only while the container-based radio
		/// is checked.
		/// </summary>
		private UsergroupCriteriaSelector _checkboxTreeOrganizationalUnits;
		private RadioButton _rdbNoAutomaticUserMembershipDetermination;
		private RadioButton _rdbDetermineAllNewUsers;
		private RadioButton _rdbDetermineUserMembershipBasedOnOrganizationalUnits;
		/// <summary>
		/// One panel per tab. SetSelectedTabIndex makes exactly one of the four visible.
		/// </summary>
		private Control _plcConfiguration;
		private Control _plcActiveDirectory;
		private Control _plcPlugins;
		private Control _plcHelp;
		#endregion Private members

		#region Constructor
		/// <summary>
		/// 	<para>
		/// Initializes a new instance of the ModalDialogConfigureUsergroup class.
		/// </para>
		/// </summary>
		public ModalDialogConfigureUsergroup()
		{
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#endregion Constructor

		#region Private properties

		#region OriginalUserTypes
		/// <summary>
		/// Active Directory user types as loaded by OnInitializeDialog. They are kept in ViewState
		/// so that on a later postback ValidateData can tell whether the selector was changed. When
		/// the value was never set, all available user types are returned.
		/// </summary>
		private UserTypeEnum[] OriginalUserTypes
		{
			get
			{
				object obj = this.ViewState["OriginalUserTypes"];
				if (obj == null)
				{
					return EnterpriseTypeProvider.AvailableUserTypes;
				}

				return (obj as UserTypeEnum[]);
			}
			set
			{
				this.ViewState["OriginalUserTypes"] = value;
			}
		}

		#endregion OriginalUserTypes

		#region OriginalEvaluationType
		/// <summary>
		/// Evaluation type of the stored criteria, kept in ViewState for ValidateData to compare
		/// against the checked radio. When the value was never set, None is returned.
		/// </summary>
		private EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum OriginalEvaluationType
		{
			get
			{
				object obj = this.ViewState["OriginalEvaluationType"];
				if (obj == null)
				{
					return EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None;
				}

				return (EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum)obj;
			}
			set
			{
				this.ViewState["OriginalEvaluationType"] = value;
			}
		}

		#endregion OriginalEvaluationType

		#endregion Private properties

		#region Public properties

		#region CreateNewUsergroup
		/// <summary>
		/// 	<para>
		/// Gets or sets a boolean indicating whether a new
		/// usergroup should be created or not.
		/// </para>
		/// </summary>
		/// <value>
		/// A boolean indicating wheter a new usergroup should be created or not.
		/// </value>
		public bool CreateNewUsergroup
		{
			// Returns true when ViewState holds nothing. A caller that never sets this property
			// therefore gets a create dialog: the global group is used as the template, and saving
			// calls CreateUsergroup.
			get
			{
				object obj = this.ViewState["CreateNewUsergroup"];
				if (obj != null)
				{
					return Convert.ToBoolean(obj);
				}
				return true;
			}
			set
			{
				this.ViewState["CreateNewUsergroup"] = value;
			}
		}

		#endregion CreateNewUsergroup

		#region DisabledUsergroup
		/// <summary>
		/// Set by OnInitializeDialog when the stored group has a DeleteTime other than
		/// DateTime.MinValue. OnPreRender reads it to show the enable button, and
		/// _btnEnableUsergroup_Click clears it.
		/// </summary>
		private bool DisabledUsergroup
		{
			get
			{
				object obj = this.ViewState["DisabledUsergroup"];
				if (obj != null)
				{
					return Convert.ToBoolean(obj);
				}

				return false;
			}
			set
			{
				this.ViewState["DisabledUsergroup"] = value;
			}
		}

		#endregion DisabledUsergroup

		#endregion Public properties

		#region Initialization
		/// <summary>
		/// Called by System.Web.UI.Control.ApplyTemplate.
		/// </summary>		
		protected override void CreateChildControls()
		{
			// The title is set before the base call. BuildPage writes this.Title into the header
			// row, so it must be ready by the time the page is built. The second part says either
			// new group or configure group, depending on CreateNewUsergroup.
			this.Title = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Header, this.LanguageID) + " :: " + Resources.Text.ConfigureUsergroupTextResources.GetText((this.CreateNewUsergroup ? ConfigureUsergroupTextResources.NewUsergroup : ConfigureUsergroupTextResources.ConfigureUsergroup), this.LanguageID);

			base.CreateChildControls();
			// Marks the children as built, so the EnsureChildControls call at the start of
			// SaveChanges does not run CreateChildControls a second time and replace the posted
			// controls.
			base.ChildControlsCreated = true;
		}

		/// <summary>
		/// Create controls
		/// </summary>
		protected override void BuildPage()
		{
			// Empty until SetErrorMessage writes a row into it.
			this._errorMsg = new LiteralControl("");

			// Create tab control
			this._tabCtrl = new TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			// The order of these four AddTab calls defines the indexes 0 Configuration, 1 Active
			// Directory, 2 Plugins and 3 Help used by the TabID constants and SetSelectedTabIndex.
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Configuration));
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.ActiveDirectory));
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Plugins));
			this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Help));
			this._tabCtrl.Click += new PellaLor.Common.Web.Controls.TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);


			// Create controls
			this._txtName = new ExTextBox();
			this._txtName.ID = "_txtName";
			this._txtName.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.UsergroupNameWatermarkText, this.LanguageID);
			this._txtName.Width = Unit.Percentage(99d);

			this._ddlAdministrationModuleProtocol = new DropDownList();
			this._ddlAdministrationModuleProtocol.ID = "_ddlAdministrationModuleProtocol";
			// Only one protocol is offered. OnInitializeDialog selects it by the text stored
			// before "://", and SaveChanges writes the selected item's text back in front of
			// "://".
			this._ddlAdministrationModuleProtocol.Items.Add(new ListItem("HTTP", "HTTP"));

			this._txtAdministrationModuleAddress = new ExTextBox();
			this._txtAdministrationModuleAddress.ID = "_txtAdministrationModuleAddress";
			this._txtAdministrationModuleAddress.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.CompleteAddressWatermarkText, this.LanguageID);
			this._txtAdministrationModuleAddress.Width = Unit.Percentage(99d);

			this._txtAdministrationModulePort = new ExTextBox();
			this._txtAdministrationModulePort.ID = "_txtAdministrationModulePort";
			this._txtAdministrationModulePort.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.PortWatermarkText, this.LanguageID);
			this._txtAdministrationModulePort.Width = Unit.Pixel(40);

			this._txtSystemFromAddress = new ExTextBox();
			this._txtSystemFromAddress.ID = "_txtSystemFromAddress";
			this._txtSystemFromAddress.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.SystemEmailWatermarkText, this.LanguageID);
			this._txtSystemFromAddress.Width = Unit.Percentage(99d);

			this._ddlStatisticalCurrencySymbol = new DropDownList();
			this._ddlStatisticalCurrencySymbol.ID = "_ddlStatisticalCurrencySymbol";

			this._lngSelector = new LanguageSelector();
			this._lngSelector.ID = "_lngSelector";

			this._chkSpamFiltering = new CheckBox();
			this._chkSpamFiltering.ID = "_chkSpamFiltering";

			this._chkVirusFiltering = new CheckBox();
			this._chkVirusFiltering.ID = "_chkVirusFiltering";

			// The dialog is created by key through EnterpriseTypeProvider and cast with as, so its
			// concrete type is decided by that provider.
			this._dlgDeleteUsergroup = EnterpriseTypeProvider.CreateObject("MODALDIALOG_DELETEUSERGROUP") as EnterpriseModalDialogDeleteUsergroup;
			this._dlgDeleteUsergroup.ID = "_dlgDeleteUsergroup";
			_dlgDeleteUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgDeleteUsergroup_OnModalDialogClose);

			this._txtStatisticalMoneyRatio = new ExTextBox();
			this._txtStatisticalMoneyRatio.ID = "_txtStatisticalMoneyRatio";
			this._txtStatisticalMoneyRatio.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.MonetaryAmountAsWatermarkText, this.LanguageID);
			this._txtStatisticalMoneyRatio.Width = Unit.Percentage(99d);

			this._txtCompanyName = new ExTextBox();
			this._txtCompanyName.ID = "_txtCompanyName";
			this._txtCompanyName.Width = Unit.Percentage(99d);

			this._txtCompanyContactFullName = new ExTextBox();
			this._txtCompanyContactFullName.ID = "_txtCompanyContactFullName";
			this._txtCompanyContactFullName.Width = Unit.Percentage(99d);

			this._txtCompanyContactEmail = new ExTextBox();
			this._txtCompanyContactEmail.ID = "_txtCompanyContactEmail";
			this._txtCompanyContactEmail.Width = Unit.Percentage(99d);

			this._txtAddTopDomain = new ExTextBox();
			this._txtAddTopDomain.ID = "_txtAddTopDomain";
			this._txtAddTopDomain.Width = Unit.Percentage(99d);
			this._txtAddTopDomain.WaterMarkText = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.AddTopDomainWatermarkText, this.LanguageID);


			// Add and remove act only on the list box on the page; the domains reach the group
			// when SaveChanges copies the list.
			this._btnAddTopDomain = new ExImageButton();
			this._btnAddTopDomain.ID = "_btnAddTopDomain";
			this._btnAddTopDomain.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Add);
			this._btnAddTopDomain.Click += new EventHandler(_btnAddTopDomain_Click);

			this._btnRemoveTopDomain = new ExImageButton();
			this._btnRemoveTopDomain.ID = "_btnRemoveTopDomain";
			this._btnRemoveTopDomain.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Remove);
			this._btnRemoveTopDomain.Click += new EventHandler(_btnRemoveTopDomain_Click);

			this._btnRemoveTopDomain.Style["vertical-align"] = "top";
			this._btnRemoveTopDomain.Style["padding-left"] = "4px";

			// Every top-domain control goes into this container rather than straight into the
			// Configuration panel, so one Visible switch hides or shows them all.
			this._plcTopDomains = new Control();
			this._plcTopDomains.EnableViewState = true;
			this._lstTopDomains = new ListBox();
			this._lstTopDomains.ID = "_lstTopDomains";
			this._lstTopDomains.Width = Unit.Pixel(DEFAULT_TOPDOMAIN_LIST_WIDTH_PIXELS);
			this._lstTopDomains.Height = Unit.Pixel(DEFAULT_TOPDOMAIN_LIST_HEIGHT_PIXELS);
			// Multiple selection lets _btnRemoveTopDomain_Click remove several domains in one
			// click.
			this._lstTopDomains.SelectionMode = ListSelectionMode.Multiple;

			this._btnSaveChanges = new ExImageButton();
			this._btnSaveChanges.ID = "_btnSaveChanges";
			this._btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.SaveChanges);
			this._btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

			this._btnCancelChanges = new ExImageButton();
			this._btnCancelChanges.ID = "_btnCancelChanges";
			this._btnCancelChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.CancelChanges);
			this._btnCancelChanges.Click += new EventHandler(_btnCancelChanges_Click);

			this._btnEnableUsergroup = new ExImageButton();
			this._btnEnableUsergroup.ID = "_btnEnableUsergroup";
			this._btnEnableUsergroup.Text = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Enable, this.LanguageID);
			this._btnEnableUsergroup.Click += new EventHandler(_btnEnableUsergroup_Click);
			this._btnEnableUsergroup.Visible = false;

			// The delete button exists only when editing. Every later use of it is guarded by the
			// same CreateNewUsergroup test. It stays disabled for the default group, and the click
			// handler checks both this flag and the group IDs again.
			if (this.CreateNewUsergroup == false)
			{
				this._btnDeleteUsergroup = new ExImageButton();
				this._btnDeleteUsergroup.ID = "_btnDeleteUsergroup";
				this._btnDeleteUsergroup.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, PellaLor.Common.Resources.Text.CommonPhrases.Delete);
				this._btnDeleteUsergroup.Click += new EventHandler(btnDeleteUsergroup_Click);
				this._btnDeleteUsergroup.Enabled = this.UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID;
			}

			// ListBoxOne holds the available plugins and ListBoxTwo the activated ones;
			// SaveChanges stores only the GUID values found in ListBoxTwo.
			this._lstPlugins = new DualListbox();
			this._lstPlugins.ID = "_lstPlugins";
			_lstPlugins.ListBoxWidth = Unit.Pixel(DEFALT_PLUGIN_LIST_WIDTH_PIXELS);
			_lstPlugins.ListBoxHeight = Unit.Pixel(DEFAULT_PLUGIN_LIST_HEIGHT_PIXELS);
			this._lstPlugins.AddListBoxHeader = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Available, this.LanguageID);
			this._lstPlugins.RemoveListBoxHeader = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Activated, this.LanguageID);

			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria = new ModalDialogMessageBox();
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.ID = "_dlgActiveDirectoryUpdateUsersBasedOnCriteria";
			// Three answers are offered: Yes saves and re-evaluates membership, No only saves, and
			// Cancel leaves the dialog open without saving.
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.YesNoCancel;
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Text;
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.Title = Resources.Text.ConfigureUsergroupTextResources.GetMultipleEntryText(ConfigureUsergroupTextResources.MultipleEntryConfirmation, ConfigureUsergroupTextResources.MultipleEntryTitle, this.LanguageID);
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.Message = Resources.Text.ConfigureUsergroupTextResources.GetMultipleEntryText(ConfigureUsergroupTextResources.MultipleEntryConfirmation, ConfigureUsergroupTextResources.MultipleEntryMessage, this.LanguageID);
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.Visible = false;
			this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgActiveDirectoryUpdateUsersBasedOnCriteria_OnModalDialogClose);

			this._userTypesSelectorCtrl = new UserTypesSelector();
			this._userTypesSelectorCtrl.ID = "_ctrlUserTypesSelector";
			this._userTypesSelectorCtrl.LanguageID = LanguageID;

			this._chkEnableNewPluginsAutomatically = new CheckBox();
			this._chkEnableNewPluginsAutomatically.ID = "_chkEnableNewPluginsAutomatically";
			this._chkEnableNewPluginsAutomatically.Text = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.AutomaticallyEnableNewPlugins, this.LanguageID);

			this._checkboxTreeOrganizationalUnits = new UsergroupCriteriaSelector();
			this._checkboxTreeOrganizationalUnits.ID = "_chkTree";

			this._rdbNoAutomaticUserMembershipDetermination = new RadioButton();
			this._rdbNoAutomaticUserMembershipDetermination.ID = "_rdbNoAutomaticUserMembershipDetermination";
			this._rdbNoAutomaticUserMembershipDetermination.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			this._rdbNoAutomaticUserMembershipDetermination.Text = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.NoAutomaticMembershipDetermination, this.LanguageID);
			// AutoPostBack makes each change of choice post back at once, so
			// _rdbOrganizationalUnit_CheckedChanged can enable or disable the organizational unit
			// tree.
			this._rdbNoAutomaticUserMembershipDetermination.AutoPostBack = true;
			this._rdbNoAutomaticUserMembershipDetermination.CheckedChanged += new EventHandler(_rdbOrganizationalUnit_CheckedChanged);

			this._rdbDetermineAllNewUsers = new RadioButton();
			this._rdbDetermineAllNewUsers.ID = "_rdbDetermineAllUsers";
			this._rdbDetermineAllNewUsers.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			this._rdbDetermineAllNewUsers.Text = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.DetermineNewUserAutomatically, this.LanguageID);
			this._rdbDetermineAllNewUsers.AutoPostBack = true;
			this._rdbDetermineAllNewUsers.CheckedChanged += new EventHandler(_rdbOrganizationalUnit_CheckedChanged);

			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits = new RadioButton();
			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.ID = "_rdbDetermineUserMembershipBasedOnOrganizationalUnits";
			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.GroupName = RADIOGROUP_ORGANIZATIONAL_UNITS;
			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.Text = Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.DetermineExistingUsersAutomatically, this.LanguageID);
			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.AutoPostBack = true;
			this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.CheckedChanged += new EventHandler(_rdbOrganizationalUnit_CheckedChanged);

			this._plcConfiguration = new Control();
			this._plcConfiguration.ID = "_plcConfiguration";

			this._plcActiveDirectory = new Control();
			this._plcActiveDirectory.ID = "_plcActiveDirectory";

			this._plcPlugins = new Control();
			this._plcPlugins.ID = "_plcPlugins";

			this._plcHelp = new Control();
			this._plcHelp.ID = "_plcHelp";

			// Help
			this._plcHelp.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.HelpMessage, this.LanguageID) + "</td></tr></table>"));

			// Configuration
			this._plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			this._plcConfiguration.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.UsergroupName, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtName);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.CompanyName, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtCompanyName);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.CompanyContactPersonFullName, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtCompanyContactFullName);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.EmailOfTheCompanyContactPerson, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtCompanyContactEmail);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.SystemEmail, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtSystemFromAddress);
			// The first literal in the top-domain container closes the system-address row, and the
			// port row at the next step opens with the same closing tags. When the container is
			// hidden, the port row's tags close the system-address row instead, so the table stays
			// balanced either way.
			this._plcTopDomains.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.TopDomains, this.LanguageID) + ":</td><td style=\"width:100%;\" colspan=\"5\">"));
			this._plcTopDomains.Controls.Add(this._lstTopDomains);
			this._plcTopDomains.Controls.Add(this._btnRemoveTopDomain);
			this._plcTopDomains.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.AddNewTopDomain, this.LanguageID) + ":</td><td style=\"width:100%;\" colspan=\"3\">"));
			this._plcTopDomains.Controls.Add(this._txtAddTopDomain);
			this._plcTopDomains.Controls.Add(new LiteralControl("<br/><span style=\"font-size:80%;font-style:italic;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.AddNewTopDomainExample, this.LanguageID) + "</span></td><td colspan=\"2\" style=\"vertical-align:top;\">"));
			this._plcTopDomains.Controls.Add(this._btnAddTopDomain);
			// The container goes into the Configuration panel at this point, so the top-domain
			// rows render between the system address row and the protocol row.
			this._plcConfiguration.Controls.Add(this._plcTopDomains);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.ProtocolAddressPort, this.LanguageID) + ":</td><td>"));
			this._plcConfiguration.Controls.Add(this._ddlAdministrationModuleProtocol);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"width:1px;\">://</td><td style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._txtAdministrationModuleAddress);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;width:1px;\">:</td><td>"));
			this._plcConfiguration.Controls.Add(this._txtAdministrationModulePort);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.StatisticalCurrencySymbol, this.LanguageID) + ":</td><td style=\"width:100%;\" colspan=\"3\">"));
			this._plcConfiguration.Controls.Add(this._txtStatisticalMoneyRatio);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));
			this._plcConfiguration.Controls.Add(this._ddlStatisticalCurrencySymbol);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.DefaultLanguage, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(this._lngSelector);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.DefaultUserStates, this.LanguageID) + ":</td><td colspan=\"5\" style=\"width:100%;\">"));
			this._plcConfiguration.Controls.Add(new LiteralControl("<img src=\"img/pellaloricon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;"));
			this._plcConfiguration.Controls.Add(this._chkSpamFiltering);
			this._plcConfiguration.Controls.Add(new LiteralControl("&nbsp;&nbsp;<img src=\"img/virusfightericon.gif\" style=\"border-width:0px;\" align=\"absbottom\" alt=''/>&nbsp;"));
			this._plcConfiguration.Controls.Add(this._chkVirusFiltering);
			this._plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));
			// As a child of the Configuration panel, the delete dialog renders only while that
			// panel is visible.
			this._plcConfiguration.Controls.Add(this._dlgDeleteUsergroup);

			// Active Directory
			this._plcActiveDirectory.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			// The Active Directory tab itself is shown or hidden in OnPreRender according to the
			// installation's user directory type.
			this._plcActiveDirectory.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.OnlyApplicableWhenTheAdministrationUsergroupIsUsingActiveDirectory, this.LanguageID) + "</td></tr>"));
			this._plcActiveDirectory.Controls.Add(new LiteralControl("<tr><td>"));
			this._plcActiveDirectory.Controls.Add(this._rdbNoAutomaticUserMembershipDetermination);
			this._plcActiveDirectory.Controls.Add(new LiteralControl("<br/>"));
			this._plcActiveDirectory.Controls.Add(this._rdbDetermineAllNewUsers);
			this._plcActiveDirectory.Controls.Add(new LiteralControl("<br/>"));
			this._plcActiveDirectory.Controls.Add(this._rdbDetermineUserMembershipBasedOnOrganizationalUnits);
			this._plcActiveDirectory.Controls.Add(new LiteralControl("</tr></td><tr><td>"));
			this._plcActiveDirectory.Controls.Add(this._checkboxTreeOrganizationalUnits);
			this._plcActiveDirectory.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.UseTheFollowingUserTypes, this.LanguageID) + "</td></tr><tr><td>"));
			this._plcActiveDirectory.Controls.Add(this._userTypesSelectorCtrl);
			this._plcActiveDirectory.Controls.Add(new LiteralControl("</td></tr></table>"));

			// Plugins

			this._plcPlugins.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			this._plcPlugins.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.SelectPlugins, this.LanguageID) + "</td></tr>"));
			this._plcPlugins.Controls.Add(new LiteralControl("<tr><td>"));
			this._plcPlugins.Controls.Add(this._lstPlugins);
			this._plcPlugins.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			this._plcPlugins.Controls.Add(this._chkEnableNewPluginsAutomatically);
			this._plcPlugins.Controls.Add(new LiteralControl("</td></tr></table>"));

			// Create the controls
			this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));
			// The header shows the title built in CreateChildControls.
			this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + this.Title + "</td></tr><tr><td style=\"padding:0px 4px;\">"));
			this.Controls.Add(this._tabCtrl);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			// The error row sits inside the outer table, so the markup written by SetErrorMessage
			// shows up as its own row above the active panel.
			this.Controls.Add(this._errorMsg);
			this.Controls.Add(new LiteralControl("<tr><td>"));
			this.Controls.Add(this._plcConfiguration);
			this.Controls.Add(this._plcActiveDirectory);
			this.Controls.Add(this._plcPlugins);
			this.Controls.Add(this._plcHelp);
			// The Active Directory prompt is added to the outer table rather than to a tab panel,
			// so it can appear whichever tab is selected.
			this.Controls.Add(this._dlgActiveDirectoryUpdateUsersBasedOnCriteria);
			this.Controls.Add(new LiteralControl("</td></tr>"));

			if (CreateNewUsergroup == false)
			{
				// Delete and enable go in the left bottom cell, save and cancel in the right; the
				// enable button starts hidden and OnPreRender decides whether it shows.
				this.LeftBottomCell.Controls.Add(this._btnDeleteUsergroup);
			}
			this.LeftBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.LeftBottomCell.Controls.Add(this._btnEnableUsergroup);
			this.RightBottomCell.Controls.Add(this._btnSaveChanges);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(this._btnCancelChanges);

			this.Controls.Add(new LiteralControl("</table>"));

			// ListBoxOne holds the available plugins and ListBoxTwo the activated ones, so "<<"
			// moves plugins back to available and ">>" activates them, as the headers set above
			// show.
			this._lstPlugins.AddButtonText = " << ";
			this._lstPlugins.RemoveButtonText = " >> ";
			this._lstPlugins.SelectionMode = ListSelectionMode.Multiple;

			// Registers the jQuery FixInputText call to run on document ready, under the key
			// FIXINPUTTEXTWIDTH.
			ASPNetHelper.RegisterClientScriptBlock(this.Page, "FIXINPUTTEXTWIDTH", "jQuery(document).ready(function(){jQuery.FixInputText();});", int.MaxValue);
			ASPNetHelper.RegisterDefaultButton(_txtAddTopDomain, _btnAddTopDomain);
		}

		#endregion Initialization

		#region Event Handling
		/// <summary>
		/// Enables the organizational unit tree only for the container-based choice; the other two
		/// choices disable it. OnInitializeDialog also calls this handler directly to bring the
		/// tree in line with the stored evaluation type.
		/// </summary>
		private void _rdbOrganizationalUnit_CheckedChanged(object sender, EventArgs e)
		{
			if (sender == this._rdbDetermineUserMembershipBasedOnOrganizationalUnits)
			{
				this._checkboxTreeOrganizationalUnits.Enabled = true;
			}
			else if (sender == this._rdbNoAutomaticUserMembershipDetermination)
			{
				this._checkboxTreeOrganizationalUnits.Enabled = false;
			}
			else if (sender == this._rdbDetermineAllNewUsers)
			{
				this._checkboxTreeOrganizationalUnits.Enabled = false;
			}
		}

		/// <summary>
		/// Re-enables a disabled group by resetting DeleteTime to DateTime.MinValue, the value
		/// OnInitializeDialog treats as not disabled. It updates the group right away, without
		/// going through ValidateData or SaveChanges, and it does not close the dialog.
		/// </summary>
		private void _btnEnableUsergroup_Click(object sender, EventArgs e)
		{
			IUsergroup current = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);
			current.DeleteTime = DateTime.MinValue;
			this.DisabledUsergroup = false;
			ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(current);
		}

		private void _btnRemoveTopDomain_Click(object sender, EventArgs e)
		{
			// Selected items are collected first and removed afterwards, because removing items
			// while enumerating the same collection would change it during the loop.
			List<ListItem> lstToMove = new List<ListItem>(this._lstTopDomains.Items.Count);
			foreach (ListItem item in this._lstTopDomains.Items)
			{
				if (item.Selected)
				{
					lstToMove.Add(item);
				}
			}

			foreach (ListItem item in lstToMove)
			{
				this._lstTopDomains.Items.Remove(item);
			}
		}

		/// <summary>
		/// Adds one domain to the list box after checking that it is a valid wildcard domain and
		/// not already used. A failed check writes an error and leaves the text box as it is, while
		/// success clears the text box.
		/// </summary>
		private void _btnAddTopDomain_Click(object sender, EventArgs e)
		{
			if (this._txtAddTopDomain.IsEmpty == false)
			{
				// The text is normalized before it is validated and compared: an entry with
				// surrounding spaces and capital letters is stored trimmed and in lower case.
				string val = this._txtAddTopDomain.Text.Trim().ToLower();

				if (MailStrategy.ValidateWildcardDomain(val) == false)
				{
					this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.InvalidTopDomain, this.LanguageID));
					return;
				}

				//Check if it exists
				List<string> lstTopDomains = new List<string>();
				foreach (ListItem item in this._lstTopDomains.Items)
				{
					lstTopDomains.Add(item.Text);
				}

				// The existing-domain list includes other groups' domains; when editing, the
				// group's own stored domains are skipped.
				foreach (IUsergroup ug in EnterpriseCacheManager.GetUsergroups(true))
				{
					if (this.CreateNewUsergroup || ug.UsergroupID.Equals(this.UsergroupID) == false)
					{
						lstTopDomains.AddRange(ug.TopDomains);
					}
				}

				// "*" skips the duplicate check, so the catch-all entry can be added even when
				// another group or this list already has it. The comparison with List.Contains is
				// exact and case-sensitive.
				if (val != "*")
				{
					if (lstTopDomains.Contains(val))
					{
						this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.DuplicedTopDomain, this.LanguageID));
						return;
					}
				}
				this._lstTopDomains.Items.Add(val);
				this._txtAddTopDomain.Text = "";
			}
		}

		private void _tabCtrl_Click(object sender, PellaLor.Common.Web.Controls.TabCtrl.TabCtrlEventArgs e)
		{
			// The tab ID carried by the event is converted to an int and used as the tab index.
			this.SetSelectedTabIndex(Convert.ToInt32(e.TabID));
		}

		/// <summary>
		/// Keeps the tab strip and the panels in step; indexes outside 0 to 3 select a tab but
		/// leave every panel hidden.
		/// </summary>
		private void SetSelectedTabIndex(int index)
		{
			_tabCtrl.SelectedIndex = index;
			this._plcConfiguration.Visible = (index == 0);
			this._plcActiveDirectory.Visible = (index == 1);
			this._plcPlugins.Visible = (index == 2);
			this._plcHelp.Visible = (index == 3);
		}

		/// <summary>
		/// Fills every control from the cached installation details and group. It reads the stored
		/// values, sets the Active Directory choice and its ViewState originals, splits the
		/// installed plugins into available and activated, and finally opens the Configuration tab.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			InstallationDetails iDetails = EnterpriseCacheManager.GetInstallationDetails(true);
			// Add currency symbols to the list
			var lstCurSymbols = new List<string>();
			// Builds the currency list from every specific culture, keeping each non-empty symbol
			// once in the order the cultures are enumerated; the lstCurSymbols list only serves to
			// skip duplicates.
			foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
			{
				string symbol = ci.NumberFormat.CurrencySymbol;
				if ((string.IsNullOrEmpty(symbol) == false) && (lstCurSymbols.Contains(symbol) == false))
				{
					lstCurSymbols.Add(symbol);
					_ddlStatisticalCurrencySymbol.Items.Add(symbol);
				}
			}

			// Get the usergroup to show
			IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup((this.CreateNewUsergroup ? PluginUsergroupConstants.GLOBAL_USERGROUPID : this.UsergroupID));
			CustomPluginAdministration filterAdmin, policyAdmin, implAdmin;
			ListItem item;

			if (usergroup != null)
			{
				// Get the name
				if (this.CreateNewUsergroup == false)
				{
					this._txtName.Text = usergroup.Name;
				}

				// Show system from address
				this._txtSystemFromAddress.Text = usergroup.SystemFromAddress;

				// Check if https or http
				this._ddlAdministrationModuleProtocol.SelectedValue = usergroup.AdministrationModuleAddress.Substring(0, usergroup.AdministrationModuleAddress.IndexOf("://", StringComparison.InvariantCulture));

				// Show administration server and port
				this._txtAdministrationModuleAddress.Text = usergroup.AdministrationModuleAddress.Remove(0, usergroup.AdministrationModuleAddress.IndexOf("://", StringComparison.InvariantCulture) + 3);
				this._txtAdministrationModulePort.Text = usergroup.AdministrationModulePort.ToString(CultureInfo.InvariantCulture);

				// Convert Statistical ratio
				this._txtStatisticalMoneyRatio.Text = usergroup.StatisticalMoneyRatio.ToString(CultureInfo.InvariantCulture);

				// Select the language
				this._lngSelector.LanguageID = usergroup.DefaultLanguageID;

				// Show company information
				this._txtCompanyName.Text = usergroup.CompanyName;
				this._txtCompanyContactFullName.Text = usergroup.CompanyContactFullName;
				this._txtCompanyContactEmail.Text = usergroup.CompanyContactEmail;

				// Show the filter user state
				this._chkSpamFiltering.Checked = ((usergroup.DefaultUserState & UserStateEnum.SpamFilter) == UserStateEnum.SpamFilter);
				// Each checkbox mirrors one flag of the DefaultUserState bit mask. SaveChanges
				// rebuilds the mask from Default plus the checked flags.
				this._chkVirusFiltering.Checked = ((usergroup.DefaultUserState & UserStateEnum.VirusFilter) == UserStateEnum.VirusFilter);

				// Indicate automatic addition
				this._chkEnableNewPluginsAutomatically.Checked = usergroup.EnableNewPluginsAutomatically;

				// Show the selected currency symbol as default
				foreach (ListItem li in _ddlStatisticalCurrencySymbol.Items)
				{
					// Selects the first list entry whose text matches the stored symbol; if
					// nothing matches, the list keeps its default selection.
					if (li.Text == usergroup.StatisticalCurrencySymbol)
					{
						li.Selected = true;
						break;
					}
				}

				foreach (string sTopDomain in usergroup.TopDomains)
				{
					this._lstTopDomains.Items.Add(sTopDomain);
				}

				// A DeleteTime other than DateTime.MinValue marks the group as disabled.
				if (usergroup.DeleteTime != DateTime.MinValue)
				{
					this.DisabledUsergroup = true;
				}
			}
			else
			{
				//Defaultvalues for default Usergroup
				this._chkVirusFiltering.Checked = true;
				this._chkSpamFiltering.Checked = true;
			}

			if (iDetails.UserDirectoryType == UserDirectoryTypeEnum.Active_Directory)
			{
				// Under Active Directory the top-domain rows are hidden and the membership
				// criteria are used instead.
				this._plcTopDomains.Visible = false;
				EnterpriseActiveDirectoryUsergroupCriteriaEx activeDirectoryCriteria = usergroup.Criteria as EnterpriseActiveDirectoryUsergroupCriteriaEx;

				this._checkboxTreeOrganizationalUnits.Criteria = activeDirectoryCriteria;

				// Each branch checks one radio, stores the original evaluation type and user types
				// in ViewState, syncs the tree through the radio handler, and fills the user type
				// selector. Missing criteria count as None with all available user types.
				if (activeDirectoryCriteria == null)
				{
					this._rdbNoAutomaticUserMembershipDetermination.Checked = true;
					this.OriginalEvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None;
					this.OriginalUserTypes = EnterpriseTypeProvider.AvailableUserTypes;
					this._rdbOrganizationalUnit_CheckedChanged(this._rdbNoAutomaticUserMembershipDetermination, EventArgs.Empty);
					this._userTypesSelectorCtrl.UserTypes = EnterpriseTypeProvider.AvailableUserTypes;
				}
				else if (activeDirectoryCriteria.EvaluationType == EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.ContainerBased)
				{
					this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked = true;
					this.OriginalEvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.ContainerBased;
					this.OriginalUserTypes = activeDirectoryCriteria.UserTypes;
					this._rdbOrganizationalUnit_CheckedChanged(this._rdbDetermineUserMembershipBasedOnOrganizationalUnits, EventArgs.Empty);
					this._userTypesSelectorCtrl.UserTypes = activeDirectoryCriteria.UserTypes;
				}
				else if (activeDirectoryCriteria.EvaluationType == EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.FullDomain)
				{
					this._rdbDetermineAllNewUsers.Checked = true;
					this.OriginalEvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.FullDomain;
					this.OriginalUserTypes = activeDirectoryCriteria.UserTypes;
					this._rdbOrganizationalUnit_CheckedChanged(this._rdbDetermineAllNewUsers, EventArgs.Empty);
					this._userTypesSelectorCtrl.UserTypes = activeDirectoryCriteria.UserTypes;
				}
				else if (activeDirectoryCriteria.EvaluationType == EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None)
				{
					this._rdbNoAutomaticUserMembershipDetermination.Checked = true;
					this.OriginalEvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None;
					this.OriginalUserTypes = activeDirectoryCriteria.UserTypes;
					this._rdbOrganizationalUnit_CheckedChanged(this._rdbNoAutomaticUserMembershipDetermination, EventArgs.Empty);
					this._userTypesSelectorCtrl.UserTypes = activeDirectoryCriteria.UserTypes;
				}
			}

			//Insert plugin items     
			List<ListItem> lstPlugins = new List<ListItem>();
			// Plugins are first gathered into plain lists, with the display name as text and the
			// plugin GUID string as value, and only then split into available and activated.
			List<ListItem> lstAssignedPlugins = new List<ListItem>();
			// Add filters
			foreach (MailDirectionEnum direction in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
			{
				foreach (InstallationDetails.FilterInformation filter in iDetails.GetFilters(direction))
				{
					filterAdmin = null;
					// For each mail direction, every installed filter and policy action that
					// yields an administration object is listed under its direction-specific
					// module name. The administration object is disposed as soon as the name has
					// been read.
					if (PluginAdministrationHelper.GetFilterAdministration(filter.FilterGuid, null, out filterAdmin))
					{
						(filterAdmin as PolicyPluginAdministration).MailDirection = direction;
						filterAdmin.LanguageID = LanguageID;
						lstPlugins.Add(new ListItem((filterAdmin as PolicyPluginAdministration).MailDirectionModuleFullName, filter.FilterGuid.ToString()));
						filterAdmin.Dispose();
						filterAdmin = null;
					}
				}

				// Add policy actions
				foreach (InstallationDetails.PolicyActionInformation action in iDetails.GetPolicyActions(direction))
				{
					policyAdmin = null;
					if (PluginAdministrationHelper.GetPolicyActionAdministration(action.PolicyActionGuid, null, out policyAdmin))
					{
						(policyAdmin as PolicyPluginAdministration).MailDirection = direction;
						policyAdmin.LanguageID = LanguageID;
						lstPlugins.Add(new ListItem((policyAdmin as PolicyPluginAdministration).MailDirectionModuleFullName, action.PolicyActionGuid.ToString()));
						policyAdmin.Dispose();
						policyAdmin = null;
					}
				}
			}

			// Add implementations
			foreach (InstallationDetails.PluginServiceInformation implementation in iDetails.PluginServices)
			{
				implAdmin = null;
				// Service plugins are not tied to a mail direction, so they are listed once under
				// their ModuleFullName.
				if (PluginAdministrationHelper.GetServicePluginAdministration(implementation.PluginGuid, null, out implAdmin))
				{
					implAdmin.LanguageID = LanguageID;
					lstPlugins.Add(new ListItem(implAdmin.ModuleFullName, implementation.PluginGuid.ToString()));
					implAdmin.Dispose();
					implAdmin = null;
				}
			}

			// For a new group the two lists are swapped, so every installed plugin starts out
			// activated, and automatic enabling of new plugins is switched on.
			if (this.CreateNewUsergroup)
			{
				List<ListItem> m_LstTemp = lstAssignedPlugins;
				lstAssignedPlugins = lstPlugins;
				lstPlugins = m_LstTemp;
				this._chkEnableNewPluginsAutomatically.Checked = true;
			}
			else
			{
				// Move all items
				if (usergroup != null)
				{
					// Moves the item for each allowed GUID from available to activated, matching
					// on the GUID's string form. An allowed GUID with no installed plugin in the
					// list is skipped.
					foreach (Guid guid in usergroup.PluginsAllowed)
					{
						item = null;
						foreach (ListItem pluginItem in lstPlugins)
						{
							if (pluginItem.Value == guid.ToString())
							{
								item = pluginItem;
								break;
							}
						}

						if (item != null)
						{
							lstPlugins.Remove(item);
							lstAssignedPlugins.Add(item);
						}
					}
				}
			}

			// Add items to the plugins in the two listboxes
			foreach (ListItem pluginItem in lstPlugins)
			{
				this._lstPlugins.ListBoxOneItems.Add(pluginItem);
			}

			foreach (ListItem pluginItem in lstAssignedPlugins)
			{
				this._lstPlugins.ListBoxTwoItems.Add(pluginItem);
			}

			// Every initialization ends on the Configuration tab.
			SetSelectedTabIndex(0);

			//Set UsergroupId to delegate.
			this._dlgDeleteUsergroup.Visible = false;
			// Passes language, group ID and security type on to the delete dialog, which stays
			// hidden until btnDeleteUsergroup_Click shows it.
			this._dlgDeleteUsergroup.LanguageID = this.LanguageID;
			this._dlgDeleteUsergroup.UsergroupID = this.UsergroupID;
			this._dlgDeleteUsergroup.SecurityType = this.SecurityType;

		}

		private void _btnCancelChanges_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// When the data is valid, saves directly, or first asks through the Active Directory
		/// prompt whether membership should be re-evaluated when the criteria changed. Invalid data
		/// leaves the error message written by ValidateData on display.
		/// </summary>
		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			bool usergroupCriteriasChanged;
			if (ValidateData(out usergroupCriteriasChanged))
			{
				if (usergroupCriteriasChanged)
				{
					this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.LanguageID = this.LanguageID;
					// The chained assignment sets both InitializeDialog and Visible to true, so
					// the prompt opens on this response.
					this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.InitializeDialog = this._dlgActiveDirectoryUpdateUsersBasedOnCriteria.Visible = true;
				}
				else
				{
					this.SaveChanges(false, false);
				}
			}
		}

		/// <summary>
		/// Deletes the group only when the delete button is enabled, the group is neither the
		/// default nor the global group, and the dialog is in edit mode; in every other case the
		/// dialog just closes without a result.
		/// </summary>
		private void btnDeleteUsergroup_Click(object sender, EventArgs e)
		{
			if (this._btnDeleteUsergroup.Enabled && this.UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID && this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID && (this.CreateNewUsergroup == false))
			{
				// A group that still has users goes through the secondary dialog; an empty group
				// is deleted right away and the dialog closes with DELETE.
				int iCount = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(this.UsergroupID).Count;
				if (iCount != 0)
				{
					this._dlgDeleteUsergroup.InitializeDialog = true;
					this._dlgDeleteUsergroup.Visible = true;
				}
				else
				{
					EnterpriseModalDialogDeleteUsergroup.DeleteUsergroup(this.UsergroupID);
					Close(RESULT_USERGROUP_DELETED);
				}
			}
			else
			{
				Close();
			}
		}

		private void _dlgDeleteUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// Only a DELETE result closes this dialog; any other result from the delete dialog
			// leaves it open.
			if (e.Result == RESULT_USERGROUP_DELETED)
			{
				Close(RESULT_USERGROUP_DELETED);
			}
		}

		private void _dlgActiveDirectoryUpdateUsersBasedOnCriteria_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// Yes saves and then re-evaluates membership, clearing the cached user list so it is
			// reloaded; No saves without the membership update, and Cancel saves nothing.
			if (e.Result == ModalDialogMessageBox.MB_YES)
			{
				this.SaveChanges(true, false);
				EnterpriseCacheManager.ClearUserList();
			}
			else if (e.Result == ModalDialogMessageBox.CMD_NO)
			{
				this.SaveChanges(false, false);
			}
		}
		#endregion Event Handling

		#region Private methods

		/// <summary>
		/// Copies the controls into an IUsergroup and sends it to the administration interface,
		/// creating or updating it. Optionally it re-evaluates membership, then fires the update
		/// event and closes. If the group cannot be found, nothing happens. A conversion failure
		/// writes an error message and returns before anything is sent.
		/// </summary>
		private void SaveChanges(bool updateUserListBasedOnCriteria, bool includeUsersInOtherUsergroups)
		{
			// Makes sure the child controls exist before they are read; CreateChildControls sets
			// ChildControlsCreated, so this rebuilds nothing.
			this.EnsureChildControls();

			// A new group starts from an empty Usergroup rather than from the global template used
			// for display.
			IUsergroup usergroup = (this.CreateNewUsergroup ? new Usergroup() : EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID));

			if (usergroup != null)
			{
				// Tracks how far the conversion got. Any exception while iSector is 0, such as a
				// port that is not a number or is out of range, shows the invalid-port message.
				// Any exception after the port has been accepted shows the message keyed
				// Error_AdministrationModuleAddressIsInvalid.
				int iSector = 0;
				int iAdministrationModulePort;
				try
				{
					// Usergroup name
					usergroup.Name = this._txtName.Text.Trim();

					// Administration module address
					usergroup.AdministrationModuleAddress = this._ddlAdministrationModuleProtocol.SelectedItem.Text + "://" + this._txtAdministrationModuleAddress.Text.Trim();

					//Administration module port
					iAdministrationModulePort = Convert.ToInt32(this._txtAdministrationModulePort.Text.Trim());
					// Allows 0 to 65535 inclusive; for example 70000 throws and is reported as an
					// invalid port.
					if (iAdministrationModulePort < 0 || iAdministrationModulePort > 65535)
					{
						throw new Exception("Administration module port is not in the allowed range");
					}
					iSector = 1;
					usergroup.AdministrationModulePort = iAdministrationModulePort;

					// Statistical currency symbol and ratio
					usergroup.StatisticalMoneyRatio = Convert.ToSingle(this._txtStatisticalMoneyRatio.Text.Trim());
					usergroup.StatisticalCurrencySymbol = this._ddlStatisticalCurrencySymbol.SelectedItem.Text;

					// System from address
					usergroup.SystemFromAddress = this._txtSystemFromAddress.Text.Trim();

					// Default language
					usergroup.DefaultLanguageID = this._lngSelector.LanguageID;

					// Company information
					usergroup.CompanyName = this._txtCompanyName.Text;
					usergroup.CompanyContactFullName = this._txtCompanyContactFullName.Text;
					usergroup.CompanyContactEmail = this._txtCompanyContactEmail.Text;

					// Automatically activated
					usergroup.EnableNewPluginsAutomatically = this._chkEnableNewPluginsAutomatically.Checked;
				}
				catch
				{
					if (iSector == 0)
					{
						this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_AdministrationModulePortIsInvalid, this.LanguageID));
					}
					else if (iSector == 1)
					{
						this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_AdministrationModuleAddressIsInvalid, this.LanguageID));
					}
					return;
				}

				// The list box contents replace the stored top domains entirely; under Active
				// Directory the rows are hidden but the list loaded from the group is still
				// written back.
				WildcardList lstTopDomains = new WildcardList();
				foreach (ListItem li in this._lstTopDomains.Items)
				{
					lstTopDomains.Add(li.Text);
				}
				usergroup.TopDomains = lstTopDomains;

				// User state defaults
				usergroup.DefaultUserState = UserStateEnum.Default;
				// With both boxes checked the result is Default | SpamFilter | VirusFilter; with
				// neither it is Default alone.
				if (this._chkSpamFiltering.Checked)
				{
					usergroup.DefaultUserState = usergroup.DefaultUserState | UserStateEnum.SpamFilter;
				}
				if (this._chkVirusFiltering.Checked)
				{
					usergroup.DefaultUserState = usergroup.DefaultUserState | UserStateEnum.VirusFilter;
				}

				// Setup plugins
				List<Guid> lstPlugins = new List<Guid>();
				// Only the activated list counts: each item's value is parsed back into a Guid,
				// and together they replace PluginsAllowed.
				foreach (ListItem li in this._lstPlugins.ListBoxTwoItems)
				{
					lstPlugins.Add(new Guid(li.Value));
				}
				usergroup.PluginsAllowed = lstPlugins.ToArray();

				// Get stuff from installation details
				InstallationDetails iDetails = EnterpriseCacheManager.GetInstallationDetails(true);
				if (iDetails.UserDirectoryType == UserDirectoryTypeEnum.Active_Directory)
				{
					// The criteria object comes from the tree and is changed in place before it is
					// assigned to the group.
					EnterpriseActiveDirectoryUsergroupCriteriaEx updatedCriteria = this._checkboxTreeOrganizationalUnits.Criteria;

					if (this._rdbDetermineAllNewUsers.Checked)
					{
						updatedCriteria.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.FullDomain;
						// Full-domain evaluation replaces the tree's selection with every
						// configured organizational unit whose ObjectClass matches "top", "domain"
						// and "domainDNS" through ArrayCompare.
						updatedCriteria.LDAPCriterias = (EnterpriseCacheManager.GetUserDirectorySettings(true) as EnterpriseActiveDirectoryUserDirectorySettings).OrganizationalUnits.FindAll(delegate(ActiveDirectoryUnitInformation ui) { return ui.ObjectClass.ArrayCompare("top", "domain", "domainDNS"); }).ToArray();
					}
					else if (this._rdbNoAutomaticUserMembershipDetermination.Checked)
					{
						updatedCriteria.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.None;
						updatedCriteria.LDAPCriterias = new ActiveDirectoryUnitInformation[] { };
					}
					else if (this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked)
					{
						// Container-based evaluation keeps the LDAP criteria as selected in the
						// tree.
						updatedCriteria.EvaluationType = EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.ContainerBased;
					}

					updatedCriteria.UserTypes = this._userTypesSelectorCtrl.UserTypes;

					usergroup.Criteria = updatedCriteria;

				}

				if (CreateNewUsergroup)
				{
					// The new ID is stored before UpdateUserListBasedOnCriteria runs, so
					// membership is evaluated for the group just created.
					UsergroupID = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CreateUsergroup(usergroup);
				}
				else
				{
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(usergroup);
				}

				if (updateUserListBasedOnCriteria)
				{
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUserListBasedOnCriteria(UsergroupID, includeUsersInOtherUsergroups);
				}

				SolutionEventPool.Current.FireEvent(PellaLor.Common.Web.Controls.Administration.Client.AdministrationEvents.EVT_USERGROUP_UPDATE);
				// Fires the usergroup update event, then closes with CREATED or REFRESH so the
				// caller knows which kind of save happened.
				Close(this.CreateNewUsergroup ? RESULT_USERGROUP_CREATED : RESULT_REFRESH_DATAGRID);
			}
		}

		/// <summary>
		/// Returns false and writes an error for the first failing check. It also sets
		/// usergroupCriteriaChanged when the Active Directory settings differ from those loaded,
		/// which _btnSaveChanges_Click uses to decide whether to show the prompt.
		/// </summary>
		private bool ValidateData(out bool usergroupCriteriaChanged)
		{
			bool validData = true;
			usergroupCriteriaChanged = false;

			// The trimmed text is written back into the text boxes, so the checks below and the
			// later save see the same values.
			this._txtName.Text = this._txtName.Text.Trim();
			this._txtCompanyName.Text = this._txtCompanyName.Text.Trim();
			this._txtCompanyContactFullName.Text = this._txtCompanyContactFullName.Text.Trim();
			this._txtCompanyContactEmail.Text = this._txtCompanyContactEmail.Text.Trim();
			this._txtSystemFromAddress.Text = this._txtSystemFromAddress.Text.Trim();

			// Each branch assigns validData and tests it in one expression; the checks stop at the
			// first failure, so only one message is shown.
			if ((validData = (this._txtName.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_NameIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtCompanyName.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_CompanyNameIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtCompanyContactFullName.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_CompanyContactPersonFullnameIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtCompanyContactEmail.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_CompanyContactPersonEmailIsEmpty, this.LanguageID));
			}
			else if ((validData = ValidateEmail(this._txtCompanyContactEmail.Text)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_CompanyContactPersonEmailIsInvalid, this.LanguageID));
			}
			else if ((validData = (this._txtAdministrationModuleAddress.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_AdministrationModuleAddressIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtAdministrationModulePort.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_AdministrationModulePortIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtStatisticalMoneyRatio.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_StatisticalMoneyRatioIsEmpty, this.LanguageID));
			}
			else if ((validData = (this._txtSystemFromAddress.IsEmpty == false)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_SystemEmailAddressIsEmpty, this.LanguageID));
			}
			else if ((validData = ValidateEmail(this._txtSystemFromAddress.Text)) == false)
			{
				this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_SystemEmailAddressIsInvalid, this.LanguageID));
			}

			IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);

			// Only full-domain and container-based choices can count as a change; choosing no
			// automatic determination never opens the prompt.
			if (this._rdbDetermineAllNewUsers.Checked || this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked)
			{
				// Example: criteria loaded as ContainerBased and now set to FullDomain means a
				// change. With the same type and the same user types, the stored criteria are
				// compared with the tree's through Equals.
				if (this._rdbDetermineAllNewUsers.Checked && this.OriginalEvaluationType != EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.FullDomain)
				{
					usergroupCriteriaChanged = true;
				}
				else if (this._rdbDetermineUserMembershipBasedOnOrganizationalUnits.Checked && this.OriginalEvaluationType != EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.ContainerBased)
				{
					usergroupCriteriaChanged = true;
				}
				else if (this.OriginalUserTypes.ArrayCompare(this._userTypesSelectorCtrl.UserTypes) == false)
				{
					usergroupCriteriaChanged = true;
				}
				else
				{
					IUsergroup originalUsergroup = null;
					// A new group is compared with the global group's criteria, the same group
					// OnInitializeDialog used to fill the tree.
					if (this.CreateNewUsergroup)
					{
						originalUsergroup = usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
					}
					else
					{
						originalUsergroup = usergroups.GetUsergroup(this.UsergroupID);
					}
					if (originalUsergroup != null)
					{
						EnterpriseActiveDirectoryUsergroupCriteriaEx crit1 = originalUsergroup.Criteria as EnterpriseActiveDirectoryUsergroupCriteriaEx;
						EnterpriseActiveDirectoryUsergroupCriteriaEx crit2 = this._checkboxTreeOrganizationalUnits.Criteria;
						usergroupCriteriaChanged = (crit1.Equals(crit2) == false);
					}
					else
					{
						usergroupCriteriaChanged = true;
					}
				}
			}

			// The name must not equal another group's name as compared by
			// Functions.StringCompareIgnoreCase. When creating, every existing group is checked;
			// when editing, the group's own entry is skipped.
			foreach (IUsergroup ug in usergroups)
			{
				if (this.CreateNewUsergroup || ug.UsergroupID != this.UsergroupID)
				{
					if (Functions.StringCompareIgnoreCase(ug.Name, this._txtName.Text))
					{
						this.SetErrorMessage(Resources.Text.ConfigureUsergroupTextResources.GetText(ConfigureUsergroupTextResources.Error_UsergroupNameExists, this.LanguageID));
						validData = false;
						break;
					}
				}
			}
			return validData;
		}

		private static bool ValidateEmail(string email)
		{
			return MailStrategy.ValidateEmail(email);
		}

		private void SetErrorMessage(string msg)
		{
			// Each call replaces the previous message; the text is placed into the row markup
			// without encoding.
			this._errorMsg.Text = "<tr><td style=\"color:#ff0000;\">" + msg + "</td></tr>";
		}

		#endregion Private methods

		#region OnPreRender
		/// <summary>
		/// Raises Prerender Event
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Runs on every request, so the Active Directory tab follows the current directory
			// type even after postbacks.
			base.OnPreRender(e);
			InstallationDetails iDetails = EnterpriseCacheManager.GetInstallationDetails(true);
			if (iDetails.UserDirectoryType == UserDirectoryTypeEnum.Active_Directory)
			{
				this._tabCtrl.TabVisibleState(TabIDActiveDirectory, true);
			}
			else
			{
				this._tabCtrl.TabVisibleState(TabIDActiveDirectory, false);
			}

			// The enable button shows for a disabled group unless it is the default group; for the
			// default group it keeps the hidden state set in BuildPage.
			if (this.UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID)
			{
				this._btnEnableUsergroup.Visible = this.DisabledUsergroup;
			}
		}
		#endregion
	} // ModalDialogConfigureUsergroup
}
