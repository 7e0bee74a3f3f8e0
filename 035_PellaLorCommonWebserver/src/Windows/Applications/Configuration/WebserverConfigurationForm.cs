/*
 * Runs a Windows Forms dialog that edits the web server's settings (listening address, port,
 * administration access mode and logging flags) and starts or stops the web site. Execute is the
 * entry point: it points app settings at the assembly's config file, runs two bootstrappers,
 * builds the form, then blocks in Application.Run. ReadConfiguration copies values from a
 * configuration facade into the controls. Control change events then set a dirty flag that enables
 * Apply. Apply checks the port, writes the controls back through SaveConfiguration and, when the
 * service is running, stops and starts the site. The grant/deny dialog is handed the same facade
 * object.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Net;
using PellaLor.Common.Webserver.Resources.Text;

namespace PellaLor.Common.Webserver.Windows.Applications.Configuration
{
	public class WebserverConfigurationForm : Form, IApplicationEntryPoint
	{
		#region	Constants
		
		private const string APPLICATION_NAME	= "WebserverConfiguration";
		
		#endregion
			
		#region	Member Data
		
		/// <summary>
		/// Execute checks this twice: before Application.Run to show the splash screen, and in its
		/// finally block to close it.
		/// </summary>
		private bool													_showSplashScreen					= true;
		/// <summary>
		/// Set from outside through the Started property; when true, Dispose also tears down the
		/// process-wide singletons and the task timer.
		/// </summary>
		private bool													_started							= false;
		private int														_languageID							= 2057;
		/// <summary>
		/// One facade is shared by ReadConfiguration, SaveConfiguration and the grant/deny dialog,
		/// which receives it through ShowDialog.
		/// </summary>
		private readonly WebserverConfigurationFileSectionFacade		_configFacade						= new WebserverConfigurationFileSectionFacade(); 
		
		/// <summary>
		/// Dirty flag: ConfigurationHasBeenChanged sets it, and it is cleared at the end of
		/// ReadConfiguration and after a successful Apply. While it is false, Apply and OK write
		/// nothing.
		/// </summary>
		private bool													_configHasChanged					= false;
		/// <summary>
		/// Created once in InitializeApplication and reused for every Edit click.
		/// </summary>
		private WebserverConfigurationSecurityGrantDenyForm				_frmSecurity						= null;
		
		#endregion

		#region	Controls

		private System.ComponentModel.IContainer						components;
		private XPPanel													_pnlMainConfiguration;
		private GlassButton												_btnApplyConfiguration;
		private GlassButton												_btnCancelConfiguration;
		private GlassButton												_btnOk;
		private GlassButton												_btnStartW3C;
		private GlassButton												_btnStopW3C;
		private OutlookGroupBox											_grpNetworkInterfaces;
		private ListBox													_lstNetworkInterfaces;
		private Label													_lblNetworkInterfaceHeading;
		private OutlookGroupBox											_grpSecurity;
		private RadioButton												_rdbSecurityPublicAccess;
		private RadioButton												_rdbSecurityOnlyLocalAllowed;
		private Label													_lblSecurityGrantOrDenyHeader;
		private GlassButton												_btnSecurityGrantDeny;
		private OutlookGroupBox											_grpLogging;
		private CheckBox												_chkActivityLogging;
		private CheckBox												_chkErrorLogging;
		private CheckBox												_chkAutoDelete;
		private MaskedTextBox											_txtNetworkPort;
		private Label													_lblNetworkPort;

		#endregion

		public WebserverConfigurationForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Order matters. Text resources are set before the list is filled, so the all-interfaces
		/// entry carries the localized text that ReadConfiguration later compares against. The list
		/// is filled before ReadConfiguration so a saved address can be selected. Any exception in
		/// these steps is caught here, and Execute still shows the form.
		/// </summary>
		private void InitializeApplication()
		{
			try
			{
				// Has WinForms paint the form itself, entirely in WM_PAINT and through an
				// off-screen buffer.
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				
				InitializeTextResources();
				
				_frmSecurity	= new WebserverConfigurationSecurityGrantDenyForm();
				
				SetButtonStates();
				PopulateNetworkInterfaces();
				ReadConfiguration();

				// Attached only after ReadConfiguration, so selecting the saved interface during
				// load does not mark the configuration as changed.
				_lstNetworkInterfaces.SelectedIndexChanged				+= new System.EventHandler(_lstNetworkInterfaces_SelectedIndexChanged);
				
			}
			catch(Exception) {}
		}
		
		/// <summary>
		/// Replaces the designer's default captions with text looked up for the current LanguageID.
		/// </summary>
		private void InitializeTextResources()
		{
			this.Text																			= WhitelabelConfiguration.ProductName;
			_pnlMainConfiguration.CaptionText													= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDWebServerConfiguration);
			
			
			_grpNetworkInterfaces.Text															= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDNetworkInterfaces);
			_lblNetworkInterfaceHeading.Text													= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDSelectWhichNetworkInterfaceTheWebServerShouldListenOn) + ":";
			_grpSecurity.Text																	= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDSecurity);
			_rdbSecurityOnlyLocalAllowed.Text													= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOnlyLocalhostAllowedAccessToAdministrationModule);
			_rdbSecurityPublicAccess.Text														= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDPublicAccessAllowedToAdministrationModule);
			_lblSecurityGrantOrDenyHeader.Text													= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDGrantOrDenyAccessToAdministrationModuleUsingIPAddresses) + ":";
			// One comma-separated text supplies all three button labels, which are taken by index
			// after Trim; for example "Ok, Cancel ,Apply" gives "Ok", "Cancel" and "Apply". The
			// text must hold at least three non-empty entries or the index throws.
			_btnOk.Text																			= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOkCancelApply).Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries)[0].Trim();
			_btnCancelConfiguration.Text														= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOkCancelApply).Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries)[1].Trim();
			_btnApplyConfiguration.Text															= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOkCancelApply).Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries)[2].Trim();
			
			_grpLogging.Text																	= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDLogging);
			_chkActivityLogging.Text															= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDEnableActivityLogging);
			_chkErrorLogging.Text																= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDEnableErrorLogging);
			_chkAutoDelete.Text																	= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDAutoDeleteOldLogfiles);
			
			_lblNetworkPort.Text																= WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDPortToListenOn) + ":";
		}

		#region IApplicationEntryPoint Members

		public bool ShowSplashScreen
		{
			get
			{
				return _showSplashScreen;
			}
			set
			{
				_showSplashScreen			= value;
			}
		}

		public bool Started
		{
			get
			{
				return _started;
			}
			set
			{
				_started					= value;
			}
		}

		public ApplicationTypeEnum ApplicationType
		{
			get
			{
				return ApplicationTypeEnum.WebserverConfiguration;
			}
		}

		public int LanguageID
		{
			get
			{
				return _languageID;
			}
			set
			{
				_languageID					= value;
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
		/// Returns 0 once the form closes and Application.Run returns; an exception reaches the
		/// caller after the finally block has closed the splash screen.
		/// </summary>
		public int Execute(string[] args)
		{
			try
			{
				// The path is the executing assembly's full path with ".config" appended, so
				// Tool.exe becomes Tool.exe.config.
				Common.Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

				new	TextResourceBootstrapper().RunBootstrapper();	//	bootstrap in order to create semaphores/event handlers

				new	WebserverBootstrapper().RunBootstrapper();	//	bootstrap in order to create semaphores/event handlers
				
				InitializeApplication();
		
				//	enable Windows XP visual effects
				Application.EnableVisualStyles();
				
				Application.DoEvents();					

				if(ShowSplashScreen == true)
				{
					SplashscreenForm.ShowSplashScreen(this);
				}
			
				Application.Run(this);
				
				return 0;
			}
			finally
			{
				if(ShowSplashScreen == true)
				{
					SplashscreenForm.CloseForm();
				}
			}
		}
		
		#endregion
		
		/// <summary>
		/// Only the first change from a clean state does anything; later calls are no-ops until the
		/// flag is cleared again.
		/// </summary>
		private void ConfigurationHasBeenChanged()
		{
			if(_configHasChanged == false)
			{
				_configHasChanged						= true;
				_btnApplyConfiguration.Enabled			= true;
			}
		}
		
		private void ReadConfiguration()
		{
			_configFacade.LoadConfigurationSection();

			//	select the correct network interface
			for(int i = 0, n = _lstNetworkInterfaces.Items.Count; i != n; i++)
			{
				string	iface	= _lstNetworkInterfaces.Items[i] as string;
				
				if(iface == WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDAllNetworkInterfaces))	//"ANY"
				{
					iface	= "0.0.0.0";
				}
				
				if(Functions.StringCompareIgnoreCase(iface, _configFacade.NetworkInterface))
				{
					_lstNetworkInterfaces.SetSelected(i, true);
				}
			}
			
			//	make sure we have one selected
			if(_lstNetworkInterfaces.SelectedIndex == -1)
			{
				// If the stored address matches no listed entry, index 0 is selected; that is the
				// all-interfaces entry PopulateNetworkInterfaces adds first. SaveConfiguration
				// relies on there being a selection.
				_lstNetworkInterfaces.SetSelected(0, true);
			}
			
			_txtNetworkPort.Text			= Convert.ToString(_configFacade.NetworkPort);

			//	set the radio buttons
			_rdbSecurityOnlyLocalAllowed.Checked						= (_configFacade.SecurityGenericAccessType == SecurityGenericAccessTypeEnum.OnlyLocalAllowed);
			// If the stored access type matches neither value, both radio buttons stay unchecked.
			_rdbSecurityPublicAccess.Checked							= (_configFacade.SecurityGenericAccessType == SecurityGenericAccessTypeEnum.PublicAccess);
			_chkActivityLogging.Checked									= _configFacade.ActivityLoggingEnabled;
			_chkErrorLogging.Checked									= _configFacade.ErrorLoggingEnabled;
			_chkAutoDelete.Checked										= _configFacade.AutoDeleteLogFiles;

			// Setting the controls above fires their change handlers, which set the dirty flag;
			// resetting it here keeps freshly loaded values from counting as edits.
			_configHasChanged											= false;
			_btnApplyConfiguration.Enabled								= false;
		}
		
		/// <summary>
		/// Called only from Apply after the port text has parsed to a value from 1 to 65535, so the
		/// Convert.ToInt32 below sees a valid number.
		/// </summary>
		private void SaveConfiguration()
		{
			string	iface	= _lstNetworkInterfaces.SelectedItem.ToString();
			
			if(iface == WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDAllNetworkInterfaces))	//"ANY"
			{
				iface	= "0.0.0.0";
			}
			
			_configFacade.NetworkInterface				= iface;
			_configFacade.NetworkPort					= Convert.ToInt32(_txtNetworkPort.Text.Trim());
			
			//	set the radio buttons
			if(_rdbSecurityOnlyLocalAllowed.Checked == true)
			{
				// With neither radio button checked, neither branch runs and the facade keeps the
				// access type it already holds.
				_configFacade.SecurityGenericAccessType		= SecurityGenericAccessTypeEnum.OnlyLocalAllowed;
			}
			else if (_rdbSecurityPublicAccess.Checked == true)
			{
				_configFacade.SecurityGenericAccessType		= SecurityGenericAccessTypeEnum.PublicAccess;
			}
			
			_configFacade.ActivityLoggingEnabled		= _chkActivityLogging.Checked;
			_configFacade.ErrorLoggingEnabled			= _chkErrorLogging.Checked;
			_configFacade.AutoDeleteLogFiles			= _chkAutoDelete.Checked;
			
			// Nothing reaches storage until this call. The facade written here is the same object
			// passed to the grant/deny dialog.
			_configFacade.SaveConfigurationSection();
		}
		
		/// <summary>
		/// On success the list holds the localized all-interfaces entry followed by each IPConfig
		/// address as text. On any exception the list is cleared, that entry included, and the
		/// message and stack trace are shown.
		/// </summary>
		private void PopulateNetworkInterfaces()
		{
			_lstNetworkInterfaces.SuspendLayout();
			
			try
			{
				_lstNetworkInterfaces.Items.Clear();
				
				_lstNetworkInterfaces.Items.Add(WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDAllNetworkInterfaces));	//	any
				
				IPConfig	ipConfig	= new IPConfig();
				
				for(int i = 0, n = ipConfig.IPAddresses.Length; i != n; i++)
				{
					_lstNetworkInterfaces.Items.Add(ipConfig.IPAddresses[i].ToString());
				}				
			}
			catch(Exception exp)
			{
				_lstNetworkInterfaces.Items.Clear();
				MessageBox.Show(exp.Message + Environment.NewLine + exp.StackTrace);
			}
			
			_lstNetworkInterfaces.ResumeLayout();			
		}

		private static bool ServiceInstalled
		{
			get
			{
				return ServiceHelper.IsServiceInstalled(WhitelabelConfiguration.WebserverServiceName);
			}
		}

		/// <summary>
		/// Checks installation first, so a missing service reports not running instead of having
		/// its state queried.
		/// </summary>
		private static bool ServiceRunning
		{
			get
			{
				//is the service installed?
				if(ServiceInstalled == false)
				{
					return false;
				}
				
				return ServiceHelper.IsServiceRunning(WhitelabelConfiguration.WebserverServiceName);
			}
		}
		
		/// <summary>
		/// Start is enabled only for an installed, stopped service and Stop only for an installed,
		/// running one; with no service installed both are disabled. Apply follows the dirty flag.
		/// </summary>
		private void SetButtonStates()
		{
			_btnStartW3C.Enabled														= (ServiceInstalled == true && ServiceRunning == false);
			_btnStopW3C.Enabled															= (ServiceInstalled == true && ServiceRunning == true);
			
			_btnApplyConfiguration.Enabled												= _configHasChanged;
		}

		private void _btnOk_Click(object sender, EventArgs e)
		{
			// OK saves and restarts only when something changed, then closes the form once
			// nothing is left unsaved.
			_btnApplyConfiguration_Click(sender, e);
			
			// If Apply returned early because the port was invalid, the flag is still true, so the
			// form stays open with focus on the port box.
			if(_configHasChanged == false)
			{
				this.Close();
			}
		}

		private void _btnCancelConfiguration_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void _btnApplyConfiguration_Click(object sender, EventArgs e)
		{
			if(_configHasChanged == true)
			{
				int	port;
				// Rejects empty or non-numeric text and values outside 1 to 65535, such as "0" or
				// "70000". The dirty flag stays set and nothing is saved.
				if(int.TryParse(_txtNetworkPort.Text.Trim(), out port) == false || port < 1 || port > 65535)
				{
					_txtNetworkPort.Focus();
					return;
				}
				
				SaveConfiguration();
				
				// A running service is stopped and started again after saving. Both buttons are
				// disabled first, and SetButtonStates afterwards shows the state the service ends
				// in.
				if(ServiceInstalled == true && ServiceRunning == true)
				{
					//need to reinitialize the service...
					_btnStartW3C.Enabled																	= 
					_btnStopW3C.Enabled																		= false;
																			
					// Called directly with a null sender; neither handler reads its arguments.
					_btnStopW3C_Click(null, EventArgs.Empty);
					_btnStartW3C_Click(null, EventArgs.Empty);
					
					SetButtonStates();
				}

				_configHasChanged							= false;
				
				_btnApplyConfiguration.Enabled				= false;
			}
		}

		
		/// <summary>
		/// Gets the web server configuration from the factory's current instance, starts the web
		/// site, then refreshes Start and Stop from the service's state.
		/// </summary>
		private void _btnStartW3C_Click(object sender, EventArgs e)
		{
			IWebserverConfiguration	webserverConfiguration		= WebserverConfigurationFactory.Current.GetWebserverConfiguration();

			//start it
			webserverConfiguration.StartWebsite(null);
				
			SetButtonStates();
		}

		private void _btnStopW3C_Click(object sender, EventArgs e)
		{
			IWebserverConfiguration	webserverConfiguration		= WebserverConfigurationFactory.Current.GetWebserverConfiguration();

			webserverConfiguration.StopWebsite(null);

			SetButtonStates();
		}

		private void _lstNetworkInterfaces_SelectedIndexChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}

		/// <summary>
		/// The form is dimmed to half opacity while the modal dialog is open and restored after it
		/// closes. Only an OK result marks the configuration changed, which enables Apply.
		/// </summary>
		private void _btnSecurityGrantDeny_Click(object sender, EventArgs e)
		{
			this.Opacity						= 0.5;
			
			_frmSecurity.LanguageID				= this.LanguageID;
			
			if(_frmSecurity.ShowDialog(this, _configFacade) == DialogResult.OK)
			{
				ConfigurationHasBeenChanged();
			}
			
			this.Opacity						= 1;
		}

		private void _rdbSecurityOnlyLocalAllowed_CheckedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}
		
		private void _rdbSecurityPublicAccess_CheckedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}
		
		private void _chkActivityLogging_CheckedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}

		private void _chkErrorLogging_CheckedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}

		private void _chkAutoDelete_CheckedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}

		/// <summary>
		/// ModifiedChanged fires when the box's Modified flag changes value, not on every
		/// keystroke.
		/// </summary>
		private void _txtNetworkPort_ModifiedChanged(object sender, EventArgs e)
		{
			ConfigurationHasBeenChanged();
		}
		
		/// <summary>
		/// Components are released only on explicit disposal. The singletons and task timer are
		/// released whenever Started is true, with TaskTimer.Current checked for null first.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			if(Started == true)
			{
				SingletonDisposer.Current.Dispose();
				
				if(TaskTimer.Current != null)
				{
					TaskTimer.Current.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Wires every event handler except the list box's SelectedIndexChanged, which
		/// InitializeApplication adds later. InitializeTextResources replaces most of these
		/// captions. The port mask "00000" limits input to five digits, so Apply's range check is
		/// what rejects 65536 to 99999.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebserverConfigurationForm));
			this._pnlMainConfiguration = new XPPanel();
			this._grpLogging = new OutlookGroupBox(this.components);
			this._chkAutoDelete = new CheckBox();
			this._chkErrorLogging = new CheckBox();
			this._chkActivityLogging = new CheckBox();
			this._grpSecurity = new OutlookGroupBox(this.components);
			this._lblSecurityGrantOrDenyHeader = new Label();
			this._btnSecurityGrantDeny = new GlassButton();
			this._rdbSecurityPublicAccess = new RadioButton();
			this._rdbSecurityOnlyLocalAllowed = new RadioButton();
			this._grpNetworkInterfaces = new OutlookGroupBox(this.components);
			this._txtNetworkPort = new MaskedTextBox();
			this._lblNetworkPort = new Label();
			this._lstNetworkInterfaces = new ListBox();
			this._lblNetworkInterfaceHeading = new Label();
			this._btnStopW3C = new GlassButton();
			this._btnStartW3C = new GlassButton();
			this._btnOk = new GlassButton();
			this._btnCancelConfiguration = new GlassButton();
			this._btnApplyConfiguration = new GlassButton();
			this._pnlMainConfiguration.SuspendLayout();
			this._grpLogging.SuspendLayout();
			this._grpSecurity.SuspendLayout();
			this._grpNetworkInterfaces.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pnlMainConfiguration
			// 
			this._pnlMainConfiguration.BackgroundGradiant = true;
			this._pnlMainConfiguration.BackgroundImage = null;
			this._pnlMainConfiguration.Border = true;
			this._pnlMainConfiguration.BorderColor = SystemColors.ActiveCaption;
			this._pnlMainConfiguration.BorderWidth = 1;
			this._pnlMainConfiguration.Caption = true;
			this._pnlMainConfiguration.CaptionBeginColor = Color.FromArgb(255, 225, 155);
			this._pnlMainConfiguration.CaptionEndColor = Color.FromArgb(255, 165, 78);
			this._pnlMainConfiguration.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMainConfiguration.CaptionHeight = 24;
			this._pnlMainConfiguration.CaptionText = "Web Server Configuration";
			this._pnlMainConfiguration.CaptionTextAlignment = StringAlignment.Near;
			this._pnlMainConfiguration.CaptionTextColor = Color.FromArgb(0, 0, 0);
			this._pnlMainConfiguration.Controls.Add(this._grpLogging);
			this._pnlMainConfiguration.Controls.Add(this._grpSecurity);
			this._pnlMainConfiguration.Controls.Add(this._grpNetworkInterfaces);
			this._pnlMainConfiguration.Controls.Add(this._btnStopW3C);
			this._pnlMainConfiguration.Controls.Add(this._btnStartW3C);
			this._pnlMainConfiguration.Controls.Add(this._btnOk);
			this._pnlMainConfiguration.Controls.Add(this._btnCancelConfiguration);
			this._pnlMainConfiguration.Controls.Add(this._btnApplyConfiguration);
			this._pnlMainConfiguration.Dock = DockStyle.Fill;
			this._pnlMainConfiguration.Font = new Font("Arial", 14F);
			this._pnlMainConfiguration.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMainConfiguration.GradientEnd = Color.DarkGray;
			this._pnlMainConfiguration.GradientStart = Color.Gainsboro;
			this._pnlMainConfiguration.IconVisible = true;
			this._pnlMainConfiguration.Location = new Point(0, 0);
			this._pnlMainConfiguration.Name = "_pnlMainConfiguration";
			this._pnlMainConfiguration.Padding = new Padding(0, 24, 0, 0);
			this._pnlMainConfiguration.PanelIcon = ((Icon)(resources.GetObject("_pnlMainConfiguration.PanelIcon")));
			this._pnlMainConfiguration.Size = new Size(707, 515);
			this._pnlMainConfiguration.Style = XPPanel.BorderStyleEnum.Flat;
			this._pnlMainConfiguration.TabIndex = 0;
			this._pnlMainConfiguration.TextAntialias = true;
			// 
			// _grpLogging
			// 
			this._grpLogging.BackColor = Color.Transparent;
			this._grpLogging.Controls.Add(this._chkAutoDelete);
			this._grpLogging.Controls.Add(this._chkErrorLogging);
			this._grpLogging.Controls.Add(this._chkActivityLogging);
			this._grpLogging.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._grpLogging.Icon = ((Icon)(resources.GetObject("_grpLogging.Icon")));
			this._grpLogging.Image = null;
			this._grpLogging.IsTransparent = true;
			this._grpLogging.LineColor = SystemColors.Highlight;
			this._grpLogging.Location = new Point(13, 354);
			this._grpLogging.Name = "_grpLogging";
			this._grpLogging.Padding = new Padding(4, 22, 4, 4);
			this._grpLogging.Size = new Size(521, 106);
			this._grpLogging.TabIndex = 7;
			this._grpLogging.Text = "Logging";
			// 
			// _chkAutoDelete
			// 
			this._chkAutoDelete.AutoSize = true;
			this._chkAutoDelete.Location = new Point(46, 86);
			this._chkAutoDelete.Name = "_chkAutoDelete";
			this._chkAutoDelete.Size = new Size(135, 17);
			this._chkAutoDelete.TabIndex = 2;
			this._chkAutoDelete.Text = "Auto delete old log files";
			this._chkAutoDelete.UseVisualStyleBackColor = true;
			this._chkAutoDelete.CheckedChanged += new System.EventHandler(this._chkAutoDelete_CheckedChanged);
			// 
			// _chkErrorLogging
			// 
			this._chkErrorLogging.AutoSize = true;
			this._chkErrorLogging.Location = new Point(49, 48);
			this._chkErrorLogging.Name = "_chkErrorLogging";
			this._chkErrorLogging.Size = new Size(121, 17);
			this._chkErrorLogging.TabIndex = 1;
			this._chkErrorLogging.Text = "Enable Error logging";
			this._chkErrorLogging.UseVisualStyleBackColor = true;
			this._chkErrorLogging.CheckedChanged += new System.EventHandler(this._chkErrorLogging_CheckedChanged);
			// 
			// _chkActivityLogging
			// 
			this._chkActivityLogging.AutoSize = true;
			this._chkActivityLogging.Location = new Point(49, 25);
			this._chkActivityLogging.Name = "_chkActivityLogging";
			this._chkActivityLogging.Size = new Size(133, 17);
			this._chkActivityLogging.TabIndex = 0;
			this._chkActivityLogging.Text = "Enable Activity logging";
			this._chkActivityLogging.UseVisualStyleBackColor = true;
			this._chkActivityLogging.CheckedChanged += new System.EventHandler(this._chkActivityLogging_CheckedChanged);
			// 
			// _grpSecurity
			// 
			this._grpSecurity.BackColor = Color.Transparent;
			this._grpSecurity.Controls.Add(this._lblSecurityGrantOrDenyHeader);
			this._grpSecurity.Controls.Add(this._btnSecurityGrantDeny);
			this._grpSecurity.Controls.Add(this._rdbSecurityPublicAccess);
			this._grpSecurity.Controls.Add(this._rdbSecurityOnlyLocalAllowed);
			this._grpSecurity.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._grpSecurity.Icon = ((Icon)(resources.GetObject("_grpSecurity.Icon")));
			this._grpSecurity.Image = null;
			this._grpSecurity.IsTransparent = false;
			this._grpSecurity.LineColor = SystemColors.Highlight;
			this._grpSecurity.Location = new Point(13, 224);
			this._grpSecurity.Name = "_grpSecurity";
			this._grpSecurity.Padding = new Padding(4, 22, 4, 4);
			this._grpSecurity.Size = new Size(521, 124);
			this._grpSecurity.TabIndex = 6;
			this._grpSecurity.Text = "Security";
			// 
			// _lblSecurityGrantOrDenyHeader
			// 
			this._lblSecurityGrantOrDenyHeader.AutoSize = true;
			this._lblSecurityGrantOrDenyHeader.Location = new Point(46, 74);
			this._lblSecurityGrantOrDenyHeader.Name = "_lblSecurityGrantOrDenyHeader";
			this._lblSecurityGrantOrDenyHeader.Size = new Size(322, 13);
			this._lblSecurityGrantOrDenyHeader.TabIndex = 4;
			this._lblSecurityGrantOrDenyHeader.Text = "Grant or deny access to Administration Module using IP Addresses:";
			// 
			// _btnSecurityGrantDeny
			// 
			this._btnSecurityGrantDeny.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnSecurityGrantDeny.ImageAlign = ContentAlignment.MiddleLeft;
			this._btnSecurityGrantDeny.Location = new Point(49, 90);
			this._btnSecurityGrantDeny.Name = "_btnSecurityGrantDeny";
			this._btnSecurityGrantDeny.Size = new Size(97, 26);
			this._btnSecurityGrantDeny.TabIndex = 3;
			this._btnSecurityGrantDeny.Text = "Edit";
			this._btnSecurityGrantDeny.Click += new System.EventHandler(this._btnSecurityGrantDeny_Click);
			// 
			// _rdbSecurityPublicAccess
			// 
			this._rdbSecurityPublicAccess.AutoSize = true;
			this._rdbSecurityPublicAccess.Location = new Point(46, 39);
			this._rdbSecurityPublicAccess.Name = "_rdbSecurityPublicAccess";
			this._rdbSecurityPublicAccess.Size = new Size(248, 17);
			this._rdbSecurityPublicAccess.TabIndex = 1;
			this._rdbSecurityPublicAccess.TabStop = true;
			this._rdbSecurityPublicAccess.Text = "Public access allowed to Administration Module";
			this._rdbSecurityPublicAccess.UseVisualStyleBackColor = true;
			this._rdbSecurityPublicAccess.CheckedChanged += new System.EventHandler(this._rdbSecurityPublicAccess_CheckedChanged);
			// 
			// _rdbSecurityOnlyLocalAllowed
			// 
			this._rdbSecurityOnlyLocalAllowed.AutoSize = true;
			this._rdbSecurityOnlyLocalAllowed.Location = new Point(46, 16);
			this._rdbSecurityOnlyLocalAllowed.Name = "_rdbSecurityOnlyLocalAllowed";
			this._rdbSecurityOnlyLocalAllowed.Size = new Size(285, 17);
			this._rdbSecurityOnlyLocalAllowed.TabIndex = 0;
			this._rdbSecurityOnlyLocalAllowed.TabStop = true;
			this._rdbSecurityOnlyLocalAllowed.Text = "Only localhost allowed access to Administration Module";
			this._rdbSecurityOnlyLocalAllowed.UseVisualStyleBackColor = true;
			this._rdbSecurityOnlyLocalAllowed.CheckedChanged += new System.EventHandler(this._rdbSecurityOnlyLocalAllowed_CheckedChanged);
			// 
			// _grpNetworkInterfaces
			// 
			this._grpNetworkInterfaces.BackColor = Color.Transparent;
			this._grpNetworkInterfaces.Controls.Add(this._txtNetworkPort);
			this._grpNetworkInterfaces.Controls.Add(this._lblNetworkPort);
			this._grpNetworkInterfaces.Controls.Add(this._lstNetworkInterfaces);
			this._grpNetworkInterfaces.Controls.Add(this._lblNetworkInterfaceHeading);
			this._grpNetworkInterfaces.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._grpNetworkInterfaces.Icon = ((Icon)(resources.GetObject("_grpNetworkInterfaces.Icon")));
			this._grpNetworkInterfaces.Image = null;
			this._grpNetworkInterfaces.IsTransparent = true;
			this._grpNetworkInterfaces.LineColor = SystemColors.Highlight;
			this._grpNetworkInterfaces.Location = new Point(13, 36);
			this._grpNetworkInterfaces.Name = "_grpNetworkInterfaces";
			this._grpNetworkInterfaces.Padding = new Padding(4, 22, 4, 4);
			this._grpNetworkInterfaces.Size = new Size(521, 182);
			this._grpNetworkInterfaces.TabIndex = 5;
			this._grpNetworkInterfaces.Text = "Network interfaces";
			// 
			// _txtNetworkPort
			// 
			this._txtNetworkPort.Location = new Point(46, 151);
			this._txtNetworkPort.Mask = "00000";
			this._txtNetworkPort.Name = "_txtNetworkPort";
			this._txtNetworkPort.Size = new Size(100, 20);
			this._txtNetworkPort.TabIndex = 3;
			this._txtNetworkPort.ValidatingType = typeof(int);
			this._txtNetworkPort.ModifiedChanged += new System.EventHandler(this._txtNetworkPort_ModifiedChanged);
			// 
			// _lblNetworkPort
			// 
			this._lblNetworkPort.AutoSize = true;
			this._lblNetworkPort.Location = new Point(46, 134);
			this._lblNetworkPort.Name = "_lblNetworkPort";
			this._lblNetworkPort.Size = new Size(83, 13);
			this._lblNetworkPort.TabIndex = 2;
			this._lblNetworkPort.Text = "Port to listen on:";
			// 
			// _lstNetworkInterfaces
			// 
			this._lstNetworkInterfaces.FormattingEnabled = true;
			this._lstNetworkInterfaces.Location = new Point(46, 38);
			this._lstNetworkInterfaces.Name = "_lstNetworkInterfaces";
			this._lstNetworkInterfaces.Size = new Size(468, 82);
			this._lstNetworkInterfaces.TabIndex = 1;
			// 
			// _lblNetworkInterfaceHeading
			// 
			this._lblNetworkInterfaceHeading.AutoSize = true;
			this._lblNetworkInterfaceHeading.Location = new Point(43, 22);
			this._lblNetworkInterfaceHeading.Name = "_lblNetworkInterfaceHeading";
			this._lblNetworkInterfaceHeading.Size = new Size(310, 13);
			this._lblNetworkInterfaceHeading.TabIndex = 0;
			this._lblNetworkInterfaceHeading.Text = "Select which network interfaces the web server should listen on:";
			// 
			// _btnStopW3C
			// 
			this._btnStopW3C.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnStopW3C.Image = ((Image)(resources.GetObject("_btnStopW3C.Image")));
			this._btnStopW3C.Location = new Point(635, 36);
			this._btnStopW3C.Name = "_btnStopW3C";
			this._btnStopW3C.Size = new Size(60, 60);
			this._btnStopW3C.TabIndex = 4;
			this._btnStopW3C.Click += new System.EventHandler(this._btnStopW3C_Click);
			// 
			// _btnStartW3C
			// 
			this._btnStartW3C.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnStartW3C.Image = ((Image)(resources.GetObject("_btnStartW3C.Image")));
			this._btnStartW3C.Location = new Point(556, 36);
			this._btnStartW3C.Name = "_btnStartW3C";
			this._btnStartW3C.Size = new Size(60, 60);
			this._btnStartW3C.TabIndex = 3;
			this._btnStartW3C.Click += new System.EventHandler(this._btnStartW3C_Click);
			// 
			// _btnOk
			// 
			this._btnOk.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnOk.ImageAlign = ContentAlignment.MiddleLeft;
			this._btnOk.Location = new Point(415, 477);
			this._btnOk.Name = "_btnOk";
			this._btnOk.Size = new Size(90, 26);
			this._btnOk.TabIndex = 2;
			this._btnOk.Text = "Ok";
			this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
			// 
			// _btnCancelConfiguration
			// 
			this._btnCancelConfiguration.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnCancelConfiguration.ImageAlign = ContentAlignment.MiddleLeft;
			this._btnCancelConfiguration.Location = new Point(510, 477);
			this._btnCancelConfiguration.Name = "_btnCancelConfiguration";
			this._btnCancelConfiguration.Size = new Size(90, 26);
			this._btnCancelConfiguration.TabIndex = 1;
			this._btnCancelConfiguration.Text = "Cancel";
			this._btnCancelConfiguration.Click += new System.EventHandler(this._btnCancelConfiguration_Click);
			// 
			// _btnApplyConfiguration
			// 
			this._btnApplyConfiguration.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._btnApplyConfiguration.ImageAlign = ContentAlignment.MiddleLeft;
			this._btnApplyConfiguration.Location = new Point(605, 477);
			this._btnApplyConfiguration.Name = "_btnApplyConfiguration";
			this._btnApplyConfiguration.Size = new Size(90, 26);
			this._btnApplyConfiguration.TabIndex = 0;
			this._btnApplyConfiguration.Text = "Apply";
			this._btnApplyConfiguration.Click += new System.EventHandler(this._btnApplyConfiguration_Click);
			// 
			// WebserverConfigurationForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(707, 515);
			this.Controls.Add(this._pnlMainConfiguration);
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "WebserverConfigurationForm";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Text = "PellaLor SMTP Anti Spam Gateway";
			this._pnlMainConfiguration.ResumeLayout(false);
			this._grpLogging.ResumeLayout(false);
			this._grpLogging.PerformLayout();
			this._grpSecurity.ResumeLayout(false);
			this._grpSecurity.PerformLayout();
			this._grpNetworkInterfaces.ResumeLayout(false);
			this._grpNetworkInterfaces.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
