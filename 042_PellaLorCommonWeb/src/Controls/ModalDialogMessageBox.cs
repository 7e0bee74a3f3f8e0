using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    public sealed class ModalDialogMessageBox : ModalDialog
    {
        /// <summary>
        /// Button type is stored in ViewState as a byte enum; OkCancel is value 0 and is the
        /// default when nothing has been stored.
        /// OK is the name the plug-ins' administration controls give <see cref="ButtonTypeEnum.Ok"/>.
        /// </summary>
        public enum ButtonTypeEnum : byte { OkCancel, YesNo, Ok, Cancel, OK = Ok,
            // the name the enterprise administration's WebForms usergroup dialog gives the text buttons of its question: yes and no (the
            // dialog's own close is its cancel)
            Text = YesNo,
            // the names the SMTP edition's dialogs give the single OK button
            OkButton = Ok,
            OkayButton = Ok,
            // the name the Exchange edition's toolbar administration gives it
            OKOnly = Ok }
        /// <summary>
        /// The plug-ins' administration controls name a question to confirm <see cref="MessageBoxTypeEnum.Warning"/>
        /// and a plain message <see cref="MessageBoxTypeEnum.Information"/>.
        /// </summary>
        public enum MessageBoxTypeEnum : byte { Information, Warning, Error, Question = Warning, Message = Information,
            // the name the SMTP edition's forgot-password dialog gives an information box, and the one its user group
            // page gives a question to confirm
            Info = Information, ConfirmCancel = Warning,
            // the name the enterprise administration's mailbox count dialog gives a box with an OK button
            OK = Information,
            // the name the enterprise administration's WebForms usergroup dialog gives its question of yes, no or cancel
            YesNoCancel = Warning }

        #region const

        public const string CMD_OK = "OK";
        public const string CMD_CANCEL = "CANCEL";
        public const string CMD_YES = "YES";
        public const string CMD_NO = "NO";

        /// <summary>
        /// Not kept in ViewState, so it resets to Information on each postback unless it is set
        /// again.
        /// </summary>
        private MessageBoxTypeEnum _messageBoxType;

        #endregion

        #region var

        private Image _imgIcon;

        private static string ERROR_ICON
        {
            get
            {
                return ASPNetHelper.GetSolutionWebImage("stopicon.png");
            }
        }

        private static string INFORMATION_ICON
        {
            get
            {
                return ASPNetHelper.GetSolutionWebImage("informationicon.png");
            }
        }

        private static string WARNING_ICON
        {
            get
            {
                return ASPNetHelper.GetSolutionWebImage("warningicon.png");
            }
        }

        string _iconUrl;
        public string IconUrl
        {
            get
            {
                // With no explicit URL the icon follows MessageBoxType; an explicitly set URL
                // always wins.
                if (_iconUrl == null)
                {
                    switch (this.MessageBoxType)
                    {
                        case MessageBoxTypeEnum.Error:
                            return ERROR_ICON;
                        case MessageBoxTypeEnum.Information:
                            return INFORMATION_ICON;
                        case MessageBoxTypeEnum.Warning:
                            return WARNING_ICON;
                    }
                }

                return _iconUrl;
            }
            set
            {
                _iconUrl = value;
            }
        }

        /// <summary>
        /// Not kept in ViewState; it must be set before BuildPage runs on every request. It is
        /// written into the HTML without encoding.
        /// </summary>
        private string _message = string.Empty;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public ButtonTypeEnum ButtonType
        {
            get
            {
                object o = ViewState["BtnType"];

                if (o == null)
                    return ButtonTypeEnum.OkCancel;

                return (ButtonTypeEnum)o;
            }
            set
            {
                ViewState["BtnType"] = value;
            }
        }

        public MessageBoxTypeEnum MessageBoxType
        {
            get { return _messageBoxType; }
            set { _messageBoxType = value; }
        }

        public string CommandArgument
        {
            get { return ViewState["CommandArgument"] as string; }
            set { this.ViewState["CommandArgument"] = value; }
        }

        #endregion

        #region <Page Init/Load/UpdateView>

        protected override void BuildPage()
        {
            this._imgIcon = new Image();
            this._imgIcon.ID = "_imgIcon";
            this._imgIcon.BorderStyle = BorderStyle.None;

            Controls.Add(new LiteralControl("<table cellspacing=\"10\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_imgIcon);
            // The cell is emitted as literal markup, so the message is part of the page exactly as
            // given.
            Controls.Add(new LiteralControl("</td><td style=\"width:100%;\">" + Message + "</td></tr>"));

            // Compares with the raw value 0, which is OkCancel; the other branches compare by enum
            // name.
            if ((byte)ButtonType == 0)
            {
                // Button IDs must stay the same across requests so the postback finds the clicked
                // button again.
                ExImageButton btnOk = new ExImageButton();
                btnOk.ID = "btnOk";
                btnOk.CommandArgument = CMD_OK;
                btnOk.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.OK); //"Ok";
                btnOk.Click += new EventHandler(btn_Click);

                ExImageButton btnCancel = new ExImageButton();
                btnCancel.ID = "btnCancel";
                btnCancel.CommandArgument = CMD_CANCEL;
                btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);//"Cancel";
                btnCancel.Click += new EventHandler(btn_Click);

                Controls.Add(new LiteralControl("<tr><td colspan=\"2\" align=\"center\">"));
                Controls.Add(btnOk);
                Controls.Add(new LiteralControl("&nbsp;"));
                Controls.Add(btnCancel);
                Controls.Add(new LiteralControl("</td></tr>"));
            }
            else if (ButtonType == ButtonTypeEnum.YesNo)
            {
                ExImageButton btnYes = new ExImageButton();
                btnYes.ID = "btnYes";
                btnYes.CommandArgument = CMD_YES;
                btnYes.Text = CommonPhrases.GetText(LanguageID, 6);//"Yes";
                btnYes.Click += new EventHandler(btn_Click);

                ExImageButton btnNo = new ExImageButton();
                btnNo.ID = "btnNo";
                btnNo.CommandArgument = CMD_NO;
                btnNo.Text = CommonPhrases.GetText(LanguageID, 7);//"No";
                btnNo.Click += new EventHandler(btn_Click);

                Controls.Add(new LiteralControl("<tr><td colspan=\"2\" align=\"center\">"));
                Controls.Add(btnYes);
                Controls.Add(new LiteralControl("&nbsp;"));
                Controls.Add(btnNo);
                Controls.Add(new LiteralControl("</td></tr>"));
            }
            else if (ButtonType == ButtonTypeEnum.Ok)
            {
                ExImageButton btnOk = new ExImageButton();
                btnOk.ID = "btnOk";
                btnOk.CommandArgument = CMD_OK;
                btnOk.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.OK); //"Ok";
                btnOk.Click += new EventHandler(btn_Click);

                Controls.Add(new LiteralControl("<tr><td colspan=\"2\" align=\"center\">"));
                Controls.Add(btnOk);
                Controls.Add(new LiteralControl("</td></tr>"));
            }
            else if (ButtonType == ButtonTypeEnum.Cancel)
            {
                ExImageButton btnCancel = new ExImageButton();
                btnCancel.ID = "btnCancel";
                btnCancel.CommandArgument = CMD_CANCEL;
                btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);//"Cancel";
                btnCancel.Click += new EventHandler(btn_Click);

                Controls.Add(new LiteralControl("<tr><td colspan=\"2\" align=\"center\">"));
                Controls.Add(btnCancel);
                Controls.Add(new LiteralControl("</td></tr>"));
            }

            Controls.Add(new LiteralControl("</table>"));
        }

        #endregion

        private void btn_Click(object sender, System.EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;
            // A button without a CommandArgument closes the dialog with no result value.
            if (btn != null && btn.CommandArgument != null)
            {
                Close(btn.CommandArgument);
            }
            else
            {
                Close();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The URL is set late so changes to IconUrl or MessageBoxType made after BuildPage
            // still show.
            _imgIcon.ImageUrl = this.IconUrl;
        }

        /// <summary>
        /// The name the enterprise administration's WebForms usergroup dialog gives the result of the yes button.
        /// </summary>
        public const string MB_YES = CMD_YES;
    }
    
}
