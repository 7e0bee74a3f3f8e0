/*
 * Renders a grid of notification recipients, one row per NotificationEntry, and reads the edited
 * settings back after postback. CreateColumns builds the columns in a fixed order, skips any whose
 * entry in _columnStates is Hidden, and records each kept column's position in a private field.
 * The nested templates bind each row's controls from its NotificationEntry: the e-mail text, one
 * checkbox per notification type flag, a usergroup drop-down, and a delete button whose click is
 * forwarded through OnDeleteNotificationAddress. GetNotificationSettings uses the positions
 * recorded by CreateColumns to read those controls back into a dictionary keyed by each row's
 * unique ID, so it depends on CreateColumns having run first.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using SortableColumn = PellaLor.Common.Web.Controls.Data.SortableColumn;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	public sealed class DataGridNotification : ExDataGrid, IEnterpriseTextSection, ITextSection
	{
	    /// <summary>
	    /// Section name passed to TextResource.GetText for the localized header text. TEXT holds
	    /// the fallback strings, indexed by the TextID constants, so TextIDEmailAddress 0 picks
	    /// "E-mail address".
	    /// </summary>
	    private const string TEXT_SECTION = "EnterpriseDataGridNotification";

	    private const int TextIDEmailAddress = 0;

		private static readonly string[] TEXT = new [] { "E-mail address" };

		/// <summary>
		/// Public delegate field raised by OnDeleteNotificationAddressClick with the clicked
		/// ExImageButton as sender. That button's CommandArgument carries the row's UniqueID, as
		/// set in DeleteButtonTemplate.
		/// </summary>
		public EventHandler OnDeleteNotificationAddress;

		/// <summary>
		/// Builds one entry per grid row. The key is the Guid parsed from the unique-ID cell. The
		/// value is an eight-element array whose positions match the public ColumnID constants:
		/// slots 0-5 and 7 are TriState and slot 6 is a Guid. A Hidden column, or a cell whose
		/// first control is not of the expected type, yields NotSet or Guid.Empty instead of a
		/// value.
		/// </summary>
		public Dictionary<Guid, object[]> GetNotificationSettings()
		{
            Dictionary<Guid, object[]> dict = new Dictionary<Guid, object[]>();

		    foreach (DataGridItem dgi in Items)
		    {
		        // Rows are read only when the unique-ID position is not Int32.MinValue; otherwise
		        // the loop adds nothing and the dictionary is returned empty.
		        if (_columnIDUniqueID != Int32.MinValue)
		        {
                    List<object> lst = new List<object>();

		            // Cell indexes are one past the recorded Columns position. For example, if the
		            // unique-ID column was recorded at position 0, its text is read from cell 1.
		            TableCell tc = dgi.Cells[_columnIDUniqueID + 1];

		            if (tc != null)
		            {
		                CheckBox cb = null;

                        // Each checkbox block below maps Checked to True or False, and a missing
                        // checkbox or hidden column to NotSet. Every row therefore gets exactly
                        // one value per slot, and the array length stays eight in every case.
                        if (ColumnStates[_columnIDDailyStatistics] != ColumnState.Hidden)
                        {
                            cb = dgi.Cells[_columnIDDailyStatistics + 1].Controls[0] as CheckBox;

                            if (cb != null)
                                lst.Add(cb.Checked ? TriState.True : TriState.False);
                            else
                                lst.Add(TriState.NotSet);
                        }
                        else
                            lst.Add(TriState.NotSet);

                        if (ColumnStates[_columnIDWeeklyStatistics] != ColumnState.Hidden)
                        {
                            cb = dgi.Cells[_columnIDWeeklyStatistics + 1].Controls[0] as CheckBox;

                            if (cb != null)
                                lst.Add(cb.Checked ? TriState.True : TriState.False);
                            else
                                lst.Add(TriState.NotSet);
                        }
                        else
                            lst.Add(TriState.NotSet);

                        if (ColumnStates[_columnIDMonthlyStatistics] != ColumnState.Hidden)
                        {
                            cb = dgi.Cells[_columnIDMonthlyStatistics + 1].Controls[0] as CheckBox;

                            if (cb != null)
                                lst.Add(cb.Checked ? TriState.True : TriState.False);
                            else
                                lst.Add(TriState.NotSet);
                        }
                        else
                            lst.Add(TriState.NotSet);

                        if (ColumnStates[_columnIDUpdateAvailable] != ColumnState.Hidden)
                        {
                            cb = dgi.Cells[_columnIDUpdateAvailable + 1].Controls[0] as CheckBox;

                            if (cb != null)
                                lst.Add(cb.Checked ? TriState.True : TriState.False);
                            else
                                lst.Add(TriState.NotSet);
                        }
                        else
                            lst.Add(TriState.NotSet);

		                if (ColumnStates[_columnIDImportantInformation] != ColumnState.Hidden)
		                {
		                    cb = dgi.Cells[_columnIDImportantInformation + 1].Controls[0] as CheckBox;

		                    if (cb != null)
		                        lst.Add(cb.Checked ? TriState.True : TriState.False);
		                    else
		                        lst.Add(TriState.NotSet);
		                }
		                else
		                    lst.Add(TriState.NotSet);

		                if (ColumnStates[_columnIDLatestNews] != ColumnState.Hidden)
		                {
		                    cb = dgi.Cells[_columnIDLatestNews + 1].Controls[0] as CheckBox;

		                    if (cb != null)
		                        lst.Add(cb.Checked ? TriState.True : TriState.False);
		                    else
		                        lst.Add(TriState.NotSet);
		                }
		                else
		                    lst.Add(TriState.NotSet);

                        // Slot 6 holds the selected usergroup, parsed from the drop-down value
                        // that CTemplateUsergroupSelector writes. new Guid throws FormatException
                        // if that value is not in Guid form.
                        DropDownList ddl = null;
		                if (ColumnStates[_columnIDUsergroupID] != ColumnState.Hidden)
		                {
		                    ddl = dgi.Cells[_columnIDUsergroupID + 1].Controls[0] as DropDownList;

		                    if (ddl != null)
		                        lst.Add(new Guid(ddl.SelectedValue));
		                    else
		                        lst.Add(Guid.Empty);
		                }
		                else
		                    lst.Add(Guid.Empty);

                        // The quarantined count goes last (slot 7), matching
                        // ColumnIDQuarantinedEmailCount, even though its grid column is created
                        // before the usergroup column.
                        if (ColumnStates[_columnIDQuarantinedEmailCount] != ColumnState.Hidden)
                        {
                            cb = dgi.Cells[_columnIDQuarantinedEmailCount + 1].Controls[0] as CheckBox;

                            if (cb != null)
                                lst.Add(cb.Checked ? TriState.True : TriState.False);
                            else
                                lst.Add(TriState.NotSet);
                        }
                        else
                            lst.Add(TriState.NotSet);

		                // new Guid throws if the cell text is not a Guid, and Dictionary.Add
		                // throws ArgumentException if two rows carry the same unique ID.
		                dict.Add(new Guid(tc.Text), lst.ToArray());
		            }
		        }
		    }


            return dict;
		}

		/// <summary>
		/// Item template for the e-mail column. It creates a Literal whose text is filled in at
		/// data-binding time.
		/// </summary>
		private sealed class CTemplateEmailAddress : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				Literal lit = new Literal
				              	{
				              		ID = "litEmail"
				              	};

				lit.DataBinding += lit_DataBinding;

				container.Controls.Add(lit);
			}

		    /// <summary>
		    /// The row's DataItem is only available during data binding, so the text is set here.
		    /// It is HTML-encoded because a Literal writes its Text into the page as-is.
		    /// </summary>
		    private static void lit_DataBinding(object sender, EventArgs e)
		    {
                Literal lit = sender as Literal;
                // A control created inside a DataGrid cell has the row's DataGridItem as its
                // NamingContainer, and that item's DataItem is the bound NotificationEntry.
                DataGridItem dgi = lit.NamingContainer as DataGridItem;
                NotificationEntry ne = dgi.DataItem as NotificationEntry;

		        lit.Text = System.Web.HttpUtility.HtmlEncode(ne.EmailAddress);
		    }
		}

		/// <summary>
		/// One instance exists per notification-type column, and _type is the flag that column
		/// shows. _enabled is copied from AdministrationState when CreateColumns runs, so a later
		/// change to AdministrationState only reaches these checkboxes after the columns are
		/// rebuilt.
		/// </summary>
		private sealed class CheckBoxTemplate : ITemplate
		{
		    private readonly NotificationTypeEnum _type;
		    private readonly bool _enabled;

		    public CheckBoxTemplate(NotificationTypeEnum type, bool enabled)
            {
                _type = type;
		        _enabled = enabled;
            }

			public void InstantiateIn(Control container)
			{
                CheckBox cb = new CheckBox();

                cb.DataBinding += checkbox_DataBinding;
                
                container.Controls.Add(cb);
            }

            private void checkbox_DataBinding(object sender, EventArgs e)
            {
                CheckBox cb = sender as CheckBox;
                DataGridItem dgi = cb.NamingContainer as DataGridItem;
                NotificationEntry ne = dgi.DataItem as NotificationEntry;
                // A box is checked only when every bit of _type is set in the entry's Type flags.
                // For an entry whose Type combines DailyStatistics and LatestNews, the daily and
                // latest-news boxes are checked and the rest are not.
                cb.Checked = (ne.Type & _type) == _type;
                cb.Enabled = _enabled;
            }
		}

        /// <summary>
        /// Unlike CheckBoxTemplate, this template keeps a reference to the grid and reads
        /// AdministrationState at each data binding. The button therefore follows the grid's state
        /// at bind time, not at column creation.
        /// </summary>
        private sealed class DeleteButtonTemplate : ExDataGrid.CDataGridTemplate
		{
		    private readonly DataGridNotification _parent;
		    private readonly string _text;
			private readonly EventHandler _evtHandler;

            public DeleteButtonTemplate(DataGridNotification parent, string text, EventHandler evtHandler)
			{
				_text = text;
				_evtHandler = evtHandler;
				_parent = parent;
			}

			public override void InstantiateIn(Control container)
			{
				ExImageButton btn = new ExImageButton
				                    	{
				                    		Text = _text
				                    	};

				btn.DataBinding += btn_DataBinding;

				// The handler is attached on each instantiation. If it is null, the button still
				// renders, but its click reaches no handler.
				if (_evtHandler != null)
				{
					btn.Click += _evtHandler;
				}

				container.Controls.Add(btn);
			}

		    private void btn_DataBinding(object sender, EventArgs e)
		    {
                ExImageButton btn = sender as ExImageButton;
                DataGridItem dgi = btn.NamingContainer as DataGridItem;
                NotificationEntry ne = dgi.DataItem as NotificationEntry;

		        // CommandArgument carries the entry's UniqueID so the delete handler can tell
		        // which row's button was clicked.
		        btn.CommandArgument = ne.UniqueID.ToString();
		        btn.Enabled = _parent.AdministrationState;
		    }
		}

		/// <summary>
		/// Drop-down template listing usergroups. Because the parameterless constructor is private,
		/// the template can only be built with a parent grid.
		/// </summary>
		private sealed class CTemplateUsergroupSelector : ExDataGrid.CDataGridTemplate
		{
			private CTemplateUsergroupSelector()
			{
			}

			public CTemplateUsergroupSelector(ExDataGrid parentDataGrid)
				: base(parentDataGrid)
			{
			}

			public override void InstantiateIn(Control container)
			{
				DropDownList ddl = new DropDownList();

				ddl.DataBinding += ddlUsergroups_DataBinding;

				container.Controls.Add(ddl);
			}

		    private static void ddlUsergroups_DataBinding(object sender, EventArgs e)
		    {
                DropDownList ddl = sender as DropDownList;
                DataGridItem dgi = ddl.NamingContainer as DataGridItem;
                NotificationEntry ne = dgi.DataItem as NotificationEntry;

                // Every cached usergroup becomes an item whose value is its ID string, and the
                // item equal to the entry's UsergroupID is preselected. If none matches, no item
                // is marked Selected here.
                foreach (IUsergroup usergroup in EnterpriseCacheManager.GetUsergroups(true))
                {
                    ListItem li = new ListItem(usergroup.Name, usergroup.UsergroupID.ToString());

                    if (ne.UsergroupID.Equals(usergroup.UsergroupID))
                    {
                        li.Selected = true;
                    }

                    ddl.Items.Add(li);
                }
		    }
		}

        #region Data Grid Section Indexes
        /// <summary>
        /// These constants are slot positions in each object[] that GetNotificationSettings
        /// returns, not grid column positions.
        /// </summary>
        public const int ColumnIDDailyStatistics = 0;
        public const int ColumnIDWeeklyStatistics = 1;
        public const int ColumnIDMonthlyStatistics = 2;
        public const int ColumnIDUpdateAvailable = 3;
        public const int ColumnIDImportantInformation = 4;
        public const int ColumnIDLatestNews = 5;
        public const int ColumnIDUsergroupID = 6;
        public const int ColumnIDQuarantinedEmailCount = 7;
        #endregion

        /// <summary>
        /// Positions in Columns recorded by CreateColumns for each kept column;
        /// GetNotificationSettings adds one to each to get the cell index. A column skipped as
        /// Hidden leaves its field unchanged.
        /// </summary>
        private int _columnIDUniqueID;
        private int _columnIDDailyStatistics;
        private int _columnIDWeeklyStatistics;
        private int _columnIDMonthlyStatistics;
        private int _columnIDUpdateAvailable;
        private int _columnIDImportantInformation;
        private int _columnIDLatestNews;
        private int _columnIDUsergroupID;
        private int _columnIDQuarantinedEmailCount;

		/// <summary>
		/// The _columnStates indexes run in this order: 0 unique ID, 1 e-mail, 2 daily, 3 weekly, 4
		/// monthly, 5 update available, 6 important information, 7 latest news, 8 quarantined
		/// count, 9 usergroup, 10 delete. index advances for every state, so hiding one column does
		/// not shift the states read for the others, but it does lower the Columns positions
		/// recorded after it.
		/// </summary>
		public override void CreateColumns()
		{
			InitializeColumns();

			int index = 0;

		    if (_columnStates[index++] != ColumnState.Hidden)
		    {
                // Count is taken before Add, so it equals the new column's index in Columns.
                _columnIDUniqueID = Columns.Count;

                // Bound to the "uniqueID" field and not displayed. GetNotificationSettings reads
                // each row's dictionary key from this column's cell.
                BoundColumn bcol = new BoundColumn
           		{
           			Visible = false,
           			DataField = "uniqueID",
           			HeaderText = "UniqueID"
           		};

                Columns.Add(bcol);
		    }

			if (_columnStates[index++] != ColumnState.Hidden)
			{
				// The column sorts on "EmailAddress" and is the default sort column, with TEXT[0]
				// as fallback header text. No position is recorded, because
				// GetNotificationSettings does not read this column back.
				SortableColumn col = SortableColumn.CreateTextColumn(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDEmailAddress, TEXT[0]), "EmailAddress", OnSortColumnImageClick, SortableColumnsDictionary, LanguageID);
				col.DefaultSortColumn = true;
				col.HeaderStyle.Wrap = false;
				col.ItemTemplate = new CTemplateEmailAddress();
				Columns.Add(col);
			}

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDDailyStatistics = Columns.Count;

                TemplateColumn col = new TemplateColumn();
				col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("calendar_day_16x16.png"),
                                                                                 	ASPNetHelper.GetSolutionWebImage("column_chart_16x16.png")
                                                                                 }, 2, ClientID + "_columnDailyStatistics");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                // AdministrationState is read now and stored in the template, which decides
                // whether the row checkboxes can be edited.
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.DailyStatistics, AdministrationState);

                Columns.Add(col);
            }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDWeeklyStatistics = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("calendar_week_16x16.png"),
                                                                                 	ASPNetHelper.GetSolutionWebImage("column_chart_16x16.png")
                                                                                 }, 2, ClientID + "_columnWeeklyStatistics");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.WeeklyStatistics, AdministrationState);

                Columns.Add(col);
            }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDMonthlyStatistics = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("calendar_month_16x16.png"),
                                                                                 	ASPNetHelper.GetSolutionWebImage("column_chart_16x16.png")
                                                                                 }, 2, ClientID + "_columnMonthlyStatistics");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.MonthlyStatistics, AdministrationState);

                Columns.Add(col);
            }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDUpdateAvailable = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("disk_blue_warning_16x16.png")
                                                                                 }, 0, ClientID + "_columnUpdateAvailable");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.UpdateAvailable, AdministrationState);
                
                Columns.Add(col);
            }

		    if (_columnStates[index++] != ColumnState.Hidden)
		    {
                _columnIDImportantInformation = Columns.Count;

                TemplateColumn col = new TemplateColumn();
		        col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
		                                                              	{
		                                                              		ASPNetHelper.GetSolutionWebImage("about_16x16.png")
		                                                              	}, 0, ClientID + "_columnImportantInfo");
		        col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
		        col.HeaderStyle.Wrap = false;
		        col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
		        col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.ImportantInformation, AdministrationState);

		        Columns.Add(col);
		    }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDLatestNews = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("rss.png")
                                                                                 }, 0, ClientID + "_columnLatestNews");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.LatestNews, AdministrationState);

                Columns.Add(col);
            }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                // This column is created before the usergroup column, so when both are shown the
                // quarantined count has the lower Columns position.
                _columnIDQuarantinedEmailCount = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("calendar_week_16x16.png"),
                                                                                 	ASPNetHelper.GetSolutionWebImage("document_lock_16x16.png")
                                                                                 }, 2, ClientID + "_columnQuarantinedCount");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col.ItemTemplate = new CheckBoxTemplate(NotificationTypeEnum.QuarantinedEmailCount, AdministrationState);

                Columns.Add(col);
            }

            if (_columnStates[index++] != ColumnState.Hidden)
            {
                _columnIDUsergroupID = Columns.Count;

                TemplateColumn col = new TemplateColumn();
                col.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                                 {
                                                                                 	ASPNetHelper.GetSolutionWebImage("usergroups_16x16.png")
                                                                                 }, 0, ClientID + "_columnUsergroups");
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.HeaderStyle.Wrap = false;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col.ItemStyle.VerticalAlign = VerticalAlign.Top;
                // The template gets this grid as its parent data grid.
                col.ItemTemplate = new CTemplateUsergroupSelector(this);

                Columns.Add(col);
            }

			// Delete column. Its position is not recorded because nothing reads it back, and its
			// button clicks go to OnDeleteNotificationAddressClick.
			if (_columnStates[index++] != ColumnState.Hidden)
			{
			    TemplateColumn tmCol = new TemplateColumn();
				tmCol.HeaderTemplate = new DataGridMailboxesBase.CMultipleImageHeaderTemplate(new[]
                                                                        {
                                                                         	ASPNetHelper.GetSolutionWebImage("garbage_16x16.png")
                                                                        }, 0, ClientID + "_columnDelete");
				tmCol.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                tmCol.HeaderStyle.Wrap = false;
				tmCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				tmCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
                tmCol.ItemTemplate = new DeleteButtonTemplate(this, CommonPhrases.GetText(LanguageID, CommonPhrases.Delete), OnDeleteNotificationAddressClick);

				Columns.Add(tmCol);
			}

			// Set only after every column state has been checked and the kept columns added.
			_columnsCreated = true;
		}

        /// <summary>
        /// Forwards a delete click to OnDeleteNotificationAddress only when the sender is an
        /// ExImageButton and a handler has been assigned. Otherwise the click is dropped without
        /// error.
        /// </summary>
        private void OnDeleteNotificationAddressClick(object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;

            if (btn != null)
            {
                if (OnDeleteNotificationAddress != null)
                {
                    OnDeleteNotificationAddress(sender, e);
                }
            }
        }
	}	
}
