namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
    using PellaLor.Common.Windows.Controls;

    public partial class SystemDiagnosticsApplication
    {
        /// <summary>
        /// Required designer variable
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// XP block panel used for showing the main information
        /// </summary>
        private PellaLor.Common.Windows.Controls.XPPanel _pnlMain;

        /// <summary>
        /// Finish button
        /// </summary>
        private GlassButton _btnFinish;

        /// <summary>
        /// Next button
        /// </summary>
        private GlassButton _btnNext;

        /// <summary>
        /// Cancel button
        /// </summary>
        private GlassButton _btnCancel;

        /// <summary>
        /// Previous button
        /// </summary>
        private GlassButton _btnPrevious;

        /// <summary>
        /// Panel with welcome page information
        /// </summary>
        private System.Windows.Forms.Panel _pnlPage0;

        /// <summary>
        /// Panel with test progress
        /// </summary>
        private System.Windows.Forms.Panel _pnlPage1;

        /// <summary>
        /// Panel with test results
        /// </summary>
        private System.Windows.Forms.Panel _pnlPage2;

        /// <summary>
        /// Report panel object for result reporting
        /// </summary>
        private ReportPanel _rpnlResults;

        /// <summary>
        /// ReportPanel object for progress reporting
        /// </summary>
        private ReportPanel _rpnlProgress;

        /// <summary>
        /// Label for general information on the first page
        /// </summary>
        private HtmlLabel _lblPage0_Description;

        /// <summary>
        /// List of unit test thats are available for execution
        /// </summary>
        private System.Windows.Forms.CheckedListBox _clbPage0_UnitTests;

        /// <summary>
        /// Used for repairing proccedures
        /// </summary>
        private ExProgressBar _repairProgressBar;

        /// <summary>The button to disaply the dialog to send a diagnostics log to PellaLor support.</summary>
        private GlassButton _btnSendDiagnosticsLog;

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemDiagnosticsApplication));
            this._pnlMain = new PellaLor.Common.Windows.Controls.XPPanel();
            this._pnlPage2 = new System.Windows.Forms.Panel();
            this._rpnlResults = new PellaLor.Common.Windows.Controls.ReportPanel();
            this._pnlPage0 = new System.Windows.Forms.Panel();
            this._lblPage0_Description = new PellaLor.Common.Windows.Controls.HtmlLabel();
            this._clbPage0_UnitTests = new System.Windows.Forms.CheckedListBox();
            this._btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnPrevious = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnNext = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnFinish = new PellaLor.Common.Windows.Controls.GlassButton();
            this._pnlPage1 = new System.Windows.Forms.Panel();
            this._rpnlProgress = new PellaLor.Common.Windows.Controls.ReportPanel();
            this._repairProgressBar = new ExProgressBar();
            this._btnSendDiagnosticsLog = new PellaLor.Common.Windows.Controls.GlassButton();
            this._pnlMain.SuspendLayout();
            this._pnlPage2.SuspendLayout();
            this._pnlPage0.SuspendLayout();
            this._pnlPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pnlMain
            // 
            this._pnlMain.BackgroundGradiant = true;
            this._pnlMain.BackgroundImage = ((System.Drawing.Bitmap)(null));
            this._pnlMain.Border = true;
            this._pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pnlMain.BorderWidth = 1;
            this._pnlMain.Caption = true;
            this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
            this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
            this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMain.CaptionHeight = 24;
            this._pnlMain.CaptionText = "System Diagnostics";
            this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._pnlMain.Controls.Add(this._pnlPage2);
            this._pnlMain.Controls.Add(this._pnlPage0);
            this._pnlMain.Controls.Add(this._btnCancel);
            this._pnlMain.Controls.Add(this._btnSendDiagnosticsLog);
            this._pnlMain.Controls.Add(this._btnPrevious);
            this._pnlMain.Controls.Add(this._btnNext);
            this._pnlMain.Controls.Add(this._btnFinish);
            this._pnlMain.Controls.Add(this._pnlPage1);
            this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
            this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
            this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
            this._pnlMain.IconVisible = false;
            this._pnlMain.Location = new System.Drawing.Point(0, 0);
            this._pnlMain.Name = "_pnlMain";
            this._pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this._pnlMain.PanelIcon = ((System.Drawing.Icon)(null));
            this._pnlMain.Size = new System.Drawing.Size(764, 512);
            this._pnlMain.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.XPBlocks;
            this._pnlMain.TabIndex = 0;
            this._pnlMain.TextAntialias = true;
            // 
            // _pnlPage2
            // 
            this._pnlPage2.Controls.Add(this._repairProgressBar);
            this._pnlPage2.Controls.Add(this._rpnlResults);
            this._pnlPage2.Location = new System.Drawing.Point(3, 27);
            this._pnlPage2.Name = "_pnlPage2";
            this._pnlPage2.Size = new System.Drawing.Size(758, 441);
            this._pnlPage2.TabIndex = 0;
            // 
            // _rpnlResults
            // 
            this._rpnlResults.AutoScroll = true;
            this._rpnlResults.AutoScrollToBottom = false;
            this._rpnlResults.Location = new System.Drawing.Point(3, 3);
            this._rpnlResults.Name = "_rpnlResults";
            this._rpnlResults.Size = new System.Drawing.Size(752, 435);
            this._rpnlResults.TabIndex = 0;
            // 
            // _pnlPage0
            // 
            this._pnlPage0.Controls.Add(this._lblPage0_Description);
            this._pnlPage0.Controls.Add(this._clbPage0_UnitTests);
            this._pnlPage0.Location = new System.Drawing.Point(3, 27);
            this._pnlPage0.Name = "_pnlPage0";
            this._pnlPage0.Size = new System.Drawing.Size(758, 441);
            this._pnlPage0.TabIndex = 4;
            // 
            // _lblPage0_Description
            // 
            this._lblPage0_Description.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._lblPage0_Description.Location = new System.Drawing.Point(16, 14);
            this._lblPage0_Description.Name = "_lblPage0_Description";
            this._lblPage0_Description.Size = new System.Drawing.Size(717, 144);
            this._lblPage0_Description.TabIndex = 1;
            // 
            // _clbPage0_UnitTests
            // 
            this._clbPage0_UnitTests.CheckOnClick = true;
            this._clbPage0_UnitTests.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this._clbPage0_UnitTests.FormattingEnabled = true;
            this._clbPage0_UnitTests.Location = new System.Drawing.Point(16, 177);
            this._clbPage0_UnitTests.Name = "_clbPage0_UnitTests";
            this._clbPage0_UnitTests.Size = new System.Drawing.Size(717, 208);
            this._clbPage0_UnitTests.TabIndex = 2;
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnCancel.Location = new System.Drawing.Point(179, 474);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(140, 26);
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // _btnPrevious
            // 
            this._btnPrevious.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnPrevious.Location = new System.Drawing.Point(325, 474);
            this._btnPrevious.Name = "_btnPrevious";
            this._btnPrevious.Size = new System.Drawing.Size(140, 26);
            this._btnPrevious.TabIndex = 2;
            this._btnPrevious.Text = "Previous";
            this._btnPrevious.Click += new System.EventHandler(this.ButtonPreviousClick);
            // 
            // _btnNext
            // 
            this._btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnNext.Location = new System.Drawing.Point(471, 474);
            this._btnNext.Name = "_btnNext";
            this._btnNext.Size = new System.Drawing.Size(140, 26);
            this._btnNext.TabIndex = 0;
            this._btnNext.Text = "Next";
            this._btnNext.Click += new System.EventHandler(this.ButtonNextClick);
            // 
            // _btnFinish
            // 
            this._btnFinish.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnFinish.Location = new System.Drawing.Point(471, 474);
            this._btnFinish.Name = "_btnFinish";
            this._btnFinish.Size = new System.Drawing.Size(140, 26);
            this._btnFinish.TabIndex = 1;
            this._btnFinish.Text = "Finish";
            this._btnFinish.Visible = false;
            this._btnFinish.Click += new System.EventHandler(this.ButtonFinishClick);
            // 
            // _pnlPage1
            // 
            this._pnlPage1.Controls.Add(this._rpnlProgress);
            this._pnlPage1.Location = new System.Drawing.Point(3, 27);
            this._pnlPage1.Name = "_pnlPage1";
            this._pnlPage1.Size = new System.Drawing.Size(758, 441);
            this._pnlPage1.TabIndex = 0;
            // 
            // _rpnlProgress
            // 
            this._rpnlProgress.AutoScroll = true;
            this._rpnlProgress.AutoScrollToBottom = false;
            this._rpnlProgress.Location = new System.Drawing.Point(3, 3);
            this._rpnlProgress.Name = "_rpnlProgress";
            this._rpnlProgress.Size = new System.Drawing.Size(752, 435);
            this._rpnlProgress.TabIndex = 1;
            // 
            // _repairProgressBar
            // 
            this._repairProgressBar.ColorBackGround = System.Drawing.Color.White;
            this._repairProgressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
            this._repairProgressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
            this._repairProgressBar.ColorText = System.Drawing.Color.Black;
            this._repairProgressBar.Location = new System.Drawing.Point(92, 206);
            this._repairProgressBar.Name = "_repairProgressBar";
            this._repairProgressBar.Position = 50;
            this._repairProgressBar.PositionMax = 100;
            this._repairProgressBar.PositionMin = 0;
            this._repairProgressBar.ProgressText = "{0} %";
            this._repairProgressBar.ProgressType = ExProgressBar.ProgressTypeEnum.PingPong;
            this._repairProgressBar.Size = new System.Drawing.Size(574, 29);
            this._repairProgressBar.SleepPeriod = 500;
            this._repairProgressBar.TabIndex = 3;
            this._repairProgressBar.Text = "Repairing";
            this._repairProgressBar.Visible = false;
            // 
            // _btnSendDiagnosticsLog
            // 
            this._btnSendDiagnosticsLog.Enabled = false;
            this._btnSendDiagnosticsLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._btnSendDiagnosticsLog.Location = new System.Drawing.Point(617, 474);
            this._btnSendDiagnosticsLog.Name = "_btnSendDiagnosticsLog";
            this._btnSendDiagnosticsLog.Size = new System.Drawing.Size(140, 26);
            this._btnSendDiagnosticsLog.TabIndex = 2;
            this._btnSendDiagnosticsLog.Text = "Send diagnostics log";
            this._btnSendDiagnosticsLog.Click += new System.EventHandler(this._btnSendDiagnosticsLog_Click);
            // 
            // SystemDiagnosticsApplication
            // 
            this.AcceptButton = this._btnNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(764, 512);
            this.Controls.Add(this._pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SystemDiagnosticsApplication";
            this.Text = "SEM System Diagnostics";
            this._pnlMain.ResumeLayout(false);
            this._pnlPage2.ResumeLayout(false);
            this._pnlPage0.ResumeLayout(false);
            this._pnlPage1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
