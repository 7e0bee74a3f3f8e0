namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
	partial class SystemDiagnosticsSendLogForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemDiagnosticsSendLogForm));
			this._btnSend = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lblFrom = new System.Windows.Forms.Label();
			this._txtFromAddress = new System.Windows.Forms.TextBox();
			this._lblTo = new System.Windows.Forms.Label();
			this._txtToAddress = new System.Windows.Forms.TextBox();
			this._txtBody = new System.Windows.Forms.TextBox();
			this._chkSendCopy = new System.Windows.Forms.CheckBox();
			this._lblAdditionalInfo = new System.Windows.Forms.Label();
			this._picPaperclip = new System.Windows.Forms.PictureBox();
			this._lblAttachmentName = new System.Windows.Forms.Label();
			this._errProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._bkgWorker = new System.ComponentModel.BackgroundWorker();
			this._progressBar = new PellaLor.Common.Windows.Controls.ExProgressBar();
			((System.ComponentModel.ISupportInitialize)(this._picPaperclip)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._errProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _btnSend
			// 
			this._btnSend.Location = new System.Drawing.Point(444, 303);
			this._btnSend.Name = "_btnSend";
			this._btnSend.Size = new System.Drawing.Size(75, 23);
			this._btnSend.TabIndex = 4;
			this._btnSend.Text = "Send";
			this._btnSend.Click += new System.EventHandler(this._btnSend_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Location = new System.Drawing.Point(363, 303);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Size = new System.Drawing.Size(75, 23);
			this._btnCancel.TabIndex = 5;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _lblFrom
			// 
			this._lblFrom.AutoSize = true;
			this._lblFrom.Location = new System.Drawing.Point(12, 12);
			this._lblFrom.Name = "_lblFrom";
			this._lblFrom.Size = new System.Drawing.Size(33, 13);
			this._lblFrom.TabIndex = 2;
			this._lblFrom.Text = "From:";
			// 
			// _txtFromAddress
			// 
			this._errProvider.SetIconPadding(this._txtFromAddress, 5);
			this._txtFromAddress.Location = new System.Drawing.Point(15, 28);
			this._txtFromAddress.Name = "_txtFromAddress";
			this._txtFromAddress.Size = new System.Drawing.Size(485, 20);
			this._txtFromAddress.TabIndex = 0;
			// 
			// _lblTo
			// 
			this._lblTo.AutoSize = true;
			this._lblTo.Location = new System.Drawing.Point(12, 54);
			this._lblTo.Name = "_lblTo";
			this._lblTo.Size = new System.Drawing.Size(23, 13);
			this._lblTo.TabIndex = 2;
			this._lblTo.Text = "To:";
			// 
			// _txtToAddress
			// 
			this._txtToAddress.Enabled = false;
			this._txtToAddress.Location = new System.Drawing.Point(15, 70);
			this._txtToAddress.Name = "_txtToAddress";
			this._txtToAddress.Size = new System.Drawing.Size(485, 20);
			this._txtToAddress.TabIndex = 1;
			// 
			// _txtBody
			// 
			this._txtBody.Location = new System.Drawing.Point(15, 148);
			this._txtBody.Multiline = true;
			this._txtBody.Name = "_txtBody";
			this._txtBody.Size = new System.Drawing.Size(504, 149);
			this._txtBody.TabIndex = 3;
			// 
			// _chkSendCopy
			// 
			this._chkSendCopy.AutoSize = true;
			this._chkSendCopy.Checked = true;
			this._chkSendCopy.CheckState = System.Windows.Forms.CheckState.Checked;
			this._chkSendCopy.Location = new System.Drawing.Point(15, 96);
			this._chkSendCopy.Name = "_chkSendCopy";
			this._chkSendCopy.Size = new System.Drawing.Size(106, 17);
			this._chkSendCopy.TabIndex = 2;
			this._chkSendCopy.Text = "Send copy to me";
			this._chkSendCopy.UseVisualStyleBackColor = true;
			// 
			// _lblAdditionalInfo
			// 
			this._lblAdditionalInfo.AutoSize = true;
			this._lblAdditionalInfo.Location = new System.Drawing.Point(12, 130);
			this._lblAdditionalInfo.Name = "_lblAdditionalInfo";
			this._lblAdditionalInfo.Size = new System.Drawing.Size(110, 13);
			this._lblAdditionalInfo.TabIndex = 6;
			this._lblAdditionalInfo.Text = "Additional information:";
			// 
			// _picPaperclip
			// 
			this._picPaperclip.Location = new System.Drawing.Point(272, 96);
			this._picPaperclip.Name = "_picPaperclip";
			this._picPaperclip.Size = new System.Drawing.Size(16, 16);
			this._picPaperclip.TabIndex = 7;
			this._picPaperclip.TabStop = false;
			// 
			// _lblAttachmentName
			// 
			this._lblAttachmentName.AutoSize = true;
			this._lblAttachmentName.Location = new System.Drawing.Point(295, 97);
			this._lblAttachmentName.Name = "_lblAttachmentName";
			this._lblAttachmentName.Size = new System.Drawing.Size(113, 13);
			this._lblAttachmentName.TabIndex = 8;
			this._lblAttachmentName.Text = "SystemDiagnostics.log";
			// 
			// _errProvider
			// 
			this._errProvider.ContainerControl = this;
			// 
			// _bkgWorker
			// 
			this._bkgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._bkgWorker_DoWork);
			this._bkgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._bkgWorker_RunWorkerCompleted);
			// 
			// _progressBar
			// 
			this._progressBar.ColorBackGround = System.Drawing.Color.White;
			this._progressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
			this._progressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
			this._progressBar.ColorText = System.Drawing.Color.Black;
			this._progressBar.Location = new System.Drawing.Point(33, 176);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Position = 50;
			this._progressBar.PositionMax = 100;
			this._progressBar.PositionMin = 0;
			this._progressBar.ProgressText = "{0} %";
			this._progressBar.ProgressType = PellaLor.Common.Windows.Controls.ExProgressBar.ProgressTypeEnum.PingPongProgress;
			this._progressBar.Size = new System.Drawing.Size(462, 29);
			this._progressBar.SleepPeriod = 500;
			this._progressBar.TabIndex = 9;
			this._progressBar.Text = "Sending e-mail";
			this._progressBar.Visible = false;
			// 
			// SystemDiagnosticsSendLogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(531, 338);
			this.Controls.Add(this._progressBar);
			this.Controls.Add(this._lblAttachmentName);
			this.Controls.Add(this._picPaperclip);
			this.Controls.Add(this._lblAdditionalInfo);
			this.Controls.Add(this._chkSendCopy);
			this.Controls.Add(this._txtBody);
			this.Controls.Add(this._txtToAddress);
			this.Controls.Add(this._lblTo);
			this.Controls.Add(this._txtFromAddress);
			this.Controls.Add(this._lblFrom);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnSend);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SystemDiagnosticsSendLogForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Send diagnostic data to |PARTNER|";
			((System.ComponentModel.ISupportInitialize)(this._picPaperclip)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._errProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Common.Windows.Controls.GlassButton _btnSend;
		private Common.Windows.Controls.GlassButton _btnCancel;
		private System.Windows.Forms.Label _lblFrom;
		private System.Windows.Forms.TextBox _txtFromAddress;
		private System.Windows.Forms.Label _lblTo;
		private System.Windows.Forms.TextBox _txtToAddress;
		private System.Windows.Forms.TextBox _txtBody;
		private System.Windows.Forms.CheckBox _chkSendCopy;
		private System.Windows.Forms.Label _lblAdditionalInfo;
		private System.Windows.Forms.PictureBox _picPaperclip;
		private System.Windows.Forms.Label _lblAttachmentName;
		private System.Windows.Forms.ErrorProvider _errProvider;
		private System.ComponentModel.BackgroundWorker _bkgWorker;
		private Common.Windows.Controls.ExProgressBar _progressBar;

	}
}
