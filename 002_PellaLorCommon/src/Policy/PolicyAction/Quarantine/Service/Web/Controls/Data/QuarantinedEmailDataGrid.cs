/*
 * Renders a page of quarantined mails as a grid, one row per QuarantinedEmailListEntry. The
 * constructor fixes one ColumnState per column, and CreateColumns walks that array in step with
 * its blocks, adding each column that is not Disabled. Each cell is filled by a small ITemplate
 * that hooks DataBinding and reads the row's DataItem. Per-row image buttons carry the mail ID in
 * CommandArgument and raise UnblockMail, DeleteMail or ViewMail. Row checkboxes store the mail ID
 * in their value attribute, which MailChecked reads back on postback; the header check-all and
 * uncheck-all buttons flip every checkbox at once.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Data;
using PellaLor.Common.Resources;
using PellaLor.Common.Web.Controls.Data;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Web.Controls.Data {
    public sealed class QuarantinedEmailDataGrid : ExDataGrid {
        private const Int32 MAX_SUBJECT_LENGTH = 50;
        /// <summary>
        /// Cell index of the checkbox column. It is only correct while the MailID column before it
        /// is added, since disabled columns are skipped rather than left as gaps.
        /// </summary>
        private const Int32 MAIL_CHECKED_COLUMN = 1;

        /// <summary>
        /// Raised only for clicks whose sender is an ImageButton; the sender's CommandArgument
        /// holds the mail GUID of the row.
        /// </summary>
        public event ImageClickEventHandler UnblockMail;
        public event ImageClickEventHandler DeleteMail;
        public event ImageClickEventHandler ViewMail;

        /// <summary>
        /// Builds a new list on each read from the checkboxes currently in Items, so it reflects
        /// the posted state; an empty grid gives an empty list.
        /// </summary>
        public List<Guid> MailChecked {
            get {
                return CheckboxEnabled(MAIL_CHECKED_COLUMN);
            }
        }

        /// <summary>
        /// The array order must match the order of the blocks in CreateColumns, which consumes it
        /// by position. Hidden is not Disabled, so the MailID and checkbox columns are still
        /// created.
        /// </summary>
        public QuarantinedEmailDataGrid()
            : base(
            new ColumnState[] {
                ColumnState.Hidden,       // MAIL_ID_COLUMN
                ColumnState.Hidden,       // MAIL_CHECKED_COLUMN
                ColumnState.Enabled,      // FOLDER_HEADER_COLUMN
                ColumnState.Enabled,      // MAIL_HEADER_COLUMN
                ColumnState.Enabled,      // SUBJECT_HEADER_COLUMN
                ColumnState.Enabled,      // CREATETIME_HEADER_COLUMN
                ColumnState.Enabled,      // UNBLOCK_MAIL_BUTTON_COLUMN
                ColumnState.Enabled,      // DELETE_MAIL_BUTTON_COLUMN
                ColumnState.Enabled,      // VIEW_MAIL_BUTTON_COLUMN
            }
        ) { }

        /// <summary>
        /// Assumes each row's cell holds the CheckBox from CTemplateCheckboxMailColumn as its first
        /// control. The GUID comes from the value attribute set at data binding. Int32.MinValue
        /// short-circuits to an empty list.
        /// </summary>
        private List<Guid> CheckboxEnabled(Int32 columnNumber) {
            List<Guid> result = new List<Guid>();

            if (columnNumber != Int32.MinValue) {
                foreach (DataGridItem dgItem in this.Items) {
                    CheckBox chkbxEnabled = (CheckBox)dgItem.Cells[columnNumber].Controls[0];

                    if (chkbxEnabled.Checked) {
                        result.Add(new Guid(chkbxEnabled.InputAttributes["value"]));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// InitializeColumns runs first, before any column is added. The counter i is advanced in
        /// every block whether or not that column is added, which keeps the index aligned with
        /// _columnStates.
        /// </summary>
        public override void CreateColumns() {
            base.InitializeColumns();
            Int32 i = 0;

            #region MAIL_ID_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                BoundColumn boundColumn = new BoundColumn();
                // Kept in the grid so MailID is bound, but never rendered.
                boundColumn.Visible = false;
                boundColumn.DataField = "MailID";
                boundColumn.HeaderText = "MailID";

                this.Columns.Add(boundColumn);
            }

            #endregion MAIL_ID_COLUMN

            #region MAIL_CHECKED_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn checkbox = new TemplateColumn();
                // The header holds two image buttons wired to CheckAllClick and UncheckAllClick,
                // with localized alt texts.
                checkbox.HeaderTemplate = new CCheckboxHeaderTemplate(
                    QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_CHECKALL_ALT_TEXT),
                    QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_UNCHECKALL_ALT_TEXT),
                    CheckAllClick,
                    UncheckAllClick
                    );
                checkbox.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                checkbox.ItemTemplate = new CTemplateCheckboxMailColumn();

                this.Columns.Add(checkbox);
            }

            #endregion MAIL_CHECKED_COLUMN

            #region FOLDER_HEADER_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn folderHeader = new TemplateColumn();
                folderHeader.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.FOLDER_HEADER);
                folderHeader.ItemStyle.Wrap = false;
                folderHeader.ItemTemplate = new CTemplateMailboxColumn();
                // The column is built and bound but not shown.
                folderHeader.Visible = false;

                this.Columns.Add(folderHeader);
            }

            #endregion FOLDER_HEADER_COLUMN

            #region MAIL_HEADER_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn mailHeader = new TemplateColumn();
                mailHeader.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_ADDR_HEADER);
                mailHeader.ItemStyle.Wrap = false;
                mailHeader.ItemTemplate = new CTemplateFromColumn();

                this.Columns.Add(mailHeader);
            }

            #endregion MAIL_HEADER_COLUMN

            #region SUBJECT_HEADER_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn subjectHeader = new TemplateColumn();
                subjectHeader.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.SUBJECT_HEADER);
                subjectHeader.ItemTemplate = new CTemplateSubjectColumn();
                // Giving the subject 90% lets the non-wrapping columns shrink to their content.
                subjectHeader.ItemStyle.Width = Unit.Percentage(90);

                this.Columns.Add(subjectHeader);
            }

            #endregion SUBJECT_HEADER_COLUMN

            #region CREATETIME_HEADER_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn createtimeHeader = new TemplateColumn();
                createtimeHeader.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.CREATETIME_HEADER);
                createtimeHeader.ItemTemplate = new CTemplateCreatetimeColumn();
                createtimeHeader.ItemStyle.Wrap = false;

                this.Columns.Add(createtimeHeader);
            }

            #endregion CREATETIME_HEADER_COLUMN

            #region UNBLOCK_MAIL_BUTTON_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn unblockMailButton = new TemplateColumn();
                unblockMailButton.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_UNBLOCK_ALT_TEXT);
                unblockMailButton.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                unblockMailButton.HeaderStyle.Wrap = false;
                unblockMailButton.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                unblockMailButton.ItemStyle.VerticalAlign = VerticalAlign.Top;
                // The localized header text is read here as the button's alt text before it is
                // cleared below. Swapping these steps would give the buttons empty alt text.
                unblockMailButton.ItemTemplate
                    = new CTemplateMailButton(
                    unblockMailButton.HeaderText,
                    ResourceExtractionHttpHandler.BuildResourceUrl(
                    this,
                    "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.lock_open_16x16.png",
                    "image/png"),
                    OnUnblockMailClick);
                // Clearing the header leaves the icon column headerless; the text survives only as
                // the button alt text.
                unblockMailButton.HeaderText = String.Empty;

                this.Columns.Add(unblockMailButton);
            }

            #endregion UNBLOCK_MAIL_BUTTON_COLUMN

            #region DELETE_MAIL_BUTTON_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn deleteMailButton = new TemplateColumn();
                deleteMailButton.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_DELETE_ALT_TEXT);
                deleteMailButton.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                deleteMailButton.HeaderStyle.Wrap = false;
                deleteMailButton.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                deleteMailButton.ItemStyle.VerticalAlign = VerticalAlign.Top;
                deleteMailButton.ItemTemplate
                    = new CTemplateMailButton(
                    deleteMailButton.HeaderText,
                    ResourceExtractionHttpHandler.BuildResourceUrl(
                    this,
                    "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.garbage_16x16.png",
                    "image/png"),
                    OnDeleteMailClick);
                deleteMailButton.HeaderText = String.Empty;
                this.Columns.Add(deleteMailButton);
            }

            #endregion DELETE_MAIL_BUTTON_COLUMN

            #region VIEW_MAIL_BUTTON_COLUMN

            if (_columnStates[i++] != ColumnState.Disabled) {
                TemplateColumn viewMailButton = new TemplateColumn();
                viewMailButton.HeaderText = QuarantinePolicyActionTextResource.GetText(LanguageID, (UInt16)TextResourceSVC.MAIL_VIEW_ALT_TEXT);
                viewMailButton.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                viewMailButton.HeaderStyle.Wrap = false;
                viewMailButton.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                viewMailButton.ItemStyle.VerticalAlign = VerticalAlign.Top;
                viewMailButton.ItemTemplate
                    = new CTemplateMailButton(
                    viewMailButton.HeaderText,
                    ResourceExtractionHttpHandler.BuildResourceUrl(
                    this,
                    "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.document_view_16x16.png",
                    "image/png"),
                    OnViewMailClick);
                viewMailButton.HeaderText = String.Empty;

                this.Columns.Add(viewMailButton);
            }

            #endregion VIEW_MAIL_BUTTON_COLUMN
        }

        /// <summary>
        /// Forwards only when the sender is an ImageButton and someone has subscribed; otherwise
        /// the click is dropped silently.
        /// </summary>
        private void OnUnblockMailClick(object sender, ImageClickEventArgs e) {
            ImageButton imgButton = sender as ImageButton;
            if (imgButton != null && UnblockMail != null) {
                this.UnblockMail(sender, e);
            }
        }
        private void OnDeleteMailClick(object sender, ImageClickEventArgs e) {
            ImageButton imgButton = sender as ImageButton;
            if (imgButton != null && DeleteMail != null) {
                this.DeleteMail(sender, e);
            }
        }
        private void OnViewMailClick(object sender, ImageClickEventArgs e) {
            ImageButton imgButton = sender as ImageButton;
            if (imgButton != null && ViewMail != null) {
                this.ViewMail(sender, e);
            }
        }

        private void CheckAllClick(object sender, ImageClickEventArgs e) {
            ManipulateCheckboxColumn(true);
        }

        private void UncheckAllClick(object sender, ImageClickEventArgs e) {
            ManipulateCheckboxColumn(false);
        }

        /// <summary>
        /// Affects only rows in Items, that is the rows currently rendered. It uses the same fixed
        /// column index as CheckboxEnabled.
        /// </summary>
        private void ManipulateCheckboxColumn(Boolean checkboxState) {
            foreach (DataGridItem dgItem in this.Items) {
                CheckBox chkbxEnabled = (CheckBox)dgItem.Cells[MAIL_CHECKED_COLUMN].Controls[0];

                chkbxEnabled.Checked = checkboxState;
            }
        }


        #region EMBEDDED TEMPLATE CLASSES

        /// <summary>
        /// The sole class that constructs the DataGrid checkbox header.
        /// </summary>
        private sealed class CCheckboxHeaderTemplate : ITemplate {
            /// <summary>
            /// Alt texts and click handlers captured at construction and applied to each header
            /// instance.
            /// </summary>
            private readonly String _altTextCheckAll;
            private readonly String _altTextUncheckAll;
            private readonly ImageClickEventHandler _evtHandlerCheckAll;
            private readonly ImageClickEventHandler _evtHandlerUncheckAll;


            public CCheckboxHeaderTemplate(
                String altTextCheckAll, String altTextUncheckAll,
                ImageClickEventHandler evtHandlerCheckAll, ImageClickEventHandler evtHandlerUncheckAll
                ) {
                _altTextCheckAll = altTextCheckAll;
                _altTextUncheckAll = altTextUncheckAll;

                _evtHandlerCheckAll = evtHandlerCheckAll;
                _evtHandlerUncheckAll = evtHandlerUncheckAll;
            }

            /// <summary>
            /// Wraps both buttons in a nowrap span so the two icons stay on one line in the header
            /// cell.
            /// </summary>
            public void InstantiateIn(Control container) {
                ImageButton btnCheckAll = new ImageButton();
                btnCheckAll.Click += _evtHandlerCheckAll;
                btnCheckAll.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(
                    this,
                    "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.CheckboxChecked.gif",
                    "image/gif");
                btnCheckAll.AlternateText = _altTextCheckAll;
                btnCheckAll.Style["padding-right"] = "5px;";

                ImageButton btnUncheckAll = new ImageButton();
                btnUncheckAll.Click += _evtHandlerUncheckAll;
                btnUncheckAll.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(
                    this,
                    "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.CheckboxUnchecked.gif",
                    "image/gif");
                btnUncheckAll.AlternateText = _altTextUncheckAll;
                btnUncheckAll.Style["padding-right"] = "5px;";

                container.Controls.Add(new LiteralControl("<span style=\"white-space:nowrap;\">"));
                container.Controls.Add(btnCheckAll);
                container.Controls.Add(btnUncheckAll);
                container.Controls.Add(new LiteralControl("</span>"));
            }
        }

        private sealed class CTemplateMailboxColumn : ITemplate {
            public CTemplateMailboxColumn() {
            }

            public void InstantiateIn(Control container) {
                Literal literalBoundText = new Literal();
                literalBoundText.DataBinding += OnDataBinding;
                container.Controls.Add(literalBoundText);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                Literal literalBoundText = (Literal)sender;
                // Inside a template cell the NamingContainer is the DataGridItem, whose DataItem
                // is set only during binding. The as cast gives null for any other item type, and
                // the next line would then throw.
                DataGridItem rowContainer = (DataGridItem)literalBoundText.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = rowContainer.DataItem as QuarantinedEmailListEntry;

                // HtmlEncode makes sender text render as text rather than markup.
                literalBoundText.Text = HttpContext.Current.Server.HtmlEncode(quarantinedEmailListEntry.From.Trim());
            }
        }

        private sealed class CTemplateFromColumn : ITemplate {
            public CTemplateFromColumn() {
            }

            public void InstantiateIn(Control container) {
                Literal literalBoundText = new Literal();
                literalBoundText.DataBinding += OnDataBinding;
                container.Controls.Add(literalBoundText);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                Literal literalBoundText = (Literal)sender;
                DataGridItem rowContainer = (DataGridItem)literalBoundText.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = rowContainer.DataItem as QuarantinedEmailListEntry;

                literalBoundText.Text = HttpContext.Current.Server.HtmlEncode(quarantinedEmailListEntry.From.Trim());
            }
        }

        private sealed class CTemplateSubjectColumn : ITemplate {
            public CTemplateSubjectColumn() {
            }

            public void InstantiateIn(Control container) {
                Literal literalBoundText = new Literal();
                literalBoundText.DataBinding += OnDataBinding;
                container.Controls.Add(literalBoundText);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                Literal literalBoundText = (Literal)sender;
                DataGridItem rowContainer = (DataGridItem)literalBoundText.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = rowContainer.DataItem as QuarantinedEmailListEntry;
                // Trimming happens before the length test, so surrounding whitespace does not
                // count toward the 50-character limit.
                String subject = quarantinedEmailListEntry.Subject.Trim();

                // For example, a 60-character subject shows its first 50 characters followed by "
                // (...)", while a 30-character subject is shown whole. The result is encoded after
                // truncation.
                literalBoundText.Text = HttpContext.Current.Server.HtmlEncode(
                    subject.Length < MAX_SUBJECT_LENGTH ? subject : subject.Substring(0, MAX_SUBJECT_LENGTH) + " (...)");
            }
        }

        private sealed class CTemplateCreatetimeColumn : ITemplate {
            public CTemplateCreatetimeColumn() {
            }

            public void InstantiateIn(Control container) {
                Literal literalBoundText = new Literal();
                literalBoundText.DataBinding += OnDataBinding;
                container.Controls.Add(literalBoundText);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                Literal literalBoundText = (Literal)sender;
                DataGridItem rowContainer = (DataGridItem)literalBoundText.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = rowContainer.DataItem as QuarantinedEmailListEntry;

                // The stored UTC time is converted with ToLocalTime, which uses the server's time
                // zone, not the viewer's, and formatted to minute precision.
                literalBoundText.Text = quarantinedEmailListEntry.CreatetimeUTC.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
            }
        }

        private sealed class CTemplateCheckboxMailColumn : ITemplate {
            public CTemplateCheckboxMailColumn() {
            }

            /// <summary>
            /// A fresh CheckBox per row; its value attribute is filled when the row binds.
            /// </summary>
            public void InstantiateIn(Control container) {
                CheckBox checkbox = new CheckBox();
                checkbox.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(checkbox);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                CheckBox checkbox = (CheckBox)sender;
                DataGridItem dgItem = (DataGridItem)checkbox.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = dgItem.DataItem as QuarantinedEmailListEntry;

                // This attribute is the only link from a checkbox back to its mail;
                // CheckboxEnabled parses it back into a GUID on postback.
                checkbox.InputAttributes.Add("value", quarantinedEmailListEntry.MailID.ToString());
            }
        }

        /// <summary>
        /// One class serves the unblock, delete and view columns, which differ only by alt text,
        /// icon URL and click handler.
        /// </summary>
        private sealed class CTemplateMailButton : CDataGridTemplate {
            private readonly String _text;
            private readonly String _imageUrl;
            private readonly ImageClickEventHandler _evtHandler;


            public CTemplateMailButton(String text, String imageUrl, ImageClickEventHandler evtHandler) {
                _text = text;
                _imageUrl = imageUrl;
                _evtHandler = evtHandler;
            }

            public override void InstantiateIn(Control container) {
                ImageButton button = new ImageButton();
                button.AlternateText = _text;
                button.ImageUrl = _imageUrl;
                // The same handler instance is attached to every row's button; the row is
                // identified through CommandArgument, not through the handler.
                button.Click += _evtHandler;
                button.DataBinding += new EventHandler(OnDataBinding);
                button.CssClass = "pngFix";

                container.Controls.Add(button);
            }

            private static void OnDataBinding(Object sender, EventArgs e) {
                ImageButton buttonMail = sender as ImageButton;
                DataGridItem dgItem = (DataGridItem)buttonMail.NamingContainer;
                QuarantinedEmailListEntry quarantinedEmailListEntry = dgItem.DataItem as QuarantinedEmailListEntry;

                // Stores the mail GUID as a string so UnblockMail, DeleteMail and ViewMail
                // subscribers can tell which row was clicked.
                buttonMail.CommandArgument = quarantinedEmailListEntry.MailID.ToString();
            }
        }

        #endregion EMBEDDED TEMPLATE CLASSES
    }
}
