/*
 * Builds a modal contact form through which a user e-mails either sales or support, chosen by
 * ContactType. BuildPage creates the inputs and lays them out in literal HTML tables, placing the
 * send and cancel buttons in the base dialog's RightBottomCell. OnPreRender, when the dialog is
 * being initialized, clears the inputs and fills the title and recipient from ContactType, which
 * is kept in ViewState across postbacks. The send handler validates the trimmed input and hands it
 * to the administration factory's current client interface before closing, while Close discards
 * the stored contact type and the built controls.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Controls.Administration;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    public sealed class ModalDialogContactPellaLor : SecureModalDialog, PellaLor.SMTP.Resources.Text.ISMTPTextSection
    {
        #region | Private constants |

        /// <summary>
        /// Default pixel size, applied in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS  = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
        
        /// <summary>
        /// Section key passed with every text id to TextResource.GetText, so translations for this
        /// dialog are looked up under one section.
        /// </summary>
        private const string TEXT_SECTION = "SMTPModalDialogContactPellaLor";
        /// <summary>
        /// Each id is both the lookup id within TEXT_SECTION and the index into TEXT, so ids and
        /// array positions must stay in step.
        /// </summary>
        private const int TextIDContactPellaLorSales   = 0;
        private const int TextIDContactPellaLorSupport = 1;
        private const int TextIDFrom                      = 2;
        private const int TextIDInputYourEmailAddress     = 3;
        private const int TextIDTo                        = 4;
        private const int TextIDSubject                   = 5;
        private const int TextIDSendCopy                  = 6;
        private const int TextIDEnterTheSubject           = 7;
        private const int TextIDSendMessage               = 8;
        
        /// <summary>
        /// Default texts passed as the last argument of each lookup; entry order matches the TextID
        /// constants, e.g. TextIDTo = 4 selects "To".
        /// </summary>
        private static readonly string[] TEXT = new string[] {
		    /* 0 */ "Contact PellaLor sales",
            /* 1 */ "Contact PellaLor support",
            /* 2 */ "From",
			/* 3 */ "Enter your e-mail address",
			/* 4 */ "To",
			/* 5 */ "Subject",
			/* 6 */ "Send me a copy of the e-mail",
			/* 7 */ "Enter the subject",
			/* 8 */ "Send"
        };

        #endregion

        #region | Private fields |

        private ExTextBox _txtFrom         = null;
        private Literal   _lblTo           = null;
        private ExTextBox _txtSubject      = null;
        private TextBox   _txtBody         = null;
        private CheckBox  _chkSendCopy     = null;
        private ExImageButton _btnSendMessage = null;
        private ExImageButton _btnCancel      = null;
        private Literal   _lblTitle        = null;

        /// <summary>
        /// Backing copy of the contact type; ViewState holds the value that survives postbacks.
        /// </summary>
        private SupportContactTypeEnum _contactType;

        #endregion

        #region | Constructors |

        public ModalDialogContactPellaLor() : base()
        {
            Width  = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height  = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region | Properties |

        /// <summary>
        /// Reading prefers ViewState and refreshes the field from it; if ViewState has no entry,
        /// the field's current value is returned, which is the enum's default until a value is
        /// assigned.
        /// </summary>
        public SupportContactTypeEnum ContactType
        {
            get
            {
                object ct = ViewState["ContactType"];
                if (ct != null)
                {
                    _contactType = (SupportContactTypeEnum)ct;
                }
                return _contactType;
            }
            set
            {
                // The assignment expression writes the field first and then stores the same value
                // in ViewState.
                ViewState["ContactType"] = (_contactType = value);
            }
        }

        #endregion

        #region | Protected methods |

        /// <summary>
        /// Creates every child control and adds them in rendering order, so the handlers,
        /// ValidateData and OnPreRender rely on this having run first.
        /// </summary>
        protected override void BuildPage()
        {
            //////////////////////////////////////////////////
            // Title
            _lblTitle = new Literal();
            _lblTitle.ID = "_lblTitle";


            //////////////////////////////////////////////////
            // txt From
            _txtFrom = new ExTextBox();
            _txtFrom.ID    = "_txtFrom";
            _txtFrom.Width = new Unit("100%");
            _txtFrom.WaterMarkText = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDInputYourEmailAddress, TEXT[TextIDInputYourEmailAddress]);


            //////////////////////////////////////////////////
            // txt Subject
            _txtSubject = new ExTextBox();
            _txtSubject.ID    = "_txtSubject";
            _txtSubject.Width = new Unit("100%");
            _txtSubject.WaterMarkText = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDEnterTheSubject, TEXT[TextIDEnterTheSubject]);


            //////////////////////////////////////////////////
            // txt To
            _lblTo = new Literal();
            _lblTo.ID = "_txtTo";


            //////////////////////////////////////////////////
            // txt Body
            _txtBody = new TextBox();
            _txtBody.ID         = "_txtBody";
            _txtBody.Width      = new Unit("100%");
            _txtBody.Height     = new Unit(200d, UnitType.Pixel);
            _txtBody.TextMode   = TextBoxMode.MultiLine;

            //////////////////////////////////////////////////
            // chk SendCopy
            _chkSendCopy = new CheckBox();
            _chkSendCopy.ID = "_chkSendCopy";

            //////////////////////////////////////////////////
            // btn SendMessage
            _btnSendMessage = new ExImageButton();
            _btnSendMessage.ID   = "_btnSendMessage";
            _btnSendMessage.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDSendMessage, TEXT[TextIDSendMessage]);
            // Send and cancel are wired here, so their clicks only reach this dialog once the
            // controls are rebuilt on the postback.
            _btnSendMessage.Click += new EventHandler(_btnSendMessage_Click);


            //////////////////////////////////////////////////
            // btn Cancel
            _btnCancel = new ExImageButton();
            _btnCancel.ID   = "_btnCancel";
            // The cancel caption comes from the shared phrase table rather than this dialog's
            // section.
            _btnCancel.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.PhraseId.Cancel);
            _btnCancel.Click += new EventHandler(_btnCancel_Click);


            //////////////////////////////////////////////////
            // Add controls
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
                                                 "<tr>" +
                                                 "<td class=\"WorkSpaceHeaderTxt\">"));

            Controls.Add(_lblTitle);

            // Dotted separator row, after which the cell holding the inner form table begins.
            Controls.Add(new LiteralControl("<tr>" +
                                                 "<td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\">" +
                                                 "<img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/>" +
                                                 "</td>" +
                                                 "</tr>" +
                                                 "<tr>" +
                                                 "<td>"));

            // Inner table with a label column and a full-width input column for From, To and
            // Subject.
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(new LiteralControl("<tr><td nowrap>" + TextResource.GetText(LanguageID, TEXT_SECTION, TextIDFrom, TEXT[TextIDFrom]) + ":</td>" +
                                                 "<td width=\"100%\">"));
            Controls.Add(_txtFrom);

            Controls.Add(new LiteralControl("</td></tr>" +
                                                 "<tr><td nowrap>" + TextResource.GetText(LanguageID, TEXT_SECTION, TextIDTo, TEXT[TextIDTo]) + ":</td>" +
                                                 "<td width=\"100%\">"));
            Controls.Add(_lblTo);

            Controls.Add(new LiteralControl("</td></tr>" +
                                                 "<tr><td nowrap>" + TextResource.GetText(LanguageID, TEXT_SECTION, TextIDSubject, TEXT[TextIDSubject]) + ":</td>" +
                                                 "<td width=\"100%\">"));
            Controls.Add(_txtSubject);

            // The copy option spans both columns, with its label placed before the checkbox.
            Controls.Add(new LiteralControl("</td></tr>" +
                                                 "<tr>" +
                                                 "<td colspan=\"2\" nowrap>" + TextResource.GetText(LanguageID, TEXT_SECTION, TextIDSendCopy, TEXT[TextIDSendCopy]) + ":&nbsp;"));
            Controls.Add(_chkSendCopy);

            Controls.Add(new LiteralControl("</td></tr>" +
                                                 "<tr>" +
                                                 "<td colspan=\"2\">"));
            Controls.Add(_txtBody);    
            // Closes the inner table, the outer cell and row, and the outer table in one literal.
            Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));


            //////////////////////////////////////////////////
            // RightBottomCell

            RightBottomCell.Controls.Add(_btnSendMessage);
            // A non-breaking space separates the two buttons in the base dialog's bottom-right
            // cell.
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(_btnCancel);

        }

        #endregion

        #region | Event handlers |

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _btnSendMessage_Click(object sender, EventArgs e)
        {
            string fromAddress; string subject; string body; bool sendCopy;

            // Nothing is sent and the dialog stays open when validation fails; on success the cast
            // client interface sends the mail for the current ContactType and the dialog closes.
            if (ValidateData(out fromAddress, out subject, out body, out sendCopy))
            {
                ((ClientAdministrationInterface)SMTPAdministrationFactory.Current).SendEmail(ContactType, fromAddress, subject, body, sendCopy);
                Close();
            }

        }

        #endregion


        /// <summary>
        /// Always fills all four outputs, then reports success only when From and Subject are not
        /// empty and the trimmed body has text; for a body of "   ", trimming leaves length 0, so
        /// the result is false.
        /// </summary>
        private bool ValidateData(out string fromAddress, out string subject, out string body, out bool sendCopy)
        {
            fromAddress = _txtFrom.Text.Trim();
            subject     = _txtSubject.Text.Trim();
            body        = _txtBody.Text.Trim();
            sendCopy    = _chkSendCopy.Checked;

            return (!_txtFrom.IsEmpty && !_txtSubject.IsEmpty && body.Length != 0);
        }

        #region | ViewState/RenderTo |

        protected override void OnPreRender(EventArgs e)
        {
            // The fields are reset only while the dialog is being initialized, so text the user
            // entered survives ordinary postbacks.
            if (InitializeDialog)
            {
                _txtBody.Text                 = string.Empty;
                _txtSubject.Text              = string.Empty;
                _txtFrom.Text                 = string.Empty;
                _chkSendCopy.Checked         = false;

                // The title and the recipient shown in the To row are set only for Sales and
                // Support; any other contact type leaves both untouched.
                if (ContactType == SupportContactTypeEnum.Sales)
                {
                    Title = _lblTitle.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSales, TEXT[TextIDContactPellaLorSales]);
                    _lblTo.Text = "sales@vendor.example";
                }
                else if (ContactType == SupportContactTypeEnum.Support)
                {
                    Title = _lblTitle.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSupport, TEXT[TextIDContactPellaLorSupport]);
                    _lblTo.Text = "support@vendor.example";
                }
            }

            base.OnPreRender(e);
        }

        public override void Close(string result)
        {
            // Clearing the ViewState entry means a later read falls back to the field, which still
            // holds the last value assigned on this instance.
            ViewState["ContactType"]    = null;

            // Child controls are removed before the base close runs, so BuildPage must run again
            // before they are used.
            Controls.Clear();
            base.Close (result);
        }

        #endregion

    }
} 
