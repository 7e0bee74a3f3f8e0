/*
 * Serves as the base for user group selectors: it keeps the selected group id and the
 * include-global flag in view state and builds the list of selectable groups from the cached user
 * groups. In pre-render it calls the derived class's EnsureUsergroupEntries, which passes that
 * class's own item collection to the shared builder. ClearItems empties that collection so the
 * next pre-render builds it again. Derived classes call FireOnSelectionChangedEvent to raise
 * OnSelectionChanged.
 */
namespace PellaLor.Enterprise.Administration.Controls {
  using System;
  using System.Collections.Generic;
  using System.Web.UI.WebControls;
  using PellaLor.Common.UserDirectory;
  using PellaLor.Common.Plugin.v1.UserDirectory;
  using PellaLor.Enterprise.Administration.Resources.Text;
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Web.Controls;

  public abstract class BaseUsergroupSelector
    : BaseControl {

    protected const int TOOLTIP_DELAY_MILLISECONDS = 1000;

    #region constants

    private const string VIEWSTATE_KEY_USERGROUPID = "U";

    private const string VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY = "I";

    #endregion

    protected ExToolTip _toolTip;

    #region constructors

    protected BaseUsergroupSelector() { }

    #endregion

    #region events

    public delegate void OnSelectionChangedDelegate(Guid usergroupID);

    public event OnSelectionChangedDelegate OnSelectionChanged;

    #endregion

    #region properties

    public Guid UsergroupID {
      get {
        object viewstateItem = this.ViewState[VIEWSTATE_KEY_USERGROUPID];
        if (viewstateItem != null) {
          // The setter stores the Guid's bytes, so the round trip gives back the same id.
          return new Guid(viewstateItem as byte[]);
        } else {
          // Without a stored id, the default group is chosen when the cache holds exactly two
          // groups, and the global group otherwise.
          return (EnterpriseCacheManager.GetUsergroups(true).Count == 2) ? PluginUsergroupConstants.DEFAULT_USERGROUPID : PluginUsergroupConstants.GLOBAL_USERGROUPID;
        }
      }
      set {
        this.ViewState[VIEWSTATE_KEY_USERGROUPID] = value.ToByteArray();
      }
    }

    public bool IncludeGlobalUsergroupEntry {
      get {
        object viewstateItem = this.ViewState[VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY];
        // Defaults to true when never set.
        return (viewstateItem == null) ? true : Convert.ToBoolean(viewstateItem);
      }
      set {
        // The items are cleared only on an actual change, so the next build adds or drops the
        // global entry.
        if(this.IncludeGlobalUsergroupEntry != value) {
          this.ViewState[VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY] = value;
          this.ClearItems();
        }
      }
    }

    #endregion

    #region methods

    protected override void OnPreRender(EventArgs e) {
      base.OnPreRender(e);
      this.EnsureUsergroupEntries();
    }

    protected abstract void SetSelectedItem(Guid usergroupID);

    protected void FireOnSelectionChangedEvent(Guid usergroupID) {
      if(this.OnSelectionChanged != null) {
        this.OnSelectionChanged(usergroupID);
      }
    }

    protected void EnsureUsergroupEntries(ListItemCollection items) {
      // Builds only into an empty collection and keeps a filled one, so callers empty it to force
      // a rebuild.
      if(items.Count == 0) {
        Guid usergroupID = this.UsergroupID;
        IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);
        List<IPair<string, Guid>> pairs = new List<IPair<string, Guid>>();
        foreach(IUsergroup usergroup in usergroups) {
          string usergroupName;
          if(usergroup.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID) {
            // The global group is listed under a localized text instead of its own name.
            usergroupName = EnterpriseUsergroupSelectorTextResources.GetText(this.LanguageID, EnterpriseUsergroupSelectorTextResources.TextIDAllUsergroups);
          } else {
            usergroupName = usergroup.Name;
          }
          Pair<string, Guid> pair = new Pair<string, Guid>(usergroupName, usergroup.UsergroupID);
          pairs.Add(pair);
        }
        // Puts the global group first and sorts the rest by name with invariant culture. For
        // example, Sales, global, Admins becomes global, Admins, Sales.
        pairs.Sort(delegate(IPair<string, Guid> pair1, IPair<string, Guid> pair2) {
          if(pair1.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID) {
            return pair2.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID ? 0 : -1;
          } else {
            if(pair2.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID) {
              return 1;
            } else {
              return string.Compare(pair1.First, pair2.First, StringComparison.InvariantCulture);
            }
          }
        });

        foreach(IPair<string, Guid> pair in pairs) {
          // The global entry is added only when IncludeGlobalUsergroupEntry is true, and all other
          // groups are always added.
          if((pair.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID && this.IncludeGlobalUsergroupEntry) || pair.Second != PluginUsergroupConstants.GLOBAL_USERGROUPID) {
            ListItem item = new ListItem(pair.First, Convert.ToString(pair.Second));
            // Marks the item whose id equals UsergroupID, which is read once before the loop.
            item.Selected = pair.Second == usergroupID;
            items.Add(item);
          }
        }
      }
    }

    protected abstract void EnsureUsergroupEntries();

    protected abstract void ClearItems();

    public abstract string DisplayedControlClientID {
      get;
    }

    #endregion

  }

}
