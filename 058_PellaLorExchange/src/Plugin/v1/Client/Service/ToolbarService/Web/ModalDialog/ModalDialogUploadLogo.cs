/*
 * Shows a small modal dialog that lets the user pick one file and either cancel or upload it.
 * BuildPage creates the file input, the two buttons and an error placeholder, and lays them out
 * with literal HTML table markup. Clicking upload checks that a non-empty file was posted. If it
 * was not, a red error row is written into the placeholder and the dialog stays open; otherwise
 * the dialog closes with the success result. The caller then reads FileContent, which depends on
 * the controls BuildPage created.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Web.ModalDialog
{
    /// <summary>
    /// ModalDialogUploadLogo
    /// </summary>
    public sealed class ModalDialogUploadLogo : SecureModalDialog
    {
        private const int DEFAULT_WIDTH_IN_PIXELS = 350;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 220;
        private const int CTRL_IMPORT_FILE_SIZE = 40;

        private HtmlInputFile _ctrlInputFile;
        private ExImageButton _btnUpload;
        private ExImageButton _btnCancelChanges;
        private LiteralControl _litErrorMessage;

        public const string DIALOG_RESULT_UPLOAD_SUCCESS = "SUCCESS";
        // the name the toolbar service's administration gives it
        public const string DIALOGRESULT_SUCCESS = DIALOG_RESULT_UPLOAD_SUCCESS;

        /// <summary>
        /// ModalDialogUploadLogo => Constructor
        /// </summary>
        public ModalDialogUploadLogo()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        /// <summary>
        /// Get the file content
        /// </summary>
        public byte[] FileContent
        {
            get {
                // Each read wraps the posted upload stream, sized by its declared ContentLength,
                // and disposes the wrapper before the getter returns. It therefore needs BuildPage
                // to have run and a file to have been posted.
                using (ASCIIStringBuffer buffer = new ASCIIStringBuffer(_ctrlInputFile.PostedFile.InputStream, _ctrlInputFile.PostedFile.ContentLength)) {
                    return buffer.GetBufferCopy();
                }
            }
        }

        /// <summary>
        /// BuildPage
        /// </summary>
        protected override void BuildPage()
        {
            _litErrorMessage = new LiteralControl();
            _litErrorMessage.ID = "_litErrorMessage";

            _ctrlInputFile = new HtmlInputFile();
            _ctrlInputFile.ID = "_ctrlInputFile";
            _ctrlInputFile.Size = CTRL_IMPORT_FILE_SIZE;

            _btnUpload = new ExImageButton();
            _btnUpload.ID = "_btnUpload";
            _btnUpload.Text = CommonPhrases.GetText(LanguageID, 190);
            _btnUpload.Click += new System.EventHandler(_btnUpload_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = CommonPhrases.GetText(LanguageID, 1);
            _btnCancelChanges.Click += new System.EventHandler(_btnCancelChanges_Click);

            Controls.Add(new LiteralControl("<table cellspacing=\"4\" cellpadding=\"4\" "
                                           + "style=\"width:100%;border-width:0px;white-space:normal;\">"));
            // The error literal sits right after the opening table tag, so the row written by
            // SetErrorMessage becomes the table's first row. Until then it is empty and renders
            // nothing.
            Controls.Add(_litErrorMessage);
            Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">" + ToolbarServiceTextResource.GetText(LanguageID, ToolbarServiceTextResource.TextIDUploadDescription) + "<br/><br/>"));
            Controls.Add(_ctrlInputFile);
            // Closes the description cell and opens a second, right-floated row that holds the
            // cancel and upload buttons.
            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding-top:5px;padding-bottom:5px;padding-right:40px;float:right;\">"));
            Controls.Add(_btnCancelChanges);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnUpload);
            Controls.Add(new LiteralControl("</td></tr></table>"));
        }

        /// <summary>
        /// _btnCancelChanges_Click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.EventArgs</param>
        private void _btnCancelChanges_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// _btnUpload_Click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.EventArgs</param>
        private void _btnUpload_Click(object sender, System.EventArgs e)
        {
            // A missing input control and an empty upload both produce the same failure text, and
            // in each case the dialog stays open so the user can try again.
            if(_ctrlInputFile == null) {
                SetErrorMessage(ToolbarServiceTextResource.GetText(LanguageID, ToolbarServiceTextResource.TextIDFailedToUploadFile));
                return;
            }
            
            // A posted file of zero bytes is rejected here, so a successful close always comes
            // with at least one byte of content.
            if(_ctrlInputFile.PostedFile.ContentLength == 0) {
                SetErrorMessage(ToolbarServiceTextResource.GetText(LanguageID, ToolbarServiceTextResource.TextIDFailedToUploadFile));
                return;
            }

            // The success result tells the caller that FileContent can now be read.
            Close(DIALOG_RESULT_UPLOAD_SUCCESS);
        }

        /// <summary>
        /// SetErrorMessage
        /// </summary>
        /// <param name="message">string</param>
        private void SetErrorMessage(string message)
        {
            // The message is wrapped as a full table row with red text to fit where the literal is
            // placed. It is inserted into the markup as given.
            _litErrorMessage.Text = "<tr><td style=\"color:#ff0000;\">" + message + "</td></tr>";
        }
    }
}
