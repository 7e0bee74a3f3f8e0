/*
 * A modal dialog that lets a user reorder the mail filters attached to one policy and save that
 * order. The policy is chosen through PolicyGUID, and BuildPage builds the two-tab interface only
 * when that GUID is set: a filter-order list with up, down and revert buttons, and an about text.
 * FilterList keeps the working order in view state as UTF-8 bytes. When view state holds nothing
 * it rebuilds the list through LoadFiltersData, which reads the policy's filters from CacheManager
 * and plugin admin objects. Button handlers change the list and set DoDataBind,
 * HasFilterOrderChanged and LastSelectedIndex, and OnPreRender then refills the list box and
 * restores the selection. Save sends the GUIDs in list order to CacheManager.SetPolicyFilterOrder
 * only if the order changed, then closes with "SAVE".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Policy.Settings;
using PellaLor.SMTP.Data.Schemas;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Title, LanguageID, RightBottomCell, Page and Close are used below but not declared here, so
    /// they come from the SecureModalDialog base hierarchy.
    /// </summary>
    public sealed class ModalDialogConfigurePolicySettings : SecureModalDialog
    {
        /// <summary>
        /// Tab IDs match the order of the AddTab calls in BuildPage: filter order is added first
        /// (0) and about second (1).
        /// </summary>
        private const int FILTER_ORDER_TAB_ID = 0;
        private const int ABOUT_TAB_ID = 1;

        // These are containing a good estimate for "free space" dimensions that are required by the dialog.
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 400;
        
        /// <summary>
        /// The list box width is also used for the width of the table cell that holds it in
        /// BuildPage.
        /// </summary>
        private const int LISTBOX_WIDTH_IN_PIXELS = 400;
        private const int LISTBOX_HEIGHT_IN_PIXELS = 200;

        /// <summary>
        /// The list box index of the top entry, which cannot move up.
        /// </summary>
        private const int HIGHEST_POSITION_INDEX = 0;

        #region Private variables
        /// <summary>
        /// A plain field rather than view state, so it starts false on every request. BuildPage
        /// sets it on postbacks, the handlers set it after reordering, and OnPreRender reads it.
        /// </summary>
        private bool _doDataBind;
        /// <summary>
        /// Decoded copy of the filter list for the current request; view state holds the durable
        /// copy.
        /// </summary>
        private List<Triplet<Guid, string, int>> _filterList;
        private TabCtrl _tabCtrl;

        private Control _plcFilterOrder;
        private Control _plcAbout;

        private ExImageButton _btnSave;
        private ExImageButton _btnCancel;

        private ExImageButton _btnMoveFilterDown;
        private ExImageButton _btnMoveFilterUp;
        private ExImageButton _btnRevertToDefaultFilterOrder;
        private LiteralControl _errorMessage;

        private ListBox _lstFilters;
        #endregion

        public ModalDialogConfigurePolicySettings()
        {
            //
            // Minimal width and height
            //

            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        /// <summary>
        /// Stored as the 16-byte array of the Guid. When unset it reads as Guid.Empty, which makes
        /// BuildPage skip building any controls.
        /// </summary>
        public Guid PolicyGUID
        {
            get
            {
                byte[] policyGuid = ViewState["PolicyGUID"] as byte[];

                if (policyGuid == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return new Guid(policyGuid);
                }
            }
            set
            {
                ViewState["PolicyGUID"] = (value.ToByteArray());
            }
        }

        #region Session aware controls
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

        /// <summary>
        /// int.MinValue is the sentinel for "no selection to restore", which BindData checks before
        /// setting SelectedIndex.
        /// </summary>
        private int LastSelectedIndex
        {
            get
            {
                object retValue = ViewState["LastSelectedIndex"];

                
                if (retValue == null)
                {
                    return int.MinValue;
                }

                return Convert.ToInt32(retValue);
            }

            set
            {
                ViewState["LastSelectedIndex"] = value;
            }
        }

        /// <summary>
        /// Written as a byte (0 or 1) and read back with Convert.ToBoolean; a missing entry means
        /// no reorder has happened since the dialog opened.
        /// </summary>
        private bool HasFilterOrderChanged
        {
            get
            {
                object retValue = ViewState["HasFilterOrderChanged"];

                
                if (retValue == null)
                {
                    return false;
                }

                return Convert.ToBoolean(retValue);
            }

            set
            {
                ViewState["HasFilterOrderChanged"] = Convert.ToByte(value);
            }
        }

        /// <summary>
        /// Sources are tried in order: the in-memory list, then the packed view state, then
        /// LoadFiltersData. An empty list counts as not loaded, so each access repeats the lookups
        /// until something is found.
        /// </summary>
        private List<Triplet<Guid, string, int>> FilterList
        {
            get
            {
                if (_filterList == null)
                {
                    // Initialize list with predefined capacity to avoid reallocations
                    _filterList = new List<Triplet<Guid, string, int>>(10);
                }

                if (_filterList.Count > 0)
                {
                    return _filterList;
                }

                byte[] filterList = ViewState["FilterList"] as byte[];
                if (filterList != null)
                {
                    // FilterList packed in view state - unpack it first
                    try
                    {
                        string filterListString = Encoding.UTF8.GetString(filterList);

                        // Example: "guidA;Spam;2;guidB;Virus;1" splits into six items and yields
                        // two triplets, (guidA, "Spam", 2) and (guidB, "Virus", 1).
                        string[] rawDataFilterList = filterListString.Split(';');

                        // Data comes in three consecutive items - Guid, Description and defaultPosition
                        for (int i = 0, n = rawDataFilterList.Length; i != n; i += 3)
                        {
                            _filterList.Add(new Triplet<Guid, string, int>(new Guid(rawDataFilterList[i]), rawDataFilterList[i + 1], Convert.ToInt32(rawDataFilterList[i + 2])));
                        }
                    }
                    catch { }
                }

                if (_filterList.Count == 0)
                {
                    // Initialize the filterlist with correct values 
                    LoadFiltersData();
                }

                return _filterList;
            }
            // Replaces the cached list and serializes it in the same order, so every reorder must
            // assign the list back to persist it for the next postback.
            set
            {
                _filterList = value;

                // Save data to view state
                StringBuilder filterDescription = new StringBuilder(128);

                foreach (Triplet<Guid, string, int> filter in value)
                {
                    if (filterDescription.Length > 0)
                    {
                        filterDescription.Append(";");
                    }

                    // Entries are joined with the same ';' used inside each entry, giving one flat
                    // sequence that the getter reads three items at a time.
                    filterDescription.AppendFormat("{0};{1};{2}", filter.First.ToString(), filter.Second, filter.Third);
                }

                ViewState["FilterList"] = Encoding.UTF8.GetBytes(filterDescription.ToString());
            }
        }
        #endregion

        #region IModalDialog Members

        protected override void BuildPage()
        {
            //
            // Build page if needed
            //
            if (PolicyGUID == Guid.Empty)
            {
                return;
            }

            // Title is set before the header row below concatenates it into HTML.
            Title = LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDModalDialogTitle);

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            _tabCtrl.AddTab(LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDFilterOrder));
            _tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 31));

            _errorMessage = new LiteralControl();

            _btnSave = new ExImageButton();
            _btnSave.ID = "_btnSave";
            _btnSave.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 0);
            _btnSave.Click += new EventHandler(_btnSave_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 1);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            _btnMoveFilterDown = new ExImageButton();
            _btnMoveFilterDown.ID = "_btnMoveFilterDown";
            _btnMoveFilterDown.Text = LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDMoveFilterDown);
            _btnMoveFilterDown.Click += new EventHandler(_btnMoveFilterDown_Click);

            _btnMoveFilterUp = new ExImageButton();
            _btnMoveFilterUp.ID = "_btnMoveFilterUp";
            _btnMoveFilterUp.Text = LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDMoveFilterUp);
            _btnMoveFilterUp.Click += new EventHandler(_btnMoveFilterUp_Click);

            _btnRevertToDefaultFilterOrder = new ExImageButton();
            _btnRevertToDefaultFilterOrder.ID = "_btnRevertToDefaultFilterOrder";
            _btnRevertToDefaultFilterOrder.Text = LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDRevertToDefaultOrder);
            _btnRevertToDefaultFilterOrder.Click += new EventHandler(_btnRevertToDefaultFilterOrder_Click);

            _lstFilters = new ListBox();
            _lstFilters.ID = "_lstFilter";
            _lstFilters.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _lstFilters.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);
            _lstFilters.SelectionMode = ListSelectionMode.Single;

            // Add controls to the container
            _plcFilterOrder = new Control();
            // A two-column table with the list box on the left and the up and down buttons on the
            // right; the revert button spans both columns in the second row.
            _plcFilterOrder.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\"><tr><td width=\"" + LISTBOX_WIDTH_IN_PIXELS + "\">"));

            

            _plcFilterOrder.Controls.Add(_lstFilters);

            _plcFilterOrder.Controls.Add(new LiteralControl("</td><td align=\"left\" style=\"vertical-align:top;\">"));
            _plcFilterOrder.Controls.Add(_btnMoveFilterUp);
            _plcFilterOrder.Controls.Add(new LiteralControl("<br/><br/>"));
            _plcFilterOrder.Controls.Add(_btnMoveFilterDown);
            _plcFilterOrder.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
            _plcFilterOrder.Controls.Add(_btnRevertToDefaultFilterOrder);
            _plcFilterOrder.Controls.Add(new LiteralControl("</td></tr></table>"));

            _plcAbout = new Control();
            _plcAbout.Controls.Add(new LiteralControl(LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDAboutText)));

            // Add controls to the main modal dialog

            // Layout
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));

            // Title - no padding in the far left
            Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr><tr><td><br/>"));

            // Tab control
            Controls.Add(_tabCtrl);

            Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

            // Plugin controls container
            Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td>"));

            // Filter order tab
            Controls.Add(_plcFilterOrder);

            // About text
            Controls.Add(_plcAbout);

            // Error message
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(_errorMessage);

            Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));

            // Add buttons to the container
            RightBottomCell.Controls.Add(_btnSave);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

            // On postbacks the list box is refilled in OnPreRender; on the first request
            // DoDataBind stays false here.
            if (Page.IsPostBack)
            {
                DoDataBind = true;
            }
        }

        /// <summary>
        /// Restores the default order by sorting ascending on each entry's default position. For
        /// example, entries with defaults 3, 1, 2 end up as 1, 2, 3. List.Sort is not stable, so
        /// entries with equal defaults may come out in any order.
        /// </summary>
        private void _btnRevertToDefaultFilterOrder_Click(object sender, EventArgs e)
        {
            List<Triplet<Guid, string, int>> currentFilterList = FilterList;
            currentFilterList.Sort(
                delegate(Triplet<Guid, string, int> t1, Triplet<Guid, string, int> t2)
                {
                    return t1.Third.CompareTo(t2.Third);
                }
            );

            // Assigning the list back writes the sorted order to view state.
            FilterList = currentFilterList;

            DoDataBind = true;
            HasFilterOrderChanged = true;
            // The previous selection no longer points at the same filter after sorting, so it is
            // cleared.
            LastSelectedIndex = int.MinValue;
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SetErrorMessage(string message)
        {
            _errorMessage.Text = string.Format("<div style=\"color:#ff0000;\">{0}</div>", message);
        }

        /// <summary>
        /// When nothing was reordered, nothing is written to CacheManager, but the dialog still
        /// closes with "SAVE".
        /// </summary>
        private void _btnSave_Click(object sender, EventArgs e)
        {
            // Save new filter order if it has been changed
            if (HasFilterOrderChanged)
            {
                // The saved order is just the filter GUIDs in their current list position.
                List<Guid> filterOrder = new List<Guid>(FilterList.Count);
                foreach (Triplet<Guid, string, int> item in FilterList)
                {
                    filterOrder.Add(item.First);
                }

                CacheManager.SetPolicyFilterOrder(PolicyGUID, filterOrder.ToArray());
            }

            // Cancel calls Close without an argument, while Save passes "SAVE".
            Close("SAVE");
        }

        private void _btnMoveFilterUp_Click(object sender, EventArgs e)
        {
            // With no selection, SelectedIndex is -1, which passes this check, and MoveItem then
            // returns without changing anything.
            if (_lstFilters.SelectedIndex != HIGHEST_POSITION_INDEX)
            {
                MoveItem(_lstFilters.SelectedIndex, MoveDirectionEnum.Up);
            }
            else
            {
                SetErrorMessage(LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDHighestItem));
            }
        }

        private void _btnMoveFilterDown_Click(object sender, EventArgs e)
        {
            // With an empty list, SelectedIndex -1 equals Count - 1 (also -1), so the
            // bottom-of-list message is shown.
            if (_lstFilters.SelectedIndex != _lstFilters.Items.Count - 1)
            {
                MoveItem(_lstFilters.SelectedIndex, MoveDirectionEnum.Down);
            }
            else
            {
                SetErrorMessage(LocalTextResource.GetText(LanguageID, LocalTextResource.TextIDLowestItem));
            }
        }

        /// <summary>
        /// Swaps the entry at index with its neighbour in the given direction. This relies on list
        /// box positions matching FilterList positions, which holds because BindData fills the box
        /// in list order.
        /// </summary>
        private void MoveItem(int index, MoveDirectionEnum moveDirection)
        {
            if (index == -1)
            {
                return;
            }

            List<Triplet<Guid, string, int>> filterList = FilterList;
            Triplet<Guid, string, int> target = filterList[index];

            if (moveDirection == MoveDirectionEnum.Down)
            {
                // At the last position there is no neighbour below, so the list is left unchanged.
                if (index+1 < filterList.Count)
                {

                    filterList[index] = filterList[index + 1];
                    filterList[index + 1] = target;
                }
            }
            else if (moveDirection == MoveDirectionEnum.Up)
            {
                if (index-1 >= 0)
                {
                    filterList[index] = filterList[index - 1];
                    filterList[index-1] = target;
                }
            }

            // Writes the reordered list back to view state so the next postback sees it.
            FilterList = filterList;

            DoDataBind = true;
            HasFilterOrderChanged = true;
            // The selection follows the moved entry. For example, moving index 2 up selects index
            // 1, and moving it down selects index 3.
            LastSelectedIndex = moveDirection == MoveDirectionEnum.Up ? index - 1 : index + 1;
        }

        #region Tab control events
        /// <summary>
        /// Reads the index the tab control now reports and shows the matching container.
        /// </summary>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }
        #endregion

        /// <summary>
        /// Syncs the tab control's selected index and shows only the container whose tab ID
        /// matches.
        /// </summary>
        private void SetVisibleTab(int tabIndex)
        {
            _tabCtrl.SelectedIndex = tabIndex;

            _plcFilterOrder.Visible = tabIndex == FILTER_ORDER_TAB_ID;
            _plcAbout.Visible = tabIndex == ABOUT_TAB_ID;
        }

        /// <summary>
        /// EnsureChildControls makes sure BuildPage has created the controls. Rebinding here runs
        /// after the click handlers, so the list box shows their changes.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();

            base.OnPreRender(e);

            if (DoDataBind)
            {
                BindData();
            }

            // _tabCtrl is null when BuildPage returned early because PolicyGUID was empty.
            if (_tabCtrl != null && _tabCtrl.SelectedIndex == FILTER_ORDER_TAB_ID)
            {
                // Re-set visible tabs
                SetVisibleTab(FILTER_ORDER_TAB_ID);
            }
        }

        /// <summary>
        /// Fills the filter list box and restores the last selected item.
        /// </summary>
        private void BindData()
        {
            // Read before clearing the items, because the saved index is reapplied after the box
            // is refilled.
            int currentIndex = LastSelectedIndex;

            _lstFilters.Items.Clear();
            foreach (Triplet<Guid, string, int> filter in FilterList)
            {
                // Each item shows the description and carries the filter GUID string as its value.
                _lstFilters.Items.Add(new ListItem(filter.Second, filter.First.ToString()));
            }

            // Out-of-range indexes are skipped, for example when the list is shorter than it was
            // when the index was saved.
            if (currentIndex != int.MinValue && currentIndex < _lstFilters.Items.Count)
            {
                _lstFilters.SelectedIndex = currentIndex;
            }
        }

        /// <summary>
        /// Load default filter order related data based on policy.
        /// </summary>
        private void LoadFiltersData()
        {
            var policyList = CacheManager.GetPolicyList(true);
            PolicySettings policySettings = policyList.GetPolicy(PolicyGUID);

            // When the policy is not found, FilterList stays empty, so the getter calls this
            // method again on its next access.
            if (policySettings == null)
            {
                return;
            }

            List<PolicyMailFilterSettings> policyMailFilterSettings = policySettings.MailFilterSettings;
            List<Triplet<Guid, string, int>> allFiltersFromXMLData = new List<Triplet<Guid, string, int>>(policyMailFilterSettings.Count);

            // At this point the number of current items in filter list is zero
            if (policyMailFilterSettings.Count == 0)
            {
                return;
            }

            // Load all mail filter GUIDs into the array
            List<Guid> mailFilterItems = new List<Guid>(policyMailFilterSettings.Count);

            foreach (PolicyMailFilterSettings settings in policyMailFilterSettings)
            {
                mailFilterItems.Add(settings.MailFilterGuid);
            }

            InstallationDetailsEx id = CacheManager.GetInstallationDetails(true);
            if (id != null && mailFilterItems.Count != 0)
            {
                foreach (Guid mailFilterGuid in mailFilterItems)
                {
                    // The FilterGUID column is converted to a string and compared with
                    // Guid.ToString(), which gives the hyphenated 36-character form.
                    DataRow[] filterRow = id.Filters.Select("Convert(FilterGUID,'System.String')='" + mailFilterGuid.ToString() + "'");
                    if (filterRow.Length == 0)
                    {
                        continue;
                    }

                    BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> plugin = null;
                    try
                    {
                        // Get filter details to create a Guid-Title pair
                        string moduleFullName = Convert.ToString(filterRow[0]["FilterFilename"]);
                        // Keeps only the text before the first comma. For example, "Ns.Admin,
                        // Assembly" becomes "Ns.Admin".
                        string classFullName = filterRow[0]["FilterAdminTypeName"].ToString().Split(',')[0];
                        int filterDefaultOrder = Convert.ToInt32(filterRow[0]["FilterDefaultOrder"]);

                        // The display text is the plugin's ModuleFullName, read after LanguageID
                        // is set on the plugin.
                        if (BasePluginAdministrationHelper.CreatePluginAdmin(moduleFullName, classFullName, null, out plugin))
                        {
                            plugin.LanguageID = LanguageID;
                            // Create an item in the list
                            allFiltersFromXMLData.Add(new Triplet<Guid, string, int>(mailFilterGuid, plugin.ModuleFullName, filterDefaultOrder));
                        }
                    }
                    catch { }
                    finally
                    {
                        if (plugin != null)
                        {
                            plugin.Dispose();
                        }
                    }
                }
            }

            // Assigns the list even when it is empty, so view state is written in every case that
            // reaches this line.
            FilterList = allFiltersFromXMLData;
        }
        #endregion

        #region Local enums
        private enum MoveDirectionEnum
        {
            Up,
            Down
        }
        #endregion

        #region LocalTextResource - inner class
        /// <summary>
        /// Text lookup for this dialog, with an English fallback string for each text ID.
        /// </summary>
        internal sealed class LocalTextResource : PellaLor.SMTP.Resources.Text.ISMTPTextSection
        {
            /// <summary>
            /// Section name passed with every lookup to the shared TextResource.
            /// </summary>
            private const string TEXT_SECTION = "SMTPModalDialogConfigurePolicySettings";

            // Text IDs for SMTPModalDialogConfigurePolicySettings
            internal const int TextIDModalDialogTitle = 0;
            /// <summary>
            /// Each ID is an index into TEXT below, so the IDs and the array order must stay
            /// aligned.
            /// </summary>
            internal const int TextIDFilterOrder = 1;
            internal const int TextIDMoveFilterDown = 2;
            internal const int TextIDMoveFilterUp = 3;
            internal const int TextIDLowestItem = 4;
            internal const int TextIDHighestItem = 5;
            internal const int TextIDAcceptActionsOrder = 6;
            internal const int TextIDBlockActionsOrder = 7;
            internal const int TextIDAboutText = 8;
            internal const int TextIDRevertToDefaultOrder = 9;

            /// <summary>
            /// Fallback strings, indexed by the TextID constants above.
            /// </summary>
            private static readonly string[] TEXT = new string[]
            {
                "Advanced policy configuration",
                "Filter order",
                "Move filter down",
                "Move filter up",
                "Selected item is already at the bottom",
                "Selected item is already at the top",
                "Accept actions order",
                "Block actions order",
                "On this dialog you can specify the order of e-mail filters, in which you want them to be applied on icoming e-mails.",
                "Revert to default order"
            };

            //
            // Make this class instantiation impossible.
            //
            private LocalTextResource() { }

            /// <summary>
            /// TEXT[textID] is evaluated before the lookup call, so an ID outside 0–9 throws
            /// IndexOutOfRangeException even if a resource exists for it.
            /// </summary>
            internal static string GetText(int languageID, int textID)
            {
                string retValue = PellaLor.Common.Resources.Text.TextResource.GetText(
                    languageID,
                    TEXT_SECTION,
                    textID,
                    TEXT[textID]);

                return retValue;
            }
        }
        #endregion
    }
}
