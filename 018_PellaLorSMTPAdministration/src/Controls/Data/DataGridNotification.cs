/*
 * Shows notification e-mail addresses in an administration grid and reads the edited settings back
 * from it. CreateColumns builds the columns only while AdministrationState is set, and it records
 * where each setting column ended up in Columns. Each cell is filled by a private template: check
 * boxes decode bit flags from the row's notificationType field, a drop-down lists the cached user
 * groups, and a button raises the delete event. GetNotificationSettings later uses the recorded
 * column positions to read the check boxes and drop-downs from every grid item. It returns one
 * settings array per address, keyed by its unique ID.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.UserDirectory;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;
using NotificationType = PellaLor.SMTP.Data.NotificationTypeEnum;
using static PellaLor.Common.Plugin.v1.Notifications.NotificationList;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    public sealed class DataGridNotification : DataGrid, ISMTPTextSection
    {
        #region Constants
        private const string TEXT_SECTION = "SMTPDataGridNotification";
        private const int TextIDEmailAddress = 0;

        /// <summary>
        /// These numbers are the positions of each value inside the object[] arrays that
        /// GetNotificationSettings returns: six TriState flags in the order daily, weekly, monthly,
        /// update, important, news, followed by the user group Guid at 6.
        /// </summary>
        public const int ColumnIDDailyStatistics = 0;
        public const int ColumnIDWeeklyStatistics = 1;
        public const int ColumnIDMonthlyStatistics = 2;
        public const int ColumnIDUpdateAvailable = 3;
        public const int ColumnIDImportantInformation = 4;
        public const int ColumnIDLatestNews = 5;
        public const int ColumnIDUsergroupID = 6;
        #endregion Constants

        #region Resources
        /// <summary>
        /// The entry at TextIDEmailAddress is passed to TextResource.GetText together with
        /// TEXT_SECTION, and it becomes the e-mail column's header.
        /// </summary>
        private static readonly string[] TEXT = new string[] { "E-mail address" };
        #endregion Resources

        #region Private Members
        /// <summary>
        /// Each field holds the index in Columns at which CreateColumns added that column.
        /// GetNotificationSettings uses it both to index ColumnStates and to find the matching cell
        /// in each item.
        /// </summary>
        private int _columnIDUniqueID;
        private int _columnIDDailyStatistics;
        private int _columnIDWeeklyStatistics;
        private int _columnIDMonthlyStatistics;
        private int _columnIDUpdateAvailable;
        private int _columnIDImportantInformation;
        private int _columnIDLatestNews;
        private int _columnIDUsergroupID;
        #endregion Private Members

        #region Public Functions
        /// <summary>
        /// Returns the notification settings of all notification addresses
        /// represented by this DataGrid
        /// </summary>
        public Dictionary<Guid, object[]> GetNotificationSettings()
        {
            Dictionary<Guid, object[]> dictOut = new Dictionary<Guid, object[]>();

            List<object> arrSettings;

            // Items holds one DataGridItem per bound notification row, so each row yields one
            // dictionary entry.
            foreach (DataGridItem dgItem in this.Items)
            {
                // A row is skipped only when the unique-ID column position equals int.MinValue.
                if (_columnIDUniqueID != int.MinValue)
                {
                    arrSettings = new List<object>();

                    // Cells are read at the recorded column position plus one. For example, a
                    // column added when Columns.Count was 2 is read from Cells[3]. Every cell
                    // lookup in this method uses the same offset.
                    TableCell cellUniqueID = dgItem.Cells[_columnIDUniqueID + 1];

                    if (cellUniqueID != null)
                    {
                        CheckBox chkBool;
                        // True or False is recorded only when the column is not hidden and its
                        // first control is a CheckBox. Otherwise the slot gets TriState.Undefined,
                        // so the array always has a value at each ColumnID position.
                        if (ColumnStates[_columnIDDailyStatistics] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDDailyStatistics + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        if (ColumnStates[_columnIDWeeklyStatistics] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDWeeklyStatistics + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        if (ColumnStates[_columnIDMonthlyStatistics] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDMonthlyStatistics + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        if (ColumnStates[_columnIDUpdateAvailable] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDUpdateAvailable + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        if (ColumnStates[_columnIDImportantInformation] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDImportantInformation + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        if (ColumnStates[_columnIDLatestNews] != ColumnState.Hidden &&
                            (chkBool = dgItem.Cells[_columnIDLatestNews + 1].Controls[0] as CheckBox) != null)
                        {
                            arrSettings.Add(chkBool.Checked ? TriState.True : TriState.False);
                        }
                        else
                        {
                            arrSettings.Add(TriState.Undefined);
                        }

                        // The user group slot falls back to Guid.Empty when the column is hidden
                        // or holds no DropDownList.
                        DropDownList ddlTemp = null;
                        if (ColumnStates[_columnIDUsergroupID] != ColumnState.Hidden &&
                            (ddlTemp = dgItem.Cells[_columnIDUsergroupID + 1].Controls[0] as DropDownList) != null)
                        {
                            // Item values are Guid strings written by CTemplateUsergroupSelector.
                            // The Guid constructor throws FormatException if SelectedValue cannot
                            // be parsed, for example when the list has no items.
                            arrSettings.Add(new Guid(ddlTemp.SelectedValue));
                        }
                        else
                        {
                            arrSettings.Add(Guid.Empty);
                        }

                        // The key is parsed from the hidden unique-ID cell. Dictionary.Add throws
                        // ArgumentException if two rows carry the same ID, and the Guid
                        // constructor throws on text that is not a Guid.
                        dictOut.Add(new Guid(cellUniqueID.Text), arrSettings.ToArray());
                    }
                }
            }

            return dictOut;
        }
        #endregion Public Functions

        #region Properties
        /// <summary>
        /// Raised by OnDeleteNotificationAddressClick with the clicked button as sender. The
        /// button's CommandArgument holds the row's uniqueID.
        /// </summary>
        public EventHandler OnDeleteNotificationAddress;
        #endregion Properties

        #region DataGrid Implementation
        /// <summary>
        /// Builds columns only in administration state. Outside it no columns are added and
        /// _columnsCreated is not set here.
        /// </summary>
        public override void CreateColumns()
        {
            if (AdministrationState)
            {
                this.InitializeColumns();

                // iColCount walks _columnStates in a fixed order: unique ID, e-mail, daily,
                // weekly, monthly, update available, important information, latest news, user
                // group, delete. That is ten entries. Each test increments it even when the column
                // is skipped, so the state list must keep this order.
                int iColCount = 0;

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    // Columns.Count is taken before Add, so it is the index the new column will
                    // occupy.
                    _columnIDUniqueID = this.Columns.Count;
                    BoundColumn colTemp = new BoundColumn();
                    colTemp.Visible = false;
                    colTemp.DataField = "uniqueID";
                    colTemp.HeaderText = "UniqueID";
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    // The e-mail column is sortable on the emailAddress field and is the default
                    // sort column. Its cells show the address through CTemplateEmailAddress.
                    SortableColumn colTemp = new SortableColumn(
                        TextResource.GetText(LanguageID, TEXT_SECTION, TextIDEmailAddress, TEXT[TextIDEmailAddress]),
                        "emailAddress", OnSortColumnImageClick, SortableColumnsDictionary, LanguageID);
                    colTemp.DefaultSortColumn = true;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemTemplate = new CTemplateEmailAddress();
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDDailyStatistics = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    // The header shows two icons separated by a 2-pixel spacer inside a span whose
                    // id is derived from ClientID.
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/calendar_day_16x16.gif", "images/column_chart_16x16.gif" }, 2, ClientID + "_columnDailyStatistics");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    // Each check box column gets the same notificationType field but a different
                    // flag value. The check box is ticked when that bit is set.
                    // AdministrationState decides whether the check box is enabled.
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.DailyStatistics, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }
                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDWeeklyStatistics = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/calendar_week_16x16.gif", "images/column_chart_16x16.gif" }, 2, ClientID + "_columnWeeklyStatistics");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.WeeklyStatistics, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }
                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDMonthlyStatistics = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/calendar_month_16x16.gif", "images/column_chart_16x16.gif" }, 2, ClientID + "_columnMonthlyStatistics");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.MonthlyStatistics, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDUpdateAvailable = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    // Single-icon headers pass a spacing of 0, so no spacer image is emitted.
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/disk_blue_warning_16x16.gif" }, 0, ClientID + "_columnUpdateAvailable");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.UpdateAvailable, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDImportantInformation = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/about_16x16.gif" }, 0, ClientID + "_columnImportantInfo");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.ImportantInformation, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDLatestNews = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/rss.gif" }, 0, ClientID + "_columnLatestNews");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    colTemp.ItemTemplate = new CheckBoxTemplate("notificationType", (int)NotificationType.LatestNews, this.AdministrationState);
                    this.Columns.Add(colTemp);
                }

                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    _columnIDUsergroupID = this.Columns.Count;
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/usergroups_16x16.gif" }, 0, ClientID + "_columnUsergroups");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    // The selector receives this grid as its parent DataGrid through the
                    // CDataGridTemplate base constructor.
                    colTemp.ItemTemplate = new CTemplateUsergroupSelector(this);
                    this.Columns.Add(colTemp);
                }

                // The delete column's position is not recorded because GetNotificationSettings
                // never reads it.
                if (_columnStates[iColCount++] != ColumnState.Hidden)
                {
                    TemplateColumn colTemp = new TemplateColumn();
                    colTemp.HeaderTemplate = new CMultipleImageHeaderTemplate(
                        new string[] { "images/garbage_16x16.png" }, 0, ClientID + "_columnDelete");
                    colTemp.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.HeaderStyle.Wrap = false;
                    colTemp.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                    colTemp.ItemStyle.VerticalAlign = VerticalAlign.Top;
                    // The button caption comes from CommonPhrases for the current language. Clicks
                    // go to OnDeleteNotificationAddressClick, which forwards them to
                    // OnDeleteNotificationAddress.
                    colTemp.ItemTemplate = new DeleteButtonTemplate(
                        this, CommonPhrases.GetText(LanguageID, 2),
                        OnDeleteNotificationAddressClick);
                    this.Columns.Add(colTemp);
                }

                _columnsCreated = true;
            }
        }

        /// <summary>
        /// Forwards the click only when the sender is an ExImageButton and a handler is assigned.
        /// The original sender and arguments are passed on unchanged.
        /// </summary>
        private void OnDeleteNotificationAddressClick(object sender, EventArgs e)
        {
            ExImageButton exBtnTemp = sender as ExImageButton;

            if (exBtnTemp != null)
            {
                if (this.OnDeleteNotificationAddress != null)
                {
                    this.OnDeleteNotificationAddress(sender, e);
                }
            }
        }
        #endregion DataGrid Implementation

        #region Private TemplateClasses
        #region CMultipleImageHeaderTemplate
        /// <summary>
        /// Renders one or more header images as a single LiteralControl, optionally wrapped in a
        /// span with a given id.
        /// </summary>
        private sealed class CMultipleImageHeaderTemplate : ITemplate
        {
            private string[] _arrImgSrc;
            private int _spacing;
            private string _id;

            public CMultipleImageHeaderTemplate(string[] arrImgSrc, int spacing, string id)
            {
                _arrImgSrc = arrImgSrc;
                _spacing = spacing;
                _id = id;
            }

            /// <summary>
            /// Builds the markup as one string. For example, two sources with spacing 2 and id "x"
            /// give a span containing the first image, a tdot.gif spacer 2 pixels wide, then the
            /// second image.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                // With a null id no opening span is written, and the closing tag below is skipped
                // to match.
                LiteralControl literalImage = new LiteralControl(_id == null ? "" : "<span id=\"" + _id + "\">");
                for (int i = 0, iC = _arrImgSrc.Length; i != iC; ++i)
                {
                    // The spacer goes only between images, never before the first, and only when
                    // spacing is non-zero.
                    if (i != 0 && _spacing != 0)
                    {
                        literalImage.Text += "<img src=\"/images/tdot.gif\" width=\"" + _spacing + "\"/>";
                    }
                    literalImage.Text += "<img src=\"" + _arrImgSrc[i] + "\" class=\"pngFix\"/>";
                }

                if (_id != null)
                {
                    literalImage.Text += "</span>";
                }

                container.Controls.Add(literalImage);
            }
        }
        #endregion CMultipleImageHeaderTemplate

        #region CheckBoxTemplate
        /// <summary>
        /// Renders a check box whose state is one bit of an integer field on the bound
        /// NotificationRow.
        /// </summary>
        private sealed class CheckBoxTemplate : ITemplate
        {
            String _fieldName;
            int _value;
            bool _enabled;
            public CheckBoxTemplate(String fieldName, int value, bool enabled)
            {
                _fieldName = fieldName;
                _value = value;
                _enabled = enabled;
            }

            public void InstantiateIn(Control container)
            {
                CheckBox chkTemp = new CheckBox();

                // The checked state is set during data binding, not here, because the row is only
                // available once the item is bound.
                chkTemp.DataBinding += new EventHandler(checkbox_DataBinding);

                container.Controls.Add(chkTemp);
            }

            /// <summary>
            /// Runs when the grid item is data-bound. The NamingContainer is the DataGridItem, and
            /// its DataItem must be a NotificationRow or the cast throws.
            /// </summary>
            private void checkbox_DataBinding(object sender, EventArgs e)
            {
                CheckBox chkTemp = sender as CheckBox;
                DataGridItem dataGridItem = (DataGridItem)chkTemp.NamingContainer;
                NotificationRow row = (NotificationRow)dataGridItem.DataItem;

                // The field value is converted to int so it can be masked. A value that cannot be
                // converted makes Convert.ToInt32 throw.
                int iValue = Convert.ToInt32(row[_fieldName]);
                // Checked only when every bit of _value is set. For example, field 5 with flag 4
                // gives (5 & 4) == 4, so it is checked; with flag 2, (5 & 2) is 0, so it is
                // unchecked. A flag of 0 is always checked.
                chkTemp.Checked = (iValue & _value) == _value;
                chkTemp.Enabled = _enabled;
            }
        }
        #endregion CheckBoxTemplate

        #region DeleteButtonTemplate
        /// <summary>
        /// Creates the per-row delete button, wiring the grid's click handler and tagging the
        /// button with the row's unique ID.
        /// </summary>
        private sealed class DeleteButtonTemplate : CDataGridTemplate
        {
            string _text;
            EventHandler _evtHandler;
            DataGridNotification _parent;

            public DeleteButtonTemplate(DataGridNotification parent, String text, EventHandler evtHandler)
            {
                _text = text;
                _evtHandler = evtHandler;
                _parent = parent;
            }

            public override void InstantiateIn(Control container)
            {
                ExImageButton btn = new ExImageButton();
                btn.Text = _text;

                btn.DataBinding += new EventHandler(btn_DataBinding);

                if (_evtHandler != null)
                {
                    // The handler is attached at instantiation, so it is in place for every button
                    // this template creates.
                    btn.Click += new EventHandler(_evtHandler);
                }

                container.Controls.Add(btn);
            }

            /// <summary>
            /// The button is tagged with the row's uniqueID so the delete handler can tell which
            /// address was clicked.
            /// </summary>
            private void btn_DataBinding(object sender, EventArgs e)
            {
                ExImageButton btn = sender as ExImageButton;
                DataGridItem dataGridItem = (DataGridItem)btn.NamingContainer;
                NotificationRow row = (NotificationRow)dataGridItem.DataItem;
                btn.CommandArgument = row.uniqueID.ToString();

                // The button is enabled according to the parent grid's administration state at
                // bind time.
                btn.Enabled = _parent.AdministrationState;
            }
        }
        #endregion DeleteButtonTemplate

        #region CTemplateUsergroupSelector
        /// <summary>
        /// Fills a drop-down with the cached user groups and preselects the row's group.
        /// </summary>
        private sealed class CTemplateUsergroupSelector : CDataGridTemplate
        {
            // Private constructor to make it not possible to use default constructor
            private CTemplateUsergroupSelector() { }

            public CTemplateUsergroupSelector(DataGrid parentDataGrid) :
                             base(parentDataGrid) { }

            /// <summary>
            /// The list is empty until data binding fills it for the bound row.
            /// </summary>
            public override void InstantiateIn(Control container)
            {
                DropDownList ddlUsergroups = new DropDownList();
                ddlUsergroups.DataBinding += new EventHandler(ddlUsergroups_DataBinding);

                container.Controls.Add(ddlUsergroups);
            }

            /// <summary>
            /// Each user group becomes an item whose value is its UsergroupID as a string.
            /// GetNotificationSettings parses that value back into a Guid.
            /// </summary>
            private void ddlUsergroups_DataBinding(object sender, EventArgs e)
            {
                DropDownList ddlUsergroups = (DropDownList)sender;
                DataGridItem item = (DataGridItem)ddlUsergroups.NamingContainer;
                NotificationRow row = (NotificationRow)item.DataItem;

                // The list is rebuilt from CacheManager every time an item binds, so each row gets
                // its own copy.
                foreach (IUsergroup usergroup in CacheManager.GetUsergroups(true))
                {
                    ListItem ddlItemTemp = new ListItem(usergroup.Name, usergroup.UsergroupID.ToString());

                    // The usergroupID field is unboxed as a Guid, so a value of any other type
                    // throws. If no group matches, no item is marked and the drop-down's default
                    // selection applies.
                    if ((Guid)row["usergroupID"] == usergroup.UsergroupID)
                    {
                        ddlItemTemp.Selected = true;
                    }

                    ddlUsergroups.Items.Add(ddlItemTemp);
                }
            }
        }
        #endregion CTemplateUsergroupSelector

        /// <summary>
        /// Shows the row's e-mail address as text in the sortable address column.
        /// </summary>
        private sealed class CTemplateEmailAddress : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Literal chkTemp = new Literal();
                chkTemp.ID = "litEmail";
                // Encode mode HTML-encodes the address when it is rendered, so markup characters
                // in it appear as text.
                chkTemp.Mode = LiteralMode.Encode;
                chkTemp.DataBinding += new EventHandler(lit_DataBinding);

                container.Controls.Add(chkTemp);
            }

            /// <summary>
            /// Copies emailAddress from the bound NotificationRow into the literal when the item is
            /// data-bound.
            /// </summary>
            private void lit_DataBinding(object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                DataGridItem dataGridItem = (DataGridItem)lit.NamingContainer;
                NotificationRow row = (NotificationRow)dataGridItem.DataItem;

                lit.Text = row.emailAddress;
            }
        }
        #endregion Private TemplateClasses
    }
}
