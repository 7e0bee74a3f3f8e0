/*
 * Renders a search form (a field list, a match-type list, a text box, a search button and an
 * optional choose button) and leaves the query itself to subclasses through the abstract
 * PerformSearch overload. It then raises SearchComplete with the list that overload returns.
 * Subclasses supply the search field names, title, icon URLs and the Choose action. Enabled,
 * Width, SearchCriteria and IsCollapsible are kept in ViewState. The collapsed state makes a round
 * trip through a hidden field: client script writes it and OnLoad reads it back. Children are
 * built lazily in CreateChildControls, so members that touch them call EnsureChildControls first,
 * and OnPreRender applies Enabled and emits the collapse script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// This is the base class for all web search controls.
    /// </summary>
    public abstract class BaseSearchControl : BaseControl
    {
        /// <summary>
        /// The on search complete event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="results"></param>
        public delegate void OnSearchComplete(object sender, PluginUserList results);

        /// <summary>
        /// Used by Width when no width is stored in ViewState, so an unset Width yields
        /// Unit.Pixel(300), which is written as "300px" into both table styles.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 300;
        /// <summary>
        /// Its SelectedIndex, not its text, is passed to PerformSearch, so the item order must stay
        /// the same as the SearchInFields array.
        /// </summary>
        private DropDownList _ddlSearchInField;
        /// <summary>
        /// Each item's value is the WhereFieldEnum number as a string, which PerformSearch converts
        /// back with Convert.ToByte.
        /// </summary>
        private DropDownList _ddlWhereField;
        private ExTextBox _txtSearchFor;
        private ExImageButton _btnSearch;
        private ExImageButton _btnChoose;
        /// <summary>
        /// Created only when IsCollapsible is true at child creation; client script sets it to "1"
        /// for collapsed and "0" for expanded.
        /// </summary>
        private HiddenField _hidIsCollapsed;

        /// <summary>
        /// Notifies when the search button is clicked and the results has been sent back.
        /// </summary>
        public event OnSearchComplete SearchComplete;

        /// <summary>
        /// Specify where fields enumeration.
        /// </summary>
        protected enum WhereFieldEnum : byte
        {
            /// <summary>
            /// 1.equals test
            /// </summary>
            Equals = 1,
            /// <summary>
            /// 2.startswith test
            /// </summary>
            StartsWith = 2,
            /// <summary>
            /// 4.endswith test
            /// </summary>
            EndsWith = 4,
            /// <summary>
            /// 8.contains test
            /// </summary>
            Contains = 8
        }

        #region Properties

        /// <summary>
        /// Return the search in fields.
        /// </summary>
        protected abstract string[] SearchInFields
        {
            // Each string becomes one item of the first drop-down, in array order, when the
            // children are created.
            get;
        }

        /// <summary>
        /// Return the expand icon url
        /// </summary>
        protected abstract string ExpandIconUrl
        {
            get;
        }

        /// <summary>
        /// Return the collapse icon url
        /// </summary>
        protected abstract string CollapseIconUrl
        {
            get;
        }

        /// <summary>
        /// Gets or sets if the control is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                object o = ViewState["Enabled"];
                // A missing ViewState entry counts as enabled, so the control stays enabled until
                // Enabled is set to false.
                return o == null || Convert.ToBoolean(o);
            }
            set
            {
                ViewState["Enabled"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the title shown on the control.
        /// </summary>
        public abstract string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Gets if the control should show the title.
        /// </summary>
        protected abstract bool ShowTitle
        {
            get;
        }

        /// <summary>
        /// Gets or sets the width of the control in pixels.
        /// </summary>
        public Unit Width
        {
            get
            {
                object o = ViewState["WidthPixels"];
                if (o == null)
                {
                    return Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
                }
                // The width is stored in its string form and parsed back here; for example,
                // Unit.Pixel(250) is stored as "250px" and read back as 250 pixels.
                return Unit.Parse(o as string);
            }
            set
            {
                ViewState["WidthPixels"] = value.ToString();
            }
        }

        /// <summary>
        /// Gets if the control shows the choose button.
        /// </summary>
        protected virtual bool ShowChooseButton
        {
            get
            {
                // Read both when the buttons are created and when they are laid out, so an
                // override must return the same value on both reads.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the choose button text.
        /// </summary>
        protected virtual string ChooseButtonText
        {
            get
            {
                return string.Empty;
            }
            set
            { }
        }

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        public string SearchCriteria
        {
            get
            {
                // An unset or null entry reads as the empty string, never null.
                return ViewState["SearchCriteria"] as string ?? String.Empty;
            }

            set
            {
                ViewState["SearchCriteria"] = value;
                // Building the children first lets the text box show the new value at once;
                // CreateChildControls copies SearchCriteria into the text box only when it creates
                // it.
                EnsureChildControls();
                _txtSearchFor.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets wether the search control is collapsible. If this is set to true the control
        /// will be possible to expand and collapse.
        /// </summary>
        public bool IsCollapsible
        {
            get
            {
                object isCollapsible = ViewState["IsCollapsible"];
                // Defaults to true when nothing has been stored, so a control is collapsible
                // unless told otherwise.
                return isCollapsible == null || Convert.ToBoolean(isCollapsible);
            }

            set
            {
                ViewState["IsCollapsible"] = value;
            }
        }

        /// <summary>
        /// Gets or sets wether the search control is collapsed.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                // Before any assignment in this request, the control counts as expanded.
                if (_isCollapsed == TriState.NotSet)
                {
                    return false;
                }
                return _isCollapsed == TriState.True;
            }

            set
            {
                _isCollapsed = value ? TriState.True : TriState.False;
            }
        }

        #endregion Properties

        /// <summary>
        /// Overriden implementation of onload
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();

            // The IsCollapsible check comes first because the hidden field exists only for
            // collapsible controls. An empty value, as on a first request, leaves IsCollapsed as
            // it was. Otherwise "1" means collapsed, and any other non-empty value means expanded.
            if (IsCollapsible && _hidIsCollapsed.Value.Length != 0)
            {
                IsCollapsed = _hidIsCollapsed.Value == "1";
            }
        }

        /// <summary>
        /// This class creates all the child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _btnSearch = new ExImageButton();
            _btnSearch.ID = "_btnSearch";
            // Text is resolved from LanguageID when the child is created, so changing LanguageID
            // after this point does not re-translate the button.
            _btnSearch.Text = CommonPhrases.GetText(LanguageID, (byte)CommonPhrases.CommonPhraseEnum.SearchText);
            _btnSearch.Click += _btnSearch_Click;
            if (ShowChooseButton)
            {
                _btnChoose = new ExImageButton();
                _btnChoose.ID = "_btnChooseMailbox";
                _btnChoose.Text = ChooseButtonText;
                _btnChoose.Click += _btnChoose_Click;
            }
            _ddlSearchInField = new DropDownList();
            _ddlSearchInField.ID = "_ddlSearchInField";
            foreach (string searchField in SearchInFields)
            {
                _ddlSearchInField.Items.Add(searchField);
            }

            _ddlWhereField = new DropDownList();
            _ddlWhereField.ID = "_ddlWhereField";
            // The value of each match-type item is its enum number; for example, StartsWith is
            // stored as "2" and comes back as WhereFieldEnum.StartsWith in PerformSearch.
            _ddlWhereField.Items.Add(new ListItem(
                                       BaseSearchControlTextResource.GetText(LanguageID, BaseSearchControlTextResource.
                                                                               D3_WhereFieldEqualsText),
                                       Convert.ToString((byte)WhereFieldEnum.Equals)));

            _ddlWhereField.Items.Add(new ListItem(
                                       BaseSearchControlTextResource.GetText(LanguageID, BaseSearchControlTextResource.
                                                                               D4_WhereFieldStartsWithText),
                                       Convert.ToString((byte)WhereFieldEnum.StartsWith)));

            _ddlWhereField.Items.Add(new ListItem(
                                       BaseSearchControlTextResource.GetText(LanguageID, BaseSearchControlTextResource.
                                                                               D5_WhereFieldEndsWithText),
                                       Convert.ToString((byte)WhereFieldEnum.EndsWith)));

            _ddlWhereField.Items.Add(new ListItem(
                                       BaseSearchControlTextResource.GetText(LanguageID, BaseSearchControlTextResource.
                                                                               D6_WhereFieldContainingText),
                                       Convert.ToString((byte)WhereFieldEnum.Contains)));

            _txtSearchFor = new ExTextBox();
            _txtSearchFor.ID = "_txtSearchFor";
            _txtSearchFor.WaterMarkText = BaseSearchControlTextResource.GetText(
                LanguageID, BaseSearchControlTextResource.D7_TxtSearchForText);
            _txtSearchFor.Text = SearchCriteria;

            // The collapsed view is a separate table with id ClientID + "_searchCollapsed",
            // holding only the title and the expand icon; the script in OnPreRender shows or hides
            // it.
            if (IsCollapsible)
            {
                _hidIsCollapsed = new HiddenField();
                _hidIsCollapsed.ID = "_hidIsCollapsed";
                this.Controls.Add(_hidIsCollapsed);
                Controls.Add(new LiteralControl(
                               "<table id=\"" + ClientID +
                               "_searchCollapsed\" cellpadding=\"0\" cellspacing=\"4\" style=\"width:" + Width +
                               ";border-width:0px;\">" +
                               "<tr><td style=\"white-space:nowrap;cursor:pointer;font-weight:bold;padding-bottom:2px;\">" +
                               Title +
                               "&nbsp;<img src=\"" + ExpandIconUrl +
                               "\" class=\"pngFix\" style=\"vertical-align:bottom;border-width:0px;\"/></td></tr></table>"));
            }

            // The expanded table's id ClientID + "_searchExpanded" is the second element the
            // collapse script toggles, so these ids must stay in step with the script text.
            Controls.Add(new LiteralControl(
                           "<table cellpadding=\"0\" cellspacing=\"4\" id=\"" + ClientID + "_searchExpanded\" style=\"width:" +
                           Width + ";border-width:0px;\">"));

            // A collapsible control always gets this title row, because clicking the cell with id
            // ClientID + "_searchExpandedTitle" is what collapses it again.
            if (ShowTitle || IsCollapsible)
            {
                Controls.Add(new LiteralControl(
                               "<tr><td colspan=\"2\" id=\"" + ClientID +
                               "_searchExpandedTitle\" style=\"white-space:nowrap;" + (IsCollapsible ? "cursor:pointer;" : string.Empty) +
                               "font-weight:bold;padding-bottom:2px;\">" + Title +
                               (IsCollapsible
                                  ? "&nbsp;<img src=\"" + CollapseIconUrl +
                                    "\" class=\"pngFix\" style=\"vertical-align:bottom;border-width:0px;\"/>"
                                  : "") + "</td></tr>"));
            }

            // Each row pairs a translated label with one input, in the order field, match type,
            // search text, then buttons.
            Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" +
                                            BaseSearchControlTextResource.GetText(
                                                LanguageID, BaseSearchControlTextResource.D0_SearchInText) +
                                            ":&nbsp;</td><td>"));
            Controls.Add(_ddlSearchInField);
            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" +
                                            BaseSearchControlTextResource.GetText(
                                                LanguageID, BaseSearchControlTextResource.D1_WhereText) +
                                            ":&nbsp;</td><td>"));
            Controls.Add(_ddlWhereField);
            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" +
                                            BaseSearchControlTextResource.GetText(
                                                LanguageID, BaseSearchControlTextResource.D2_SearchForText) + ":&nbsp;" +
                                            "</td><td>"));
            Controls.Add(_txtSearchFor);
            Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td>"));
            Controls.Add(_btnSearch);
            if (ShowChooseButton)
            {
                Controls.Add(new LiteralControl("&nbsp;"));
                Controls.Add(_btnChoose);
            }
            Controls.Add(new LiteralControl("</td></tr></table>"));
            // Marks the children as built, so later EnsureChildControls calls do not rebuild them
            // and lose their state.
            ChildControlsCreated = true;
            // Both controls are registered only after they are in the control tree.
            ASPNetHelper.RegisterDefaultButton(_txtSearchFor, _btnSearch);
        }


        /// <summary>
        /// Executes when the choose button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnChoose_Click(object sender, EventArgs e)
        {
            // Delegates to the subclass; this handler is attached only when ShowChooseButton was
            // true at creation.
            Choose();
        }

        /// <summary>
        /// Chooses all the objects according to the choose.
        /// </summary>
        protected abstract void Choose();

        /// <summary>
        /// Forces a performance of the search test.
        /// </summary>
        public void PerformSearch()
        {
            EnsureChildControls();
            // When the text box reports itself empty, no search runs and SearchComplete is not
            // raised.
            if (!_txtSearchFor.IsEmpty)
            {
                // The subclass receives the selected field index, the match type parsed from the
                // selected item value, the raw text, and UsergroupID, which falls back to the
                // plugin default group.
                PluginUserList searchResults = PerformSearch(
                  _ddlSearchInField.SelectedIndex, (WhereFieldEnum)Convert.ToByte(_ddlWhereField.SelectedValue),
                  _txtSearchFor.Text, UsergroupID);
                // Skipped when no handler is attached; the results are then discarded.
                if (SearchComplete != null)
                {
                    SearchComplete(this, searchResults);
                }
            }
        }

        /// <summary>
        /// Executes when the search button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnSearch_Click(object sender, EventArgs e)
        {
            // A postback click runs the same path as a call to the public PerformSearch.
            PerformSearch();
        }

        /// <summary>
        /// Performs the actual plugin search test
        /// </summary>
        /// <param name="searchInFieldIndex"></param>
        /// <param name="whereField"></param>
        /// <param name="criteria"></param>
        /// <param name="usergroupID"></param>
        /// <returns></returns>
        protected abstract PluginUserList PerformSearch(int searchInFieldIndex, WhereFieldEnum whereField, string criteria, Guid usergroupID);

        /// <summary>
        /// This state is not kept in ViewState; each request it starts as NotSet and is restored
        /// from the hidden field in OnLoad.
        /// </summary>
        private TriState _isCollapsed = TriState.NotSet;

        /// <summary>
        /// Overriden implementation of OnPrerender
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Applied at pre-render so that an Enabled change made in any event handler earlier in
            // the request still reaches the children. The choose button is null when
            // ShowChooseButton is false.
            if (Enabled)
            {
                if (_btnChoose != null)
                {
                    _btnChoose.Enabled = true;
                }
                _btnSearch.Enabled = true;
                _ddlSearchInField.Enabled = true;
                _ddlWhereField.Enabled = true;
                _txtSearchFor.Enabled = true;
            }
            else
            {
                if (_btnChoose != null)
                {
                    _btnChoose.Enabled = false;
                }
                _btnSearch.Enabled = false;
                _ddlSearchInField.Enabled = false;
                _ddlWhereField.Enabled = false;
                _txtSearchFor.Enabled = false;
            }

            // On document ready, the script wires clicks on the collapsed table and on the
            // expanded title to swap the two tables and record "0" or "1" in the hidden field. It
            // then applies the current state; for example, IsCollapsed true shows the collapsed
            // table, hides the expanded one and sets the field to "1".
            if (IsCollapsible)
            {
                string funcString =
                    "jQuery(document).ready(function()" +
                    "{" +
                        "jQuery('#" + ClientID + "_searchCollapsed').click(" +
                        "function()" +
                        "{" +
                            "SfCJS.ToggleVisibility('" + ClientID + "_searchCollapsed',false);" +
                            "SfCJS.ToggleVisibility('" + ClientID + "_searchExpanded',true);" +
                            "jQuery('#" + _hidIsCollapsed.ClientID + "').val('0');" +
                        "});" +
                        "jQuery('#" + ClientID + "_searchExpandedTitle').click(" +
                        "function()" +
                        "{" +
                            "SfCJS.ToggleVisibility('" + ClientID + "_searchCollapsed',true);" +
                            "SfCJS.ToggleVisibility('" + ClientID + "_searchExpanded',false);" +
                            "jQuery('#" + _hidIsCollapsed.ClientID + "').val('1');" +
                        "});" +
                        "SfCJS.ToggleVisibility('" + ClientID + "_searchCollapsed'," + (IsCollapsed ? "true" : "false") + ");" +
                        "SfCJS.ToggleVisibility('" + ClientID + "_searchExpanded'," + (IsCollapsed ? "false" : "true") + ");" +
                        "jQuery('#" + _hidIsCollapsed.ClientID + "').val('" + (IsCollapsed ? "1" : "0") + "');" +
                        "});";

                // The key includes ClientID, so each instance on a page registers its own script
                // block.
                ASPNetHelper.RegisterClientScriptBlock(
                  Page, ClientID + "COLLAPSEEXPANDINITJS", ASPNetHelper.BuildJavaScriptTag(funcString));
            }
        }

        /// <summary>
        /// Sets the search values to the empty string.
        /// </summary>
        public void Clear()
        {
            EnsureChildControls();

            SearchCriteria = string.Empty;
            _txtSearchFor.Text = string.Empty;
            // Selects the first search field and the first match type, which is Equals.
            _ddlSearchInField.SelectedIndex = 0;
            _ddlWhereField.SelectedIndex = 0;

            if (SearchComplete != null)
            {
                // Handlers receive null results here, which signals a cleared search rather than
                // an empty result list.
                SearchComplete(this, null);
            }
        }
    }
}
