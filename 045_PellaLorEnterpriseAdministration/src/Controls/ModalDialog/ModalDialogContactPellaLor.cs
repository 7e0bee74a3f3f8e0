using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.Common;
using SupportContactTypeEnum = PellaLor.Common.Web.Administration.SupportContactTypeEnum;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Dialog to allow users to contact PellaLor regarding particular issues or questions.
    /// </summary>
    public sealed class ModalDialogContactPellaLor : SecureModalDialog
    {

        #region Constants

        const int DEFAULT_WIDTH_IN_PIXELS = 600;
        const int DEFAULT_HEIGHT_IN_PIXELS = 500;

        #endregion

        #region Components

        /// <summary>
        /// Textbox where the end-user is required to enter the from address of the email.
        /// </summary>
        private ExTextBox _txtFrom = null;
        
        /// <summary>
        /// Label reflecting the to address of the email.
        /// </summary>
        private Literal _lblTo = null;

        /// <summary>
        /// Text-box reflecting the subject of the email.
        /// </summary>
        private ExTextBox _txtSubject = null;

        /// <summary>
        /// Text-box reflecting the body of the email.
        /// </summary>
        private TextBox _txtBody = null;

        /// <summary>
        /// Checkbox reflecting where the sender is to be sent a copy of the email.
        /// </summary>
        private CheckBox _chkSendCopy = null;

        /// <summary>
        /// The button which when clicked sends the email.
        /// </summary>
        private ExImageButton _btnSendMessage = null;

        /// <summary>
        /// The button that cancels the dialog.
        /// </summary>
        private ExImageButton _btnCancel = null;

        /// <summary>
        /// Title to reflect the usage of the particular dialog.
        /// </summary>
        private Literal _lblTitle = null;

        #endregion

        /// <summary>
        /// The type of query being made to PellaLor.
        /// </summary>
        private SupportContactTypeEnum _contactType;
        
        #region Methods

        /// <summary>
        /// Initializes the class and sets the dimensions of the dialog box.
        /// </summary>
        public ModalDialogContactPellaLor()
        {
            // Fixes the dialog at 600 x 500 pixels.
            base.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            base.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of query being made to PellaLor.
        /// </summary>
        public SupportContactTypeEnum ContactType
        {
            get
            {
                // The view state value wins over the field. When nothing is stored, the field
                // keeps its default or the last value set.
                object viewStateContactType = this.ViewState["ContactType"];
                if (null != viewStateContactType)
                {
                    _contactType = (SupportContactTypeEnum)viewStateContactType;
                }
                return _contactType;
            }
            set
            {
                // Writes the field and view state in one step so both agree within this request.
                this.ViewState["ContactType"] = _contactType = value;
            }
        }

        #endregion

        #region Build page

        /// <summary>
        /// Adds the various controls defined earlier to the Control.Control collection
        /// that renders the dialog box.
        /// </summary>
        protected override void BuildPage()
        {
            _lblTitle = new Literal();
            _lblTitle.ID = "_lblTitle";

            _txtFrom = new ExTextBox();
            _txtFrom.ID = "_txtFrom";
            _txtFrom.Width = new Unit("100%");
            _txtFrom.WaterMarkText = EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.FromHelp);

            _txtSubject = new ExTextBox();
            _txtSubject.ID = "_txtSubject";
            _txtSubject.Width = new Unit("100%");
            _txtSubject.WaterMarkText = EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.SubjectHelp);

            _lblTo = new Literal();
            // The To line is a Literal, so the address is shown as text and is never posted back.
            _lblTo.ID = "_txtTo";

            _txtBody = new TextBox();
            _txtBody.ID = "_txtBody";
            _txtBody.Width = new Unit("100%");
            _txtBody.Height = new Unit(200, UnitType.Pixel);
            _txtBody.TextMode = TextBoxMode.MultiLine;

            _chkSendCopy = new CheckBox();
            _chkSendCopy.ID = "_chkSendCopy";

            _btnSendMessage = new ExImageButton();
            _btnSendMessage.ID = "_btnSendMessage";
            _btnSendMessage.Text = EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.SendMessage);
            _btnSendMessage.Click += new EventHandler(this._btnSendMessage_Click);

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "_btnCancel";
            _btnCancel.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.IDs.Cancel);
            _btnCancel.Click += new EventHandler(this._btnCancel_Click);

            // Builds the layout as raw table markup around the controls. The order of these Add
            // calls decides where each control sits in the table.
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
            this.Controls.Add(_lblTitle);
            this.Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr><tr><td>"));
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td nowrap>" + EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.From) + ":</td><td width=\"100%\">"));
            this.Controls.Add(_txtFrom);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td nowrap>" + EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.To) + ":</td><td width=\"100%\">"));
            this.Controls.Add(_lblTo);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td nowrap>" + EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.Subject) + ":</td><td width=\"100%\">"));
            this.Controls.Add(_txtSubject);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" nowrap>" + EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.SendCopy) + ":&nbsp;"));
            this.Controls.Add(_chkSendCopy);
            this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
            this.Controls.Add(_txtBody);
            this.Controls.Add(new LiteralControl("</td></tr></table></td></tr></table>"));

            // The action buttons go in the dialog's bottom-right cell instead of the body table.
            this.RightBottomCell.Controls.Add(_btnSendMessage);
            this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            this.RightBottomCell.Controls.Add(_btnCancel);
        }

        #endregion

        #region Event handlers

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sends and closes only if validation passes. With a blank field the dialog stays open
        /// and keeps what was typed.
        /// </summary>
        private void _btnSendMessage_Click(object sender, EventArgs e)
        {
            string fromAddress, subject, body;
            bool sendCopy;
            if (this.ValidateData(out fromAddress, out subject, out body, out sendCopy))
            {
                // The recipient comes from ContactType, not from the To label shown to the user.
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SendEmail(
                    this.ContactType, fromAddress, subject, body, sendCopy);
                this.Close();
            }
        }

        #endregion
	
        /// <summary>
        /// Validates the data entered in the various textboxes within the dialog.
        /// </summary>
        /// <param name="fromAddress">The from address.</param>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="body">The body of the email.</param>
        /// <param name="sendCopy">Indicates whether to be sent a copy.</param>
        /// <returns>
        /// True if the from address, the subject and the body are all filled in.
        /// </returns>
        private bool ValidateData(out string fromAddress, out string subject, out string body, out bool sendCopy)
        {
            // Values are trimmed before being handed out. From and subject count as present based
            // on ExTextBox.IsEmpty, while the body counts as present when its trimmed length is
            // not zero.
            fromAddress = _txtFrom.Text.Trim();
            subject = _txtSubject.Text.Trim();
            body = _txtBody.Text.Trim();
            sendCopy = _chkSendCopy.Checked;
            return !_txtFrom.IsEmpty && !_txtSubject.IsEmpty && body.Length != 0;
        }
        #region Data bind

        protected override void OnPreRender(EventArgs e)
        {
            // Fields are cleared and the title set only when the dialog is first opened, so text
            // typed in on postbacks is kept.
            if (this.InitializeDialog)
            {
                _txtBody.Text = string.Empty;
                _txtSubject.Text = string.Empty;
                _txtFrom.Text = string.Empty;
                _chkSendCopy.Checked = false;

                //Sets the title of the dialog box and the to address based on the values passed by end-user.
                if (this.ContactType == SupportContactTypeEnum.Sales)
                {
                    this.Title = _lblTitle.Text = EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.SalesHeaderText);
                    _lblTo.Text = WhitelabelConfiguration.ProductSalesEmail;
                }
                else if (this.ContactType == SupportContactTypeEnum.Support)
                {
                    this.Title = _lblTitle.Text = EnterpriseModalDialogContactPellaLorTextResources.GetText(this.LanguageID, EnterpriseModalDialogContactPellaLorTextResources.IDs.SupportHeaderText);
                    _lblTo.Text = "support@vendor.example";
                }
            }
            // The base runs after the title is set, so it renders with the new title.
            base.OnPreRender(e);
        }

        #endregion

        /// <summary>
        /// Removes all child controls within this control, set view state
        /// for contact type to empty and close the dialog box.
        /// </summary>
        /// <param name="result">result</param>
        public override void Close(string result)
        {
            // Clears the stored contact type so that opening the dialog again does not carry over
            // the old one.
            this.ViewState["ContactType"] = null;
            // Dropping the children keeps the closed dialog from rendering its form.
            this.Controls.Clear();
            base.Close(result);
        }
    }
}
