/*
 * Shows a modal dialog that asks for the network name or IP address of a server to add to the
 * cluster. BuildPage creates the tab control, the address box and the Save/Cancel buttons, and
 * lays them out as HTML tables with the buttons in the dialog's bottom-right cell. When the dialog
 * is being initialised, the Load handler forces the controls to exist and clears the box. Save
 * checks that the trimmed text is neither empty nor the watermark, and writes a red error row
 * inside the form on failure. Both buttons close the dialog through the Close override, which
 * first empties the control tree.
 */
using System;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Controls.Administration;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogAddClusterServer : SecureModalDialog, PellaLor.SMTP.Resources.Text.ISMTPTextSection
    {
        #region | Private constants |

        /// <summary>
        /// The dialog size is fixed in the constructor from these pixel values.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;

        private const string TEXT_SECTION = "SMTPModalDialogAddClusterServer";
        /// <summary>
        /// Each index here matches the text id passed to TextResource.GetText, and the entry is
        /// used as the fallback text for that id.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
		    /* 0 */ "Add Cluster Server",
            /* 1 */ "New Cluster Server",
            /* 2 */ "Enter network name or IP address of server to add to cluster",
            /* 3 */ "Address of server",
            /* 4 */ "Please enter the address of the server"
        };

        #endregion

        #region | Private fields |

        /// <summary>
        /// Starts as empty text and is filled by SetErrorMessage. Because of where it is placed, it
        /// renders as its own table row above the address row.
        /// </summary>
        private LiteralControl    _errorMessage;

        private TabCtrl           _tabCtrl = null;

        private ExImageButton     _btnSaveChanges          = null;
        private ExImageButton     _btnCancel               = null;
        private ExTextBox         _txtIPAddress            = null;

        #endregion

        #region | Constructors |

        public ModalDialogAddClusterServer() : base()
        {
            Width  = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height  = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion
        
        #region | Protected methods |

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Load is hooked in OnInit so that the handler runs on every request, including
            // postbacks.
            Load += new EventHandler(ModalDialogAddClusterServer_Load);
        }

        void ModalDialogAddClusterServer_Load(object sender, EventArgs e)
        {
            // EnsureChildControls must run first, because _txtIPAddress only exists after
            // BuildPage has created it.
            if (InitializeDialog)
            {
                EnsureChildControls();
                _txtIPAddress.Text = string.Empty;
            }
        }

        protected override void BuildPage()
        {
            // Title is set before the header literal below copies it, so the header shows the
            // localised text.
            Title = TextResource.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]);

            _errorMessage   = new LiteralControl("");

            _tabCtrl   = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.AddTab(TextResource.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1]));

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.PhraseId.Save);
            _btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID   = "_btnCancel";
            _btnCancel.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.PhraseId.Cancel);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);

            _txtIPAddress = new ExTextBox();
            _txtIPAddress.ID = "_txtIPAddress";
            _txtIPAddress.WaterMarkText = TextResource.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]);
            _txtIPAddress.Width = new Unit("100%");

            // Ties the Enter key in the address box to the Save button by its ID, so the button's
            // ID must be set before this call.
            ASPNetHelper.RegisterDefaultButton(_txtIPAddress, _btnSaveChanges.ID);

            // TitleBar
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                                                "<tr><td class=\"WorkSpaceHeaderTxt\">"));
            Controls.Add(new LiteralControl(Title));
            Controls.Add(new LiteralControl("</td></tr>" +
                                                "<tr>" +
                                                "<td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr>" +
                                                "<tr>" +
                                                "<td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\">" +
                                                "<img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/>" +
                                                "</td>" +
                                                "</tr>"));


            // Data pane
            Controls.Add(new LiteralControl("<tr><td>"));
            // This inner table holds the error row and the label/input row, and both use two
            // columns.
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(_errorMessage);

            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(TextResource.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3]) + ":</td>" +
                                                 "<td width=\"100%\">"));
            Controls.Add(_txtIPAddress);

            Controls.Add(new LiteralControl("</td></tr>"));

            Controls.Add(new LiteralControl("</table></td></tr>"));


            // Buttons and cancel button
            RightBottomCell.Controls.Add(_btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

            Controls.Add(new LiteralControl("</table>"));
        }

        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // The null check covers calls that arrive before BuildPage has created the button.
            if (_btnSaveChanges != null) _btnSaveChanges.Enabled = adminAllowed;
        }

        private void SetErrorMessage(Exception ex)
        {
            SetErrorMessage(ex.Message);
        }

        private void SetErrorMessage(string msg)
        {
            // Spans both columns so that the message lines up above the label and input cells.
            _errorMessage.Text = "<tr><td colspan=\"2\"><font color=\"red\">" + msg + "</font></td></tr>";
        }

        private bool ValidateData()
        {
            string s = _txtIPAddress.Text.Trim();
            if (s.Length != 0 && s != _txtIPAddress.WaterMarkText)
            {
                return true;
            }
            else
            {
                SetErrorMessage(TextResource.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4]));
                return false;
            }
        }

        #endregion

        #region | Event handlers |

        /// <summary>
        /// When validation fails, the dialog stays open and shows the error row.
        /// </summary>
        void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                try
                {
                    // Any exception thrown while closing is shown in the dialog instead of being
                    // raised.
                    Close();
                }
                catch (Exception ex)
                {
                    SetErrorMessage(ex);
                }
            }
        }

        void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        public override void Close(string result)
        {
            // The child controls are cleared before the base close runs, so none of this dialog's
            // content is rendered afterwards.
            Controls.Clear();
            base.Close(result);
        }

        #endregion
    }
}
