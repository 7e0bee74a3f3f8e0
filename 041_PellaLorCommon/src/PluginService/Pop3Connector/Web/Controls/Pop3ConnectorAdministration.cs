using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using System.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.PluginService.Pop3Connector.Data;
using PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls
{
  /// <summary>
  /// This control is responsible for administration (UI) of the plugin service module
  /// </summary>
  public sealed class Pop3ConnectorAdministration : PluginServiceAdministration
  {

    /// <summary>
    /// These IDs must match the order of the AddTab calls in CreateChildControls, because
    /// SelectedIndex is compared directly to them.
    /// </summary>
    internal const int TabID_MailboxList = 0;
    internal const int TabID_Statistics = 1;
    internal const int TabID_Advanced = 2;
    internal const int TabID_Help = 3;

    private TabCtrl _tabCtrl;

    private MailboxListPlaceHolder _plcMailboxes;
    private StatisticsPlaceHolder _plcStatistics;
    private AdvancedPlaceHolder _plcAdvanced;
    private ConfigureMailboxPlaceHolder _plcConfigureMailbox;
    private HelpPlaceHolder _plcHelp;

    private LiteralControl _errorMessage;

    private bool _doDataBind = false;

    private UserList _userList;
    private UserList _globalUserList;

    internal ConfigureMailboxPlaceHolder ConfigureMailboxPlaceHolder
    {
      get { return _plcConfigureMailbox; }
    }
    internal MailboxListPlaceHolder MailboxListPlaceHolder
    {
      get { return _plcMailboxes; }
    }
    /// <summary>
    /// This is kept in ViewState so the configure-mailbox view survives postbacks. A missing value
    /// reads as false, which shows the mailbox list.
    /// </summary>
    internal bool DoConfigureMailbox
    {
      get
      {
        object doConfigure=ViewState["DoConfigureMailbox"];
        if (doConfigure == null)
          return false;
        return Convert.ToBoolean(doConfigure);
      }
      set
      {
        ViewState["DoConfigureMailbox"] = value;
      }
    }

    internal UserList UserList
    {
      get
      {
        if (_userList == null)
        {
          // The unfiltered list is cached in ViewState under "GlobalUserList", so the service is
          // asked only when ViewState holds nothing. The filtered _userList is rebuilt once per
          // request from that cache.
          object usersObj = ViewState["GlobalUserList"];

          //Init object
          _userList = new UserList();

          //Fetch userlist if it is not fetched already
          if(usersObj==null)
            usersObj = PluginMethodInvocation("GetUserList", true);

          // If the service returns null or another type, _globalUserList stays unset and an empty
          // UserList is returned. In that case the setter's non-global branch would then
          // dereference a null _globalUserList.
          if (usersObj != null && usersObj is UserList)
          {
            //Load globals UserList
            _globalUserList = usersObj as UserList;
            //Filter on Usergroup
            UserList.UserRow user;
            // Non-global administrators get only the rows whose usergroupID, compared as a string,
            // equals this control's UsergroupID. The same filter is reused by the setter, so the
            // two must stay in step.
            if (UsergroupID.Equals(Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID))
            {//Module used administrating Global Pop3's, so include all Pop3's
              foreach (UserList.UserRow userRow in _globalUserList.User.Rows)
              {
                _userList.User.ImportRow(userRow);
              }
            }
            else
              foreach (DataRow usergroup in _globalUserList.User.Select(@"Convert(usergroupID,'System.String')='" + UsergroupID + @"'"))
              {
                user = (UserList.UserRow)usergroup;
                _userList.User.ImportRow(user);
              }
            // Writing the global list back to ViewState lets the next postback filter again
            // without calling GetUserList.
            ViewState["GlobalUserList"] = _globalUserList;
          }
        }
        return _userList;
      }
      // Callers must read the getter first in the same request, since this path relies on
      // _globalUserList being loaded.
      set
      {
        //Update GlobalUserList. To be able to update changes in other domains when one of the does a postback
        //First update GlobalUserList with the changes
        if (UsergroupID.Equals(Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID))
          //Module admin is a global admin, update the GlobalUserList with all users
          _userList = _globalUserList = value;
        else
        {
          // For a group administrator, the group's old rows are removed from the global list and
          // the edited rows are imported. Other groups' rows stay untouched, so one domain's save
          // does not drop another's users.
          _userList = value;
          //Remove users from GlobalUserList
          foreach (DataRow usergroup in _globalUserList.User.Select(@"Convert(usergroupID,'System.String')='" + UsergroupID + @"'"))
          {
            UserList.UserRow user = (UserList.UserRow)usergroup;
            _globalUserList.User.RemoveUserRow(user);
          }
          //Add users for Module to GlobalUserList
          foreach (UserList.UserRow userRow in _userList.User.Rows)
          {
            _globalUserList.User.ImportRow(userRow);
          }
        }
        // The merged global list, not just this group's slice, is stored and sent to SetUserList,
        // because the service keeps one list for all groups.
        ViewState["GlobalUserList"] = _globalUserList;

        //Then set the new user list
        PluginMethodInvocation("SetUserList", false,_globalUserList);

        //then cause data binding of the user list placeholders 
        DoDataBind = true;
      }
    }

    /// <summary>
    /// This is a per-request flag and is not kept in ViewState. It defaults to false on each
    /// postback, so placeholders rebind only when something in this request asked for it.
    /// </summary>
    internal bool DoDataBind
    {
      get { return _doDataBind; }
      set { _doDataBind = value; }
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Pop3ConnectorAdministration"/> class.
    /// </summary>
    public Pop3ConnectorAdministration()
      : base(null)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Pop3ConnectorAdministration"/> class.
    /// </summary>
    /// <param name="pluginSettings">The plugin settings.</param>
    public Pop3ConnectorAdministration(Common.Plugin.v1.ISettings pluginSettings)
      : base(pluginSettings)
    {
    }

    /// <summary>
    /// Gives access to a default settings object
    /// </summary>
    /// <returns>An ISettings object with default values </returns>
    protected override Common.Plugin.v1.ISettings CreateDefaultSettings()
    {
      return new Pop3Connector.Data.Pop3ConnectorSettings();
    }



    /// <summary>
    /// Gets the module description.
    /// </summary>
    /// <returns>a description of the module
    /// </returns>
    public override string ModuleDescription
    {
      get
      {
        return Pop3TextResource.GetText(LanguageID, 1);
      }
    }

    
    /// <summary>
    /// Gets the full name of the module.
    /// </summary>
    /// <returns>a full name for the module
    /// </returns>
    public override string ModuleFullName
    {
      get
      {
        return Pop3TextResource.GetText(LanguageID, 0);
      }
    }
    
    /// <summary>
    /// Gets the short name of the module.
    /// </summary>
    /// <returns>a short name for the module
    /// </returns>
    public override string ModuleShortName
    {
      get
      {
        // There is no separate short text, so the short name reuses the full name.
        return ModuleFullName;
      }
    }
    /// <summary>
    /// Gives access to PellaLors copyright text
    /// </summary>
    public override string Copyright
    {
      get
      {
        // The end year follows the server clock at render time.
        return "(c) PellaLor ApS, 2008-" + DateTime.Now.Year;
      }
    }

    /// <summary>
    /// Sets the control administration status callback.
    /// </summary>
    protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
    {
      _plcMailboxes.SetControlAdministrationStatus(administrationAllowed);
      _plcAdvanced.SetControlAdministrationStatus(administrationAllowed);
      _plcConfigureMailbox.SetControlAdministrationStatus(administrationAllowed);
      //Hides Advanced tab. MailboxAdmin not allowed to make changes in Advanced tab
      _tabCtrl.TabVisibleState(Pop3ConnectorAdministration.TabID_Advanced,
                               !(SecurityType == Common.Plugin.v1.UserDirectory.SecurityTypeEnum.MailAdmin&&
                               UsergroupID!=Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID));
    }

    /// <summary>
    /// Required for creating component at runtime.
    /// </summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();

      _tabCtrl = new TabCtrl();
      _tabCtrl.ID = "_tabCtrl";
      // Text resources 2, 3, 4 and 42 supply the tab captions. Their order defines tab indexes 0
      // to 3.
      _tabCtrl.AddTab(Pop3TextResource.GetText(LanguageID, 2));
      _tabCtrl.AddTab(Pop3TextResource.GetText(LanguageID, 3));
      _tabCtrl.AddTab(Pop3TextResource.GetText(LanguageID, 4));
      _tabCtrl.AddTab(Pop3TextResource.GetText(LanguageID, 42));
      _tabCtrl.Click += tabCtrl_Click;

      _errorMessage = new LiteralControl();
      _errorMessage.Text = string.Empty;

      _plcMailboxes = new MailboxListPlaceHolder();
      _plcMailboxes.Pop3Admin = this;
      _plcMailboxes.ID = "_plcMailboxes";
      _plcMailboxes.Visible = false;

      _plcStatistics = new StatisticsPlaceHolder();
      _plcStatistics.Pop3Admin = this;
      _plcStatistics.ID = "_plcStatistics";
      _plcStatistics.Visible = false;

      _plcAdvanced = new AdvancedPlaceHolder();
      _plcAdvanced.Pop3Admin = this;
      _plcAdvanced.ID = "_plcAdvanced";
      _plcAdvanced.Visible = false;

      _plcConfigureMailbox = new ConfigureMailboxPlaceHolder();
      _plcConfigureMailbox.Pop3Admin = this;
      // This ID differs from the field name. Changing it would alter the control's client and
      // state IDs.
      _plcConfigureMailbox.ID = "_pnlConfigureMailbox";
      _plcConfigureMailbox.Visible = false;

      _plcHelp = new HelpPlaceHolder();
      _plcHelp.Pop3Admin = this;
      _plcHelp.ID = "_plcHelp";
      _plcHelp.Visible = false;

      Table tblMain = new Table();
      tblMain.ID = "_tblMain";
      tblMain.CellPadding = 2;
      tblMain.CellSpacing = 2;
      tblMain.BorderWidth = Unit.Pixel(0);
      tblMain.Width = new Unit("100%");

      TableRow row = new TableRow();
      TableCell cell = new TableCell();
      cell.Wrap = false;
      cell.Controls.Add(_tabCtrl);
      row.Cells.Add(cell);
      tblMain.Rows.Add(row);
      row = new TableRow();
      cell = new TableCell();
      cell.Style["background-image"] = "url('/img/hdot.gif')";
      cell.Style["background-repeat"] = "repeat-x";
      cell.Height = Unit.Pixel(9);
      cell.Controls.Add(new LiteralControl(@"<img height=""9"" src=""/img/tdot.gif"" style=""border-width:0px;""/>"));
      row.Cells.Add(cell);
      tblMain.Rows.Add(row);
      row = new TableRow();
      cell = new TableCell();
      cell.Controls.Add(_errorMessage);
      cell.Controls.Add(_plcMailboxes);
      cell.Controls.Add(_plcStatistics);
      cell.Controls.Add(_plcAdvanced);
      cell.Controls.Add(_plcConfigureMailbox);
      cell.Controls.Add(_plcHelp);
      row.Cells.Add(cell);
      tblMain.Rows.Add(row);

      Controls.Add(tblMain);

      // Administration status is applied after every placeholder exists, because the callback
      // touches _plcMailboxes, _plcAdvanced, _plcConfigureMailbox and _tabCtrl.
      SetControlAdministrationStatus();
      
      ChildControlsCreated = true;
    }
    /// <summary>
    /// Initializes the plugin service administration.
    /// </summary>
    protected override void InitializePluginServiceAdministration()
    {
      DoDataBind = true;
      DoConfigureMailbox = false;
      ShowPage(Pop3ConnectorAdministration.TabID_MailboxList);
    }

    /// <summary>
    /// Called when user click on an of the tabs.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PellaLor.Common.Web.Controls.TabCtrl.TabCtrlEventArgs"/> instance containing the event data.</param>
    void tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
    {
      // Switching tabs always leaves mailbox configuration and forces a rebind of the newly shown
      // page.
      DoDataBind = true;
      DoConfigureMailbox = false;
      ShowPage(_tabCtrl.SelectedIndex);
    }

    

    /// <summary>
    /// Displays noticable ExceptionMessage
    /// </summary>
    /// <param name="ex">The exception.</param>
    internal void SetErrorMessage(Exception ex)
    {
      SetErrorMessage(ex.Message);
    }
    /// <summary>
    /// Displays noticable ErrorMessage
    /// </summary>
    /// <param name="message">The message.</param>
    internal void SetErrorMessage(string message)
    {
      EnsureChildControls();
      // The message is inserted as raw HTML without encoding.
      _errorMessage.Text = @"<font color=""red"">" + message + @"</font><br/>";
    }

    /// <summary>
    /// Displays the given tab page
    /// </summary>
    internal void ShowPage(int page)
    {
      //make sure that tab control is updated
      _tabCtrl.SelectedIndex = page;

      // The mailbox tab hosts two views. DoConfigureMailbox chooses the configuration placeholder
      // over the list, and exactly one of them is visible.
      _plcMailboxes.Visible = (page == TabID_MailboxList&&!DoConfigureMailbox);
      _plcConfigureMailbox.Visible = (page==TabID_MailboxList&&DoConfigureMailbox);
      _plcStatistics.Visible = (page == TabID_Statistics);
      _plcAdvanced.Visible = (page == TabID_Advanced);
      _plcHelp.Visible = (page == TabID_Help);
      // Service status is shown only alongside the Advanced tab.
      ServiceStatusVisible = (page == TabID_Advanced);
    }

    private void BindData()
    {
      // Only the single visible placeholder is bound, so hidden tabs cost no service calls.
      if (_plcMailboxes.Visible)
        DataBindMailboxes();
      else if (_plcStatistics.Visible)
        DataBindStatistics();
      else if (_plcAdvanced.Visible)
        DataBindAdvanced();
      else if (_plcConfigureMailbox.Visible)
        DataBindConfigureMailbox();
      else if (_plcHelp.Visible)
        DataBindHelp();
    }

    private void DataBindMailboxes()
    {
      _plcMailboxes.BindData();
    }

    private void DataBindStatistics()
    {
      _plcStatistics.BindData();
    }

    private void DataBindAdvanced()
    {
      _plcAdvanced.BindData();
    }

    private void DataBindConfigureMailbox()
    {
      _plcConfigureMailbox.BindData();
    }
    private void DataBindHelp()
    {
    }

    /// <summary>
    /// Raises the <see cref="E:PreRender"/> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
    protected override void OnPreRender(System.EventArgs e)
    {
      try
      {
        base.OnPreRender(e);
        EnsureChildControls();
        // Visibility is recomputed here because event handlers may have changed DoConfigureMailbox
        // or the selected tab after ShowPage last ran. BindData depends on this visibility.
        ShowPage(_tabCtrl.SelectedIndex);

        if (DoDataBind)
        {
          BindData();
        }
      }
      catch (Exception ex)
      {
        // Any failure during prerender or binding is shown in the red error line instead of
        // breaking the page.
        SetErrorMessage(ex.Message);
      }
    }

    /// <summary>
    /// Gives you a chance to validate the settings entered
    /// for the plugin service
    /// before saving them.
    /// </summary>
    public override bool ValidateSettings()
    {
      return true;
    }
  }

}
