using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Configuration;
using System.Reflection;

using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Threading;
using PellaLor.Common.Windows;

using PellaLor.MailGateway.Processing;
using System.Drawing;


namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
	public class DecodeQueueApplication : WindowsApplicationEntryPoint
	{
		private const 		string APPLICATION_NAME = "DecodeQueue";
		#region Private data
        private System.ComponentModel.IContainer components;
        private TabControl _tabCtrl;
        private TabPage _tabSearch;
        private SearchPanel _pnlSearch;
        private FolderBrowserDialog _dlgFolderBrowser;
        private Label label1;
        private TextBox _txtQueueDirectory;
        private Button _btnQueueFolderBrowser;
        private CheckBox _chkObfuscated;
		#endregion // Private data

		#region Construction
		public DecodeQueueApplication()
			: base(APPLICATION_NAME, ApplicationTypeEnum.Gui)
		{
			InitializeComponent();
			// This must follow InitializeComponent, because that call creates _pnlSearch.
			_pnlSearch.Initialize(this);
		}
		#endregion // Construction

        #region Implementation of PellaLor.Common.Windows.WindowsApplicationEntryPoint
        public override string ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }
        #endregion // Implementation of PellaLor.Common.Windows.WindowsApplicationEntryPoint

		#region Event Handlers
		private void _btnQueueFolderBrowser_Click(object sender, EventArgs e)
		{
			// The text changes only on OK; cancelling keeps whatever path was typed.
			if (_dlgFolderBrowser.ShowDialog(this) == DialogResult.OK)
			{
				_txtQueueDirectory.Text = _dlgFolderBrowser.SelectedPath;
			}
		}

		/// <summary>
		/// Read live from the text box on each call; it is not checked and may be empty.
		/// </summary>
		internal string QueueDirectory
		{
			get { return _txtQueueDirectory.Text; }
		}

		internal bool IsObfuscated
		{
			get { return _chkObfuscated.Checked; }
		}
		#endregion // Event Handlers

        #region Override methods
        public override int Execute(string[] args)
        {
            // The settings file is the assembly path plus ".config", for example DecodeQueue.exe
            // gives DecodeQueue.exe.config. It is set before base.Execute runs.
            Common.Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            return base.Execute(args);
        }
        #endregion // Override methods

		private void _tabCtrl_Resize(object sender, EventArgs e)
		{
			// Invalidate followed by Update forces the tab control to repaint immediately during a
			// resize.
			_tabCtrl.Invalidate();
			_tabCtrl.Update();
		}

		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DecodeQueueApplication));
            this._tabCtrl = new System.Windows.Forms.TabControl();
            this._tabSearch = new System.Windows.Forms.TabPage();
            this._pnlSearch = new PellaLor.MailGateway.Windows.Applications.DecodeQueue.SearchPanel();
            this._dlgFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.label1 = new System.Windows.Forms.Label();
            this._txtQueueDirectory = new System.Windows.Forms.TextBox();
            this._btnQueueFolderBrowser = new System.Windows.Forms.Button();
            this._chkObfuscated = new System.Windows.Forms.CheckBox();
            this._tabCtrl.SuspendLayout();
            this._tabSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabCtrl
            // 
            this._tabCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._tabCtrl.Controls.Add(this._tabSearch);
            this._tabCtrl.Location = new System.Drawing.Point(13, 54);
            this._tabCtrl.Name = "_tabCtrl";
            this._tabCtrl.SelectedIndex = 0;
            this._tabCtrl.Size = new System.Drawing.Size(769, 459);
            this._tabCtrl.TabIndex = 0;
            this._tabCtrl.Resize += new System.EventHandler(this._tabCtrl_Resize);
            // 
            // _tabSearch
            // 
            this._tabSearch.Controls.Add(this._pnlSearch);
            this._tabSearch.Location = new System.Drawing.Point(4, 22);
            this._tabSearch.Name = "_tabSearch";
            this._tabSearch.Padding = new System.Windows.Forms.Padding(3);
            this._tabSearch.Size = new System.Drawing.Size(761, 433);
            this._tabSearch.TabIndex = 0;
            this._tabSearch.Text = "Search";
            this._tabSearch.UseVisualStyleBackColor = true;
            // 
            // _pnlSearch
            // 
            this._pnlSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlSearch.Location = new System.Drawing.Point(17, 18);
            this._pnlSearch.Name = "_pnlSearch";
            this._pnlSearch.Size = new System.Drawing.Size(825, 410);
            this._pnlSearch.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Queue directory:";
            // 
            // _txtQueueDirectory
            // 
            this._txtQueueDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtQueueDirectory.Location = new System.Drawing.Point(105, 4);
            this._txtQueueDirectory.Name = "_txtQueueDirectory";
            this._txtQueueDirectory.Size = new System.Drawing.Size(596, 20);
            this._txtQueueDirectory.TabIndex = 2;
            // 
            // _btnQueueFolderBrowser
            // 
            this._btnQueueFolderBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnQueueFolderBrowser.Location = new System.Drawing.Point(707, 2);
            this._btnQueueFolderBrowser.Name = "_btnQueueFolderBrowser";
            this._btnQueueFolderBrowser.Size = new System.Drawing.Size(75, 23);
            this._btnQueueFolderBrowser.TabIndex = 3;
            this._btnQueueFolderBrowser.Text = "Browse";
            this._btnQueueFolderBrowser.UseVisualStyleBackColor = true;
            this._btnQueueFolderBrowser.Click += new System.EventHandler(this._btnQueueFolderBrowser_Click);
            // 
            // _chkObfuscated
            // 
            this._chkObfuscated.AutoSize = true;
            this._chkObfuscated.CheckAlign = System.Drawing.ContentAlignment.TopRight;
            this._chkObfuscated.Checked = true;
            this._chkObfuscated.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkObfuscated.Location = new System.Drawing.Point(688, 31);
            this._chkObfuscated.Name = "_chkObfuscated";
            this._chkObfuscated.Size = new System.Drawing.Size(90, 17);
            this._chkObfuscated.TabIndex = 4;
            this._chkObfuscated.Text = "Is obfuscated";
            this._chkObfuscated.UseVisualStyleBackColor = true;
            // 
            // DecodeQueueApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(794, 525);
            this.Controls.Add(this._chkObfuscated);
            this.Controls.Add(this._btnQueueFolderBrowser);
            this.Controls.Add(this._txtQueueDirectory);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._tabCtrl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DecodeQueueApplication";
            this.Text = "Decode Queue";
            this._tabCtrl.ResumeLayout(false);
            this._tabSearch.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion Windows Form Designer generated code
	}
}
