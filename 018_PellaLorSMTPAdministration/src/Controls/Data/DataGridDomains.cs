/*
 * Builds a web data grid that lists mail domains, one row per domain object, and forwards clicks
 * on each row's configure and delete buttons to page-level events. CreateColumns adds up to six
 * columns in a fixed order, each gated by the column state at the same position. Each column's
 * cell templates create an empty control and fill it during row data binding. They do this by
 * casting the row's DataItem to IDomain, so the bound data source must supply IDomain items. The
 * two button columns share one template class, which stores the domain's UniqueID on the button
 * for the handler to read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.UserDirectory;
using Text = PellaLor.SMTP.Administration.Resources.Text;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    /// <summary>
    /// Data grid listing the configured domains.
    /// </summary>
    public sealed class DataGridDomains: PellaLor.Common.Web.Controls.Data.DataGrid
    {
        /// <summary>
        /// The grid as the pages' markup creates it: every one of its 6 columns shown.
        /// </summary>
        public DataGridDomains()
            : base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
        {
        }

        /* events */
        public event EventHandler ConfigureDomainClick;
        /// <summary>
        /// Raised by OnDeleteDomainClick with the clicked button as sender; the button's
        /// CommandArgument holds the row domain's UniqueID as a string.
        /// </summary>
        public event EventHandler DeleteDomainClick;

        /* override functions */
        public override void CreateColumns()
        {
            // Runs before any column is added, so the additions below build on whatever state it
            // sets up.
            this.InitializeColumns();
            // The index advances for every column, deleted or not, so state k always governs the
            // k-th column below. Example: if state 1 is Deleted, DomainName is skipped and state 2
            // still governs DomainType.
            int i = 0;

            // Table columns
            #region UniqueID column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                BoundColumn fullTextCol = new BoundColumn();
                // Bound to the data's uniqueID field but never rendered.
                fullTextCol.Visible = false;

                fullTextCol.DataField = "uniqueID";
                fullTextCol.HeaderText = "UniqueID";

                this.Columns.Add( fullTextCol );
            }
            #endregion

            #region DomainName column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                // The only sortable column: its sort key is "DomainName", and image clicks go to
                // the base grid's OnSortColumnImageClick.
                SortableColumn ttlCol = new SortableColumn(Text.ConfigurationDomainTextResources.GetText(this.LanguageID, Text.ConfigurationDomainTextResources.TextIDDomain),
                                                            "DomainName",
                                                            this.OnSortColumnImageClick,
                                                            this.SortableColumnsDictionary,
                                                            this.LanguageID);
                // Marks this column as the one the grid sorts by when no other sort is chosen.
                ttlCol.DefaultSortColumn = true;
                ttlCol.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                ttlCol.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                ttlCol.ItemTemplate = new CTemplateDomainName();

                this.Columns.Add( ttlCol );
            }
            #endregion

            #region DomainType column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                TemplateColumn typeCol = new TemplateColumn();
                typeCol.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                typeCol.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                typeCol.HeaderText	 = Text.ConfigurationDomainTextResources.GetText(this.LanguageID, Text.ConfigurationDomainTextResources.TextIDDomainType);
                // Takes the language ID because the cell text is looked up per row during binding.
                typeCol.ItemTemplate = new CTemplateDomainType(this.LanguageID);

                this.Columns.Add(typeCol);
            }
            #endregion

            #region CatchAll Mailbox column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                TemplateColumn typeCol = new TemplateColumn();
                typeCol.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                typeCol.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                typeCol.HeaderText = Text.ConfigurationDomainTextResources.GetText(this.LanguageID, Text.ConfigurationDomainTextResources.TextIDCatchAllMailbox);
                typeCol.ItemTemplate = new CTemplateCatchAllMailbox();

                this.Columns.Add(typeCol);
            }
            #endregion

            #region configure domain column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                TemplateColumn ttlCol = new TemplateColumn();
                ttlCol.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                ttlCol.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                ttlCol.HeaderText	 = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 70);
                // Passes no parent grid, so binding never changes this button's Enabled state.
                ttlCol.ItemTemplate = new CTemplateDomainButton(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 61), new EventHandler(this.OnConfigureDomainClick), null);

                this.Columns.Add(ttlCol);
            }
            #endregion

            #region delete column
            if (_columnStates[i++] != ColumnState.Deleted)
            {
                TemplateColumn ttlCol = new TemplateColumn();
                ttlCol.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                ttlCol.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
                ttlCol.HeaderText	 = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 2);
                // Passes this grid, so each delete button is enabled only while the grid's
                // AdministrationState is true.
                ttlCol.ItemTemplate = new CTemplateDomainButton(PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 2), new EventHandler(this.OnDeleteDomainClick), this);

                this.Columns.Add(ttlCol);
            }
            #endregion
        }

        /// <summary>
        /// Re-raises the click with the original sender and args, so handlers get the button
        /// itself. If nobody has subscribed, the click is dropped.
        /// </summary>
        private void OnConfigureDomainClick(object sender, System.EventArgs e)
        {
            if (ConfigureDomainClick != null) {
                ConfigureDomainClick(sender, e);
            }
        }

        private void OnDeleteDomainClick(object sender, System.EventArgs e)
        {
            if (DeleteDomainClick != null) {
                DeleteDomainClick(sender, e);
            }
        }

        #region inner helping classes
        /// <summary>
        /// Cell template shared by both button columns. The text and click handler are fixed per
        /// column, while the command argument is set per row at binding time.
        /// </summary>
        private class CTemplateDomainButton : CDataGridTemplate
        {
            private string _txt;
            private EventHandler _evtHandler;

            /// <summary>
            /// parentDataGrid may be null. Binding then leaves the button's Enabled state as the
            /// button sets it.
            /// </summary>
            public CTemplateDomainButton(string txt, EventHandler evtHandler, DataGridDomains parentDataGrid): base(parentDataGrid)
            {
                _txt = String.Empty;

                _txt = txt;
                _evtHandler = evtHandler;
            }
            public override void InstantiateIn(Control container)
            {
                // A fresh button is created for every row's cell. The click handler is attached
                // here, at creation, rather than at binding.
                ExImageButton btn = new ExImageButton();

                btn.Text = _txt;
                btn.Click += _evtHandler;
                btn.DataBinding += new System.EventHandler(this.btn_DataBinding);
                
                container.Controls.Add(btn);
            }

            private void btn_DataBinding(object sender, System.EventArgs e)
            {
                ExImageButton btn = (ExImageButton)sender;
                // During binding the button's naming container is the grid row. That row's
                // DataItem is the domain shown in it.
                DataGridItem container = (DataGridItem)btn.NamingContainer;
                IDomain item = (IDomain)container.DataItem;

                // Gives the click handler a way to tell which domain's row was clicked, as Guid
                // text.
                btn.CommandArgument = item.UniqueID.ToString();

                if (this.ParentDataGrid != null) {
                    btn.Enabled = this.ParentDataGrid.AdministrationState;

                }
            }
        }

        /// <summary>
        /// Turns the domain's DomainType into localized text, using the language ID captured when
        /// the column was built.
        /// </summary>
        private sealed class CTemplateDomainType: ITemplate
        {
            private int _languageID;

            /// <summary>
            /// Hidden so the template can only be created with a language ID.
            /// </summary>
            private CTemplateDomainType() {}

            public CTemplateDomainType(int languageID)
            {
                _languageID = languageID;
            }

            public void InstantiateIn(Control container)
            {
                Literal lb = new Literal();
                lb.DataBinding += new System.EventHandler(this.lbl_DataBinding);

                container.Controls.Add(lb);
            }

            private void lbl_DataBinding(object sender, System.EventArgs e)
            {
                Literal l;
                DataGridItem container;
                IDomain item;
            
                l = (Literal)sender;
                container = (DataGridItem)l.NamingContainer;
                item = (IDomain)container.DataItem;

                string typeTxt;
                // Each of the four known types maps to one resource text. Example:
                // DomainTypeEnum.Out shows the TextIDRejectUnknown text.
                switch( item.DomainType ) {
                    case DomainTypeEnum.BiDirectional:
                    {
                        typeTxt = Text.ConfigurationDomainTextResources.GetText(_languageID, Text.ConfigurationDomainTextResources.TextIDPassThrough);
                        break;
                    }
                    case DomainTypeEnum.Out:
                    {
                        typeTxt = Text.ConfigurationDomainTextResources.GetText(_languageID, Text.ConfigurationDomainTextResources.TextIDRejectUnknown);
                        break;
                    }
                    case DomainTypeEnum.In:
                    {
                        typeTxt = Text.ConfigurationDomainTextResources.GetText(_languageID, Text.ConfigurationDomainTextResources.TextIDCatchAllMailbox);
                        break;
                    }
                    case DomainTypeEnum.Communigate:
                    {
                        typeTxt = Text.ConfigurationDomainTextResources.GetText(_languageID, Text.ConfigurationDomainTextResources.TextIDAutoDetectMailboxes);
                        break;
                    }
                    // Any other type value leaves the literal's text unset, so the cell shows
                    // nothing.
                    default: {
                        return;
                    }
                }
                l.Text = typeTxt;
            }
        }

        private sealed class CTemplateDomainName: ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Literal lb = new Literal();
                lb.DataBinding += new System.EventHandler(this.lbl_DataBinding);

                container.Controls.Add(lb);
            }

            private void lbl_DataBinding(object sender, System.EventArgs e)
            {
                Literal l;
                DataGridItem container;
                IDomain item;
            
                l = (Literal)sender;
                container = (DataGridItem)l.NamingContainer;
                item = (IDomain)container.DataItem;

                // Encoded so characters such as < or & in a name show as text instead of becoming
                // markup.
                l.Text = Functions.HtmlEncode(item.DomainName);
            }
        }

        /// <summary>
        /// Shows the display name of the mailbox set as the domain's catch-all. The cell is empty
        /// when there is none.
        /// </summary>
        private sealed class CTemplateCatchAllMailbox: CDataGridTemplate
        {
            public override void InstantiateIn(Control container)
            {
                Literal lb = new Literal();
                lb.DataBinding += new System.EventHandler(this.lbl_DataBinding);

                container.Controls.Add(lb);
            }

            private void lbl_DataBinding(object sender, System.EventArgs e)
            {
                Literal l;
                DataGridItem container;
                IDomain item;
                ISMTPUser mailbox = null;
            
                l = (Literal)sender;
                container = (DataGridItem)l.NamingContainer;
                item = (IDomain)container.DataItem;

                // Guid.Empty means no catch-all mailbox is set, so the lookup is skipped.
                if (item.CatchAllMailboxID != Guid.Empty) {
                    // The "as" cast yields null when the found entry is not an ISMTPUser, and that
                    // null falls through to the empty-text branch.
                    mailbox = CacheManager.GetUserList(true).GetUser(item.CatchAllMailboxID) as ISMTPUser;
                }

                if (mailbox != null) {
                    l.Text = Functions.HtmlEncode(mailbox.Name);
                }
                else {
                    // Covers both an unset ID and a lookup that returns no ISMTPUser.
                    l.Text = string.Empty;
                }
            }
        }

        #endregion inner helping classes
    }
}
