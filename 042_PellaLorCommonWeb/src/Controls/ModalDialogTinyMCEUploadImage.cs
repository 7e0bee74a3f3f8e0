/*
 * Shows a modal dialog in which the user picks one image file to upload, with an error row, a file
 * input and Cancel and OK buttons laid out in a table. BuildPage creates the controls and wires
 * the two click handlers. The OK handler closes the dialog with DIALOG_RESULT_UPLOAD_SUCCESS only
 * when a non-empty file was posted; otherwise it writes an error into the first table row and
 * leaves the dialog open. After a successful close, the caller reads FileContent, FileName and
 * MimeType, which all read from the file input's posted file, so they need BuildPage to have run
 * and a file to be posted.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Controls.Resources.Text;
using PellaLor.Common.Security;
using PellaLor.Common.Net;
using System.Web.UI.HtmlControls;
using System.IO;

namespace PellaLor.Common.Web.Controls
{
    ///<summary>
    ///Modal dialog that lets the user pick an image file to upload from a TinyMCE window.
    ///The posted file is exposed through FileContent, FileName and MimeType.
    ///</summary>
    public sealed class ModalDialogTinyMCEUploadImage : SecureModalDialog
    {
        #region Constants
        /// <summary>
        /// Width and height applied in the constructor, giving a 350 by 220 pixel dialog.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 350;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 220;
        /// <summary>
        /// Size attribute of the file input, which sets how wide its text box is in characters.
        /// </summary>
        private const int CTRL_IMPORT_FILE_SIZE = 40;
        internal const int DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES = 500;        
        /// <summary>
        /// Result passed to Close when the upload succeeds, so a caller can compare against it
        /// before reading the file properties.
        /// </summary>
        public const string DIALOG_RESULT_UPLOAD_SUCCESS = "SUCCESS";
        #endregion

        #region Fields
        private HtmlInputFile _ctrlInputFile = null;
        private ExImageButton _btnUpload = null;
        private ExImageButton _btnCancelChanges = null;
        private LiteralControl _litErrorMessage = null;
        #endregion

        #region Constructor
        public ModalDialogTinyMCEUploadImage()
        {
            this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }
        #endregion

        #region Properties
        public byte[] FileContent
        {
            get
            {
                // Reads ContentLength bytes of the posted stream into the buffer and returns the
                // result of GetBufferCopy; the using block disposes the buffer after the copy is
                // taken.
                using (ASCIIStringBuffer sb = new ASCIIStringBuffer(_ctrlInputFile.PostedFile.InputStream, _ctrlInputFile.PostedFile.ContentLength))
                {
                    return sb.GetBufferCopy();
                }
            }
        }

        public string FileName
        {
            // Path.GetFileName removes any directory part the client sent with the name, so
            // "C:\pics\a.png" gives "a.png".
            get { return Path.GetFileName(_ctrlInputFile.PostedFile.FileName); }
        }

        public string MimeType
        {
            // Content type as reported by the client with the upload.
            get { return _ctrlInputFile.PostedFile.ContentType; }
        }
        #endregion

        #region Implementations
        protected override void BuildPage()
        {
            // The fixed IDs let posted data and button clicks map back to the same controls on
            // postback.
            _litErrorMessage = new LiteralControl();
            _litErrorMessage.ID = "_litErrorMessage";

            _ctrlInputFile = new HtmlInputFile();
            _ctrlInputFile.ID = "_ctrlInputFile";
            _ctrlInputFile.Size = CTRL_IMPORT_FILE_SIZE;

            this._btnUpload = new ExImageButton();
            this._btnUpload.ID = "_btnUpload";
            this._btnUpload.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, (int)Common.Resources.Text.CommonPhrases.EnumText.Ok);
            this._btnUpload.Click += new EventHandler(_btnUpload_Click);

            this._btnCancelChanges = new ExImageButton();
            this._btnCancelChanges.ID = "_btnCancelChanges";
            this._btnCancelChanges.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, (int)Common.Resources.Text.CommonPhrases.EnumText.Cancel);
            this._btnCancelChanges.Click += new EventHandler(_btnCancelChanges_Click);

            this.Title = Common.Resources.Text.CommonPhrases.GetText(LanguageID, (int)Common.Resources.Text.CommonPhrases.EnumText.UploadImage);

            this.Controls.Add(new LiteralControl("<table cellspacing=\"4\" cellpadding=\"4\" style=\"width:100%;border-width:0px;white-space:normal;\">"));
            // Placed straight inside the table, so the row markup written by SetErrorMessage
            // becomes the first row; it renders nothing until an error is set.
            this.Controls.Add(_litErrorMessage);
            
            this.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;\">"
                + ModalDialogImportFileTextResource.GetText(LanguageID, (int)ModalDialogImportFileTextResource.EnumText.ImportFile) 
                + "<br/><br/>"));
            this.Controls.Add(_ctrlInputFile);
           
            this.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding-top:5px;padding-bottom:5px;padding-right:40px;float:right;\">"));
            
            this.Controls.Add(this._btnCancelChanges);
            this.Controls.Add(new LiteralControl("&nbsp;"));
            this.Controls.Add(this._btnUpload);

            this.Controls.Add(new LiteralControl("</td></tr></table>"));
        }
        #endregion
        #region EventHandling
        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            // Closes without a result, so the success value is never reported on cancel.
            Close();
        }

        private void _btnUpload_Click(object sender, EventArgs e)
        {
            if (_ctrlInputFile == null)
            {
                SetErrorMessage(ModalDialogImportFileTextResource.GetText(LanguageID, (int)ModalDialogImportFileTextResource.EnumText.NoFileSelected));
                return;
            }

            // A length of zero covers both no file chosen and an empty file, and both show the
            // NoFileSelected message.
            if (_ctrlInputFile.PostedFile.ContentLength == 0)
            {
                SetErrorMessage(ModalDialogImportFileTextResource.GetText(LanguageID, (int)ModalDialogImportFileTextResource.EnumText.NoFileSelected));
                return;
            }

            Close(DIALOG_RESULT_UPLOAD_SUCCESS);
        }
        #endregion

        private void SetErrorMessage(string message)
        {
            // Wraps the message in a red table row because the literal sits directly inside the
            // table element.
            _litErrorMessage.Text = "<tr><td style=\"color:#ff0000;\">" + message + "</td></tr>";
        }
    }
}
