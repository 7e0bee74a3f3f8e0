/*
 * Renders the catch-all mailboxes as a grid with a fixed column layout, adding a Domains column
 * and a Delete button column on top of the columns the mailbox base grid already builds. Each
 * row's Domains cell is filled at data-binding time from the row's CatchAllMailboxInfoDataEntry,
 * with the domains stacked one per line. Clicks on the base grid's configure button and on the
 * Delete button are re-raised as ConfigureCatchAllMailbox and DeleteCatchAllMailbox. Each of these
 * events carries the mailbox Guid parsed from the clicked button's CommandArgument.
 */
using System;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Administration.Controls.Data;
using System.Web.UI.WebControls;
using System.Web.UI;
// the group of the shared phrases the grid names
using CommonPhraseEnum = PellaLor.Common.Resources.Text.CommonPhrases.CommonPhraseEnum;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
    /// <summary>
    /// Mailbox datagrid listing the mailboxes of the Catch-All configuration
    /// </summary>
    public sealed class CatchAllMailboxDataGrid : DataGridMailboxesBase
    {
        #region Private classes

        /// <summary>
        /// Item template for the Domains column; it adds one Literal per cell and fills it only
        /// when the row is data-bound.
        /// </summary>
        private sealed class CTemplateCatchAllDomains : ITemplate
        {
            public CTemplateCatchAllDomains()
            {
            }

            public void InstantiateIn(Control container)
            {
                var lbl = new Literal();
                lbl.DataBinding += lbl_DataBinding;
                container.Controls.Add(lbl);
            }

            /// <summary>
            /// Builds the cell's HTML from the row's domain list, for example ["a.com", "b.org"]
            /// gives a no-wrap span holding a.com&lt;br/&gt;b.org. With an empty list the Literal
            /// keeps its default empty text and no span is written.
            /// </summary>
            static private void lbl_DataBinding(object sender, EventArgs e)
            {
                var lbl = sender as Literal;
                var dgrdItem = lbl.NamingContainer as DataGridItem;
                var info = ExDataGrid.GetObject<CatchAllMailboxInfoList.CatchAllMailboxInfoDataEntry>(dgrdItem);

                var domainList = info.CatchAllMailInfo.DomainList;
                var iCount = domainList.Count;
                if (iCount > 0)
                {
                    lbl.Text = "<span style=\"white-space:nowrap;\">";
                    for (var i = 0; i != iCount; ++i)
                    {
                        // The break goes before every domain except the first, so no trailing line
                        // break is left after the last one.
                        if (i != 0)
                        {
                            lbl.Text += "<br/>";
                        }

                        // Domain text is HTML encoded before it is written into the Literal.
                        lbl.Text += System.Web.HttpUtility.HtmlEncode(domainList[i]);
                    }
                    lbl.Text += "</span>";
                }
            }
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Handlers receive the mailbox's unique ID, parsed from the clicked button's command
        /// argument.
        /// </summary>
        internal delegate void CatchAllMailboxEvent(Guid uniqueUserID);

        internal event CatchAllMailboxEvent ConfigureCatchAllMailbox;
        internal event CatchAllMailboxEvent DeleteCatchAllMailbox;

        #endregion

        #region Overriden members

        /// <summary>
        /// Supplies only the Domains and Delete columns. Invisible columns and every other column
        /// type fall through to the base implementation.
        /// </summary>
        protected override DataGridColumn CreateColumn(ColumnInfo columnInfo)
        {
            if (columnInfo.State != ExDataGrid.ColumnState.Invisible)
            {
                switch (columnInfo.Type)
                {
                    case ColumnTypeEnum.Domains:
                        {
                            var column = CreateTextTemplateColumn(
                                ExtendedSMTPFilteringTextResource.GetText(LanguageID, SMTPFilteringTextType.CatchAllMailboxDomainsHead));
                            column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                            column.ItemStyle.VerticalAlign = VerticalAlign.Top;
                            // The 30 px width is a minimum in practice; the no-wrap span lets long
                            // domain names widen the column.
                            column.ItemStyle.Width = Unit.Pixel(30);
                            column.ItemTemplate = new CTemplateCatchAllDomains();
                            return column;
                        }
                    case ColumnTypeEnum.Delete:
                        {
                            var column = CreateImageTemplateColumn(ASPNetHelper.GetSolutionWebImage("garbage_16x16.png"));
                            column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                            column.HeaderStyle.Wrap = false;
                            column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                            column.ItemStyle.VerticalAlign = VerticalAlign.Top;
                            // The button passes "UniqueID" to the template, and
                            // OnDeleteCatchAllMailbox is wired as its click handler, so the click
                            // reaches DeleteCatchAllMailbox.
                            column.ItemTemplate = new ExDataGrid.CTemplateDataButton<IEnterpriseUser, Guid>(
                                CommonPhrases.GetText(LanguageID, CommonPhraseEnum.Delete),
                                OnDeleteCatchAllMailbox,
                                "UniqueID");
                            return column;
                        }
                }
            }
            return base.CreateColumn(columnInfo);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Static because it is evaluated in the constructor's base call, before the instance
        /// exists. Array order is the column order; Domains and Delete are handled by this class's
        /// CreateColumn, the rest by the base grid.
        /// </summary>
        static private ColumnInfo[] GetColumnInfos()
        {
            return new[] 
            {   new ColumnInfo(ExDataGrid.ColumnState.Overlay, ColumnTypeEnum.Selector), 
                new ColumnInfo(ExDataGrid.ColumnState.Visible, ColumnTypeEnum.Image), 
                new ColumnInfo(ExDataGrid.ColumnState.AlwaysVisible, ColumnTypeEnum.ConfigureMailbox), 
                new ColumnInfo(ExDataGrid.ColumnState.AlwaysVisible, ColumnTypeEnum.SelectorStatus), 
                new ColumnInfo(ExDataGrid.ColumnState.Visible, ColumnTypeEnum.Title), 
                new ColumnInfo(ExDataGrid.ColumnState.Visible, ColumnTypeEnum.Domains), 
                new ColumnInfo(ExDataGrid.ColumnState.Visible, ColumnTypeEnum.Note), 
                new ColumnInfo(ExDataGrid.ColumnState.Visible, ColumnTypeEnum.Delete) };
        }

        /// <summary>
        /// Raises the event only when someone has subscribed. new Guid throws FormatException if
        /// CommandArgument is not a valid Guid string.
        /// </summary>
        private void OnDeleteCatchAllMailbox(object sender, EventArgs args)
        {
            if (DeleteCatchAllMailbox != null)
            {
                var btn = sender as ExImageButton;
                DeleteCatchAllMailbox(new Guid(btn.CommandArgument));
            }
        }

        /// <summary>
        /// Handler for the base grid's ConfigureMailboxClick, hooked up in the constructor; it
        /// mirrors OnDeleteCatchAllMailbox for the configure event.
        /// </summary>
        private void OnConfigureCatchAllMailbox(object sender, EventArgs args)
        {
            if (ConfigureCatchAllMailbox != null)
            {
                var eh = sender as ExImageButton;
                ConfigureCatchAllMailbox(new Guid(eh.CommandArgument));
            }
        }

        #endregion

        #region Public members

        public CatchAllMailboxDataGrid()
            : base(GetColumnInfos(), false)
        {
            ConfigureMailboxClick += OnConfigureCatchAllMailbox;
        }

        #endregion
    }
}
