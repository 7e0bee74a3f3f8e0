/*
 * Shared base for usergroup pickers. It keeps the selected usergroup ID and the include-global
 * flag in view state, builds a sorted list of names and IDs, and looks up localized texts from the
 * SMTPUsergroupSelector section. Subclasses supply the item storage through the three abstract
 * methods. OnPreRender calls EnsureUsergroupEntries, which subclasses forward to the protected
 * overload with their own collection. Subclasses call FireOnSelectionChangedEvent to notify
 * OnSelectionChanged listeners.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls
{
    public abstract class BaseUsergroupSelector : BaseControl, ISMTPTextSection
    {
        #region Constants

        /// <summary>
        /// Delay that subclasses give the tooltip on their selector.
        /// </summary>
        protected const int TOOLTIP_DELAY_MILLISECONDS = 1000;

        /// <summary>
        /// Short view state keys for the two persisted properties.
        /// </summary>
        private const string VIEWSTATE_KEY_USERGROUPID = "U";
        private const string VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY = "I";
        private const string TEXT_SECTION = "SMTPUsergroupSelector";

        protected const int TextIDDefaultUsergroup = 0;
        protected const int TextIDAllUsergroups = 1;
        protected const int TextIDSelectUsergroup = 2;
        protected const int TextIDToolTipDescription = 3;

        #endregion

        #region Variables

        /// <summary>
        /// Fallback strings indexed by the TextID constants above, so their order must match those
        /// constants.
        /// </summary>
        private static readonly string[] TEXT = {
												 "Default usergroup",
												 "All usergroups",
                                                 "Select usergroup",
												 "|SOLUTION NAME| uses a concept named |ITALIC|Usergroups|/ITALIC| to separate different groups of users from each other.|BR|A |ITALIC|Usergroup|/ITALIC| is a individual collection of users, policies, statistics and other types of settings - and can be used to split |SOLUTION NAME| up into separate sub-solutions totally separate from each other.|BR||SOLUTION NAME| handles all the security automatically, thus a member of one |ITALIC|Usergroup|/ITALIC| will be unable to access data from another |ITALIC|Usergroup|/ITALIC|.|BR|This concept can for example be used by organisations to separate different organisational units or by Internet Service Providers (ISP) in a hosted environment."
											 };

        /// <summary>
        /// Created by subclasses in CreateChildControls; the base only declares it.
        /// </summary>
        protected ExToolTip _toolTip;

        #endregion

        #region Events

        public delegate void OnSelectionChangedDelegate(Guid usergroupID);
        public event OnSelectionChangedDelegate OnSelectionChanged;

        #endregion

        #region Properties

        public Guid UsergroupID
        {
            get
            {
                object val = this.ViewState[VIEWSTATE_KEY_USERGROUPID];

                if (val != null)
                {
                    return new Guid((byte[])val);
                }
                else
                {
                    // When nothing is stored, the default depends on the cached usergroup count.
                    // For example, exactly two usergroups gives DEFAULT_USERGROUPID, while three
                    // gives GLOBAL_USERGROUPID.
                    return (CacheManager.GetUsergroups(true).Count == 2 ? 
                        PluginUsergroupConstants.DEFAULT_USERGROUPID : PluginUsergroupConstants.GLOBAL_USERGROUPID);
                }
            }

            set
            {
                // Stored as the GUID's 16 bytes so the getter can rebuild it with new
                // Guid(byte[]).
                this.ViewState[VIEWSTATE_KEY_USERGROUPID] = value.ToByteArray();
            }
        }

        public bool IncludeGlobalUsergroupEntry
        {
            get
            {
                object val = this.ViewState[VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY];

                // When unset, the global entry is shown.
                if (val == null)
                    return true;
                else
                    return Convert.ToBoolean(val);

            }

            set
            {	
                // Writing only on change means an unchanged assignment keeps the built items.
                // ClearItems empties the subclass list, so EnsureUsergroupEntries (which fills
                // only an empty collection) rebuilds it with or without the global entry.
                if (this.IncludeGlobalUsergroupEntry != value)
                {
                    this.ViewState[VIEWSTATE_KEY_INCLUDEGLOBALUSERGROUPENTRY] = value;
                    this.ClearItems();
                }
            }
        }

        public abstract string DisplayedControlClientID { get;  }

        #endregion

        #region Methods

        protected string GetText(int textID)
        {
            string text = default(string);

            if (TEXT_SECTION != null)
            {
                // The built-in TEXT entry is passed as the fallback. It is indexed before the
                // call, so a textID outside 0 to 3 throws IndexOutOfRangeException.
                text = TextResource.GetText(this.LanguageID, TEXT_SECTION, textID, TEXT[textID]);

                if (textID == TextIDToolTipDescription)
                {
                    // Only the tooltip description goes through string.Format, with a product name
                    // string and HTML tags as its fourteen arguments.
                    text = string.Format(text,
                        "PellaLor Mail Gateway", "<i>", "</i>", "<br/><br/>",
                        "<i>", "</i>", "PellaLor Mail Gateway", "<br/><br/>",
                        "PellaLor Mail Gateway", "<i>", "</i>", "<i>", "</i>", "<br/><br/>");
                }

                return text;
            }
            else
            {
                return null;
            }

        }

        protected abstract void EnsureUsergroupEntries();
        protected abstract void SetSelectedItem(Guid usergroupID);
        protected abstract void ClearItems();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Builds the item list during every prerender, so a subclass override that calls
            // base.OnPreRender first can rely on the list being filled.
            this.EnsureUsergroupEntries();
        }

        protected void FireOnSelectionChangedEvent(Guid usergroupID)
        {
            if (this.OnSelectionChanged != null)
                this.OnSelectionChanged(usergroupID);
        }

        protected void EnsureUsergroupEntries(ListItemCollection items)
        {
            // Invisible controls and collections that are already filled are left alone, so the
            // list is built at most once until ClearItems empties it.
            if (this.Visible && items.Count == 0)
            {
                // Read once before the loop, so the stored or default ID decides which item is
                // marked selected.
                Guid currentUsergroupID = this.UsergroupID;

                IUsergroupList list = CacheManager.GetUsergroups(true);

                // Make an unsorted collection list
                List<IPair<string, Guid>> pairs = new List<IPair<string, Guid>>();

                string name;
                Pair<string, Guid> item;

                foreach (IUsergroup usergroup in list)
                {
                    // The global usergroup is shown with the localized 'All usergroups' text
                    // instead of its own name.
                    if (usergroup.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                        name = GetText(TextIDAllUsergroups);
                    else
                        name = usergroup.Name;

                    item = new Pair<string, Guid>(name, usergroup.UsergroupID);
                    pairs.Add(item);
                }

                // Puts the global entry first and orders the rest by name with string.CompareTo.
                // For example, Sales, the global entry and Admin sort to the global entry, Admin,
                // Sales.
                pairs.Sort(
                    delegate(IPair<string, Guid> pair1, IPair<string, Guid> pair2)
                    {
                        if (pair1.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                        {
                            return pair2.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID ? 0 : -1;
                        }
                        else
                        {
                            return pair2.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID ? 1 : pair1.First.CompareTo(pair2.First);
                        }

                    });

                ListItem li;
                foreach (IPair<string, Guid> p in pairs)
                {
                    // The global entry is added only when IncludeGlobalUsergroupEntry is true;
                    // every other usergroup is always added.
                    if (p.Second == PluginUsergroupConstants.GLOBAL_USERGROUPID && this.IncludeGlobalUsergroupEntry || p.Second != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        // Item values are GUID strings, which the autocomplete subclass posts back
                        // and parses.
                        li = new ListItem(p.First, Convert.ToString(p.Second));
                        li.Selected = p.Second == currentUsergroupID;
                        items.Add(li);
                    }
                }                
            }
        }

        #endregion
    }
}
