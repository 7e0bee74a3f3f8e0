/*
 * Provides a small window for starting and stopping two Windows services: the SYNENOR gateway
 * service and the SFSMTPW3 website. The constructor only builds the controls. Execute then loads
 * the settings file, sets the button states from the live service status and runs the message loop
 * until the window closes. Each click handler disables all four buttons, performs its action
 * synchronously on the UI thread, and then recomputes the states by querying the services again.
 * On disposal, shared singletons and the task timer are torn down only if the host has set
 * Started.
 */
namespace PellaLor.SMTP.Windows.Applications.ServiceManager
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	using PellaLor.Common;
	using PellaLor.Common.Platform.Service;
	using PellaLor.Common.Platform.Webserver;
	using PellaLor.Common.Threading;
	using PellaLor.Common.Windows;
	using PellaLor.Common.Windows.Controls;

	///<summary>
	/// Service manager application.
	///</summary>
	public class ServiceManagerApplication : Form, IApplicationEntryPoint
	{
		#region Variables

		/// <summary>
		/// Returned as ApplicationName.
		/// </summary>
		private const string APPLICATION_NAME = "ServiceManager";

		private XPPanel _pnlMain;
		private OutlookGroupBox _grpSMGService;
		private OutlookGroupBox _grpW3C;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private GlassButton _btnStopW3C;
		private GlassButton _btnStartW3C;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private GlassButton _btnStopSYNENOR;
		private GlassButton _btnStartSYNENOR;

		private int _languageID = 2057;
		/// <summary>
		/// Backs Started; nothing here sets it, and Dispose reads it to decide whether to tear down
		/// shared resources.
		/// </summary>
		private bool _isStarted;
		private bool _showSplashScreen;

		#endregion Variables

		#region Windows Form Designer support

		/// <summary>
		/// The container.
		/// </summary>
		protected IContainer components = null;

		/// <summary>
		/// Handles the Dispose event.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The designer container is released only on an explicit dispose.
			if(disposing)
			{
				if(components != null) components.Dispose();
			}

			// The singleton and timer cleanup depends on Started rather than on disposing, so it
			// runs in either call mode once the host has flagged the application as started.
			if(Started)
			{
				PellaLor.Common.Datatypes.SingletonDisposer.Current.Dispose();
				// TaskTimer.Current may be null, so it is checked before disposal.
				if(TaskTimer.Current != null)
				{
					TaskTimer.Current.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Constructs the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ServiceManagerApplication));
			this._pnlMain = new XPPanel();
			this._grpW3C = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this._btnStopW3C = new GlassButton();
			this._btnStartW3C = new GlassButton();
			this._grpSMGService = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this._btnStopSYNENOR = new GlassButton();
			this._btnStartSYNENOR = new GlassButton();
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
			this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb((int) ((byte) (255)), (int) ((byte) (225)), (int) ((byte) (155)));
			this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb((int) ((byte) (255)), (int) ((byte) (165)), (int) ((byte) (78)));
			this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMain.CaptionHeight = 24;
			this._pnlMain.CaptionText = "Service Manager";
			this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb((int) ((byte) (0)), (int) ((byte) (0)), (int) ((byte) (0)));
			this._pnlMain.Controls.Add(this._grpW3C);
			this._pnlMain.Controls.Add(this._grpSMGService);
			this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
			this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
			this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
			this._pnlMain.IconVisible = false;
			this._pnlMain.Location = new System.Drawing.Point(0, 0);
			this._pnlMain.Name = "_pnlMain";
			this._pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
			this._pnlMain.PanelIcon = null;
			this._pnlMain.Size = new System.Drawing.Size(305, 394);
			this._pnlMain.Style = XPPanel.BorderStyleEnum.ThickRoundCornered;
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
			this._grpW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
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
			this._btnStopW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._btnStopW3C.Image = ((System.Drawing.Image) (resources.GetObject("_btnStopW3C.Image")));
			this._btnStopW3C.Location = new System.Drawing.Point(7, 86);
			this._btnStopW3C.Name = "_btnStopW3C";
			this._btnStopW3C.Size = new System.Drawing.Size(60, 60);
			this._btnStopW3C.TabIndex = 6;
			this._btnStopW3C.Click += this._btnStopW3C_Click;
			//
			// _btnStartW3C
			//
			this._btnStartW3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._btnStartW3C.Image = ((System.Drawing.Image) (resources.GetObject("_btnStartW3C.Image")));
			this._btnStartW3C.Location = new System.Drawing.Point(7, 20);
			this._btnStartW3C.Name = "_btnStartW3C";
			this._btnStartW3C.Size = new System.Drawing.Size(60, 60);
			this._btnStartW3C.TabIndex = 5;
			this._btnStartW3C.Click += this._btnStartW3C_Click;
			//
			// _grpSMGService
			//
			this._grpSMGService.BackColor = System.Drawing.Color.Transparent;
			this._grpSMGService.Controls.Add(this.label2);
			this._grpSMGService.Controls.Add(this.label1);
			this._grpSMGService.Controls.Add(this._btnStopSYNENOR);
			this._grpSMGService.Controls.Add(this._btnStartSYNENOR);
			this._grpSMGService.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._grpSMGService.Icon = null;
			this._grpSMGService.Image = null;
			this._grpSMGService.IsTransparent = true;
			this._grpSMGService.LineColor = System.Drawing.SystemColors.Highlight;
			this._grpSMGService.Location = new System.Drawing.Point(12, 27);
			this._grpSMGService.Name = "_grpSMGService";
			this._grpSMGService.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
			this._grpSMGService.Size = new System.Drawing.Size(279, 160);
			this._grpSMGService.TabIndex = 0;
			this._grpSMGService.Text = "PellaLor Mail Gateway service (SYNENOR)";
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
			// _btnStopSYNENOR
			//
			this._btnStopSYNENOR.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._btnStopSYNENOR.Image = ((System.Drawing.Image) (resources.GetObject("_btnStopSYNENOR.Image")));
			this._btnStopSYNENOR.Location = new System.Drawing.Point(7, 86);
			this._btnStopSYNENOR.Name = "_btnStopSYNENOR";
			this._btnStopSYNENOR.Size = new System.Drawing.Size(60, 60);
			this._btnStopSYNENOR.TabIndex = 6;
			this._btnStopSYNENOR.Click += this._btnStopSYNENOR_Click;
			//
			// _btnStartSYNENOR
			//
			this._btnStartSYNENOR.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._btnStartSYNENOR.Image = ((System.Drawing.Image) (resources.GetObject("_btnStartSYNENOR.Image")));
			this._btnStartSYNENOR.Location = new System.Drawing.Point(7, 20);
			this._btnStartSYNENOR.Name = "_btnStartSYNENOR";
			this._btnStartSYNENOR.Size = new System.Drawing.Size(60, 60);
			this._btnStartSYNENOR.TabIndex = 5;
			this._btnStartSYNENOR.Click += this._btnStartSYNENOR_Click;
			//
			// ServiceManagerApplication
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(305, 394);
			this.Controls.Add(this._pnlMain);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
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

		#endregion Windows Form Designer support

		#region Constructors

		/// <summary>
		/// Creates the service manager application.
		/// </summary>
		public ServiceManagerApplication() : base()
		{
			// Button states are not set here; they stay at designer defaults until Execute runs
			// InitializeApplication.
			InitializeComponent();
		}

		#endregion Constructors

		#region Initialize Application

		/// <summary>
		/// Initializes the application.
		/// </summary>
		private void InitializeApplication()
		{
			//Initialize GUI
			SetButtonStates();
		}

		#endregion Initialize Application

		#region IApplicationEntryPoint implementation.

		/// <summary>
		/// Defines if application startup should show the splash screen.
		/// </summary>
		public bool ShowSplashScreen
		{
			get
			{
				return _showSplashScreen;
			}
			set
			{
				_showSplashScreen = value;
			}
		}

		/// <summary>
		/// Gets the application type.
		/// </summary>
		public ApplicationTypeEnum ApplicationType
		{
			get
			{
				return ApplicationTypeEnum.WindowsClientOnly;
			}
		}

		/// <summary>
		/// Language of the application.
		/// </summary>
		public int LanguageID
		{
			get
			{
				return _languageID;
			}
			set
			{
				_languageID = value;
			}
		}

		/// <summary>
		/// Name of the application.
		/// </summary>
		public string ApplicationName
		{
			get
			{
				return APPLICATION_NAME;
			}
		}

		/// <summary>
		/// Executes the service manager application.
		/// </summary>
		/// <param name="args">Commandline.</param>
		public int Execute(string[] args)
		{
			// The settings path is the executing assembly's location plus ".config", e.g.
			// C:\app\SM.exe gives C:\app\SM.exe.config. It is set before the first service
			// queries.
			Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");
			InitializeApplication();

			Application.EnableVisualStyles();
			Application.DoEvents();

			//Start the application.
			Application.Run(this);

			// Application.Run blocks until the form closes, and the method then returns 0 in every
			// case.
			return 0;
		}

		/// <summary>
		/// Identifies whether the application is already started.
		/// </summary>
		public bool Started
		{
			get
			{
				return _isStarted;
			}
			set
			{
				_isStarted = value;
			}
		}

		#endregion IApplicationEntryPoint implementation.

		#region Attributes

		/// <summary>
		/// Gets a value indicating if the core service for the solution, SYNENOR, is installed.
		/// </summary>
		private bool SMGServiceInstalled
		{
			get
			{
				return ServiceHelper.IsServiceInstalled("SYNENOR");
			}
		}

		/// <summary>
		/// Gets a value indicating if the core service for the solution, SYNENOR, is running.
		/// </summary>
		/// <remarks>
		/// If the service is not installed it is by definition considered as not running.
		/// </remarks>
		private bool SMGServiceRunning
		{
			get
			{
				// Short-circuits, so the running check is never made for a service that is not
				// installed.
				if(!SMGServiceInstalled) return false;
				return ServiceHelper.IsServiceRunning("SYNENOR");
			}
		}

		/// <summary>
		/// Gets a value indicating if the website service for the solution, SFSMTPW3, is installed.
		/// </summary>
		private bool W3CServiceInstalled
		{
			get
			{
				return ServiceHelper.IsServiceInstalled("SFSMTPW3");
			}
		}

		/// <summary>
		/// Gets a value indicating if the website service for the solution, SFSMTPW3, is running.
		/// </summary>
		/// <remarks>
		/// If the service is not installed it is by definition considered as not running.
		/// </remarks>
		private bool W3CServiceRunning
		{
			get
			{
				if(!W3CServiceInstalled) return false;
				return ServiceHelper.IsServiceRunning("SFSMTPW3");
			}
		}

		#endregion Attributes

		#region Methods

		/// <summary>
		/// Sets states of the buttons.
		/// </summary>
		private void SetButtonStates()
		{
			//Set state of the website buttons.
			this._btnStartW3C.Enabled = (W3CServiceInstalled && !W3CServiceRunning);
			// Start is enabled only when the service is installed and stopped, stop only when it
			// is installed and running. A missing service leaves both disabled.
			this._btnStopW3C.Enabled = (W3CServiceInstalled && W3CServiceRunning);

			//Set state of the SMG buttons
			this._btnStartSYNENOR.Enabled = (SMGServiceInstalled && !SMGServiceRunning);
			this._btnStopSYNENOR.Enabled = (SMGServiceInstalled && SMGServiceRunning);
		}

		/// <summary>
		/// Disables all the four buttons.
		/// </summary>
		private void DisableButtons()
		{
			//Disable buttons, then do an action and re-enable accordingly.
			this._btnStartW3C.Enabled = false;
			// Clearing all four buttons first prevents a second click on either service while an
			// action is in progress.
			this._btnStopW3C.Enabled = false;
			this._btnStartSYNENOR.Enabled = false;
			this._btnStopSYNENOR.Enabled = false;
		}

		/// <summary>
		/// Starts SYNENOR service.
		/// </summary>
		private void _btnStartSYNENOR_Click(object sender, EventArgs e)
		{
			DisableButtons();

			// The call runs on the UI thread, so the window does not respond until it returns.
			// SetButtonStates then reflects whatever status the query reports at that moment.
			SolutionServiceHelper.StartPellaLorService();
			SetButtonStates();
		}

		/// <summary>
		/// Stops SYNENOR service.
		/// </summary>
		private void _btnStopSYNENOR_Click(object sender, EventArgs e)
		{
			DisableButtons();

			SolutionServiceHelper.StopPellaLorService();
			SetButtonStates();
		}

		/// <summary>
		/// Starts SFSMTPW3 service.
		/// </summary>
		private void _btnStartW3C_Click(object sender, EventArgs e)
		{
			DisableButtons();

			// Website start and stop go through the webserver configuration from the factory,
			// while their button states are still derived from the SFSMTPW3 service status.
			IWebserverConfiguration configureWebserver = WebserverConfigurationFactory.Current.GetWebserverConfiguration();

			configureWebserver.StartWebsite(null);

			SetButtonStates();
		}

		/// <summary>
		/// Stops SFSMTPW3 service.
		/// </summary>
		private void _btnStopW3C_Click(object sender, EventArgs e)
		{
			DisableButtons();

			IWebserverConfiguration configureWebserver = WebserverConfigurationFactory.Current.GetWebserverConfiguration();

			configureWebserver.StopWebsite(null);
			// The button states are refreshed only after StopWebsite returns; an exception from it
			// would leave all four buttons disabled.
			SetButtonStates();
		}

		#endregion Methods
	}
}
