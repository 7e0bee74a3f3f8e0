/*
 * Shows a fixed-size Windows Forms dialog where a user writes a message, picks one of two built-in
 * recipient addresses, attaches files and sends the mail straight to the recipient domain's mail
 * exchangers. Execute drives startup: it builds the controls, runs two bootstrappers, applies
 * localized captions, takes an optional recipient index from the first argument and then blocks in
 * the form's message loop. Clicking Send validates the input, builds a multipart mail through the
 * MailFactory singleton registered at startup, and tries each MX record until one SMTP delivery
 * succeeds; a copy can then go to the sender. ValidateEmail stores the sender address in a field
 * that CreateEmail and the send handler read later, so validation must come first.
 */
namespace PellaLor.Common.Windows.Applications.ContactMailSender
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Windows.Controls;

    /// <summary>
    /// Acts as both the dialog and the application entry point; Execute returns 0 once
    /// Application.Run ends.
    /// </summary>
    internal class ContactMailSenderForm : Form, IApplicationEntryPoint
    {
        /// <summary>
        /// Index positions in _emailAddresses; the array order must stay in step with these
        /// constants and with the combobox items built from it.
        /// </summary>
        internal const int CONTACT_TYPE_SALES = 0;

        internal const int CONTACT_TYPE_SUPPORT = 1;

        private const string APPLICATION_NAME = "ContactMailSender";

        /// <summary>
        /// Used by FillEmailsToCombobox whenever the requested index is past the end of the
        /// recipient list.
        /// </summary>
        private const int DEFAULT_SELECTED_EMAIL_ADDRESS = CONTACT_TYPE_SALES;

        /// <summary>
        /// Recipient choices in combobox order: entry 0 is the configured sales address, entry 1
        /// the fixed second address.
        /// </summary>
        private static readonly string[] _emailAddresses = { WhitelabelConfiguration.ProductSalesEmail, "support@mailsupport.example" };

        /// <summary>
        /// Full paths chosen by the user, kept free of exact-string duplicates; each path is opened
        /// again every time a mail is built.
        /// </summary>
        private readonly List<string> _attachmentList = new List<string>(0);

        /// <summary>
        /// Trimmed sender text, written by ValidateEmail even when invalid, read by CreateEmail and
        /// the send handler.
        /// </summary>
        private string _from;

        /// <summary>
        /// Requested recipient index as given, which may be out of range; only the combobox
        /// selection is clamped.
        /// </summary>
        private int _defaultEmailAddressIndex;

        /// <summary>
        /// Language passed to every ContactMailSenderFormTextResources lookup.
        /// </summary>
        private int _languageID = 2057;

        /// <summary>
        /// Dispose tears down the shared singletons and the task timer only when this is true.
        /// </summary>
        private bool _started;

        private bool _showSplashScreen;

        private IContainer components;

        private XPPanel xpPanel1;

        private TextBox _tbxFrom;

        public ComboBox _cbxMailTo;

        private Label _lblAttachmnet;

        private Label _lblBody;

        private TextBox _tbxMessageBody;

        private Label _lblTo;

        private Label _lblFrom;

        private Label _lblSubject;

        private TextBox _tbxSubject;

        private TextBox _tbxAttachments;

        private GlassButton _btnClear;

        private GlassButton _btnSend;

        private GlassButton _btnAddAttachment;

        private OpenFileDialog _dlgOpenFile;

        private CheckBox _chbCopyForMe;

        private GlassButton _btnClearAttachments;

        public ContactMailSenderForm()
        {
        }

        /// <summary>
        /// InitializeComponent must run before FillEmailsToCombobox, which uses the combobox it
        /// creates, and the factory must be registered before CreateEmail resolves it.
        /// </summary>
        private void InitializeApplication()
        {
            ObjectContainer.RegisterSingleton<MailFactory>(typeof(MailFactory));
            this.InitializeComponent();
            this.FillEmailsToCombobox();
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Setting the index refills the combobox at once, so a change after startup also moves the
        /// selection; for example 5 is stored as 5 but the combobox shows index 0.
        /// </summary>
        internal int SelectedEmailAddressIndex
        {
            get
            {
                return this._defaultEmailAddressIndex;
            }

            set
            {
                this._defaultEmailAddressIndex = value;
                this.FillEmailsToCombobox();
            }
        }

        /// <summary>
        /// Captions are fetched only after both bootstrappers have run; the recipient index is
        /// applied after the controls exist because the setter touches the combobox.
        /// </summary>
        public int Execute(string[] args)
        {
            this.InitializeApplication();
            new TextResourceBootstrapper().RunBootstrapper();
            new ContactMailSenderBootstrapper().RunBootstrapper();
            this.SetControlsNames();

            if (args != null && args.Length > 0)
            {
                int index;

                // A non-numeric first argument is ignored and the default index stays in effect.
                if (int.TryParse(args[0], out index))
                {
                    this.SelectedEmailAddressIndex = index;
                }
            }

            Application.EnableVisualStyles();
            Application.DoEvents();
            // Blocks until the form closes; the result is 0 on every path that returns.
            Application.Run(this);

            return 0;
        }

        /// <summary>
        /// Clears the items before adding them, so repeated calls from the property setter never
        /// duplicate entries.
        /// </summary>
        private void FillEmailsToCombobox()
        {
            this._cbxMailTo.Items.Clear();
            foreach (var emailAddress in _emailAddresses)
            {
                this._cbxMailTo.Items.Add(emailAddress);
            }

            // With two addresses, index 1 selects the second entry, while index 2 or higher falls
            // back to index 0.
            if (this.SelectedEmailAddressIndex < this._cbxMailTo.Items.Count)
            {
                this._cbxMailTo.SelectedIndex = this.SelectedEmailAddressIndex;
            }
            else
            {
                this._cbxMailTo.SelectedIndex = DEFAULT_SELECTED_EMAIL_ADDRESS;
            }
        }

        private void SetControlsNames()
        {
            // The window title joins localized text 0 and the product name with " :: ", and the
            // panel caption repeats text 0.
            this.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 0) + " :: " + WhitelabelConfiguration.ProductName;
            this.xpPanel1.CaptionText = ContactMailSenderFormTextResources.GetText(this.LanguageID, 0);
            this._lblTo.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 2);
            this._lblSubject.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 3);
            this._lblBody.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 4);
            this._lblAttachmnet.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 5);
            this._chbCopyForMe.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 18);
            this._btnAddAttachment.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 6);
            this._btnClearAttachments.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 19);
            this._btnClear.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 7);
            this._btnSend.Text = ContactMailSenderFormTextResources.GetText(this.LanguageID, 8);
        }

        public bool Started
        {
            get
            {
                return this._started;
            }

            set
            {
                this._started = value;
            }
        }

        public bool ShowSplashScreen
        {
            get
            {
                return this._showSplashScreen;
            }

            set
            {
                this._showSplashScreen = value;
            }
        }

        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return ApplicationTypeEnum.Other;
            }
        }

        public int LanguageID
        {
            get
            {
                return this._languageID;
            }

            set
            {
                this._languageID = value;
            }
        }

        public string ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }

        /// <summary>
        /// Resets sender, subject, body and attachments but keeps the chosen recipient and the copy
        /// checkbox.
        /// </summary>
        private void _btnClear_Click(object sender, EventArgs e)
        {
            this._tbxFrom.Text = string.Empty;
            this._tbxSubject.Text = string.Empty;
            this._tbxMessageBody.Text = string.Empty;
            this._tbxAttachments.Text = string.Empty;
            this._attachmentList.Clear();
        }

        private void _btnAddAttachment_Click(object sender, EventArgs e)
        {
            // Cleared so the dialog does not open with the previously picked file name.
            this._dlgOpenFile.FileName = string.Empty;
            if (this._dlgOpenFile.ShowDialog(this) == DialogResult.OK)
            {
                string fileName = this._dlgOpenFile.FileName;
                // A path already in the list is rejected with a message and is not shown twice.
                if (!this._attachmentList.Contains(fileName))
                {
                    this._attachmentList.Add(fileName);
                    this._tbxAttachments.AppendText(fileName + "\n");
                }
                else
                {
                    this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 9));
                }
            }
        }

        /// <summary>
        /// Sends to the selected recipient and, only after that succeeds and the checkbox is
        /// ticked, builds and sends a second copy to the sender.
        /// </summary>
        private void _btnSend_Click(object sender, EventArgs e)
        {
            IMail email = null;

            int i = this._cbxMailTo.SelectedIndex;
            string mailTo;
            // Guards the array lookup before any validation or mail building happens.
            if (i < _emailAddresses.Length)
            {
                mailTo = MailStrategy.ConvertToEmailAddress(_emailAddresses[i]);
            }
            else
            {
                this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 10));
                return;
            }

            // Any exception from validation, building or sending ends up in one message box.
            try
            {
                if (this.ValidateData())
                {
                    email = this.CreateEmail(mailTo);

                    if (!this.SendEmail(email, this._from, mailTo))
                    {
                        this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 13));
                    }
                    else
                    {
                        this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 11));
                        if (this._chbCopyForMe.Checked)
                        {
                            email = this.CreateEmail(this._from);
                            if (!this.SendEmail(email, this._from, this._from))
                            {
                                this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 12));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayMessage(ex.Message);
            }
            finally
            {
                // Disposes whichever mail was built last, whether sending succeeded, failed or
                // threw.
                if (email != null)
                {
                    email.Dispose();
                    email = null;
                }
            }
        }

        /// <summary>
        /// Builds a fresh multipart mail per recipient, with the sender from _from, a plain text
        /// body and an HTML body that prefixes installation and company details.
        /// </summary>
        private IMail CreateEmail(string recipient)
        {
            IMail email = null;
            email = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMultipartMail();
            email.Subject = this._tbxSubject.Text.Trim();
            email.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(this._from));
            var to = new List<MailStrategy.MailboxData>(1);
            to.Add(new MailStrategy.MailboxData(PellaLor.Common.Net.Mail.MailStrategy.ConvertToEmailAddress(recipient)));
            email.To = to;
            // Asks receiving systems not to answer with delivery reports, out-of-office notices or
            // other automatic replies.
            email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
            email.TextBody = this._tbxMessageBody.Text.Trim();
            // The message text is HTML-encoded so typed markup shows as text, and each "\n"
            // becomes "<br/>", so a "\r\n" pair turns into "\r<br/>".
            email.HtmlBody = "<html><body>Instalation ID: " + Configuration.InstallationID + "<br/>" +
                "Version: " + EnvironmentEx.ProductVersion + "<br/>" +
                "Company name: " + Configuration.CompanyName + "<br/>" +
                "Contact: " + Configuration.CompanyContact + "<br/>" +
                "Contact email: " + Configuration.CompanyEmail + "<br/><br/>" +
                "-----------------------------------------------------------------<br/><br/>" +
                this._tbxMessageBody.Text.Trim().HtmlEncode().Replace("\n", "<br/>") + "</body></html>";

            // A file that is missing or cannot be opened yields null from GetAttachment and is
            // skipped after its message; each stream is disposed as soon as AddAttachment returns.
            foreach (string path in this._attachmentList)
            {
                Stream attachment = null;
                try
                {
                    attachment = this.GetAttachment(path);
                    if (attachment != null)
                    {
                        email.AddAttachment(attachment, new FileInfo(path).Name, "application/octet-stream");
                    }
                }
                finally
                {
                    if (attachment != null)
                    {
                        attachment.Dispose();
                        attachment = null;
                    }
                }
            }

            return email;
        }

        /// <summary>
        /// Looks up MX records for the recipient's domain and tries them in the order returned,
        /// stopping at the first one that reports SendOk; an empty list leaves the result false.
        /// </summary>
        private bool SendEmail(IMail mail, string mailFrom, string mailTo)
        {
            bool sent = false;
            try
            {
                bool secured = (Configuration.UseExplicitTLS & Configuration.UseExplicitTLSEnum.Enabled) != 0;

                // SplitEmailAddress supplies the domain part after the "@" of the recipient.
                IList<MXRecord> list = MXLookup.GetMXRecords(MailStrategy.SplitEmailAddress(mailTo).Domain);
                foreach (MXRecord record in list)
                {
                    if (EnumHelper<Enum>.CheckFlag(SMTPClientEx.QuickSend(record, mailFrom, mailTo, mail), SMTPClientStatusEnum.SendOk))
                    {
                        sent = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayMessage(ex.Message);
            }

            return sent;
        }

        /// <summary>
        /// Opens a file read-only while still allowing other processes to read and write it, so a
        /// file held open elsewhere can usually still be attached; returns null after showing a
        /// message otherwise.
        /// </summary>
        private Stream GetAttachment(string filePath)
        {
            Stream stream = null;
            if (File.Exists(filePath))
            {
                try
                {
                    stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch (Exception e)
                {
                    this.DisplayMessage(e.Message);
                }
            }
            else
            {
                this.DisplayMessage(string.Format("File {0} not found!", filePath));
            }

            return stream;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure; the sender check comes first
        /// because it sets _from.
        /// </summary>
        private bool ValidateData()
        {
            if (!this.ValidateEmail())
            {
                return false;
            }

            if (!this.ValidateSubject())
            {
                return false;
            }

            if (!this.ValidateMessageBody())
            {
                return false;
            }

            if (!this.ValidateFilesExist())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The trimmed sender text is kept even when the check fails; on failure the sender box
        /// gets focus.
        /// </summary>
        private bool ValidateEmail()
        {
            this._from = this._tbxFrom.Text.Trim();

            if (!MailStrategy.ValidateEmail(this._from))
            {
                this.DisplayMessage(ContactMailSenderFormTextResources.GetText(this.LanguageID, 10));
                this._tbxFrom.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty subject asks a yes/no question: No focuses the subject box and stops the send,
        /// Yes lets it go ahead without a subject.
        /// </summary>
        private bool ValidateSubject()
        {
            if (this._tbxSubject.Text.Length == 0)
            {
                DialogResult result = MessageBox.Show(
                    this,
                    ContactMailSenderFormTextResources.GetText(this.LanguageID, 14),
                    ContactMailSenderFormTextResources.GetText(this.LanguageID, 15),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation);

                if (result == DialogResult.No)
                {
                    this._tbxSubject.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same yes/no confirmation as the subject, applied to an empty message body.
        /// </summary>
        private bool ValidateMessageBody()
        {
            if (this._tbxMessageBody.Text.Length == 0)
            {
                DialogResult result = MessageBox.Show(
                    this,
                    ContactMailSenderFormTextResources.GetText(this.LanguageID, 16),
                    ContactMailSenderFormTextResources.GetText(this.LanguageID, 17),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation);

                if (result == DialogResult.No)
                {
                    this._tbxMessageBody.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first listed path no longer on disk, which stops the send without a
        /// message from this method.
        /// </summary>
        private bool ValidateFilesExist()
        {
            foreach (string file in this._attachmentList)
            {
                if (!File.Exists(file))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows a modal box owned by this form, so it stays above the dialog.
        /// </summary>
        private void DisplayMessage(string message)
        {
            MessageBox.Show(this, message);
        }

        /// <summary>
        /// Empties both the visible list and the stored paths, keeping the other fields.
        /// </summary>
        private void _btnClearAttachments_Click(object sender, EventArgs e)
        {
            this._tbxAttachments.Text = string.Empty;
            this._attachmentList.Clear();
        }

        /// <summary>
        /// The shared singletons and the task timer are released only when Started is true,
        /// regardless of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            if (this.Started)
            {
                SingletonDisposer.Current.Dispose();

                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control inside one docked panel and wires the four button click handlers;
        /// other members assume these fields are set, so it must run before FillEmailsToCombobox or
        /// SetControlsNames.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactMailSenderForm));
            this._dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.xpPanel1 = new PellaLor.Common.Windows.Controls.XPPanel();
            this._chbCopyForMe = new System.Windows.Forms.CheckBox();
            this._btnClearAttachments = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnAddAttachment = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnClear = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnSend = new PellaLor.Common.Windows.Controls.GlassButton();
            this._tbxAttachments = new System.Windows.Forms.TextBox();
            this._tbxSubject = new System.Windows.Forms.TextBox();
            this._lblSubject = new System.Windows.Forms.Label();
            this._lblAttachmnet = new System.Windows.Forms.Label();
            this._lblBody = new System.Windows.Forms.Label();
            this._tbxMessageBody = new System.Windows.Forms.TextBox();
            this._lblTo = new System.Windows.Forms.Label();
            this._lblFrom = new System.Windows.Forms.Label();
            this._cbxMailTo = new System.Windows.Forms.ComboBox();
            this._tbxFrom = new System.Windows.Forms.TextBox();
            this.xpPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _dlgOpenFile
            // 
            this._dlgOpenFile.FileName = "openFileDialog1";
            // 
            // xpPanel1
            // 
            this.xpPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpPanel1.BackgroundGradiant = true;
            this.xpPanel1.BackgroundImage = null;
            this.xpPanel1.Border = true;
            this.xpPanel1.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this.xpPanel1.BorderWidth = 1;
            this.xpPanel1.Caption = true;
            this.xpPanel1.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
            this.xpPanel1.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
            this.xpPanel1.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.xpPanel1.CaptionHeight = 24;
            this.xpPanel1.CaptionText = "Contact Mail Sender";
            this.xpPanel1.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this.xpPanel1.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.xpPanel1.Controls.Add(this._chbCopyForMe);
            this.xpPanel1.Controls.Add(this._btnClearAttachments);
            this.xpPanel1.Controls.Add(this._btnAddAttachment);
            this.xpPanel1.Controls.Add(this._btnClear);
            this.xpPanel1.Controls.Add(this._btnSend);
            this.xpPanel1.Controls.Add(this._tbxAttachments);
            this.xpPanel1.Controls.Add(this._tbxSubject);
            this.xpPanel1.Controls.Add(this._lblSubject);
            this.xpPanel1.Controls.Add(this._lblAttachmnet);
            this.xpPanel1.Controls.Add(this._lblBody);
            this.xpPanel1.Controls.Add(this._tbxMessageBody);
            this.xpPanel1.Controls.Add(this._lblTo);
            this.xpPanel1.Controls.Add(this._lblFrom);
            this.xpPanel1.Controls.Add(this._cbxMailTo);
            this.xpPanel1.Controls.Add(this._tbxFrom);
            this.xpPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpPanel1.Font = new System.Drawing.Font("Arial", 14F);
            this.xpPanel1.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.xpPanel1.GradientEnd = System.Drawing.Color.DarkGray;
            this.xpPanel1.GradientStart = System.Drawing.Color.Gainsboro;
            this.xpPanel1.IconVisible = false;
            this.xpPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpPanel1.Name = "xpPanel1";
            this.xpPanel1.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this.xpPanel1.PanelIcon = null;
            this.xpPanel1.Size = new System.Drawing.Size(752, 517);
            this.xpPanel1.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.Single;
            this.xpPanel1.TabIndex = 0;
            this.xpPanel1.TextAntialias = true;
            // 
            // _chbCopyForMe
            // 
            this._chbCopyForMe.AutoSize = true;
            this._chbCopyForMe.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._chbCopyForMe.Location = new System.Drawing.Point(422, 100);
            this._chbCopyForMe.Name = "_chbCopyForMe";
            this._chbCopyForMe.Size = new System.Drawing.Size(128, 20);
            this._chbCopyForMe.TabIndex = 14;
            this._chbCopyForMe.Text = "Send copy to me";
            this._chbCopyForMe.UseVisualStyleBackColor = true;
            // 
            // _btnClearAttachments
            // 
            this._btnClearAttachments.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._btnClearAttachments.Location = new System.Drawing.Point(204, 491);
            this._btnClearAttachments.Name = "_btnClearAttachments";
            this._btnClearAttachments.Size = new System.Drawing.Size(117, 23);
            this._btnClearAttachments.TabIndex = 13;
            this._btnClearAttachments.Text = "Clear attachments";
            this._btnClearAttachments.Click += new System.EventHandler(this._btnClearAttachments_Click);
            // 
            // _btnAddAttachment
            // 
            this._btnAddAttachment.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._btnAddAttachment.Location = new System.Drawing.Point(119, 491);
            this._btnAddAttachment.Name = "_btnAddAttachment";
            this._btnAddAttachment.Size = new System.Drawing.Size(79, 23);
            this._btnAddAttachment.TabIndex = 12;
            this._btnAddAttachment.Text = "Attach file ...";
            this._btnAddAttachment.Click += new System.EventHandler(this._btnAddAttachment_Click);
            // 
            // _btnClear
            // 
            this._btnClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._btnClear.Location = new System.Drawing.Point(534, 491);
            this._btnClear.Name = "_btnClear";
            this._btnClear.Size = new System.Drawing.Size(75, 23);
            this._btnClear.TabIndex = 11;
            this._btnClear.Text = "Clear all";
            this._btnClear.Click += new System.EventHandler(this._btnClear_Click);
            // 
            // _btnSend
            // 
            this._btnSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._btnSend.Location = new System.Drawing.Point(674, 491);
            this._btnSend.Name = "_btnSend";
            this._btnSend.Size = new System.Drawing.Size(75, 23);
            this._btnSend.TabIndex = 10;
            this._btnSend.Text = "Send";
            this._btnSend.Click += new System.EventHandler(this._btnSend_Click);
            // 
            // _tbxAttachments
            // 
            this._tbxAttachments.Enabled = false;
            this._tbxAttachments.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._tbxAttachments.Location = new System.Drawing.Point(119, 372);
            this._tbxAttachments.Multiline = true;
            this._tbxAttachments.Name = "_tbxAttachments";
            this._tbxAttachments.Size = new System.Drawing.Size(630, 113);
            this._tbxAttachments.TabIndex = 9;
            // 
            // _tbxSubject
            // 
            this._tbxSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._tbxSubject.Location = new System.Drawing.Point(119, 101);
            this._tbxSubject.Name = "_tbxSubject";
            this._tbxSubject.Size = new System.Drawing.Size(286, 22);
            this._tbxSubject.TabIndex = 4;
            // 
            // _lblSubject
            // 
            this._lblSubject.AutoSize = true;
            this._lblSubject.BackColor = System.Drawing.Color.Transparent;
            this._lblSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._lblSubject.Location = new System.Drawing.Point(12, 104);
            this._lblSubject.Name = "_lblSubject";
            this._lblSubject.Size = new System.Drawing.Size(56, 16);
            this._lblSubject.TabIndex = 7;
            this._lblSubject.Text = "Subject:";
            // 
            // _lblAttachmnet
            // 
            this._lblAttachmnet.AutoSize = true;
            this._lblAttachmnet.BackColor = System.Drawing.Color.Transparent;
            this._lblAttachmnet.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._lblAttachmnet.Location = new System.Drawing.Point(12, 372);
            this._lblAttachmnet.Name = "_lblAttachmnet";
            this._lblAttachmnet.Size = new System.Drawing.Size(84, 16);
            this._lblAttachmnet.TabIndex = 6;
            this._lblAttachmnet.Text = "Attachments:";
            // 
            // _lblBody
            // 
            this._lblBody.AutoSize = true;
            this._lblBody.BackColor = System.Drawing.Color.Transparent;
            this._lblBody.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._lblBody.Location = new System.Drawing.Point(12, 128);
            this._lblBody.Name = "_lblBody";
            this._lblBody.Size = new System.Drawing.Size(68, 16);
            this._lblBody.TabIndex = 5;
            this._lblBody.Text = "Message:";
            // 
            // _tbxMessageBody
            // 
            this._tbxMessageBody.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._tbxMessageBody.Location = new System.Drawing.Point(119, 128);
            this._tbxMessageBody.Multiline = true;
            this._tbxMessageBody.Name = "_tbxMessageBody";
            this._tbxMessageBody.Size = new System.Drawing.Size(630, 238);
            this._tbxMessageBody.TabIndex = 8;
            // 
            // _lblTo
            // 
            this._lblTo.AutoSize = true;
            this._lblTo.BackColor = System.Drawing.Color.Transparent;
            this._lblTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._lblTo.Location = new System.Drawing.Point(12, 72);
            this._lblTo.Name = "_lblTo";
            this._lblTo.Size = new System.Drawing.Size(28, 16);
            this._lblTo.TabIndex = 3;
            this._lblTo.Text = "To:";
            // 
            // _lblFrom
            // 
            this._lblFrom.AutoSize = true;
            this._lblFrom.BackColor = System.Drawing.Color.Transparent;
            this._lblFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblFrom.Location = new System.Drawing.Point(12, 42);
            this._lblFrom.Name = "_lblFrom";
            this._lblFrom.Size = new System.Drawing.Size(42, 16);
            this._lblFrom.TabIndex = 2;
            this._lblFrom.Text = "From:";
            // 
            // _cbxMailTo
            // 
            this._cbxMailTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbxMailTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._cbxMailTo.FormattingEnabled = true;
            this._cbxMailTo.Location = new System.Drawing.Point(119, 72);
            this._cbxMailTo.Name = "_cbxMailTo";
            this._cbxMailTo.Size = new System.Drawing.Size(286, 24);
            this._cbxMailTo.TabIndex = 1;
            // 
            // _tbxFrom
            // 
            this._tbxFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._tbxFrom.Location = new System.Drawing.Point(119, 42);
            this._tbxFrom.Name = "_tbxFrom";
            this._tbxFrom.Size = new System.Drawing.Size(286, 22);
            this._tbxFrom.TabIndex = 0;
            // 
            // ContactMailSenderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 517);
            this.Controls.Add(this.xpPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ContactMailSenderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ContactMailSenderForm";
            this.xpPanel1.ResumeLayout(false);
            this.xpPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
