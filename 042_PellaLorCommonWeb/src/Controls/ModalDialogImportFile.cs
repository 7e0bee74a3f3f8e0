/*
 * A modal dialog that lets the user upload a text file and split it into entries. BuildPage sets
 * the title and adds the layout from BuildImportLayout: an error row, the file input, cancel and
 * import buttons, separator radio buttons and, when enabled, append or overwrite buttons. The
 * import click reads the posted file, splits it by the chosen separator into ImportedLines and
 * closes with a result string naming the import mode, so an OnModalDialogClose handler can read
 * both. Errors before reading show a message and keep the dialog open; errors while reading close
 * it with a null result.
 */
using System;

using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;

namespace PellaLor.Common.Web.Controls
{
    public class ModalDialogImportFile : SecureModalDialog
    {        
        #region Private Constans

        /// <summary>
        /// These replace the base default of 300 by 300 through the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 350;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 220;

        private const int CTRL_IMPORT_FILE_SIZE = 40;

        /// <summary>
        /// Group names make each set of radio buttons mutually exclusive in the browser: one group
        /// for the separator and one for the import mode.
        /// </summary>
        private const string RADIOBUTTON_GROUP_SEPARATOR = "RDBGRPSEPARATOR";
        private const string RADIOBUTTON_GROUP_IMPORT_TYPE = "RDBGRPIMPTYPE";

        #endregion

        #region Public Constans

        /// <summary>
        /// Result strings handed to Close: RESULT when the mode options are hidden, otherwise
        /// APPEND or OVERWRITE according to the checked button.
        /// </summary>
        public const string DIALOG_RESULT = "RESULT";
        public const string DIALOG_RESULT_IMPORT_APPEND = "APPEND";
        public const string DIALOG_RESULT_IMPORT_OVERWRITE = "OVERWRITE";

        #endregion

        #region Protected Variables

        /// <summary>
        /// Null until an import succeeds. It is set by the click handler and left in place by
        /// Close, so it stays readable after the children are cleared.
        /// </summary>
        protected string[] _lines;

        protected LiteralControl _errorMsg;

        // Our controls
        protected HtmlInputFile _ctrlInputFile;
        protected RadioButton _rdbSeparatorNewLine;
        protected RadioButton _rdbSeparatorSemicolon;
        protected RadioButton _rdbSeparatorComma;
        protected RadioButton _rdbImportTypeAppend;
        protected RadioButton _rdbImportTypeOverwrite;

        #endregion

        #region Private Variables

        private ExImageButton _btnImportFile;
        /// <summary>
        /// Wired to the import and cancel handlers in BuildImportLayout; cancel closes with a null
        /// result.
        /// </summary>
        private ExImageButton _btnCancel;

        /// <summary>
        /// Read both when the layout is built and when import is clicked, so it must be set before
        /// child controls are created and keep the same value on postback. When false, the
        /// import-mode buttons are never created.
        /// </summary>
        private bool _showImportOverwriteSettings = true;
        
        #endregion

        #region Constructor

        public ModalDialogImportFile()
        {
            Width = DEFAULT_WIDTH_IN_PIXELS;
            Height = DEFAULT_HEIGHT_IN_PIXELS;
        }

        #endregion

        #region Public Properties

        public String[] ImportedLines
        {
            get { return this._lines; }
        }

        /// <summary>
        /// Kept in view state for the caller; it is cleared with the rest of view state when the
        /// dialog closes with ClearControlOnClose set.
        /// </summary>
        public string CommandArgument
        {
            get { return ViewState["CommandArgument"] as string; }
            set { ViewState["CommandArgument"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show import overwrite settings].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show import overwrite settings]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowImportOverwriteSettings
        {
            set
            {
                this._showImportOverwriteSettings = value;
            }
            get
            {
                return this._showImportOverwriteSettings;
            }
        }
        #endregion

        #region Protected Methods


        /// <summary>
        /// Create controls for import layout
        /// </summary>
        /// <returns>core controls for import layout</returns>
        protected Control BuildImportLayout()
        {
            // Every import control goes into this one container, which BuildPage adds to the
            // dialog body.
            var _plcImport = new Control();
            _plcImport.ID = "plcImport";

            // create our controls

            _errorMsg = new LiteralControl("");

            // Create import button
            _btnImportFile = new ExImageButton();
            _btnImportFile.ID = "_btnImportFile";
            _btnImportFile.Text = Resources.Text.ModalDialogImportFileTextResource.GetText(
                this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.COMMON_BUTTON_IMPORT);
            _btnImportFile.Click += new EventHandler(_btnImportFile_Click);

            // Create cancel button
            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, Common.Resources.Text.CommonPhrases.ID.Cancel);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);


            _ctrlInputFile = new HtmlInputFile();
            _ctrlInputFile.ID = "_ctrlInputFile";
            _ctrlInputFile.Size = CTRL_IMPORT_FILE_SIZE;

            // Separator control
            _rdbSeparatorNewLine = new RadioButton();
            _rdbSeparatorNewLine.ID = "_rdbSeparatorNewLine";
            _rdbSeparatorNewLine.GroupName = RADIOBUTTON_GROUP_SEPARATOR;
            // The three separator labels come from one multi-entry resource; entries 0, 1 and 2
            // must stay in the order new line, semicolon, comma to match these buttons.
            _rdbSeparatorNewLine.Text = Resources.Text.ModalDialogImportFileTextResource.GetMultipleEntryText(
                this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_SEPARATOR)[0];

            _rdbSeparatorSemicolon = new RadioButton();
            _rdbSeparatorSemicolon.ID = "_rdbSeparatorSemicolon";
            _rdbSeparatorSemicolon.GroupName = RADIOBUTTON_GROUP_SEPARATOR;
            _rdbSeparatorSemicolon.Text = Resources.Text.ModalDialogImportFileTextResource.GetMultipleEntryText(
                this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_SEPARATOR)[1];
            // Semicolon is the separator preselected on first display.
            _rdbSeparatorSemicolon.Checked = true;

            _rdbSeparatorComma = new RadioButton();
            _rdbSeparatorComma.ID = "_rdbSeparatorComma";
            _rdbSeparatorComma.GroupName = RADIOBUTTON_GROUP_SEPARATOR;
            _rdbSeparatorComma.Text = Resources.Text.ModalDialogImportFileTextResource.GetMultipleEntryText(
                this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_SEPARATOR)[2];


            if (this._showImportOverwriteSettings)
            {
                // overwrite settings control
                _rdbImportTypeAppend = new RadioButton();
                _rdbImportTypeAppend.ID = "_rdbImportTypeAppend";
                _rdbImportTypeAppend.GroupName = RADIOBUTTON_GROUP_IMPORT_TYPE;
                _rdbImportTypeAppend.Text = Resources.Text.ModalDialogImportFileTextResource.GetText(
                    this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_OVERWRITE_OPTIONS);
                // Append is preselected, so overwrite needs an explicit choice.
                _rdbImportTypeAppend.Checked = true;

                _rdbImportTypeOverwrite = new RadioButton();
                _rdbImportTypeOverwrite.ID = "_rdbImportTypeOverwrite";
                _rdbImportTypeOverwrite.GroupName = RADIOBUTTON_GROUP_IMPORT_TYPE;
                _rdbImportTypeOverwrite.Text = Resources.Text.ModalDialogImportFileTextResource.GetText(
                    this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_OVERWRITE_DESTRUCTIVE_OPTIONS);
            }

            _plcImport.Controls.Add(new LiteralControl("<div id=\"import_dialog\">"));
            _plcImport.Controls.Add(new LiteralControl("<table cellspacing=\"4\" cellpadding=\"4\" style=\"width:100%;border-width:0px;\">"));

            // The error literal sits directly inside the table, so SetErrorMessage writes a whole
            // table row into it.
            _plcImport.Controls.Add(this._errorMsg);

            _plcImport.Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><b>" + Resources.Text.ModalDialogImportFileTextResource.GetText(
                this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_LOCATION) + "</b></br/>"));
            _plcImport.Controls.Add(_ctrlInputFile);

            _plcImport.Controls.Add(new LiteralControl(
                @"</td></tr><tr><td style=""padding-top:5px;padding-bottom:5px;padding-right:40px;"" colspan=""2"" align=""right"">"));

            // Close the controls
            _plcImport.Controls.Add(this._btnCancel);
            _plcImport.Controls.Add(new LiteralControl("&nbsp;"));
            _plcImport.Controls.Add(this._btnImportFile);

            _plcImport.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"vertical-align:top;\">" +
                Resources.Text.ModalDialogImportFileTextResource.GetText(this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_SEPARATOR_HEADER) + ":<br/>"));

            _plcImport.Controls.Add(this._rdbSeparatorNewLine);
            _plcImport.Controls.Add(new LiteralControl("<br/>"));
            _plcImport.Controls.Add(this._rdbSeparatorSemicolon);
            _plcImport.Controls.Add(new LiteralControl("<br/>"));
            _plcImport.Controls.Add(this._rdbSeparatorComma);

            _plcImport.Controls.Add(new LiteralControl("</td><td style=\"vertical-align:top;\">"));

            
            // Added only when the buttons were created above; otherwise the right cell stays
            // empty.
            if (this._showImportOverwriteSettings)
            {
                _plcImport.Controls.Add(new LiteralControl(
                    Resources.Text.ModalDialogImportFileTextResource.GetText(this.LanguageID,
                    Resources.Text.ModalDialogImportFileTextResource.IMPORT_OVERWRITE_HEADER) + ":<br/>"));

                _plcImport.Controls.Add(this._rdbImportTypeAppend);
                _plcImport.Controls.Add(new LiteralControl("<br/>"));
                _plcImport.Controls.Add(this._rdbImportTypeOverwrite);
            }

            _plcImport.Controls.Add(new LiteralControl("</td></tr></table>"));
            _plcImport.Controls.Add(new LiteralControl("</div>"));

            return _plcImport;
        }

        #endregion

        #region Builds the layout of the dialog

        protected override void BuildPage()
        {
            // The title reuses the import button text.
            Title = Resources.Text.ModalDialogImportFileTextResource.GetText(LanguageID,
                Resources.Text.ModalDialogImportFileTextResource.COMMON_BUTTON_IMPORT);
            this.Controls.Add(this.BuildImportLayout());
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the Close event of the _btnClose control to close the
        /// dialog.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the Import event of the _btnImport control to handle
        /// import handling.
        /// </summary>
        private void _btnImportFile_Click(object sender, EventArgs e)
        {
            // Reports a missing file input with the input-failure message, and the dialog stays
            // open.
            if (this._ctrlInputFile == null)
            {
                this.SetErrorMessage(Resources.Text.ModalDialogImportFileTextResource.GetText(
                    this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_INDPUT_FAIL));
                return;
            }

            // PostedFile is null when no file was posted; that case also shows the empty-file
            // message.
            if (_ctrlInputFile.PostedFile == null || _ctrlInputFile.PostedFile.ContentLength == 0)
            {
                this.SetErrorMessage(Resources.Text.ModalDialogImportFileTextResource.GetText(
                    this.LanguageID, Resources.Text.ModalDialogImportFileTextResource.IMPORT_EMPTY_FILE));
                return;
            }

            StreamReader sr = null;
            try
            {
                // Passing true lets the reader detect the encoding from a byte order mark; without
                // one, it reads the stream as UTF-8.
                sr = new StreamReader(_ctrlInputFile.PostedFile.InputStream, true);
                string input = sr.ReadToEnd();
                // Apply separator
                if (_rdbSeparatorComma.Checked)
                {
                    // RemoveEmptyEntries drops empty pieces but keeps surrounding spaces: "a,
                    // b,,c," gives "a", " b" and "c".
                    this._lines = input.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else if (this._rdbSeparatorNewLine.Checked)
                {
                    // Splitting on both characters handles CRLF, LF and CR endings: "x\r\ny\n"
                    // gives "x" and "y" because the empty piece between CR and LF is removed.
                    this._lines = input.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else if (this._rdbSeparatorSemicolon.Checked)
                {
                    this._lines = input.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                // When the mode options are hidden, the import-mode buttons are null, so this
                // check comes first. base.Close calls ModalDialog.Close directly, bypassing any
                // Close override in a class derived from this one.
                if (!this._showImportOverwriteSettings)
                {
                    base.Close(ModalDialogImportFile.DIALOG_RESULT);
                }
                else if (this._rdbImportTypeAppend.Checked)
                {
                    base.Close(ModalDialogImportFile.DIALOG_RESULT_IMPORT_APPEND);
                }
                else if (this._rdbImportTypeOverwrite.Checked)
                {
                    base.Close(ModalDialogImportFile.DIALOG_RESULT_IMPORT_OVERWRITE);
                }
                else
                {
                    // When neither mode button is checked, the dialog closes with a null result.
                    base.Close();
                }
            }
            catch
            {
                // Any failure while reading or splitting closes the dialog with a null result and
                // no message; _lines keeps whatever was set before the failure.
                base.Close();
            }
            finally
            {
                if (sr != null)
                {
                    // Closing the reader also closes the posted file's input stream.
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
            }
        }

        #endregion

        #region Message Handling

        /// <summary>
        /// Shows an error message in the dialog
        /// </summary>
        /// <param name="message">the error message</param>
        private void SetErrorMessage(string message)
        {
            // Replaces any earlier message, so only the latest one shows, as a red row in the
            // dialog's table.
            this._errorMsg.Text = "<tr><td style=\"color:#ff0000;\">" + message + "</td></tr>";
        }

        #endregion
    }
}
