/*
 * Shows a text box with a jQuery autocomplete list of user groups and turns a pick from that list
 * into a postback that changes the selected group. In pre-render the base class first fills the
 * item collection, then a script block is emitted that holds every item as a name and id pair, and
 * the current group's name is put into the box and a hidden field. Picking an entry posts back
 * with the group id as event argument. LoadPostData parses it into UsergroupID, and when it
 * changed ASP.NET calls RaisePostDataChangedEvent, which raises the selection event.
 */
namespace PellaLor.Enterprise.Administration.Controls {
  using System;
  using System.Collections.Specialized;
  using System.Globalization;
  using System.Text;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using PellaLor.Common;
  using PellaLor.Common.UserDirectory;
  using PellaLor.Common.Plugin.v1.UserDirectory;
  using PellaLor.Common.Web.Controls;
  using PellaLor.Enterprise.Administration.Resources.Text;

  public class AutocompleteUsergroupSelector
    : BaseUsergroupSelector, IPostBackDataHandler {

    #region private fields

    private TextBox _searchBox;

    /// <summary>
    /// Filled only while empty by the base class's EnsureUsergroupEntries and emptied by
    /// ClearItems, so a change to IncludeGlobalUsergroupEntry rebuilds it on the next pre-render.
    /// </summary>
    private readonly ListItemCollection _itemCollection;

    #endregion

    #region hidden fields

    /// <summary>
    /// Holds the name of the selected group. The box's blur handler copies it back, so text typed
    /// without picking an entry is dropped.
    /// </summary>
    private HiddenField _hdnText;

    #endregion

    #region constructors

    public AutocompleteUsergroupSelector()
      : base() {
      this._itemCollection = new ListItemCollection();
    }

    #endregion
    #region methods

    protected override void CreateChildControls() {
      base.CreateChildControls();

      this._searchBox = new TextBox();
      this._searchBox.ID = "_searchBox";
      // Turns off the browser's own suggestions so only the jQuery list appears.
      this._searchBox.AutoCompleteType = AutoCompleteType.Disabled;
      this._searchBox.Width = Unit.Pixel(200);
      this._searchBox.Style.Add("padding-left", "3px;");
      this._searchBox.Style.Add("vertical-align", "middle;");

      #region Hidden fields

      this._hdnText = new HiddenField();
      this._hdnText.ID = "_hdnText";
      #endregion

      this._toolTip = new ExToolTip();
      this._toolTip.ID = "_toolTip";
      this._toolTip.Title = EnterpriseUsergroupSelectorTextResources.GetText(this.LanguageID, EnterpriseUsergroupSelectorTextResources.TextIDSelectUsergroup);
      this._toolTip.ToolTip = EnterpriseUsergroupSelectorTextResources.GetText(this.LanguageID, EnterpriseUsergroupSelectorTextResources.TextIDToolTipDescription);
      this._toolTip.DelayMilliseconds = TOOLTIP_DELAY_MILLISECONDS;

      this.Controls.Add(new LiteralControl("<table style=\"border-width:0px;padding:1px;\"><tr><td style=\"white-space:nowrap;\">" + EnterpriseUsergroupSelectorTextResources.GetText(this.LanguageID, EnterpriseUsergroupSelectorTextResources.TextIDSelectUsergroup) + ":&nbsp;"));
      this.Controls.Add(this._searchBox);
      this.Controls.Add(new LiteralControl("&nbsp;<img src=\"" + ASPNetHelper.GetSolutionWebImage("view_16x16.png") + "\" alt=\"" + EnterpriseUsergroupSelectorTextResources.GetText(this.LanguageID, EnterpriseUsergroupSelectorTextResources.TextIDSelectUsergroup) + "\" style=\"vertical-align:bottom;\" /></td></tr></table>"));
      this.Controls.Add(this._hdnText);
      this.Controls.Add(this._toolTip);

      // The box posts under its own name, not under this control's, so without this registration
      // LoadPostData would not be called.
      this.Page.RegisterRequiresPostBack(this);

      ASPNetHelper.AddCSSScriptSource(this.Page, "Web/Scripts/CSS/jquery.autocomplete.css?ver=5.2.1.6", Configuration.WebResourcesPath + "Web/Scripts/CSS/jquery.autocomplete.css?ver=5.2.1.6");

      this._toolTip.ToolTipControl = this._searchBox;
    }

    public override string DisplayedControlClientID {
      get {
        return this._searchBox.ClientID;
      }
    }

    protected override void OnPreRender(EventArgs e) {
      // Must run first: the base pre-render fills _itemCollection, which GenerateList reads.
      base.OnPreRender(e);
      this._searchBox.Attributes.Add("onblur", "javascript:this.value = jQuery('#" + this._hdnText.ClientID + "').val()");
      // A click on a non-empty box clears it and fires click again, so the list is asked for an
      // empty entry, which minChars 0 allows.
      this._searchBox.Attributes.Add("onClick", "if(this.value != ''){this.value = '';jQuery('#" + this._searchBox.ClientID + "').trigger('click');}");
      this.GenerateList();
      // Runs after the list is built so the box and hidden field show the current group's name.
      this.SetSelectedItem(this.UsergroupID);
    }

    private void GenerateList() {
      this.EnsureChildControls();

      StringBuilder js = new StringBuilder(512);
      js.Append("<script type=\"text/javascript\">\n<!--\n");
      js.Append("jQuery(document).ready(function(){var acl = [];");
      foreach (ListItem item in this._itemCollection) {
        // Backslashes, double quotes and "</" in the group name are escaped before it is placed in
        // the script string.
        js.Append("acl.push([\"" + item.Text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("</", "<\\/") + "\", \"" + item.Value + "\"]);");
      }
      // max is set to the item count so no entry is cut from the list. A pick posts back with the
      // search box's client id as target and data[1], the group id string, as argument, which is
      // what LoadPostData checks.
      js.Append("jQuery('#" + this._searchBox.ClientID + "').autocomplete( acl, {minChars: 0, max: " + this._itemCollection.Count.ToString(CultureInfo.InvariantCulture) + "}).result(function(evt, data, formatted){ __doPostBack('" + this._searchBox.ClientID + "', data[1]) });});");
      js.Append("\n// -->\n</script>");
      // The script is registered under a key per control, so each selector emits its own block.
      ASPNetHelper.RegisterClientScriptBlock(this.Page, "JAVASCRIPT_ACL_" + this.ClientID, js.ToString());
    }

    protected override void ClearItems() {
      this._itemCollection.Clear();
    }

    protected override void SetSelectedItem(Guid usergroupID) {
      // When no cached group has the id, the box and hidden field keep their earlier text.
      IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);

      foreach (IUsergroup usergroup in usergroups) {
        if (usergroupID == usergroup.UsergroupID) {
          this._searchBox.Text = usergroup.Name;
          this._hdnText.Value = usergroup.Name;
          break;
        }
      }
    }

    protected override void EnsureUsergroupEntries() {
      this.EnsureUsergroupEntries(this._itemCollection);
    }

    #region IPostBackDataHandler Members

    public bool LoadPostData(string postDataKey, NameValueCollection postCollection) {
      bool userSelectionChanged = false;
      string targetControlID = postCollection["__EVENTTARGET"];
      this.EnsureChildControls();
      if (targetControlID == this._searchBox.ClientID) {
        string argument = postCollection["__EVENTARGUMENT"];
        Guid newUserPrincipalID = Guid.Empty;
        int number = int.MinValue;
        // A numeric argument such as "3" maps to the default user group id. Any other value is
        // read as a Guid, and one that cannot be parsed leaves Guid.Empty, so nothing changes.
        if (int.TryParse(argument, out number)) {
          newUserPrincipalID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
        } else {
          try {
            newUserPrincipalID = new Guid(argument);
          } catch {
          }
        }
        // Returning true only for a new, non-empty id makes ASP.NET call RaisePostDataChangedEvent
        // for this postback.
        if (newUserPrincipalID != Guid.Empty && newUserPrincipalID != this.UsergroupID) {
          this.UsergroupID = newUserPrincipalID;
          userSelectionChanged = true;
        }
      }
      return userSelectionChanged;
    }

    public void RaisePostDataChangedEvent() {
      this.FireOnSelectionChangedEvent(this.UsergroupID);
    }
    #endregion

    #endregion

  }

}
