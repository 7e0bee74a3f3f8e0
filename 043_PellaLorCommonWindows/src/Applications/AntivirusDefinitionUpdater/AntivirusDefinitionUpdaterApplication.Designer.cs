using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows.Applications.AntivirusDefinitionUpdater
{
	partial class AntivirusDefinitionUpdaterApplication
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AntivirusDefinitionUpdaterApplication));
            this._prgUpdateStatus = new PellaLor.Common.Windows.Controls.ExProgressBar();
            this._btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
            this._pnlMail = new PellaLor.Common.Windows.Controls.XPPanel();
            this._grpMain = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._lblText = new System.Windows.Forms.Label();
            this._pnlMail.SuspendLayout();
            this._grpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // _prgUpdateStatus
            // 
            this._prgUpdateStatus.ColorBackGround = System.Drawing.Color.White;
            this._prgUpdateStatus.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
            this._prgUpdateStatus.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
            this._prgUpdateStatus.ColorText = System.Drawing.Color.Black;
            this._prgUpdateStatus.Location = new System.Drawing.Point(9, 72);
            this._prgUpdateStatus.Name = "_prgUpdateStatus";
            this._prgUpdateStatus.Position = 50;
            this._prgUpdateStatus.PositionMax = 100;
            this._prgUpdateStatus.PositionMin = 0;
            this._prgUpdateStatus.ProgressText = "{0} %";
            this._prgUpdateStatus.ProgressType = PellaLor.Common.Windows.Controls.ExProgressBar.ProgressTypeEnum.Step;
            this._prgUpdateStatus.Size = new System.Drawing.Size(422, 23);
            this._prgUpdateStatus.SleepPeriod = 500;
            this._prgUpdateStatus.TabIndex = 0;
            this._prgUpdateStatus.Text = "50 %";
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._btnCancel.Location = new System.Drawing.Point(356, 119);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 1;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.Click += new System.EventHandler(_btnCancel_Click);
            // 
            // _pnlMail
            // 
            this._pnlMail.AutoSize = true;
            this._pnlMail.BackgroundGradiant = true;
            this._pnlMail.BackgroundImage = null;
            this._pnlMail.Border = true;
            this._pnlMail.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pnlMail.BorderWidth = 1;
            this._pnlMail.Caption = false;
            this._pnlMail.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
            this._pnlMail.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
            this._pnlMail.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMail.CaptionHeight = 24;
            this._pnlMail.CaptionText = "Update status";
            this._pnlMail.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._pnlMail.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._pnlMail.Controls.Add(this._grpMain);
            this._pnlMail.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMail.Font = new System.Drawing.Font("Arial", 14F);
            this._pnlMail.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMail.GradientEnd = System.Drawing.Color.DarkGray;
            this._pnlMail.GradientStart = System.Drawing.Color.Gainsboro;
            this._pnlMail.IconVisible = false;
            this._pnlMail.Location = new System.Drawing.Point(0, 0);
            this._pnlMail.Name = "_pnlMail";
            this._pnlMail.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this._pnlMail.PanelIcon = null;
            this._pnlMail.Size = new System.Drawing.Size(440, 164);
            this._pnlMail.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.Single;
            this._pnlMail.TabIndex = 2;
            this._pnlMail.TextAntialias = true;
            // 
            // _grpMain
            // 
            this._grpMain.BackColor = System.Drawing.Color.Transparent;
            this._grpMain.Controls.Add(this._lblText);
            this._grpMain.Controls.Add(this._btnCancel);
            this._grpMain.Controls.Add(this._prgUpdateStatus);
            this._grpMain.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._grpMain.Icon = ((System.Drawing.Icon)(resources.GetObject("_grpMain.Icon")));
            this._grpMain.Image = null;
            this._grpMain.IsTransparent = false;
            this._grpMain.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpMain.Location = new System.Drawing.Point(0, 3);
            this._grpMain.Name = "_grpMain";
            this._grpMain.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpMain.Size = new System.Drawing.Size(448, 161);
            this._grpMain.TabIndex = 3;
            this._grpMain.Text = "VIRUSfighter for PellaLor Mail Gateway definition update";
            // 
            // _lblText
            // 
            this._lblText.BackColor = System.Drawing.Color.Transparent;
            this._lblText.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblText.Location = new System.Drawing.Point(44, 35);
            this._lblText.Name = "_lblText";
            this._lblText.Size = new System.Drawing.Size(387, 25);
            this._lblText.TabIndex = 2;
            // 
            // AntivirusDefinitionUpdaterApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 164);
            this.Controls.Add(this._pnlMail);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "AntivirusDefinitionUpdaterApplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VIRUSfighter definition updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(AntivirusDefinitionUpdaterApplication_FormClosing);
            this._pnlMail.ResumeLayout(false);
            this._grpMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ExProgressBar _prgUpdateStatus;
        private GlassButton _btnCancel;
        private XPPanel _pnlMail;
        private OutlookGroupBox _grpMain;
        private System.Windows.Forms.Label _lblText;
    }
}
