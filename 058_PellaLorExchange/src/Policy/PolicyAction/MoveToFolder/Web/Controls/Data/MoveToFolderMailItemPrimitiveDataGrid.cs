/*
 * Shows mail items as grid rows, each with a hidden identifier, a selection checkbox, an
 * attachment icon, the sender, the subject, the receive time and three image-button columns.
 * CreateColumns builds the columns in a fixed order and skips any column whose entry in
 * _columnStates is Invisible. Each item template attaches a DataBinding handler that reads the
 * row's MailItemPrimitive and fills its control. The button templates put the item identifier into
 * CommandArgument and send clicks through private handlers that raise UnblockMail, DeleteMail and
 * ViewMail. The checkbox template stores the identifier in the input's value attribute, which
 * MailChecked reads back, and two header buttons check or uncheck every row.
 */
namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web.Controls.Data {
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.Web.Controls.Data;
	using PellaLor.Exchange.Platform.Exchange.Server.Operations;

	/// <summary>
	/// _columnStates and LanguageID are used here but not declared here, so they come from the base
	/// DataGrid. CreateColumns reads nine entries of _columnStates, indices 0 through 8.
	/// </summary>
	public sealed class MoveToFolderMailItemPrimitiveDataGrid : PellaLor.Common.Web.Controls.Data.DataGrid {
		/// <summary>
		/// Subjects shorter than this many characters are shown whole; longer ones are cut to this
		/// length.
		/// </summary>
		private const int MAX_SUBJECT_LENGTH = 50;

		/// <summary>
		/// Raised with the clicked ImageButton as sender; its CommandArgument holds the row's
		/// Identifier as a string.
		/// </summary>
		public event ImageClickEventHandler UnblockMail;

		/// <summary>
		/// Raised like UnblockMail, with the row's Identifier in the sender's CommandArgument.
		/// </summary>
		public event ImageClickEventHandler DeleteMail;

		/// <summary>
		/// Raised like UnblockMail, with the row's Identifier in the sender's CommandArgument.
		/// </summary>
		public event ImageClickEventHandler ViewMail;

		/// <summary>
		/// Rebuilt from the grid's current Items on every get, so it reflects the checkbox state at
		/// the time of the call.
		/// </summary>
		public List<string> MailChecked {
			get {
				return CheckboxEnabled(2);
			}
		}

		/// <summary>
		/// Casts the first control in the given cell of every row to CheckBox, so that cell must
		/// hold a CheckBox first or the cast throws InvalidCastException. int.MinValue returns an
		/// empty list, and so does a grid with no items.
		/// </summary>
		private List<string> CheckboxEnabled(int columnNumber) {
			List<string> listItems = new List<string>();

			if (columnNumber != int.MinValue) {
				CheckBox checkbox;
				foreach (DataGridItem item in Items) {
					checkbox = (CheckBox)item.Cells[columnNumber].Controls[0];
					if (checkbox.Checked) {
						// Each entry is the Identifier text written by CTemplateCheckboxMailColumn
						// during data binding, in grid row order.
						listItems.Add(checkbox.InputAttributes["value"]);
					}
				}
			}
			return listItems;
		}

		public override void CreateColumns() {
			base.InitializeColumns();

			// iColCnt is incremented whether or not a column is added, so each state index stays
			// tied to one logical column: 0 identifier, 1 checkbox, 2 attachment, 3 from, 4
			// subject, 5 received, 6 unblock, 7 delete, 8 view. Positions in Columns, by contrast,
			// shift when an earlier column is skipped.
			int iColCnt = 0;

			// Load a bound column for the identifier - 
			// the bound column is invisible
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				// The column is added but hidden, so Identifier is bound with each row without
				// being rendered.
				BoundColumn column = new BoundColumn();
				column.Visible = false;
				column.DataField = "Identifier";
				column.HeaderText = "Identifier";
				Columns.Add(column);
			}

			// Create the checkbox column with
			// CheckAll and UncheckAll buttons.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				// Phrases 198 and 199 become the alternate text of the check-all and uncheck-all
				// header buttons, whose clicks run CheckAllClick and UncheckAllClick.
				tmplColumn.HeaderTemplate =
					new CCheckboxHeaderTemplate(
						CommonPhrases.GetText(base.LanguageID, 198),
						CommonPhrases.GetText(base.LanguageID, 199),
						new ImageClickEventHandler(CheckAllClick),
						new ImageClickEventHandler(UncheckAllClick));
				tmplColumn.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemTemplate = new CTemplateCheckboxMailColumn();
				Columns.Add(tmplColumn);
			}

			// Create the attachment column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = string.Empty;
				tmplColumn.ItemStyle.Wrap = false;
				tmplColumn.ItemTemplate = new CTemplateHasAttachmentColumn();
				Columns.Add(tmplColumn);
			}

			// Create the from column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDFrom);
				tmplColumn.ItemStyle.Wrap = false;
				tmplColumn.ItemTemplate = new CTemplateFromColumn();
				Columns.Add(tmplColumn);
			}

			// Create the subject column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDSubject);
				tmplColumn.ItemTemplate = new CTemplateSubjectColumn();
				// The subject column takes 90% of the width, while the from, received and button
				// columns are kept from wrapping.
				tmplColumn.ItemStyle.Width = Unit.Percentage(90.0);
				Columns.Add(tmplColumn);
			}

			// Create the received column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDDate);
				tmplColumn.ItemTemplate = new CTemplateCreatetimeColumn();
				tmplColumn.ItemStyle.Wrap = false;
				Columns.Add(tmplColumn);
			}

			// Create the Unblock Mail button column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDUnblockEmail);
				tmplColumn.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.HeaderStyle.Wrap = false;
				tmplColumn.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
				// The localized header text is passed to the template as the button's alternate
				// text and is then cleared below. The column header renders empty, while each
				// row's button still carries the label.
				tmplColumn.ItemTemplate = new CTemplateMailButton(
					tmplColumn.HeaderText,
					ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.lock_open_16x16.png", "image/png"),
					new ImageClickEventHandler(OnUnblockMailClick));
				tmplColumn.HeaderText = string.Empty;
				Columns.Add(tmplColumn);
			}

			// Create the DeleteMail button column
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDDeleteEmail);
				tmplColumn.HeaderStyle.Wrap = false;
				tmplColumn.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
				// Same pattern as the unblock column: the header text becomes the button's
				// alternate text before it is blanked, and clicks go to OnDeleteMailClick.
				tmplColumn.ItemTemplate = new CTemplateMailButton(
					tmplColumn.HeaderText,
					ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.garbage_16x16.png", "image/png"),
					new ImageClickEventHandler(OnDeleteMailClick));
				tmplColumn.HeaderText = string.Empty;
				Columns.Add(tmplColumn);
			}

			// Create the ViewMail button column.
			if (_columnStates[iColCnt++] != ColumnState.Invisible) {
				TemplateColumn tmplColumn = new TemplateColumn();
				tmplColumn.HeaderText = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, MoveToFolderPolicyActionTextResource.TextIDViewEmail);
				tmplColumn.HeaderStyle.Wrap = false;
				tmplColumn.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
				tmplColumn.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
				// Same pattern again: the alternate text is taken from the header before it is
				// blanked, and clicks go to OnViewMailClick.
				tmplColumn.ItemTemplate = new CTemplateMailButton(
					tmplColumn.HeaderText,
					ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.document_view_16x16.png", "image/png"),
					new ImageClickEventHandler(OnViewMailClick));
				tmplColumn.HeaderText = string.Empty;
				Columns.Add(tmplColumn);
			}
		}

		/// <summary>
		/// Forwards the click only when the sender is an ImageButton and UnblockMail has
		/// subscribers. Sender and args are passed on unchanged, so handlers read the mail
		/// identifier from the button's CommandArgument.
		/// </summary>
		private void OnUnblockMailClick(object sender, ImageClickEventArgs e) {
			ImageButton imageButton = sender as ImageButton;

			if (imageButton != null && UnblockMail != null) {
				UnblockMail(sender, e);
			}
		}

		/// <summary>
		/// Same guard as OnUnblockMailClick: a non-ImageButton sender or no DeleteMail subscribers
		/// means nothing is raised.
		/// </summary>
		private void OnDeleteMailClick(object sender, ImageClickEventArgs e) {
			ImageButton imageButton = sender as ImageButton;

			if (imageButton != null && DeleteMail != null) {
				DeleteMail(sender, e);
			}
		}

		/// <summary>
		/// Same guard as OnUnblockMailClick, applied to ViewMail.
		/// </summary>
		private void OnViewMailClick(object sender, ImageClickEventArgs e) {
			ImageButton imageButton = sender as ImageButton;

			if (imageButton != null && ViewMail != null) {
				ViewMail(sender, e);
			}
		}

		private void CheckAllClick(object sender, ImageClickEventArgs e) {
			ManipulateCheckboxColumn(true);
		}

		private void UncheckAllClick(object sender, ImageClickEventArgs e) {
			ManipulateCheckboxColumn(false);
		}

		/// <summary>
		/// Sets Checked on the first control of cell 1 in every row. The checkbox sits at cell
		/// index 1 only when both the identifier and checkbox columns were added. The change is
		/// server-side control state, rendered in the response to the header click.
		/// </summary>
		private void ManipulateCheckboxColumn(bool checkboxState) {
			CheckBox checkbox;
			foreach (DataGridItem item in Items) {
				checkbox = (CheckBox)item.Cells[1].Controls[0];
				checkbox.Checked = checkboxState;
			}
		}

		/// <summary>
		/// Two image buttons inside a non-wrapping span, each wired to the handler given at
		/// construction.
		/// </summary>
		private sealed class CCheckboxHeaderTemplate : ITemplate {
			private readonly string _altTextCheckAll;

			private readonly string _altTextUncheckAll;

			private readonly ImageClickEventHandler _evtHandlerCheckAll;

			private readonly ImageClickEventHandler _evtHandlerUncheckAll;

			public CCheckboxHeaderTemplate(string altTextCheckAll, string altTextUncheckAll,
				ImageClickEventHandler evtHandlerCheckAll, ImageClickEventHandler evtHandlerUncheckAll) {
				_altTextCheckAll = altTextCheckAll;
				_altTextUncheckAll = altTextUncheckAll;
				_evtHandlerCheckAll = evtHandlerCheckAll;
				_evtHandlerUncheckAll = evtHandlerUncheckAll;
			}

			public void InstantiateIn(Control container) {
				ImageButton checkAllImageButton = new ImageButton();
				checkAllImageButton.Click += _evtHandlerCheckAll;
				checkAllImageButton.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.CheckboxChecked.gif", "image/gif");
				checkAllImageButton.AlternateText = _altTextCheckAll;
				checkAllImageButton.Style["padding-right"] = "5px;";

				ImageButton uncheckAllImageButton = new ImageButton();
				uncheckAllImageButton.Click += _evtHandlerUncheckAll;
				uncheckAllImageButton.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.CheckboxUnchecked.gif", "image/gif");
				uncheckAllImageButton.AlternateText = _altTextUncheckAll;
				uncheckAllImageButton.Style["padding-right"] = "5px;";

				// The span keeps the check-all and uncheck-all buttons on one line in the header
				// cell.
				container.Controls.Add(new LiteralControl("<span style=\"white-space:nowrap;\">"));
				container.Controls.Add(checkAllImageButton);
				container.Controls.Add(uncheckAllImageButton);
				container.Controls.Add(new LiteralControl("</span>"));
			}
		}

		private sealed class CTemplateHasAttachmentColumn : ITemplate {
			public CTemplateHasAttachmentColumn() {
			}

			public void InstantiateIn(Control container) {
				Image image = new Image();
				image.DataBinding += OnDataBinding;
				container.Controls.Add(image);
			}

			/// <summary>
			/// The image is hidden when the mail has no attachments, leaving the cell empty;
			/// otherwise it shows the attachment icon with no border.
			/// </summary>
			private void OnDataBinding(object sender, EventArgs e) {
				Image dataField = (Image)sender;
				// The control's NamingContainer is the DataGridItem of its row, which exposes the
				// bound data item.
				DataGridItem row = (DataGridItem)dataField.NamingContainer;
				// DataItem is cast with as, so a row bound to anything other than a
				// MailItemPrimitive ends in a NullReferenceException on the next line.
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;

				if (mailItem.HasAttachments) {
					dataField.ImageUrl = ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.hasAttachments.gif", "image/gif");
					dataField.Style["border-width"] = "0px;";
				} else {
					dataField.Visible = false;
				}
			}
		}

		private sealed class CTemplateFromColumn : ITemplate {
			public CTemplateFromColumn() {
			}

			public void InstantiateIn(Control container) {
				Literal literal = new Literal();
				literal.DataBinding += OnDataBinding;
				container.Controls.Add(literal);
			}

			private static void OnDataBinding(object sender, EventArgs e) {
				Literal literal = (Literal)sender;
				DataGridItem row = (DataGridItem)literal.NamingContainer;
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;

				// The sender is trimmed and then HTML-encoded, so surrounding whitespace is
				// dropped and markup characters render as text.
				literal.Text = HttpContext.Current.Server.HtmlEncode(mailItem.From.Trim());
			}
		}

		private sealed class CTemplateSubjectColumn : ITemplate {
			public CTemplateSubjectColumn() {
			}

			public void InstantiateIn(Control container) {
				Literal literal = new Literal();
				literal.DataBinding += OnDataBinding;
				container.Controls.Add(literal);
			}

			private static void OnDataBinding(object sender, EventArgs e) {
				Literal literal = (Literal)sender;
				DataGridItem row = (DataGridItem)literal.NamingContainer;
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;
				string text = mailItem.Subject.Trim();
				// Subjects of 50 or more characters are cut to 50 and get " (...)" appended, so a
				// 60-character subject renders as 56 characters. Trimming happens before the
				// length test, and encoding happens after truncation, so an entity such as &amp;
				// is never split.
				literal.Text = HttpContext.Current.Server.HtmlEncode(text.Length < MAX_SUBJECT_LENGTH ? text : text.Substring(0, MAX_SUBJECT_LENGTH) + " (...)");
			}
		}

		private sealed class CTemplateCreatetimeColumn : ITemplate {
			public CTemplateCreatetimeColumn() {
			}

			public void InstantiateIn(Control container) {
				Literal literal = new Literal();
				literal.DataBinding += OnDataBinding;
				container.Controls.Add(literal);
			}

			private static void OnDataBinding(object sender, EventArgs e) {
				Literal literal = (Literal)sender;
				DataGridItem row = (DataGridItem)literal.NamingContainer;
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;

				// Uses a 24-hour clock, so 9:05 PM shows as 21:05; the colon is the current
				// culture's time separator.
				literal.Text = mailItem.Received.ToString("yyyy-MM-dd HH:mm");
			}
		}

		private sealed class CTemplateCheckboxMailColumn : ITemplate {
			public CTemplateCheckboxMailColumn() {
			}

			public void InstantiateIn(Control container) {
				CheckBox checkbox = new CheckBox();
				checkbox.DataBinding += OnDataBinding;
				container.Controls.Add(checkbox);
			}

			private static void OnDataBinding(object sender, EventArgs e) {
				CheckBox checkbox = (CheckBox)sender;
				DataGridItem row = (DataGridItem)checkbox.NamingContainer;
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;

				// The identifier is written to the rendered input's value attribute, which
				// MailChecked reads through CheckboxEnabled.
				checkbox.InputAttributes.Add("value", mailItem.Identifier.ToString());
			}
		}

		/// <summary>
		/// Shared by the unblock, delete and view columns; each instance holds its own alternate
		/// text, image URL and click handler.
		/// </summary>
		private sealed class CTemplateMailButton : CDataGridTemplate {
			private readonly string _text;

			private readonly string _imageUrl;

			private readonly ImageClickEventHandler _evtHandler;

			public CTemplateMailButton(string text, string imageUrl, ImageClickEventHandler evtHandler) {
				_text = text;
				_imageUrl = imageUrl;
				_evtHandler = evtHandler;
			}

			public override void InstantiateIn(Control container) {
				ImageButton imageButton = new ImageButton();
				imageButton.AlternateText = _text;
				imageButton.ImageUrl = _imageUrl;
				imageButton.Click += _evtHandler;
				imageButton.DataBinding += OnDataBinding;
				imageButton.CssClass = "pngFix";

				container.Controls.Add(imageButton);
			}

			private static void OnDataBinding(object sender, EventArgs e) {
				ImageButton imageButton = sender as ImageButton;
				DataGridItem row = (DataGridItem)imageButton.NamingContainer;
				MailItemPrimitive mailItem = row.DataItem as MailItemPrimitive;

				// CommandArgument carries the row's Identifier, so UnblockMail, DeleteMail and
				// ViewMail subscribers can tell which mail was clicked.
				imageButton.CommandArgument = mailItem.Identifier.ToString();
			}
		}
	}
}
