/*
 * Renders the mailbox administration list: a paged grid of users, a page selector below it and a
 * button for creating a new mailbox, all laid out in an HTML table. Every setting comes from the
 * shared Pop3Admin object, so Pop3Admin must be assigned before CreateChildControls runs, because
 * that method reads LanguageID and AdministrationAllowed from it. The event handlers do not rebind
 * the grid themselves. They set flags such as DoDataBind and DoConfigureMailbox on Pop3Admin, and
 * the grid is filled later when BindData is called.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
  internal sealed class MailboxListPlaceHolder : Pop3ConnectorPlaceHolder
  {
    /// <summary>
    /// The click handler compares against this value, and only a match resets the configured user
    /// to Guid.Empty.
    /// </summary>
    private const string CREATE_NEW_MAILBOX_COMMAND_ARGUMENT = "CreateNewMailbox";
        
    /// <summary>
    /// Serves both as rows per page and as the number of page buttons in the grid's pager.
    /// </summary>
    private const int _pageSize = 10;

    private DataGridMailboxes _dgMailboxes;
    private ExImageButton _btnCreateNewMailbox;
    private DataPager _pagerMailboxes;

    public MailboxListPlaceHolder() {}

    protected override void CreateChildControls()
    {
      base.CreateChildControls ();

      _dgMailboxes = new DataGridMailboxes();
      _dgMailboxes.ID = "_dgMailboxes";
        _dgMailboxes.LanguageID = Pop3Admin.LanguageID;
        _dgMailboxes.AdministrationState = Pop3Admin.AdministrationAllowed;
        _dgMailboxes.OnConfigurationClicked += new ConfigureMailboxEventHandler(dgMailboxes_OnConfigurationClicked);

      _btnCreateNewMailbox = new ExImageButton();
      _btnCreateNewMailbox.ID = "_btnCreateNewMailbox";
      _btnCreateNewMailbox.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, (int)Pop3TextResources.CreateNewMailbox);
      _btnCreateNewMailbox.CommandArgument = CREATE_NEW_MAILBOX_COMMAND_ARGUMENT;
        _btnCreateNewMailbox.Click += new EventHandler(btnCreateNewMailbox_Click);

      _pagerMailboxes = new DataPager();
      _pagerMailboxes.ID = "_pagerMailboxes";
      _pagerMailboxes.PageInfoText = CommonPhrases.GetText(Pop3Admin.LanguageID, (int)CommonPhrasesTexts.PageText);
      _pagerMailboxes.Command += new CommandEventHandler(pagerMailboxes_PageChanged);

      //Composition of the child controls
      Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
      Controls.Add(new LiteralControl("<tr><td>"));
      Controls.Add(_dgMailboxes);
      Controls.Add(new LiteralControl("</td></tr><tr><td>"));
      Controls.Add(_pagerMailboxes);
      Controls.Add(new LiteralControl("</td></tr><tr><td><div align=\"left\">"));
      Controls.Add(_btnCreateNewMailbox);
      Controls.Add(new LiteralControl("</div></td></tr></table>"));

      // Marks the children as built so later EnsureChildControls calls do not build them again.
      ChildControlsCreated = true;
    }

    private void pagerMailboxes_PageChanged(object sender, CommandEventArgs e)
    {
      // The pager's argument is a 1-based page number: "3" gives grid index 2 and pager index 3.
      // Non-numeric text makes Convert.ToInt32 throw.
      int pageNumber = Convert.ToInt32(e.CommandArgument);
      _dgMailboxes.CurrentPageIndex = pageNumber - 1;
      _pagerMailboxes.CurrentIndex = pageNumber;
      // The rebind is deferred: the flag asks Pop3Admin to bind again, since the new page index
      // shows only after DataBind.
      Pop3Admin.DoDataBind = true;
    }
    
    private void dgMailboxes_OnConfigurationClicked(object sender, ConfigureMailboxEventArgs e)
    {
      if (e != null && e.Command != null)
      {
        if (e.Command.StartsWith("CONFIGURE"))
        {
          // The command is "CONFIGURE", one separator character and then a GUID, so Length + 1
          // skips the separator. Malformed GUID text makes the Guid constructor throw
          // FormatException.
          Pop3Admin.ConfigureMailboxPlaceHolder.UserUniqueID = new Guid(e.Command.Substring("CONFIGURE".Length + 1));
          Pop3Admin.DoDataBind = true;
          Pop3Admin.DoConfigureMailbox = true;
        }
        else if (e.Command.StartsWith("RETRIEVE"))
        {
          string userUniqueID = e.Command.Substring("RETRIEVE".Length + 1);
          // The user ID stays a string here and is passed as the argument of the "ForceRetrieve"
          // plugin call. The notice that the retrieval was queued goes out through
          // SetErrorMessage.
          Pop3Admin.PluginMethodInvocation("ForceRetrieve", false, userUniqueID);
          Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, (int)Pop3TextResources.RetrievalEnqueued));
        }
      }
    }

    private void DataBindMailboxList()
    {
      // Paging is set up only while the page size still differs, which in practice means the first
      // bind. Later binds keep the current page index rather than resetting it to 0.
      if (_dgMailboxes.PageSize != _pageSize)
      {
        _dgMailboxes.AllowPaging = true;
        _dgMailboxes.PagerStyle.PageButtonCount = _pageSize;
        _dgMailboxes.PageSize = _pageSize;
        _dgMailboxes.CurrentPageIndex = 0;
      }

      _dgMailboxes.DataSource = Pop3Admin.UserList;
      _dgMailboxes.DataBind();
      // The copy comes after DataBind because the grid's PageCount is known only once the data has
      // been bound.
      _pagerMailboxes.PageCount = _dgMailboxes.PageCount;
    }
    
    internal void BindData()
    {
      // Ensures the grid and pager exist even if BindData runs before the page has built the child
      // controls.
      EnsureChildControls();
      DataBindMailboxList();
    }

    internal override void SetControlAdministrationStatus(bool adminAllowed)
    {
      EnsureChildControls();
      // For the global usergroup the create button stays disabled even when administration is
      // allowed.
      _btnCreateNewMailbox.Enabled = adminAllowed && (Pop3Admin.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID);
      _dgMailboxes.AdministrationState = adminAllowed;
    }

    private void btnCreateNewMailbox_Click(object sender, EventArgs e)
    {
      ExImageButton btnCreateNewMailbox = sender as ExImageButton;
      if (btnCreateNewMailbox != null)
      {
        if (btnCreateNewMailbox.CommandArgument.Equals(CREATE_NEW_MAILBOX_COMMAND_ARGUMENT))
        {
          // A new mailbox is requested by clearing the user ID to Guid.Empty instead of passing an
          // existing mailbox's ID.
          Pop3Admin.ConfigureMailboxPlaceHolder.UserUniqueID = Guid.Empty;
        }
        Pop3Admin.DoDataBind = true;
        Pop3Admin.DoConfigureMailbox = true;
      }
    }
  }
}
