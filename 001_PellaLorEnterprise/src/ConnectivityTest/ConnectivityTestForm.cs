/*
 * Checks whether this machine can reach a licence web service and a set of backend hosts, either
 * as a three-page window or silently from the command line. Main reads the switches and builds the
 * form in one of two modes. In console mode the constructor runs one test, ends the process and
 * sets the exit code from the result. In window mode, moving to the test page starts RunTest on a
 * worker thread. RunTest's methods only append ConnectivityTestMessage records to the locked
 * _testResults list, and a 100 ms UI timer drains that list into the report panels, so controls
 * are touched only on the UI thread.
 */
using System;
using System.Threading;
using System.IO;
using System.Collections;
using System.Net;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Windows;
using PellaLor.Enterprise.Windows.Controls;
using PellaLor.Enterprise.ConnectivityTest.LicenseTest;
using System.Globalization;

namespace PellaLor.Enterprise.ConnectivityTest
{
	using Environment = System.Environment;

	/// <summary>
	/// In console mode the constructor never returns, because it calls Environment.Exit, so a
	/// console-mode instance is never shown or run as a window.
	/// </summary>
	class ConnectivityTestForm : System.Windows.Forms.Form
	{
		#region Main entry point

		[STAThread]
		static void Main(string[] args)
		{
			ConnectivityTestForm frm =null;

			CommandArgs command = new CommandArgs( args );
			string str = null;

			//Set Language
			int iLangID = 2057;
			
			// A value starting with a digit is parsed as a numeric culture ID. Anything else is
			// looked up as a language name through TextResourceBase.
			if(command.GetArgument("/lang", out str))
			{
				// Only the first character is checked, so a value such as "12ab" takes this branch
				// and Convert.ToInt32 throws, which is not caught here.
				if(str[0]>47 && str[0]<57)
				{
					iLangID = System.Convert.ToInt32(str);
				}
				else
				{
					iLangID = TextResourceBase.GetLanguageIDFromName(str);
				}
			}

			// If the ID is not a valid culture, the exception is swallowed and the thread keeps
			// its current culture. iLangID is still used for text lookups.
			try
			{
				CultureInfo ci = new CultureInfo( iLangID );
				Thread.CurrentThread.CurrentCulture = ci;
				Thread.CurrentThread.CurrentUICulture = ci;
			}
			catch( Exception )
			{}

			// The test type comparison ignores case, and only "BackendTest" selects the backend
			// test. A missing /type counts as BackendTest, and any other value selects
			// LicenseTest.
			if(command.GetArgument("/silent"))
			{
				ConnectivityTestTypeEnum testType = ConnectivityTestTypeEnum.BackendTest;
				string testTypeString = "BackendTest";

				if(!command.GetArgument("/type", out testTypeString))
				{
					testTypeString = "BackendTest";
				}

				if(String.Compare(testTypeString, "BackendTest", true, CultureInfo.CurrentCulture)==0)
				{
					testType = ConnectivityTestTypeEnum.BackendTest;
				}
				else
				{
					testType = ConnectivityTestTypeEnum.LicenseTest;
				}

				frm = new ConnectivityTestForm(ExecutionModeEnum.Console, ExecutionReasonEnum.None, testType);
			}
			else
			{
				ExecutionReasonEnum reason = ExecutionReasonEnum.None;
				string strReason = null;
				if(command.GetArgument("/reason", out strReason))
				{
					// The /reason value must parse as a byte. It is cast straight to
					// ExecutionReasonEnum without a range check.
					reason = (ExecutionReasonEnum)Convert.ToByte(strReason);
				}

				// LanguageID is set only after construction, because its setter touches controls
				// created by InitializeComponent inside the constructor. This assignment overrides
				// the default ID the constructor applied.
				frm = new ConnectivityTestForm(ExecutionModeEnum.Windows, reason);
				frm.LanguageID = iLangID;

				Application.Run( frm );
			}
		}

		#endregion

		
		#region Fields

		/// <summary>
		/// The resource section name passed to TextResourceBase.GetText for every lookup of this
		/// form's own texts.
		/// </summary>
		private const string TEXT_SECTION = "SEM_ConnectivityTest";

		/// <summary>
		/// The licence server's connection service and the backend server that the tests reach: the app settings
		/// LicenseServerUrl and BackendServer, else the vendor's.
		/// </summary>
		private static readonly string LicenseServerUrl = System.Configuration.ConfigurationManager.AppSettings["LicenseServerUrl"] ?? "http://licensing.vendor.example/Enterprise/Connect/Licencing.asmx";
		private static readonly string BackendServer = System.Configuration.ConfigurationManager.AppSettings["BackendServer"] ?? "backend.vendor.example";
			
		/// <summary>
		/// This value decides whether controls exist at all. Console mode never calls
		/// InitializeComponent, so code that touches controls checks for Windows mode first.
		/// </summary>
		private ExecutionModeEnum _executionMode;
		private ExecutionReasonEnum _reason;

		/// <summary>
		/// These are the fallback texts for GetText. Each one's index is also its resource ID
		/// within TEXT_SECTION, so reordering entries breaks the lookups. Entries 9 to 11 receive
		/// the tested address through String.Format.
		/// </summary>
		private readonly string[] TEXT = 
			{
			"Testing connectivity to PellaLor License Server",		//0
			"Connection succeeded",										//1
			"Connection failed",										//2
			"Testing connectivity to Proxy PellaLor License Server",	//3
			"License test successfull",									//4
			"License test failed",										//5
			"Backend Test",												//6
			"Backend test successfull",									//7
			"Backend test failed",										//8
			"Testing Backend |hostname| UDP port 2409",					//9
			"Could not connect to |hostname|",							//10
			"Successfull connection to |hostname|",						//11
			"Could not run backendtest",								//12
			"Could not extract resource",								//13
			"The License test failed, which means PellaLor will not be able to retrieve License keys and Updates.\nThe most likely cause for this problem is that a firewall between this server and the license server is blocking the traffic.\n\nPellaLor communicates with the License server through TCP on port 80 (standard web traffic).\nYou will need to ensure that this server can communicate with licensing.vendor.example (|IP|) on TCP port 80.",		//14
			"The Backend test failed, which means PellaLor will not be able to communicate with the community.\nThe most likely cause for this problem is that a firewall between this server and the backend server is blocking the traffic.\n\nPellaLor communicates with the community through UDP on port 2409.\nYou will need to ensure that this server can communicate with backend.vendor.example (|IP|) on UDP port 2409.",	//15
			"Welcome to the PellaLor Exchange Module Connectivity Test.\n\nThis test will see if this server can connect to the following PellaLor servers:\n\n|SPACE|PellaLor License Server\n|SPACE|PellaLor Backend Server\n\n\nClick the Next button to begin the test...",		//16
			"<img src=\"$0\"/>&nbsp;&nbsp;&nbsp;<b><u>Help</u></b><br/><p>SEM gets its power from the million<br/>of users in the PellaLor<br/>Community, and thus SEM needs to<br/>be able to talk to this community<br/>over the Internet.</p><br/><a id=\"help\">Click here</a> to read more about the<br/>requirements<br/><br/>Need help?<br/><a id=\"support\">Contact PellaLor support</a><br/><br/><img src=\"$1\"/>&nbsp;support@vendor.example<br/><img src=\"$2\"/>&nbsp;+00 0000 0000<br/><br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<img src=\"$3\"/>",	//17
			"[ Read more about this and how to open for the connection here ]",		//18
			"Connectivity Test successfull",						//19
			"All test was successfull, and PellaLor should be able to be installed and filter spam without a problem.",	//20
			"Connectivity Test",					//21
			"Testing...",					//22
			"Test result"					//23
			,"License Test"				//24
			};
		
		/// <summary>
		/// The language ID used for every text lookup and for the help links. Changing it through
		/// the property reloads all captions in Windows mode.
		/// </summary>
		private int _languageID = 2057;

		/// <summary>
		/// One progress record produced by a test method and consumed by _wrkTimer_Tick. LogType
		/// decides whether it opens a report item, closes one with a status, or adds a line of
		/// text.
		/// </summary>
		private struct ConnectivityTestMessage
		{
			public ConnectivityTestTypeEnum TestType;
			public LogProgressTypeEnum LogType;

			public string Text;

			public ConnectivityTestMessage(ConnectivityTestTypeEnum testType, LogProgressTypeEnum logType, string text )
			{
				this.TestType = testType;
				this.LogType = logType;
				this.Text = text;
			}
		}

		/// <summary>
		/// This list is the only channel from the worker thread to the UI. Every writer and the
		/// timer reader lock on the list itself, and the reader clears it after each drain.
		/// </summary>
		private ArrayList _testResults = new ArrayList();

		/// <summary>
		/// The worker running RunTest. StopTimers aborts it, so leaving the test page or disposing
		/// the form ends a test in progress.
		/// </summary>
		private Thread _thrUnitTest;

		private BeginWorkDelegate _beginDelegate;
		private FinishedWorkDelegate _endDelegate;

		/// <summary>
		/// This timer drains _testResults every 100 ms while a test runs. Afterwards it is replaced
		/// by a 3-second timer that advances the wizard once. StopTimers disposes whichever one is
		/// current.
		/// </summary>
		private System.Windows.Forms.Timer _wrkTimer;

		private PellaLor.Enterprise.Windows.Controls.XpProgressBar _progressBar;
		private PellaLor.Enterprise.Windows.Controls.HtmlLabel _lblDescription;
		private System.Windows.Forms.Panel _pnlButtons;
		private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnNext;
		private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnCancel;
		private System.Windows.Forms.Panel _pnlForm;
		private PellaLor.Enterprise.Windows.Controls.XPPanel _pnlWelcome;
		private PellaLor.Enterprise.Windows.Controls.XPPanel _pnlTest;
		private PellaLor.Enterprise.Windows.Controls.ReportPanelLinked _pnlTestFeedback;
		private PellaLor.Enterprise.Windows.Controls.ReportPanelLinked _pnlResultFeedback;
		private PellaLor.Enterprise.Windows.Controls.XPPanel _pnlResult;
		private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnFinish;
		private PellaLor.Enterprise.Windows.Controls.AquaButtonLinked _btnBack;
		private System.Windows.Forms.Label _lblWelcome;
		private PellaLor.Enterprise.Windows.Controls.PictureBox _picServer2Community;

		/// <summary>
		/// The wizard page: 0 is welcome, 1 is test and 2 is result. The Next and Back handlers
		/// clamp it to this range.
		/// </summary>
		private sbyte _currentPage;
		/// <summary>
		/// The code passed to Environment.Exit when the window closes through Cancel, Finish or
		/// application exit.
		/// </summary>
		private int _exitCode;
		/// <summary>
		/// This flag is set on the UI thread when a test starts and cleared by FinishedWork on the
		/// worker thread. The timer polls it to detect completion.
		/// </summary>
		private bool _isTestRunning;

		private System.ComponentModel.Container components;

		/// <summary>
		/// In _wrkTimer_Tick, TestBegin opens a new report item. TestEndSuccessfull and
		/// TestEndFailure set that item's status, and failures also add a result entry. Error adds
		/// error-styled text. Information, Success and TestEndWarning add normal text.
		/// </summary>
		private enum LogProgressTypeEnum
		{
			Information,
			Success,
			Error,
			TestBegin,
			TestEndSuccessfull,
			TestEndFailure,
			TestEndWarning
		}

		/// <summary>
		/// Selects which test a silent run performs. In window mode RunTest runs both tests
		/// regardless.
		/// </summary>
		public enum ConnectivityTestTypeEnum : byte
		{
			LicenseTest,
			BackendTest
		};

		#endregion

		
		#region Constructors
		
		private ConnectivityTestForm()
		{
		}

		/// <summary>
		/// Used by the window path, where the test type is ignored.
		/// </summary>
		internal ConnectivityTestForm(ExecutionModeEnum executionMode, ExecutionReasonEnum reason)
			: this(executionMode, reason, ConnectivityTestTypeEnum.BackendTest)
		{
		}

		/// <summary>
		/// Sets the resource path before anything loads texts or bitmaps. It then either builds the
		/// wizard or runs the test and terminates.
		/// </summary>
		internal ConnectivityTestForm(ExecutionModeEnum executionMode, ExecutionReasonEnum reason, ConnectivityTestTypeEnum testType)
		{
			TextResourceBase.ResourcePath = "PellaLor.Enterprise.ConnectivityTest.Resources.";

			this._executionMode = executionMode;
			this._reason = reason;
			if( _executionMode == ExecutionModeEnum.Windows )
			{
				// Closing the application by any route goes through the cancel handler, which
				// disposes the form and calls Environment.Exit.
				Application.ApplicationExit += new EventHandler(_btnCancel_Click);
				
				_beginDelegate = new BeginWorkDelegate(BeginWork);
				_endDelegate = new FinishedWorkDelegate(FinishedWork);

				// Must run before LanguageID is set, because the setter writes to the controls
				// created here.
				InitializeComponent();

				LanguageID = 2057;

				// Shows the welcome page. Passing 0 as the previous page means no test is started.
				ChangePage(0, 0);
			}
			else
			{
				// Bit 0x01 marks a licence failure and bit 0x02 a backend failure. Only one test
				// runs per call, so the exit code is 0, 1 or 2.
				int exitCode = 0;

				LanguageID = 2057;

				if( testType == ConnectivityTestTypeEnum.LicenseTest)
				{
					if(!RunLicenseTest() )
					{
						exitCode = 0x01;
					}
				}
				if( testType == ConnectivityTestTypeEnum.BackendTest)
				{
					if(!RunBackendTest() )
					{
						exitCode |= 0x02;
					}
				}
				Environment.ExitCode = exitCode;
				Environment.Exit(exitCode);
			}
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// The setter stores the ID and, in Windows mode, reloads all captions, button texts, the
		/// side panel and the background images in that language.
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

				if( _executionMode == ExecutionModeEnum.Windows )
				{
					_lblDescription.Text = TextResourceBase.GetText(_languageID, TEXT_SECTION, 17, TEXT[17]);
					// The four images are added in the same order as the $0 to $3 image references
					// in text 17. Each set of the property appends them again rather than
					// replacing them.
					_lblDescription.BitmapImages.Add( ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.help.png", new Point(0,0)) );
					_lblDescription.BitmapImages.Add( ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.mail.png", new Point(0,0)) );
					_lblDescription.BitmapImages.Add( ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.phone.png", new Point(0,0)) );
					_lblDescription.BitmapImages.Add( ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.mcp.gif", new Point(0,0)) );

					
					_lblWelcome.Text = String.Format(TextResourceBase.GetText(_languageID, TEXT_SECTION, 16, TEXT[16])," "," ");

					_pnlWelcome.BackgroundImage = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.background.png", new Point(0,0));
					_pnlTest.BackgroundImage = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.background.png", new Point(0,0));
					_pnlResult.BackgroundImage = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.background.png", new Point(0,0));

					_picServer2Community.Image = ResourceExtractor.LoadBitmap("PellaLor.Enterprise.ConnectivityTest.Resources.Server2Community.png");

					// The button texts come from the shared CommonText section rather than this
					// form's section.
					_btnNext.Text = TextResourceBase.GetText(LanguageID, CommonText.TEXT_SECTION, 6, CommonText.TEXT[6]);
					_btnBack.Text = TextResourceBase.GetText(LanguageID, CommonText.TEXT_SECTION, 5, CommonText.TEXT[5]);
					_btnCancel.Text = TextResourceBase.GetText(LanguageID, CommonText.TEXT_SECTION, 4, CommonText.TEXT[4]);
					_btnFinish.Text = TextResourceBase.GetText(LanguageID, CommonText.TEXT_SECTION, 7, CommonText.TEXT[7]);

					_pnlWelcome.CaptionText = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 21, TEXT[21] );
					_pnlTest.CaptionText = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 22, TEXT[22] );
					_pnlResult.CaptionText = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 23, TEXT[23] );
				}
			}
		}

		#endregion

		
		#region Methods
		/// <summary>
		/// StopTimers runs only on an explicit dispose. It stops the UI timer and aborts a running
		/// worker thread before the base class releases the window.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();

				StopTimers();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The timer is disabled and disposed, and the field is nulled so later calls skip it. The
		/// worker thread is aborted but its field is kept.
		/// </summary>
		private void StopTimers()
		{
			if(_wrkTimer!=null)
			{
				_wrkTimer.Stop();
				_wrkTimer.Enabled = false;
				_wrkTimer.Dispose();
				_wrkTimer = null;
			}

			if(_thrUnitTest!=null)
			{
				_thrUnitTest.Abort();
			}
		}

		/// <summary>
		/// Builds the three page panels stacked in _pnlForm. Only the welcome panel starts visible,
		/// and ChangePage switches between them. The button panel and the HTML side label sit
		/// beside the pages.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConnectivityTestForm));
			// 
			// _pnlTestFeedback
			// 
			this._pnlTestFeedback = new PellaLor.Enterprise.Windows.Controls.ReportPanelLinked();
			// 
			// _pnlResultFeedback
			// 
			this._pnlResultFeedback = new PellaLor.Enterprise.Windows.Controls.ReportPanelLinked();
			// 
			// _progressBar
			// 
			this._progressBar = new PellaLor.Enterprise.Windows.Controls.XpProgressBar();
			// 
			// _lblDescription
			// 
			this._lblDescription = new PellaLor.Enterprise.Windows.Controls.HtmlLabel();
			// 
			// _pnlButtons
			// 
			this._pnlButtons = new System.Windows.Forms.Panel();
			this._btnNext = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			this._btnCancel = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			this._btnFinish = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			this._btnBack = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
			// 
			// _pnlForm
			// 
			this._pnlForm = new System.Windows.Forms.Panel();
			this._pnlWelcome = new PellaLor.Enterprise.Windows.Controls.XPPanel();
			this._lblWelcome = new System.Windows.Forms.Label();
			this._pnlTest = new PellaLor.Enterprise.Windows.Controls.XPPanel();
			this._pnlResult = new PellaLor.Enterprise.Windows.Controls.XPPanel();
			// 
			// _picServer2Community
			// 
			this._picServer2Community = new PellaLor.Enterprise.Windows.Controls.PictureBox();
			this._pnlButtons.SuspendLayout();
			this._pnlForm.SuspendLayout();
			this._pnlWelcome.SuspendLayout();
			this._pnlTest.SuspendLayout();
			this.SuspendLayout();
			this._picServer2Community.BackColor = System.Drawing.Color.Transparent;
			this._picServer2Community.Location = new System.Drawing.Point(586, 8);
			this._picServer2Community.Name = "_picServer2Community";
			this._picServer2Community.Size = new System.Drawing.Size(200, 100);
			this._picServer2Community.TabIndex = 6;
			this._picServer2Community.TabStop = false;
			this._picServer2Community.Dock = DockStyle.Top;
			// 
			// _pnlTestFeedback
			// 
			this._pnlTestFeedback.AutoScroll = true;
			this._pnlTestFeedback.AutoScrollToBottom = true;
			this._pnlTestFeedback.BackColor = System.Drawing.Color.Transparent;
			this._pnlTestFeedback.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pnlTestFeedback.Location = new System.Drawing.Point(0, 53);
			this._pnlTestFeedback.Name = "_pnlTestFeedback";
			this._pnlTestFeedback.Size = new System.Drawing.Size(376, 272);
			this._pnlTestFeedback.TabIndex = 0;
			// 
			// _pnlResultFeedback
			// 
			this._pnlResultFeedback.AutoScroll = true;
			this._pnlResultFeedback.AutoScrollToBottom = true;
			this._pnlResultFeedback.BackColor = System.Drawing.Color.Transparent;
			this._pnlResultFeedback.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pnlResultFeedback.Location = new System.Drawing.Point(0, 53);
			this._pnlResultFeedback.Name = "_pnlResultFeedback";
			this._pnlResultFeedback.Size = new System.Drawing.Size(376, 272);
			this._pnlResultFeedback.TabIndex = 0;
			// 
			// _progressBar
			// 
			this._progressBar.ColorBackGround = System.Drawing.Color.White;
			this._progressBar.ColorBarBorder = System.Drawing.Color.FromArgb( 170, 240, 170 );
			this._progressBar.ColorBarCenter = System.Drawing.Color.FromArgb( 10, 150, 10 );
			this._progressBar.ColorText = System.Drawing.Color.Black;
			this._progressBar.Dock = System.Windows.Forms.DockStyle.Top;
			this._progressBar.Location = new System.Drawing.Point(0, 24);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Position = 50;
			this._progressBar.PositionMax = 100;
			this._progressBar.PositionMin = 0;
			this._progressBar.Size = new System.Drawing.Size(376, 29);
			this._progressBar.SleepPeriod = 500;
			this._progressBar.TabIndex = 0;
			this._progressBar.Text = "50 %";
			// 
			// _lblDescription
			// 
			this._lblDescription.Dock = System.Windows.Forms.DockStyle.Right;
			this._lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblDescription.ForeColor = System.Drawing.Color.Black;
			this._lblDescription.Location = new System.Drawing.Point(376, 0);
			this._lblDescription.Name = "_lblDescription";
			this._lblDescription.PaddingX = 5;
			this._lblDescription.PaddingY = 5;
			this._lblDescription.Size = new System.Drawing.Size(216, 373);
			this._lblDescription.TabIndex = 2;
			this._lblDescription.TabStop = false;
			this._lblDescription.LinkClicked += new PellaLor.Enterprise.Windows.Controls.HtmlLabel.HtmlLabelLinkClickedEventHandler(_lblDescription_LinkClicked);
			// 
			// _pnlButtons
			// 
			this._pnlButtons.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this._btnNext,
																					  this._btnCancel,
																					  this._btnFinish,
																					  this._btnBack});
			this._pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._pnlButtons.DockPadding.Top = 5;
			this._pnlButtons.Location = new System.Drawing.Point(0, 325);
			this._pnlButtons.Name = "_pnlButtons";
			this._pnlButtons.Size = new System.Drawing.Size(376, 48);
			this._pnlButtons.TabIndex = 0;
			// 
			// _btnNext
			// 
			this._btnNext.Location = new System.Drawing.Point(184, 8);
			this._btnNext.Name = "_btnNext";
			this._btnNext.Pulse = true;
			this._btnNext.ResourcePath = "PellaLor.Enterprise.ConnectivityTest.Resources.";
			this._btnNext.Size = new System.Drawing.Size(72, 30);
			this._btnNext.SizeToLabel = false;
			this._btnNext.TabIndex = 0;
			this._btnNext.Text = "Next";
			this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Location = new System.Drawing.Point(8, 8);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.ResourcePath = "PellaLor.Enterprise.ConnectivityTest.Resources.";
			this._btnCancel.Size = new System.Drawing.Size(72, 30);
			this._btnCancel.SizeToLabel = false;
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _btnFinish
			// 
			this._btnFinish.Enabled = false;
			this._btnFinish.Location = new System.Drawing.Point(272, 8);
			this._btnFinish.Name = "_btnFinish";
			this._btnFinish.ResourcePath = "PellaLor.Enterprise.ConnectivityTest.Resources.";
			this._btnFinish.Size = new System.Drawing.Size(72, 30);
			this._btnFinish.SizeToLabel = false;
			this._btnFinish.TabIndex = 1;
			this._btnFinish.Text = "Finish";
			this._btnFinish.Click += new System.EventHandler(this._btnFinish_Click);
			// 
			// _btnBack
			// 
			this._btnBack.Location = new System.Drawing.Point(96, 8);
			this._btnBack.Name = "_btnBack";
			this._btnBack.ResourcePath = "PellaLor.Enterprise.ConnectivityTest.Resources.";
			this._btnBack.Size = new System.Drawing.Size(72, 30);
			this._btnBack.SizeToLabel = false;
			this._btnBack.TabIndex = 3;
			this._btnBack.Text = "Back";
			this._btnBack.Click += new System.EventHandler(this._btnBack_Click);
			// 
			// _pnlForm
			// 
			this._pnlForm.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this._pnlWelcome,
																				   this._pnlTest,
																				   this._pnlResult});
			this._pnlForm.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pnlForm.Location = new System.Drawing.Point(0, 0);
			this._pnlForm.Name = "_pnlForm";
			this._pnlForm.Size = new System.Drawing.Size(376, 325);
			this._pnlForm.TabIndex = 3;
			// 
			// _pnlWelcome
			// 
			this._pnlWelcome.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this._pnlWelcome.BackgroundGradiant = true;
			this._pnlWelcome.BackgroundImage = null;
			this._pnlWelcome.Border = true;
			this._pnlWelcome.BorderColor = System.Drawing.SystemColors.ActiveCaption;
			this._pnlWelcome.BorderWidth = 1;
			this._pnlWelcome.Caption = true;
			this._pnlWelcome.CaptionBeginColor = System.Drawing.Color.FromArgb( 255, 225, 155 );
			this._pnlWelcome.CaptionEndColor = System.Drawing.Color.FromArgb( 255, 165, 78 );
			this._pnlWelcome.CaptionHeight = 24;
			this._pnlWelcome.CaptionText = "Connectivity Test";
			this._pnlWelcome.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			this._pnlWelcome.CaptionTextColor = System.Drawing.Color.FromArgb( 0, 0, 0 );
			this._pnlWelcome.CaptionGradientDirection = LinearGradientMode.Vertical;

			this._pnlWelcome.Controls.AddRange(new Control[] { _lblWelcome, _picServer2Community });
			this._pnlWelcome.DockPadding.Left = 10;
			this._pnlWelcome.DockPadding.Right = 10;
			this._pnlWelcome.Font = new System.Drawing.Font("Arial", 14F);
			this._pnlWelcome.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal;
			this._pnlWelcome.GradientEnd = System.Drawing.Color.FromArgb(( (byte) ( 163 ) ), ( (byte) ( 178 ) ), ( (byte) ( 216 ) ));
			this._pnlWelcome.GradientStart = System.Drawing.Color.FromArgb(( (byte) ( 216 ) ), ( (byte) ( 228 ) ), ( (byte) ( 248 ) ));
			this._pnlWelcome.IconVisible = false;
			this._pnlWelcome.Location = new System.Drawing.Point(0, 0);
			this._pnlWelcome.Name = "_pnlWelcome";
			this._pnlWelcome.PanelIcon = null;
			this._pnlWelcome.Size = new System.Drawing.Size(376, 325);
			this._pnlWelcome.Style = XPPanel.BorderStyleEnum.Single;
			this._pnlWelcome.TabIndex = 0;
			this._pnlWelcome.TextAntialias = true;
			// 
			// _lblWelcome
			// 
			this._lblWelcome.BackColor = System.Drawing.Color.Transparent;
			this._lblWelcome.Dock = System.Windows.Forms.DockStyle.Fill;
			this._lblWelcome.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblWelcome.ForeColor = System.Drawing.Color.Black;
			this._lblWelcome.Location = new System.Drawing.Point(10, 25);
			this._lblWelcome.Name = "_lblWelcome";
			this._lblWelcome.Size = new System.Drawing.Size(356, 275);
			this._lblWelcome.TabIndex = 1;
			// 
			// _pnlTest
			// 
			this._pnlTest.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this._pnlTest.BackgroundGradiant = true;
			this._pnlTest.BackgroundImage = null;
			this._pnlTest.Border = true;
			this._pnlTest.BorderColor = System.Drawing.SystemColors.ActiveCaption;
			this._pnlTest.BorderWidth = 1;
			this._pnlTest.Caption = true;
			this._pnlTest.CaptionBeginColor = System.Drawing.Color.FromArgb( 255, 225, 155 );
			this._pnlTest.CaptionEndColor = System.Drawing.Color.FromArgb( 255, 165, 78 );
			this._pnlTest.CaptionHeight = 24;
			this._pnlTest.CaptionText = "Testing....";
			this._pnlTest.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			this._pnlTest.CaptionTextColor =System.Drawing.Color.FromArgb( 0, 0, 0 );
			this._pnlTest.CaptionGradientDirection = LinearGradientMode.Vertical;

			this._pnlTest.Controls.Add( this._pnlTestFeedback );
			this._pnlTest.Controls.Add( this._progressBar );
			this._pnlTest.Font = new System.Drawing.Font("Arial", 14F);
			this._pnlTest.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal;
			this._pnlTest.GradientEnd = System.Drawing.Color.FromArgb(( (byte) ( 163 ) ), ( (byte) ( 178 ) ), ( (byte) ( 216 ) ));
			this._pnlTest.GradientStart = System.Drawing.Color.FromArgb(( (byte) ( 216 ) ), ( (byte) ( 228 ) ), ( (byte) ( 248 ) ));
			this._pnlTest.IconVisible = false;
			this._pnlTest.Location = new System.Drawing.Point(0, 0);
			this._pnlTest.Name = "_pnlTest";
			this._pnlTest.PanelIcon = null;
			this._pnlTest.Size = new System.Drawing.Size(376, 325);
			this._pnlTest.Style = XPPanel.BorderStyleEnum.Single;
			this._pnlTest.TabIndex = 0;
			this._pnlTest.TextAntialias = true;
			this._pnlTest.Visible = false;
			// 
			// _pnlResult
			// 
			this._pnlResult.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this._pnlResult.BackgroundGradiant = true;
			this._pnlResult.BackgroundImage = null;
			this._pnlResult.Border = true;
			this._pnlResult.BorderColor = System.Drawing.SystemColors.ActiveCaption;
			this._pnlResult.BorderWidth = 1;
			this._pnlResult.Caption = true;
			this._pnlResult.CaptionBeginColor = System.Drawing.Color.FromArgb( 255, 225, 155 );
			this._pnlResult.CaptionEndColor = System.Drawing.Color.FromArgb( 255, 165, 78 );
			this._pnlResult.CaptionHeight = 24;
			this._pnlResult.CaptionText = "Test result";
			this._pnlResult.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			this._pnlResult.CaptionTextColor = System.Drawing.Color.FromArgb( 0, 0, 0 );
			this._pnlResult.CaptionGradientDirection = LinearGradientMode.Vertical;
			this._pnlResult.Font = new System.Drawing.Font("Arial", 14F);
			this._pnlResult.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal;
			this._pnlResult.GradientEnd = System.Drawing.Color.FromArgb(( (byte) ( 163 ) ), ( (byte) ( 178 ) ), ( (byte) ( 216 ) ));
			this._pnlResult.GradientStart = System.Drawing.Color.FromArgb(( (byte) ( 216 ) ), ( (byte) ( 228 ) ), ( (byte) ( 248 ) ));
			this._pnlResult.IconVisible = false;
			this._pnlResult.Location = new System.Drawing.Point(0, 0);
			this._pnlResult.Name = "_pnlResult";
			this._pnlResult.PanelIcon = null;
			this._pnlResult.Size = new System.Drawing.Size(376, 325);
			this._pnlResult.Style = XPPanel.BorderStyleEnum.Single;
			this._pnlResult.TabIndex = 0;
			this._pnlResult.TextAntialias = true;
			this._pnlResult.Visible = false;
			this._pnlResult.Controls.Add( this._pnlResultFeedback );
			// 
			// ConnectivityTestForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 373);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._pnlForm,
																		  this._pnlButtons,
																		  this._lblDescription});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ConnectivityTestForm";
			this.Text = "PellaLor Enterprise Module :: Connectivity Test";
			this._pnlButtons.ResumeLayout(false);
			this._pnlForm.ResumeLayout(false);
			this._pnlWelcome.ResumeLayout(false);
			this._pnlTest.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Event handling
		/// <summary>
		/// The ids "support" and "help" match the anchor ids in text 17.
		/// </summary>
		private void _lblDescription_LinkClicked(object sender, PellaLor.Enterprise.Windows.Controls.HtmlLabel.LinkClickedEventArgs e)
		{
			if( e.Id == "support" )
			{
				OpenUrl("http://www.vendor.example/Support_Default.asp");
			}
			else if( e.Id == "help" )
			{
				// The help address carries the entry assembly's informational version with its
				// dots removed, the current language ID and a help id. This throws if the entry
				// assembly lacks that attribute.
				OpenUrl("http://www.vendor.example/enterprise/permlink.aspx?lid=9001&version=" + ((AssemblyInformationalVersionAttribute)Assembly.GetEntryAssembly().GetCustomAttributes (typeof(AssemblyInformationalVersionAttribute), false) [0]).InformationalVersion.Replace(".","") + "&langid=" + _languageID.ToString() + "&helpid=2006");
			}
		}

		/// <summary>
		/// Stopping timers first makes this handler also serve as the tick handler of the 3-second
		/// auto-advance timer, which is disposed here so it fires only once.
		/// </summary>
		private void _btnNext_Click(object sender, System.EventArgs e)
		{
			StopTimers();

			sbyte prevPage = _currentPage;
			// Moving past the result page keeps the wizard on page 2.
			if((++_currentPage)==3)
			{
				_currentPage = 2;
			}
			
			sbyte thisPage = _currentPage;
			ChangePage(prevPage, thisPage);
		}

		private void _btnBack_Click(object sender, System.EventArgs e)
		{
			StopTimers();

			sbyte prevPage = _currentPage;
			// Moving back from the welcome page keeps the wizard on page 0.
			if( (--_currentPage)==-1)
			{
				_currentPage = 0;
			}
			
			sbyte thisPage = _currentPage;
			ChangePage(prevPage, thisPage);
		}

		/// <summary>
		/// Hides all pages, then shows the target one and sets the buttons. Page 1 starts a new
		/// test only when reached going forward. Coming back from the result page just shows the
		/// earlier log.
		/// </summary>
		private void ChangePage(sbyte fromPage, sbyte toPage)
		{
			_pnlForm.SuspendLayout();

			_pnlWelcome.Visible = _pnlTest.Visible = _pnlResult.Visible = false;

			bool shouldStartTest = false;
			switch(toPage)
			{
				case 0:
					_pnlWelcome.Visible = true;
					break;
				case 1:
					// For example, going from 0 to 1 starts the test, while going from 2 to 1 does
					// not.
					shouldStartTest = fromPage<toPage;
					break;
				case 2:
					_pnlResult.Visible = true;
					break;
			}

			_btnFinish.Enabled = toPage==2;
			_btnNext.Enabled = toPage!=2;
			_btnBack.Enabled = toPage!=0;
		
			// Lets the hidden and shown panels repaint before a test starts, since the test page
			// is made visible only below.
			Application.DoEvents();

			if( toPage==1 )
			{
				if(shouldStartTest)
				{
					// The flag is raised before the worker starts, so the first timer tick cannot
					// see an idle state and finish early.
					_isTestRunning = true;

					// Next stays disabled until the timer sees the test end. Back remains usable
					// and, through StopTimers, aborts the run.
					_btnNext.Enabled = false;
					_btnBack.Focus();

					// Both panels are cleared, so the result page holds only this run's failures
					// or the success summary.
					_pnlTestFeedback.Clear();
					_pnlResultFeedback.Clear();
					_pnlTest.Visible = true;
					_progressBar.Position = 0;

					_wrkTimer = new System.Windows.Forms.Timer();
					_wrkTimer.Interval = 100;
					_wrkTimer.Tick += new System.EventHandler(this._wrkTimer_Tick);
					_wrkTimer.Enabled = true;
					_wrkTimer.Start();

					_thrUnitTest = new Thread(new ThreadStart(RunTest));
					// The worker runs with the UI thread's culture, so the text lookups in the
					// test methods use the same language.
					_thrUnitTest.CurrentCulture = Thread.CurrentThread.CurrentCulture;
					_thrUnitTest.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
	
					_thrUnitTest.Start();
				}
				else
				{
					_pnlTest.Visible = true;
				}
			}

			_pnlForm.ResumeLayout();
		}

		/// <summary>
		/// Runs on the worker thread. It does the licence test and then the backend test, moving
		/// the progress bar across ranges weighted by expected step counts. It clears the running
		/// flag at the end through _endDelegate.
		/// </summary>
		private void RunTest()
		{
			_testResults.Clear();

			_beginDelegate.Invoke();

			int nextPos = 0;
			
			// The licence test counts as 2 steps and the backend test as BackEndTest_Count steps.
			// For example, a host resolving to 2 addresses gives a backend count of 4 and a
			// maximum of 6.
			int max = 2 + BackEndTest_Count;

			{
				int start = nextPos;
				int end = nextPos + 2;
				PerformProgressStep(start, end, max);
				RunLicenseTest();
			
				nextPos = end;
				PerformProgressStep(nextPos, max);
			}
			
			{
				int start = nextPos;
				// This reads BackEndTest_Count again, which repeats the DNS lookup. The value can
				// therefore differ from the one used for max.
				int end = nextPos += BackEndTest_Count;
				PerformProgressStep(start, end, max);
				RunBackendTest();
				
				nextPos = end;
				PerformProgressStep(nextPos, max);
			}


			// Pins the bar to 100 percent whatever the earlier integer rounding produced.
			PerformProgressStep(max, max);		
	
			_endDelegate.Invoke(true);
		}

		private delegate void ProgressRangeDelegate(int fromPos, int toPos, int max);
		/// <summary>
		/// When called from the worker, this marshals itself onto the UI thread through Invoke and
		/// waits. On the UI thread it animates the bar between two percentages.
		/// </summary>
		private void PerformProgressStep(int fromPos, int toPos, int max)
		{
			if(InvokeRequired)
			{
				Invoke(new ProgressRangeDelegate(PerformProgressStep), new object[] {fromPos, toPos, max});
				return;
			}
			// Positions are scaled to percent with integer division. With max 6, the range 2 to 6
			// becomes 33 to 100.
			_progressBar.StartProgress(fromPos * 100 / max, toPos * 100 / max);
			_progressBar.Refresh();
			Application.DoEvents();
		}

		private delegate void ProgressPosDelegate(int pos, int max);
		/// <summary>
		/// Stops any animation and sets a fixed percentage, again through Invoke when called from
		/// the worker.
		/// </summary>
		private void PerformProgressStep(int pos, int max)
		{
			if(InvokeRequired)
			{
				Invoke(new ProgressPosDelegate(PerformProgressStep), new object[] {pos, max});
				return;
			}
			_progressBar.StopProgress();
			_progressBar.Position = pos * 100 / max;
			_progressBar.Refresh();
			Application.DoEvents();
		}

		internal delegate void BeginWorkDelegate();
		private void BeginWork()
		{
		}


		/// <summary>
		/// Invoked directly on the worker thread, not marshalled, so it only clears the flag the UI
		/// timer polls.
		/// </summary>
		internal delegate void FinishedWorkDelegate(bool retval);
		private void FinishedWork(bool retval)
		{
			_isTestRunning = false;
		}
		#endregion

		/// <summary>
		/// Drains every queued message into the test report panel, then clears the queue. Once the
		/// test has stopped, it adds the success summary if no failure was reported and arms a
		/// one-shot auto-advance.
		/// </summary>
		private void _wrkTimer_Tick(object sender, System.EventArgs e)
		{
			ReportPanelItem currentItem = null;

			lock(_testResults)
			{
				foreach(ConnectivityTestMessage message in _testResults)
				{
					// Messages of a test whose TestBegin arrived in an earlier tick attach to the
					// panel's last item. Layout is suspended while lines are added.
					if( currentItem==null && _pnlTestFeedback.Count!=0)
					{
						currentItem = _pnlTestFeedback.GetItem(_pnlTestFeedback.Count-1);
						currentItem.SuspendLayout();
					}

					if( message.LogType == LogProgressTypeEnum.TestBegin)
					{
						//clear old currentItem
						if(currentItem!=null)
						{
							currentItem.ResumeLayout();
						}

						//create new currentItem
						_pnlTestFeedback.AddItem( ReportPanelItem.ItemStatus.Working, message.Text);
						// Setting this to null makes the next message pick up the item just added,
						// since it is now the panel's last item.
						currentItem = null;
					}
					else if( message.LogType == LogProgressTypeEnum.TestEndSuccessfull)
					{
						currentItem.Status = ReportPanelItem.ItemStatus.Success;
					}
					else if( message.LogType == LogProgressTypeEnum.TestEndFailure)
					{
						currentItem.Status = ReportPanelItem.ItemStatus.Failure;

						// A licence failure adds a result entry with explanation text 14 split
						// into lines, plus a link whose id is TCP_BLOCKED. Any other failure uses
						// text 15 and UDP_BLOCKED.
						if(message.TestType == ConnectivityTestTypeEnum.LicenseTest)
						{
							ReportPanelItem resultCurrentItem = _pnlResultFeedback.AddItem( ReportPanelItem.ItemStatus.Failure, message.Text);
							foreach(string item in  CommonFunc.Split(String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 14, TEXT[14]), "203.0.113.10"), "\n"))
							{
								resultCurrentItem.AddText( item);
							}

							resultCurrentItem.AddText( "");
							resultCurrentItem.AddLink(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 18, TEXT[18]), "TCP_BLOCKED", new System.EventHandler(this.ReportLink_Click));
						}
						else
						{
							ReportPanelItem resultCurrentItem = _pnlResultFeedback.AddItem( ReportPanelItem.ItemStatus.Failure, message.Text);
							foreach(string item in  CommonFunc.Split(String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 15, TEXT[15]), "203.0.113.20"), Environment.NewLine))
							{
								resultCurrentItem.AddText( item);
							}

							resultCurrentItem.AddText( "");
							resultCurrentItem.AddLink(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 18, TEXT[18]), "UDP_BLOCKED", new System.EventHandler(this.ReportLink_Click));
						}
					}
					else
					{
						ReportPanelItem.ItemTextStatus status = ReportPanelItem.ItemTextStatus.Normal;
						if( message.LogType == LogProgressTypeEnum.Error)
						{
							status = ReportPanelItem.ItemTextStatus.Error;
						}

						currentItem.AddText( status, message.Text);
					}
				}
				if(currentItem!=null)
				{
					currentItem.ResumeLayout();
				}

				this._testResults.Clear();
			}

			// The worker has finished. Any messages it queued before clearing the flag were
			// already drained above in this same tick.
			if( !this._isTestRunning )
			{
				_wrkTimer.Stop();
				_wrkTimer.Enabled = false;
				_wrkTimer.Dispose();
				_wrkTimer = null;

				_btnNext.Enabled = true;
				_btnNext.Focus();

				// An empty result panel means no test reported TestEndFailure, so the success
				// summary is added.
				if( _pnlResultFeedback.Count==0)
				{
					ReportPanelItem resultCurrentItem = _pnlResultFeedback.AddItem( ReportPanelItem.ItemStatus.Success, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 19, TEXT[19]));
					resultCurrentItem.AddText(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 20, TEXT[20]));
				}

				// After 3 seconds this timer calls the Next handler, which disposes the timer and
				// moves to the result page.
				_wrkTimer = new System.Windows.Forms.Timer();
				_wrkTimer.Interval = 3000;
				_wrkTimer.Tick += new System.EventHandler(this._btnNext_Click);
				_wrkTimer.Enabled = true;
				_wrkTimer.Start();

			}

		}

		/// <summary>
		/// Finish takes the same path as Cancel, so the form is disposed and the process exits.
		/// </summary>
		private void _btnFinish_Click(object sender, System.EventArgs e)
		{
			_btnCancel_Click(null, EventArgs.Empty);
		}

		/// <summary>
		/// Called from the buttons and from Application.ApplicationExit. It disposes the form and
		/// ends the process with _exitCode.
		/// </summary>
		private void _btnCancel_Click(object sender, System.EventArgs e)
		{
			Dispose();
			Environment.ExitCode = _exitCode;
			Environment.Exit(Environment.ExitCode);
		}
		#region Internal test methods


		/// <summary>
		/// Tries the licence service twice, first directly and then through the "sfproxy:" relay
		/// scheme. It passes if either attempt returns a result. Progress goes into _testResults,
		/// ending with exactly one TestEndSuccessfull or TestEndFailure.
		/// </summary>
		private bool RunLicenseTest()
		{
			bool license1 = true;
			bool license2 = true;

			lock(_testResults)
			{
				_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.TestBegin, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 24, TEXT[24])));
			}

			// A ProxyConnect value under the installation registry key overrides this relay
			// address. The key is opened writable but only read.
			string proxyConnect = "http://licensing.vendor.example/enterprise/connect/proxy.aspx";
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\PellaLor\\Installation", true);
			if (key != null) 
			{
				proxyConnect = Convert.ToString(key.GetValue("ProxyConnect", proxyConnect));
				key.Close();
				key = null;
			}

			try
			{
				// WebRequest.RegisterPrefix does not replace an existing registration. On a
				// repeated run, the relay address from the first registration stays in effect.
				System.Net.WebRequest.RegisterPrefix ("sfproxy:", new PellaLor.Enterprise.Web.SOAP.SOAPRelayProxyCreator(proxyConnect));

				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Information, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0])));
				}
				PellaLorEnterpriseConnection licenseService = new PellaLorEnterpriseConnection();

				try
				{
					licenseService.Url = LicenseServerUrl;
					Console.WriteLine(licenseService.Url);

					Logon_Result testResult = licenseService.LoginTest2("test", 12344);
					// A null logon result counts as a failed connection, just like an exception,
					// which the outer catch reports with its message.
					if(testResult!=null)
					{
						lock(_testResults)
						{
							_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Success, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1])));
						}
						license1 = true;
					}
					else
					{
						lock(_testResults)
						{
							_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Error, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2])));
						}
						license1 = false;
					}
				}
				finally
				{
					if(licenseService!=null)
					{
						licenseService.Dispose();
					}
				}
			}
			catch(Exception exceptionE1)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Error, exceptionE1.Message));
				}
				license1 = false;
			}


			//Try with proxy
			try
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Information, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3])));
				}
				PellaLorEnterpriseConnection licenseService = new PellaLorEnterpriseConnection();
				try
				{
					// This address uses the "sfproxy:" scheme registered above, so the request
					// goes through the relay creator rather than directly.
					licenseService.Url = "sfproxy://licensing.vendor.example/Enterprise/Connect/Licencing.asmx";
					
					Logon_Result testResult = licenseService.LoginTest2("test", 12344);
					if(testResult!=null)
					{
						lock(_testResults)
						{
							_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Success, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1])));
						}
						license2 = true;
					}
					else
					{
						lock(_testResults)
						{
							_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Error, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2])));
						}
						license2 = false;
					}
				}
				finally
				{
					if(licenseService!=null)
					{
						licenseService.Dispose();
					}
				}
			}
			catch(Exception exceptionE2)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.Error, exceptionE2.Message));
				}
				license2 = false;
			}

			// Either route is enough. Both attempts failing is the only licence failure.
			if(license1 || license2)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.TestEndSuccessfull, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4])));
				}
				return true;
			}
			else
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.LicenseTest, LogProgressTypeEnum.TestEndFailure, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 5, TEXT[5])));
				}
			}
			return false;
		}

		/// <summary>
		/// The backend test's weight in the progress calculation: 2 plus one per resolved address,
		/// or 3 when the lookup throws. Each read performs a DNS lookup.
		/// </summary>
		private int BackEndTest_Count
		{
			get
			{
				int count = 2;
				try
				{
					count += Dns.GetHostByName(BackendServer).AddressList.Length;
				}
				catch
				{
					count += 1;
				}
				return count;
			}
		}

		/// <summary>
		/// Resolves BackendServer and runs the UDP check against every address. It succeeds if at
		/// least one address passes, so an empty address list fails. A lookup exception is logged
		/// with its stack trace.
		/// </summary>
		private bool RunBackendTest()
		{
			bool retval = true;

			try
			{
				bool retvalOne = false;
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.TestBegin, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 6, TEXT[6])));
				}

				IPAddress[] backendAdresses = Dns.GetHostByName(BackendServer).AddressList;
			
				// All addresses are tried even after one succeeds, so each gets its own log line.
				foreach(IPAddress address in backendAdresses)
				{
					if( BackEndTest_TestUDP( address.ToString() ))
					{
						retvalOne = true;
					}
				}

				if(!retvalOne)
				{
					retval = false;
				}
			}
			catch(Exception exceptionBackendTest1)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Error, "Exception thrown: "+exceptionBackendTest1.Message + Environment.NewLine + exceptionBackendTest1.StackTrace));
				}
				retval = false;
			}

			if(retval)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.TestEndSuccessfull, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 7, TEXT[7])));
				}
			}
			else
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.TestEndFailure, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 8, TEXT[8])));
				}
			}

			return retval;
		}

		#region BackEndTest_TestUDP

		/// <summary>
		/// Writes the embedded test executable to a uniquely named file in TEMP and runs it against
		/// the given address. Exit code 0 counts as success. The file is deleted afterwards even on
		/// failure.
		/// </summary>
		private bool BackEndTest_TestUDP(string hostname)
		{
			bool retval = false;

			string path = null;
			try
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Information, String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 9, TEXT[9]), hostname)));
				}

				byte[] data = null;
				//Extract resource
				ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.ConnectivityTest.Resources.BackendTestSEM.exe", out data);
				// A missing resource leaves data null. The step is logged with text 13 and returns
				// false.
				if(data!=null)
				{
					// The GUID in the file name keeps concurrent or leftover copies from
					// colliding.
					path = Environment.GetEnvironmentVariable("TEMP")+"\\backendtestsem"+Guid.NewGuid().ToString("D")+".exe";
					if(File.Exists(path))
					{
						File.Delete(path);
					}
					using(FileStream fs = new FileStream(path,FileMode.Create,FileAccess.Write))
					{
						fs.Write(data,0,data.Length);
						fs.Flush();
						fs.Close();
					}

					int exitCode = -1000;
					// The tool's arguments are "sfp", the address and "3". RunFile returning false
					// means the process could not be started or its exit code was not read.
					if( RunFile(path, new string[]{"sfp", hostname, "3"}, true, out exitCode ) )
					{
						if(exitCode !=0 )
						{
							lock(_testResults)
							{
								_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Error, String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 10, TEXT[10]), hostname)));
							}
							retval = false;
						}
						else
						{
							lock(_testResults)
							{
								_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Success, String.Format(TextResourceBase.GetText(LanguageID, TEXT_SECTION, 11, TEXT[11]), hostname)));
							}
							retval = true;
						}
					}
					else
					{
						lock(_testResults)
						{
							_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Error, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TEXT[12])));
						}
						retval = false;
					}

				}
				else
				{
					lock(_testResults)
					{
						_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Error, TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TEXT[13])));
					}
				}
			}
			catch(Exception exceptionBackendTEst_TestUDP)
			{
				lock(_testResults)
				{
					_testResults.Add(new ConnectivityTestMessage(ConnectivityTestTypeEnum.BackendTest, LogProgressTypeEnum.Error, "Exception thrown: "+exceptionBackendTEst_TestUDP.Message + Environment.NewLine + exceptionBackendTEst_TestUDP.StackTrace));
				}
				retval = false;
			}
			finally
			{
				// Deletion errors are ignored, so a locked leftover file never changes the test
				// result.
				if(path!=null)
				{
					try
					{
						if(File.Exists(path))
						{
							File.Delete(path);
						}
					}
					catch{}
				}
			}

			return retval;
		}
		#endregion

		#region RunFile
		/// <summary>
		/// Starts the file without a window or shell and, when waiting, polls for exit. It returns
		/// true only if the process started and its exit code was read. Otherwise it returns false
		/// and exitCode stays -1000.
		/// </summary>
		private static bool RunFile(string path, string[] args, bool waitForExit, out int exitCode)
		{
			bool retval = false;
			exitCode = -1000;

			try
			{
				Process process = new Process();

				// The path is passed as it is: Process quotes a path with spaces itself (quotes of its own make it no
				// file under Mono).
				process.StartInfo.FileName = path;

				string argString = "";
				foreach(string arg in args)
				{
					if( arg.IndexOf('"')!=-1 )
					{
						argString += String.Format("{0}{1}", argString.Length==0?"":" ", arg);
					}
					else
					{
						argString += String.Format("{0}\"{1}\"", argString.Length==0?"":" ", arg);
					}
				}
                process.StartInfo.Arguments = argString;
				
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.ErrorDialog = false;

				process.Start();

				if( waitForExit)
				{
					// Polls every 2 seconds rather than blocking, so a run takes at least 2
					// seconds per address.
					do
					{
						Thread.Sleep(2000);
					}
					while(!process.HasExited);
				}
			
				exitCode = process.ExitCode;	

				retval = true;
			}
			catch(Exception)
			{
				retval = false;
			}
			
			return retval;
		}
		#endregion

		#endregion

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			_pnlResult.Width = _pnlResult.Width;
		}

		/// <summary>
		/// Expects the sender to be the link id string given to AddLink in _wrkTimer_Tick, and
		/// opens the matching help page with a different help id.
		/// </summary>
		private void ReportLink_Click(object sender, System.EventArgs e)
		{
			string resultType = sender as string;
			if(resultType=="UDP_BLOCKED")
			{
				OpenUrl("http://www.vendor.example/enterprise/permlink.aspx?lid=9001&version=" + ((AssemblyInformationalVersionAttribute)Assembly.GetEntryAssembly().GetCustomAttributes (typeof(AssemblyInformationalVersionAttribute), false) [0]).InformationalVersion.Replace(".","") + "&langid=" + _languageID.ToString() + "&helpid=2004");
			}
			else if(resultType=="TCP_BLOCKED")
			{
				OpenUrl("http://www.vendor.example/enterprise/permlink.aspx?lid=9001&version=" + ((AssemblyInformationalVersionAttribute)Assembly.GetEntryAssembly().GetCustomAttributes (typeof(AssemblyInformationalVersionAttribute), false) [0]).InformationalVersion.Replace(".","") + "&langid=" + _languageID.ToString() + "&helpid=2003");
			}
		}
		#region OpenUrl

		/// <summary>
		/// Hands the URL to Process.Start, which opens it through the shell's default handler.
		/// </summary>
		private static void OpenUrl(string url)
		{
			Process.Start(url);
		}
		#endregion

		 #region Enums

		/// <summary>
		/// Windows shows the wizard. Console runs one test and exits without building controls.
		/// </summary>
		internal enum ExecutionModeEnum : byte
		{
			Windows,
			Console
		}

		/// <summary>
		/// Parsed from /reason in Main and stored on the form.
		/// </summary>
		internal enum ExecutionReasonEnum : byte
		{
			None,
			ConnectivityTestFailed
		}
	 #endregion
	}
}
