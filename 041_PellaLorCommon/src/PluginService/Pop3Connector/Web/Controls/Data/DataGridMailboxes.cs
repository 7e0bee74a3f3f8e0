/*
 * Shows the mailboxes in a grid with up to six columns: a hidden unique ID, the username,
 * "server:port", the last retrieval time, a button to retrieve mail now and a button to configure
 * the mailbox. The column states handed to the base class decide which columns CreateColumns
 * builds, read in that fixed order. Each button stores its row's unique ID when bound and, when
 * clicked, raises the configuration event with "RETRIEVE:" or "CONFIGURE:" before the ID. The
 * button templates take the event delegate as it stands when CreateColumns runs, so handlers must
 * be attached before then.
 */
using System;
using System.Data;
using System.Threading;

using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data
{
    /// <summary>
    /// DataGrid for showing mailboxes in the administration UI
    /// </summary>
    public sealed class DataGridMailboxes
        : ExDataGrid
    {
        #region Private members

        /// <summary>
        /// Item template that writes the row's "Username" value as HTML-encoded text.
        /// </summary>
        private sealed class CTemplaceUsername : ITemplate
        {
            public CTemplaceUsername()
            {
            }
        
            public void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(lit);
            }

            /// <summary>
            /// Finds the bound row through the grid item that names this literal; it expects a
            /// DataRowView that has a "Username" column.
            /// </summary>
            private static void lbl_DataBinding(object sender, EventArgs e)
            {
                Literal btn = sender as Literal;
                DataGridItem container = btn.NamingContainer as DataGridItem;
                DataRowView dr = container.DataItem as DataRowView;
                btn.Text = Functions.HtmlEncode(Convert.ToString(dr["Username"]));
            }
        } // CTemplaceUsername

        private class CTemplaceServerAndPort : CDataGridTemplate
        {
            public CTemplaceServerAndPort()
            {
            }

            public override void InstantiateIn(Control container)
            {
                Label lbl = new Label();
                lbl.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(lbl);
            }

            /// <summary>
            /// Renders "server:port" from the row, e.g. server "mail.local" and port 110 give
            /// "mail.local:110". The text is HTML-encoded.
            /// </summary>
            private static void OnDataBinding(object sender, EventArgs e)
            {
                Label lbl = (Label)sender;
                DataGridItem container = (DataGridItem)lbl.NamingContainer;
                DataRowView dr = container.DataItem as DataRowView;

                lbl.Text = Functions.HtmlEncode(Convert.ToString(dr["server"]) + ":" + Convert.ToString(dr["port"]));
            }
        } // CTemplaceServerAndPort

        /// <summary>
        /// Item template for the retrieve-now button of a row.
        /// </summary>
        private class CTemplateForceReceive : CDataGridTemplate
        {
            private readonly string _alt = string.Empty;

            /// <summary>
            /// The delegate is copied in at construction, so handlers added to the grid's event
            /// afterwards are not called by this template.
            /// </summary>
            private readonly ConfigureMailboxEventHandler _evtHandler;
            public CTemplateForceReceive(string alt, ConfigureMailboxEventHandler evtHandler)
            {
                this._alt = alt;
                this._evtHandler = evtHandler;
            }

            public override void InstantiateIn(Control container)
            {
                ImageButton ibtn = new ImageButton();
                ibtn.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(
                    this, "PellaLor.Common.PluginService.Pop3Connector.Resources.Web.Images.mail_exchange.png", "image/png");
                ibtn.ImageAlign = ImageAlign.Middle;
                ibtn.DataBinding += new EventHandler(btnConfigure_DataBinding);
                ibtn.AlternateText = _alt;
                ibtn.CssClass = "pngFix";
                ibtn.Click += new ImageClickEventHandler(btnConfigure_Click);

                container.Controls.Add(ibtn);
            }

            /// <summary>
            /// Stores the row's uniqueID as the button's CommandArgument, which is kept across the
            /// postback so the click handler can still read it.
            /// </summary>
            private static void btnConfigure_DataBinding(object sender, EventArgs e)
            {
                ImageButton btn = sender as ImageButton;
                DataGridItem container = (DataGridItem)btn.NamingContainer;
                DataRowView dr = container.DataItem as DataRowView;

                btn.CommandArgument = Convert.ToString(dr["uniqueID"]);
            }

            /// <summary>
            /// Raises the event with the template, not the button, as sender; a row with uniqueID
            /// "42" gives the argument "RETRIEVE:42". Nothing happens when no handler was captured.
            /// </summary>
            private void btnConfigure_Click(object sender, ImageClickEventArgs e)
            {
                ImageButton btn = sender as ImageButton;
                if (btn != null && _evtHandler != null)
                {
                    _evtHandler(this, new ConfigureMailboxEventArgs("RETRIEVE:" + btn.CommandArgument));
                }
            }
        } // CTemplateForceReceive

        /// <summary>
        /// Item template for the configure button; it works like the retrieve template but uses a
        /// different image and prefix.
        /// </summary>
        private class CTemplateConfigureMailbox : CDataGridTemplate
        {
            private readonly string _alt = string.Empty;
            private readonly ConfigureMailboxEventHandler _evtHandler;

            public CTemplateConfigureMailbox(string alt, ConfigureMailboxEventHandler evtHandler)
            {
                this._alt = alt;
                this._evtHandler = evtHandler;
            }

            public override void InstantiateIn(Control container)
            {
                ImageButton ibtn = new ImageButton();
                ibtn.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(
                    this, "PellaLor.Common.PluginService.Pop3Connector.Resources.Web.Images.userinfo.gif", "image/gif");
                ibtn.ImageAlign = ImageAlign.Middle;
                ibtn.DataBinding += new EventHandler(btnConfigure_DataBinding);
                ibtn.AlternateText = _alt;
                ibtn.Click += new ImageClickEventHandler(btnConfigure_Click);

                container.Controls.Add(ibtn);
            }

            private static void btnConfigure_DataBinding(object sender, EventArgs e)
            {
                ImageButton btn = sender as ImageButton;
                DataGridItem container = (DataGridItem)btn.NamingContainer;
                DataRowView dr = container.DataItem as DataRowView;

                btn.CommandArgument = Convert.ToString(dr["uniqueID"]);
            }

            private void btnConfigure_Click(object sender, ImageClickEventArgs e)
            {
                ImageButton btn = sender as ImageButton;
                if (btn != null && _evtHandler != null)
                {
                    // A row with uniqueID "42" gives the argument "CONFIGURE:42".
                    _evtHandler(this, new ConfigureMailboxEventArgs("CONFIGURE:" + btn.CommandArgument));
                }
            }
        } // CTemplateConfigureMailbox
        #endregion

        /// <summary>
        /// These match the prefixes the button templates put before the colon in the event
        /// argument.
        /// </summary>
        public const string COMMAND_CONFIGURE = "CONFIGURE";
        public const string COMMAND_RETRIEVE = "RETRIEVE";

        /// <summary>
        /// Create a default configured datagrid of mailboxes
        /// </summary>
        public DataGridMailboxes() : base(
            new ColumnState[]
            {
                ColumnState.Hidden,
                ColumnState.Default,
                ColumnState.Default,
                ColumnState.Default,
                ColumnState.Default,
                ColumnState.Default
            }
        ) {}

        /// <summary>
        /// Holds the combined subscribers; null when nobody is subscribed.
        /// </summary>
        private ConfigureMailboxEventHandler _onConfigurationClicked = null;
        /// <summary>
        /// Event handler for configuration events
        /// </summary>
        public event ConfigureMailboxEventHandler OnConfigurationClicked
        {
            // Adds without a lock: it combines the handler with a snapshot and installs the result
            // only if the field still holds that snapshot, and otherwise retries with the newer
            // value.
            add
            {
                ConfigureMailboxEventHandler current = _onConfigurationClicked;
                ConfigureMailboxEventHandler old;
                do
                {
                    old = current;
                    ConfigureMailboxEventHandler newevtHandler = (ConfigureMailboxEventHandler)Delegate.Combine(old, value);
                    current = Interlocked.CompareExchange<ConfigureMailboxEventHandler>(ref _onConfigurationClicked, newevtHandler, old);
                }
                while (!ReferenceEquals(current, old));

            }
            // Same retry loop as add; removing a handler that was never added leaves the list
            // unchanged.
            remove
            {
                ConfigureMailboxEventHandler current = _onConfigurationClicked;
                ConfigureMailboxEventHandler old;
                do
                {
                    old = current;
                    ConfigureMailboxEventHandler newevtHandler = (ConfigureMailboxEventHandler)Delegate.Remove(old, value);
                    current = Interlocked.CompareExchange<ConfigureMailboxEventHandler>(ref _onConfigurationClicked, newevtHandler, old);
                }
                while (!ReferenceEquals(current, old));
            }
        }

        #region Explicit interfaces

        /// <summary>
        /// Reads six column states in a fixed order; the index moves on even when a column is
        /// skipped, so each state stays paired with its own column.
        /// </summary>
        public override void CreateColumns()
        {
            InitializeColumns();

            int currentColumnIndex = 0;
            // Only ColumnState.None skips a column; the Hidden state still builds the ID column,
            // which is then hidden through Visible.
            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                BoundColumn col1 = new BoundColumn();
                col1.Visible = false; // User not allowed to see the unique id
                col1.DataField = "UniqueID";
                col1.HeaderText = "UniqueID";

                this.Columns.Add(col1);
            }

            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                TemplateColumn col2 = new TemplateColumn();
                col2.HeaderText = Pop3TextResource.GetText(LanguageID, 29);
                col2.ItemTemplate = new CTemplaceUsername();

                this.Columns.Add(col2);
            }

            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                TemplateColumn col3 = new TemplateColumn();
                col3.HeaderText = Pop3TextResource.GetText(LanguageID, 17);
                col3.ItemTemplate = new CTemplaceServerAndPort();

                this.Columns.Add(col3);
            }

            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                BoundColumn col4 = new BoundColumn();
                col4.DataField = "lastRetrieval";
                // Shows the time as four-digit year, month and day joined by dashes, then the
                // 24-hour time with seconds.
                col4.DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}";
                col4.HeaderText = Pop3TextResource.GetText(LanguageID, 45);

                this.Columns.Add(col4);
            }

            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                TemplateColumn col5 = new TemplateColumn();
                // The header shows only an image, with its resource URL encoded for XHTML.
                col5.HeaderTemplate = new CImageHeaderTemplate(
                    ASPNetHelper.XHTML_UrlEncode(ResourceExtractionHttpHandler.BuildResourceUrl(
                        this, "PellaLor.Common.PluginService.Pop3Connector.Resources.Web.Images.mail_exchange.png", "image/png")));
                col5.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col5.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col5.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                // Gets the event delegate as it is now; handlers added after this call are not
                // raised by the button.
                col5.ItemTemplate = new CTemplateForceReceive(Pop3TextResource.GetText(LanguageID, 32), _onConfigurationClicked);

                this.Columns.Add(col5);
            }

            if (_columnStates[currentColumnIndex++] != ColumnState.None)
            {
                TemplateColumn col6 = new TemplateColumn();
                col6.HeaderTemplate = new CImageHeaderTemplate(
                    ASPNetHelper.XHTML_UrlEncode(ResourceExtractionHttpHandler.BuildResourceUrl(
                        this, "PellaLor.Common.PluginService.Pop3Connector.Resources.Web.Images.userinfoHeader.gif", "image/gif")));
                col6.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col6.ItemStyle.VerticalAlign = VerticalAlign.Top;
                col6.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                col6.ItemTemplate = new CTemplateConfigureMailbox(Pop3TextResource.GetText(LanguageID, 7), _onConfigurationClicked);

                this.Columns.Add(col6);
            }

            // Marks the columns as built for the base grid.
            _columnsCreated = true;
        } // CreateColumns
        #endregion
    } // DataGridMailboxes
} // PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data
