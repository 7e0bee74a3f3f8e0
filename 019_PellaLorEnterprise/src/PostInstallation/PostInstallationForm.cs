/*
 * Runs a setup wizard for a mail-server add-on, or carries out a single maintenance task chosen by
 * a command-line switch. Main reads the switches and runs the first matching branch, and each
 * branch returns when done. Some branches build a short page list and show it in this form. When
 * no switch matches, the full page sequence runs, but not on a passive node of an active cluster.
 * In the form, a page's DoWork is called with begin/finish callbacks, and FinishedWork moves on to
 * the next page that cannot be skipped. ProcessNavigation then sets the buttons, focus and
 * progress entry from the current page.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Windows.Controls;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// Wizard shell: a progress list on the left, a header with a logo, a page area, and four
	/// navigation buttons. Each page is a BaseControl, and the form moves between pages by index.
	/// </summary>
	public class PostInstallationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel _pnlPage;
		private AquaButtonLinked _btnFinish;
		private AquaButtonLinked _btnNext;
		private AquaButtonLinked _btnBack;
		private AquaButtonLinked _btnCancel;
		private System.Windows.Forms.Panel _pnlProgress;
		private System.Windows.Forms.Label _lblPellaLor;
		private System.Windows.Forms.PictureBox _picLogo;
		private System.Windows.Forms.Label _lblHeader;
		private System.Windows.Forms.Label _lblHeaderSmall;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Section name passed to TextResourceHelper when looking up the localized button captions.
		/// </summary>
		private const string TEXT_SECTION = "SEM-PostInstallation";
		private System.Windows.Forms.Panel _pnlHeader;
		private ProgressPanelControl _ctrProgress;
		/// <summary>
		/// Ordered page sequence. The navigation code indexes into it through _currentControl, so
		/// the order here is the order the user walks through.
		/// </summary>
		private BaseControl[] _ctrPages;
		/// <summary>
		/// Index into _ctrPages of the page on screen. It starts at 0 and is changed only by the
		/// Back handler and by FinishedWork.
		/// </summary>
		private int _currentControl = 0;
		/// <summary>
		/// Callbacks handed by reference to a page's DoWork: the page calls the first when its work
		/// starts and the second with the outcome.
		/// </summary>
		private BeginWorkDelegate _beginDelegate;
		private FinishedWorkDelegate _endDelegate;
		/// <summary>
		/// One dictionary passed by reference to every page built in the default constructor, so
		/// values a page stores can be read by the pages after it.
		/// </summary>
		private StringDictionary _sharedData = new StringDictionary();

		/// <summary>
		/// Base help text passed to CommandArgs; Main shows it through GetHelpMessage for /? or
		/// /help unless /silent is given.
		/// </summary>
		private static string _helpMsg = "PellaLor Exchange Module - PostInstallation\n\nValid parameters:\n" +
			"\t[no parameters]\t\t: Full PostInstallation\n" +
			"\t/?\t\t\t: This help\n" +
			"\t/silent\t\t\t: Run silent\n" +
			"\t/lang={languageID}\t: Use language\n" +
			"\t/u\t\t\t: Uninstall\n" +
			"\t/rs\t\t\t: Remove service\n" +
			"\t/is\t\t\t: Install service\n" +
			"\t/startservice\t\t: Start service\n" +
			"\t/stopservice\t\t: Stop service\n" +
			"\t/restart:exchange\t\t: Restart Microsoft Exchange Information Store" +
			"\t/restart:pellalor\t\t: Restart PellaLor" +
			"\t/stopweb\t\t\t: Stop website\n" +
			"\t/startweb\t\t\t: Start website\n" +
			"\t/removeweb\t\t: Remove website\n" +
			"\t/installweb\t\t: Install website\n" +
			"\t/apppool:recycle\t: Recycle website application pool" +
			"\t/uc\t\t\t: Remove COM+ components\n" +
			"\t/ic\t\t\t: Install COM+ (must be followed by {username} {password} {domain}\n" +
			"\t/account\t\t\t: Create/Update service account\n" +
			"\t/cluster:configure\t\t: Configure PellaLor Exchange Cluster Node\n" +
			"\t/cluster:install\t\t: Install PellaLor Exchange Module clustering and bring online\n" +
			"\t/cluster:uninstall\t\t: Uninstall PellaLor Exchange Module clustering\n" +
			"\t/cluster:online\t\t: Bring PellaLor Exchange Module Cluster online\n" +
			"\t/cluster:offline\t\t: Bring PellaLor Exchange Module Cluster offline\n" +
			"\t/log:enable\t\t: Enable logging\n" +
			"\t/log:disable\t\t: Disable logging\n" +
			"\t/log:view\t\t\t: View logs\n" +
			"\t/registry\t\t\t: Open PellaLor registry\n" +
			"\t/oh\t\t\t: Open SEM Help\n" +
			"\t/oa\t\t\t: Open PellaLor Administration Module\n" +
			"\t/repair:dll\t\t: Reregister DLL files\n" +
			"\t/update:av\t\t: Update VIRUSfighter definition files\n" +
			"\t/importcrl\t\t: Import Certificate Revocation List\n" +
			"\t/killprocess={processname}\t: Kill process" +
			"\t/kill={processname}\t: Kill process" +
			"\tfirewall:enable\t\t: Enable PellaLor in Windows firewall\n" +
			"\tfirewall:disable\t\t: Disable PellaLor in Windows firewall\n";

		/// <summary>
		/// Extra help lines appended only when /secret is also on the command line.
		/// </summary>
		private static string _helpMsgSecret = "\n\t/createid\t\t\t: Create new InstallationID" +
			"\n\t/secret\t\t\t: Show advanced parameters";

		/// <summary>
		/// Full wizard: eight pages sharing one _sharedData dictionary, shown in the order listed.
		/// </summary>
		public PostInstallationForm()
		{
			_ctrPages = new BaseControl[]{
											new Welcome(ref _sharedData),
											new Proxy(ref _sharedData),
											new Registration(ref _sharedData),
											new ServiceAccount(ref _sharedData),
											new ClusterConfiguration(ref _sharedData),
											new Install(ref _sharedData),
											new Configuration(ref _sharedData),
											new Finished(ref _sharedData)
										 };
			InitializeForm();
		}

		/// <summary>
		/// Wizard with exactly one page; the Finish button can only enable once that page reports
		/// IsFinished.
		/// </summary>
		public PostInstallationForm(ref BaseControl ctrl)
		{
			_ctrPages = new BaseControl[1];
			_ctrPages[0] = ctrl;
			InitializeForm();
		}

		/// <summary>
		/// Wizard over a page list built by the caller; Main uses this for the /createid, /account
		/// and /cluster:configure flows. The array is used as given, not copied.
		/// </summary>
		public PostInstallationForm(ref BaseControl[] ctrls)
		{
			_ctrPages = ctrls;
			InitializeForm();
		}

		/// <summary>
		/// Shared setup for all constructors; it needs _ctrPages to be set already, because it adds
		/// every page to the page panel and builds the progress list from them.
		/// </summary>
		protected void InitializeForm()
		{
			_instance = this;
			_beginDelegate = new BeginWorkDelegate(BeginWork);
			_endDelegate = new FinishedWorkDelegate(FinishedWork);
			// Must run before the lines below, which size and fill _pnlProgress and _pnlPage and
			// set button captions on controls created here.
			InitializeComponent();

			_ctrProgress = new ProgressPanelControl();
			_ctrProgress.Width = _pnlProgress.Width;
			_ctrProgress.EntryBackColor = _pnlPage.BackColor;
			_ctrProgress.EntryForeColor = System.Drawing.Color.Black;
			_pnlProgress.Controls.Add(_ctrProgress);

			// Every page starts hidden; only ShowControlHandler makes one visible.
			foreach(BaseControl ctrCurrent in _ctrPages)
			{
				ctrCurrent.Visible = false;
				_pnlPage.Controls.Add(ctrCurrent);
				System.Collections.ArrayList subPages = ctrCurrent.SubPages;
				for(int i = 0; i < subPages.Count; i++)
				{
					BaseControl.SubPage subPage = (BaseControl.SubPage)subPages[i];
					// The first sub-page of each page becomes a top-level progress entry and the
					// rest become indented sub-entries. For example, a page with three sub-pages
					// adds one entry and two sub-entries, and a page with none adds nothing.
					if (i == 0)
					{
						_ctrProgress.AddEntry(subPage.Label);
					}
					else
					{
						_ctrProgress.AddSubEntry(subPage.Label);
					}
				}
			}
			//	Present the logo
			System.Drawing.Bitmap loadedLogo = PellaLor.Enterprise.Resources.ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.PostInstallation.aim_55x58.bmp");
			// The loaded bitmap is redrawn into a new bitmap created with a screen Graphics object
			// (window handle zero); each Graphics object is disposed right after use.
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero);
			System.Drawing.Bitmap logo = new System.Drawing.Bitmap(loadedLogo.Width, loadedLogo.Height, g);
			g.Dispose();
			g = System.Drawing.Graphics.FromImage(logo);
			g.DrawImage(loadedLogo, 0, 0, loadedLogo.Width, loadedLogo.Height);
			g.Dispose();
			// The colour of pixel (1,1) is treated as the background and made transparent, so any
			// pixel of that colour in the logo also becomes see-through.
			System.Drawing.Color transparentColor = logo.GetPixel(1, 1);
			logo.MakeTransparent(transparentColor);
			_picLogo.Image = logo;

			// Captions come from text resource IDs 10 to 13 in TEXT_SECTION, and the literal
			// strings are the fallback text.
			_btnNext.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 10, "&Next");
			_btnBack.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 11, "&Previous");
			_btnFinish.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 13, "&Finish");
			_btnCancel.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 12, "&Cancel");


			// The first page is shown by calling the handler directly rather than ShowControl,
			// which goes through Invoke; ProcessNavigation then sets the initial button states.
			ShowControlHandler(_currentControl);
			ProcessNavigation();
		}

		/// <summary>
		/// Standard form disposal: releases the component container when disposing, then lets the
		/// base form release the child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Fixed layout inside a 650x504 client area: a 72-pixel header strip, a 180-pixel progress
        /// column on the left, a 470x376 page panel, and the button row at y=464. Finish and Back
        /// start disabled, but ProcessNavigation sets the real states after the pages are loaded.
        /// </summary>
        private void InitializeComponent()
		{
			this._pnlPage = new System.Windows.Forms.Panel();
			this._btnFinish = new AquaButtonLinked();
			this._btnNext = new AquaButtonLinked();
			this._btnBack = new AquaButtonLinked();
			this._btnCancel = new AquaButtonLinked();
			this._pnlProgress = new System.Windows.Forms.Panel();
			this._lblPellaLor = new System.Windows.Forms.Label();
			this._picLogo = new System.Windows.Forms.PictureBox();
			this._lblHeader = new System.Windows.Forms.Label();
			this._lblHeaderSmall = new System.Windows.Forms.Label();
			this._pnlHeader = new System.Windows.Forms.Panel();
			this._pnlHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pnlPage
			// 
			this._pnlPage.AutoScroll = true;
			this._pnlPage.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(216)), ((System.Byte)(228)), ((System.Byte)(248)));
			this._pnlPage.Location = new System.Drawing.Point(180, 72);
			this._pnlPage.Name = "_pnlPage";
			this._pnlPage.Size = new System.Drawing.Size(470, 376);
			this._pnlPage.TabIndex = 4;
			// 
			// _btnFinish
			// 
			this._btnFinish.Enabled = false;
			this._btnFinish.Location = new System.Drawing.Point(568, 464);
			this._btnFinish.Name = "_btnFinish";
			this._btnFinish.TabIndex = 1;
			this._btnFinish.SizeToLabel = false;
			this._btnFinish.Text = "Finish";
			this._btnFinish.Pulse = true;
			this._btnFinish.Click += new System.EventHandler(this._btnFinish_Click);
			// 
			// _btnNext
			// 
			this._btnNext.Location = new System.Drawing.Point(480, 464);
			this._btnNext.Name = "_btnNext";
			this._btnNext.TabIndex = 0;
			this._btnNext.SizeToLabel = false;
			this._btnNext.Text = "Next";
			this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
			// 
			// _btnBack
			// 
			this._btnBack.Enabled = false;
			this._btnBack.Location = new System.Drawing.Point(392, 464);
			this._btnBack.Name = "_btnBack";
			this._btnBack.TabIndex = 2;
			this._btnBack.SizeToLabel = false;
			this._btnBack.Text = "Back";
			this._btnBack.Click += new System.EventHandler(this._btnBack_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Location = new System.Drawing.Point(304, 464);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 3;
			this._btnCancel.SizeToLabel = false;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _pnlProgress
			// 
			this._pnlProgress.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(122)), ((System.Byte)(150)), ((System.Byte)(223)));
			this._pnlProgress.Location = new System.Drawing.Point(0, 72);
			this._pnlProgress.Name = "_pnlProgress";
			this._pnlProgress.Size = new System.Drawing.Size(180, 376);
			this._pnlProgress.TabIndex = 4;
			// 
			// _lblPellaLor
			// 
			this._lblPellaLor.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblPellaLor.Location = new System.Drawing.Point(8, 472);
			this._lblPellaLor.Name = "_lblPellaLor";
			this._lblPellaLor.Size = new System.Drawing.Size(240, 23);
			this._lblPellaLor.TabIndex = 5;
			this._lblPellaLor.Text = "Be all you can be, be a PellaLor";
			// 
			// _picLogo
			// 
			this._picLogo.Location = new System.Drawing.Point(586, 8);
			this._picLogo.Name = "_picLogo";
			this._picLogo.Size = new System.Drawing.Size(55, 58);
			this._picLogo.TabIndex = 6;
			this._picLogo.TabStop = false;
			// 
			// _lblHeader
			// 
			this._lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblHeader.Location = new System.Drawing.Point(16, 16);
			this._lblHeader.Name = "_lblHeader";
			this._lblHeader.Size = new System.Drawing.Size(512, 23);
			this._lblHeader.TabIndex = 7;
			this._lblHeader.Text = "Header label";
			// 
			// _lblHeaderSmall
			// 
			this._lblHeaderSmall.Location = new System.Drawing.Point(32, 40);
			this._lblHeaderSmall.Name = "_lblHeaderSmall";
			this._lblHeaderSmall.Size = new System.Drawing.Size(512, 23);
			this._lblHeaderSmall.TabIndex = 7;
			this._lblHeaderSmall.Text = "Header label small";
			// 
			// _pnlHeader
			// 
			this._pnlHeader.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this._pnlHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._pnlHeader.Controls.Add(this._lblHeader);
			this._pnlHeader.Controls.Add(this._picLogo);
			this._pnlHeader.Controls.Add(this._lblHeaderSmall);
			this._pnlHeader.Location = new System.Drawing.Point(0, 0);
			this._pnlHeader.Name = "_pnlHeader";
			this._pnlHeader.Size = new System.Drawing.Size(650, 72);
			this._pnlHeader.TabIndex = 8;
			// 
			// PostInstallationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(650, 504);
			this.ControlBox = false;
			this.Controls.Add(this._lblPellaLor);
			this.Controls.Add(this._pnlProgress);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnBack);
			this.Controls.Add(this._btnFinish);
			this.Controls.Add(this._pnlPage);
			this.Controls.Add(this._btnNext);
			this.Controls.Add(this._pnlHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PostInstallationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PellaLor - Installation";
			this._pnlHeader.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread. Switch checks run in a
		/// fixed order, and the first one that matches decides what the process does.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Tools.IO.FileLogger fileLogger = null;
			bool silent = false;
			try
			{
				System.Windows.Forms.Application.EnableVisualStyles();

				Windows.CommandArgs commandArgs = new Windows.CommandArgs(args, _helpMsg);
				// /silent turns off the unhandled-exception dialog handler and every message box
				// below. In the cluster branches it sets a process exit code instead.
				silent = commandArgs.GetArgument("/silent");
				if (!silent)
				{
					PellaLor.Enterprise.Windows.Controls.UnhandledExceptionManager.AddHandler(false);
				}
				string strLanguage = null;
				// Language ID used when /lang is absent or its value cannot be applied.
				int languageID = 2057;
				if (commandArgs.GetArgument("/lang", out strLanguage))
				{
					// We expect either ID format or name format
					if (strLanguage[0] >= '0' && strLanguage[0] <= '9')
					{
						// A value starting with a digit is parsed as a numeric ID, so /lang=1031
						// gives 1031; any other value is looked up by name.
						languageID = Convert.ToInt32(strLanguage);					
					}
					else
					{
						languageID = TextResourceBase.GetLanguageIDFromName(strLanguage);
					}
				}
				// If the ID does not map to a culture, the exception is swallowed and the thread
				// keeps its current culture and UI culture.
				try
				{
					System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(languageID);
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
					System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
				}
				catch(Exception)
				{
				}
				// Help is shown only when not silent; /secret appends the extra parameters. Either
				// way the process returns without doing anything else.
				if (commandArgs.GetArgument("/?") || commandArgs.GetArgument("/?") || commandArgs.GetArgument("/help"))
				{
					if (!silent)
					{							
						if(commandArgs.GetArgument("/secret"))
						{
							System.Windows.Forms.MessageBox.Show(commandArgs.GetHelpMessage() + _helpMsgSecret);			
						}
						else
						{
							System.Windows.Forms.MessageBox.Show(commandArgs.GetHelpMessage());			
						}						
					}
					return;
				}
				else if (commandArgs.GetArgument("/importcrl"))
				{
					return;
				}
				else if (commandArgs.GetArgument("/oa"))
				{
					// Builds the administration URL from the host and port IIS reports for the
					// administration site, then asks the shell to open it.
					int iisAdministrationPort = Tools.IIS.IISHelper.GetAdministrationPort();
					string administrationLocation = Tools.IIS.IISHelper.GetAdministrationLocation();					
					string url = string.Format("http://{0}:{1}/default.aspx", administrationLocation, iisAdministrationPort);
					// Try to launch the url - if that fails, do a hack on IE
					try
					{
						System.Diagnostics.Process.Start(url);
					}
					catch(Exception)
					{
						// Fallback when the shell cannot open the URL: read the browser's open
						// command from its registry key and start that executable directly with
						// the URL.
						Microsoft.Win32.RegistryKey ieRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Applications\iexplore.exe\shell\open\command", false);
						if (ieRegKey != null)
						{
							try
							{
								string iePath = System.Convert.ToString(ieRegKey.GetValue(""));
								if (iePath != null)
								{
									// The registered command ends with a " %1" placeholder, which
									// is removed so the URL can be passed as the argument instead.
									iePath = iePath.Replace(" %1", "");
									// Run the path
									System.Diagnostics.Process process = new System.Diagnostics.Process();
									process.EnableRaisingEvents = false;
									process.StartInfo.FileName = iePath;
									process.StartInfo.Arguments = url;
									process.StartInfo.UseShellExecute = true;
									process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
									// Start IE
									process.Start();
								}
								else
								{
									throw new Exception("Could not locate path of IE");
								}
							}
							catch(Exception)
							{
								// Any failure here, including a null path, ends in a dialog
								// showing the URL so the user can open it by hand.
								System.Windows.Forms.MessageBox.Show("Could not locate path of browser\n" +
									"Please open the Administration Module manually by typing the following url in a browser:\n\n" +
									url);
							}
							ieRegKey.Close();
							ieRegKey = null;
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/oha"))
				{
					// The login page opens only when the installation key exists and its IsHosted
					// value converts to true; otherwise the switch does nothing.
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Installation");
					if (rk != null)
					{
						bool isHosted = Convert.ToBoolean(rk.GetValue("IsHosted"));
						rk.Close();
						rk = null;
						if (isHosted)
						{
							int iisAdministrationPort = Tools.IIS.IISHelper.GetAdministrationPort();
							string administrationLocation = Tools.IIS.IISHelper.GetAdministrationLocation();
							string url = string.Format("http://{0}:{1}/SecurityLogin.aspx?type=1", administrationLocation, iisAdministrationPort);
							System.Diagnostics.Process.Start(url);
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/oh"))
				{
					// helpID defaults to "0" when no helpid argument is given, and it is appended
					// as a query value to whichever URL is chosen.
					string helpID = "0";
					if (!commandArgs.GetArgument("helpid", out helpID))
					{
						helpID = "0";
					}
					string url = "http://help.vendor.example/enterprise/permlink.aspx?lid=9001&helpid=" + helpID;
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings\Help");
					if (rk != null)
					{
						// When the help settings key exists, the URL is rebuilt to point at the
						// local administration port, using the key's "url" value as the path.
						url = "http://localhost:" + Tools.IIS.IISHelper.GetAdministrationPort() + "/" + rk.GetValue("url", url).ToString() + "?lid=9001&helpid=" + helpID;
						rk.Close();
						rk = null;
					}
					System.Diagnostics.Process.Start(url);
					return;
				}
				else if (commandArgs.GetArgument("/u") || commandArgs.GetArgument("/uninstall"))
				{
					// Uninstall does its work in one call; silent is passed down so it can
					// suppress its own prompts.
					new UnInstall().DoWork(silent);
					return;
				}
				else if (commandArgs.GetArgument("/update:av"))
				{
					new FenvonixUpdater().DoWork(silent);
					return;
				}
				else if (commandArgs.GetArgument("/createid"))
				{
					// Two-page wizard, registration then finish. The installation ID is deleted
					// and the service restarted before the form is shown.
					StringDictionary sharedData = new StringDictionary();
					BaseControl[] ctrls = new BaseControl[]{new Registration(ref sharedData), new Finished(ref sharedData)};
					((Registration)ctrls[0]).DeleteInstallationID();
					((Registration)ctrls[0]).DoRestartPellaLorService();
					ctrls[0].CanSkip(); // Generate new ID
					System.Windows.Forms.Application.Run(new PostInstallationForm(ref ctrls));
					return;
				}
				else if (commandArgs.GetArgument("/account"))
				{
					StringDictionary sharedData = new StringDictionary();
					// Three-page wizard. ConfigureUserAccount is set on the Install page so it
					// applies the account chosen on the ServiceAccount page, through their shared
					// dictionary.
					BaseControl[] ctrls = new BaseControl[]{new ServiceAccount(ref sharedData), new Install(ref sharedData), new Finished(ref sharedData)};
					((Install)ctrls[1]).ConfigureUserAccount = true;
					System.Windows.Forms.Application.Run(new PostInstallationForm(ref ctrls));
					return;
				}
				else if (commandArgs.GetArgument("/firewall:enable"))
				{
					// Firewall changes happen only when the OS check returns one of the two listed
					// types; on any other type the switch does nothing.
					if (Tools.OSInfo.GetOperatingSystemType() == Tools.OperatingSystemVersionEnum.WindowsXP || Tools.OSInfo.GetOperatingSystemType() == Tools.OperatingSystemVersionEnum.Windows2003)
					{
						Tools.Network.WindowsFirewall.AddTCPPort( Tools.IIS.IISHelper.GetAdministrationPort(), "PellaLor Administration");
					}
					return;
				}
				else if (commandArgs.GetArgument("/firewall:disable"))
				{
					if (Tools.OSInfo.GetOperatingSystemType() == Tools.OperatingSystemVersionEnum.WindowsXP || Tools.OSInfo.GetOperatingSystemType() == Tools.OperatingSystemVersionEnum.Windows2003)
					{
						Tools.Network.WindowsFirewall.RemoveTCPPort( Tools.IIS.IISHelper.GetAdministrationPort());
					}
					return;
				}
				else if (commandArgs.GetArgument("/repair:dll"))
				{
					// The first two registrations run whatever the mail-server version is. The
					// version checked below decides which further DLLs under the server's bin
					// folder are re-registered.
					Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(Enterprise.Configuration.AssemblyPath, "AnkiroLanguageLayer.dll"));
					string commonFilesFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + "\\System\\ado\\";
					Tools.IO.FileUtilities.RegisterDLLs(commonFilesFolder + "msado15.dll");

					if (Enterprise.Configuration.ExchangeVersion == Enterprise.MailServer.ExchangeServerVersion.Exchange2000 || Enterprise.Configuration.ExchangeVersion == Enterprise.MailServer.ExchangeServerVersion.Exchange2003)
					{
						// Registration is skipped when the server install path is null or empty.
						string exchangePath = Environment.ExchangePath;
						if (exchangePath != null && exchangePath.Length > 0)
						{
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\cdo.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\cdoexm.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\exoledb.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\exodbprx.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(System.Environment.SystemDirectory, "ole32.dll"));
						}
					}
					else if (Enterprise.Configuration.ExchangeVersion == Enterprise.MailServer.ExchangeServerVersion.Exchange2007)
					{
						string exchangePath = Environment.ExchangePath;
						if (exchangePath != null && exchangePath.Length > 0)
						{
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\exoledb.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(exchangePath, @"bin\exodbprx.dll"));
							Tools.IO.FileUtilities.RegisterDLLs(System.IO.Path.Combine(System.Environment.SystemDirectory, "ole32.dll"));
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/cluster:configure"))
				{
					// The cluster page runs on its own with the service restart turned off, and it
					// cannot be skipped, so the user must pass through it.
					StringDictionary sharedData = new StringDictionary();
					BaseControl[] ctrls = new BaseControl[]{new ClusterConfiguration(ref sharedData), new Finished(ref sharedData)};
					((ClusterConfiguration)ctrls[0]).RestartService = false;
					((ClusterConfiguration)ctrls[0]).SetCanSkip(false);
					System.Windows.Forms.Application.Run(new PostInstallationForm(ref ctrls));
					return;
				}
				else if (commandArgs.GetArgument("/cluster:install"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					// Refused when the machine is not a cluster node at all, or when clustering is
					// enabled in configuration but this node is not the active one.
					if (!ccfg.IsCluster || (!ccfg.IsActiveClusterNode && Enterprise.Configuration.ClusterActive))
					{
						if (fileLogger != null)
							fileLogger.Write("This can only be run on the active cluster node");
						
						if (!silent)
							System.Windows.Forms.MessageBox.Show("This can only be run on the active cluster node", "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						else 
							System.Environment.ExitCode = -1;
					}
					else
					{
						// rv chooses both the message text and, when silent, the exit code: 0 on
						// success and -1 on failure.
						bool rv = ccfg.InstallCluster(silent);
						string message = rv ? "PellaLor Exchange Module Cluster now online" : "PellaLor Exchange Module Cluster could not be brought correcly online";
						if (fileLogger != null)
							fileLogger.Write( message );
						if (!silent)
						{
							if (rv)
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
							else
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}
						else
						{
							System.Environment.ExitCode = rv ? 0 : -1;
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/cluster:uninstall"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					if (!ccfg.IsCluster || (!ccfg.IsActiveClusterNode && Enterprise.Configuration.ClusterActive))
					{
						string message = "This can only be run on the active cluster node";
						if (fileLogger != null)
							fileLogger.Write(message);
						
						if (!silent)
							System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						else 
							System.Environment.ExitCode = -1;
					}
					else
					{
						bool rv = ccfg.UninstallCluster(silent);
						string message = rv ? "PellaLor Exchange Module Cluster removed from Cluster" : "PellaLor Exchange Module Cluster could not be removed from Cluster correctly";
						if (fileLogger != null)
							fileLogger.Write(message);
						if (!silent)
						{
							if (rv)
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
							else
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}	
						else
						{
							System.Environment.ExitCode = rv ? 0 : -1;
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/cluster:online"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					// Online and offline only check that this is a cluster node; unlike install
					// and uninstall they do not check whether the node is active.
					if (!ccfg.IsCluster)
					{
						string message = "This can only be run on a cluster node";
						if (fileLogger != null)
							fileLogger.Write(message);

						if (!silent)
							System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						else 
							System.Environment.ExitCode = -1;
					}
					else
					{
						bool rv = ccfg.PutOnline(silent);
						string message = rv ? "PellaLor Exchange Module Cluster online" : "PellaLor Exchange Module Cluster could not be brought online";
						if (fileLogger != null)
							fileLogger.Write(message);
						if (!silent)
						{
							if (rv)
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
							else
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}
						else
						{
							if (rv)
								System.Environment.ExitCode = 0;
							else
								System.Environment.ExitCode = -1;
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/cluster:offline"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					if (!ccfg.IsCluster)
					{
						string message = "This can only be run on a cluster node";
						if (fileLogger != null)
							fileLogger.Write(message);
						
						if (!silent)
							System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						else 
							System.Environment.ExitCode = -1;
					}
					else
					{
						bool rv = ccfg.PutOffline(silent);
						string message = rv ? "PellaLor Exchange Module Cluster offline" : "PellaLor Exchange Module Cluster could not be brought offline";
						if (fileLogger != null)
							fileLogger.Write(message);
						
						if (!silent)
						{
							if (rv)
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
							else
								System.Windows.Forms.MessageBox.Show(message, "PellaLor Cluster", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}
						else
						{
							if (rv)
								System.Environment.ExitCode = 0;
							else
								System.Environment.ExitCode = -1;
						}
					}
					return;
				}
				else if (commandArgs.GetArgument("/rs") || commandArgs.GetArgument("/service:uninstall"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					// In an active cluster the active node takes the clustered service offline and
					// other nodes stop only their local service. Outside a cluster the service is
					// just stopped. It is removed in every case.
					if (ccfg.IsCluster && ccfg.IsPellaLorClusterActive && Enterprise.Configuration.ClusterActive)
					{
						if (ccfg.IsActiveClusterNode)
						{
							ccfg.PutOffline(silent);
						}
						else
						{
							Tools.Service.ServiceHelper.StopPellaLorService();
						}
					}
					else
					{
						Tools.Service.ServiceHelper.StopPellaLorService();
					}
					// Never stop on the Information Store anywhere
					Tools.Service.ServiceHelper.RemovePellaLorService();
					return;
				}
				else if (commandArgs.GetArgument("/is") || commandArgs.GetArgument("/service:install"))
				{
					Tools.Service.ServiceHelper.InstallPellaLorService();
					return;
				}
				else if (commandArgs.GetArgument("/startservice"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					// In an active cluster only the active node may start the service, by bringing
					// the cluster resource online. Other nodes get an error dialog but no exit
					// code. Without an active cluster the local service is started directly.
					if (ccfg.IsCluster && ccfg.IsPellaLorClusterActive)
					{
						if (ccfg.IsActiveClusterNode)
						{
							ccfg.PutOnline(silent);
						}
						else
						{
							string message = "This can only be run on the active cluster node";
							if (fileLogger != null)
								fileLogger.Write(message);
							if (!silent)
								System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}
					}
					else
					{
						Tools.Service.ServiceHelper.StartPellaLorService();
					}
					return;
				}
				else if (commandArgs.GetArgument("/killprocess") || commandArgs.GetArgument("/kill"))
				{
					string processNameToKill = null;
					// Takes the process name from whichever of the two switches is present,
					// preferring /killprocess; nothing is killed if no value can be read.
					if (commandArgs.GetArgument("/killprocess"))
						commandArgs.GetArgument("/killprocess", out processNameToKill);
					else if (commandArgs.GetArgument("/kill"))
						commandArgs.GetArgument("/kill", out processNameToKill);
					if (processNameToKill != null)
						Tools.Service.ServiceHelper.KillProcess(processNameToKill);
					return;
				}
				else if (commandArgs.GetArgument("/restart:exchange"))
				{
					Tools.Service.ServiceHelper.RestartExchangeInformationStoreService();
					return;
				}
				else if (commandArgs.GetArgument("/restart:pellalor"))
				{
					Tools.Service.ServiceHelper.RestartPellaLorService();
					return;
				}
				else if (commandArgs.GetArgument("/stopservice"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					if (ccfg.IsCluster && ccfg.IsPellaLorClusterActive)
					{
						if (ccfg.IsActiveClusterNode)
						{
							ccfg.PutOffline(silent);
						}
						else
						{
							string message = "This can only be run on the active cluster node";
							if (fileLogger != null)
								fileLogger.Write(message);
							if (!silent)
								System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
						}
					}
					else
					{
						Tools.Service.ServiceHelper.StopPellaLorService();
					}
					return;
				}
				else if (commandArgs.GetArgument("/stopweb"))
				{
					Tools.IIS.IISHelper.StopWebsite();
					return;
				}
				else if (commandArgs.GetArgument("/startweb"))
				{
					Tools.IIS.IISHelper.StartWebsite();
					return;
				}
				else if (commandArgs.GetArgument("/removeweb"))
				{
					Tools.IIS.IISHelper.RemoveAdministrationWeb();
					return;
				}
				else if (commandArgs.GetArgument("/installweb"))
				{
					Tools.IIS.IISHelper.InstallAdministrationWeb();
					return;
				}
				else if (commandArgs.GetArgument("/apppool:recycle"))
				{
					Tools.IIS.IISHelper.RecycleApplicationPool();
					return;
				}
				else if (commandArgs.GetArgument("/log:view"))
				{
					// The log viewer is unpacked from embedded resources to TEMP under a new
					// GUID-based name, so each run writes a fresh file, and it is started only if
					// the extraction succeeds.
					string tempExeFileName = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), "sfLogViewer" + System.Guid.NewGuid().ToString("D") + ".exe");
					if (Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.PostInstallation.LogViewer.exe", tempExeFileName))
					{
						System.Diagnostics.Process process = new System.Diagnostics.Process();
						process.EnableRaisingEvents = false;
						process.StartInfo.FileName = tempExeFileName;
						process.Start();
					}
					return;
				}
				else if (commandArgs.GetArgument("/log:enable"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					// The cluster and service state is recorded before stopping anything, so the
					// same state can be restored after the registry import.
					bool clusterActive = ccfg.IsCluster && ccfg.IsPellaLorClusterActive;
					bool serviceRunning = Tools.Service.ServiceHelper.IsPellaLorServiceRunning();
					if (clusterActive)
					{
						ccfg.UninstallCluster(silent);
					}
					else if (serviceRunning)
					{
						Tools.Service.ServiceHelper.StopPellaLorService();
					}

					// The embedded .reg file is imported while the service is down, and the
					// temporary file is deleted only if it was extracted.
					string outputLog = System.Environment.GetEnvironmentVariable("TEMP") + "\\sffullLog.reg";
					if (Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.PostInstallation.fulllog.reg", outputLog))
					{
						Tools.RegistryHelper.ImportKey(outputLog);
						Tools.IO.FileUtilities.DeleteFile(outputLog);
					}

					// Restores the earlier state: the cluster is reinstalled if it was active,
					// otherwise the service is restarted only if it was running before.
					if (clusterActive)
					{
						ccfg.InstallCluster(silent);
					}
					else if (serviceRunning)
					{
						Tools.Service.ServiceHelper.StartPellaLorService();
					}

					return;
				}
				else if (commandArgs.GetArgument("/log:disable"))
				{
					StringDictionary sharedData = new StringDictionary();
					ClusterConfiguration ccfg = new ClusterConfiguration(ref sharedData);
					bool clusterActive = ccfg.IsCluster && ccfg.IsPellaLorClusterActive;
					bool serviceRunning = Tools.Service.ServiceHelper.IsPellaLorServiceRunning();
					if (clusterActive)
					{
						ccfg.UninstallCluster(silent);
					}
					else if (serviceRunning)
					{
						Tools.Service.ServiceHelper.StopPellaLorService();
					}

					// Same stop, import and restore sequence as /log:enable, using the resource
					// that turns logging off.
					string outputLog = System.Environment.GetEnvironmentVariable("TEMP") + "\\sfnoLog.reg";
					if (Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.PostInstallation.nolog.reg", outputLog))
					{
						Tools.RegistryHelper.ImportKey(outputLog);
						Tools.IO.FileUtilities.DeleteFile(outputLog);
					}

					if (clusterActive)
					{
						ccfg.InstallCluster(silent);
					}
					else if (serviceRunning)
					{
						Tools.Service.ServiceHelper.StartPellaLorService();
					}

					return;
				}
				else if (commandArgs.GetArgument("/registry"))
				{
					Tools.RegEditLocator.Locate(@"HKLM\SOFTWARE\PellaLor");
					return;
				}
				else if (commandArgs.GetArgument("/uc"))
				{
					// Removes the COM+ packages, using an empty list for the package bookkeeping.
					System.Collections.ArrayList comPlusPackageList = new System.Collections.ArrayList();
					COMHelper.RemoveCOMPlus( ref comPlusPackageList);
					return;
				}
				else if (commandArgs.GetArgument("/ic"))
				{
					System.Collections.ArrayList comPlusPackageList = new System.Collections.ArrayList();
					string salt = null;
					// With /salt, the hex value is converted to a string, and the named /username,
					// /password and /domain values are then decrypted with it.
					if (commandArgs.GetArgument("/salt", out salt))
					{
						salt = Enterprise.Tools.CommonFunc.ConvertHexStringToString(salt);
					}
					string userName = null;
					string password = null;
					string domain = null;
					if (!commandArgs.GetArgument("/username", out userName))
					{
						// With no named argument, values are taken by position: username at 1,
						// password at 2, domain at 3. Each index is shifted by one when /silent is
						// present and by one more when a file logger exists, so "/ic /silent u p
						// d" reads the username at index 2.
						userName = commandArgs.GetArgument(1 + (silent ? 1 : 0) + (fileLogger!=null ? 1 : 0));
					}
					else if (salt != null)
					{
						userName = Tools.Security.Cryptography.SymmetricDecryptStringSF(userName, salt);
					}
					if (!commandArgs.GetArgument("/password", out password))
					{
						password = commandArgs.GetArgument(2 + (silent ? 1 : 0) + (fileLogger!=null ? 1 : 0));
					}
					else if (salt != null)
					{
						password = Tools.Security.Cryptography.SymmetricDecryptStringSF(password, salt);
					}
					if (!commandArgs.GetArgument("/domain", out domain))
					{
						domain = commandArgs.GetArgument(3 + (silent ? 1 : 0) + (fileLogger!=null ? 1 : 0));
					}
					else if (salt != null)
					{
						domain = Tools.Security.Cryptography.SymmetricDecryptStringSF(domain, salt); 
					}
					// Existing packages are removed before registering, and the same list is
					// passed to all three calls so the identity is set on the packages just
					// registered.
					COMHelper.RemoveCOMPlus(ref comPlusPackageList);
					COMHelper.RegisterCOMPlus(ref comPlusPackageList);
					COMHelper.COMPlusSetIdentity(userName, password, domain, ref comPlusPackageList);
					return;
				}

				StringDictionary sharedData2 = new StringDictionary();
				ClusterConfiguration ccfg2 = new ClusterConfiguration(ref sharedData2);
				// Full wizard: refused on a node that is part of an active cluster but is not its
				// active node.
				if (ccfg2.IsCluster && Enterprise.Configuration.ClusterActive && !ccfg2.IsActiveClusterNode)
				{
					string message = "This can only be run on the active cluster node";
					if (fileLogger != null)
						fileLogger.Write(message);
					if (!silent)
						System.Windows.Forms.MessageBox.Show(message, "Not active node", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					return;
				}

				// The full eight-page wizard. Application.Run blocks until the form closes or a
				// Finish/Cancel handler ends the process.
				System.Windows.Forms.Application.Run(new PostInstallationForm());
			}
			catch(Exception ex)
			{
				// The exception is written to the file logger when one exists and then rethrown;
				// the logger is disposed in every case.
				if (fileLogger != null)
					fileLogger.Write(ex.Message + System.Environment.NewLine + ex.StackTrace);
				throw ex;
			}
			finally
			{
				if (fileLogger != null)
					fileLogger.Dispose();
			}
		}

		private void _btnFinish_Click(object sender, System.EventArgs e)
		{
			// Ends the whole process at once with exit code 0 instead of closing the form.
			System.Environment.ExitCode = 0;
			System.Environment.Exit(System.Environment.ExitCode);
		}

		private void _btnCancel_Click(object sender, System.EventArgs e)
		{
			// Ends the process at once with exit code -1000, which callers can tell apart from
			// success (0) and the cluster failures (-1).
			System.Environment.ExitCode = -1000;
			System.Environment.Exit(System.Environment.ExitCode);
		}

		private void _btnBack_Click(object sender, System.EventArgs e)
		{
			// The page's Back() can veto leaving. HideControl with doWork false does no work and
			// hides the page.
			if (_ctrPages[_currentControl].Back())
			{
				if (HideControl(_currentControl, false))
				{
					// Walks back past pages whose CanSkip returns true and stops at the first one
					// that returns false. Index 0 is never tested and is shown even if skippable.
					// From page 3 with page 2 skippable and page 1 not, the wizard lands on page
					// 1.
					while(--_currentControl != 0)
					{
						//	Don't do this on the first instance - we just don't want to land there, if we meet
						//	skippable instances while tunneling down
						//	This becomes useful if we dynamically create a control to go to
						if (!_ctrPages[_currentControl].CanSkip())
						{
							break;
						}
					}
					ShowControl(_currentControl);
				}
			}
			// Runs even when Back() refused, so the buttons and progress entry are refreshed
			// either way.
			ProcessNavigation();
		}

		private void _btnNext_Click(object sender, System.EventArgs e)
		{
			// A page accepting Next starts its DoWork with the callbacks; the move to the next
			// page happens later in FinishedWork, not here.
			if (_ctrPages[_currentControl].Next())
			{
				_ctrPages[_currentControl].DoWork(ref _beginDelegate, ref _endDelegate);
			}
			else
			{
				// Next was refused, so only the navigation state is refreshed and the current page
				// stays.
				ProcessNavigation();
			}
		}

		/// <summary>
		/// Called by a page when its work starts; blocks navigation until FinishedWork turns the
		/// buttons back on.
		/// </summary>
		private void BeginWork()
		{
			_btnNext.Enabled = false;
			_btnBack.Enabled = false;
			_btnCancel.Enabled = false;
		}

		/// <summary>
		/// Called by a page with the result of its work. On false the current page stays visible
		/// and only the buttons are restored.
		/// </summary>
		private void FinishedWork(bool retval)
		{
			if (retval)
			{
				_ctrPages[_currentControl].Visible = false;
				// Moves forward past every page whose CanSkip returns true and shows the first one
				// that does not. CanSkip is a method call and can do work, as the /createid branch
				// uses it.
				while(++_currentControl < _ctrPages.Length)
				{
					if (!_ctrPages[_currentControl].CanSkip())
					{
						// We found a non-skippable Control - break and show it
						ShowControl(_currentControl);
						break;
					}
				}
			}
			// The buttons are re-enabled as a group, and ProcessNavigation then disables whichever
			// ones the current position does not allow.
			_btnNext.Enabled = true;
			_btnBack.Enabled = true;
			_btnCancel.Enabled = true;
			ProcessNavigation();
		}

		/// <summary>
		/// Goes through Invoke, so ShowControlHandler runs on the thread that owns the form even
		/// when FinishedWork is called from another thread.
		/// </summary>
		private void ShowControl(int idx)
		{
			object[] invokerParams = new object[]{idx};
			this.Invoke(new ShowControlDelegate(ShowControlHandler), invokerParams);
		}

		private delegate void ShowControlDelegate(int idx);

		/// <summary>
		/// Makes the page visible and copies its header text and the description of its current
		/// sub-page into the two header labels.
		/// </summary>
		private void ShowControlHandler(int idx)
		{
			_ctrPages[idx].Visible = true;
			_lblHeader.Text = _ctrPages[idx].HeaderLabel;
			_lblHeaderSmall.Text = _ctrPages[idx].CurrentSubPage.Description;
		}

		/// <summary>
		/// Set to this form in InitializeForm; with several instances it refers to the last one
		/// created.
		/// </summary>
		private static PostInstallationForm _instance = null;
		
		/// <summary>
		/// Returns false only when doWork is true and the page's synchronous DoWork fails, in which
		/// case the page stays visible. In this file it is only called with doWork false.
		/// </summary>
		private bool HideControl(int idx, bool doWork)
		{
			bool retval = true;
			// The buttons are refreshed one by one so they repaint as disabled before the blocking
			// DoWork call, and repaint again after it.
			if (doWork)
			{
				_btnNext.Enabled = false;
				_btnNext.Refresh();
				_btnBack.Enabled = false;
				_btnBack.Refresh();
				_btnCancel.Enabled = false;
				_btnCancel.Refresh();

				retval = _ctrPages[idx].DoWork();
				_btnNext.Enabled = true;
				_btnNext.Refresh();
				_btnBack.Enabled = true;
				_btnBack.Refresh();
				_btnCancel.Enabled = true;
				_btnCancel.Refresh();
			}
			if (retval)
			{
				_ctrPages[idx].Visible = false;
			}
			return retval;
		}

		/// <summary>
		/// Derives the buttons, the focused control and the progress entry from _currentControl and
		/// the current page. Every navigation path ends with this call.
		/// </summary>
		private void ProcessNavigation()
		{
			System.Windows.Forms.Control focusControl = null;
			// Finish is offered only on the last page, and only once that page reports IsFinished;
			// at that point every other button is disabled.
			if (_currentControl == _ctrPages.Length-1 && _ctrPages[_currentControl].IsFinished())
			{
				_btnFinish.Enabled = true;
				_btnNext.Enabled = false;
				_btnBack.Enabled = false;
				_btnCancel.Enabled = false;

				focusControl = _btnFinish;
			}
			else
			{
				_btnFinish.Enabled = false;
				_btnNext.Enabled = true;
				_btnBack.Enabled = true;
				_btnCancel.Enabled = true;

				focusControl = _btnNext;
			}
			// The first page can never go back, whatever the branch above decided.
			if (_currentControl == 0)
			{
				_btnBack.Enabled = false;

				focusControl = _btnNext;
			}
			// A page may name its own focus control, which replaces Next but never replaces
			// Finish.
			if (_ctrPages[_currentControl].FocusControl != null && focusControl != _btnFinish)
			{
				focusControl = _ctrPages[_currentControl].FocusControl;
			}
			if (focusControl != null)
			{
				focusControl.Focus();
			}
			// The progress entry is matched by the label of the current sub-page, and the small
			// header line is refreshed to follow the sub-page.
			_ctrProgress.SelectEntry(_ctrPages[_currentControl].CurrentSubPage.Label);
			_lblHeaderSmall.Text = _ctrPages[_currentControl].CurrentSubPage.Description;
		}
	}
}
