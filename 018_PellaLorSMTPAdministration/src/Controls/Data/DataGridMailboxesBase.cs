/*
 * Renders SMTP users as a Web Forms data grid in one of three modes: a full mailbox list, a list
 * for choosing one user, or a list for choosing several. The mode picks a fixed array of column
 * states. The base grid receives that array, and CreateColumns walks it in order, adding one
 * column per entry that is not Hidden and recording where the filter, antivirus and radio-button
 * columns landed. Nested templates fill each cell at data-binding time from the row's ISMTPUser,
 * putting the user's UniqueID into checkbox and radio values and into button arguments. The
 * selection properties read those values back from the bound rows, and a configure button's click
 * is re-raised as ConfigureMailboxClick.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.UserDirectory;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    /// <summary>
    /// Derived grids choose a mode through the protected constructor. The mode is also kept in
    /// ViewState, so DataGridType reads it from there rather than from a field.
    /// </summary>
    public class DataGridMailboxesBase : DataGrid
    {
        /// <summary>
        /// Sort keys passed to the three SortableColumn instances in CreateColumns. They are
        /// separate from the localized header text that users see.
        /// </summary>
        internal const string SORTABLE_COLUMN_USERNAME = "Username";
        internal const string SORTABLE_COLUMN_FULLNAME = "Name";
        internal const string SORTABLE_COLUMN_PRIMARY_SMTP_ADDRESS = "PrimarySMTPAddress";

        /// <summary>
        /// One entry per column CreateColumns can add in Full mode, in its order: id, user type,
        /// filter, antivirus, username, full name, addresses, configure. Fixed, Enabled and
        /// Disabled all produce a column; only Hidden skips one.
        /// </summary>
        private static readonly ColumnState[] DefaultDataSetTypeFull = new ColumnState[]
        {
            ColumnState.Fixed,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Enabled
        };

        /// <summary>
        /// Seven entries for Search mode: id, user type, radio button, filter, antivirus, username,
        /// full name. Filter and antivirus are Disabled, so those columns still show but their
        /// checkboxes cannot be changed.
        /// </summary>
        private static readonly ColumnState[] DefaultDataSetTypeSearch = new ColumnState[]
        {
            ColumnState.Fixed,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Disabled,
            ColumnState.Disabled,
            ColumnState.Enabled,
            ColumnState.Enabled
        };

        /// <summary>
        /// Same layout as Search, with the selection checkbox column in the place of the radio
        /// button.
        /// </summary>
        private static readonly ColumnState[] DefaultDataSetTypeMultipleSelect = new ColumnState[]
        {
            ColumnState.Fixed,
            ColumnState.Enabled,
            ColumnState.Enabled,
            ColumnState.Disabled,
            ColumnState.Disabled,
            ColumnState.Enabled,
            ColumnState.Enabled
        };

        /// <summary>
        /// Position in the column-state array where CreateColumns placed each column, or
        /// int.MinValue until it has. The properties that read these columns add one to get the
        /// cell index.
        /// </summary>
        private int _filterEnabledCheckboxColumnIndex;
        private int _antivirusEnabledCheckboxColumnIndex;
        private int _selectedRadionbuttonColumnIndex;

        /// <summary>
        /// Raised when a configure button is clicked in Full mode. The button's CommandArgument
        /// holds that row's UniqueID.
        /// </summary>
        public event EventHandler ConfigureMailboxClick;

        /// <summary>
        /// Not callable from outside the class, so derived grids must use the mode constructor,
        /// which hands the base grid a column-state array.
        /// </summary>
        private DataGridMailboxesBase()
        {
            _filterEnabledCheckboxColumnIndex = int.MinValue;
            _antivirusEnabledCheckboxColumnIndex = int.MinValue;
            _selectedRadionbuttonColumnIndex = int.MinValue;
        }

        /// <summary>
        /// A grid of the given mode, with that mode's column layout.
        /// </summary>
        protected DataGridMailboxesBase(DataGridTypeEnum dataGridType)
            : base(dataGridType == DataGridTypeEnum.Full ? DefaultDataSetTypeFull : dataGridType == DataGridTypeEnum.Search ? DefaultDataSetTypeSearch : DefaultDataSetTypeMultipleSelect)
        {
            // The nested conditional in the base call picks the same array the DataGridType setter
            // would; any mode other than Full or Search gets the MultipleSelect layout. The later
            // DataGridType assignment stores the mode in ViewState and sets ColumnStates again.
            _filterEnabledCheckboxColumnIndex = int.MinValue;
            _antivirusEnabledCheckboxColumnIndex = int.MinValue;
            _selectedRadionbuttonColumnIndex = int.MinValue;
            DataGridType = dataGridType;
        }

        /// <summary>
        /// Falls back to Full when ViewState has no entry, as on a grid whose mode was never
        /// assigned.
        /// </summary>
        public DataGridTypeEnum DataGridType
        {
            get
            {
                object value = ViewState["DataGridType"];
                if (value != null)
                {
                    return (DataGridTypeEnum)value;
                }
                return DataGridTypeEnum.Full;
            }
            set
            {
                // Stored as a byte, the enum's underlying type, so the getter can unbox it
                // straight back to DataGridTypeEnum.
                ViewState["DataGridType"] = (byte)value;
                // Resets ColumnStates to the mode's defaults, discarding earlier per-column
                // changes. A value outside the three listed modes matches no case and leaves
                // ColumnStates as it was.
                switch (value)
                {
                    case DataGridTypeEnum.Full:
                        ColumnStates = DefaultDataSetTypeFull;
                        break;
                    case DataGridTypeEnum.Search:
                        ColumnStates = DefaultDataSetTypeSearch;
                        break;
                    case DataGridTypeEnum.MultipleSelect:
                        ColumnStates = DefaultDataSetTypeMultipleSelect;
                        break;
                }
            }
        }

        /// <summary>
        /// UniqueIDs of the rows whose filter checkbox is ticked, read from the cell one past the
        /// recorded state position.
        /// </summary>
        public List<string> FilterEnabled
        {
            get { return CheckboxEnabled(_filterEnabledCheckboxColumnIndex + 1); }
        }

        /// <summary>
        /// UniqueIDs of the rows whose antivirus checkbox is ticked, read from the cell one past
        /// the recorded state position.
        /// </summary>
        public List<string> AntivirusEnabled
        {
            get { return CheckboxEnabled(_antivirusEnabledCheckboxColumnIndex + 1); }
        }

        /// <summary>
        /// Each data key is the row's uniqueID field, set as DataKeyField in CreateColumns, and is
        /// cast to Guid. The list keeps row order.
        /// </summary>
        public List<Guid> UniqueUserIDs
        {
            get
            {
                DataKeyCollection keys = DataKeys;
                List<Guid> ids = new List<Guid>(keys.Count);
                foreach (Guid id in keys)
                {
                    ids.Add(id);
                }
                return ids;
            }
        }

        /// <summary>
        /// The one chosen UniqueID in Search mode, read from or written to the cell one past the
        /// radio column's state position. The getter returns an empty string when no button is
        /// checked.
        /// </summary>
        public string RadioButtonEnabled
        {
            get { return GetEnabledRadioButton(_selectedRadionbuttonColumnIndex + 1); }
            set { SetRadioButtonEnabled(_selectedRadionbuttonColumnIndex + 1, value); }
        }

        /// <summary>
        /// Walks every bound row and collects the value attribute of each checked CheckBox in the
        /// given cell; CTemplateCheckUserColumn sets that attribute to the user's UniqueID. The
        /// cell's first control must be a CheckBox or the cast throws. Passing int.MinValue returns
        /// an empty list.
        /// </summary>
        protected List<string> CheckboxEnabled(int columnNumber)
        {
            List<string> enabled = new List<string>();
            if (columnNumber != int.MinValue)
            {
                foreach (DataGridItem item in Items)
                {
                    CheckBox checkBox = (CheckBox)item.Cells[columnNumber].Controls[0];
                    if (checkBox.Checked)
                    {
                        enabled.Add(checkBox.InputAttributes["value"]);
                    }
                }
            }
            return enabled;
        }

        /// <summary>
        /// Only ticks boxes. A row whose value matches any entry in checkboxesToEnable becomes
        /// checked, and other rows keep their current state. The list must not be null when the
        /// grid has rows.
        /// </summary>
        protected void SetCheckboxEnabled(int columnNumber, List<string> checkboxesToEnable)
        {
            if (columnNumber == int.MinValue)
            {
                return;
            }
            foreach (DataGridItem item in Items)
            {
                CheckBox checkBox = item.Cells[columnNumber].Controls[0] as CheckBox;
                foreach (string value in checkboxesToEnable)
                {
                    if (checkBox.InputAttributes["value"] == value)
                    {
                        checkBox.Checked = true;
                        // One match is enough for this row; move on to the next row.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the first checked radio button in the column, or an empty string if
        /// none is checked. Cells whose first control is not an ExRadioButton are skipped.
        /// </summary>
        protected string GetEnabledRadioButton(int columnNumber)
        {
            string value = string.Empty;
            if (columnNumber != int.MinValue)
            {
                foreach (DataGridItem item in Items)
                {
                    ExRadioButton radioButton = item.Cells[columnNumber].Controls[0] as ExRadioButton;
                    if (radioButton != null && radioButton.Checked)
                    {
                        value = radioButton.InputAttributes["value"];
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Checks the first row whose radio value equals uniqueID, then stops. Other rows are not
        /// unchecked here.
        /// </summary>
        protected void SetRadioButtonEnabled(int columnNumber, string uniqueID)
        {
            if (columnNumber == int.MinValue)
            {
                return;
            }
            foreach (DataGridItem item in Items)
            {
                ExRadioButton radioButton = item.Cells[columnNumber].Controls[0] as ExRadioButton;
                if (radioButton != null && radioButton.InputAttributes["value"] == uniqueID)
                {
                    radioButton.Checked = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the columns in the exact order of the column-state arrays. columnIndex advances
        /// for every entry, Hidden or not, so each entry stays paired with its column, and any
        /// reordering here must be mirrored in all three arrays. The mode checks skip positions the
        /// current mode's array lacks. Example: in Search mode the radio column is entry 2, so
        /// _selectedRadionbuttonColumnIndex becomes 2 and RadioButtonEnabled reads cell 3.
        /// </summary>
        public override void CreateColumns()
        {
            InitializeColumns();
            int columnIndex = 0;
            // Makes DataKeys hold each row's uniqueID, which UniqueUserIDs reads.
            DataKeyField = "uniqueID";

            // Bound column for uniqueID with Visible set to false, so it takes a position without
            // being shown.
            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                BoundColumn idColumn = new BoundColumn();
                idColumn.Visible = false;
                idColumn.DataField = "uniqueID";
                idColumn.HeaderText = "UniqueID";
                Columns.Add(idColumn);
            }

            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                TemplateColumn userTypeColumn = new TemplateColumn();
                userTypeColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                userTypeColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                userTypeColumn.ItemStyle.Width = Unit.Pixel(30);
                userTypeColumn.ItemTemplate = new CTemplateUserTypeColumn();
                Columns.Add(userTypeColumn);
            }

            // Only the Search and MultipleSelect arrays have an entry at this position. The mode
            // check keeps the later entries aligned.
            if (DataGridType == DataGridTypeEnum.Search)
            {
                if (_columnStates[columnIndex++] != ColumnState.Hidden)
                {
                    TemplateColumn radioColumn = new TemplateColumn();
                    radioColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    radioColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    radioColumn.ItemStyle.Width = Unit.Pixel(30);
                    radioColumn.ItemTemplate = new CTemplateChooseUserRadioColumn();
                    Columns.Add(radioColumn);
                    // Records the state position; RadioButtonEnabled adds one to it to find the
                    // cell.
                    _selectedRadionbuttonColumnIndex = columnIndex - 1;
                }
            }

            if (DataGridType == DataGridTypeEnum.MultipleSelect)
            {
                if (_columnStates[columnIndex++] != ColumnState.Hidden)
                {
                    TemplateColumn checkBoxColumn = new TemplateColumn();
                    checkBoxColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    checkBoxColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    checkBoxColumn.ItemStyle.Width = Unit.Pixel(30);
                    // Its checkboxes are plain HTML rather than server controls. The choices
                    // arrive as posted form values named chkUniqueMailboxID, not through
                    // CheckboxEnabled.
                    checkBoxColumn.ItemTemplate = new CTemplateChooseUserCheckBoxColumn();
                    Columns.Add(checkBoxColumn);
                }
            }

            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                TemplateColumn filterColumn = new TemplateColumn();
                filterColumn.HeaderTemplate = new CImageHeaderTemplate(Configuration.WebResourcesPath + "web/images/pellaloricon.gif");
                filterColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                filterColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                filterColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                filterColumn.ItemStyle.Width = Unit.Pixel(30);
                // A Disabled entry still adds the column but passes false, so its checkboxes
                // render without being editable; only Enabled makes them editable.
                filterColumn.ItemTemplate = new CTemplateCheckUserColumn("chkFilter", UserStateEnum.FilterEnabled, _columnStates[columnIndex - 1] == ColumnState.Enabled);
                Columns.Add(filterColumn);
                _filterEnabledCheckboxColumnIndex = columnIndex - 1;
            }

            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                TemplateColumn antivirusColumn = new TemplateColumn();
                antivirusColumn.HeaderTemplate = new CImageHeaderTemplate(Configuration.WebResourcesPath + "web/images/virusfightericon.gif");
                antivirusColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                antivirusColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                antivirusColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                antivirusColumn.ItemStyle.Width = Unit.Pixel(30);
                antivirusColumn.ItemTemplate = new CTemplateCheckUserColumn("chkAntivirus", UserStateEnum.AntivirusEnabled, _columnStates[columnIndex - 1] == ColumnState.Enabled);
                Columns.Add(antivirusColumn);
                _antivirusEnabledCheckboxColumnIndex = columnIndex - 1;
            }

            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                SortableColumn usernameColumn = new SortableColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextIDUsername), SORTABLE_COLUMN_USERNAME, new SortColumnEventHandler(OnSortColumnImageClick), SortableColumnsDictionary, LanguageID);
                // Username is the column the grid sorts on by default.
                usernameColumn.DefaultSortColumn = true;
                usernameColumn.ItemStyle.Wrap = false;
                usernameColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                usernameColumn.ItemTemplate = new CTemplateUsernameColumn();
                Columns.Add(usernameColumn);
            }

            if (_columnStates[columnIndex++] != ColumnState.Hidden)
            {
                SortableColumn fullnameColumn = new SortableColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextIDFullName), SORTABLE_COLUMN_FULLNAME, new SortColumnEventHandler(OnSortColumnImageClick), SortableColumnsDictionary, LanguageID);
                fullnameColumn.ItemStyle.Wrap = false;
                fullnameColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                fullnameColumn.ItemTemplate = new CTemplateFullnameColumn();
                Columns.Add(fullnameColumn);
            }

            // The address and configure entries exist only in the Full array, as the last two of
            // its eight.
            if (DataGridType == DataGridTypeEnum.Full)
            {
                if (_columnStates[columnIndex++] != ColumnState.Hidden)
                {
                    SortableColumn addressColumn = new SortableColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextIDEmailAddresses), SORTABLE_COLUMN_PRIMARY_SMTP_ADDRESS, new SortColumnEventHandler(OnSortColumnImageClick), SortableColumnsDictionary, LanguageID);
                    addressColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                    addressColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    addressColumn.ItemStyle.Width = Unit.Pixel(250);
                    addressColumn.ItemTemplate = new CTemplateMailboxAddresses();
                    Columns.Add(addressColumn);
                }
            }

            if (DataGridType == DataGridTypeEnum.Full)
            {
                if (_columnStates[columnIndex++] != ColumnState.Hidden)
                {
                    TemplateColumn configureColumn = new TemplateColumn();
                    // Header and button text come from shared phrases, looked up by numeric ID in
                    // the current LanguageID.
                    configureColumn.HeaderText = CommonPhrases.GetText(LanguageID, 70);
                    configureColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    configureColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    configureColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    // Each row's button sends its click through OnConfigureMailboxClick.
                    configureColumn.ItemTemplate = new CTemplateConfigureMailbox(CommonPhrases.GetText(LanguageID, 61), new EventHandler(OnConfigureMailboxClick));
                    Columns.Add(configureColumn);
                }
            }

            // Flag kept by the base grid, set only after every column has been added.
            _columnsCreated = true;
        }

        /// <summary>
        /// Passes the sender and arguments on unchanged, so a handler can read the clicked button's
        /// CommandArgument. Nothing happens when no handler is attached.
        /// </summary>
        private void OnConfigureMailboxClick(object sender, EventArgs e)
        {
            if (ConfigureMailboxClick != null)
            {
                ConfigureMailboxClick(sender, e);
            }
        }

        /// <summary>
        /// Adds an empty Literal to each row. Its DataBinding handler fills it once the row's data
        /// item is available.
        /// </summary>
        private sealed class CTemplateUsernameColumn : ITemplate
        {
            public CTemplateUsernameColumn()
            {
            }

            public void InstantiateIn(Control container)
            {
                Literal lbl = new Literal();
                lbl.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(lbl);
            }

            private void lbl_DataBinding(object sender, EventArgs e)
            {
                Literal lbl = sender as Literal;
                // The literal's NamingContainer is the row, and the row's DataItem is the bound
                // user.
                DataGridItem item = lbl.NamingContainer as DataGridItem;
                ISMTPUser user = item.DataItem as ISMTPUser;
                // Encoded because the Literal writes its text into the page as markup.
                lbl.Text = Functions.HtmlEncode(user.Username);
            }
        }

        /// <summary>
        /// Same pattern as the username column, showing the user's Name instead.
        /// </summary>
        private sealed class CTemplateFullnameColumn : ITemplate
        {
            public CTemplateFullnameColumn()
            {
            }

            public void InstantiateIn(Control container)
            {
                Literal lbl = new Literal();
                lbl.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(lbl);
            }

            private void lbl_DataBinding(object sender, EventArgs e)
            {
                Literal lbl = sender as Literal;
                DataGridItem item = lbl.NamingContainer as DataGridItem;
                ISMTPUser user = item.DataItem as ISMTPUser;
                lbl.Text = Functions.HtmlEncode(user.Name);
            }
        }

        /// <summary>
        /// Radio button per row for choosing a single user in Search mode.
        /// </summary>
        private sealed class CTemplateChooseUserRadioColumn : ITemplate
        {
            public CTemplateChooseUserRadioColumn()
            {
            }

            public void InstantiateIn(Control container)
            {
                ExRadioButton radioButton = new ExRadioButton();
                radioButton.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(radioButton);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                ExRadioButton radioButton = (ExRadioButton)sender;
                DataGridItem item = (DataGridItem)radioButton.NamingContainer;
                ISMTPUser user = item.DataItem as ISMTPUser;
                // Every row shares one group name, so the browser allows only one selection across
                // the whole grid.
                radioButton.GroupName = "rdbUniqueID";
                // This value attribute is what GetEnabledRadioButton and SetRadioButtonEnabled
                // compare against.
                radioButton.InputAttributes["value"] = ((IPluginUser)user).UniqueID.ToString();
            }
        }

        /// <summary>
        /// Writes a raw HTML checkbox instead of a server control. Every row uses the name
        /// chkUniqueMailboxID, so the browser posts the UniqueID of each ticked row under that one
        /// name.
        /// </summary>
        private sealed class CTemplateChooseUserCheckBoxColumn : ITemplate
        {
            public CTemplateChooseUserCheckBoxColumn()
            {
            }

            public void InstantiateIn(Control container)
            {
                LiteralControl literal = new LiteralControl();
                literal.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(literal);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl literal = (LiteralControl)sender;
                DataGridItem item = (DataGridItem)literal.NamingContainer;
                ISMTPUser user = item.DataItem as ISMTPUser;
                literal.Text = "<input type=\"checkbox\" value=\"" + ((IPluginUser)user).UniqueID + "\" name=\"chkUniqueMailboxID\"/>";
            }
        }

        /// <summary>
        /// Lists a user's addresses, folding them into a click-to-expand pair of blocks when there
        /// are several.
        /// </summary>
        private sealed class CTemplateMailboxAddresses : CDataGridTemplate
        {
            public CTemplateMailboxAddresses()
            {
            }

            public override void InstantiateIn(Control container)
            {
                Literal literal = new Literal();
                literal.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(literal);
            }

            private void OnDataBinding(object sender, EventArgs e)
            {
                Literal literal = sender as Literal;
                DataGridItem item = literal.NamingContainer as DataGridItem;
                ISMTPUser user = item.DataItem as ISMTPUser;
                string uniqueID = ((IPluginUser)user).UniqueID.ToString();

                // The primary address comes first, only when it is non-empty, followed by every
                // secondary address. SecondarySMTPAddresses must not be null.
                List<string> addresses = new List<string>();
                if (!string.IsNullOrEmpty(user.PrimarySMTPAddress))
                {
                    addresses.Add(user.PrimarySMTPAddress);
                }
                if (user.SecondarySMTPAddresses.Length != 0)
                {
                    foreach (string address in user.SecondarySMTPAddresses)
                    {
                        addresses.Add(address);
                    }
                }

                // Joins the encoded addresses with a <br/> between each pair and none before the
                // first.
                StringBuilder builder = new StringBuilder(512);
                foreach (string address in addresses)
                {
                    if (builder.Length != 0)
                    {
                        builder.Append("<br/>");
                    }
                    builder.Append(Functions.HtmlEncode(address));
                }

                string allAddresses = builder.ToString();
                int firstBreak = allAddresses.IndexOf("<br/>");
                if (allAddresses.Length < 20 || firstBreak == -1)
                {
                    literal.Text = allAddresses;
                    return;
                }

                string collapsedText = allAddresses.Substring(0, firstBreak) + " [...]";
                // Emits two divs, the collapsed one visible and the expanded one hidden. Clicking
                // either calls SfCJS.CollapseExpandItems with both ids. The ids end in the user's
                // UniqueID so each row's pair is distinct. In the expanded view every break is
                // followed by an indent image.
                literal.Text = string.Format(
                    "<div id=\"{0}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: block; visibility: visible; cursor: hand;\"><img src=\"images/toggleOut.gif\" style=\"border-width:0px;\"/>&nbsp;{2}</div><div id=\"{1}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: none; visibility: hidden; cursor: hand;\"><img src=\"images/toggleIn.gif\" style=\"border-width:0px;\"/>&nbsp;{3}</div>",
                    "routeDomainCollapsed" + uniqueID,
                    "routeDomainExpanded" + uniqueID,
                    collapsedText,
                    allAddresses.Replace("<br/>", "<br/><img src=\"/images/tdot.gif\" width=\"9\"/>&nbsp;"));
            }
        }

        /// <summary>
        /// Shows an icon for the user's type. Group and DistributionGroup share one icon, and any
        /// other type leaves the cell empty.
        /// </summary>
        protected sealed class CTemplateUserTypeColumn : CDataGridTemplate
        {
            public CTemplateUserTypeColumn()
            {
            }

            public override void InstantiateIn(Control container)
            {
                LiteralControl literal = new LiteralControl();
                literal.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(literal);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl literal = (LiteralControl)sender;
                DataGridItem item = (DataGridItem)literal.NamingContainer;
                ISMTPUser user = item.DataItem as ISMTPUser;
                string imageUrl = string.Empty;
                switch (user.UserType)
                {
                    case UserTypeEnum.User:
                        imageUrl = Configuration.WebResourcesPath + "web/images/user_16x16.png";
                        break;
                    case UserTypeEnum.Contact:
                        imageUrl = Configuration.WebResourcesPath + "web/images/user_contact_16x16.png";
                        break;
                    case UserTypeEnum.Deleted:
                        imageUrl = Configuration.WebResourcesPath + "web/images/user_delete_16x16.png";
                        break;
                    case UserTypeEnum.Group:
                        imageUrl = Configuration.WebResourcesPath + "web/images/users_16x16.png";
                        break;
                    case UserTypeEnum.PublicFolder:
                        imageUrl = Configuration.WebResourcesPath + "web/images/folder_16x16.png";
                        break;
                    case UserTypeEnum.DistributionGroup:
                        imageUrl = Configuration.WebResourcesPath + "web/images/users_16x16.png";
                        break;
                }
                if (imageUrl.Length != 0)
                {
                    literal.Text = "<img src=\"" + imageUrl + "\" style=\"border-width:0px;\" align=\"middle\" vspace=\"1\"/>";
                }
            }
        }

        /// <summary>
        /// Checkbox bound to one flag of the user's state. CreateColumns uses it for the filter and
        /// antivirus columns.
        /// </summary>
        protected sealed class CTemplateCheckUserColumn : CDataGridTemplate
        {
            private string _ctrlName = string.Empty;
            private UserStateEnum _userState;

            /// <summary>
            /// Defaults to an editable column.
            /// </summary>
            public CTemplateCheckUserColumn(string ctrlName, UserStateEnum userState)
                : this(ctrlName, userState, true)
            {
            }

            public CTemplateCheckUserColumn(string ctrlName, UserStateEnum userState, bool enabled)
            {
                _ctrlName = ctrlName;
                _userState = userState;
                // CurrentColumnState comes from CDataGridTemplate and is checked again for each
                // row at data binding.
                CurrentColumnState = enabled ? ColumnState.Enabled : ColumnState.Disabled;
            }

            public override void InstantiateIn(Control container)
            {
                CheckBox checkBox = new CheckBox();
                checkBox.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(checkBox);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                CheckBox checkBox = sender as CheckBox;
                DataGridItem item = (DataGridItem)checkBox.NamingContainer;
                ISMTPUser user = item.DataItem as ISMTPUser;
                UserStateEnum userState = user.UserState;
                // Editable only when the column is Enabled and, in a hosted solution, the user's
                // UsergroupID converts to a non-empty Guid. That conversion must yield a valid
                // Guid string or the Guid constructor throws.
                checkBox.Enabled = CurrentColumnState == ColumnState.Enabled
                    && (!SMTPSecurityManager.IsHostedSolution || new Guid(Convert.ToString(user.UsergroupID)) != Guid.Empty);
                // Flag test: the box is checked only when every bit of _userState is set in the
                // user's state.
                checkBox.Checked = (userState & _userState) == _userState;
                // The UniqueID stored in value is what CheckboxEnabled collects and
                // SetCheckboxEnabled matches against.
                checkBox.InputAttributes.Add("value", ((IPluginUser)user).UniqueID.ToString());
            }
        }

        /// <summary>
        /// Image button per row. Its text and click handler come from the grid when the column is
        /// built.
        /// </summary>
        private sealed class CTemplateConfigureMailbox : CDataGridTemplate
        {
            private string _txt = string.Empty;
            private EventHandler _evtHandler;

            public CTemplateConfigureMailbox(string txt, EventHandler evtHandler)
            {
                _txt = txt;
                _evtHandler = evtHandler;
            }

            public override void InstantiateIn(Control container)
            {
                ExImageButton btn = new ExImageButton();
                btn.Text = _txt;
                // The handler is attached when the control is created, before data binding, so it
                // is in place for every row's button.
                btn.Click += _evtHandler;
                btn.DataBinding += new EventHandler(btn_DataBinding);
                container.Controls.Add(btn);
            }

            private void btn_DataBinding(object sender, EventArgs e)
            {
                ExImageButton btn = sender as ExImageButton;
                DataGridItem item = (DataGridItem)btn.NamingContainer;
                ISMTPUser user = (ISMTPUser)item.DataItem;
                // CommandArgument is set at binding time, once the row's user is known. The cast
                // is direct, so a DataItem that is not an ISMTPUser throws here.
                btn.CommandArgument = ((IPluginUser)user).UniqueID.ToString();
            }
        }

        /// <summary>
        /// Based on byte so that the value matches the byte the DataGridType setter stores in
        /// ViewState.
        /// </summary>
        public enum DataGridTypeEnum : byte
        {
            /// <summary>
            /// Full and Search select their own column arrays; the constructor treats any other
            /// value as MultipleSelect.
            /// </summary>
            Full = 0,
            Search = 1,
            MultipleSelect = 2,

            // The names the site's grids give the modes: the mailboxes page's grid, the choice of one mailbox (a
            // radio button each), and the choice of several to change their policy or to merge them.
            SMTPMailboxes = Full,
            ChoosePermission = Search,
            ChooseUsersToChangePolicy = MultipleSelect,
            ChooseUserMultipleToMerge = MultipleSelect
        }
    }
}
