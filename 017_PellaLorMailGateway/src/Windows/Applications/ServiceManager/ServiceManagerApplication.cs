/*
 * A Windows Forms window that lets an operator start and stop two Windows services: the mail
 * gateway service and the web server behind the administration module. It also serves as an
 * application entry point whose host calls Execute. Execute points configuration at the
 * executable's .config file, sets the button states from the current service status, and then runs
 * the message loop until the window closes. Each click handler disables every button, performs its
 * start or stop call on the UI thread, and recomputes which buttons apply. When the Started flag
 * is set, Dispose also releases shared singletons.
 */
namespace PellaLor.MailGateway.Windows.Applications.ServiceManager
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    using PellaLor.Common;    
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Platform.Service;
    using PellaLor.Common.Platform.Webserver;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Windows;    
    
    /// <summary>
    /// Summary description for ServiceManagerApplication.
    /// </summary>
    [ApplicationName(APPLICATION_NAME)]
    public class ServiceManagerApplication : System.Windows.Forms.Form, IApplicationEntryPoint
    {
        #region Private constants
          
        /// <summary>
        /// Application name
        /// </summary>
        private const string APPLICATION_NAME = "ServiceManager";
        #endregion

        #region Private fields
        /// <summary>
        /// Tracks whether or not the application is started.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// ShowSplashScreen
        /// </summary>
        private bool _showSplashScreen;
        #endregion

        #region Designer Generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// These controls are created and laid out in InitializeComponent. Each group box holds a
        /// start button and a stop button, and their Click events are wired to the handlers further
        /// down.
        /// </summary>
        private PellaLor.Common.Windows.Controls.XPPanel _pnlMain;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grpSMGService;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grpW3C;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStopW3C;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStartW3C;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStopSFSMTP;
        private PellaLor.Common.Windows.Controls.GlassButton _btnStartSFSMTP;
        #endregion
        
        /// <summary>
        /// Only read and written through LanguageID. It holds 2057 until a caller assigns a
        /// different value.
        /// </summary>
        private int _languageID = 2057;

        #region Instance base functions
        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceManagerApplication()
        {
            // Required for designer support.
            this.InitializeComponent();
        }

        private void InitializeApplication()
        {
            // Button states are set once here, before the form is shown. After that they are
            // recomputed only when a click handler finishes, so a service started or stopped
            // elsewhere shows up only after the next click.
            this.SetButtonStates();
        }
        #endregion

        #region IApplicationEntryPoint Members
        /// <summary>
        /// Gets or sets a value indicating whether to show the splash screen.
        /// </summary>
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

		/// <summary>
		/// Get the application type.
		/// </summary>
		/// <value>The application type.</value>
        public ApplicationTypeEnum ApplicationType
        {
			get
			{
				return Common.Windows.ApplicationTypeEnum.ContentEmailEditor;
			}
        }

		/// <summary>
		/// The language ID for the application.
		/// </summary>
		public int LanguageID
		{
			get { return this._languageID; }
			set { this._languageID = value; }
		}

        /// <summary>
        /// Application name.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }

        /// <summary>
        /// Executes the application
        /// </summary>
        /// <param name="args">parameter</param>
        /// <returns>Returns the error code</returns>
        public int Execute(string[] args)
        {
			// The settings file is set before InitializeApplication, so it is in place before the
			// service state checks run.
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");            

			this.InitializeApplication();                       

			// Enable visual styles, if the underlaying operating system supports this
			Application.EnableVisualStyles();
			Application.DoEvents();
            
			// Application.Run blocks until the form closes. Execute then returns 0 whether or not
			// any start or stop action worked.
			Application.Run(this);                         

			return 0;
        }
        #endregion

        #region IPluginLifecycle Members
        /// <summary>
        /// Get / Set whether the plugin has been started
        /// </summary>
        public bool Started
        {
            get
            {
                return this._isStarted;
            }

 			set
            {
                this._isStarted = value;
            }
        }
        #endregion

        private bool SMGServiceInstalled
        {
            get { return ServiceHelper.IsServiceInstalled(WhitelabelConfiguration.SolutionServiceName); }
        }
        private bool SMGServiceRunning
        {
            // The installed check comes first and short-circuits, so the running query is made
            // only for an installed service. A missing service reads as not running.
            get { return SMGServiceInstalled && ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName); }
        }
        private bool W3CServiceInstalled
        {
            get { return ServiceHelper.IsServiceInstalled(WhitelabelConfiguration.WebserverServiceName); }
        }
        private bool W3CServiceRunning
        {
            get { return W3CServiceInstalled && ServiceHelper.IsServiceRunning(WhitelabelConfiguration.WebserverServiceName); }
        }
                
        private void SetButtonStates()
        {
            // For an installed service exactly one button is enabled, start when stopped and stop
            // when running; for a missing service both are disabled. Example: installed and not
            // running gives start true, stop false.
            this._btnStartW3C.Enabled = this.W3CServiceInstalled && !this.W3CServiceRunning;
            this._btnStopW3C.Enabled = this.W3CServiceInstalled && this.W3CServiceRunning;

            this._btnStartSFSMTP.Enabled = this.SMGServiceInstalled && !this.SMGServiceRunning;
            this._btnStopSFSMTP.Enabled = this.SMGServiceInstalled && this.SMGServiceRunning;
        }

        private void DisableButtons()
        {
            this._btnStartW3C.Enabled = false;
            this._btnStopW3C.Enabled = false;
            this._btnStartSFSMTP.Enabled = false;
            this._btnStopSFSMTP.Enabled = false;
        }

        private void _btnStartSFSMTP_Click(object sender, System.EventArgs e)
        {
            // All buttons are disabled while the blocking call runs. SetButtonStates then reads
            // whatever status the service ended up in.
            this.DisableButtons();
            SolutionServiceHelper.StartPellaLorService();
            this.SetButtonStates();
        }

        private void _btnStopSFSMTP_Click(object sender, System.EventArgs e)
        {
            this.DisableButtons();
            SolutionServiceHelper.StopPellaLorService();
            this.SetButtonStates();
        }

        private void _btnStartW3C_Click(object sender, System.EventArgs e)
        {
            this.DisableButtons();
            // The webserver configuration is fetched from the factory on each click instead of
            // being kept in a field, and StartWebsite receives a null argument.
            IWebserverConfiguration configuration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
            configuration.StartWebsite(null);
            this.SetButtonStates();
        }

        private void _btnStopW3C_Click(object sender, System.EventArgs e)
        {
            this.DisableButtons();
            IWebserverConfiguration configuration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
            configuration.StopWebsite(null);
            this.SetButtonStates();
        }

        #region Cleanup
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only when disposing is true, not when disposing is
            // false.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            // This branch does not depend on disposing. When Started is true the singleton
            // disposer runs, and the task timer is disposed only if a current instance exists.
            if (this.Started)
            {
                SingletonDisposer.Current.Dispose();

                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.Dispose();
                }
            }

            // Base Dispose runs last, after the components and shared objects above.
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceManagerApplication));
            this._pnlMain = new PellaLor.Common.Windows.Controls.XPPanel();
            this._grpW3C = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._btnStopW3C = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnStartW3C = new PellaLor.Common.Windows.Controls.GlassButton();
            this._grpSMGService = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._btnStopSFSMTP = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnStartSFSMTP = new PellaLor.Common.Windows.Controls.GlassButton();
            this._pnlMain.SuspendLayout();
            this._grpW3C.SuspendLayout();
            this._grpSMGService.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pnlMain
            // 
            this._pnlMain.BackgroundGradiant = true;
            this._pnlMain.BackgroundImage = null;
            this._pnlMain.Border = true;
            this._pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this._pnlMain.BorderWidth = 1;
            this._pnlMain.Caption = true;
            this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
            this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
            this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
            this._pnlMain.CaptionHeight = 24;
            this._pnlMain.CaptionText = "Service Manager";
            this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._pnlMain.Controls.Add(this._grpW3C);
            this._pnlMain.Controls.Add(this._grpSMGService);
            this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
            this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
            this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
            this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
            this._pnlMain.IconVisible = false;
            this._pnlMain.Location = new System.Drawing.Point(0, 0);
            this._pnlMain.Name = "_pnlMain";
            this._pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this._pnlMain.PanelIcon = null;
            this._pnlMain.Size = new System.Drawing.Size(305, 394);
            this._pnlMain.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.System;
            this._pnlMain.TabIndex = 0;
            this._pnlMain.TextAntialias = true;
            // 
            // _grpW3C
            // 
            this._grpW3C.BackColor = System.Drawing.Color.Transparent;
            this._grpW3C.Controls.Add(this.label3);
            this._grpW3C.Controls.Add(this.label4);
            this._grpW3C.Controls.Add(this._btnStopW3C);
            this._grpW3C.Controls.Add(this._btnStartW3C);
            this._grpW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._grpW3C.Icon = null;
            this._grpW3C.Image = null;
            this._grpW3C.IsTransparent = true;
            this._grpW3C.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpW3C.Location = new System.Drawing.Point(12, 221);
            this._grpW3C.Name = "_grpW3C";
            this._grpW3C.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpW3C.Size = new System.Drawing.Size(279, 160);
            this._grpW3C.TabIndex = 1;
            this._grpW3C.Text = "Administration Module service (SFSMTPW3)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(73, 99);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(172, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Stop Administration Module service";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(73, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(172, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Start Administration Module service";
            // 
            // _btnStopW3C
            // 
            this._btnStopW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._btnStopW3C.Image = ((System.Drawing.Image)(resources.GetObject("_btnStopW3C.Image")));
            this._btnStopW3C.Location = new System.Drawing.Point(7, 86);
            this._btnStopW3C.Name = "_btnStopW3C";
            this._btnStopW3C.Size = new System.Drawing.Size(60, 60);
            this._btnStopW3C.TabIndex = 6;
            this._btnStopW3C.Click += new System.EventHandler(this._btnStopW3C_Click);
            // 
            // _btnStartW3C
            // 
            this._btnStartW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._btnStartW3C.Image = ((System.Drawing.Image)(resources.GetObject("_btnStartW3C.Image")));
            this._btnStartW3C.Location = new System.Drawing.Point(7, 20);
            this._btnStartW3C.Name = "_btnStartW3C";
            this._btnStartW3C.Size = new System.Drawing.Size(60, 60);
            this._btnStartW3C.TabIndex = 5;
            this._btnStartW3C.Click += new System.EventHandler(this._btnStartW3C_Click);
            // 
            // _grpSMGService
            // 
            this._grpSMGService.BackColor = System.Drawing.Color.Transparent;
            this._grpSMGService.Controls.Add(this.label2);
            this._grpSMGService.Controls.Add(this.label1);
            this._grpSMGService.Controls.Add(this._btnStopSFSMTP);
            this._grpSMGService.Controls.Add(this._btnStartSFSMTP);
            this._grpSMGService.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._grpSMGService.Icon = null;
            this._grpSMGService.Image = null;
            this._grpSMGService.IsTransparent = true;
            this._grpSMGService.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpSMGService.Location = new System.Drawing.Point(12, 27);
            this._grpSMGService.Name = "_grpSMGService";
            this._grpSMGService.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grpSMGService.Size = new System.Drawing.Size(279, 160);
            this._grpSMGService.TabIndex = 0;
            this._grpSMGService.Text = "PellaLor Mail Gateway service (SFSMTP)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(73, 99);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(195, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Stop PellaLor Mail Gateway service";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(73, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(195, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Start PellaLor Mail Gateway service";
            // 
            // _btnStopSFSMTP
            // 
            this._btnStopSFSMTP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._btnStopSFSMTP.Image = ((System.Drawing.Image)(resources.GetObject("_btnStopSFSMTP.Image")));
            this._btnStopSFSMTP.Location = new System.Drawing.Point(7, 86);
            this._btnStopSFSMTP.Name = "_btnStopSFSMTP";
            this._btnStopSFSMTP.Size = new System.Drawing.Size(60, 60);
            this._btnStopSFSMTP.TabIndex = 6;
            this._btnStopSFSMTP.Click += new System.EventHandler(this._btnStopSFSMTP_Click);
            // 
            // _btnStartSFSMTP
            // 
            this._btnStartSFSMTP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((byte)(0)));
            this._btnStartSFSMTP.Image = ((System.Drawing.Image)(resources.GetObject("_btnStartSFSMTP.Image")));
            this._btnStartSFSMTP.Location = new System.Drawing.Point(7, 20);
            this._btnStartSFSMTP.Name = "_btnStartSFSMTP";
            this._btnStartSFSMTP.Size = new System.Drawing.Size(60, 60);
            this._btnStartSFSMTP.TabIndex = 5;
            this._btnStartSFSMTP.Click += new System.EventHandler(this._btnStartSFSMTP_Click);
            // 
            // ServiceManagerApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(305, 394);
            this.Controls.Add(this._pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ServiceManagerApplication";
            this.Text = "PellaLor Mail Gateway :: Service manager";
            this._pnlMain.ResumeLayout(false);
            this._grpW3C.ResumeLayout(false);
            this._grpW3C.PerformLayout();
            this._grpSMGService.ResumeLayout(false);
            this._grpSMGService.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
