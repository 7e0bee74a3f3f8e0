/*
 * Renders an administration grid of mailbox rows, one per UserList.UserRow. CreateColumns builds
 * the columns from an eight-entry column-state array, one entry per column block, in a fixed
 * order. Most cells come from nested templates that hook DataBinding. When a row is bound, each
 * template reads the row from the DataGridItem's DataItem and then either writes HTML into a
 * literal or sets properties on a button. Text written into markup is HTML-encoded, either inside
 * the template or through EncodedBoundColumn, which the notifications grid also uses. When the
 * configure column is shown, closing its dialog is passed on to subscribers as ForceUpdate.
 */
namespace PellaLor.Enterprise.Administration.Controls.Data
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Web.Controls;
    using PellaLor.Enterprise.Web.Text;

    public class DataGridMailboxes : DataGrid
    {
        /// <summary>
        /// Created only in CreateColumns when the configure column is not HIDDEN. Otherwise it
        /// stays null, so any code that uses it must check.
        /// </summary>
        protected DialogConfigureMailbox _dlgConfigureMailbox = null;
        /// <summary>
        /// Section name and fallback texts for TextResourceBase.GetText. Each header looks up its
        /// index in this section and falls back to the TEXT entry at the same index.
        /// </summary>
        private const string TEXT_SECTION = "SEMDataGridMailboxes";

        private static readonly string[] TEXT = {
            "Username",
            "Full name",
            "SMTP Email",
            "Configure user"};

        /// <summary>
        /// Icon column that picks an image from the row's UserType, AccountDisabled and IsHidden
        /// values.
        /// </summary>
        private class CTemplateUserTypeColumn : CDataGridTemplate
        {
            public override void InstantiateIn(Control container)
            {
                LiteralControl _literalControl = new LiteralControl();
                // The literal starts empty and gets its text per row in OnDataBinding, because the
                // row data is only available once the grid binds.
                _literalControl.DataBinding +=
                    new EventHandler(OnDataBinding);
                container.Controls.Add(_literalControl);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl _literalControl = (LiteralControl)sender;
                // The literal's naming container is the grid row, and its DataItem is the bound
                // UserRow. The cast throws for any other kind of data item.
                DataGridItem container =
                    (DataGridItem)_literalControl.NamingContainer;

                PellaLor.Enterprise.Data.UserList.UserRow dr = (PellaLor.Enterprise.Data.UserList.UserRow)container.DataItem;

                // The file name is user or folder, followed by a suffix in which disabled takes
                // precedence over hidden. UserType 1, enabled and hidden gives usergrey.gif.
                // UserType 2 and disabled gives folderdisabled.gif. UserType 1, enabled and
                // visible gives user.gif.
                _literalControl.Text = "<img src=\"images/" +
                    (Convert.ToInt32(dr["UserType"]) == 1 ? "user" : "folder") +
                    (Convert.ToBoolean(dr["AccountDisabled"]) ? "disabled" : (Convert.ToBoolean(dr["IsHidden"]) ? "grey" : "")) +
                    ".gif\" border=\"0\" align=\"middle\"/>";
            }
        }

        /// <summary>
        /// Renders a raw HTML checkbox whose value is the row's UID and whose name is shared by
        /// every row of the column. A posted form therefore carries the UIDs of all checked,
        /// enabled boxes under that one name, because disabled inputs are not submitted.
        /// </summary>
        private class CTemplateCheckUserColumn : CDataGridTemplate
        {
            private string _ctrlName = "";
            private string _fieldName = "";

            public CTemplateCheckUserColumn(string ctrlName, string fieldName)
            {
                this._ctrlName = ctrlName;
                this._fieldName = fieldName;
            }

            /// <summary>
            /// Sets the column state from enabled. OnDataBinding only enables a box when this state
            /// is ENABLED.
            /// </summary>
            public CTemplateCheckUserColumn(string ctrlName, string fieldName, bool enabled)
            {
                this._ctrlName = ctrlName;
                this._fieldName = fieldName;
                this.CurrentColumnState = (enabled ? ColumnState.ENABLED : ColumnState.DISABLED);
            }

            public override void InstantiateIn(Control container)
            {
                LiteralControl _literalControl = new LiteralControl();
                _literalControl.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(_literalControl);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl _literalControl = (LiteralControl)sender;
                DataGridItem container =
                    (DataGridItem)_literalControl.NamingContainer;

                PellaLor.Enterprise.Data.UserList.UserRow dr = (PellaLor.Enterprise.Data.UserList.UserRow)container.DataItem;

                // The box is enabled only if the column is ENABLED and, in hosted Exchange mode,
                // the row's UserGroupID is not -1. Outside hosted mode the group does not matter.
                // Example: an ENABLED column in hosted mode with UserGroupID -1 renders a disabled
                // box.
                bool bEnabled = ((this.CurrentColumnState == ColumnState.ENABLED) &&
                    ((!DataInterface.IsHostedExchange()) ||
                        ((DataInterface.IsHostedExchange()) && (!(dr.UserGroupID == -1)))));

                // The boolean field named by _fieldName decides the checked attribute. For
                // example, with FilterEnabled true and the box enabled, the output contains
                // checked and no disabled attribute.
                _literalControl.Text = String.Format("<input type=\"checkbox\" value=\"{0}\"{1} name=\"{2}\"{3}/>",
                    Convert.ToString(dr["UID"]),
                    Convert.ToBoolean(dr[this._fieldName]) ? " checked" : "",
                    this._ctrlName,
                    bEnabled ? "" : " disabled");
            }
        }

        /// <summary>
        /// Shows a pair of divs keyed by UID. The first is visible and shows PrimaryEmail; the
        /// second starts hidden and lists every address from SMTPAddresses. Clicking either one
        /// calls the page's toggleSMTP script with the UID.
        /// </summary>
        private class CTemplateSMTPEmail : CDataGridTemplate
        {
            public CTemplateSMTPEmail()
            {
            }

            public override void InstantiateIn(Control container)
            {
                LiteralControl _literalControl = new LiteralControl();
                _literalControl.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(_literalControl);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                LiteralControl _literalControl = (LiteralControl)sender;
                DataGridItem container =
                    (DataGridItem)_literalControl.NamingContainer;

                PellaLor.Enterprise.Data.UserList.UserRow dr = (PellaLor.Enterprise.Data.UserList.UserRow)container.DataItem;

                // Both div ids embed the UID, so each row's pair has its own ids in the page.
                _literalControl.Text = String.Format(
                    "<div id=\"smtpPrimary{0}\" onclick=\"javascript:toggleSMTP('{0}');\" style=\"display: block; visibility: visible; cursor: hand;\"><img src=\"images/toggleOut.gif\" border=\"0\"/>&nbsp;{1}</div>" +
                    "<div id=\"smtpAll{0}\" onclick=\"javascript:toggleSMTP('{0}');\" style=\"display: none; visibility: hidden; cursor: hand;\"><img src=\"images/toggleIn.gif\" border=\"0\"/>&nbsp;{2}</div>",
                    Convert.ToString(dr["UID"]),
                    HttpUtility.HtmlEncode(Convert.ToString(dr["PrimaryEmail"])),
                    EncodeAddressList(Convert.ToString(dr["SMTPAddresses"]), "<br/><img src=\"images/tdot.gif\" width=\"9\" border=\"0\"/>&nbsp;"));
            }

            /// <summary>
            /// Splits on ';', HTML-encodes each part and joins the parts with separator, so the
            /// separator markup itself is not encoded. Example: a;b&amp;c gives a, then separator,
            /// then b&amp;amp;c. An empty string yields one empty part and returns an empty string.
            /// A trailing ';' leaves a final separator with nothing after it.
            /// </summary>
            private static string EncodeAddressList(string addresses, string separator)
            {
                string[] parts = addresses.Split(';');
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = HttpUtility.HtmlEncode(parts[i]);
                }
                return String.Join(separator, parts);
            }
        }

        /// <summary>
        /// Per-row button that opens the dialog named by _dialogToOpen for the row's UID, with
        /// optional alt text.
        /// </summary>
        private class CTemplateConfigureMailbox : CDataGridTemplate
        {
            private string _dialogToOpen = "";
            private string _alt = "";

            public CTemplateConfigureMailbox(string dialogToOpen)
            {
                this._dialogToOpen = dialogToOpen;
            }

            public CTemplateConfigureMailbox(string dialogToOpen, string alt)
            {
                this._dialogToOpen = dialogToOpen;
                this._alt = alt;
            }

            public override void InstantiateIn(Control container)
            {
                DialogConfigureMailboxOpenButton _button = new DialogConfigureMailboxOpenButton();
                // DialogToOpen is the same for every row, so it is set when the button is created.
                // UserID and Alt are set per row during binding.
                _button.DialogToOpen = this._dialogToOpen;
                _button.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(_button);
            }

            public void OnDataBinding(object sender, EventArgs e)
            {
                DialogConfigureMailboxOpenButton _tbx = (DialogConfigureMailboxOpenButton)sender;
                DataGridItem container =
                    (DataGridItem)_tbx.NamingContainer;

                PellaLor.Enterprise.Data.UserList.UserRow dr = (PellaLor.Enterprise.Data.UserList.UserRow)container.DataItem;

                _tbx.UserID = Convert.ToString(dr["UID"]);
                _tbx.Alt = this._alt;
            }
        }

        /// <summary>
        /// Bound column that HTML-encodes the data value before applying DataFormatString.
        /// </summary>
        internal class EncodedBoundColumn : BoundColumn
        {
            /// <summary>
            /// Null and DBNull skip encoding and go to the base formatter unchanged, so the base's
            /// handling of missing values applies. Any other value is converted to a string,
            /// encoded, then formatted: A&amp;B with the format &amp;nbsp;{0} renders
            /// &amp;nbsp;A&amp;amp;B.
            /// </summary>
            protected override string FormatDataValue(object dataValue)
            {
                if (dataValue == null || dataValue == DBNull.Value)
                {
                    return base.FormatDataValue(dataValue);
                }
                return base.FormatDataValue(HttpUtility.HtmlEncode(Convert.ToString(dataValue)));
            }
        }

        /// <summary>
        /// Eight states, one per column block in CreateColumns, in this order: UID, user type,
        /// filter, antivirus, username, full name, SMTP email, configure.
        /// </summary>
        public DataGridMailboxes() : base(new ColumnState[8])
        {
        }

        /// <summary>
        /// Each block reads the next state with i++ and adds its column unless that state is
        /// HIDDEN. The array order must therefore match the block order. A HIDDEN column is not
        /// added at all, so the columns after it move left. Inside a block, i - 1 indexes the
        /// current column's state.
        /// </summary>
        public override void CreateColumns()
        {
            this.InitializeColumns();

            int i = 0;

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                BoundColumn _column = new BoundColumn();
                // The UID column is added to the grid but not rendered.
                _column.Visible = false;
                _column.DataField = "UID";
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                TemplateColumn _column = new TemplateColumn();
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                _column.ItemTemplate = new CTemplateUserTypeColumn();

                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkFilter
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderTemplate = new CImageHeaderTemplate("images/pellaloricon.gif");
                _column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                // The third argument enables the checkboxes only when this column's state is
                // ENABLED. Any other state that is not HIDDEN shows them disabled.
                _column.ItemTemplate = new CTemplateCheckUserColumn(
                    "chkFilter",
                    "FilterEnabled",
                    this._columnStates[i - 1] == ColumnState.ENABLED);
                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _chkAntivirus
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderTemplate = new CImageHeaderTemplate("images/virusfightericon.gif");
                _column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                _column.ItemTemplate = new CTemplateCheckUserColumn(
                    "chkAntivirus",
                    "AntivirusEnabled",
                    this._columnStates[i - 1] == ColumnState.ENABLED);

                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                EncodedBoundColumn _column = new EncodedBoundColumn();
                _column.DataField = "Username";
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 0, TEXT[0]);
                // The value is HTML-encoded before DataFormatString is applied, so the format's
                // markup is written as it stands.
                _column.DataFormatString = "&nbsp;{0}";
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                EncodedBoundColumn _column = new EncodedBoundColumn();
                _column.DataField = "Fullname";
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 1, TEXT[1]);
                _column.DataFormatString = "&nbsp;{0}";
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN)
            {
                TemplateColumn _column = new TemplateColumn();
                _column.HeaderText = TextResourceBase.GetText(this._languageID, TEXT_SECTION, 2, TEXT[2]);
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;

                _column.ItemTemplate = new CTemplateSMTPEmail();

                this.Columns.Add(_column);
            }

            if (this._columnStates[i++] != ColumnState.HIDDEN) // _dlgConfigureMailbox
            {
                // The dialog exists only when this column is shown. It is handed to the header
                // template, and its ID is what each row's button opens.
                this._dlgConfigureMailbox = new DialogConfigureMailbox();
                this._dlgConfigureMailbox.ID = "_dlgConfigureMailbox";
                this._dlgConfigureMailbox.Resizable = true;
                this._dlgConfigureMailbox.HandlerNameValue = "DialogConfigureMailboxPage";
                this._dlgConfigureMailbox.WindowHeight = new Unit(400);
                this._dlgConfigureMailbox.WindowWidth = new Unit(580);
                this._dlgConfigureMailbox.UserID = "{USERID}";
                // Closing the dialog raises ForceUpdate through the handler below.
                this._dlgConfigureMailbox.DialogClosed += new DialogResultEventHandler(_dlgConfigureMailbox_DialogClosed);

                TemplateColumn _column = new TemplateColumn();
                _column.HeaderTemplate = new CImageHeaderTemplateExtended(
                    "images/userinfoHeader.gif",
                    "",
                    this._dlgConfigureMailbox);
                _column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemStyle.VerticalAlign = VerticalAlign.Middle;
                _column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                _column.ItemTemplate = new CTemplateConfigureMailbox(
                    this._dlgConfigureMailbox.ID,
                    TextResourceBase.GetText(this._languageID, TEXT_SECTION, 3, TEXT[3]));

                this.Columns.Add(_column);
            }

            this._columnsCreated = true;
        }

        public event EventHandler ForceUpdate;
        /// <summary>
        /// Passes a closed dialog on as ForceUpdate with this grid as sender. The dialog result in
        /// e is not passed on, and nothing happens when there are no subscribers.
        /// </summary>
        private void _dlgConfigureMailbox_DialogClosed(object sender, DialogResultEventArgs e)
        {
            if (ForceUpdate != null)
            {
                ForceUpdate(this, EventArgs.Empty);
            }
        }
    }
}
