/*
 * Lets the user pick a usergroup by typing into a textbox driven by a jQuery autocomplete plugin,
 * and posts the choice back as a usergroup ID. The base class fills _itemCollection during its
 * OnPreRender. This class then writes those items into a client-side array and puts the current
 * name back into the textbox. Picking an entry calls __doPostBack with the textbox's client ID and
 * the item value. LoadPostData reads that back and updates UsergroupID, and
 * RaisePostDataChangedEvent then raises OnSelectionChanged.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration.Controls
{
    /// <summary>
    /// Implements an Autocomplete control for selecting usergroups.
    /// </summary>
    public class AutocompleteUsergroupSelector : BaseUsergroupSelector, IPostBackDataHandler
    {
        /// <summary>
        /// The visible textbox the autocomplete is attached to; its ClientID is also the postback
        /// event target that LoadPostData matches against.
        /// </summary>
        private TextBox _searchBox;
        /// <summary>
        /// Name and ID pairs for the client list; they are filled only while empty, so ClearItems
        /// forces a rebuild on the next prerender.
        /// </summary>
        private ListItemCollection _itemCollection;
        /// <summary>
        /// Holds the selected usergroup's name so the textbox can be restored when it loses focus.
        /// </summary>
        private HiddenField _hdnText;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutocompleteUsergroupSelector()
        {
            _itemCollection = new ListItemCollection();
        }

        protected override void CreateChildControls()
        {
            // An invisible selector creates no children, so _searchBox and _hdnText stay null.
            if (!Visible)
                return;

            base.CreateChildControls();

            _searchBox = new TextBox();
            _searchBox.ID = "_searchBox";
            _searchBox.AutoCompleteType = AutoCompleteType.Disabled;
            _searchBox.Width = Unit.Pixel(200);
            _searchBox.Style.Add("padding-left", "3px;");
            _searchBox.Style.Add("vertical-align", "middle;");
            

            _hdnText = new HiddenField();
            _hdnText.ID = "_hdnText";

            _toolTip = new ExToolTip();
            _toolTip.ID = "_toolTip";
            _toolTip.Title = this.GetText(TextIDSelectUsergroup);
            _toolTip.ToolTip = this.GetText(TextIDToolTipDescription);
            _toolTip.DelayMilliseconds = TOOLTIP_DELAY_MILLISECONDS;

            this.Controls.Add(new LiteralControl("<table style=\"border-width:0px;padding:1px;\"><tr><td style=\"white-space:nowrap;\">" + this.GetText(TextIDSelectUsergroup) + ":&nbsp;"));
            this.Controls.Add(_searchBox);
            this.Controls.Add(new LiteralControl("&nbsp;<img src=\"/Images/view_16x16.png\" alt=\"" + this.GetText(TextIDSelectUsergroup) + "\" style=\"vertical-align:bottom;\" /></td></tr></table>"));
            this.Controls.Add(_hdnText);
            this.Controls.Add(_toolTip);

            // Registering makes ASP.NET call LoadPostData on every postback, even when no form
            // field carries this control's own name.
            Page.RegisterRequiresPostBack(this);

            ASPNetHelper.AddCSSScriptSource(Page, "Web/Scripts/CSS/jquery.autocomplete.css", Configuration.WebResourcesPath + "Web/Scripts/CSS/jquery.autocomplete.css");

            _toolTip.ToolTipControl = _searchBox;
        }
        
        /// <summary>
        /// Client code that needs the visible element should use the textbox's ID rather than this
        /// control's.
        /// </summary>
        public override string DisplayedControlClientID { get { return this._searchBox.ClientID; } }
        
        #region Events 

        #region OnPreRender

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Pressing esc and then clicking in the textbox again should put the old value back into the textbox.
            _searchBox.Attributes.Add("onblur", "javascript:this.value = jQuery('#" + _hdnText.ClientID + "').val()");
            // Clears a non-empty box and then triggers a click on it; with minChars 0, an empty
            // box matches every entry.
            _searchBox.Attributes.Add("onClick", "if(this.value != ''){this.value = '';jQuery('#"+_searchBox.ClientID+"').trigger('click');}");
            
            // GenerateList runs after base.OnPreRender has filled _itemCollection through
            // EnsureUsergroupEntries. SetSelectedItem then copies the current name into both the
            // box and the hidden field.
            this.GenerateList();
            this.SetSelectedItem(this.UsergroupID);
        }

        /// <summary>
        /// Emits the items as a client-side array. Backslashes, double quotes and "</" in names are
        /// escaped so they cannot end the string literal or the script block. The result limit equals the item count, so the whole list
        /// can show with zero typed characters.
        /// </summary>
        private void GenerateList()
        {
            if (Page == null) return;

            this.EnsureChildControls();

            StringBuilder script = new StringBuilder(512);

            script.Append("<script type=\"text/javascript\">\n<!--\n");

            script.Append("jQuery(document).ready(function(){var acl = [];");
            foreach (ListItem li in _itemCollection)
            {
                // Each entry is a [name, value] pair, and the value (the usergroup GUID string) is
                // what the result callback posts as data[1].
                script.Append("acl.push([\"" + li.Text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("</", "<\\/") + "\", \"" + li.Value + "\"]);");
            }
            // The result callback posts back with the textbox's ClientID as the event target,
            // which is the value LoadPostData compares.
            script.Append("jQuery('#" + _searchBox.ClientID + "').autocomplete( acl, {minChars: 0, max: " + _itemCollection.Count.ToString() + "}).result(function(evt, data, formatted){ __doPostBack('" + _searchBox.ClientID + "', data[1]) });});");

            script.Append("\n// -->\n</script>");

            // The script is registered under a key per control, so each selector emits its own block.
            ASPNetHelper.RegisterClientScriptBlock(Page, "JAVASCRIPT_ACL_" + ClientID, script.ToString());
        }

        protected override void ClearItems()
        {
            _itemCollection.Clear();
        }

        protected override void SetSelectedItem(Guid usergroupID)
        {
            // The name comes from the cached usergroup list, so for the global group the box shows
            // its stored name, not the 'All usergroups' text used in the list. An ID with no match
            // leaves both fields unchanged.
            IUsergroupList list = CacheManager.GetUsergroups(true);

            foreach (IUsergroup usergroup in list)
            {
                if (usergroupID == usergroup.UsergroupID)
                {
                    _searchBox.Text = usergroup.Name;
                    _hdnText.Value = usergroup.Name;
                    break;
                }
            }
        }
        #endregion

        #region EnsureChildControls

        protected override void EnsureUsergroupEntries()
        {
            EnsureUsergroupEntries(_itemCollection);
        }

        #endregion
        #endregion

        #region IPostBackDataHandler Members

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            bool postBackEvent = false;

            // Every postback reaches this method, so only postbacks whose target is the search box
            // are acted on.
            string eventTarget = postCollection["__EVENTTARGET"];

            this.EnsureChildControls();


            if (eventTarget == _searchBox.ClientID)
            {
                string sUsergroupID = postCollection["__EVENTARGUMENT"];
                Guid usergroupID = Guid.Empty;
                int temp = Int32.MinValue;

                // A purely numeric argument is mapped to the default usergroup instead of being
                // parsed as a GUID.
                if (Int32.TryParse(sUsergroupID, out temp))
                {
                    usergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
                }
                else
                {
                    // An argument that cannot be parsed leaves Guid.Empty, which the next check
                    // treats as no selection.
                    try{usergroupID = new Guid(sUsergroupID);}catch{}
                }

                // Returning true only on a real change makes ASP.NET call
                // RaisePostDataChangedEvent; reselecting the current group raises nothing.
                if (usergroupID != Guid.Empty && usergroupID != this.UsergroupID)
                {
                    this.UsergroupID = usergroupID;
                    postBackEvent = true;
                }
            }

            return postBackEvent;
        }

        public void RaisePostDataChangedEvent()
        {
            // Called after all post data is loaded, passing on the ID that LoadPostData just
            // stored.
            this.FireOnSelectionChangedEvent(this.UsergroupID);
        }

        #endregion
    }

}
