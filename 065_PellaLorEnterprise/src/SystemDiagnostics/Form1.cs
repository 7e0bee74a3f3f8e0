/*
 * Runs a three-page diagnostic wizard: the user picks test groups on page 1, watches them run on
 * page 2, and reads the errors with repair links on page 3. Next on page 1 checks the selection
 * and moves to page 2. There it starts a worker thread (DoUnitTest) that runs the chosen
 * UnitTest.Current groups, plus a 100 ms timer on the UI thread. UnitTest.OnLogProgress events are
 * queued in the synchronized _unitTestMessages list, and the timer replays that queue into
 * _pnlWork. When FinishedWork clears _isTestRunning, the timer presses Next. ParseTestResult then
 * turns error codes into text and "[TEXT=..][VALUE=..]" links, and ReportLink_Click handles them
 * by repairing, running a helper program or opening the mail form. Cancel, Finish and application
 * exit all end the process through _btnCancel_Click.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Windows.Controls;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Windows.Controls.BalloonTip;
using Timer = System.Windows.Forms.Timer;

namespace PellaLor.Enterprise.SystemDiagnostics {
    using Environment = System.Environment;

    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : Form {

        /// <summary>
        /// BeginWorkDelegate and FinishedWorkDelegate are called directly on the worker thread at
        /// the start and end of DoUnitTest, so their targets must not touch controls; FinishedWork
        /// only sets a flag.
        /// </summary>
        public delegate void BeginWorkDelegate();
        public delegate void FinishedWorkDelegate(bool retval);
        /// <summary>
        /// Both progress delegates let the two PerformProgressStep overloads re-invoke themselves
        /// on the UI thread through Control.Invoke when called from the worker thread.
        /// </summary>
        private delegate void ProgressRangeDelegate(int fromPos,int toPos,int max);
        private delegate void ProgressPosDelegate(int pos,int max);

        private Label lblPanel1Header1;

        /// <summary>
        /// Set from outside through IsPriviliged. When true, BeginStartUp starts the run
        /// automatically, and _btnNext_Click skips the prompt to relaunch for test 2.
        /// </summary>
        private bool _isPriviliged = false;
        private AquaButtonLinked _btnFinish;
        private AquaButtonLinked _btnNext;
        private AquaButtonLinked _btnBack;
        private AquaButtonLinked _btnCancel;
        private GroupBox _grpBox1;
        private GroupBox _grpBox3;
        private GroupBox _grpBox4;
        private CheckBox _chkTest1;
        private CheckBox _chkTest2;
        private CheckBox _chkTest3;
        private CheckBox _chkTest4;
        private CheckBox _chkTest6;

        private CheckBox _chkTest7;
        private XpProgressBar _progressBar;
        private ReportPanelLinked _pnlWork;
        private Label lblPanel1Text1;
        private Label lblPanel1Text2;
        private GroupBox _grpChooseTests;
        private Label lblPanel3Header1;
        private ReportPanelLinked _pnlResult;
        private CheckBox _chkTest8;
    
        private AquaButtonLinked _btnContactSupport;
        private CheckBox _chkTest9;
        private CheckBox _chkTest10;
        /// <summary>
        /// Set to true on the UI thread just before the worker starts and cleared by FinishedWork
        /// on the worker thread; _wrkTimer_Tick polls it to detect the end of a run.
        /// </summary>
        private bool _isTestRunning = false;
        /// <summary>
        /// One field serves two timers in turn: the startup poller from BeginStartUp and the page-2
        /// drain timer. Each path stops, disposes and nulls it before another can be created.
        /// </summary>
        private Timer _wrkTimer = null;
        private BeginWorkDelegate _beginDelegate = null;
        private FinishedWorkDelegate _endDelegate = null;
        /// <summary>
        /// Wizard page, kept between 1 and 3 by the Next/Back handlers; ProcessNavigation maps 1, 2
        /// and 3 to _grpBox1, _grpBox3 and _grpBox4.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// The queue between the UnitTest log event and the UI timer. Besides the synchronized
        /// wrapper, both sides lock SyncRoot, so the timer's enumerate-then-Clear runs as one step
        /// and no message is added in between and lost.
        /// </summary>
        private ArrayList _unitTestMessages = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Worker thread of the current run; it is aborted and nulled by Next on page 1, by Back
        /// and by Cancel before any new run or exit.
        /// </summary>
        private Thread _thrUnitTest = null;
        private AquaButtonLinked _btnRunTestAgain;
        private AquaButtonLinked _btnContactSupport2;
        /// <summary>
        /// Set by ParseTestResult when any result line carries a "[TEXT=" link;
        /// _btnContactSupport_Click then asks the user to try those links before opening the mail
        /// form.
        /// </summary>
        private bool _errorHasSuggestions = false;
        private CheckBox checkBox1;
        private AquaButtonLinked _btnEnableLogging;
        private AquaButtonLinked _btnRestartPellaLor;
        private MessageBalloon _tipMessage;
        private MessageBalloon _tipMessage2;

        /// <summary>
        /// One captured log event; the timer replays these in arrival order to build and update the
        /// items of the work panel.
        /// </summary>
        struct UnitTestMessage {
            public UnitTest.UnitTest_Type TestType;
            public UnitTest.LogProgress_Type LogType;
            public string Text;
            public UnitTestMessage(UnitTest.UnitTest_Type testType, UnitTest.LogProgress_Type logType, string text) {
                this.TestType = testType;
                this.LogType = logType;
                this.Text = text;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Hooks ApplicationExit to the cancel handler, so any application exit also stops the
        /// timer and the thread and ends with the same exit code. InitializeComponent has to run
        /// before the Visible changes below because it creates those buttons.
        /// </summary>
        public Form1() {
            //
            // Required for Windows Form Designer support
            //
            Application.ApplicationExit += new EventHandler(this._btnCancel_Click);
            InitializeComponent();            
            _beginDelegate = new BeginWorkDelegate(this.BeginWork);
            _endDelegate = new FinishedWorkDelegate(this.FinishedWork);

            // Subscribes to a static UnitTest event. Every log line raised while this form exists
            // is queued, whichever page is showing, and shown by the next drain timer.
            UnitTest.OnLogProgress += new UnitTest.LogProgressHandler(this.UnitTest_OnLogProgress);

            // Appends the executing assembly's four-part version to the designer caption.
            this.Text = this.Text + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            // Hides four designer-created buttons. _btnRunTestAgain is shown again by
            // ParseTestResult when a run finds no errors.
            _btnEnableLogging.Visible = false;
            
            _btnRestartPellaLor.Visible = false;
            _btnContactSupport2.Visible = false;
            _btnRunTestAgain.Visible = false;
            
        }

        /// <summary>
        /// Starts test, if priviliged
        /// </summary>
        public void BeginStartUp() {
            // Runs only for a privileged start. It polls every 100 ms rather than pressing Next at
            // once, so the wizard advances only after the form has become visible.
            if(IsPriviliged) { 
                _wrkTimer = new Timer();
                _wrkTimer.Interval = 100;
                _wrkTimer.Tick += new EventHandler(this.Startup_Tick);
                _wrkTimer.Enabled = true;
                _wrkTimer.Start();
            }
        }

        /// <summary>
        /// Fires until Visible is true. The timer is disposed and nulled before Next is pressed, so
        /// the page-2 branch can store its own drain timer in the same field.
        /// </summary>
        private void Startup_Tick(object sender, EventArgs e) {
            if (Visible) {
                _wrkTimer.Enabled = false;
                _wrkTimer.Stop();
                _wrkTimer.Dispose();
                _wrkTimer = null;
                _btnNext_Click(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Plain read/write flag with no side effects; setting it after BeginStartUp has been
        /// called does not start a run.
        /// </summary>
        public bool IsPriviliged {
            get { return _isPriviliged; }
            set { _isPriviliged = value; }
        }

        /// <summary>
        /// Check/unchecks the checkboxes with the given index
        /// </summary>
        /// <param name="idx">Checkbox index &lt;1;10&gt;</param>
        /// <param name="state">True = checked</param>
        public void SetCheckBox(int idx,bool state) {
            // Maps 1 to 10 onto the test checkboxes. No checkbox exists for 5, and there is no
            // default case, so 5 or any value outside 1 to 10 is ignored; SetCheckBox(5, true)
            // changes nothing.
            switch(idx) {
                case 1:
                    this._chkTest1.Checked = state;
                    break;
                case 2:
                    this._chkTest2.Checked = state;
                    break;
                case 3:
                    this._chkTest3.Checked = state;
                    break;
                case 4:
                    this._chkTest4.Checked = state;
                    break;
                case 6:
                    this._chkTest6.Checked = state;
                    break;
                case 7:
                    this._chkTest7.Checked = state;
                    break;
                case 8:
                    this._chkTest8.Checked = state;
                    break;
                case 9:
                    this._chkTest9.Checked = state;
                    break;
                case 10:
                    this._chkTest10.Checked = state;
                    break;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Standard pattern: disposes the designer container only for an explicit dispose, then
            // lets Form release its own handles.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
            this._grpBox1 = new System.Windows.Forms.GroupBox();
            this.lblPanel1Header1 = new System.Windows.Forms.Label();
            this.lblPanel1Text1 = new System.Windows.Forms.Label();
            this.lblPanel1Text2 = new System.Windows.Forms.Label();
            this._grpChooseTests = new System.Windows.Forms.GroupBox();
            this._btnContactSupport2 = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._chkTest1 = new System.Windows.Forms.CheckBox();
            this._chkTest2 = new System.Windows.Forms.CheckBox();
            this._chkTest3 = new System.Windows.Forms.CheckBox();
            this._chkTest4 = new System.Windows.Forms.CheckBox();
            this._chkTest6 = new System.Windows.Forms.CheckBox();
            this._chkTest7 = new System.Windows.Forms.CheckBox();
            this._chkTest8 = new System.Windows.Forms.CheckBox();
            this._chkTest9 = new System.Windows.Forms.CheckBox();
            this._chkTest10 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this._btnEnableLogging = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._grpBox3 = new System.Windows.Forms.GroupBox();
            this._pnlWork = new PellaLor.Enterprise.Windows.Controls.ReportPanelLinked();
            this._progressBar = new PellaLor.Enterprise.Windows.Controls.XpProgressBar();
            this._grpBox4 = new System.Windows.Forms.GroupBox();
            this._pnlResult = new PellaLor.Enterprise.Windows.Controls.ReportPanelLinked();
            this.lblPanel3Header1 = new System.Windows.Forms.Label();
            this._btnContactSupport = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnRunTestAgain = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnFinish = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnNext = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnBack = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnCancel = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._btnRestartPellaLor = new PellaLor.Enterprise.Windows.Controls.AquaButtonLinked();
            this._grpBox1.SuspendLayout();
            this._grpChooseTests.SuspendLayout();
            this._grpBox3.SuspendLayout();
            this._grpBox4.SuspendLayout();
            this._tipMessage = new PellaLor.Enterprise.Windows.Controls.BalloonTip.MessageBalloon();
            this._tipMessage2 = new PellaLor.Enterprise.Windows.Controls.BalloonTip.MessageBalloon();
            this.SuspendLayout();
            // 
            // _grpBox1
            // 
            this._grpBox1.BackColor = System.Drawing.Color.WhiteSmoke;
            this._grpBox1.Controls.Add(this.lblPanel1Header1);
            this._grpBox1.Controls.Add(this.lblPanel1Text1);
            this._grpBox1.Controls.Add(this.lblPanel1Text2);
            this._grpBox1.Controls.Add(this._grpChooseTests);
            this._grpBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._grpBox1.Location = new System.Drawing.Point(8, 16);
            this._grpBox1.Name = "_grpBox1";
            this._grpBox1.Size = new System.Drawing.Size(776, 512);
            this._grpBox1.TabIndex = 3;
            this._grpBox1.TabStop = false;
            this._grpBox1.Text = "System Diagnostics 1 / 3";
            // 
            // lblPanel1Header1
            // 
            this.lblPanel1Header1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblPanel1Header1.Location = new System.Drawing.Point(16, 24);
            this.lblPanel1Header1.Name = "lblPanel1Header1";
            this.lblPanel1Header1.Size = new System.Drawing.Size(528, 24);
            this.lblPanel1Header1.TabIndex = 3;
            this.lblPanel1Header1.Text = "Welcome to PellaLor Enterprise Module System Diagnostics";
            // 
            // lblPanel1Text1
            // 
            this.lblPanel1Text1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblPanel1Text1.Location = new System.Drawing.Point(16, 56);
            this.lblPanel1Text1.Name = "lblPanel1Text1";
            this.lblPanel1Text1.Size = new System.Drawing.Size(752, 40);
            this.lblPanel1Text1.TabIndex = 3;
            this.lblPanel1Text1.Text = "This will test the core components of PellaLor Exchange Module in order to di" +
                "agnose any potential problems that may be, and if possible give a solution to ho" +
                "w the problems can be repaired.";
            // 
            // lblPanel1Text2
            // 
            this.lblPanel1Text2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblPanel1Text2.Location = new System.Drawing.Point(16, 112);
            this.lblPanel1Text2.Name = "lblPanel1Text2";
            this.lblPanel1Text2.Size = new System.Drawing.Size(752, 40);
            this.lblPanel1Text2.TabIndex = 3;
            this.lblPanel1Text2.Text = "The diagnostic process consists of a number of independent tests that can be run" +
                " individually.";
            // 
            // _grpChooseTests
            // 
            this._grpChooseTests.BackColor = System.Drawing.Color.Gainsboro;
            this._grpChooseTests.Controls.Add(this._btnContactSupport2);
            this._grpChooseTests.Controls.Add(this._chkTest1);
            this._grpChooseTests.Controls.Add(this._chkTest2);
            this._grpChooseTests.Controls.Add(this._chkTest3);
            this._grpChooseTests.Controls.Add(this._chkTest4);
            this._grpChooseTests.Controls.Add(this._chkTest6);
            this._grpChooseTests.Controls.Add(this._chkTest7);
            this._grpChooseTests.Controls.Add(this._chkTest8);
            this._grpChooseTests.Controls.Add(this._chkTest9);
            this._grpChooseTests.Controls.Add(this._chkTest10);
            this._grpChooseTests.Controls.Add(this.checkBox1);
            this._grpChooseTests.Controls.Add(this._btnEnableLogging);
            this._grpChooseTests.Controls.Add(this._btnRestartPellaLor);
            this._grpChooseTests.Location = new System.Drawing.Point(28, 160);
            this._grpChooseTests.Name = "_grpChooseTests";
            this._grpChooseTests.Size = new System.Drawing.Size(720, 328);
            this._grpChooseTests.TabIndex = 17;
            this._grpChooseTests.TabStop = false;
            this._grpChooseTests.Text = "Select which tests should be run";
            // 
            // _btnContactSupport2
            // 
            this._btnContactSupport2.BackColor = System.Drawing.SystemColors.Control;
            this._btnContactSupport2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._btnContactSupport2.Location = new System.Drawing.Point(528, 288);
            this._btnContactSupport2.Name = "_btnContactSupport2";
            this._btnContactSupport2.Size = new System.Drawing.Size(184, 30);
            this._btnContactSupport2.SizeToLabel = false;
            this._btnContactSupport2.TabIndex = 17;
            this._btnContactSupport2.Text = "Contact PellaLor support";
            this._btnContactSupport2.Click += new System.EventHandler(this._btnContactSupport_Click);
            // 
            // _chkTest1
            // 
            this._chkTest1.Checked = true;
            this._chkTest1.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest1.Location = new System.Drawing.Point(40, 64);
            this._chkTest1.Name = "_chkTest1";
            this._chkTest1.Size = new System.Drawing.Size(208, 24);
            this._chkTest1.TabIndex = 10;
            this._chkTest1.Text = "Administration Module integration";
            // 
            // _chkTest2
            // 
            this._chkTest2.Checked = true;
            this._chkTest2.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest2.Location = new System.Drawing.Point(40, 96);
            this._chkTest2.Name = "_chkTest2";
            this._chkTest2.Size = new System.Drawing.Size(208, 24);
            this._chkTest2.TabIndex = 11;
            this._chkTest2.Text = "Exchange integration";
            // 
            // _chkTest3
            // 
            this._chkTest3.Checked = true;
            this._chkTest3.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest3.Location = new System.Drawing.Point(40, 128);
            this._chkTest3.Name = "_chkTest3";
            this._chkTest3.Size = new System.Drawing.Size(208, 24);
            this._chkTest3.TabIndex = 12;
            this._chkTest3.Text = "Connectivity";
            // 
            // _chkTest4
            // 
            this._chkTest4.Checked = true;
            this._chkTest4.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest4.Location = new System.Drawing.Point(40, 160);
            this._chkTest4.Name = "_chkTest4";
            this._chkTest4.Size = new System.Drawing.Size(208, 24);
            this._chkTest4.TabIndex = 13;
            this._chkTest4.Text = "Active Directory";
            // 
            // _chkTest6
            // 
            this._chkTest6.Checked = true;
            this._chkTest6.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest6.Location = new System.Drawing.Point(40, 192);
            this._chkTest6.Name = "_chkTest6";
            this._chkTest6.Size = new System.Drawing.Size(208, 24);
            this._chkTest6.TabIndex = 15;
            this._chkTest6.Text = "License";
            // 
            // _chkTest7
            // 
            this._chkTest7.Checked = true;
            this._chkTest7.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest7.Location = new System.Drawing.Point(40, 224);
            this._chkTest7.Name = "_chkTest7";
            this._chkTest7.Size = new System.Drawing.Size(208, 24);
            this._chkTest7.TabIndex = 16;
            this._chkTest7.Text = "Core";
            // 
            // _chkTest8
            // 
            this._chkTest8.Checked = true;
            this._chkTest8.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest8.Location = new System.Drawing.Point(40, 32);
            this._chkTest8.Name = "_chkTest8";
            this._chkTest8.Size = new System.Drawing.Size(208, 24);
            this._chkTest8.TabIndex = 10;
            this._chkTest8.Text = "Environment Test";
            // 
            // _chkTest9
            // 
            this._chkTest9.Checked = true;
            this._chkTest9.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest9.Location = new System.Drawing.Point(40, 256);
            this._chkTest9.Name = "_chkTest9";
            this._chkTest9.Size = new System.Drawing.Size(208, 24);
            this._chkTest9.TabIndex = 16;
            this._chkTest9.Text = "Updates";
            // 
            // _chkTest10
            // 
            this._chkTest10.Checked = true;
            this._chkTest10.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkTest10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._chkTest10.Location = new System.Drawing.Point(40, 288);
            this._chkTest10.Name = "_chkTest10";
            this._chkTest10.Size = new System.Drawing.Size(208, 24);
            this._chkTest10.TabIndex = 16;
            this._chkTest10.Text = "OWA Plugin";
            // 
            // checkBox1
            // 
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.checkBox1.Location = new System.Drawing.Point(40, 32);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(208, 24);
            this.checkBox1.TabIndex = 10;
            this.checkBox1.Text = "Environment Test";
            // 
            // _btnEnableLogging
            // 
            this._btnEnableLogging.BackColor = System.Drawing.SystemColors.Control;
            this._btnEnableLogging.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._btnEnableLogging.Location = new System.Drawing.Point(528, 16);
            this._btnEnableLogging.Name = "_btnEnableLogging";
            this._btnEnableLogging.Size = new System.Drawing.Size(184, 30);
            this._btnEnableLogging.SizeToLabel = false;
            this._btnEnableLogging.TabIndex = 17;
            this._btnEnableLogging.Text = "Enable logging";
            this._btnEnableLogging.Click += new System.EventHandler(this._btnEnableLogging_Click);
            // 
            // _grpBox3
            // 
            this._grpBox3.BackColor = System.Drawing.Color.WhiteSmoke;
            this._grpBox3.Controls.Add(this._pnlWork);
            this._grpBox3.Controls.Add(this._progressBar);
            this._grpBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._grpBox3.Location = new System.Drawing.Point(8, 16);
            this._grpBox3.Name = "_grpBox3";
            this._grpBox3.Size = new System.Drawing.Size(776, 512);
            this._grpBox3.TabIndex = 4;
            this._grpBox3.TabStop = false;
            this._grpBox3.Text = "System Diagnostics 2 / 3";
            this._grpBox3.Visible = false;
            // 
            // _pnlWork
            // 
            this._pnlWork.AutoScroll = true;
            this._pnlWork.AutoScrollToBottom = false;
            this._pnlWork.Location = new System.Drawing.Point(16, 56);
            this._pnlWork.Name = "_pnlWork";
            this._pnlWork.Size = new System.Drawing.Size(752, 448);
            this._pnlWork.TabIndex = 3;
            // 
            // _progressBar
            // 
            this._progressBar.ColorBackGround = System.Drawing.Color.White;
            this._progressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(240)), ((System.Byte)(170)));
            this._progressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((System.Byte)(10)), ((System.Byte)(150)), ((System.Byte)(10)));
            this._progressBar.ColorText = System.Drawing.SystemColors.ControlText;
            this._progressBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._progressBar.ForeColor = System.Drawing.SystemColors.ControlText;
            this._progressBar.Location = new System.Drawing.Point(16, 24);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Position = 0;
            this._progressBar.PositionMax = 100;
            this._progressBar.PositionMin = 0;
            this._progressBar.Size = new System.Drawing.Size(750, 23);
            this._progressBar.SleepPeriod = 1000;
            this._progressBar.TabIndex = 2;
            this._progressBar.TabStop = false;
            this._progressBar.Text = "0 %";
            this._progressBar.TextShadow = false;
            // 
            // _grpBox4
            // 
            this._grpBox4.BackColor = System.Drawing.Color.WhiteSmoke;
            this._grpBox4.Controls.Add(this._pnlResult);
            this._grpBox4.Controls.Add(this.lblPanel3Header1);
            this._grpBox4.Controls.Add(this._btnContactSupport);
            this._grpBox4.Controls.Add(this._btnRunTestAgain);
            this._grpBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._grpBox4.Location = new System.Drawing.Point(8, 16);
            this._grpBox4.Name = "_grpBox4";
            this._grpBox4.Size = new System.Drawing.Size(776, 512);
            this._grpBox4.TabIndex = 4;
            this._grpBox4.TabStop = false;
            this._grpBox4.Text = "System Diagnostics 3 / 3";
            this._grpBox4.Visible = false;
            // 
            // _pnlResult
            // 
            this._pnlResult.AutoScroll = true;
            this._pnlResult.AutoScrollToBottom = false;
            this._pnlResult.Location = new System.Drawing.Point(12, 56);
            this._pnlResult.Name = "_pnlResult";
            this._pnlResult.Size = new System.Drawing.Size(752, 392);
            this._pnlResult.TabIndex = 5;
            // 
            // lblPanel3Header1
            // 
            this.lblPanel3Header1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblPanel3Header1.Location = new System.Drawing.Point(16, 24);
            this.lblPanel3Header1.Name = "lblPanel3Header1";
            this.lblPanel3Header1.Size = new System.Drawing.Size(528, 24);
            this.lblPanel3Header1.TabIndex = 4;
            this.lblPanel3Header1.Text = "Result of PellaLor Diagnostics test run:";
            // 
            // _btnContactSupport
            // 
            this._btnContactSupport.BackColor = System.Drawing.SystemColors.Control;
            this._btnContactSupport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._btnContactSupport.Location = new System.Drawing.Point(526, 464);
            this._btnContactSupport.Name = "_btnContactSupport";
            this._btnContactSupport.Size = new System.Drawing.Size(234, 30);
            this._btnContactSupport.SizeToLabel = false;
            this._btnContactSupport.TabIndex = 1;
            this._btnContactSupport.Text = "Send test result to PellaLor support";
            this._btnContactSupport.Click += new System.EventHandler(this._btnContactSupport_Click);
            // 
            // _btnRunTestAgain
            // 
            this._btnRunTestAgain.BackColor = System.Drawing.SystemColors.Control;
            this._btnRunTestAgain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._btnRunTestAgain.Location = new System.Drawing.Point(16, 464);
            this._btnRunTestAgain.Name = "_btnRunTestAgain";
            this._btnRunTestAgain.Size = new System.Drawing.Size(120, 30);
            this._btnRunTestAgain.SizeToLabel = false;
            this._btnRunTestAgain.TabIndex = 1;
            this._btnRunTestAgain.Text = "Run test again";
            this._btnRunTestAgain.Click += new System.EventHandler(this._btnRunTestAgain_Click);
            // 
            // _btnFinish
            // 
            this._btnFinish.Enabled = false;
            this._btnFinish.Location = new System.Drawing.Point(712, 536);
            this._btnFinish.Name = "_btnFinish";
            this._btnFinish.Pulse = true;
            this._btnFinish.Size = new System.Drawing.Size(72, 30);
            this._btnFinish.SizeToLabel = false;
            this._btnFinish.TabIndex = 4;
            this._btnFinish.Text = "Finish";
            this._btnFinish.Click += new System.EventHandler(this._btnFinish_Click);
            // 
            // _btnNext
            // 
            this._btnNext.Location = new System.Drawing.Point(624, 536);
            this._btnNext.Name = "_btnNext";
            this._btnNext.Size = new System.Drawing.Size(72, 30);
            this._btnNext.SizeToLabel = false;
            this._btnNext.TabIndex = 1;
            this._btnNext.Text = "Next";
            this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
            // 
            // _btnBack
            // 
            this._btnBack.Enabled = false;
            this._btnBack.Location = new System.Drawing.Point(536, 536);
            this._btnBack.Name = "_btnBack";
            this._btnBack.Size = new System.Drawing.Size(72, 30);
            this._btnBack.SizeToLabel = false;
            this._btnBack.TabIndex = 2;
            this._btnBack.Text = "Back";
            this._btnBack.Click += new System.EventHandler(this._btnBack_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Location = new System.Drawing.Point(448, 536);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(72, 30);
            this._btnCancel.SizeToLabel = false;
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // _btnRestartPellaLor
            // 
            this._btnRestartPellaLor.BackColor = System.Drawing.SystemColors.Control;
            this._btnRestartPellaLor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._btnRestartPellaLor.Location = new System.Drawing.Point(528, 56);
            this._btnRestartPellaLor.Name = "_btnRestartPellaLor";
            this._btnRestartPellaLor.Size = new System.Drawing.Size(184, 30);
            this._btnRestartPellaLor.SizeToLabel = false;
            this._btnRestartPellaLor.TabIndex = 17;
            this._btnRestartPellaLor.Text = "Restart PellaLor service";
            this._btnRestartPellaLor.Click += new System.EventHandler(this._btnRestartPellaLor_Click);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(794, 568);
            this.Controls.Add(this._btnFinish);
            this.Controls.Add(this._btnNext);
            this.Controls.Add(this._btnBack);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._grpBox1);
            this.Controls.Add(this._grpBox3);
            this.Controls.Add(this._grpBox4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PellaLor Enterprise Module System Diagnostics";
            this._grpBox1.ResumeLayout(false);
            this._grpChooseTests.ResumeLayout(false);
            this._grpBox3.ResumeLayout(false);
            this._grpBox4.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Form events
        /// <summary>
        /// Public because Startup_Tick, the drain timer and run-again all reuse it. On page 1 it
        /// resets state and checks the selection; then it advances the page (never past 3); then it
        /// starts a run on page 2 or builds the results on page 3.
        /// </summary>
        public void _btnNext_Click(object sender, EventArgs e) {
            // Both balloons are hidden on every navigation, so none stays over a page that is no
            // longer shown.
            this._tipMessage.Hide();
            this._tipMessage2.Hide();
            if(_currentPage == 1) {
                // A thread or timer left from an earlier run is stopped before a new run, so two
                // workers never feed the same queue and panel.
                if(_thrUnitTest != null) {
                    _thrUnitTest.Abort();
                    _thrUnitTest = null;
                }
                if(_wrkTimer != null) {
                    _wrkTimer.Enabled = false;
                    _wrkTimer.Stop();
                    _wrkTimer.Dispose();
                    _wrkTimer = null;
                }
            
                // Queue and work panel are emptied so the new run shows only its own messages;
                // AutoScrollToBottom keeps the newest item in view while the run is live.
                _unitTestMessages.Clear();            
                this._pnlWork.Clear();
                this._pnlWork.AutoScrollToBottom = true;

                // Requires at least one of the nine wired test checkboxes; returning here keeps
                // the user on page 1.
                if(!(_chkTest1.Checked || _chkTest2.Checked || _chkTest3.Checked || _chkTest4.Checked ||  _chkTest6.Checked || _chkTest7.Checked || _chkTest8.Checked || _chkTest9.Checked || this._chkTest10.Checked)) {                    
                    MessageBox.Show(this,"You must choose at least one test");
                    return;
                }
                // Test 2 needs privileged mode. If the user declines, or cancels the RunAsForm
                // dialog, test 2 is unchecked and the wizard stays on page 1. Any other dialog
                // result falls through and the run continues in this process with test 2 still
                // checked.
                if(this._chkTest2.Checked && !IsPriviliged) {
                    if(MessageBox.Show(this,"To be able to test Exchange Integration, it is necessary to run in privileged mode. ","Priviledged mode",MessageBoxButtons.YesNo) == DialogResult.Yes) {
                        // Builds one switch per checked test in the fixed order
                        // 1,2,3,4,6,7,8,9,10, with a space before every switch but the first. For
                        // example, tests 2, 3 and 10 give "/2 /3 /10", which is split into
                        // ["/2","/3","/10"] for RunAsForm.
                        StringBuilder sb = new StringBuilder();
                        if(this._chkTest1.Checked) {
                            sb.Append("/1");
                        }
                        if(this._chkTest2.Checked) {
                            sb.AppendFormat("{0}/2",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest3.Checked) {
                            sb.AppendFormat("{0}/3",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest4.Checked) {
                            sb.AppendFormat("{0}/4",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest6.Checked) {
                            sb.AppendFormat("{0}/6",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest7.Checked) {
                            sb.AppendFormat("{0}/7",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest8.Checked) {
                            sb.AppendFormat("{0}/8",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest9.Checked) {
                            sb.AppendFormat("{0}/9",sb.Length == 0 ? "" : " ");
                        }
                        if(this._chkTest10.Checked) {
                            sb.AppendFormat("{0}/10",sb.Length == 0 ? "" : " ");
                        }

                        string tst =  sb.ToString();

                        // Only a Cancel result is acted on; the form's other results all lead to
                        // the normal advance below.
                        RunAsForm f = new RunAsForm(tst.Split(' '));
                        if(f.ShowDialog(this) == DialogResult.Cancel) {
                            this._chkTest2.Checked = false;
                            return;
                        }

                    }
                    else {                        
                        this._chkTest2.Checked = false;
                        return;
                    }
                }
            }
            // Page 3 is the last page, so Next never moves past it; ProcessNavigation updates the
            // buttons and the visible group box to the new page.
            if(_currentPage != 3) {
                _currentPage++;
                ProcessNavigation();
            }
            // _isTestRunning is set before the timer and thread start, so the first tick cannot
            // mistake a run that has not begun for a finished one. Next stays disabled until the
            // timer re-enables it at the end.
            if(_currentPage == 2) {
                _isTestRunning = true;
                _btnNext.Enabled = false;
                
                _wrkTimer = new Timer();
                _wrkTimer.Interval = 100;
                _wrkTimer.Tick += new EventHandler(this._wrkTimer_Tick);
                _wrkTimer.Enabled = true;
                _wrkTimer.Start();

                // The worker copies the UI thread's culture and UI culture, so text it formats or
                // loads from resources matches the form.
                _thrUnitTest = new Thread(new ThreadStart(DoUnitTest));
                
                _thrUnitTest.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                _thrUnitTest.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                
                _thrUnitTest.Start();
            }
            else if(_currentPage == 3) {
                // The result panel is cleared first because ParseTestResult fetches its items by
                // index from 0. Auto-scroll of the work panel is turned off once the run is over.
                this._pnlResult.Clear();
                this._pnlWork.AutoScrollToBottom = false;
                ParseTestResult();                
            }
        }
        
        /// <summary>
        /// Going back stops the drain timer and aborts any running worker, so leaving page 2
        /// mid-run ends that run; errors from Abort are swallowed. The page never goes below 1.
        /// </summary>
        private void _btnBack_Click(object sender, EventArgs e) {
            this._tipMessage.Hide();
            this._tipMessage2.Hide();
            if(_wrkTimer != null) {
                _wrkTimer.Stop();
                _wrkTimer.Enabled = false;
                _wrkTimer.Dispose();
                _wrkTimer = null;
            }
            if(_thrUnitTest != null) {
                try {
                    _thrUnitTest.Abort();
                    _thrUnitTest = null;
                }
                catch{}
            }
            if(_currentPage != 1) {
                _currentPage--;
                ProcessNavigation();
            }

        }

        /// <summary>
        /// Shared by the Cancel button, Finish and Application.ApplicationExit. It stops the timer
        /// and the worker, disposes the form, sets the process exit code to -1000 and ends the
        /// process with Environment.Exit, so code after the call never runs.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e) {
            if(_wrkTimer != null) {
                _wrkTimer.Stop();
                _wrkTimer.Enabled = false;
                _wrkTimer.Dispose();
                _wrkTimer = null;
            }
            if(_thrUnitTest != null) {
                try {
                    _thrUnitTest.Abort();
                    _thrUnitTest = null;
                }
                catch{}
            }
            Dispose();
            Environment.ExitCode = -1000;
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Finish goes through the cancel path, so a completed wizard also ends the process with
        /// exit code -1000.
        /// </summary>
        private void _btnFinish_Click(object sender, EventArgs e) {
            _btnCancel_Click(null,EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Enables/disables buttons, sets focus and shows the page of the current step, insuring it is the only page visible.
        /// </summary>
        private void ProcessNavigation() {
            // Layout is suspended so the button states and the single visible group box change in
            // one step. Back is off only on page 1 and Next is off only on page 3.
            SuspendLayout();
            _btnBack.Enabled = _currentPage != 1;
            // True only on page 3; the second condition never changes the result.
            _btnFinish.Enabled = (_currentPage == 3 && _currentPage != 2);
            _btnNext.Enabled = _currentPage != 3;
            _btnNext.Pulse = false;
            if(_currentPage == 3) {
                _btnFinish.Focus();
            }
            else if(_currentPage == 1) {
                _btnNext.Focus();
            }

            _grpBox1.Visible = _currentPage == 1;                        
            _grpBox3.Visible = _currentPage == 2;
            _grpBox4.Visible = _currentPage == 3;
            ResumeLayout();
        }

        /// <summary>
        /// Runs on the worker thread. It sums the step counts of the selected groups into max, then
        /// runs the groups in a fixed order (8, 1, 3, 2, 4, 6, 7, 9, 10). Each group gets the
        /// progress range pos to pos+count, which is animated while the group runs, and the bar
        /// then snaps to the range end.
        /// </summary>
        private void DoUnitTest() {
            // Called directly on this worker thread; BeginWork does nothing, so no marshalling is
            // needed.
            _beginDelegate();

            int pos = 0;
            int max = 0;

            // Initialize is called before any *_Count property is read, so the totals below come
            // from the freshly initialized state.
            UnitTest.Current.Initialize();

            // Example: with only tests 8 and 1 checked, an EnvironmentTest_Count of 3 and an
            // IISTest_Count of 2, max is 5 and the bar spans 0 to 5.
            if(_chkTest1.Checked) {
                max += UnitTest.Current.IISTest_Count;
            }
            if(_chkTest2.Checked) {
                max += UnitTest.Current.SinkRegistrationTest_Count;
            }
            if(_chkTest3.Checked) {
                max += UnitTest.Current.BackEndTest_Count;
            }
            if(_chkTest4.Checked) {
                max += UnitTest.Current.ActiveDirectoryTest_Count;
            }
            if(_chkTest6.Checked) {
                max += UnitTest.Current.LicenseTest_Count;
            }
            if(_chkTest7.Checked) {
                max += UnitTest.Current.CoreEngineTest_Count;
            }
            if(_chkTest8.Checked) {
                max += UnitTest.Current.EnvironmentTest_Count;
            }
            if(_chkTest9.Checked) {
                max += UnitTest.Current.Update_Count;
            }
            if(_chkTest10.Checked) {
                max += UnitTest.Current.OWA_Count;
            }
        
            // Puts the bar at 0 % before any group starts.
            PerformProgressStep(0,max);

            // Any exception from a group ends the loop; the groups after it are skipped, but the
            // bar is still filled and the end delegate still fires, so the UI leaves page 2.
            try {
                // The environment group runs first whatever its checkbox order. With 3 of max 5 it
                // animates 0 to 60 % and then sets 60 %.
                if(_chkTest8.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.EnvironmentTest_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.Environment_TestAll();                                
                    pos = till;
                    PerformProgressStep(pos, max);
                }
                if(_chkTest1.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.IISTest_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.IISTest_TestAll();                                
                    pos = till;
                    PerformProgressStep(pos, max);
                }
                if(_chkTest3.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.BackEndTest_Count;
                    PerformProgressStep(from,till,max);
                    UnitTest.Current.BackEndTest_TestAll();
                    pos = till;
                    PerformProgressStep(pos,max);
                }
                // This group moves pos by exactly one step, while max included
                // SinkRegistrationTest_Count. Any gap is closed by the final step to max after the
                // loop.
                if(_chkTest2.Checked) {
                    int from = pos;
                    int till = pos + 1;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.SinkRegistration_TestAll();
                    PerformProgressStep(++pos, max);
                }
                if(_chkTest4.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.ActiveDirectoryTest_Count;
                    PerformProgressStep(from,till,max);
                    UnitTest.Current.ActiveDirectory_TestAll();
                    pos = till;
                    PerformProgressStep(pos,max);
                }
                if(_chkTest6.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.LicenseTest_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.License_TestAll();
                    pos = till;
                    PerformProgressStep(pos,max);
                }            
                if(_chkTest7.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.CoreEngineTest_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.CoreEngine_TestAll();
                    pos = till;
                    PerformProgressStep(pos,max);
                }
                if(_chkTest9.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.Update_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.Update_TestAll();
                    pos = till;
                    PerformProgressStep(pos, max);
                }
                if(_chkTest10.Checked) {
                    int from = pos;
                    int till = pos + UnitTest.Current.OWA_Count;
                    PerformProgressStep(from,till, max);
                    UnitTest.Current.OWA_TestAll();                    
                    pos = till;
                    PerformProgressStep(pos, max);
                }

            
            }
            catch(Exception) {
                
            }

            // Always ends at 100 %, even if a group threw, was skipped or counted differently from
            // its reserved range.
            PerformProgressStep(max,max);

            // Clears _isTestRunning through FinishedWork; the drain timer notices it on its next
            // tick, within about 100 ms.
            _endDelegate(true);
        }

        /// <summary>
        /// May be raised on the worker thread, so it only queues the message under the list lock;
        /// the UI timer does all control updates.
        /// </summary>
        private void UnitTest_OnLogProgress(UnitTest.UnitTest_Type testType,UnitTest.LogProgress_Type logType,string text) {
            lock(_unitTestMessages.SyncRoot) {
                _unitTestMessages.Add(new UnitTestMessage(testType,logType,text));
            }
        }
        
        /// <summary>
        /// Converts positions to whole percentages with integer division before calling
        /// StartProgress; from 3 to 5 of max 8 gives 37 to 62. Invoke blocks the worker until the
        /// UI thread has done the update.
        /// </summary>
        private void PerformProgressStep(int fromPos,int toPos,int max) {
            if(InvokeRequired) {
                Invoke(new ProgressRangeDelegate(PerformProgressStep),new object[] {fromPos,toPos,max});
                return;
            }
            _progressBar.StartProgress(fromPos * 100 / max,toPos * 100 / max);
            _progressBar.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Stops the range animation and sets a fixed percentage, for example 5 of 8 gives 62.
        /// DoEvents lets the bar repaint within the call.
        /// </summary>
        private void PerformProgressStep(int pos,int max) {
            if(InvokeRequired) {
                Invoke(new ProgressPosDelegate(PerformProgressStep),new object[] {pos,max});
                return;
            }
            _progressBar.StopProgress();
            _progressBar.Position = pos * 100 / max;
            _progressBar.Refresh();
            Application.DoEvents();
            
        }

        /// <summary>
        /// Target of _beginDelegate; kept empty and called on the worker thread.
        /// </summary>
        private void BeginWork() {            
        }

        /// <summary>
        /// Runs on the worker thread and only flips the flag, leaving all UI work to
        /// _wrkTimer_Tick. The retval argument is not used here.
        /// </summary>
        private void FinishedWork(bool retval) {
            _isTestRunning = false;
        }

        /// <summary>
        /// The flag is read once at the start of the tick. Messages queued before FinishedWork ran
        /// are still drained below, before the completion work at the end of the tick.
        /// </summary>
        private void _wrkTimer_Tick(object sender, EventArgs e) {
            bool runFinished = !_isTestRunning;
            // On completion this disposes the timer and sets Back, Next and Next's pulse; Next is
            // pressed at the end of this tick.
            if(runFinished) {
                _wrkTimer.Stop();
                _wrkTimer.Enabled = false;
                _wrkTimer.Dispose();
                _wrkTimer = null;
                _btnBack.Enabled = true;
                _btnNext.Enabled = true;
                _btnNext.Pulse = true;
                _btnNext.Focus();
            }

            // While the lock is held, UnitTest_OnLogProgress waits, so the list cannot change
            // during the loop or between the loop and Clear.
            lock(_unitTestMessages.SyncRoot) {
                ReportPanelItem lastItem = null;
                
                // Replay rules: Task_Begin adds a new Working item; Success and Failure set the
                // status of the current item; any other type adds a text line to it. For example,
                // Begin "A", Info "x", Success gives item A with line x marked Success.
                foreach(UnitTestMessage msg in _unitTestMessages) {
                    // The current item is fetched as the panel's last item when needed, so
                    // messages arriving in a later tick still attach to the item begun earlier.
                    // Its layout is suspended while lines are added.
                    if(lastItem == null && _pnlWork.Count != 0) {
                        lastItem = _pnlWork.GetItem(_pnlWork.Count-1);
                        lastItem.SuspendLayout();
                    }

                    // The suspended item's layout is resumed before a new item is added, so every
                    // suspended item is resumed.
                    if(msg.LogType == UnitTest.LogProgress_Type.Task_Begin) {
                        if(lastItem != null) 
                            lastItem.ResumeLayout();

                        _pnlWork.AddItem(ReportPanelItem.ItemStatus.Working,msg.Text);
                        // Reset so the next message fetches the item just added as the last one.
                        lastItem = null;
                    }
                    else if(msg.LogType == UnitTest.LogProgress_Type.Task_Success) {
                        lastItem.Status = ReportPanelItem.ItemStatus.Success;
                    }
                    else if(msg.LogType == UnitTest.LogProgress_Type.Task_Failure) {
                        lastItem.Status = ReportPanelItem.ItemStatus.Failure;

                    }
                    else {
                        // Only Error gets the error text style; Info and any other type stay
                        // Normal.
                        ReportPanelItem.ItemTextStatus status = ReportPanelItem.ItemTextStatus.Normal;

                        switch(msg.LogType) {
                            case UnitTest.LogProgress_Type.Info:
                                status = ReportPanelItem.ItemTextStatus.Normal;
                                break;
                            case UnitTest.LogProgress_Type.Error:
                                status = ReportPanelItem.ItemTextStatus.Error;
                                break;
                        }

                        lastItem.AddText(status,msg.Text);
                    }
                }
                // Resumes the layout of the item still suspended when the queue ran out.
                if(lastItem != null) {
                    lastItem.ResumeLayout();
                }

                // Cleared inside the same lock, so each message is shown exactly once.
                _unitTestMessages.Clear();
            }

            // Final tick: successful items are collapsed, any Failure sets hasError, and the panel
            // scrolls to its first item.
            if(runFinished) {
                bool hasError = false;
                _pnlWork.AutoScrollToBottom = false;
                int count = _pnlWork.Count;
                for(int i=0;i<count;i++) {
                    ReportPanelItem item = _pnlWork.GetItem(i);
                    if(item.Status == ReportPanelItem.ItemStatus.Success) {
                        item.Collapsed = true;
                    }
                    else if(item.Status == ReportPanelItem.ItemStatus.Failure) {
                        hasError = true;
                    }
                }
                
                if(count != 0)
                    _pnlWork.ScrollControlIntoView(_pnlWork.GetItem(0));

                // Both outcomes press Next, so the wizard always moves on to page 3.
                if(hasError) {
                    _btnNext_Click(null,EventArgs.Empty);
                }
                else {                    
                    _btnNext_Click(null,EventArgs.Empty);
                }
            }
            
        }

        /// <summary>
        /// Builds the results page from UnitTest.Current's error codes. With no codes it shows a
        /// single success item and offers the run-again button. Otherwise it adds one Failure item
        /// per code, turns "[TEXT=" lines into links and remembers the first link's value for an
        /// automatic repair offer.
        /// </summary>
        private void ParseTestResult() {
            ArrayList errList = UnitTest.Current.GetErrorCodes();
            int count = errList.Count;

            if(count == 0) {
                _pnlResult.AddItem(ReportPanelItem.ItemStatus.Success,"Test was successfull");
                _pnlResult.GetItem(0).AddText("No errors was found");
                _btnContactSupport.Enabled = true;
                _btnRunTestAgain.Visible = true;
                _errorHasSuggestions = false;
                return;
            }

            // With errors present, run-again is hidden; the repair prompts in ReportLink_Click
            // offer to rerun instead.
            _btnRunTestAgain.Visible = false;
            
            string suggestCode = null;
            _errorHasSuggestions = false;
            _btnContactSupport.Enabled = true;

            for(int i=0;i<count;i++) {
                string header = null;
                string[] lines = null;
                ConvertErrorCodeToText((UnitTest.UnitTest_ErrorCodes)errList[i], out header, out lines);
                _pnlResult.AddItem(ReportPanelItem.ItemStatus.Failure,header);
                // Item i matches error i only because _btnNext_Click cleared _pnlResult before
                // this call.
                ReportPanelItem item = _pnlResult.GetItem(i);
                item.SuspendLayout();
                if(lines != null) {
                    foreach(string line in lines) {
                        // Parses "[TEXT=Click here][VALUE=12]". valueIdx is 17, so txt is
                        // Substring(6, 10), "Click here" without the closing bracket, and tag is
                        // Substring(24, 2), "12".
                        if(line.StartsWith("[TEXT=")) {
                            _errorHasSuggestions = true;
                            string txt = null;
                            string tag = null;
                            int valueIdx = line.IndexOf("[VALUE=");
                            if(valueIdx != -1) {
                                txt = line.Substring(6,valueIdx - 6 - 1);
                                tag = line.Substring(valueIdx + 7,line.Length - valueIdx-7-1);
                                                                
                                // Only the first tag found, across all errors in order, becomes
                                // suggestCode for the automatic repair prompt.
                                if(suggestCode == null) {
                                    suggestCode = tag;
                                }
                            }
                            else {
                                // A link without a value: the "[TEXT=" prefix and the last
                                // character are dropped, and tag stays null.
                                txt = line.Substring(6,line.Length - 6-1);                                
                            }
                            // ReportLink_Click converts its sender with Convert.ToInt32, matching
                            // the numeric string given here as the link tag and below as
                            // suggestCode.
                            item.AddLink(txt,tag,new EventHandler(this.ReportLink_Click));
                        }
                        else {
                            item.AddText(line);
                        }
                    }
                }
                item.ResumeLayout();
            }

            // Only the first suggested repair is offered. Answering Yes runs it exactly as if its
            // link had been clicked.
            if(_errorHasSuggestions && suggestCode != null) {
                if(MessageBox.Show(this,"One or more errors was found" + Environment.NewLine + Environment.NewLine + "Do you want to correct these errors automatically now?","Problems found",MessageBoxButtons.YesNo,MessageBoxIcon.Warning) == DialogResult.Yes) {
                    ReportLink_Click(suggestCode,EventArgs.Empty);                    
                }
            }
            else {
                // When no link exists, the second balloon is set up inside the result panel at its
                // top-left, with absolute positioning and no centered stem.
                _tipMessage2.Parent = _pnlResult;
                
                _tipMessage2.TitleIcon = TooltipIcon.Info;
                _tipMessage2.Title = "Repair problems";
                _tipMessage2.Text = "Please review the test results - and follow the instructions listed here";
                _tipMessage2.CenterStem = false;
                _tipMessage2.UseAbsolutePositioning = true;
                _tipMessage2.Align = BalloonAlignment.TopLeft;
            }
        }

        /// <summary>
        /// sender carries the error code as a number or numeric string. The code picks one of three
        /// actions: a repair through Repair.Current, running the post-installation helper, or the
        /// contact-support flow. A code matching no branch does nothing.
        /// </summary>
        private void ReportLink_Click(object sender, EventArgs e) {
            UnitTest.UnitTest_ErrorCodes error = (UnitTest.UnitTest_ErrorCodes)Convert.ToInt32(sender);

            // Install root is the parent of the entry assembly's folder, with a trailing
            // backslash; an exe in C:\App\bin gives "C:\App\".
            string path = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)).Parent.FullName + '\\';
            
            // The wait form is shown, refreshed and given DoEvents so it paints before DoRepair
            // blocks the UI thread. It is disposed afterwards, and the user may rerun the tests at
            // once.
            if(error == UnitTest.UnitTest_ErrorCodes.AdminModule_Service_COM_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.AdminModule_Serialize_Exception ||
                error == UnitTest.UnitTest_ErrorCodes.Administration_Module_Not_Registered) {
                
                WaitForm frm = new WaitForm("Repair in progress");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();
                         
                Repair.Current.DoRepair(error);
              
                frm.Hide();
                frm.Dispose();

                if(MessageBox.Show(this,"Repair done - Please run the diagnostic test again to verify the problem has been solved" + Environment.NewLine + Environment.NewLine + "Do you wish to run the test again now?","Repair done",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes) {
                    // Rerunning resets to page 1 and goes through the normal Next checks, so the
                    // same selection runs again.
                    this._btnRunTestAgain_Click(null,EventArgs.Empty);
                }
            }                                    
            else if(error == UnitTest.UnitTest_ErrorCodes.Administration_Installation_Service_Error ||
                error == UnitTest.UnitTest_ErrorCodes.LicTest_CoreLicense_SignIn_Error ||
                error == UnitTest.UnitTest_ErrorCodes.UpdateTest_SignIn_Error ||
                error == UnitTest.UnitTest_ErrorCodes.UpdateTest_UpdateStatistics_Error ||
                error == UnitTest.UnitTest_ErrorCodes.PellaLor_Service_Error ||
                error == UnitTest.UnitTest_ErrorCodes.UserDirClient_UnknownError ||
                error == UnitTest.UnitTest_ErrorCodes.GroupDirClient_Command_Communication_Error ||
                error == UnitTest.UnitTest_ErrorCodes.DomainDirClient_Command_Communication_Error ||
                error == UnitTest.UnitTest_ErrorCodes.ADScanner_UnknownError ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_ExchangeSystemCheck_Unknown_Error ||
                error == UnitTest.UnitTest_ErrorCodes.OWA_Plugin_Error ||
                error == UnitTest.UnitTest_ErrorCodes.Administration_Module_NetworkException ||
                error == UnitTest.UnitTest_ErrorCodes.Administration_Module_COMPlusException ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_ExchangeInformation_Error
                ) {
                    // These codes have no local repair; the click goes to the contact-support
                    // handler, which first asks whether to proceed if any suggestions exist.
                    this._btnContactSupport_Click(null,EventArgs.Empty);
            }
            else if(error == UnitTest.UnitTest_ErrorCodes.LicTest_InstallationIdMissing ||
                error == UnitTest.UnitTest_ErrorCodes.LicTest_InstallationIdNotInPartner) {
                // Installation ID errors are handled by running the helper program rather than
                // through Repair.Current.
                WaitForm frm = new WaitForm("Repair in progress");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();

                // Resolves under the install root, for example "C:\App\bin\PostInstallation.exe",
                // and runs it with the single switch /createid.
                string postInstallationFile = path + "bin\\PostInstallation.exe";

                int exitCode;
                HelperFunctions.RunFile(postInstallationFile,new string[] {"/createid"},true,out exitCode);

                frm.Hide();
                frm.Dispose();

                if(MessageBox.Show(this,"Repair done - Please run the diagnostic test again to verify the problem has been solved" + Environment.NewLine + Environment.NewLine + "Do you wish to run the test again now?","Repair done",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes) {
                    this._btnRunTestAgain_Click(null,EventArgs.Empty);
                }
            }
            else if(error == UnitTest.UnitTest_ErrorCodes.License_Ghost_Registration) {
                // Same wait, repair and rerun sequence as the first repair branch, for the single
                // ghost-registration code.
                WaitForm frm = new WaitForm("Repair in progress");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();

                Repair.Current.DoRepair(error);
            
                frm.Hide();
                frm.Dispose();

                if(MessageBox.Show(this,"Repair done - Please run the diagnostic test again to verify the problem has been solved" + Environment.NewLine + Environment.NewLine + "Do you wish to run the test again now?","Repair done",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes) {
                    this._btnRunTestAgain_Click(null,EventArgs.Empty);
                }

            }
            else if(error == UnitTest.UnitTest_ErrorCodes.Environment_Service_COM_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_Service_IISAdmin_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_Service_MSExchangeIS_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_Service_SMTPSVC_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_Service_PellaLor_Not_Running ||
                error == UnitTest.UnitTest_ErrorCodes.Environment_Service_W3SVC_Not_Running) {
                // Service-not-running codes go to the same DoRepair call; each one has its own
                // link in ConvertErrorCodeToText.
                WaitForm frm = new WaitForm("Repair in progress");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();

                Repair.Current.DoRepair(error);
            
                frm.Hide();
                frm.Dispose();

                if(MessageBox.Show(this,"Repair done - Please run the diagnostic test again to verify the problem has been solved" + Environment.NewLine + Environment.NewLine + "Do you wish to run the test again now?","Repair done",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes) {
                    this._btnRunTestAgain_Click(null,EventArgs.Empty);
                }
            }
            else if(error == UnitTest.UnitTest_ErrorCodes.AdminModule_PortAlreadyUsed ||
                error == UnitTest.UnitTest_ErrorCodes.AdminModule_Sink_PortAlreadyUsed ||
                error == UnitTest.UnitTest_ErrorCodes.AdminModule_Service_PortAlreadyUsed) {
                // The three port-in-use codes also go through DoRepair with the same wait form and
                // rerun prompt.
                WaitForm frm = new WaitForm("Repair in progress");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();

                Repair.Current.DoRepair(error);
            
                frm.Hide();
                frm.Dispose();

                if(MessageBox.Show(this,"Repair done - Please run the diagnostic test again to verify the problem has been solved" + Environment.NewLine + Environment.NewLine + "Do you wish to run the test again now?","Repair done",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes) {
                    this._btnRunTestAgain_Click(null,EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Both outputs start null, so a code with no branch below yields a null header and no
        /// lines, and ParseTestResult still adds an empty Failure item for it. Link lines embed
        /// (int)errCode, and every code given a link here has a matching branch in
        /// ReportLink_Click.
        /// </summary>
        private void ConvertErrorCodeToText(UnitTest.UnitTest_ErrorCodes errCode,out string header,out string[] lines) {
            header = null;
            lines = null;

            // Two of the three administration-module codes produce identical text; all three are
            // repaired through DoRepair.
            if(errCode == UnitTest.UnitTest_ErrorCodes.AdminModule_Service_COM_Not_Running) {
                header = "The Administration Module not running";
                lines = new string[] {
                                         "The Administration Module is either not registrered or not running",
                                         "To resolve this issue, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     };
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.AdminModule_Serialize_Exception) {
                header = "Administration Module could not communicate with PellaLor service";
                lines = new string[] {
                                         "The Administration Module cannot communicate properly with the PellaLor service",
                                         "To resolve this issue, please run the Environment test and Licensing test - and fix any issues they may report",
                                         "",
                                         "If this did not resolve the problem, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     };
            }            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_Module_Not_Registered) {
                header = "The Administration Module not running";
                lines = new string[] {
                                         "The Administration Module is either not registrered or not running",
                                         "To resolve this issue, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     };
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_User_Credentials_Process_Error) {
                // Manual steps only, with no link, so this error alone does not set
                // _errorHasSuggestions or trigger the repair prompt.
                header = "PellaLor user account could not be retrieved";
                lines = new string[] {
                                         "The credentials for the PellaLor user account could not be retrieved",
                                         "To resolve the issue, please try the following:",
                                         "1) Open the PellaLor Administration Module",
                                         "2) Go to Administration -> Advanced -> Security",
                                         "3) Enter the credentials in the bottom of the page",
                                         "4) Click 'Save credentials'"
                                     };                
            }           
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_User_Credentials_Validate_Error) {
                header = "PellaLor user account failed to validate";
                lines = new string[] {
                                         "The credentials for the PellaLor user account failed the validation",
                                         "To resolve the issue, please try the following:",
                                         "1) Open Active Directory Users and Computers",
                                         "2) Locate the PellaLor user account",
                                         "3) Verify that the user account is fully functioning",
                                         "4) Reset the password",
                                         "5) Open the PellaLor Administration Module",
                                         "6) Go to Administration -> Advanced -> Security",
                                         "7) Enter the credentials in the bottom of the page",
                                         "8) Click 'Save credentials'"
                                     };      
                
            }   
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_Installation_Service_Error) {
                // Its link leads to the contact-support flow rather than a local repair.
                header = "PellaLor user account failed to validate";
                lines = new string[] {
                                         "The credentials for the PellaLor user account failed the validation",
                                         "Please inspect the error message on the previous page",
                                         "",
                                         "If the issue cannot be resolved locally, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(
                errCode == UnitTest.UnitTest_ErrorCodes.LicTest_InstallationIdMissing ||
                errCode == UnitTest.UnitTest_ErrorCodes.LicTest_InstallationIdNotInPartner) {
                // Both installation ID codes share this text. The link comes before the numbered
                // steps, and the helper run in ReportLink_Click handles both.
                header = "Installation ID missing";

                lines = new string[] {                                    
                                         "The Installation ID is missing or could not be read",
                                         "To resolve the issue, please try the following:",                                         
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                         "1) Click on the following link and complete the registration",
                                         "2) Open the PellaLor Administration Module",
                                         "3) Go to Administration -> Installation details",
                                         "4) Copy the 'Product registration' details",
                                         "5) Send the product registration to support@vendor.example",
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.LicTest_CoreLicense_SignIn_Error) {
                // The three sign-in and update failures share text and send their links to contact
                // support.
                header = "SignIn failed";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with the PellaLor license server",
                                         "To resolve the issue, please try the following:",
                                         "1) Run the connectivity test to see if it may be caused by a network problem",                                         
                                         "",
                                         "If the problem isn't caused by a connectivity problem, please contact PellaLor support by clicking here",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UpdateTest_SignIn_Error) {
                header = "Update Modules failed";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with the PellaLor license server",
                                         "To resolve the issue, please try the following:",
                                         "1) Run the connectivity test to see if it may be caused by a network problem",                                         
                                         "",
                                         "If the problem isn't caused by a connectivity problem, please contact PellaLor support by clicking here",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
                
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UpdateTest_UpdateStatistics_Error) {
                header = "Update Statistics failed";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with the PellaLor license server",
                                         "To resolve the issue, please try the following:",
                                         "1) Run the connectivity test to see if it may be caused by a network problem",                                         
                                         "",
                                         "If the problem isn't caused by a connectivity problem, please contact PellaLor support by clicking here",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
                
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.PellaLor_Service_Error) {
                // The directory and scanner codes below share the same two lines and differ only
                // in the header.
                header = "License: Unknown error occured";
                lines = new string[] {                                    
                                         "The PellaLor service failed in communicating with Active Directory",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UserDirClient_UnknownError) {
                header = "User Directory failed";
                lines = new string[] {                                    
                                         "The PellaLor service failed in communicating with Active Directory",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.GroupDirClient_Command_Communication_Error) {
                header = "Group Directory failed";
                lines = new string[] {                                    
                                         "The PellaLor service failed in communicating with Active Directory",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.DomainDirClient_Command_Communication_Error) {
                header = "Domain Directory failed";
                lines = new string[] {                                    
                                         "The PellaLor service failed in communicating with Active Directory",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.ADScanner_UnknownError) {
                header = "Active Directory: Unknown error occured";
                lines = new string[] {                                    
                                         "The PellaLor service failed in communicating with Active Directory",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
                
            }            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.License_Ghost_Registration) {
                // Ghost registrations get a direct repair link handled by DoRepair.
                header = "Exchange integration failure";
                lines = new string[] {
                                         "The PellaLor service detected one or more Ghost Registrations",
                                         "To resolve the issue, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_ExchangeSystemCheck_Unknown_Error) {
                header = "Exchange integration: Unknown error occured";
                lines = new string[] {
                                         "The PellaLor service experienced an unknown error while checking Exchange integration",
                                         "To resolve the issue, please contact PellaLor support by clicking on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_Module_NetworkException) {
                header = "Exchange integration failure";
                lines = new string[] {
                                         "The PellaLor service failed to integrate into one or more mailbox stores",
                                         "Please contact support by clicking the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Administration_Module_COMPlusException) {
                header = "Exchange integration failure";
                lines = new string[] {
                                         "The PellaLor service experienced an unknown error while integrating into Exchange",
                                         "Please contact support by clicking the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode),
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.License_Connectivity_Error) {
                // Connectivity codes below give advice only, with no link, so they add no
                // suggestion and no repair prompt.
                header = "Connectivity - License TCP/80";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with PellaLor license server",
                                         "Please check any firewall / proxy server which may be blocking the connection."
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Update_Connectivity_Error) {
                header = "Connectivity - Update TCP/80";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with PellaLor update server",
                                         "Please check any firewall / proxy server which may be blocking the connection."
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.License_Connectivity_Warning) {
                header = "Connectivity - TCP/80";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with PellaLor license server",
                                         "Please check any firewall / proxy server which may be blocking the connection."
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.ReputationServerLookup_Error) {
                header = "Connectivity - UDP/2409";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with one or more PellaLor backend servers",
                                         "For maximum performance, please check any firewall / proxy server which may be blocking the connection."
                                     }; 
            }           
            else if(errCode == UnitTest.UnitTest_ErrorCodes.SwitchConfiguration_Error) {
                header = "Connectivity - UDP/2409";
                lines = new string[] {
                                         "The PellaLor service failed to communicate with PellaLor backend servers",
                                         "Please check any firewall / proxy server which may be blocking the connection."
                                     }; 
            }           
            else if(
                errCode == UnitTest.UnitTest_ErrorCodes.AntiMalwareFilter_SpamScan_Command_Communication_Error ||
                errCode == UnitTest.UnitTest_ErrorCodes.AntiMalwareFilter_SpamScan_Unknown_Error ||
                errCode == UnitTest.UnitTest_ErrorCodes.AntiMalwareFilter_SpamScan_MalwareScanUser_Error ||
                errCode == UnitTest.UnitTest_ErrorCodes.CORE_VIRUS_CouldNotGetNextInfected ||
                errCode == UnitTest.UnitTest_ErrorCodes.CORE_VIRUS_CouldNotRetrieveEngineInformation ||
                errCode == UnitTest.UnitTest_ErrorCodes.MimeParser_ParseMimeMessage_Command_Communication_Error) {
                // Six core-engine codes share one text; this and the later core-engine entries
                // advise a reinstall and offer no link.
                header = "Core engine - Antimalware filter";
                lines = new string[] {
                                         "The PellaLor service failed to scan e-mail in the antimalware filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(
                errCode == UnitTest.UnitTest_ErrorCodes.CommunityFilter_FilterMail_Command_Communication_Error) {
                header = "Core engine - Community filter";
                lines = new string[] {
                                         "The PellaLor service failed to classify mail in the community filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(
                errCode == UnitTest.UnitTest_ErrorCodes.CommunityFilter_FilterMail_Unknown_Error) {
                header = "Core engine - Community filter";
                lines = new string[] {
                                         "The PellaLor service failed with an unknown error in the community filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.LanguageFilter_FilterMail_Command_Communication_Error) {
                header = "Core engine - Language filter";
                lines = new string[] {
                                         "The PellaLor service failed to classify mail in the language filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.LanguageFilter_FilterMail_MailMessageLang_Error) {
                header = "Core engine - Language filter";
                lines = new string[] {
                                         "The PellaLor service failed in retrieving the language of the mail in the language filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.LanguageFilter_FilterMail_Unknown_Error) {
                header = "Core engine - Language filter";
                lines = new string[] {
                                         "The PellaLor service failed with an unknown error in the language filter",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.MimeParser_ParseMimeMessage_Unknown_Error) {
                header = "Core engine - MimeParser";
                lines = new string[] {
                                         "The PellaLor service failed in parsing the mail in the mime parser",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.RuleEngine_FilterMail_Command_Communication_Error) {
                header = "Core engine - Rule engine";
                lines = new string[] {
                                         "The PellaLor service failed to classify mail in the rule engine",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.RuleEngine_FilterMail_RuleActionType_Error) {
                header = "Core engine - Rule engine";
                lines = new string[] {
                                         "The PellaLor service failed to retrieve the correct state of the mail in the rule engine",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.RuleEngine_FilterMail_Unknown_Error) {
                header = "Core engine - Rule engine";
                lines = new string[] {
                                         "The PellaLor service failed with an unknown error in the rule engine",
                                         "Please try to repair the PellaLor Exchange Installation or uninstall/reinstall"     
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_ExchangeInformation_Error) {
                header = "Exchange information";
                lines = new string[] {
                                         "The SystemDiagnostics failed to retrieve information regarding the Exchange server",
                                         "Please contact support by clicking the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_COM_Not_Running) {
                // Each service-not-running code gets a one-click link; ReportLink_Click routes all
                // six to DoRepair.
                header = "COMSysApp service not running";
                lines = new string[] {
                                         "The service COMSysApp isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_IISAdmin_Not_Running) {
                header = "IISAdmin service not running";
                lines = new string[] {
                                         "The service IISAdmin isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_MSExchangeIS_Not_Running) {
                // Shorter link text than its siblings, but it is parsed the same way and carries
                // the same code value.
                header = "MSExchangeIS service not running";
                lines = new string[] {
                                         "The service MSExchangeIS isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here][VALUE={0}]",(int)errCode)
                                     }; 
            }
            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_SMTPSVC_Not_Running) {
                header = "SMTPSVC service not running";
                lines = new string[] {
                                         "The service SMTPSVC isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_PellaLor_Not_Running) {
                header = "PellaLor service not running";
                lines = new string[] {
                                         "The service PellaLor isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_W3SVC_Not_Running) {
                header = "W3SVC service not running";
                lines = new string[] {
                                         "The service W3SVC isn't running",
                                         "To start the service, please click on the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }      
            else if(errCode == UnitTest.UnitTest_ErrorCodes.Environment_Service_Unknown_Error) {
                // Lists the services to check by hand; with no link, the only action left on this
                // result is contacting support.
                header = "Environment service - unknown error occured";
                lines = new string[] {
                                         "The Environment Test failed failed with an unknown error in the rule engine",
                                         "Please verify that the following services is running",
                                         "",
                                         "COM+ System Application",
                                         "IIS Admin Service",
                                         "Microsoft Exchange Informatino Store",
                                         "Simple Mail Transfer Protocol (SMTP)",
                                         "PellaLor",
                                         "World Wide Web Publishing Service"
                                     }; 
            }                                                                                      
            else if(errCode == UnitTest.UnitTest_ErrorCodes.AdminModule_PortAlreadyUsed) {
                // The three port-in-use codes get repair links that ReportLink_Click routes to
                // DoRepair.
                header = "PellaLor Administration Module port already in use";
                lines = new string[] {
                                         "The Network Port for the Administration Module is already in use",
                                         "To resolve this issue, please click on the following link",                                         
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.AdminModule_Sink_PortAlreadyUsed) {
                header = "PellaLor Sink port already in use";
                lines = new string[] {
                                         "The Network Port for the Sink communication is already in use",
                                         "To resolve this issue, please click on the following link",                                         
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.AdminModule_Service_PortAlreadyUsed) {
                header = "PellaLor Sink port already in use";
                lines = new string[] {
                                         "The Network Port for the Service communication is already in use",
                                         "To resolve this issue, please click on the following link",                                         
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UpdateTest_CoreAvailable_Info) {
                // Update-available codes give manual steps. Like every code, they appear as
                // Failure items because ParseTestResult adds all codes with that status.
                header = "Update - Core update available";
                lines = new string[] {
                                         "The Update Test found an update available for the installation",
                                         "To receive this update, please do the following:",
                                         "1) Open the Administration Module",
                                         "2) Navigate to Administration -> Update",
                                         "3) Click 'Check for update' below 'Check for available update to Core'",
                                         "4) Follow the on-screen instructions",
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UpdateTest_SemAvailable_Info) {
                header = "Update - SEM update available";
                lines = new string[] {
                                         "The Update Test found an update available for the installation",
                                         "To receive this update, please do the following:",
                                         "1) Open the Administration Module",
                                         "2) Navigate to Administration -> Update",
                                         "3) Click 'Check for update' below 'Check for available update to PellaLor Exchange Module'",
                                         "4) Follow the on-screen instructions",
                                     }; 
            }
            else if(errCode == UnitTest.UnitTest_ErrorCodes.UpdateTest_OWAAvailable_Info) {
                header = "Update - OWA update available";
                lines = new string[] {
                                         "The System Diagnostic found an update available for the installation",
                                         "To receive this update, please do the following:",
                                         "1) Open the Administration Module",
                                         "2) Navigate to Administration -> Update",
                                         "3) Click 'Check for update' below 'Check for available update to OWA Toolbar'",
                                         "4) Follow the on-screen instructions",
                                     }; 
            }
            
            else if(errCode == UnitTest.UnitTest_ErrorCodes.OWA_Plugin_Error) {
                // The plugin issue is routed to contact support through its link.
                header = "OWA plugin";
                lines = new string[] {                                            
                                         "The System Diagnostic found a possible integration issue with your OWA Plugin",
                                         "Please contact support by clicking the following link",
                                         String.Format("[TEXT=Click here to correct this error now][VALUE={0}]",(int)errCode)
                                     };
            }
        }

        /// <summary>
        /// With no suggestions the mail form opens at once; otherwise the user must confirm first.
        /// The form is shown modally and disposed by using, and focus then goes to Finish.
        /// </summary>
        private void _btnContactSupport_Click(object sender, EventArgs e) {
            _tipMessage.Hide();
            _tipMessage2.Hide();
            if(!_errorHasSuggestions || (_errorHasSuggestions && MessageBox.Show(this,"Please try the suggested repair methods listed (click the \"Click here\" links) before contacting support" + Environment.NewLine + Environment.NewLine + "Do you still want to contact PellaLor support?","Contact PellaLor support?",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)) {
                using (MailForm frm = new MailForm()) {
                    frm.ShowDialog(this);
                }
                _btnFinish.Focus();
            }
        }

        /// <summary>
        /// Forces page 1 before pressing Next, so the validation, clearing and page-2 start run
        /// just as on a first run, even from page 3.
        /// </summary>
        private void _btnRunTestAgain_Click(object sender, EventArgs e) {
            _currentPage = 1;
            _btnNext_Click(null,EventArgs.Empty);
        }

        /// <summary>
        /// Writes the embedded registry script to %TEMP%\fulllog.reg, for example
        /// "C:\Temp\fulllog.reg", imports it and deletes the file before and after. Any failure,
        /// including a failed extract, shows its message and stack trace.
        /// </summary>
        private void _btnEnableLogging_Click(object sender, EventArgs e) {
            string tmpFile = Environment.GetEnvironmentVariable("TEMP") + "\\fulllog.reg";                        
            try {
                if(File.Exists(tmpFile)) {
                    File.Delete(tmpFile);
                }
                if(ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.FullLog.reg",tmpFile)) {
                    RegistryHelper.ImportKey(tmpFile);
                    MessageBox.Show(this,"Logging has been enabled in PellaLor Exchange Module");
                }
                else {
                    // A failed extract is raised as an exception so the single catch below reports
                    // it like any other error.
                    throw new Exception("Could not extract resource");
                }
            }
            catch(Exception ex) {
                MessageBox.Show(this,"An error occured: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally {
                // Cleanup errors are ignored, so a locked temp file cannot hide the outcome
                // already shown to the user.
                try {
                    if(File.Exists(tmpFile)) {
                        File.Delete(tmpFile);
                    }
                }
                catch{}
            }
        }

        /// <summary>
        /// Shows a wait form while the service is stopped and then started again, both on the UI
        /// thread. Any exception is reported with its stack trace instead of the success message.
        /// </summary>
        private void _btnRestartPellaLor_Click(object sender, EventArgs e) {
            try {
                WaitForm frm = new WaitForm("Restarting PellaLor service");
                frm.Message = "Please wait ...";
                frm.Show();
                frm.Refresh();
                Application.DoEvents();

                ServiceHelper.StopPellaLorService();
                HelperFunctions.StartSEMService();

                frm.Hide();
                frm.Dispose();

                MessageBox.Show(this,"The PellaLor service has been restarted");
            }
            catch(Exception ex) {
                MessageBox.Show(this,"An unknown error occured: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
