/*
 * A three-page wizard runs connectivity tests and reports their outcome. Execute calls
 * InitializeApplication, which loads localized texts, registers one connectivity test, subscribes
 * to its progress events and shows the welcome page. Moving to the progress page starts a worker
 * thread that runs each test in turn. The tests' progress events are marshalled back to the UI
 * thread and build items in the progress panel. When the worker finishes, it posts
 * OnTestRunComplete, which shows the result page; there, warning and failure items are cloned into
 * the results panel, or a single success item is added if there are none.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using PellaLor.Common.Windows.Controls;
using System.Threading;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Platform.Process;

namespace PellaLor.Common.Windows.Applications.ConnectivityTest
{
	/// <summary>
	/// This application is used to test the user connection to various servers and show
	/// a test-report to the user which will help them identify any issues that might stop
	/// the use of our products.
	/// </summary>
	internal class ConnectivityTestForm : Form, IApplicationEntryPoint
	{
		#region Constants

		private const string DEFAULT_APPLICATION_NAME = "ConnectivityTest";
		private const int DEFAULT_PAGE = 0; //The page/tab to show when the app starts

		// List of pages.
		private const int PageIDWelcome = 0;
		/// <summary>
		/// Page IDs are consecutive integers from 0, so the Back and Next handlers move between
		/// pages by subtracting or adding 1 to _currentPage.
		/// </summary>
		private const int PageIDTestProgress = 1;
		private const int PageIDTestResult = 2;

		#endregion Constants

		#region Fields - Instance

		/// <summary>
		/// Read only in Dispose; when true, disposing the form also disposes the shared singletons
		/// and the task timer.
		/// </summary>
		private bool _started = false; // Is the application started?
		private int _currentPage; // The current viewed page.
		/// <summary>
		/// Also used as a stop signal: OnClosing nulls it, so RunTest starts no further test and
		/// does not post completion.
		/// </summary>
		private Thread _wrkThread; // A working thread.
		/// <summary>
		/// Set only by OnTestRunComplete on the UI thread and cleared when the welcome page is
		/// shown; while it is true, showing the progress page does not start a new run.
		/// </summary>
		private bool _testComplete;
		private bool _showSplashScreen;
		/// <summary>
		/// Guards the result page so its panel is built once per run; cleared together with
		/// _testComplete on the welcome page.
		/// </summary>
		private bool _resultsCopied;
		/// <summary>
		/// Passed to every text lookup and to the test constructor in InitializeApplication, so
		/// changing it later does not re-translate texts already set.
		/// </summary>
		private int _languageID = 2057;

		/// <summary>
		/// Filled once in InitializeApplication and walked sequentially by RunTest on the worker
		/// thread.
		/// </summary>
		private List<IUnitTest> _tests = new List<IUnitTest>();

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Only the designer controls are built here; texts, tests and event subscriptions come
		/// from InitializeApplication, which Execute calls.
		/// </summary>
		public ConnectivityTestForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		private delegate void ShowPageDelegate(int pageID);

		/// <summary>
		/// Sets all localized texts once, so the form must not be shown before this has run. The
		/// bootstrapper runs before any text lookup below.
		/// </summary>
		private void InitializeApplication()
		{
			// Initialize SfService language text.

			TextResourceBootstrapper bootstrapper = new TextResourceBootstrapper();
			bootstrapper.RunBootstrapper();


			this.SetStyle(ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint, true);

			this.Text = ConnectivityTestTextResources.GetText(LanguageID, 3) + " :: " + WhitelabelConfiguration.ProductName;
			_pnlMain.CaptionText = ConnectivityTestTextResources.GetText(LanguageID, 3);

			_lblHelpDescription.Text = ConnectivityTestTextResources.GetText(LanguageID, 0);
			// The bitmaps are added in the order help, mail, phone.
			_lblHelpDescription.BitmapImages.Add(ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.help.png", new Point(0, 0), ResourcePathDefinitions.ResourceAssembly));
			_lblHelpDescription.BitmapImages.Add(ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.mail.png", new Point(0, 0), ResourcePathDefinitions.ResourceAssembly));
			_lblHelpDescription.BitmapImages.Add(ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.phone.png", new Point(0, 0), ResourcePathDefinitions.ResourceAssembly));

			_lblPage1_Description.Text = ConnectivityTestTextResources.GetText(LanguageID, 1) + "<p>" + ConnectivityTestTextResources.GetText(LanguageID, 2) + "</p>";

			IUnitTest conTest = new Applications.ConnectivityTest.TestCases.ConnectivityTest(_languageID);
			_tests.Add(conTest);

			// Subscribe on some events
			foreach (IUnitTest unitTest in _tests)
			{
				// Every test reports to the same handler, which updates the last item in the
				// progress panel, so each test must send SubTestBegin before any other progress
				// type.
				unitTest.OnReportProgress += new ReportProgressDelegate(conTest_OnReportProgress);
			}

			// Show the welcome page.
			ShowPage(PageIDWelcome);
		}

		/// <summary>
		/// Raised on the worker thread. If it is called off the UI thread, it re-posts itself to
		/// the UI thread and returns. Every branch except SubTestBegin works on the last panel item
		/// and relies on a SubTestBegin having added it. Any exception is swallowed so a UI failure
		/// cannot reach the worker.
		/// </summary>
		private void conTest_OnReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
		{
			try
			{
				if (_rpnlProgress.InvokeRequired)
				{
					ReportProgressDelegate d = new ReportProgressDelegate(conTest_OnReportProgress);
					// BeginInvoke only queues the call, so the worker keeps running without
					// waiting for the UI to update.
					this.BeginInvoke(d, type, header, message, stepFrom, stepTo);

				}
				else
				{
					ReportPanelItem reportPanelItem = null;

					switch (type)
					{
						// Starts a new item in the Working state; the events that follow update
						// this item until the next SubTestBegin.
						case UnitTestProgressTypeEnum.SubTestBegin:
							reportPanelItem = new ReportPanelItem(ReportPanelItem.ItemStatusEnum.Working, header);
							if (reportPanelItem != null)
							{
								reportPanelItem.Status = ReportPanelItem.ItemStatusEnum.Working;
								reportPanelItem.SetProgressBar(stepFrom, stepTo);
								_rpnlProgress.AddItem(reportPanelItem);
							}
							break;
						case UnitTestProgressTypeEnum.Progress:
							{
								reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
								if (reportPanelItem != null)
								{
									// Check if we should overwrite the title..
									if (header != null)
										reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Default, ReportPanelItem.ItemTextTypeEnum.Default, header,true);

									if (message != null)
										reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Default, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

									reportPanelItem.SetProgressBar(stepFrom, stepTo);
								}
							}
							break;
						// Adds success-styled text but leaves the item's status unchanged, so this
						// alone does not put the item on the result page.
						case UnitTestProgressTypeEnum.Results:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Success, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Success, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
							}
							break;
						case UnitTestProgressTypeEnum.Warning:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
							}
							break;

						// Formatted like Warning and also leaves the status unchanged; only
						// SubTestEndError and SubTestEndFatal set the statuses that the result
						// page copies.
						case UnitTestProgressTypeEnum.Error:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
							}
							break;
						// Marks the item Success and collapses it; success items are never copied
						// to the result page.
						case UnitTestProgressTypeEnum.SubTestEnd:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Default, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Default, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
								reportPanelItem.Status = ReportPanelItem.ItemStatusEnum.Success;
								reportPanelItem.Collapse = true;
								// The run is marked complete once all tests have returned, see
								// RunTest.
							}
							break;
						// Sets status Warning, so ShowPage clones this item into the results
						// panel.
						case UnitTestProgressTypeEnum.SubTestEndError:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Result_Warning, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
								reportPanelItem.Status = ReportPanelItem.ItemStatusEnum.Warning;
							}
							break;

						// Sets status Failure and hides the bar; ShowPage copies Failure items to
						// the results panel too.
						case UnitTestProgressTypeEnum.SubTestEndFatal:
							reportPanelItem = _rpnlProgress.GetItem(_rpnlProgress.Count - 1);
							if (reportPanelItem != null)
							{
								// Check if we should overwrite the title..
								if (header != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Error, ReportPanelItem.ItemTextTypeEnum.Default, header);

								if (message != null)
									reportPanelItem.AddText(ReportPanelItem.ItemTextStatusEnum.Error, ReportPanelItem.ItemTextTypeEnum.Description, message, false);

								reportPanelItem.SetProgressBar(stepFrom, stepTo);
								reportPanelItem.Status = ReportPanelItem.ItemStatusEnum.Failure;
								reportPanelItem.ShowProgressBar = false;
							}
							break;
					}

					// Size is recalculated after text changes so that the item's height fits its
					// new content.
					if (reportPanelItem != null)
					{
						reportPanelItem.CalculateSize();
						reportPanelItem.Refresh();
					}

					// Handles an event processed after OnTestRunComplete; ShowPage then only
					// re-shows the result page, because _resultsCopied is already true and the
					// list is not rebuilt.
					if (_testComplete)
					{
						ShowPage(PageIDTestResult);
					}
				}
			}
			catch { }
		}


		#endregion Constructors

		#region Properties - Interface Implementation

		public bool Started
		{
			get { return _started; }
			set { _started = value; }
		}

		public bool ShowSplashScreen
		{
			get { return _showSplashScreen; }
			set { _showSplashScreen = value; }
		}



		public ApplicationTypeEnum ApplicationType
		{
			get { return ApplicationTypeEnum.ConnectivityTest; }
		}

		public int LanguageID
		{
			get { return _languageID; }
			set
			{
				_languageID = value;
			}
		}

		public string ApplicationName
		{
			get
			{
				return DEFAULT_APPLICATION_NAME;
			}
		}
		#endregion Properties

		#region Functions - Interface Implementation

		/// <summary>
		/// InitializeApplication always runs, but the message loop starts only when no arguments
		/// are given; with any argument the form is never shown. The return value is 0 in every
		/// case.
		/// </summary>
		public int Execute(string[] args)
		{
			InitializeApplication();

			if (args.Length == 0)
			{
				Application.EnableVisualStyles();
				Application.DoEvents();
				Application.Run(this);
			}
			return 0; //OK.
		}

		#endregion Functions

		#region Functions - Private
		/// <summary>
		/// Sets _currentPage, the button states and panel visibility for the page. Entering the
		/// progress page starts a run unless one has completed; entering the result page builds the
		/// results list once. For example, Back from results to progress leaves _testComplete true,
		/// so no new run starts, and Next returns to the results unchanged.
		/// </summary>
		private void ShowPage(int pageID)
		{
			_currentPage = pageID;

			SuspendLayout();

			_btnBack.Enabled = (pageID == PageIDWelcome) ? false : true;
			_btnNext.Enabled = (pageID == PageIDTestResult) ? false : true;
			_btnFinish.Enabled = (pageID == PageIDTestResult) ? true : false;

			//
			// if pageID == the actual page then show
			//
			_pnlPage1.Visible = pageID == PageIDWelcome ? true : false;
			// Leaving the flags set would stop the next visit to the progress page from starting a
			// fresh run.
			if (_pnlPage1.Visible)
			{
				_testComplete = false;
				_resultsCopied = false;
			}
			_pnlPage2.Visible = pageID == PageIDTestProgress ? true : false;
			_pnlPage3.Visible = pageID == PageIDTestResult ? true : false;

			//
			// Start working thread
			//
			if (pageID == PageIDTestProgress && _testComplete == false)
			{
				// Disable all buttons
				_btnBack.Enabled = false;
				_btnFinish.Enabled = false;
				_btnNext.Enabled = false;

				// Both panels are cleared so no items from an earlier run are shown again or
				// copied.
				_rpnlProgress.Clear();
				_rpnlProgress.Refresh();
				_rpnlResults.Clear();
				_rpnlResults.Refresh();

				// Any earlier worker is aborted first, so only one thread feeds the progress
				// panel.
				if (_wrkThread != null)
				{
					ThreadHelper.AbortThread(_wrkThread);
					_wrkThread = null;
				}
				_wrkThread = new Thread(new ThreadStart(RunTest));
				_wrkThread.Name = "Test Thread";
				// A foreground thread keeps the process alive until RunTest returns, which is why
				// OnClosing aborts it.
				_wrkThread.IsBackground = false;
				_wrkThread.Start();
			}

			//
			// Collect information
			//
			if (pageID == PageIDTestResult && _resultsCopied == false)
			{
				// Set before building, so a repeated ShowPage for the result page does not add
				// duplicates.
				_resultsCopied = true;

				// get all the items with a status error or warning
				_rpnlResults.SuspendLayout();
				_rpnlResults.Clear();

				// no errors or warings found so far
				bool noResults = true;
				foreach (Control item in _rpnlProgress.Controls)
				{
					// only copy reportpanel items and not subsections
					if (item is ReportPanelItem)
					{
						ReportPanelItem resultItem = item as ReportPanelItem;
						if (resultItem.Status == ReportPanelItem.ItemStatusEnum.Failure ||
							resultItem.Status == ReportPanelItem.ItemStatusEnum.Warning)
						{
							// A clone is added rather than the original, because a control can
							// have only one parent and moving it would remove it from the progress
							// panel.
							ReportPanelItem newItem = resultItem.Clone() as ReportPanelItem;
							_rpnlResults.AddItem(newItem);
							newItem.CalculateSize();
							newItem.Refresh();
							noResults = false;
						}
					}
				}

				// If there where no problems found, reassure the user.
				if (noResults)
				{
					// Text 10 is shown as the single success item when no warnings or failures
					// were found.
					ReportPanelItem successItem = new ReportPanelItem(ReportPanelItem.ItemStatusEnum.Success, ConnectivityTestTextResources.GetText(LanguageID, 10));
					_rpnlResults.AddItem(successItem);

					successItem.CalculateSize();
					successItem.Refresh();
				}
				_rpnlResults.ResumeLayout();
				_rpnlResults.Refresh();
			}
		}

		/// <summary>
		/// Only the link IDs "support" and "help" do anything; the support link starts
		/// sfservice.exe from the assembly path with arguments ending in "/parameters:1".
		/// </summary>
		private static void _lblHelpDescription_Click(object sender, HtmlLabel.LinkClickedEventArgs e)
		{
			if (e.Id == "support")
			{
				OpenProgram(System.IO.Path.Combine(Configuration.AssemblyPath, "sfservice.exe"), "StartApplication ContactMailSender PellaLor.Common.Windows.dll /parameters:" + 1);
			}
			else if (e.Id == "help")
			{
				OpenUrl(WhitelabelConfiguration.ProductManualUrl);
			}
		}

		private static void OpenUrl(string url)
		{
			ProcessHelper.LaunchBrowser(url);
		}

		private static void OpenProgram(string path, string arguments)
		{
			ProcessHelper.LaunchProcess(path, arguments, false);
		}

		#region Buttons
		private void _btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void _btnBack_Click(object sender, EventArgs e)
		{
			// Back is disabled on the welcome page, so the index does not drop below 0; ShowPage
			// stores the same value again.
			ShowPage(_currentPage -= 1);
		}

		private void _btnNext_Click(object sender, EventArgs e)
		{
			// Next is disabled on the result page, so the index stays at most 2.
			ShowPage(_currentPage += 1);
		}

		private void _btnFinish_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		#endregion Buttons

		/// <summary>
		/// Runs on the worker thread and executes the tests one after another. The try is outside
		/// the loop, so an exception in one test skips the remaining tests, but completion is still
		/// posted below.
		/// </summary>
		private void RunTest()
		{
			try
			{
				// Run all the unit tests
				foreach (IUnitTest unitTest in _tests)
				{
					// Make sure the application has not closed.
					if (!this.IsDisposed && _wrkThread != null)
					{
						unitTest.RunTest();
					}
				}
			}
			catch { }

			// All tests have returned, so the run is complete.
			try
			{
				// Completion is posted only if the form still exists and has not been closed,
				// since OnClosing nulls _wrkThread.
				if (!this.IsDisposed && _wrkThread != null)
					this.BeginInvoke(new MethodInvoker(OnTestRunComplete));
			}
			catch { }
		}

		/// <summary>
		/// Runs on the UI thread via BeginInvoke; the flag must be set before ShowPage so the
		/// progress page does not restart a run.
		/// </summary>
		private void OnTestRunComplete()
		{
			_testComplete = true;
			ShowPage(PageIDTestResult);
		}

		#endregion Functions


		/// <summary>
		/// The base call runs first, so Closing handlers see the worker still running; nulling the
		/// field afterwards also stops RunTest from posting completion.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (_wrkThread != null)
			{
				ThreadHelper.AbortThread(_wrkThread);
				_wrkThread = null;
			}

		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Shared singletons and the task timer are disposed only when the application was
				// marked started.
				if (Started)
				{
					SingletonDisposer.Current.Dispose();
					if (TaskTimer.Current != null)
						TaskTimer.Current.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private PellaLor.Common.Windows.Controls.XPPanel _pnlMain;
		private PellaLor.Common.Windows.Controls.GlassButton _btnFinish;
		private PellaLor.Common.Windows.Controls.GlassButton _btnNext;
		private PellaLor.Common.Windows.Controls.GlassButton _btnBack;
		private PellaLor.Common.Windows.Controls.GlassButton _btnCancel;
		private System.Windows.Forms.Panel _pnlPage1;
		private System.Windows.Forms.Panel _pnlPage2;
		private PellaLor.Common.Windows.Controls.ReportPanel _rpnlProgress;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectivityTestForm));
			_pnlMain = new PellaLor.Common.Windows.Controls.XPPanel();
			_pnlPage1 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._lblPage1_Description = new PellaLor.Common.Windows.Controls.HtmlLabel();
			_pnlPage2 = new System.Windows.Forms.Panel();
			_rpnlProgress = new PellaLor.Common.Windows.Controls.ReportPanel();
			_pnlPage3 = new System.Windows.Forms.Panel();
			_rpnlResults = new PellaLor.Common.Windows.Controls.ReportPanel();
			_btnFinish = new PellaLor.Common.Windows.Controls.GlassButton();
			_btnNext = new PellaLor.Common.Windows.Controls.GlassButton();
			_btnBack = new PellaLor.Common.Windows.Controls.GlassButton();
			_btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lblHelpDescription = new PellaLor.Common.Windows.Controls.HtmlLabel();
			_pnlMain.SuspendLayout();
			_pnlPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			_pnlPage2.SuspendLayout();
			_pnlPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pnlMain
			// 
			_pnlMain.BackgroundGradiant = true;
			_pnlMain.BackgroundImage = null;
			_pnlMain.Border = true;
			_pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
			_pnlMain.BorderWidth = 1;
			_pnlMain.Caption = true;
			_pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
			_pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
			_pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			_pnlMain.CaptionHeight = 24;
			_pnlMain.CaptionText = "Connectivity Test";
			_pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			_pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			_pnlMain.Controls.Add(_pnlPage1);
			_pnlMain.Controls.Add(_pnlPage2);
			_pnlMain.Controls.Add(_pnlPage3);
			_pnlMain.Controls.Add(_btnFinish);
			_pnlMain.Controls.Add(_btnNext);
			_pnlMain.Controls.Add(_btnBack);
			_pnlMain.Controls.Add(_btnCancel);
			_pnlMain.Controls.Add(this._lblHelpDescription);
			_pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			_pnlMain.Font = new System.Drawing.Font("Arial", 14F);
			_pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			_pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
			_pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
			_pnlMain.IconVisible = false;
			_pnlMain.Location = new System.Drawing.Point(0, 0);
			_pnlMain.Name = "_pnlMain";
			_pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
			_pnlMain.PanelIcon = null;
			_pnlMain.Size = new System.Drawing.Size(645, 352);
			_pnlMain.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.Single;
			_pnlMain.TabIndex = 0;
			_pnlMain.TextAntialias = true;
			// 
			// _pnlPage1
			// 
			_pnlPage1.BackColor = System.Drawing.Color.Transparent;
			_pnlPage1.Controls.Add(this.pictureBox1);
			_pnlPage1.Controls.Add(this._lblPage1_Description);
			_pnlPage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_pnlPage1.Location = new System.Drawing.Point(0, 25);
			_pnlPage1.Name = "_pnlPage1";
			_pnlPage1.Size = new System.Drawing.Size(411, 283);
			_pnlPage1.TabIndex = 1;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Location = new System.Drawing.Point(108, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(200, 100);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// _lblPage1_Description
			// 
			this._lblPage1_Description.BackColor = System.Drawing.Color.Transparent;
			this._lblPage1_Description.Location = new System.Drawing.Point(12, 106);
			this._lblPage1_Description.Name = "_lblPage1_Description";
			this._lblPage1_Description.Size = new System.Drawing.Size(386, 159);
			this._lblPage1_Description.TabIndex = 3;
			// 
			// _pnlPage2
			// 
			_pnlPage2.BackColor = System.Drawing.Color.Transparent;
			_pnlPage2.Controls.Add(_rpnlProgress);
			_pnlPage2.Location = new System.Drawing.Point(5, 25);
			_pnlPage2.Name = "_pnlPage2";
			_pnlPage2.Size = new System.Drawing.Size(400, 280);
			_pnlPage2.TabIndex = 4;
			// 
			// _rpnlProgress
			// 
			_rpnlProgress.AutoScroll = true;
			_rpnlProgress.AutoScrollToBottom = false;
			_rpnlProgress.Location = new System.Drawing.Point(5, 5);
			_rpnlProgress.Name = "_rpnlProgress";
			_rpnlProgress.Size = new System.Drawing.Size(390, 270);
			_rpnlProgress.TabIndex = 5;
			// 
			// _pnlPage3
			// 
			_pnlPage3.BackColor = System.Drawing.Color.Transparent;
			_pnlPage3.Controls.Add(_rpnlResults);
			_pnlPage3.Location = new System.Drawing.Point(5, 25);
			_pnlPage3.Name = "_pnlPage3";
			_pnlPage3.Size = new System.Drawing.Size(400, 274);
			_pnlPage3.TabIndex = 11;
			// 
			// _rpnlResults
			// 
			_rpnlResults.AutoScroll = true;
			_rpnlResults.AutoScrollToBottom = false;
			_rpnlResults.Location = new System.Drawing.Point(5, 5);
			_rpnlResults.Name = "_rpnlResults";
			_rpnlResults.Size = new System.Drawing.Size(390, 270);
			_rpnlResults.TabIndex = 4;
			// 
			// _btnFinish
			// 
			_btnFinish.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_btnFinish.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			_btnFinish.Location = new System.Drawing.Point(314, 314);
			_btnFinish.Name = "_btnFinish";
			_btnFinish.Size = new System.Drawing.Size(97, 26);
			_btnFinish.TabIndex = 6;
			_btnFinish.Text = "Finish";
			_btnFinish.Click += new EventHandler(_btnFinish_Click);
			// 
			// _btnNext
			// 
			_btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_btnNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			_btnNext.Location = new System.Drawing.Point(211, 314);
			_btnNext.Name = "_btnNext";
			_btnNext.Size = new System.Drawing.Size(97, 26);
			_btnNext.TabIndex = 7;
			_btnNext.Text = "Next";
			_btnNext.Click += new EventHandler(_btnNext_Click);
			// 
			// _btnBack
			// 
			_btnBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_btnBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			_btnBack.Location = new System.Drawing.Point(108, 314);
			_btnBack.Name = "_btnBack";
			_btnBack.Size = new System.Drawing.Size(97, 26);
			_btnBack.TabIndex = 8;
			_btnBack.Text = "Back";
			_btnBack.Click += new EventHandler(_btnBack_Click);
			// 
			// _btnCancel
			// 
			_btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			_btnCancel.Location = new System.Drawing.Point(5, 314);
			_btnCancel.Name = "_btnCancel";
			_btnCancel.Size = new System.Drawing.Size(97, 26);
			_btnCancel.TabIndex = 9;
			_btnCancel.Text = "Cancel";
			_btnCancel.Click += new EventHandler(_btnCancel_Click);
			// 
			// _lblHelpDescription
			// 
			this._lblHelpDescription.BackColor = System.Drawing.Color.Transparent;
			this._lblHelpDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._lblHelpDescription.ForeColor = System.Drawing.Color.Black;
			this._lblHelpDescription.Location = new System.Drawing.Point(417, 25);
			this._lblHelpDescription.Name = "_lblHelpDescription";
			this._lblHelpDescription.Size = new System.Drawing.Size(228, 324);
			this._lblHelpDescription.TabIndex = 10;
			this._lblHelpDescription.TabStop = false;
			this._lblHelpDescription.LinkClicked += new PellaLor.Common.Windows.Controls.HtmlLabel.HtmlLabelLinkClickedEventHandler(_lblHelpDescription_Click);
			// 
			// ConnectivityTestForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(645, 352);
			this.Controls.Add(_pnlMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ConnectivityTestForm";
			this.Text = "ConnectivityTestForm";
			_pnlMain.ResumeLayout(false);
			_pnlPage1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			_pnlPage2.ResumeLayout(false);
			_pnlPage3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Holds only the cloned warning and failure items, or the success item, built by ShowPage
		/// for the result page.
		/// </summary>
		private ReportPanel _rpnlResults;
		private HtmlLabel _lblPage1_Description;
		private PictureBox pictureBox1;
		private HtmlLabel _lblHelpDescription;
		private Panel _pnlPage3;
	}
}
