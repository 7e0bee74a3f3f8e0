/*
 * Renders mailbox statistics as a grid of six logical columns: processing, blocking and ignoring
 * mailboxes, each followed by a bound total column. CreateColumns adds only the slots whose
 * _columnStates entry is not CS_Removed. Each mailbox column uses a CTemplateMailbox that fills a
 * LinkButton from the row's matching UniqueID and Username fields. Link clicks go through
 * OnMailboxClick to the public MailboxClick event. MailboxStatisticsType, kept in ViewState, picks
 * the "Top 10" or "Top" header wording and rewrites existing headers when it changes. All texts
 * come from TextResource, with the English TEXT array as fallback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Data;

using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    public sealed class DataGridMailboxesStatistics : Common.Web.Controls.Data.DataGrid, ISMTPTextSection, ITextSection
    {
        /// <summary>
        /// The grid as the pages create it: every one of its 6 columns shown.
        /// </summary>
        public DataGridMailboxesStatistics()
            : base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
        {
        }

        /// <summary>
        /// Only selects header wording in this class; which rows appear depends on the data bound
        /// to the grid.
        /// </summary>
        public enum MailboxStatisticsTypeEnum : byte { Top10, All }
        public MailboxStatisticsTypeEnum MailboxStatisticsType
        {
            get 
            {
                // ViewState keeps the choice across postbacks; it is null until first set, which
                // gives the Top10 default.
                object val = ViewState["MailboxStatisticsType"];
                if (val == null) return MailboxStatisticsTypeEnum.Top10;
                else return (MailboxStatisticsTypeEnum) val;
            }
            set
            {
                // The old value must be read before the ViewState write below, or the change could
                // not be detected. With no columns yet, CreateColumns will read the new value
                // itself.
                bool SetColumnHeaders = MailboxStatisticsType!=value && this.Columns.Count>0;
                ViewState["MailboxStatisticsType"] = value;
                if(SetColumnHeaders)
                {
                    // _columnStates is indexed by logical column (0..5), and the three mailbox
                    // columns are logical slots 0, 2 and 4. PhysicalColumnIndex maps a slot to its
                    // place in Columns.
                    if(_columnStates[0] != ColumnState.CS_Removed)this.Columns[PhysicalColumnIndex(0)].HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10ProcessingMailboxes : TextIDTopProcessingMailboxes );
                    if(_columnStates[2] != ColumnState.CS_Removed)this.Columns[PhysicalColumnIndex(2)].HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10BlockingMailboxes : TextIDTopBlockingMailboxes );
                    if(_columnStates[4] != ColumnState.CS_Removed)this.Columns[PhysicalColumnIndex(4)].HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10IgnoringMailboxes : TextIDTopIgnoringMailboxes );
                }
            }
        }

        /// <summary>
        /// Counts kept slots before the given one and adds them to the start position 1. Example:
        /// with slot 1 removed, slot 2 gives 1 + 1 (slot 0 kept) = 2; with nothing removed it gives
        /// 3.
        /// </summary>
        private int PhysicalColumnIndex(int logicalIndex)
        {
            // Columns[0] is the left edge column that the base grid inserts before these columns.
            int physical = 1;
            for(int i = 0; i < logicalIndex; i++)
            {
                if(_columnStates[i] != ColumnState.CS_Removed) physical++;
            }
            return physical;
        }

        /// <summary>
        /// Raised with the clicked LinkButton as sender; its CommandArgument holds the mailbox's
        /// unique ID as a string.
        /// </summary>
        public event EventHandler MailboxClick;

        #region Create Columns
        public override void CreateColumns()
        {
            // Called before any column is added here, so the six slots follow the base grid's
            // columns, matching PhysicalColumnIndex's start at 1.
            base.InitializeColumns();

            // index advances on every test, even for a removed slot, so slot numbers stay fixed:
            // 0/1 processing, 2/3 blocking, 4/5 ignoring. The setter above relies on this order.
            int index = 0;
            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                TemplateColumn column = new TemplateColumn();
                column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                column.ItemStyle.VerticalAlign = VerticalAlign.Top;
	            column.HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10ProcessingMailboxes : TextIDTopProcessingMailboxes );
	            // Each template gets its own type, which decides which row fields it reads; all
	            // three share one click handler.
	            column.ItemTemplate = new CTemplateMailbox(MailboxTypeEnum.Processing,new EventHandler(OnMailboxClick),this);
                Columns.Add(column);
            }

            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                BoundColumn column = new BoundColumn();
			    column.Visible = true;
  			    column.ItemStyle.VerticalAlign = VerticalAlign.Top;
                // Field names must match the bound table, as must the UniqueID and Username fields
                // the templates read.
                column.DataField = "processingTotal";
			    column.HeaderText = GetText(TextIDTotal);
			    Columns.Add(column);
            }

            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                TemplateColumn column = new TemplateColumn();
                column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                column.ItemStyle.VerticalAlign = VerticalAlign.Top;
	            column.HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10BlockingMailboxes : TextIDTopBlockingMailboxes );
	            column.ItemTemplate = new CTemplateMailbox(MailboxTypeEnum.Blocking,new EventHandler(OnMailboxClick),this);
                Columns.Add(column);
            }
        
            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                BoundColumn column = new BoundColumn();
			    column.Visible = true;
  			    column.ItemStyle.VerticalAlign = VerticalAlign.Top;
                column.DataField = "blockingTotal";
			    column.HeaderText = GetText(TextIDTotal);
			    Columns.Add(column);
            }

            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                TemplateColumn column = new TemplateColumn();
                column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                column.ItemStyle.VerticalAlign = VerticalAlign.Top;
	            column.HeaderText = GetText(MailboxStatisticsType==MailboxStatisticsTypeEnum.Top10 ? TextIDTop10IgnoringMailboxes : TextIDTopIgnoringMailboxes );
	            column.ItemTemplate = new CTemplateMailbox(MailboxTypeEnum.Ignoring,new EventHandler(OnMailboxClick),this);
                Columns.Add(column);
            }

            if(_columnStates[index++] != ColumnState.CS_Removed)
            {
                BoundColumn column = new BoundColumn();
			    column.Visible = true;
  			    column.ItemStyle.VerticalAlign = VerticalAlign.Top;
                column.DataField = "ignoringTotal";
			    column.HeaderText = GetText(TextIDTotal);
			    Columns.Add(column);
            }
        }
        #endregion

        #region CTemplateMailbox
        private enum MailboxTypeEnum : byte { Processing, Blocking, Ignoring }

        /// <summary>
        /// Creates one LinkButton per cell and fills it when the row is data-bound.
        /// </summary>
        private sealed class CTemplateMailbox : Common.Web.Controls.Data.DataGrid.CDataGridTemplate
        {
            MailboxTypeEnum _type;
            EventHandler _evtHandler;

            private CTemplateMailbox() : base(null) { }

            /// <summary>
            /// The parent is handed to the base so ParentDataGrid can later reach the grid's
            /// GetText.
            /// </summary>
            public CTemplateMailbox(MailboxTypeEnum type, EventHandler evtHandler, DataGridMailboxesStatistics parent) : base(parent) 
            {
                _type = type;
                _evtHandler = evtHandler;
            }

            public override void InstantiateIn(Control container)
            {
                LinkButton control = new LinkButton();
                control.DataBinding += new EventHandler(lnkBtn_DataBinding);
                // Clicks go straight to the grid's OnMailboxClick, which relays them to
                // MailboxClick.
                control.Click += _evtHandler;
                container.Controls.Add(control);
            }

            private void lnkBtn_DataBinding(Object sender, EventArgs e) 
            {
                LinkButton lnkBtn = sender as LinkButton;
                // The grid must be bound to DataRowView items, such as those of a DataView or
                // DataTable; with other items drv is null and the indexing below throws.
                DataGridItem container = lnkBtn.NamingContainer as DataGridItem;
                DataRowView drv = container.DataItem as DataRowView;

                if(_type==MailboxTypeEnum.Processing)
                {
                    // The field must hold a Guid, or the cast throws. Guid.Empty hides the link,
                    // so a row can show a mailbox in one column and none in another.
                    if((Guid)drv["processingUniqueID"] != Guid.Empty)
                    {
                        // The ID string becomes the CommandArgument that MailboxClick handlers
                        // read back.
                        lnkBtn.CommandArgument = drv["processingUniqueID"].ToString();
                        lnkBtn.Text = drv["processingUsername"].ToString();
                        lnkBtn.Visible = true;
                    }
                    else
                    {
                        lnkBtn.Visible = false;
                    }
                }
                else if(_type==MailboxTypeEnum.Blocking)
                {
                    if((Guid)drv["blockingUniqueID"] != Guid.Empty)
                    {
                        lnkBtn.CommandArgument = drv["blockingUniqueID"].ToString();
                        lnkBtn.Text = drv["blockingUsername"].ToString();
                        lnkBtn.Visible = true;
                    }
                    else
                    {
                        lnkBtn.Visible = false;
                    }
                }
                else if(_type==MailboxTypeEnum.Ignoring)
                {
                    if((Guid)drv["ignoringUniqueID"] != Guid.Empty)
                    {
                        lnkBtn.CommandArgument = drv["ignoringUniqueID"].ToString();
                        lnkBtn.Text = drv["ignoringUsername"].ToString();
                        lnkBtn.Visible = true;
                    }
                    else
                    {
                        lnkBtn.Visible = false;
                    }
                }

                // change "unknown" name to something better
                if(lnkBtn.Text == "[UNKNOWNDBUSER]")
                {
                     // The marker name is swapped for the localized "Unknown user" text. Hidden
                     // links also pass through this step.
                     lnkBtn.Text = (ParentDataGrid as DataGridMailboxesStatistics).GetText(TextIDUnknownUser);
                }
                else
                {
                     // LinkButton.Text is rendered as raw markup, so user names are encoded before
                     // display.
                     lnkBtn.Text = Functions.HtmlEncode(lnkBtn.Text);
                }
            }
        }
        #endregion
   
        /// <summary>
        /// Forwards the click unchanged; with no subscribers it does nothing.
        /// </summary>
        void OnMailboxClick(Object sender, EventArgs e)
	    {
		    if(MailboxClick!=null)
		    {
			    MailboxClick(sender, e);
		    }
	    }

        #region ISMTPTextSection Members

        /// <summary>
        /// Each ID is an index into TEXT, so IDs and array order must stay in step.
        /// </summary>
        private const string TEXT_SECTION = "SMTPDataGridMailboxesStatistics";
        private const int TextIDTotal = 0;
        private const int TextIDTop10ProcessingMailboxes = 1;
        private const int TextIDTop10BlockingMailboxes = 2;
        private const int TextIDTop10IgnoringMailboxes = 3;
        private const int TextIDTopProcessingMailboxes = 4;
        private const int TextIDTopBlockingMailboxes = 5;
        private const int TextIDTopIgnoringMailboxes = 6;
        private const int TextIDUnknownUser = 7;

        private static readonly string[] TEXT = new string[] 
        {
            "Total",
            "Top 10 processing mailboxes",
            "Top 10 blocking mailboxes",
            "Top 10 ignoring mailboxes",
            "Top processing mailboxes",
            "Top blocking mailboxes",
            "Top ignoring mailboxes",
            "Unknown user",
        };

        private string GetText(int textID)
        {
            // TEXT[textID] is the fallback passed to TextResource; an ID outside 0..7 throws
            // IndexOutOfRangeException before any lookup.
            return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        #endregion

    }
}
