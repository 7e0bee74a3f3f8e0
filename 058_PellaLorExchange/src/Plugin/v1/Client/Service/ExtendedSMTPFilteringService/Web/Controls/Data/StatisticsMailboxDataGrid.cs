/*
 * Builds the columns of the administration site's statistics data grid in one of two layouts: one
 * row per mailbox, or one row per original recipient address. The constructor picks an ordered
 * column list through GetColumnInfos and hands it to the base grid, whose CreateColumn override
 * turns the statistics-specific entries into template columns and leaves the rest to the base.
 * Each custom column gets an ITemplate whose control fills itself during data binding by reaching
 * its DataGridItem and fetching the bound row object through ExDataGrid.GetObject. A click on a
 * mailbox name goes from its LinkButton through OnStatisticsMailboxClick to
 * OnStatisticsMailboxEvent, carrying the row's unique ID as a Guid.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Enterprise.Administration.Controls.Data;

using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
    /// ************************************************************************************
    /// <summary>
    /// This class is used when the databinding is done for the datagrid on the
    /// administration website for the statistic view.
    /// </summary>
    /// ************************************************************************************
    /// <date>2005-02-25</date>
    /// ************************************************************************************
    public sealed class StatisticsMailboxDataGrid : DataGridMailboxesBase
    {
        #region Enums
        /// <summary>
        /// Chooses which column list GetColumnInfos returns; any value other than these two, such
        /// as a zero cast to this type, yields a null list.
        /// </summary>
        internal enum StatisticsTypeEnum
        {
            Mailboxes                   = 1,
            OriginalRecipientAddresses  = 2,
        }
        #endregion Enums

        #region Constructors
        /// *****************************************************
        /// <summary>
        /// Constructor for the statistics mailbox data grid
        /// </summary>
        /// *****************************************************
        internal StatisticsMailboxDataGrid(StatisticsTypeEnum statisticsType)
            : base(GetColumnInfos(statisticsType),
                   false)
        {
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Subscribers receive the Guid parsed from the clicked name's CommandArgument, which
        /// CClickableFullName fills from the row's UniqueID during binding.
        /// </summary>
        internal delegate void       StatisticsMailboxEvent(Guid uniqueMailEnabledEntryID);
        /// <summary>
        /// Raised from OnStatisticsMailboxClick only when at least one handler is attached.
        /// </summary>
        internal event StatisticsMailboxEvent        OnStatisticsMailboxEvent;
        #endregion Events

        /// <summary>
        /// Called by the base grid for each ColumnInfo; returns a template column for the five
        /// statistics-specific types and defers to the base for every other type, such as Select or
        /// OrganizationNodeIcon.
        /// </summary>
        protected override DataGridColumn CreateColumn(ColumnInfo columnInfo)
        {
            // Only entries not marked Visible reach the custom branch; GetColumnInfos marks every
            // column except Select as Invisible, so all statistics columns are built here and
            // Select is built by the base.
            if (columnInfo.State != ExDataGrid.ColumnState.Visible)
            {
                switch (columnInfo.Type)
                {
                    case ColumnTypeEnum.IntelligentRoutingCount:
                        {
                            // The three count columns share one multi-entry resource text and pick
                            // their header by index: 0 for intelligent routing, 1 for wildcard
                            // addresses, 2 for catch-all. The second argument is the sort key
                            // reported through OnSortColumnImageClick.
                            TemplateColumn   col = CreateTextTemplateColumn(ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextID.StatisticsMailboxCountText)[0],
                                                                            "IntelligentRoutingCount",
                                                                            new ExDataGrid.SortColumnEventHandler(OnSortColumnImageClick));
                            // Every custom column gets the same cell style: no wrapping and top
                            // alignment.
                            col.ItemStyle.Wrap                      = false;
                            col.ItemStyle.VerticalAlign             = VerticalAlign.Top;

                            // The template reads IntelligentRoutingCount from each bound row and
                            // formats it for LanguageID.
                            col.ItemTemplate                        = new CTemplateStatisticsCountColumn(ColumnTypeEnum.IntelligentRoutingCount,
                                                                                                         LanguageID);
                            return col;
                        }
                    case ColumnTypeEnum.WildcardAddressCount:
                        {
                            // Header at index 1 of the shared count text; sort key
                            // WildcardAddressCount.
                            TemplateColumn   col    = CreateTextTemplateColumn(ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextID.StatisticsMailboxCountText)[1],
                                                                           "WildcardAddressCount",
                                                                           new ExDataGrid.SortColumnEventHandler(OnSortColumnImageClick));
                            col.ItemStyle.Wrap                      = false;
                            col.ItemStyle.VerticalAlign             = VerticalAlign.Top;

                            col.ItemTemplate                        = new CTemplateStatisticsCountColumn(ColumnTypeEnum.WildcardAddressCount,
                                                                                                             LanguageID);
                            return col;
                        }
                    case ColumnTypeEnum.CatchAllCount:
                        {
                            // Header at index 2 of the shared count text; sort key CatchAllCount.
                            TemplateColumn   col = CreateTextTemplateColumn(ExtendedSMTPFilteringTextResource.GetMultipleEntryText(LanguageID, ExtendedSMTPFilteringTextResource.TextID.StatisticsMailboxCountText)[2],
                                                                            "CatchAllCount",
                                                                            new ExDataGrid.SortColumnEventHandler(OnSortColumnImageClick));
                            col.ItemStyle.Wrap                      = false;
                            col.ItemStyle.VerticalAlign             = VerticalAlign.Top;

                            col.ItemTemplate                        = new CTemplateStatisticsCountColumn(ColumnTypeEnum.CatchAllCount,
                                                                                                             LanguageID);
                            return col;
                        }
                    case ColumnTypeEnum.OriginalRecipientAddress:
                        {
                            // Only the OriginalRecipientAddresses layout lists this column; its
                            // template binds to ExtendedSMTPFilteringServiceStatisticsEntry rows.
                            TemplateColumn   col = CreateTextTemplateColumn(ExtendedSMTPFilteringTextResource.GetText(LanguageID, ExtendedSMTPFilteringTextResource.TextID.OriginalRecipientAddress),
                                                                            "OriginalRecipientAddress",
                                                                            new ExDataGrid.SortColumnEventHandler(OnSortColumnImageClick));
                            col.ItemStyle.Wrap                      = false;
                            col.ItemStyle.VerticalAlign             = VerticalAlign.Top;

                            col.ItemTemplate                               = new CTemplateOriginalRecipientAddressColumn();
                            return col;
                        }
                    case ColumnTypeEnum.UserName:
                        {
                            // The header comes from the general mailbox grid texts, while the sort
                            // key is Name.
                            TemplateColumn   col = CreateTextTemplateColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.TextID.DisplayNameTitle),
                                                                            "Name",
                                                                            new ExDataGrid.SortColumnEventHandler(OnSortColumnImageClick));
                            col.ItemStyle.Wrap                      = false;
                            col.ItemStyle.VerticalAlign             = VerticalAlign.Top;

                            // Hands the template this grid's click handler, so each name becomes a
                            // link that ends up raising OnStatisticsMailboxEvent.
                            col.ItemTemplate                        = new CClickableFullName(OnStatisticsMailboxClick);
                            return col;
                        }
                }
            }
            // Reached for Visible entries and for every type without a case above.
            return base.CreateColumn(columnInfo);
        }

        /// <summary>
        /// Maps the layout to its ordered column list: Mailboxes gives six columns, from the
        /// selection column and icon through the name to the three counts;
        /// OriginalRecipientAddresses gives the address followed by the same three counts.
        /// </summary>
        private static ColumnInfo[] GetColumnInfos(StatisticsTypeEnum statisticsType)
        {
            switch (statisticsType)
            {
                case StatisticsTypeEnum.Mailboxes:
                    {
                        // OrganizationNodeIcon is marked Invisible but has no case in
                        // CreateColumn, so it falls through to the base like Select.
                        return new ColumnInfo[] { 
                                                  new ColumnInfo(ExDataGrid.ColumnState.Visible,   ColumnTypeEnum.Select),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.OrganizationNodeIcon),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.UserName),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.IntelligentRoutingCount),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.WildcardAddressCount),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.CatchAllCount),
                                                };
                    }
                case StatisticsTypeEnum.OriginalRecipientAddresses:
                    {
                        // No selection, icon or name column in this layout, so its rows have no
                        // link that could raise OnStatisticsMailboxEvent.
                        return new ColumnInfo[] { 
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.OriginalRecipientAddress),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.IntelligentRoutingCount),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.WildcardAddressCount),
                                                  new ColumnInfo(ExDataGrid.ColumnState.Invisible, ColumnTypeEnum.CatchAllCount),
                                                };
                    }
                default:
                    {
                        // The null list is passed unchanged into the base constructor.
                        return null;
                    }
            }
        }

        /// <summary>
        /// Attached to every name LinkButton; with no subscriber the click is dropped. The
        /// CommandArgument holds the string form of the row's UniqueID, and new Guid throws
        /// FormatException if that string is not in a Guid format.
        /// </summary>
        private void OnStatisticsMailboxClick(object sender, EventArgs args)
        {
            if (OnStatisticsMailboxEvent != null)
            {
                LinkButton  lnkBtn  = sender as LinkButton;
                OnStatisticsMailboxEvent(new Guid(lnkBtn.CommandArgument));
            }
        }

        /// <summary>
        /// One instance per count column; the column type fixed at construction decides which
        /// counter each row shows.
        /// </summary>
        private sealed class CTemplateStatisticsCountColumn : ITemplate
        {
            #region Varaibles
            private readonly ColumnTypeEnum  _columnType;
            private readonly int             _languageID;
            #endregion Varaibles

            #region Constructors
            public CTemplateStatisticsCountColumn(    ColumnTypeEnum columnType,
                                                      int            languageID)
            {
                _columnType         = columnType;
                _languageID         = languageID;
            }
            #endregion Constructors


            #region ITemplate Members
            // **************************************************
            /// <summary>
            /// Initializes a host control that is used to build the object it is added to.
            /// </summary>
            /// 
            /// <date>2007-02-26</date>
            // **************************************************
            public void InstantiateIn(Control container)
            {
                // A Literal writes only its Text, with no surrounding tag; the count is filled in
                // by lbl_DataBinding.
                Literal lbl               = new Literal();
                lbl.DataBinding          += lbl_DataBinding;
                container.Controls.Add(lbl);
            }

            // **************************************************
            /// <summary>
            /// This function handles the event that occurs when the item is ready to
            /// perform its databinding function.
            /// </summary>
            /// 
            /// <date>2007-02-26</date>
            // **************************************************
            private void lbl_DataBinding(   object sender, EventArgs e)
            {
                Literal            literalCtrl    = sender as Literal;

                // The DataGridItem is the naming container of controls inside a template cell,
                // which is how the row object is reached.
                DataGridItem                    i   = (DataGridItem)literalCtrl.NamingContainer;

                // The base entry type lets the same template serve both mailbox rows and recipient
                // address rows.
                ExtendedSMTPFilteringServiceStatisticsEntryBase   entry = ExDataGrid.GetObject<ExtendedSMTPFilteringServiceStatisticsEntryBase>(i);

                // Stays 0 for any column type the switch does not list.
                ulong   value = 0;
                switch (_columnType)
                {
                    case ColumnTypeEnum.IntelligentRoutingCount:
                        {
                            value                                    = entry.IntelligentRoutingCount;
                            break;
                        }
                    case ColumnTypeEnum.WildcardAddressCount:
                        {
                            value                                    = entry.WildcardAddressCount;
                            break;
                        }
                    case ColumnTypeEnum.CatchAllCount:
                        {
                            value                                    = entry.CatchAllCount;
                            break;
                        }
                }
                // Formats the unsigned count with the number format belonging to _languageID.
                literalCtrl.Text                                     = Conversion.ConvertToCultureNumberFormat(value,
                                                                                                               _languageID);
            }
            #endregion
        }
        
        #region Class CClickableFullName
        /// <summary>
        /// Renders a row's display name as a LinkButton whose CommandArgument carries the row's
        /// UniqueID for the click handler.
        /// </summary>
        private sealed class CClickableFullName : ExDataGrid.CDataGridTemplate
        {
            private readonly EventHandler   _evtHandler;

            /// <summary>
            /// Private, so every instance is created with a click handler.
            /// </summary>
            private CClickableFullName()
            {
            }
            #region Constructors
            public CClickableFullName(EventHandler evtHandler)
            {
                _evtHandler             = evtHandler;
            }
            #endregion Constructors

            // **************************************************
            /// <summary>
            /// Initializes a host control that is used to build the object it is added to.
            /// </summary>
            /// 
            /// <date>2005-02-25</date>
            // **************************************************
            public override void InstantiateIn(Control container)
            {
                LinkButton  lnkBtn         = new LinkButton();
                lnkBtn.DataBinding        += lnkBtn_DataBinding;
                // Wires the grid's handler when the button is created, so the button raises it on
                // click.
                lnkBtn.Click              += _evtHandler;
                container.Controls.Add(lnkBtn);
            }

            // **************************************************
            /// <summary>
            /// Binds the link button to the mail enabled user of the item.
            /// </summary>
            /// 
            /// <date>2005-02-25</date>
            // **************************************************
            private void lnkBtn_DataBinding(   object sender,EventArgs e)
            {
                LinkButton                          lnkBtn      = sender as LinkButton;

                DataGridItem                        i           = (DataGridItem)lnkBtn.NamingContainer;

                // This template expects mailbox rows, so GetObject is asked for
                // ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry.
                ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry entry = ExDataGrid.GetObject<ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry>(i);

                lnkBtn.CommandArgument                      = entry.UniqueID.ToString();
                // The name is HTML-encoded because LinkButton writes its Text into the page
                // without encoding.
                lnkBtn.Text                                 = Functions.HtmlEncode(entry.Name);
                lnkBtn.Click                               += _evtHandler;
            }
        }
        #endregion Class CClickableFullName

        /// <summary>
        /// Shows each row's OriginalRecipientAddress as HTML-encoded plain text.
        /// </summary>
        public sealed class CTemplateOriginalRecipientAddressColumn : ITemplate
        {
            #region Constructors
            public CTemplateOriginalRecipientAddressColumn()
            {
            }
            #endregion Constructors


            #region ITemplate Members
            // **************************************************
            /// <summary>
            /// Initializes a host control that is used to build the object it is added to.
            /// </summary>
            /// 
            /// <date>2007-02-26</date>
            // **************************************************
            public void InstantiateIn(Control container)
            {
                Literal lbl               = new Literal();
                lbl.DataBinding          += lbl_DataBinding;
                container.Controls.Add(lbl);
            }

            // **************************************************
            /// <summary>
            /// This function handles the event that occurs when the item is ready to
            /// perform its databinding function.
            /// </summary>
            /// 
            /// <date>2007-02-26</date>
            // **************************************************
            private static void lbl_DataBinding(   object sender, EventArgs e)
            {
                Literal            literalCtrl    = sender as Literal;

                DataGridItem                    i   = (DataGridItem)literalCtrl.NamingContainer;

                // The row is found through the naming container in the same way as in the count
                // template.
                ExtendedSMTPFilteringServiceStatisticsEntry   entry = ExDataGrid.GetObject<ExtendedSMTPFilteringServiceStatisticsEntry>(i);

                // Encoded before display because the Literal puts Text into the page as markup.
                literalCtrl.Text = Functions.HtmlEncode(entry.OriginalRecipientAddress);
            }
            #endregion
        }
    }
}
