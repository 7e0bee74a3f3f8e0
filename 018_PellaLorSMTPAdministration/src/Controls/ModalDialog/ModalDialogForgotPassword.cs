/*
 * Modal dialog that lets a user request a new password by entering an e-mail address. BuildPage
 * creates a text box, a send button, an error literal and a nested info message box, and lays them
 * out in HTML tables. On click, the address is matched against the primary and secondary addresses
 * of the cached users. For a match, the administration factory regenerates and sends the password,
 * and the nested box shows a confirmation; closing that box also closes this dialog. Failures are
 * shown as a red row written into the error literal.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// A modal dialog used to request a recovery password.
    /// </summary>
    public sealed class ModalDialogForgotPassword : SecureModalDialog
    {
        #region Constant Declarations
        /// <summary>
        /// Dialog size, applied in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 400;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 250;

        /// <summary>
        /// Height of the nested confirmation message box.
        /// </summary>
        private const int DEFAULT_MESSAGEBOX_HEIGHT_IN_PIXELS = 150;
        #endregion

        #region Private variable declarations
        private ExTextBox _txtEmailAddress;
        private ExImageButton _btnSendPassword;
        /// <summary>
        /// Stays empty until PrintErrorMessage fills it with a table row. It sits inside the inner
        /// table, so that row renders as part of the form.
        /// </summary>
        private LiteralControl _errorMessage;

        /// <summary>
        /// Starts hidden and is shown only after a password has been sent.
        /// </summary>
        private ModalDialogMessageBox _dlgMessageBox;
        #endregion

        #region Build Page
        /// <summary>
        /// Builds the page content of the web control.
        /// </summary>
        protected override void BuildPage()
        {
            // Set first because the header row built below embeds Title as text.
            Title = ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDResendPassword);
            _errorMessage = new LiteralControl("");
            _txtEmailAddress = new ExTextBox();
            _txtEmailAddress.ID = "_txtEmailAddress";
            _txtEmailAddress.WaterMarkText = ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TxtIDEnterYourEmailAddress);
            _txtEmailAddress.Width = Unit.Pixel(250);
            _btnSendPassword = new ExImageButton();
            _btnSendPassword.ID = "_btnSendPassword";
            _btnSendPassword.Text = ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDSendPassword);
            // The click handler does the user lookup and the password regeneration.
            _btnSendPassword.Click += new EventHandler(_btnSendPassword_Click);

            _dlgMessageBox = new ModalDialogMessageBox();
            _dlgMessageBox.ID = "_dlgMessageBox";
            _dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Info;
            _dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OkButton;
            _dlgMessageBox.Title = "";
            _dlgMessageBox.Message = "";
            _dlgMessageBox.Height = Unit.Pixel(DEFAULT_MESSAGEBOX_HEIGHT_IN_PIXELS);
            // Chains the two dialogs: dismissing the confirmation closes the forgot-password
            // dialog as well.
            _dlgMessageBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMessageBox_OnModalDialogClose);

            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            // Error slot, placed before the instruction row so an error appears at the top of the
            // form.
            this.Controls.Add(_errorMessage);            
            this.Controls.Add(new LiteralControl("<tr><td colspan=\"2\">" + ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail) + "</td></tr>"));
            this.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">" + ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDEmailAddress) + ":</td><td>"));
            this.Controls.Add(_txtEmailAddress);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"text-align:right;\">"));
            this.Controls.Add(_btnSendPassword);
            this.Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));
            // Added after all table markup, outside the layout tables.
            this.Controls.Add(_dlgMessageBox);

            ASPNetHelper.RegisterDefaultButton(_txtEmailAddress, _btnSendPassword);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Initialize the dialog
        /// </summary>
        protected override void OnInitializeDialog()
        {
            base.OnInitializeDialog();
            // Hidden on every initialization, so a confirmation from an earlier use is not shown
            // again.
            _dlgMessageBox.Visible = false;
        }

        /// <summary>
        /// Called when the message box is closed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event parameter.</param>
        private void _dlgMessageBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // When dialog has been closed close this dialog as well.
            Close();
        }

        /// <summary>
        /// Handles the Click event of the sendPasswordButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> that contains the event data.</param>
        private void _btnSendPassword_Click(object sender, EventArgs e)
        {

            // For empty input, the watermark prompt text is reused as the error message.
            if (_txtEmailAddress.IsEmpty)
            {
                PrintErrorMessage(ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TxtIDEnterYourEmailAddress));
                return;
            }

            ISMTPUser user = null;
            string emailAddress = _txtEmailAddress.Text.Trim().ToLower();
            PluginUserList userlist = CacheManager.GetUserList(true);

            // The primary address is checked before the secondary ones. The outer loop stops at
            // the first user with a match, so if an address belongs to several users, the earliest
            // in the list wins.
            foreach (ISMTPUser userCheck in userlist)
            {
                // Check the primary address
                if (userCheck.PrimarySMTPAddress.Equals(emailAddress))
                {
                    user = userCheck;
                }
                else
                {   // Check the list of secondary addresses
                    foreach (string alternative in userCheck.SecondarySMTPAddresses)
                    {
                        if (alternative.Equals(emailAddress))
                        {
                            user = userCheck;
                            break;
                        }
                    }
                }

                if (user != null)
                {
                    break;
                }
            }

            if (user != null)
            {
                // The confirmation always names the primary address, even when the match was on a
                // secondary one.
                SMTPAdministrationFactory.Current.RegenerateAndSendPassword(user.UniqueID);
                _dlgMessageBox.Message = String.Format(ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDAnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials), user.PrimarySMTPAddress);
                _dlgMessageBox.LanguageID = LanguageID;
                // The chained assignment sets both InitializeDialog and Visible to true, so the
                // box is initialized and rendered on this postback.
                _dlgMessageBox.Visible = _dlgMessageBox.InitializeDialog = true;

                // Clear the cache as the password was regenerated
                CacheManager.ClearUserList();
            }
            else
            {
                // Unknown address: only the error row is set, and no password is regenerated.
                PrintErrorMessage(ModalDialogForgotPasswordTextResource.GetText(LanguageID, ModalDialogForgotPasswordTextResource.TextIDInvalidEmailAddress));
            }

        }

        private void PrintErrorMessage(string message)
        {
            // Replaces any earlier error, so only the latest message is shown.
            _errorMessage.Text = "<tr><td style=\"color:red;\" colspan=\"2\">" + message + "</td></tr>";
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ModalDialogForgotPassword"/> class.
        /// </summary>        
        public ModalDialogForgotPassword()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }
        #endregion
    }
}
