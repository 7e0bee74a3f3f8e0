/*
 * Shows a diagnostics window that downloads the messages of a POP3 mailbox into a folder as .eml
 * files. The user enters server, username, password and target path, or fills the path with the
 * Browse button's folder dialog. Start disables the inputs, connects, fetches the UIDL list and
 * retrieves each message in turn, saving it under its list position. Failures are reported in
 * message boxes, and the inputs are re-enabled afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

namespace PellaLor.Common.Windows.Applications.MailDumper
{
    internal class MailDumperForm : WindowsApplicationEntryPoint
    {
        /// <summary>
        /// Passed to the base constructor and also returned by GetApplicationName, so both report
        /// the same name.
        /// </summary>
        public const string APPLICATION_NAME = "MailDumper";

        private IContainer components;
        private Label label1;
        private TextBox _txtServer;
        private Label label2;
        private TextBox _txtUsername;
        private Label label3;
        private TextBox _txtPassword;
        private Button _btnRetrieve;
        private Label label4;
        private TextBox _txtPath;
        private Button _btnBrowse;
        private FolderBrowserDialog folderBrowserDialog1;

        public MailDumperForm() : base(APPLICATION_NAME, ApplicationTypeEnum.Diagnostics)
        {
            InitializeComponent();
        }

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        private void _btnBrowse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
            {
                _txtPath.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// The whole download runs inside this click handler, so the window stays busy until every
        /// message has been handled; disabling the inputs keeps them fixed for the run.
        /// </summary>
        private void _btnRetrieve_Click(object sender, EventArgs e)
        {
            _btnRetrieve.Enabled = false;
            _btnBrowse.Enabled = false;
            _txtUsername.Enabled = false;
            _txtServer.Enabled = false;
            _txtPassword.Enabled = false;
            _txtPath.Enabled = false;
            using (Pop3Client pop3Client = new Pop3Client())
            {
                // Declared outside the try so the finally block can dispose the buffer from the
                // last iteration, even after an exception.
                IASCIIStringBuffer mime = null;
                try
                {
                    if (pop3Client.Connect(_txtServer.Text.Trim(), _txtUsername.Text.Trim(), _txtPassword.Text.Trim()))
                    {
                        List<string> uidlList = pop3Client.GetUidlList();
                        // Counts every UIDL, including failed ones, so names follow list position:
                        // if the second retrieval fails, the files are 0.eml and 2.eml with no
                        // 1.eml.
                        int i = 0;
                        foreach (string uidl in uidlList)
                        {
                            // Releases the previous message's buffer before RetrieveMessage
                            // overwrites the out variable.
                            if (mime != null)
                            {
                                mime.Dispose();
                                mime = null;
                            }
                            if (pop3Client.RetrieveMessage(uidl, out mime))
                            {
                                FileHelper.FileSave(Path.Combine(_txtPath.Text.Trim(), i + ".eml"), mime, false);
                            }
                            else
                            {
                                MessageBox.Show(this, "Failed to download uidl " + uidl);
                            }
                            i++;
                        }
                        MessageBox.Show(this, "Finished");
                    }
                    else
                    {
                        // Thrown so the catch below shows the failure in the same message box path
                        // as other errors.
                        throw new Exception("Failed to connect");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                }
                finally
                {
                    if (mime != null)
                    {
                        mime.Dispose();
                        mime = null;
                    }
                }
            }
            // Reached after failures too, because the catch handles every exception from the
            // download.
            _btnRetrieve.Enabled = true;
            _btnBrowse.Enabled = true;
            _txtUsername.Enabled = true;
            _txtServer.Enabled = true;
            _txtPassword.Enabled = true;
            _txtPath.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            _txtServer = new TextBox();
            label2 = new Label();
            _txtUsername = new TextBox();
            label3 = new Label();
            _txtPassword = new TextBox();
            _btnRetrieve = new Button();
            label4 = new Label();
            _txtPath = new TextBox();
            _btnBrowse = new Button();
            folderBrowserDialog1 = new FolderBrowserDialog();
            SuspendLayout();
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Location = new Point(13, 13);
            label1.Name = "label1";
            label1.Size = new Size(38, 13);
            label1.TabIndex = 0;
            label1.Text = "Server";
            //
            // _txtServer
            //
            _txtServer.Location = new Point(16, 30);
            _txtServer.Name = "_txtServer";
            _txtServer.Size = new Size(321, 20);
            _txtServer.TabIndex = 0;
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Location = new Point(13, 57);
            label2.Name = "label2";
            label2.Size = new Size(55, 13);
            label2.TabIndex = 0;
            label2.Text = "Username";
            //
            // _txtUsername
            //
            _txtUsername.Location = new Point(16, 74);
            _txtUsername.Name = "_txtUsername";
            _txtUsername.Size = new Size(321, 20);
            _txtUsername.TabIndex = 1;
            //
            // label3
            //
            label3.AutoSize = true;
            label3.Location = new Point(13, 102);
            label3.Name = "label3";
            label3.Size = new Size(53, 13);
            label3.TabIndex = 0;
            label3.Text = "Password";
            //
            // _txtPassword
            //
            _txtPassword.Location = new Point(16, 119);
            _txtPassword.Name = "_txtPassword";
            _txtPassword.PasswordChar = '*';
            _txtPassword.Size = new Size(321, 20);
            _txtPassword.TabIndex = 2;
            _txtPassword.UseSystemPasswordChar = true;
            //
            // _btnRetrieve
            //
            _btnRetrieve.Location = new Point(343, 207);
            _btnRetrieve.Name = "_btnRetrieve";
            _btnRetrieve.Size = new Size(75, 23);
            _btnRetrieve.TabIndex = 5;
            _btnRetrieve.Text = "Start";
            _btnRetrieve.UseVisualStyleBackColor = true;
            _btnRetrieve.Click += new EventHandler(_btnRetrieve_Click);
            //
            // label4
            //
            label4.AutoSize = true;
            label4.Location = new Point(13, 153);
            label4.Name = "label4";
            label4.Size = new Size(29, 13);
            label4.TabIndex = 0;
            label4.Text = "Path";
            //
            // _txtPath
            //
            _txtPath.Location = new Point(16, 169);
            _txtPath.Name = "_txtPath";
            _txtPath.Size = new Size(321, 20);
            _txtPath.TabIndex = 3;
            //
            // _btnBrowse
            //
            _btnBrowse.Location = new Point(343, 167);
            _btnBrowse.Name = "_btnBrowse";
            _btnBrowse.Size = new Size(75, 23);
            _btnBrowse.TabIndex = 4;
            _btnBrowse.Text = "[ ... ]";
            _btnBrowse.UseVisualStyleBackColor = true;
            _btnBrowse.Click += new EventHandler(_btnBrowse_Click);
            //
            // MailDumperForm
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(424, 242);
            Controls.Add(_btnBrowse);
            Controls.Add(_btnRetrieve);
            Controls.Add(_txtPath);
            Controls.Add(label4);
            Controls.Add(_txtPassword);
            Controls.Add(label3);
            Controls.Add(_txtUsername);
            Controls.Add(label2);
            Controls.Add(_txtServer);
            Controls.Add(label1);
            MaximizeBox = false;
            Name = "MailDumperForm";
            Text = "MailDumperForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
