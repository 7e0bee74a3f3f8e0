/*
 * Shows a support-contact dialog that checks the user's input, packs diagnostic material into a
 * zip archive and mails it with a description of the problem. A click on the send button starts a
 * worker thread, which at once marshals BuildAndSendEmail back onto the UI thread. That method
 * validates the fields, builds the archive through AddFile, AddDirectory and ZipFile, attaches it
 * and sends over SMTP, falling back to a pickup send. After a failed send without credentials, the
 * hidden credentials group is shown so the next attempt can authenticate. The form closes itself
 * only once the mail went out.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Mail;
using PellaLor.Enterprise.Windows.Controls;
using System.Threading;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.IO.Zip;
using ICSharpCode.SharpZipLib.Zip;
using PellaLor.Enterprise.Resources;
using System.IO;
using System.Text;
using PellaLor.Enterprise.Tools.Security;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// Summary description for MailForm.
	/// </summary>
	public class MailForm : System.Windows.Forms.Form
	{
        private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnCancel;
		private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnSend;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox _txtDescription;
		private System.Windows.Forms.TextBox _txtFrom;
		private System.Windows.Forms.TextBox _txtTo;
		private System.Windows.Forms.TextBox _txtSubject;
		/// <summary>
		/// Hidden at start; BuildAndSendEmail shows it after an unauthenticated send fails, and its
		/// visibility then decides both extra validation and which failure message appears.
		/// </summary>
		private System.Windows.Forms.GroupBox _grpSecurity;
		private System.Windows.Forms.TextBox _txtUsername;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox _txtPassword;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.CheckBox _chkSendCC;
		private System.Windows.Forms.PictureBox _picAttachment;
        private System.Windows.Forms.Label __lblAttachmentName;
		private System.Drawing.Image _imgAttachment;
        private System.Windows.Forms.Label label8;

        /// <summary>
        /// Holds the thread started by the send button, so repeated clicks and Dispose can tell
        /// whether a send is still under way.
        /// </summary>
        private Thread _wrkThread = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MailForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Mirrors the designer setting, so the recipient stays fixed to the designer's default
            // text.
            this._txtTo.Enabled = false;

			// Loads an embedded bitmap by its manifest resource name; the picture box only
			// displays the attachment icon next to the archive name.
			this._imgAttachment = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.SystemDiagnostics.Resources.document_add.png");
			this._picAttachment.Image = this._imgAttachment;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Aborts a worker thread that may still be waiting to run BuildAndSendEmail, so it
				// cannot touch the form after disposal.
				if(this._wrkThread != null)
				{
					this._wrkThread.Abort();
					this._wrkThread = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._btnCancel = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			this._btnSend = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this._txtDescription = new System.Windows.Forms.TextBox();
			this._txtFrom = new System.Windows.Forms.TextBox();
			this._txtTo = new System.Windows.Forms.TextBox();
			this._txtSubject = new System.Windows.Forms.TextBox();
			this._grpSecurity = new System.Windows.Forms.GroupBox();
			this._txtUsername = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this._txtPassword = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this._chkSendCC = new System.Windows.Forms.CheckBox();
			this._picAttachment = new System.Windows.Forms.PictureBox();
			this.__lblAttachmentName = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this._grpSecurity.SuspendLayout();
			this.SuspendLayout();
			// 
			// _btnCancel
			// 
			this._btnCancel.Location = new System.Drawing.Point(488, 448);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.ResourcePath = "PellaLor.Enterprise.SystemDiagnostics.Resources.";
			this._btnCancel.Size = new System.Drawing.Size(72, 30);
			this._btnCancel.TabIndex = 6;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _btnSend
			// 
			this._btnSend.Location = new System.Drawing.Point(384, 448);
			this._btnSend.Name = "_btnSend";
			this._btnSend.ResourcePath = "PellaLor.Enterprise.SystemDiagnostics.Resources.";
			this._btnSend.Size = new System.Drawing.Size(94, 30);
			this._btnSend.TabIndex = 5;
			this._btnSend.Text = "Send email";
			this._btnSend.Click += new System.EventHandler(this._btnSend_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 96);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Your email address:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 128);
			this.label2.Name = "label2";
			this.label2.TabIndex = 1;
			this.label2.Text = "To:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 160);
			this.label3.Name = "label3";
			this.label3.TabIndex = 1;
			this.label3.Text = "Subject:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 224);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(128, 23);
			this.label4.TabIndex = 1;
			this.label4.Text = "Description of problem:";
			// 
			// _txtDescription
			// 
			this._txtDescription.Location = new System.Drawing.Point(16, 256);
			this._txtDescription.Multiline = true;
			this._txtDescription.Name = "_txtDescription";
			this._txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this._txtDescription.Size = new System.Drawing.Size(544, 176);
			this._txtDescription.TabIndex = 4;
			this._txtDescription.Text = "<< Please write a short description of the problem >>";
			// 
			// _txtFrom
			// 
			this._txtFrom.Location = new System.Drawing.Point(128, 96);
			this._txtFrom.Name = "_txtFrom";
			this._txtFrom.Size = new System.Drawing.Size(432, 20);
			this._txtFrom.TabIndex = 1;
			this._txtFrom.Text = "";
			// 
			// _txtTo
			// 
			this._txtTo.Enabled = false;
			this._txtTo.Location = new System.Drawing.Point(128, 128);
			this._txtTo.Name = "_txtTo";
			this._txtTo.Size = new System.Drawing.Size(432, 20);
			this._txtTo.TabIndex = 2;
			this._txtTo.Text = "helpdesk@supportvendor.example";
			// 
			// _txtSubject
			// 
			this._txtSubject.Enabled = false;
			this._txtSubject.Location = new System.Drawing.Point(128, 160);
			this._txtSubject.Name = "_txtSubject";
			this._txtSubject.Size = new System.Drawing.Size(432, 20);
			this._txtSubject.TabIndex = 3;
			this._txtSubject.Text = "SEM-SystemDiagnostic report";
			// 
			// _grpSecurity
			// 
			this._grpSecurity.Controls.Add(this._txtUsername);
			this._grpSecurity.Controls.Add(this.label5);
			this._grpSecurity.Controls.Add(this.label6);
			this._grpSecurity.Controls.Add(this._txtPassword);
			this._grpSecurity.Location = new System.Drawing.Point(8, 448);
			this._grpSecurity.Name = "_grpSecurity";
			this._grpSecurity.Size = new System.Drawing.Size(368, 100);
			this._grpSecurity.TabIndex = 7;
			this._grpSecurity.TabStop = false;
			this._grpSecurity.Text = "Security - Only use if send fails";
			this._grpSecurity.Visible = false;
			// 
			// _txtUsername
			// 
			this._txtUsername.Location = new System.Drawing.Point(128, 32);
			this._txtUsername.Name = "_txtUsername";
			this._txtUsername.Size = new System.Drawing.Size(224, 20);
			this._txtUsername.TabIndex = 7;
			this._txtUsername.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 32);
			this.label5.Name = "label5";
			this.label5.TabIndex = 5;
			this.label5.Text = "Username:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 64);
			this.label6.Name = "label6";
			this.label6.TabIndex = 2;
			this.label6.Text = "Password:";
			// 
			// _txtPassword
			// 
			this._txtPassword.Location = new System.Drawing.Point(128, 64);
			this._txtPassword.Name = "_txtPassword";
			this._txtPassword.PasswordChar = '*';
			this._txtPassword.Size = new System.Drawing.Size(224, 20);
			this._txtPassword.TabIndex = 8;
			this._txtPassword.Text = "";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(560, 64);
			this.label7.TabIndex = 23;
			this.label7.Text = "Please give a short description of the problem before submitting the email. Some basic information (log files, diagnostics results, Exchange/Windows information) will be collected and sent as an attachment to this email in order to provide you with the best possible support.";
			// 
			// _chkSendCC
			// 
			this._chkSendCC.Location = new System.Drawing.Point(416, 216);
			this._chkSendCC.Name = "_chkSendCC";
			this._chkSendCC.Size = new System.Drawing.Size(144, 24);
			this._chkSendCC.TabIndex = 24;
			this._chkSendCC.Text = "Send email to me also";
			// 
			// _picAttachment
			// 
			this._picAttachment.Location = new System.Drawing.Point(128, 192);
			this._picAttachment.Name = "_picAttachment";
			this._picAttachment.Size = new System.Drawing.Size(16, 16);
			this._picAttachment.TabIndex = 25;
			this._picAttachment.TabStop = false;
			// 
			// __lblAttachmentName
			// 
			this.__lblAttachmentName.Location = new System.Drawing.Point(152, 192);
			this.__lblAttachmentName.Name = "__lblAttachmentName";
			this.__lblAttachmentName.Size = new System.Drawing.Size(400, 23);
			this.__lblAttachmentName.TabIndex = 26;
			this.__lblAttachmentName.Text = "SystemDiagnosticsResult.zip";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 192);
			this.label8.Name = "label8";
			this.label8.TabIndex = 1;
			this.label8.Text = "Atatchment:";
			// 
			// MailForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 550);
			this.ControlBox = false;
			this.Controls.Add(this.__lblAttachmentName);
			this.Controls.Add(this._picAttachment);
			this.Controls.Add(this._chkSendCC);
			this.Controls.Add(this.label7);
			this.Controls.Add(this._grpSecurity);
			this.Controls.Add(this._txtFrom);
			this.Controls.Add(this._txtDescription);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnSend);
			this.Controls.Add(this._txtTo);
			this.Controls.Add(this._txtSubject);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label8);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MailForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Contact support";
			this._grpSecurity.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void _btnSend_Click(object sender, System.EventArgs e)
		{
            // One worker thread at a time. The IsAlive check keeps a second click from starting
            // another while a send is still in progress.
            if (this._wrkThread == null || !this._wrkThread.IsAlive)
            {
                // A finished thread cannot be restarted, so a new Thread object is created
                // whenever the old one is gone or dead.
                this._wrkThread = new Thread(new ThreadStart(BuildAndSendEmail));
            } 
            // If the earlier thread is still alive, nothing happens: it stays blocked in Invoke
            // while BuildAndSendEmail runs, so a click that gets through during the
            // Application.DoEvents call below is ignored.
            if (!this._wrkThread.IsAlive)
            {
                this._wrkThread.Start();
            }
        }
        private void BuildAndSendEmail()
        {
            // Controls and dialogs belong to the UI thread, so the work runs there.
            if (this.InvokeRequired)
            {
                // Invoke blocks the worker until the UI thread has run the whole method, which
                // keeps the worker alive for the entire send.
                this.Invoke(new ThreadStart(BuildAndSendEmail));
                return;
            }
            try
            {
                // Checks run in order and only the first failing one sets the message and focus;
                // for example, an invalid sender with an empty description reports only the
                // sender.
                string error = "";
                if (this._txtFrom.Text.Length == 0 || !PellaLor.Enterprise.Tools.CommonFunc.ValidateEmail(this._txtFrom.Text))
                {
                    error = "Please enter a valid from email address";
                    this._txtFrom.Focus();
                }
                else if (this._txtTo.Text.Length == 0)
                {
                    error = "Please enter a to email address (=helpdesk@supportvendor.example)";
                    this._txtTo.Focus();
                }
                else if (this._txtSubject.Text.Length == 0)
                {
                    error = "Please enter a subject";
                    this._txtSubject.Focus();
                }
                else if (this._txtDescription.Text.Trim().Length == 0 || this._txtDescription.Text == "<< Please write a short description of the problem >>")
                {
                    error = "Please enter a description of the problem";
                    this._txtDescription.Focus();
                }
                else if (this._grpSecurity.Visible)
                {
                    // Credentials are only required once the security group has been revealed by
                    // an earlier failed send.
                    if (this._txtUsername.Text.Length == 0)
                    {
                        error = "Please enter your username";
                        this._txtUsername.Focus();
                    }
                    else if (this._txtPassword.Text.Length == 0)
                    {
                        error = "Please enter your password";
                        this._txtPassword.Focus();
                    }
                }
                if (error.Length > 0)
                {
                    MessageBox.Show(this, error);
                }
                else
                {
                    // The wait form is shown and painted before the long archive and send steps,
                    // which would otherwise block painting.
                    WaitForm wForm = new WaitForm("Sending mail");
                    wForm.Message = "Please wait ...";
                    wForm.Show();
                    wForm.Refresh();
                    Application.DoEvents();

                    // Both buttons stay disabled until the attempt finishes, so Cancel cannot
                    // close the form mid-send.
                    this._btnSend.Enabled = false;
                    this._btnCancel.Enabled = false;				
                    using(Mail mail = new Mail())
                    {
                        try
                        {
                            mail.AutoGenerateTextBody = false;
                            mail.FromEmail = this._txtFrom.Text;
                            mail.ToEmail = this._txtTo.Text;
                            mail.Subject = this._txtSubject.Text;
                            // The body is "InstallationID: " plus the identity, a blank line, then
                            // the user's description.
                            mail.TextBody = "InstallationID: "+Configuration.Identity+System.Environment.NewLine+System.Environment.NewLine+this._txtDescription.Text;
                            if (this._chkSendCC.Checked)
                                mail.CCEmail = this._txtFrom.Text;

                            // On the usual case-insensitive Windows file system this sits in the
                            // same folder AddDirectory scans; deleting it first keeps the old
                            // result out of the new archive and lets File.Move below succeed,
                            // since Move fails when the target exists.
                            string fileName = Configuration.InstallationPath + @"\logs\SystemDiagnosticsResult.zip";
                            if (File.Exists(fileName))
                                File.Delete(fileName);

                            string fileNameTemp = System.Environment.GetEnvironmentVariable("TEMP")+@"\log.zip";
                            // The archive is built under TEMP first and moved into place only
                            // after it is complete; File.Create overwrites a leftover log.zip
                            // there.
                            ZipOutputStream zip = new ZipOutputStream(File.Create(fileNameTemp, 4096));
                            // With IsStreamOwner set, Close also closes the underlying file
                            // stream, which must be released before File.Move.
                            zip.IsStreamOwner = true;
                            // Level 9 is the highest compression level.
                            zip.SetLevel(9);

                            string fileOWATemp = System.Environment.GetEnvironmentVariable("TEMP")+@"\OWAResult.zip";
                            if (File.Exists(fileOWATemp))
                                File.Delete(fileOWATemp);

                            try
                            {
                                // The call writes its result to the temp path and is added to the
                                // archive only when it returns true; any exception skips this part
                                // silently.
                                if (OWAVerificator.RetrieveInformation(fileOWATemp, Environment.ExchangeVersion, Environment.ExchangePath))
                                {
                                    AddFile(ref zip, fileOWATemp, "OWAResult.zip");
                                }
                            }
                            catch(Exception){}
                            finally
                            {
                                // The temp file is removed whether or not retrieval or archiving
                                // succeeded.
                                try
                                {
                                    if (File.Exists(fileOWATemp))
                                        File.Delete(fileOWATemp);
                                }
                                catch{}
                            }

                            string fileRegistryTemp = System.Environment.GetEnvironmentVariable("TEMP")+@"\PellaLor.reg";
                            if (File.Exists(fileRegistryTemp))
                                File.Delete(fileRegistryTemp);

                            try
                            {
                                // Exports the LocalMachine SOFTWARE subkey named here to a .reg
                                // file; a failed export or add is swallowed and the archive simply
                                // lacks this entry.
                                RegistryHelper.ExportKey(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\PellaLor", fileRegistryTemp);
                                AddFile(ref zip, fileRegistryTemp, "PellaLor.reg");
                            }
                            catch(Exception){}
                            finally
                            {
                                try
                                {
                                    if (File.Exists(fileRegistryTemp))
                                        File.Delete(fileRegistryTemp);
                                }
                                catch{}
                            }


                            // Adds the installation's Logs tree under the archive folder "Logs",
                            // limited to recently written files.
                            AddDirectory(ref zip, Configuration.InstallationPath+@"\Logs", @"Logs");
                            // Each log collection becomes one text entry in the TestResult folder
                            // of the archive.
                            ZipFile(UnitTest.Current.GetNotificationLog(), @"TestResult\NotificationLog.txt", ref zip);
                            ZipFile(UnitTest.Current.GetProgressLog(), @"TestResult\ProgressLog.txt", ref zip);
                            ZipFile(UnitTest.Current.GetFullLog(), @"TestResult\FullLog.txt", ref zip);
                            ZipFile(UnitTest.Current.GetActivityLog(), @"TestResult\ActivityLog.txt", ref zip);
                            ZipFile(UnitTest.Current.GetExceptionLog(), @"TestResult\ExceptionLog.txt", ref zip);
                            ZipFile(UnitTest.Current.GetCoreLog(), @"TestResult\CoreLog.txt", ref zip);
                            // Finish writes the zip central directory; without it the archive
                            // would be unreadable.
                            zip.Finish();
                            zip.Close();
                            zip = null;

                            File.Move(fileNameTemp, fileName);
                            // The attachment is named log.zip in the mail, although the file on
                            // disk keeps its own name.
                            mail.AddFile(fileName, @"log.zip", @"application/x-zip-compressed");
                        
                            Smtp smtp = new Smtp();
                            smtp.Host = "localhost";
                            smtp.Port = 25;
                            smtp.SendUsing = Smtp.SendMethod.Smtp;

                            // Authentication is turned on only when both fields are filled; either
                            // empty means an anonymous send.
                            if (this._txtUsername.Text.Length != 0 && this._txtPassword.Text.Length != 0)
                            {
                                smtp.Username = this._txtUsername.Text;
                                smtp.Password = this._txtPassword.Text;
                                smtp.Authenticate = true;
                            }
                            // Runs at most twice: an SMTP failure switches to the pickup method
                            // and retries, and a pickup failure ends the loop with success still
                            // false.
                            bool firstRound = true;
                            bool success = false;
                            while (firstRound)
                            {
                                if (smtp.Send(mail))
                                {
                                    success = true;
                                    firstRound = false;
                                }
                                else if (smtp.SendUsing == Smtp.SendMethod.Smtp)
                                {
                                    smtp.SendUsing = Smtp.SendMethod.PickUp;
                                }
                                else
                                {
                                    firstRound = false;
                                }
                            }
                            // Setting DialogResult to OK is what lets the finally block below
                            // close the form.
                            if (success)
                            {
                                wForm.Hide();
                                wForm.Dispose();
                                wForm = null;
                                this.DialogResult = DialogResult.OK;
                                MessageBox.Show(this, "Mail sent");
                            } 
                            else if (this._grpSecurity.Visible)
                            {
                                // The second failure with credentials already shown points the
                                // user to the archive path, which stays on disk for a manual send.
                                wForm.Hide();
                                wForm.Dispose();
                                wForm = null;
                                MessageBox.Show(this, "Mail could not be send. Please send the email manually to helpdesk@supportvendor.example with the file \""+fileName+"\" attached" );
                            }
                            else
                            {
                                // The first failure reveals the credentials group; the form stays
                                // open so the next click sends with authentication.
                                wForm.Hide();
                                wForm.Dispose();
                                wForm = null;
                                MessageBox.Show(this, "Mail could not be send. Please enter your username and password");
                                this._grpSecurity.Visible = true;
                                this._txtUsername.Focus();
                            }
                        } 
                        catch (Exception err)
                        {
                            // Any exception while building or sending lands here, with message and
                            // stack trace shown, and the form stays open.
                            wForm.Hide();
                            wForm.Dispose();
                            wForm = null;
                            MessageBox.Show(this, "An unknown error occured during preparation of mail"+System.Environment.NewLine+err.Message+System.Environment.NewLine+err.StackTrace );
                        }
                    }
                    // Each branch above disposes and nulls the wait form, so this only disposes
                    // one no branch handled, never twice.
                    if (wForm != null)
                    {
                        wForm.Hide();
                        wForm.Dispose();
                        wForm = null;
                    }
                    // Buttons are re-enabled so the user can retry after a failure.
                    this._btnSend.Enabled = true;
                    this._btnCancel.Enabled = true;
                }
            }
            catch (Exception err)
            {
                // Catches errors outside the inner handler, such as in validation or while
                // disposing the mail object.
                MessageBox.Show(this, "An unknown error occured during sending of mail"+System.Environment.NewLine+err.Message);
            }
            finally
            {
                // The form closes once the mail was sent. After a failed validation or send it
                // stays open so the input can be corrected.
                if (this.DialogResult == DialogResult.OK)
                    this.CloseForm();
            }
        }
        /// <summary>
        /// Recurses into subdirectories first, mirroring their names under entryPath, then adds
        /// files written within the last ten days; an exception abandons the rest of that directory
        /// without error.
        /// </summary>
        private void AddDirectory(ref ZipOutputStream zip, string path, string entryPath)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(path);
                DirectoryInfo[] directories = directory.GetDirectories();
                foreach (DirectoryInfo subDirectory in directories)
                {
                    AddDirectory(ref zip, subDirectory.FullName, entryPath+@"\"+subDirectory.Name);
                }
                FileInfo[] files = directory.GetFiles();
                foreach (FileInfo file in files)
                {
                    // For example, a file last written 8 days ago is included and one written 11
                    // days ago is not.
                    if (file.LastWriteTime >= DateTime.Now.AddDays(-10))
                    {
                        AddFile(ref zip, file.FullName, entryPath+@"\"+file.Name);
                    }
                }
            }
            catch (Exception){}
        }
        /// <summary>
        /// Copies one file from disk into the archive under entryPath; errors are swallowed so one
        /// unreadable file does not stop the archive.
        /// </summary>
        private void AddFile(ref ZipOutputStream zip, string path, string entryPath)
        {
            try
            {
                ZipEntry entry = new ZipEntry(entryPath);
                // The entry is opened before the file is, so a file that cannot be opened still
                // leaves an empty entry with this name.
                zip.PutNextEntry(entry);
                using(FileStream streamReader = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Reads the whole file into memory in one buffer sized from its length.
                    byte[] streamArray = new byte[streamReader.Length];
                    streamReader.Read(streamArray, 0, streamArray.Length);
                    zip.Write(streamArray, 0, streamArray.Length);
                    streamReader.Close();
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// Joins the log rows into one text entry, each row followed by a newline; an empty
        /// collection yields an empty entry and a null one throws and is skipped.
        /// </summary>
        private void ZipFile(StringCollection log, string entryName, ref ZipOutputStream zip)
        {
            try
            {
                StringBuilder logBulder = new StringBuilder(4096);
                foreach(string row in log)
                {
                    logBulder.Append(row);
                    logBulder.Append(System.Environment.NewLine);
                }
                zip.PutNextEntry(new ZipEntry(entryName));
                // ASCII gives one byte per character, so the builder's character count equals the
                // byte count written.
                zip.Write(Encoding.ASCII.GetBytes(logBulder.ToString()), 0, logBulder.Length);
            }
            catch (Exception){}
        }

        /// <summary>
        /// Sets Cancel before closing so the caller can tell the user dismissed the dialog without
        /// sending.
        /// </summary>
        private void _btnCancel_Click(object sender, System.EventArgs e)
        {
			this.DialogResult = DialogResult.Cancel;
			this.CloseForm();
        }
        private void CloseForm()
        {
            this.Close();
        }
	}
}
