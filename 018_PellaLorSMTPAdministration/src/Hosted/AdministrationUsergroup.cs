/*
 * Serves an ASP.NET administration page where a usergroup administrator edits the group's company
 * details, statistics ratio, default language, default filter flags and time zone, manages the
 * group's outbound routes, and can delete the group. OnInit wires the control events, and both the
 * first load and the handlers set the DoDataBind flag. OnPreRender binds data only when that flag
 * is set, filling whichever panel is visible. The usergroup and routing list are read from
 * CacheManager, changes go through SMTPAdministrationFactory.Current, and the related caches are
 * cleared after an update. A ViewState flag makes the form fields fill from the stored usergroup
 * once, so later postbacks keep what the user typed.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.UserDirectory;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Net;

using CommonPhrases = PellaLor.Common.Resources.Text.CommonPhrases;
using ConfigureUsergroupTextResources = PellaLor.SMTP.Administration.Resources.Text.ConfigureUsergroupTextResources;
using TextResource = PellaLor.Common.Resources.Text.TextResource;

namespace PellaLor.SMTP.Administration.Hosted
{
  /// <summary>
  /// Access is limited to usergroup administrators through PageAccessList. The group being edited
  /// is the base page's UsergroupID, and the route configure and delete handlers check ownership
  /// against it before acting.
  /// </summary>
  public class AdministrationUsergroup : SMTPBasePage
  {
    #region Controls
    protected ContentContainer SFContainer;
    protected PellaLor.Common.Web.Controls.Content MasterContent;
    protected ModalDialogMessageBox _dlgDeleteUsergroup;
    protected ContentTitleControl _ctrlContentTitle;
    protected TabCtrl _tabCtrl;
    protected LiteralControl _lblErrorMsg;
    /// <summary>
    /// Container of the usergroup settings tab; BindData also uses its Visible value to decide
    /// which panel gets bound.
    /// </summary>
    protected Control _plcUsergroupDetails;
    protected LiteralControl _lblUsergroupName;
    protected Literal _lblUsergroupNameValue;
    protected LiteralControl _lblCompanyName;
    protected ExTextBox _txtCompanyName;
    protected LiteralControl _lblCompanyContact;
    protected ExTextBox _txtCompanyContact;
    protected LiteralControl _lblCompanyContactEmail;
    protected ExTextBox _txtCompanyContactEmail;
    protected LiteralControl _lblDomains;
    /// <summary>
    /// Read-only list of the group's top domains; InitializeComponent disables it and sets its row
    /// count.
    /// </summary>
    protected System.Web.UI.WebControls.ListBox _lbxTopDomains;
    protected LiteralControl _lblStatisticalMoney;
    protected ExTextBox _txtStatisticalMoney;
    /// <summary>
    /// Filled with distinct currency symbols by InitializeCurrencyDdl on the first bind; save
    /// stores its selected value trimmed as the group's currency symbol.
    /// </summary>
    protected System.Web.UI.WebControls.DropDownList _ddlStatisticalMoneyCurrencyRatio;
    protected LiteralControl _lblDefaulLanguage;
    protected LanguageSelector _languageSelector;
    protected LiteralControl _lblDefaultState;
    protected LiteralControl _lblPellalor;
    protected System.Web.UI.WebControls.CheckBox _chkPellalor;
    protected LiteralControl _lblVirusFighter;
    protected System.Web.UI.WebControls.CheckBox _chkVirusfighter;
    protected LiteralControl _lblTimeZone;
    protected TimeZoneSelector _timeZoneSelector;
    protected ExImageButton _btnDeleteUsergroup;
    protected ExImageButton _btnSaveUsergroupDetails;
    /// <summary>
    /// Container of the routing tab; it is bound only when the settings panel is hidden.
    /// </summary>
    protected Control _plcOutboundRoutes;
    protected DataGridOutboundRoutes _dgOutboundRoutes;
    protected PellaLor.Common.Web.Controls.Data.DataPager _pagerOutboundRoutes;
    protected ExImageButton _btnCreateNewOutboundRouteButton;
    protected ExImageButton _btnSaveOutboundRoutes;
    protected ModalDialogConfigureRoute _dlgConfigureRoute;
    #endregion

    /// <summary>
    /// Fixed identifier returned by PageGUID.
    /// </summary>
    private static readonly Guid _pageGUID = new Guid("{E03A7812-FB1B-4e03-B39D-0828E7144204}");
    /// <summary>
    /// Row count given to the top domains list box.
    /// </summary>
    private static int DOMAIN_TEXTBOX_LINES_COUNT = 5;

    /// <summary>
    /// Indicates if the page data is first time bind when it goes in view state
    /// </summary>
    private bool IsFirstDataBind
    {
      get
      {
        // A missing ViewState entry means no bind has been recorded yet, so the first request
        // reads true. BindUsergroupData sets it to false once the form is filled.
        object value = ViewState["fdb"];
        if (value == null)
        {
          return true;
        }

        return Convert.ToBoolean(value);
      }
      set
      {
        ViewState["fdb"] = value;
      }
    }

    #region protected text resource class
    /// <summary>
    /// Holds the page's built-in strings, indexed by the TextID constants. Each constant must equal
    /// the position of its string in TEXT, because GetText indexes the array with it directly.
    /// </summary>
    internal sealed class SMTPAdministrationUsergroupTextSection : PellaLor.SMTP.Resources.Text.ISMTPTextSection, PellaLor.Common.Resources.Text.ITextSection
    {
      #region internal constants
      internal const string TEXT_SECTION = "SMTPAdministrationUsergroup";
      internal const int TextIDPageTitle = 0;
      internal const int TextIDPageDescription = 1;
      internal const int TextIDUsergroupSettings = 2;
      internal const int TextIDRoutingSettings = 3;
      internal const int TextIDusergroupName = 4;
      internal const int TextIDCompanyName = 5;
      internal const int TextIDCompanyContact = 6;
      internal const int TextIDCompanyContactEmail = 7;
      internal const int TextIDStatisticsRatio = 8;
      internal const int TextIDDefaultLanguage = 9;
      internal const int TextIDFilterState = 10;
      internal const int TextIDUsergroupNotFoundErrMsg = 11;
      internal const int TextIDAddNewConnector = 12;
      internal const int TextIDConfirmDialogTitle = 13;
      internal const int TextIDConfirmDialogQuestion = 14;
      internal const int TextIDTopDomains = 15;

      /// <summary>
      /// Filled once by the static constructor; entry i is the fallback text for text ID i.
      /// </summary>
      internal static readonly string[] TEXT;
      #endregion

      #region static constructor
      static SMTPAdministrationUsergroupTextSection()
			{
        TEXT = new string[] 
		{
			"Usergroup configuration", 
			"Enables basic configuration for usergroup administrators", 
			"Usergroup settings", 
			"Routing settings", 
			"Name", 
			"Company name", 
			"Company contact", 
			"Company contact e-mail", 
			"Statistics money saved ratio", 
			"Default language", 
			"Default filter state", 
			"Unknown usergroup", 
			"Add new connector",
			"Confirm deleting usergroup",
			"Are you sure you want to delete your usergroup?|BR||BR|This action will disable access and filtering to you and all your users to |PRODUCT NAME|!",
			"Top domains"
		};
			}
      #endregion

      #region internal static string GetText(int textID, int languageID)
      /// <summary>
      /// Asks TextResource for the section's text in the given language, passing the built-in
      /// string as the fallback. An ID outside 0..15 throws IndexOutOfRangeException at the array
      /// access, before the lookup runs.
      /// </summary>
      internal static string GetText(int textID, int languageID)
      {
        string result = TextResource.GetText(
          languageID,
          TEXT_SECTION,
          textID, TEXT[textID]);

        // Only the delete confirmation question is formatted. {0} and {1} become HTML line breaks
        // and {2} becomes the product name, so a translation for this ID must not use placeholder
        // indexes above 2 and must double any literal braces.
        if (textID == TextIDConfirmDialogQuestion) 
        {
          result = String.Format(result, "<br />", "<br />", "PellaLor Mail Gateway");
        }

        return result;
      }
      #endregion

      #region ISMTPTextSection members
      /// <summary>
      /// Hands out the same TEXT array reference, not a copy.
      /// </summary>
      public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
      {
        textSection = TEXT_SECTION;
        text = TEXT;
      }
      #endregion
    }
    #endregion

    #region Overriden properties

    /// <summary>
    /// Returns PageAccessList of administrator
    /// </summary>
    protected override PageAccessListEnum PageAccessList
    {
      get
      {
        return PageAccessListEnum.UsergroupAdministratorAccess;
      }
    }

    /// <summary>
    /// Returns help id of the page
    /// </summary>
    protected override int HelpID
    {
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Returns GUID of the page
    /// </summary>
    public override Guid PageGUID
    {
      get
      {
        return _pageGUID;
      }
    }
    #endregion

    #region Overriden methods
    /// <summary>
    /// Returns title and description of page to be put in the title bar and in the bookmarks
    /// </summary>
    /// <param name="languageID">Page must represent itself in the language
    /// with ID equal to this parameter</param>
    /// <param name="pageTitle">Returns title of page</param>
    /// <param name="pageDescription">Returns description of page</param>
    public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
    {
      // Both strings use the caller's languageID, not the page's LanguageID.
      pageTitle = SMTPAdministrationUsergroupTextSection.GetText(SMTPAdministrationUsergroupTextSection.TextIDPageTitle, languageID);
      pageDescription = SMTPAdministrationUsergroupTextSection.GetText(SMTPAdministrationUsergroupTextSection.TextIDPageDescription, languageID);
    }

    /// <summary>
    /// Returns text section constant and text resource list
    /// </summary>
    protected override void GetTextResources(out string textSection, out string[] textList)
    {
      // Gives the base page the same section name and array as the nested text class, so both see
      // identical defaults.
      textSection = SMTPAdministrationUsergroupTextSection.TEXT_SECTION;
      textList = SMTPAdministrationUsergroupTextSection.TEXT;
    }

    /// <summary>
    /// Handles SFPage.Load event
    /// </summary>
    protected override void SFPage_Load(object sender, System.EventArgs e)
    {
      // Display page title and help link
      _ctrlContentTitle.Initialize(
        SMTPAdministrationUsergroupTextSection.GetText(SMTPAdministrationUsergroupTextSection.TextIDPageTitle,
        LanguageID),
        HelpID,
        LanguageID);

      // Tabs are added only on the first request, settings first and routing second. ShowPage
      // treats selection 0 as settings and 1 as routing, so this order must stay matched.
      if (!IsPostBack)
      {
        _tabCtrl.AddTab(
          SMTPAdministrationUsergroupTextSection.GetText(
          SMTPAdministrationUsergroupTextSection.TextIDUsergroupSettings,
          LanguageID));

        _tabCtrl.AddTab(
          SMTPAdministrationUsergroupTextSection.GetText(
          SMTPAdministrationUsergroupTextSection.TextIDRoutingSettings,
          LanguageID));

        // Shows the panel for the current selection and requests a bind in OnPreRender.
        ShowPage(_tabCtrl.SelectedIndex);
      }
    }

    /// <summary>
    /// Register event-handlers
    /// </summary>
    /// <param name="e"></param>
    override protected void OnInit(EventArgs e)
    {
      // Handlers are attached before base.OnInit runs, so they are in place for the page's later
      // events.
      InitializeComponent();
      base.OnInit(e);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      // TabCtrl events
      _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

      _btnSaveUsergroupDetails.Click += new System.EventHandler(_btnSaveUsergroupDetails_Click);

      // OutboundRouting events
      _btnCreateNewOutboundRouteButton.Click += new System.EventHandler(_btnCreateNewOutboundRouteButton_Click);
      _dlgConfigureRoute.OnModalDialogClose += new PellaLor.Common.Web.Controls.ModalDialogResultEventHandler(_dlgConfigureRoute_OnModalDialogClose);

      // Routing events
      _btnDeleteUsergroup.Click += new System.EventHandler(_btnDeleteUsergroup_Click);

      // Routing DataGrid
      _dgOutboundRoutes.ConfigureRoute += new System.EventHandler(Routes_Configure);
      _dgOutboundRoutes.DeleteRoute += new System.EventHandler(Routes_DeleteCommand);
      _dgOutboundRoutes.CheckRoute += new System.EventHandler(Routes_CheckConnection);
      _dgOutboundRoutes.OnSortColumnClick += new EventHandler(_dgOutboundRoutes_OnSortColumnClick);

      _dlgDeleteUsergroup.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgDeleteUsergroup_OnModalDialogClose);

      _dlgDeleteUsergroup.Height = Unit.Pixel(100);

      _btnSaveOutboundRoutes.Visible = false;

      _lbxTopDomains.Rows = DOMAIN_TEXTBOX_LINES_COUNT;
      _lbxTopDomains.Enabled = false;
      _lbxTopDomains.CssClass = "AdministrationUsergroupListBoxTopDomains";
    }

    private void _dgOutboundRoutes_OnSortColumnClick(object sender, EventArgs e)
    {
      // A sort header click only requests a rebind, so the grid is filled again in OnPreRender.
      DoDataBind = true;
    }
    #endregion

    #region Handling of dialogs
    private void _dlgDeleteUsergroup_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
    {
      // Only the exact result "YES" disables the group; any other result changes nothing.
      if (e.Result == "YES")
      {
        DisableUsers();

        // Redirect with endResponse true ends the request, so nothing after it runs and the page
        // is not rendered.
        Page.Response.Redirect("/SecureLogout.aspx", true);
      }
    }

    #endregion

    #region Handling of events

    private void _btnDeleteUsergroup_Click(object sender, System.EventArgs e)
    {
      // The dialog opens only when the delete button itself raised the event.
      if (sender == _btnDeleteUsergroup)
      {
        _dlgDeleteUsergroup.Title = SMTPAdministrationUsergroupTextSection.GetText(
          SMTPAdministrationUsergroupTextSection.TextIDConfirmDialogTitle, LanguageID);

        _dlgDeleteUsergroup.Message = SMTPAdministrationUsergroupTextSection.GetText(
          SMTPAdministrationUsergroupTextSection.TextIDConfirmDialogQuestion, LanguageID);
        
        _dlgDeleteUsergroup.LanguageID = LanguageID;
        // Setting Visible shows the dialog. Its answer comes back through
        // _dlgDeleteUsergroup_OnModalDialogClose.
        _dlgDeleteUsergroup.Visible = true;
      }
    }

    // disables user in DB
    private void DisableUsers()
    {
      // user group
      PellaLor.Common.UserDirectory.IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(UsergroupID);
      // A missing group does nothing. Otherwise the group is marked deleted by setting DeleteTime
      // to now instead of being removed. The update is stored, the cached usergroups are cleared
      // so later reads reload them, and then the deleted-by-user mail is requested with the
      // current user's ID.
      if (usergroup != null)
      {
        usergroup.DeleteTime = DateTime.Now;
        SMTPAdministrationFactory.Current.UpdateUsergroup(usergroup);
        CacheManager.ClearUsergroups();
        SMTPAdministrationFactory.Current.SendDeletedByUserEmail(UsergroupID, SMTPSecurityManager.GetUserUniqueID());
      }
    }

    private void Routes_Configure(object sender, System.EventArgs e)
    {
      // The grid passes the route's GUID in the button's CommandArgument. An argument that is not
      // a GUID makes new Guid throw FormatException.
      ExImageButton button = sender as ExImageButton;
      if (button != null &&
        button.CommandArgument != null)
      {
        RoutingEntry entry = CacheManager.GetRoutingList(true)[new Guid(button.CommandArgument)];
        // The dialog opens only for a route that exists and belongs to this usergroup, so an
        // argument naming another group's route is ignored.
        if (entry != null && entry.UsergroupID == UsergroupID)
        {
          _dlgConfigureRoute.CreateNew = false;
          _dlgConfigureRoute.UniqueRouteID = new Guid(button.CommandArgument);
          // Any type other than Inbound is shown as Outbound.
          _dlgConfigureRoute.RoutingType = (entry.Type == RoutingTypeEnum.Inbound ? RoutingTypeEnum.Inbound : RoutingTypeEnum.Outbound);
          _dlgConfigureRoute.LanguageID = LanguageID;
          _dlgConfigureRoute.SecurityType = SecurityType;
          _dlgConfigureRoute.UsergroupID = this.UsergroupID;
          _dlgConfigureRoute.InitializeDialog = true;
          _dlgConfigureRoute.Visible = true;
        }
      }
    }

    /// <summary>
    /// Also called from the configure dialog's close handler, with a throwaway button that carries
    /// the route ID.
    /// </summary>
    private void Routes_DeleteCommand(object sender, System.EventArgs e)
    {
      ExImageButton button = sender as ExImageButton;
      if (button != null &&
        button.CommandArgument != null)
      {
        RoutingList routings = CacheManager.GetRoutingList(true);
        Guid routeID = new Guid(button.CommandArgument);
        RoutingEntry entry = routings[routeID];
        // Same ownership check as configure: an unknown route, or one belonging to another group,
        // leaves the list unchanged.
        if (entry == null || entry.UsergroupID != UsergroupID)
        {
          return;
        }

        // The route is removed from the cached list object and SetRoutingList is called with that
        // same list. A rebind is then requested so the grid drops the row.
        routings.Remove(routeID);
        CacheManager.SetRoutingList(routings);

        DoDataBind = true;
      }
    }

    private void Routes_CheckConnection(object sender, System.EventArgs e)
    {
      ExImageButton button = sender as ExImageButton;
      if (button != null)
      {
        // Runs the factory's check of the outbound routings, not just the clicked route. The
        // sender only has to be an ExImageButton.
        SMTPAdministrationFactory.Current.CheckOutboundRoutings();
        DoDataBind = true;
      }
    }

    /// <summary>
    /// Handles route configuration dialog OnModalDialogClose event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _dlgConfigureRoute_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
    {
      // A null event or result skips both actions, but a rebind is still requested below.
      if (e != null && e.Result != null)
      {
        // A result of the form DELETE:<guid> reuses Routes_DeleteCommand. The text after the
        // prefix becomes a new button's CommandArgument; for example, DELETE:{id} yields {id},
        // which then passes through the same ownership check.
        if (e.Result.StartsWith("DELETE:"))
        {
          ExImageButton button = new ExImageButton();
          button.CommandArgument = e.Result.Substring("DELETE:".Length);
          Routes_DeleteCommand(button, EventArgs.Empty);
        }
        else if (e.Result.StartsWith("SAVE"))
        {
          // After a save, the outbound routings are checked again before the grid is rebound.
          SMTPAdministrationFactory.Current.CheckOutboundRoutings();
        }
      }

      DoDataBind = true;
    }

    /// <summary>
    /// Handles "Add new routing" button Click event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _btnCreateNewOutboundRouteButton_Click(object sender, System.EventArgs e)
    {
      // CreateNew with an empty route ID tells the dialog that no existing route is being opened;
      // the type is fixed to Outbound for this group.
      _dlgConfigureRoute.CreateNew = true;
      _dlgConfigureRoute.UniqueRouteID = Guid.Empty;
      _dlgConfigureRoute.UsergroupID = UsergroupID;
      _dlgConfigureRoute.RoutingType = RoutingTypeEnum.Outbound;
      _dlgConfigureRoute.LanguageID = this.LanguageID;
      _dlgConfigureRoute.SecurityType = this.SecurityType;
      _dlgConfigureRoute.InitializeDialog = true;
      _dlgConfigureRoute.Visible = true;
    }

    /// <summary>
    /// Handles Save button in "User group details" panel
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _btnSaveUsergroupDetails_Click(object sender, EventArgs e)
    {
      // Nothing happens if the group is missing from the cache.
      IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(UsergroupID);
      if (usergroup != null)
      {
        // Each failed check throws with a localized message. The catch shows that message in the
        // error label, so UpdateUsergroup is not reached.
        try
        {
          // Understand the form data
          _txtCompanyName.Text = _txtCompanyName.Text.Trim();
          if (string.IsNullOrEmpty(_txtCompanyName.Text))
          {
            throw new Exception(ConfigureUsergroupTextResources.GetText(41, LanguageID));
          }

          _txtCompanyContact.Text = _txtCompanyContact.Text.Trim();
          if (string.IsNullOrEmpty(_txtCompanyContact.Text))
          {
            throw new Exception(ConfigureUsergroupTextResources.GetText(42, LanguageID));
          }

          _txtCompanyContactEmail.Text = _txtCompanyContactEmail.Text.Trim();
          if (string.IsNullOrEmpty(_txtCompanyContactEmail.Text))
          {
            throw new Exception(ConfigureUsergroupTextResources.GetText(43, LanguageID));
          }

          // update usergroup object
          usergroup.CompanyName = _txtCompanyName.Text;
          usergroup.CompanyContactFullName = _txtCompanyContact.Text;

          string emailstring = _txtCompanyContactEmail.Text;
          if (!MailStrategy.ValidateEmail(emailstring))
          {
            throw new Exception(ConfigureUsergroupTextResources.GetText(45, LanguageID));
          }

          usergroup.CompanyContactEmail = emailstring;

          emailstring = _txtStatisticalMoney.Text.Trim();
          // Every comma becomes a dot before parsing. For example, "1,5" is parsed as "1.5" under
          // invariant number rules.
          emailstring = emailstring.Replace(",", ".");
          float res;
          // NumberStyles.Float with the invariant culture accepts a sign, a decimal point and an
          // exponent, but no thousands separators. For example, "1,5" becomes 1.5, but "1,000.5"
          // becomes "1.000.5" and fails.
          if (!float.TryParse(emailstring, NumberStyles.Float, CultureInfo.InvariantCulture, out res))
          {
            throw new Exception(ConfigureUsergroupTextResources.GetText(39, LanguageID));
          }

          usergroup.StatisticalMoneyRatio = res;
          usergroup.StatisticalCurrencySymbol = _ddlStatisticalMoneyCurrencyRatio.SelectedValue.Trim();

          usergroup.DefaultLanguageID = _languageSelector.LanguageID;

          // Starts from Inactive and ORs in one flag per checked box. With both boxes checked, the
          // state is SpamfilterActive | VirusfilterActive.
          usergroup.DefaultUserState = UserStateEnum.Inactive;
          if (_chkPellalor.Checked)
          {
            usergroup.DefaultUserState = (UserStateEnum)((byte)usergroup.DefaultUserState | (byte)UserStateEnum.SpamfilterActive);
          }

          if (_chkVirusfighter.Checked)
          {
            usergroup.DefaultUserState = (UserStateEnum)((byte)usergroup.DefaultUserState | (byte)UserStateEnum.VirusfilterActive);
          }

          usergroup.TimeZoneType = _timeZoneSelector.TimeZoneType;

          // update usergroup object
          Common.Web.Controls.Administration.Client.ClientAdministrationInterface administration = SMTPAdministrationFactory.Current;
          // After the update is stored, the policy, domain and usergroup caches are cleared so the
          // next reads load fresh data.
          administration.UpdateUsergroup(usergroup);
          CacheManager.ClearPolicyList();
          CacheManager.ClearDomainList();
          CacheManager.ClearUsergroups(); // root usergroup changes information about license, when its details are changed
          // IsFirstDataBind is already false at this point, so this rebind keeps the form's
          // current values instead of reloading them.
          DoDataBind = true;
        }
        catch (Exception errEx)
        {
          SetErroMessage(errEx.Message);
        }
      }
    }

    private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
    {
      ShowPage(Convert.ToInt32(e.TabID));
    }

    /// <summary>
    /// Visibility follows the tab control's SelectedIndex: 0 shows the settings panel, 1 shows the
    /// routes panel, and any other value hides both.
    /// </summary>
    private void ShowPage(int index)
    {
      _plcUsergroupDetails.Visible = _tabCtrl.SelectedIndex == 0;
      _plcOutboundRoutes.Visible = _tabCtrl.SelectedIndex == 1;
      DoDataBind = true;
    }
    #endregion

    #region Overriden methods

    /// <summary>
    /// Creates all child controls
    /// </summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();

      // Labels are set from the resources in the page's LanguageID each time the child controls
      // are created.
      _lblUsergroupName.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDusergroupName, LanguageID);

      _lblCompanyName.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDCompanyName, LanguageID);

      _lblCompanyContact.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDCompanyContact, LanguageID);

      _lblCompanyContactEmail.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDCompanyContactEmail, LanguageID);

      _lblStatisticalMoney.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDStatisticsRatio, LanguageID);

      _lblDefaulLanguage.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDDefaultLanguage, LanguageID);

      _lblDefaultState.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDFilterState, LanguageID);

      // Icon images stand in front of the filter checkboxes in place of text labels.
      _lblPellalor.Text = "<img src=\"/images/pellaloricon.gif\" style=\"border-width:0px;\"  alt=''/>&nbsp;";

      // Button captions come from the common phrase table, looked up by index.
      _btnSaveUsergroupDetails.Text = CommonPhrases.GetText(LanguageID, 0);

      _btnCreateNewOutboundRouteButton.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDAddNewConnector, LanguageID);

      _lblDomains.Text = SMTPAdministrationUsergroupTextSection.GetText(
        SMTPAdministrationUsergroupTextSection.TextIDTopDomains, LanguageID);

      _btnDeleteUsergroup.Text = CommonPhrases.GetText(LanguageID, 2);

      // A colon is appended to the common phrase used for this label.
      _lblTimeZone.Text = CommonPhrases.GetText(LanguageID, 189) + ":";

      _lblVirusFighter.Text = "<img src=\"/images/virusfightericon.gif\" style=\"border-width:0px;\" alt=''/>&nbsp;";
      _lblVirusFighter.Visible = true;
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      // Binding runs after all postback handlers and after the base pre-render, so it reflects the
      // changes those handlers made.
      if (DoDataBind)
      {
        BindData();
      }
    }

    /// <summary>
    /// A per-request flag that is not kept in ViewState, so a request binds only if something set
    /// the flag during that request.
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

    private void BindData()
    {
      try
      {
        // Only one panel is bound, and settings takes priority if both are visible. Any error is
        // passed to AppendErrorMessage instead of propagating.
        if (_plcUsergroupDetails.Visible)
        {
          BindUsergroupData();
        }
        else if (_plcOutboundRoutes.Visible)
        {
          BindOutboundRouteData();
        }
      }
      catch (Exception errEx)
      {
        AppendErrorMessage(errEx);
      }
    }

    private void BindUsergroupData()
    {
      IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(this.UsergroupID);
      // A missing group shows the not-found text and stops.
      if (usergroup == null)
      {
        SetErroMessage(SMTPAdministrationUsergroupTextSection.GetText(
          SMTPAdministrationUsergroupTextSection.TextIDUsergroupNotFoundErrMsg, LanguageID));
        return;
      }

      // Fields are filled only on the first bind. Afterwards the form keeps the posted values,
      // including after a save.
      if (IsFirstDataBind)
      {
        // The name is HTML-encoded before being wrapped in bold markup, because the literal
        // renders its text as is.
        _lblUsergroupNameValue.Text = string.Format("<div style=\"font-weight:bold;\">{0}</div>", Functions.HtmlEncode(usergroup.Name));
        _txtCompanyName.Text = usergroup.CompanyName;
        _txtCompanyContact.Text = usergroup.CompanyContactFullName;
        _txtCompanyContactEmail.Text = usergroup.CompanyContactEmail;

        // Clearing first keeps the list from repeating entries if it was filled before.
        _lbxTopDomains.Items.Clear();
        foreach (string tempDomain in usergroup.TopDomains)
        {
          _lbxTopDomains.Items.Add(tempDomain);
        }

        // The ratio is shown with the current culture's ToString, and save reads it back after
        // turning commas into dots. For example, 1.5 shown as "1,5" under a comma culture saves as
        // 1.5.
        _txtStatisticalMoney.Text = usergroup.StatisticalMoneyRatio.ToString();
        string tempCurrency = usergroup.StatisticalCurrencySymbol;
        // The list is filled first with a default item selected. The loop then moves the selection
        // to the stored symbol if it finds it; otherwise the default stays.
        InitializeCurrencyDdl();
        foreach (ListItem item in _ddlStatisticalMoneyCurrencyRatio.Items)
        {
          if (tempCurrency == item.Value)
          {
            // The currently selected item is deselected first, because a DropDownList cannot
            // render with two items selected.
            _ddlStatisticalMoneyCurrencyRatio.Items[_ddlStatisticalMoneyCurrencyRatio.SelectedIndex].Selected = false;
            item.Selected = true;
            break;
          }
        }

        // Each checkbox is checked when its flag bit is set in the stored state, which mirrors how
        // save combines the flags.
        _chkPellalor.Checked = ((byte)usergroup.DefaultUserState & (byte)UserStateEnum.SpamfilterActive) ==
          (byte)UserStateEnum.SpamfilterActive;
        _chkVirusfighter.Checked = ((byte)usergroup.DefaultUserState & (byte)UserStateEnum.VirusfilterActive) ==
          (byte)UserStateEnum.VirusfilterActive;
          _languageSelector.LanguageID = usergroup.DefaultLanguageID;
          _timeZoneSelector.TimeZoneType = usergroup.TimeZoneType;
          // Set to false here so later postbacks keep the user's edits.
          IsFirstDataBind = false;
        }
    }

    private void BindOutboundRouteData()
    {
      System.Collections.Generic.List<RoutingEntry> outboundRoutes = new System.Collections.Generic.List<RoutingEntry>();
      // Fetches outbound routes in every state, then keeps only those belonging to this usergroup.
      System.Collections.Generic.List<RoutingEntry> routings = CacheManager.GetRoutingList(true).GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.All);
      foreach (RoutingEntry routing in routings)
      {
        if (routing.UsergroupID == UsergroupID)
        {
          outboundRoutes.Add(routing);
        }
      }

      _dgOutboundRoutes.DataSource = outboundRoutes;
      _dgOutboundRoutes.DataBind();
      // The pager takes the grid's page count after binding, so both agree.
      _pagerOutboundRoutes.PageCount = _dgOutboundRoutes.PageCount;
    }

    private void SetErroMessage(string msg)
    {
      // Replaces any earlier message rather than adding to it.
      _lblErrorMsg.Text = string.Format("<font color=\"red\">{0}</font>", msg);
    }

    private void InitializeCurrencyDdl()
    {
      System.Collections.Generic.List<string> symbols = new System.Collections.Generic.List<string>();

      // Walks the specific cultures and adds each non-empty currency symbol once, in first-seen
      // order. Several cultures share a symbol, so the list is shorter than the list of cultures.
      foreach (System.Globalization.CultureInfo info in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)) 
      {
        if (!String.IsNullOrEmpty(info.NumberFormat.CurrencySymbol) &&
          !symbols.Contains(info.NumberFormat.CurrencySymbol))
        {
          symbols.Add(info.NumberFormat.CurrencySymbol);
          _ddlStatisticalMoneyCurrencyRatio.Items.Add(info.NumberFormat.CurrencySymbol);

          // The item added for the culture with LCID 1033 is preselected as the default. If an
          // earlier culture already added that symbol, no item is preselected here.
          if (info.LCID == 1033)
          {
            _ddlStatisticalMoneyCurrencyRatio.Items[_ddlStatisticalMoneyCurrencyRatio.Items.Count - 1].Selected = true;
          }
        }
      }
    }
    #endregion
  }

}
