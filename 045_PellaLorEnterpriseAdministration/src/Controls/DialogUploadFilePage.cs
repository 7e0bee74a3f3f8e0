namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Drawing;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using PellaLor.Enterprise.Tools.Security;
    using static PellaLor.Enterprise.Configuration;
    using System.IO;
    using System.Drawing.Imaging;

    /// <summary>
    /// This class is the page displayed in the modal dialog to upload an image.
    /// </summary>
    public class DialogUploadFilePage : DialogSecurePage
    {
        private const string TEXT_SECTION = "DialogUploadFilePage";
        ///<summary>
        /// Language strings for the page. Create new entries for the page or reuse generic entries from the DialogWindowBase class.
        ///</summary>
		private static readonly string[] TEXT = new string[] {"Please select a file to upload", "File had zero length", "Uploaded image format not supported", "Images must be maximum 80 x 20 pixels. If dimensions are larger the image will be scaled to fit.<br/><br/>The following image formats are supported: JPEG, GIF, PNG, BMP, TIFF"};
		
        /// <summary>
        /// Sets up the Language object for the subclass.
        /// </summary>
        protected override void GetLanguageText()
        {
            base.GetLanguageText(TEXT, TEXT_SECTION);
        }

        /// <summary>
        /// Sets the state of the controls on the page based on Administration AccessControl and the logged on user.
        /// </summary>
        /// <param name="adminAllowed"></param>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // Both buttons follow the same admin flag, including Cancel.
            _btnSave.Enabled = adminAllowed;
            _btnCancel.Enabled = adminAllowed;
        }

        #region Web Form Designer generated code
        /// <summary>
        /// This call is required by the ASP.NET Web Form Designer.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Controls are created before base.OnInit, matching the other dialog pages.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// The cancel button has the command name CANCEL and the save / ok button has the command name OK
        /// </summary>
        protected override void InitializeComponent()
        {
            ShouldPostback = false;
            base.InitializeComponent();

            _btnSave = new ExImageButton();
            ((System.Web.UI.Control)(this._btnSave)).ID = "_btnSave";
            this._btnSave.CommandName = "OK";
            _btnSave.Text = SecureQueryString["btnsavetxt"];
            this._btnSave.Click += new System.EventHandler(this.button_Click);

            _btnCancel = new ExImageButton();
            ((System.Web.UI.Control)(this._btnCancel)).ID = "_btnCancel";
            this._btnCancel.CommandName = "CANCEL";
            _btnCancel.Text = SecureQueryString["btncanceltxt"];
            this._btnCancel.Click += new System.EventHandler(this.button_Click);

            _btnUploadFile = new HtmlInputFile();
            _btnUploadFile.Accept = "image/jpeg,image/jpg,image/gif,image/bmp,image/emf,image/png,image/tiff,image/pjpeg";
            _btnUploadFile.Size = 40;
            _btnUploadFile.ID = "_btnUploadFile";

            _lblImportInfo = new Label();
            _lblImportInfo.Text = Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3]);

            _lblImportError = new Label();
            _lblImportError.Visible = false;

            // Panel design
            _theForm.Controls.Add(new LiteralControl("<TABLE cellSpacing=\"2\" cellPadding=\"0\" width=\"100%\" border=\"0\">"));
            _theForm.Controls.Add(new LiteralControl("<tr><td>"));
            _theForm.Controls.Add(_lblImportInfo);
            _theForm.Controls.Add(new LiteralControl("<p>"));
            _theForm.Controls.Add(_btnUploadFile);
            _theForm.Controls.Add(new LiteralControl("</p>"));
            _theForm.Controls.Add(_btnSave);
            _theForm.Controls.Add(new LiteralControl("&nbsp;"));
            _theForm.Controls.Add(_btnCancel);
            _theForm.Controls.Add(new LiteralControl("<br><br>"));
            
            _theForm.Controls.Add(_lblImportError);
            _theForm.Controls.Add(new LiteralControl("</td></tr></table>"));
        }

		#endregion

        /// <summary>
        /// Sets the state of the controls on the page based on Administration AccessControl and the logged on user.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Applies the admin state after the base pre-render.
            base.SetPageAdministrationState();
        }

        private void button_Click(object sender, EventArgs e)
        {
            bool isClose = false;
            ExImageButton button = sender as ExImageButton;
            // The command name set in InitializeComponent tells the two buttons apart.
            if (button.CommandName == "OK")
            {
                if (_btnUploadFile == null)
                {
                    _lblImportError.Text = "<span style=\"color:Red\">" + Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]) + "</span>";
                    _lblImportError.Visible = true;
                }
                else if (_btnUploadFile.PostedFile.ContentLength == 0)
                {
                    _lblImportError.Text = "<span style=\"color:Red\">" + Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1]) + "</span>";
                    _lblImportError.Visible = true;
                }
                else if (_btnUploadFile.Accept.IndexOf(_btnUploadFile.PostedFile.ContentType.ToLower()) == -1)
                {
                    _lblImportError.Text = "<span style=\"color:Red\">" + Web.Text.TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]) + "</span>";
                    _lblImportError.Visible = true;
                }
                else
                {
                    try
                    {
                        //resize if bigger than 80 x 20
                        Bitmap b = ConvertImage(new System.Drawing.Bitmap(_btnUploadFile.PostedFile.InputStream), 80, 20);
                        using (MemoryStream m = new MemoryStream())
                        {
                            b.Save(m, ImageFormat.Bmp);

                            // Add the uploaded file to the cache
                            string cacheKey = "SEMTOOLBAR_IMAGE_TEMPORARY" + System.Web.HttpContext.Current.User.Identity.Name;
                            // Removed first because Cache.Add does not replace an existing entry,
                            // so a new upload would otherwise be lost.
                            System.Web.HttpContext.Current.Cache.Remove(cacheKey);
                            // Stored under the signed-in user's key with a ten-minute sliding expiry.
                            // GetBuffer can include unused bytes past the image length.
                            System.Web.HttpContext.Current.Cache.Add(cacheKey, m.GetBuffer(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), System.Web.Caching.CacheItemPriority.High, null);
                        }
                        isClose = true;
                        // Set only after a successful upload so the dialog posts back when
                        // closing.
                        ShouldPostback = true;
                    }
                    catch (Exception ex)
                    {
                        // The exception message is shown to the user inside the error label.
                        _lblImportError.Text = "<span style=\"color:Red\">" + ex.Message + "</span>";
                        _lblImportError.Visible = true;
                    }
                }
            }
            else
            {
                // Cancel closes with no validation.
                isClose = true;
            }
            if (isClose)
                Close(button.CommandName);
        }

        private Bitmap ConvertImage(Bitmap source, int MaxWidth, int MaxHeight)
        {
            int newHeight = source.Height;
            int newWidth = source.Width;

            bool isResize = false;

            // Width is fitted first and the height then scaled; for example 160 x 30 becomes 80 x
            // 15, which already fits within 20.
            if (newWidth > MaxWidth)
            {
                newHeight = (int)(newHeight * ((float)MaxWidth / (float)newWidth));
                newWidth = MaxWidth;
                isResize = true;
            }
            // A second pass fits height; for example 40 x 60 becomes 13 x 20, because the int cast
            // truncates 13.3.
            if (newHeight > MaxHeight)
            {
                newWidth = (int)(newWidth * ((float)MaxHeight / (float)newHeight));
                newHeight = MaxHeight;
                isResize = true;
            }
            // When no resize is needed, the source bitmap itself is returned with no copy made.
            if (isResize)
                return new Bitmap(source, new Size(newWidth, newHeight));
            else
                return source;
        }

        protected Label _lblImportError;
        protected System.Web.UI.HtmlControls.HtmlInputFile _btnUploadFile;
        protected ExImageButton _btnSave;
        protected ExImageButton _btnCancel;
        protected System.Web.UI.WebControls.Label _lblImportInfo;


    }
}
