/*
 * Sends diagnostic data as e-mail. The Send button checks the sender address on the UI thread and
 * then starts the background worker. The worker reads the control values back through SyncInvoke
 * and builds matching HTML and plain-text bodies. It zips the full diagnostic log and the log
 * directory into memory, attaches the zip, and delivers the mail to each recipient through that
 * recipient's MX hosts. The completion handler hides the progress bar and then either shows the
 * error or closes the dialog with OK.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using PellaLor.Common;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Windows;
using PellaLor.Common.Resources;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1;
using PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics;
using System.IO;
using PellaLor.Common.IO.Compression.Zip;
using System.ComponentModel;
using MailboxData = PellaLor.Common.Net.Mail.MailStrategy.MailboxData;
#endregion Using Directives

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
	public partial class SystemDiagnosticsSendLogForm : Form
	{
		/// <summary>
		/// This one name is used for the label shown in the dialog and for the attachment name in
		/// the mail.
		/// </summary>
		private const string ATTACHMENT_NAME = "SystemDiagnosticsResult.zip";

		private int _languageID = 2057;

		public SystemDiagnosticsSendLogForm()
		{
			InitializeComponent();

			// Sets the paperclip icon shown next to the attachment name; it is loaded from the
			// shared resource assembly.
			this._picPaperclip.Image = ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images." + @"paperclip_16x16.png", ResourcePathDefinitions.ResourceAssembly);
			this._txtToAddress.Text = "support@vendor.example";
			this._lblAttachmentName.Text = ATTACHMENT_NAME;
		}

		internal int LanguageID
		{
			set
			{
				if (this._languageID != value)
				{
					this._languageID = value;
				}
			}
		}

		private void _btnSend_Click(object sender, EventArgs e)
		{
			bool hasError = false;

			string fromAddress = _txtFromAddress.Text.Trim();
			// An empty or invalid address puts an error icon on the box. A valid one clears the
			// icon by setting an empty error string.
			if (string.IsNullOrEmpty(fromAddress) || !MailStrategy.ValidateEmail(fromAddress))
			{
				this._errProvider.SetError(_txtFromAddress, "Please enter a valid from e-mail address");
				hasError = true;
			}
			else
			{
				this._errProvider.SetError(_txtFromAddress, string.Empty);
			}

			// The IsBusy check keeps a second click from calling RunWorkerAsync while a send is
			// still running, which BackgroundWorker would reject with an exception.
			if (!hasError && !this._bkgWorker.IsBusy)
			{
				this._progressBar.Visible = true;
				// The designer sets SleepPeriod to 500; here it is lowered to 100 while sending.
				this._progressBar.SleepPeriod = 100;
				this._progressBar.StartPingPongProgress();

				this._bkgWorker.RunWorkerAsync();
			}
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void _bkgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			bool sendToSelf = false;
			// DoWork runs on a worker thread, so each control is read through SyncInvoke on the
			// control's own thread. The anonymous delegates write into captured locals to carry
			// the values back.
			ControlsHelper.SyncInvoke(this._chkSendCopy, delegate()
			{
				sendToSelf = this._chkSendCopy.Checked;
			});

			string fromAddress = null;
			ControlsHelper.SyncInvoke(this._txtFromAddress, delegate()
			{
				fromAddress = this._txtFromAddress.Text.Trim();
			});

			string comments = string.Empty;
			ControlsHelper.SyncInvoke(this._txtBody, delegate()
			{
				comments = this._txtBody.Text.Trim();
			});
			// This placeholder keeps the comments section of both bodies from being blank.
			if (string.IsNullOrEmpty(comments))
			{
				comments = "[No user comments entered]";
			}

			// Capacity 2 covers the fixed support recipient plus the optional copy to the sender.
			List<MailboxData> toList = new List<MailboxData>(2);
			toList.Add(new MailboxData("support@vendor.example"));
			if (sendToSelf)
			{
				toList.Add(new MailboxData(fromAddress));
			}

			// The two bodies carry the same content. For example, the comments "a\nb" become
			// "a<br/>b" in the HTML body and "a\r\nb" in the text body.
			StringBuilder mailBodyHtml = new StringBuilder(1024);
			mailBodyHtml.Append("<html><body>");
			mailBodyHtml.AppendFormat("UserID: {0}<br/>", Configuration.LastLoginUserID);
			mailBodyHtml.AppendFormat("InstallationID: {0}<br/>", Configuration.InstallationID);
			mailBodyHtml.AppendFormat("Company: {0}<br/>", Configuration.CompanyName);
			mailBodyHtml.AppendFormat("Contact: {0}<br/>", Configuration.CompanyContact);
			mailBodyHtml.AppendFormat("Email: {0}<br/>", Configuration.CompanyEmail);
			mailBodyHtml.Append("<br/>--------- User comments ---------<br/><br/>");
			mailBodyHtml.Append(comments.Replace("\n", "<br/>"));
			mailBodyHtml.Append("</body></html>");
			StringBuilder mailBody = new StringBuilder(1024);
			mailBody.AppendFormat("UserID: {0}\r\n", Configuration.LastLoginUserID);
			mailBody.AppendFormat("InstallationID: {0}\r\n", Configuration.InstallationID);
			mailBody.AppendFormat("Company: {0}\r\n", Configuration.CompanyName);
			mailBody.AppendFormat("Contact: {0}\r\n", Configuration.CompanyContact);
			mailBody.AppendFormat("Email: {0}\r\n", Configuration.CompanyEmail);
			mailBody.Append("\r\n--------- User comments ---------\r\n\r\n");
			mailBody.Append(comments.Replace("\n", "\r\n"));

			IPluginMail mail = null;

			MemoryStream zipStreamMemory = null;

			// Any exception leaves the method after the finally block has disposed the buffer and
			// the mail. The exception then reaches RunWorkerCompleted as e.Error.
			try
			{
				mail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMultipartMail();
				mail.To = toList;
				mail.From = new MailboxData(fromAddress);
				mail.Subject = WhitelabelConfiguration.ProductShortName + "-SystemDiagnostics report";
				mail.HtmlBody = mailBodyHtml.ToString();
				mail.TextBody = mailBody.ToString();

				zipStreamMemory = new MemoryStream(4096);

				ZipOutputStream zipStream = new ZipOutputStream(zipStreamMemory);
				// With IsStreamOwner set to false, closing the zip stream leaves zipStreamMemory
				// open so it can still be attached. Finish writes the end of the archive before
				// the close.
				zipStream.IsStreamOwner = false;
				zipStream.SetLevel(9);
				// The full in-memory log goes in first as FullLog.txt, then the log directory
				// under "Logs".
				byte[] fullLogBytes = Encoding.UTF8.GetBytes(ObjectContainer.ResolveSingleton<SystemDiagnosticsFullLog>(true).DataLogger.GetData());
				zipStream.PutNextEntry(new ZipEntry("FullLog.txt"));
				zipStream.Write(fullLogBytes, 0, fullLogBytes.Length);

				AddDirectory(zipStream, Configuration.LogPath, "Logs");

				zipStream.Finish();
				zipStream.Close();
				zipStream.Dispose();
				zipStream = null;

				// Rewinds the buffer so the attachment is read from the start of the zip.
				zipStreamMemory.Position = 0;

				mail.AddAttachment(zipStreamMemory, ATTACHMENT_NAME, "application/x-zip-compressed");

				bool useExplicitTls = Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes;
				foreach (MailboxData destAddress in mail.To)
				{
					bool sent = false;
					// MX hosts are tried in the order they are returned, and the first one that
					// reports OperationSucceed ends the loop. If no host succeeds, the throw stops
					// the remaining recipients. So when the support copy is sent but the self copy
					// fails, the user still sees an error.
					foreach (MXRecord dns in MXLookup.GetMXRecords(MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(destAddress.EmailAddress)).Domain))
					{
						if (SMTPClientEx.QuickSend(dns, fromAddress, destAddress.EmailAddress, mail).CheckFlag(SMTPClientStatusEnum.OperationSucceed))
						{
							sent = true;
							break;
						}
					}
					if (!sent)
					{
						throw new InvalidOperationException("The report could not be delivered to " + destAddress.EmailAddress);
					}
				}
			}
			finally
			{
				if (zipStreamMemory != null)
				{
					zipStreamMemory.Dispose();
					zipStreamMemory = null;
				}
				if (mail != null)
				{
					mail.Dispose();
					mail = null;
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread after DoWork returns; the dialog closes with OK only when the send succeeded.
		/// </summary>
		private void _bkgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this._progressBar.StopProgress();
			this._progressBar.Visible = false;

			// On error the dialog stays open, so the user can correct the input and send again.
			if (e.Error != null)
			{
				MessageBox.Show(this, "The diagnostics report could not be sent: " + e.Error.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Recurses into subdirectories before adding files, joining entry names with a backslash,
		/// so a.log in Sub becomes Logs\Sub\a.log. An exception ends the rest of this directory's
		/// walk, and the report goes out without those entries.
		/// </summary>
		private static void AddDirectory(ZipOutputStream zipStream, string path, string entryPath)
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(path);
				if (di.Exists)
				{
					DirectoryInfo[] dis = di.GetDirectories();
					foreach (DirectoryInfo d in dis)
					{
						AddDirectory(zipStream, d.FullName, entryPath + "\\" + d.Name);
					}
					FileInfo[] fis = di.GetFiles();
					foreach (FileInfo f in fis)
					{
						AddFile(zipStream, f.FullName, entryPath + "\\" + f.Name, f.Length);
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// The zip entry is opened before the source file. FileShare.ReadWrite lets a file that
		/// another process still has open for writing be read. The buffer size comes from the
		/// length recorded when the directory was listed.
		/// </summary>
		private static void AddFile(ZipOutputStream zipStream, string path, string entryPath, long fileLength)
		{
			FileStream zipFileStream = null;
			try
			{
				ZipEntry entry = new ZipEntry(entryPath);
				zipStream.PutNextEntry(entry);
				zipFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4 * 1024, false);
				byte[] fileBytes = new byte[fileLength];
				zipFileStream.Read(fileBytes, 0, fileBytes.Length);
				zipStream.Write(fileBytes, 0, fileBytes.Length);
			}
			catch (Exception)
			{ }
			finally
			{
				// The source file is closed whether the copy succeeded or threw.
				if (zipFileStream != null)
				{
					zipFileStream.Close();
					zipFileStream.Dispose();
					zipFileStream = null;
				}
			}
		}
	}
}
