/*
 * Lets a user upload a resource file through a modal dialog, and streams cached attachment data
 * back to the browser. The dialog builds a file input with Cancel and upload buttons. On upload it
 * rejects an empty or over-limit file with an inline red message; otherwise it closes with
 * DIALOG_RESULT_UPLOAD_SUCCESS, after which the caller reads FileContent, FileName and MimeType.
 * The separate HTTP handler looks up a WhitelistAttachmentContentEntry by the cid request value,
 * removes it from the plugin cache and writes its bytes either inline or as a download. Any
 * failure in the handler gives a 404 response.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.Content.Web
{
    public sealed class ModalDialogUploadResource : SecureModalDialog
    {
        #region | Const |

        private const int DEFAULT_WIDTH_IN_PIXELS = 350;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 220;
        private const int CTRL_IMPORT_FILE_SIZE = 40;

        /// <summary>
        /// Upload limit in kilobytes. _btnUpload_Click multiplies it by 1024, which gives 512,000
        /// bytes.
        /// </summary>
        internal const int DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES = 500;
        /// <summary>
        /// Result passed to Close after a valid upload. Cancel closes without it, which lets the
        /// caller tell the two cases apart.
        /// </summary>
        public const string DIALOG_RESULT_UPLOAD_SUCCESS = "SUCCESS";

        #endregion

        #region | Variables |

        private HtmlInputFile _ctrlInputFile;
        private ExImageButton _btnUpload;
        private ExImageButton _btnCancelChanges;
        private LiteralControl _litErrorMessage;
        #endregion

        #region | Constructor |

        public ModalDialogUploadResource()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region | Properties |

        /// <summary>
        /// Reads ContentLength bytes from the posted file's stream into an ASCIIStringBuffer and
        /// returns GetBufferCopy; the using block disposes the buffer afterwards. Meant to be read
        /// after the dialog closes with DIALOG_RESULT_UPLOAD_SUCCESS, when a non-empty file has
        /// passed the size checks.
        /// </summary>
        public byte[] FileContent
        {
            get
            {
                using (ASCIIStringBuffer _buffer = new ASCIIStringBuffer(
                    _ctrlInputFile.PostedFile.InputStream, _ctrlInputFile.PostedFile.ContentLength))
                {
                    return _buffer.GetBufferCopy();
                }
            }
        }

        public string FileName
        {
            // GetFileName drops any directory part sent by the browser, so "C:\docs\list.txt"
            // becomes "list.txt".
            get { return System.IO.Path.GetFileName(_ctrlInputFile.PostedFile.FileName); }
        }

        public string MimeType
        {
            // This is the content type sent by the browser, and it is not checked against the
            // file's bytes.
            get { return _ctrlInputFile.PostedFile.ContentType; }
        }

        #endregion

        #region | Internal and protected methods |

        protected override void BuildPage()
        {
            _litErrorMessage = new LiteralControl();
            _litErrorMessage.ID = "_litErrorMessage";

            _ctrlInputFile = new HtmlInputFile();
            _ctrlInputFile.ID = "_ctrlInputFile";
            _ctrlInputFile.Size = CTRL_IMPORT_FILE_SIZE;

            _btnUpload = new ExImageButton();
            _btnUpload.ID = "_btnUpload";
            _btnUpload.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.CommonPhras.Browse);
            _btnUpload.Click += new EventHandler(_btnUpload_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.CommonPhras.Cancel);
            _btnCancelChanges.Click += new EventHandler(_btnCancelChanges_Click);
            // Build
            Controls.Add(new LiteralControl(
                "<table cellspacing=\"4\" cellpadding=\"4\" style=\"width:100%;border-width:0px;white-space:normal;\">"));
            // Placed straight after the table opening, so that an error row set by SetErrorMessage
            // appears above the file input.
            Controls.Add(_litErrorMessage);
            Controls.Add(new LiteralControl(
                "<tr><td style=\"vertical-align:top;\">" + ContentFilterTextResources.GetText(LanguageID,
                ContentFilterTextResources.Phrase.SelectAResourceFileYouWantToInspect) + "<br/><br/>"));
            Controls.Add(_ctrlInputFile);
            Controls.Add(new LiteralControl(
                "</td></tr><tr><td style=\"padding-top:5px;padding-bottom:5px;padding-right:40px;float:right;\">"));
            Controls.Add(_btnCancelChanges);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnUpload);
            Controls.Add(new LiteralControl("</td></tr></table>"));
        }
        #endregion

        #region | Event handlers |

        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _btnUpload_Click(object sender, EventArgs e)
        {
            if (_ctrlInputFile == null)
            {
                SetErrorMessage(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Phrase.SelectAFile));
                return;
            }

            // A length of zero means either no file was chosen or the file is empty, and both
            // cases get the same prompt.
            if (_ctrlInputFile.PostedFile.ContentLength == 0)
            {
                SetErrorMessage(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Phrase.SelectAFile));
                return;
            }

            // The limit is checked in bytes: a 512,000-byte file passes and a 512,001-byte file is
            // rejected.
            if (_ctrlInputFile.PostedFile.ContentLength > DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES * 1024)
            {
                SetErrorMessage(ContentFilterTextResources.GetText(LanguageID,
                    ContentFilterTextResources.Phrase.SelectedFileExceededTheMaximumUploadSize));
                return;
            }

            Close(DIALOG_RESULT_UPLOAD_SUCCESS);
        }
        #endregion

        #region | Help methods |

        private void SetErrorMessage(string message)
        {
            // Writes a complete table row, because this literal sits between the table tag and the
            // first row.
            _litErrorMessage.Text = "<tr><td style=\"color:#ff0000;\">" + message + "</td></tr>";
        }
        #endregion
    }

    #region | ContentFilterAdministrationResourceStreamer |

    public sealed class ContentFilterAdministrationResourceStreamer : IHttpHandler
    {
        public ContentFilterAdministrationResourceStreamer()
        {
        }
        #region | IHttpHandler members |

        /// <summary>
        /// The handler keeps no per-request state in fields, so one instance can serve several
        /// requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;

            try
            {
                string cacheID = context.Request["cid"];
                if (!string.IsNullOrEmpty(cacheID))
                {
                    WhitelistAttachmentContentEntry cachedItem = PluginCacheManager.GetFromCache(cacheID)
                        as WhitelistAttachmentContentEntry;

                    if (cachedItem != null)
                    {
                        // The entry is removed before it is written, so each cid can be fetched
                        // only once and a second request for it gets a 404.
                        PluginCacheManager.ClearCacheKey(cacheID);

                        // Tells browsers and proxies not to cache this one-time download.
                        response.Cache.SetCacheability(HttpCacheability.NoCache);

                        // Displayable entries are sent with their own MIME type so the browser can
                        // show them inline. Other entries are sent as octet-stream with an
                        // attachment disposition, which makes the browser save the file under
                        // AttachmentFilename.
                        if (cachedItem.Displayable)
                        {
                            response.ContentType = cachedItem.MimeType;
                        }
                        else
                        {
                            response.ContentType = "application/octet-stream";
                            response.AppendHeader("Content-Disposition", "attachment; filename=" + cachedItem.AttachmentFilename);
                        }

                        Stream output = response.OutputStream;
                        output.Write(cachedItem.AttachmentData, 0, cachedItem.AttachmentData.Length);
                        output.Flush();
                    }
                    else
                    {
                        // A missing entry and an entry of another type both end up here, because
                        // the as-cast yields null in either case.
                        throw new Exception("cache data missing");
                    }
                }
                else
                {
                    throw new Exception("cacheID missing");
                }
            }
            catch (Exception)
            {
                // Every failure, including the two exceptions thrown above, becomes a 404 Not
                // Found.
                response.StatusCode = HttpErrorCodeEnum.Not_Found.Value;
                response.StatusDescription = HttpErrorCodeEnum.Not_Found.ToString();
            }

            // Ends the request here and skips the later pipeline events.
            context.ApplicationInstance.CompleteRequest();
        }

        #endregion
    }

    #endregion
}
