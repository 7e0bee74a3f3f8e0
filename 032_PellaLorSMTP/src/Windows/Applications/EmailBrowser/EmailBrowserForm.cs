/*
 * Lets an operator pause the SMTP service's outbound or inbound queue, browse the mail files left
 * in that queue's folder and read the sender, recipients and raw text of a selected mail. Execute
 * loads the configuration and text resources, sets localized captions and runs the form. The pause
 * and resume buttons go through ExecuteQueueCommand, which calls the service's IPC admin
 * interface, sets the paused flag for that queue, toggles the buttons and reloads the list.
 * LoadEmails lists files only for the selected tab's queue while this form has it paused, and the
 * display methods index the shared _fileGuids list by list box selection. Closing the form resumes
 * any queue it left paused, and errors are appended to a log file.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Data;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Policy;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Administration.Client;
using PellaLor.SMTP.Resources.Text;


namespace PellaLor.SMTP.Windows.Applications.EmailBrowser {
    /// <summary>
    /// Acts both as the application entry point, run through Execute, and as the provider of its
    /// own text section, so the browser and its localized captions live in one type.
    /// </summary>
    public class EmailBrowserForm : System.Windows.Forms.Form, IApplicationEntryPoint, ISMTPTextSection
    {
        private const string APPLICATION_NAME = "EmailBrowser";
        private const string LOG_FILE_PATH = "LogEmailBrowser.log";
        /// <summary>
        /// Both tab indexes must match the order the pages are added to _tcTabs, outbound first and
        /// inbound second, because LoadEmails and the display methods compare SelectedIndex against
        /// them.
        /// </summary>
        private const int OUTBOUND_QUEUE_TAB_INDEX = 0;
        private const int INBOUND_QUEUE_TAB_INDEX = 1;
        private const string TEXT_SECTION = "SMTPEmailBrowser";

        /// <summary>
        /// Each text ID is an index into TEXT, whose entry GetText uses as the default, so an ID
        /// must match the position of its string; for example TextIDPause is 6 and TEXT[6] is
        /// "Pause".
        /// </summary>
        private const int TextIDNoDataFound = 0;
        private const int TextIDUnableToConnect = 1;
        private const int TextIDOutboundQueuePaused = 2;
        private const int TextIDOutboundQueueResumed = 3;
        private const int TextIDInboundQueuePaused = 4;
        private const int TextIDInboundQueueResumed = 5;
        private const int TextIDPause = 6;
        private const int TextIDResume = 7;
        private const int TextIDMailFrom = 8;
        private const int TextIDMailTo = 9;
        private const int TextIDOutboundQueue = 10;
        private const int TextIDInboundQueue = 11;
        private const int TextIDRefresh = 12;
        private const int TextIDInfo = 13;
        private const int TextIDEmaiBrowser = 14;

        /// <summary>
        /// Default strings in text ID order; a new string has to be appended with the next ID,
        /// since inserting one would shift every later ID onto the wrong text.
        /// </summary>
        private static readonly string[] TEXT = new string[]
        {
            "No data found",
            "Unable to connect to |SERVICENAME|. Service is not running.",
            "Outbound queue paused",
            "Outbound queue resumed",
            "Inbound queue paused",
            "Inbound queue resumed",
            "Pause",
            "Resume",
            "Mail from:",
            "Mail to:",
            "Outbound queue",
            "Inbound queue",
            "Refresh",
            "Info:",
            "Email Browser"
        };

        private System.ComponentModel.IContainer components;
        private GlassButton _btnPauseOutbound;
        private GlassButton _btnResumeOutbound;
        private System.Windows.Forms.RichTextBox _rtbEmailContent;
        private System.Windows.Forms.Label _txtMailFrom;
        private System.Windows.Forms.Label _txtMailTo;
        private System.Windows.Forms.Label _lblMailFrom;
        private System.Windows.Forms.Label _lblMailTo;
        private System.Windows.Forms.TabControl _tcTabs;
        private System.Windows.Forms.TabPage _tpOutboundQUeue;
        private System.Windows.Forms.ListBox _lbOutbound;
        private System.Windows.Forms.TabPage _tpInbound;
        private System.Windows.Forms.ListBox _lbInbound;
        private GlassButton _btnResumeInbound;
        private GlassButton _btnPauseInbound;
        private System.Windows.Forms.Label _lblInfoText;
        private GlassButton _btnRefreshOutboundQueue;
        private GlassButton _btnRefreshInboundQueue;
        private System.Windows.Forms.Label _txtInfo;
        private XPPanel xpPanel1;

        /// <summary>
        /// Queue folders set in the constructor; LoadEmails lists their files and the display
        /// methods pass them to TransactionDataProvider.
        /// </summary>
        private string PATH_OUTBOUND;
        private string PATH_INBOUND;
        private bool _showSplashScreen;
        private bool _showExceptionWarning;
        /// <summary>
        /// Checked in Dispose to decide whether the process-wide singletons and task timer are torn
        /// down.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set only after the service call in ExecuteQueueCommand returns; these flags gate listing
        /// and display and tell FormClosing which queues to resume.
        /// </summary>
        private bool _outboundQueuePaused;
        private bool _inboundQueuePaused;
        private int _languageID;
        /// <summary>
        /// Base names from the last LoadEmails, in the same order as the list box items built from
        /// them, so a list box SelectedIndex can index this list directly.
        /// </summary>
        private List<string> _fileGuids;

        /// <summary>
        /// The form with its controls, over the folders the service's queues keep their mails in by default (under the
        /// installation's work folder).
        /// </summary>
        public EmailBrowserForm()
        {
            // Default language ID that GetText uses until LanguageID is assigned.
            _languageID = 2057;
            InitializeComponent();
            // Both paths hang off Configuration.WorkPath; a work path of "C:\Work" gives
            // "C:\Work\Queue\Outbound" and "C:\Work\Queue\Inbound".
            PATH_OUTBOUND = Path.Combine(Configuration.WorkPath, "Queue\\Outbound");
            PATH_INBOUND = Path.Combine(Configuration.WorkPath, "Queue\\Inbound");
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // When Started is false, the shared singletons and timer are left alone and only the
            // form's own components are released.
            if (Started)
            {
                SingletonDisposer.Current.Dispose();

                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout and event wiring; the captions set here are placeholders that
        /// SetControlsNames replaces with localized text.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailBrowserForm));
            this._rtbEmailContent = new System.Windows.Forms.RichTextBox();
            this._txtMailFrom = new System.Windows.Forms.Label();
            this._txtMailTo = new System.Windows.Forms.Label();
            this._lblMailFrom = new System.Windows.Forms.Label();
            this._lblMailTo = new System.Windows.Forms.Label();
            this._tcTabs = new System.Windows.Forms.TabControl();
            this._tpOutboundQUeue = new System.Windows.Forms.TabPage();
            this._btnRefreshOutboundQueue = new GlassButton();
            this._lbOutbound = new System.Windows.Forms.ListBox();
            this._btnPauseOutbound = new GlassButton();
            this._btnResumeOutbound = new GlassButton();
            this._tpInbound = new System.Windows.Forms.TabPage();
            this._btnRefreshInboundQueue = new GlassButton();
            this._btnResumeInbound = new GlassButton();
            this._lbInbound = new System.Windows.Forms.ListBox();
            this._btnPauseInbound = new GlassButton();
            this._lblInfoText = new System.Windows.Forms.Label();
            this._txtInfo = new System.Windows.Forms.Label();
            this.xpPanel1 = new XPPanel();
            this._tcTabs.SuspendLayout();
            this._tpOutboundQUeue.SuspendLayout();
            this._tpInbound.SuspendLayout();
            this.xpPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _rtbEmailContent
            // 
            this._rtbEmailContent.Font = new System.Drawing.Font("Arial", 8.75F);
            this._rtbEmailContent.Location = new System.Drawing.Point(261, 79);
            this._rtbEmailContent.Name = "_rtbEmailContent";
            this._rtbEmailContent.Size = new System.Drawing.Size(602, 454);
            this._rtbEmailContent.TabIndex = 3;
            this._rtbEmailContent.Text = "";
            // 
            // _txtMailFrom
            // 
            this._txtMailFrom.AutoSize = true;
            this._txtMailFrom.BackColor = System.Drawing.Color.Transparent;
            this._txtMailFrom.Font = new System.Drawing.Font("Arial", 8.75F);
            this._txtMailFrom.Location = new System.Drawing.Point(265, 36);
            this._txtMailFrom.Name = "_txtMailFrom";
            this._txtMailFrom.Size = new System.Drawing.Size(60, 15);
            this._txtMailFrom.TabIndex = 4;
            this._txtMailFrom.Text = "Mail from:";
            // 
            // _txtMailTo
            // 
            this._txtMailTo.AutoSize = true;
            this._txtMailTo.BackColor = System.Drawing.Color.Transparent;
            this._txtMailTo.Font = new System.Drawing.Font("Arial", 8.75F);
            this._txtMailTo.Location = new System.Drawing.Point(280, 49);
            this._txtMailTo.Name = "_txtMailTo";
            this._txtMailTo.Size = new System.Drawing.Size(45, 15);
            this._txtMailTo.TabIndex = 5;
            this._txtMailTo.Text = "Mail to:";
            // 
            // _lblMailFrom
            // 
            this._lblMailFrom.BackColor = System.Drawing.Color.Transparent;
            this._lblMailFrom.Font = new System.Drawing.Font("Arial", 8.75F);
            this._lblMailFrom.Location = new System.Drawing.Point(323, 36);
            this._lblMailFrom.Name = "_lblMailFrom";
            this._lblMailFrom.Size = new System.Drawing.Size(515, 18);
            this._lblMailFrom.TabIndex = 6;
            this._lblMailFrom.Text = "_lblMailFrom";
            // 
            // _lblMailTo
            // 
            this._lblMailTo.BackColor = System.Drawing.Color.Transparent;
            this._lblMailTo.Font = new System.Drawing.Font("Arial", 8.75F);
            this._lblMailTo.Location = new System.Drawing.Point(323, 51);
            this._lblMailTo.Name = "_lblMailTo";
            this._lblMailTo.Size = new System.Drawing.Size(515, 13);
            this._lblMailTo.TabIndex = 7;
            this._lblMailTo.Text = "_lblMailTo";
            // 
            // _tcTabs
            // 
            this._tcTabs.Controls.Add(this._tpOutboundQUeue);
            this._tcTabs.Controls.Add(this._tpInbound);
            this._tcTabs.Font = new System.Drawing.Font("Arial", 8.75F);
            this._tcTabs.Location = new System.Drawing.Point(3, 36);
            this._tcTabs.Name = "_tcTabs";
            this._tcTabs.SelectedIndex = 0;
            this._tcTabs.Size = new System.Drawing.Size(256, 497);
            this._tcTabs.TabIndex = 8;
            this._tcTabs.SelectedIndexChanged += new System.EventHandler(this._tcTabs_SelectedIndexChanged);
            // 
            // _tpOutboundQUeue
            // 
            this._tpOutboundQUeue.BackColor = System.Drawing.Color.Transparent;
            this._tpOutboundQUeue.Controls.Add(this._btnRefreshOutboundQueue);
            this._tpOutboundQUeue.Controls.Add(this._lbOutbound);
            this._tpOutboundQUeue.Controls.Add(this._btnPauseOutbound);
            this._tpOutboundQUeue.Controls.Add(this._btnResumeOutbound);
            this._tpOutboundQUeue.Location = new System.Drawing.Point(4, 24);
            this._tpOutboundQUeue.Name = "_tpOutboundQUeue";
            this._tpOutboundQUeue.Padding = new System.Windows.Forms.Padding(3);
            this._tpOutboundQUeue.Size = new System.Drawing.Size(248, 469);
            this._tpOutboundQUeue.TabIndex = 0;
            this._tpOutboundQUeue.Text = "Outbound queue";
            // 
            // _btnRefreshOutboundQueue
            // 
            this._btnRefreshOutboundQueue.Location = new System.Drawing.Point(168, 6);
            this._btnRefreshOutboundQueue.Name = "_btnRefreshOutboundQueue";
            this._btnRefreshOutboundQueue.Size = new System.Drawing.Size(75, 23);
            this._btnRefreshOutboundQueue.TabIndex = 10;
            this._btnRefreshOutboundQueue.Text = "Refresh";
            this._btnRefreshOutboundQueue.Click += new System.EventHandler(this._btnRefreshOutboundQueue_Click);
            // 
            // _lbOutbound
            // 
            this._lbOutbound.FormattingEnabled = true;
            this._lbOutbound.ItemHeight = 15;
            this._lbOutbound.Location = new System.Drawing.Point(0, 45);
            this._lbOutbound.Name = "_lbOutbound";
            this._lbOutbound.Size = new System.Drawing.Size(248, 424);
            this._lbOutbound.TabIndex = 0;
            this._lbOutbound.Click += new System.EventHandler(this._lbOutbound_Click);
            // 
            // _btnPauseOutbound
            // 
            this._btnPauseOutbound.Location = new System.Drawing.Point(6, 6);
            this._btnPauseOutbound.Name = "_btnPauseOutbound";
            this._btnPauseOutbound.Size = new System.Drawing.Size(75, 23);
            this._btnPauseOutbound.TabIndex = 0;
            this._btnPauseOutbound.Text = "Pause";
            this._btnPauseOutbound.Click += new System.EventHandler(this._btnPauseOutboundQueue_Click);
            // 
            // _btnResumeOutbound
            // 
            this._btnResumeOutbound.Location = new System.Drawing.Point(87, 6);
            this._btnResumeOutbound.Name = "_btnResumeOutbound";
            this._btnResumeOutbound.Size = new System.Drawing.Size(75, 23);
            this._btnResumeOutbound.TabIndex = 1;
            this._btnResumeOutbound.Text = "Resume";
            this._btnResumeOutbound.Click += new System.EventHandler(this._btnResumeOutboundQueue_Click);
            // 
            // _tpInbound
            // 
            this._tpInbound.Controls.Add(this._btnRefreshInboundQueue);
            this._tpInbound.Controls.Add(this._btnResumeInbound);
            this._tpInbound.Controls.Add(this._lbInbound);
            this._tpInbound.Controls.Add(this._btnPauseInbound);
            this._tpInbound.Location = new System.Drawing.Point(4, 24);
            this._tpInbound.Name = "_tpInbound";
            this._tpInbound.Padding = new System.Windows.Forms.Padding(3);
            this._tpInbound.Size = new System.Drawing.Size(248, 469);
            this._tpInbound.TabIndex = 1;
            this._tpInbound.Text = "InboundQueue";
            this._tpInbound.UseVisualStyleBackColor = true;
            // 
            // _btnRefreshInboundQueue
            // 
            this._btnRefreshInboundQueue.Location = new System.Drawing.Point(168, 6);
            this._btnRefreshInboundQueue.Name = "_btnRefreshInboundQueue";
            this._btnRefreshInboundQueue.Size = new System.Drawing.Size(75, 23);
            this._btnRefreshInboundQueue.TabIndex = 11;
            this._btnRefreshInboundQueue.Text = "Refresh";
            this._btnRefreshInboundQueue.Click += new System.EventHandler(this._btnRefreshInboundQueue_Click);
            // 
            // _btnResumeInbound
            // 
            this._btnResumeInbound.Location = new System.Drawing.Point(87, 6);
            this._btnResumeInbound.Name = "_btnResumeInbound";
            this._btnResumeInbound.Size = new System.Drawing.Size(75, 23);
            this._btnResumeInbound.TabIndex = 10;
            this._btnResumeInbound.Text = "Resume";
            this._btnResumeInbound.Click += new System.EventHandler(this._btnUnfreezeInbound_Click);
            // 
            // _lbInbound
            // 
            this._lbInbound.FormattingEnabled = true;
            this._lbInbound.ItemHeight = 15;
            this._lbInbound.Location = new System.Drawing.Point(0, 45);
            this._lbInbound.Name = "_lbInbound";
            this._lbInbound.Size = new System.Drawing.Size(248, 424);
            this._lbInbound.TabIndex = 0;
            this._lbInbound.Click += new System.EventHandler(this._lbInbound_Click);
            // 
            // _btnPauseInbound
            // 
            this._btnPauseInbound.Location = new System.Drawing.Point(6, 6);
            this._btnPauseInbound.Name = "_btnPauseInbound";
            this._btnPauseInbound.Size = new System.Drawing.Size(75, 23);
            this._btnPauseInbound.TabIndex = 9;
            this._btnPauseInbound.Text = "Pause";
            this._btnPauseInbound.Click += new System.EventHandler(this._btnFreezeInbound_Click);
            // 
            // _lblInfoText
            // 
            this._lblInfoText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblInfoText.Font = new System.Drawing.Font("Arial", 8.75F);
            this._lblInfoText.Location = new System.Drawing.Point(51, 536);
            this._lblInfoText.Name = "_lblInfoText";
            this._lblInfoText.Size = new System.Drawing.Size(812, 37);
            this._lblInfoText.TabIndex = 9;
            this._lblInfoText.Text = "label3";
            // 
            // _txtInfo
            // 
            this._txtInfo.BackColor = System.Drawing.Color.Transparent;
            this._txtInfo.Font = new System.Drawing.Font("Arial", 8.75F);
            this._txtInfo.Location = new System.Drawing.Point(13, 537);
            this._txtInfo.Name = "_txtInfo";
            this._txtInfo.Size = new System.Drawing.Size(32, 23);
            this._txtInfo.TabIndex = 10;
            this._txtInfo.Text = "Info:";
            // 
            // xpPanel1
            // 
            this.xpPanel1.BackgroundGradiant = true;
            this.xpPanel1.BackgroundImage = null;
            this.xpPanel1.Border = true;
            this.xpPanel1.BorderColor = System.Drawing.SystemColors.ActiveCaption;
            this.xpPanel1.BorderWidth = 1;
            this.xpPanel1.Caption = true;
            this.xpPanel1.CaptionBeginColor = System.Drawing.Color.FromArgb(255, 225, 155);
            this.xpPanel1.CaptionEndColor = System.Drawing.Color.FromArgb(255, 165, 78);
            this.xpPanel1.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.xpPanel1.CaptionHeight = 24;
            this.xpPanel1.CaptionText = "Email Browser";
            this.xpPanel1.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
            this.xpPanel1.CaptionTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.xpPanel1.Controls.Add(this._txtInfo);
            this.xpPanel1.Controls.Add(this._lblInfoText);
            this.xpPanel1.Controls.Add(this._lblMailTo);
            this.xpPanel1.Controls.Add(this._lblMailFrom);
            this.xpPanel1.Controls.Add(this._txtMailTo);
            this.xpPanel1.Controls.Add(this._txtMailFrom);
            this.xpPanel1.Controls.Add(this._rtbEmailContent);
            this.xpPanel1.Controls.Add(this._tcTabs);
            this.xpPanel1.Font = new System.Drawing.Font("Arial", 14F);
            this.xpPanel1.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.xpPanel1.GradientEnd = System.Drawing.SystemColors.InactiveCaption;
            this.xpPanel1.GradientStart = System.Drawing.SystemColors.InactiveCaptionText;
            this.xpPanel1.IconVisible = false;
            this.xpPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpPanel1.Name = "xpPanel1";
            this.xpPanel1.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
            this.xpPanel1.PanelIcon = null;
            this.xpPanel1.Size = new System.Drawing.Size(868, 577);
            this.xpPanel1.Style = XPPanel.BorderStyleEnum.Flat;
            this.xpPanel1.TabIndex = 11;
            this.xpPanel1.TextAntialias = true;
            // 
            // EmailBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 577);
            this.Controls.Add(this.xpPanel1);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(876, 604);
            this.MinimumSize = new System.Drawing.Size(876, 604);
            this.Name = "EmailBrowserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EmailBrowserForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EmailBrowserForm_FormClosing);
            this._tcTabs.ResumeLayout(false);
            this._tpOutboundQUeue.ResumeLayout(false);
            this._tpInbound.ResumeLayout(false);
            this.xpPanel1.ResumeLayout(false);
            this.xpPanel1.PerformLayout();
            this.ResumeLayout(false);
        }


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
        /// Always reports the email browser type, whatever instance is created.
        /// </summary>
        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return ApplicationTypeEnum.EmailBrowser;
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
                _languageID = value;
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
        /// Commands handled by the switch in ExecuteQueueCommand, one per pause or resume button.
        /// </summary>
        public enum QueueCommandEnum : byte
        {
            PauseOutboundQueue = 0, ResumeOutboundQueue = 1, PauseInboundQueue = 2, ResumeInboundQueue = 3
        }


        /// <summary>
        /// Order matters: the configuration file is set before the bootstrapper and text lookups,
        /// and captions are set before the form is shown; returns 0 once the form has closed.
        /// </summary>
        public int Execute(string[] args)
        {
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");

            // Points settings at the config file next to the running assembly, e.g. "X.exe" is
            // read from "X.exe.config".
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

            SMTPTextResourceBootstrapper bootstrapper = new SMTPTextResourceBootstrapper();
            // Loads the text resources that GetText reads, so it has to run before
            // SetControlsNames.
            bootstrapper.RunBootstrapper();

            SetControlsNames();

            Application.EnableVisualStyles();
            Application.DoEvents();
            // Blocks until the form closes, so the return below runs only after FormClosing.
            Application.Run(this);

            return 0;
        }


        public bool Started
        {
            get
            {
                return _started;
            }
            set
            {
                _started = value;
            }
        }


        private void _btnFreezeInbound_Click(object sender, System.EventArgs e)
        {
            ExecuteQueueCommand(QueueCommandEnum.PauseInboundQueue);
        }


        private void _btnUnfreezeInbound_Click(object sender, System.EventArgs e)
        {
            ExecuteQueueCommand(QueueCommandEnum.ResumeInboundQueue);
        }


        /// <summary>
        /// Fills every visible caption from GetText for the current _languageID; changing
        /// LanguageID later does not relabel the form unless this runs again.
        /// </summary>
        private void SetControlsNames()
        {
            _btnPauseOutbound.Text = GetText(_languageID, TextIDPause);
            _btnResumeOutbound.Text = GetText(_languageID, TextIDResume);
            _txtMailFrom.Text = GetText(_languageID, TextIDMailFrom);
            _txtMailTo.Text = GetText(_languageID, TextIDMailTo);
            _tpOutboundQUeue.Text = GetText(_languageID, TextIDOutboundQueue);
            _tpInbound.Text = GetText(_languageID, TextIDInboundQueue);
            _btnResumeInbound.Text = GetText(_languageID, TextIDResume);
            _btnPauseInbound.Text = GetText(_languageID, TextIDPause);
            _btnRefreshOutboundQueue.Text = GetText(_languageID, TextIDRefresh);
            _btnRefreshInboundQueue.Text = GetText(_languageID, TextIDRefresh);
            _txtInfo.Text = GetText(_languageID, TextIDInfo);
            this.Text = GetText(_languageID, TextIDEmaiBrowser);
            xpPanel1.CaptionText = GetText(_languageID, TextIDEmaiBrowser);
        }


        private void ExecuteQueueCommand(QueueCommandEnum queueCmd)
        {
            PellaLor.SMTP.Web.Controls.Administration.IAdminInteraction adminInteraction = null;
            string _msg = string.Empty;

            try
            {
                // Takes the shared admin client from the IPC factory and casts it to the SMTP
                // admin interface used for the queue calls.
                adminInteraction = (PellaLor.SMTP.Web.Controls.Administration.IAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, 
                    IPCAdministrationClientInteractionConfiguration, SMTPClientAdministrationInterface>.Current;

                switch(queueCmd)
                {
                    case QueueCommandEnum.PauseOutboundQueue:
                        // The service call comes first, so if it throws, the flag, buttons and
                        // message below keep their earlier state.
                        adminInteraction.PauseOutboundQueue();
                        _outboundQueuePaused = true;
                        // Refresh is enabled only while a queue is paused, because LoadEmails
                        // lists nothing for a running queue.
                        _btnResumeOutbound.Enabled = true;
                        _btnPauseOutbound.Enabled = false;
                        _btnRefreshOutboundQueue.Enabled = true;
                        _msg = GetText(_languageID, TextIDOutboundQueuePaused);
                        break;

                    case QueueCommandEnum.ResumeOutboundQueue:
                        adminInteraction.ResumeOutboundQueue();
                        _outboundQueuePaused = false;
                        _btnResumeOutbound.Enabled = false;
                        _btnPauseOutbound.Enabled = true;
                        _btnRefreshOutboundQueue.Enabled = false;
                        _msg = GetText(_languageID, TextIDOutboundQueueResumed);
                        break;

                    case QueueCommandEnum.PauseInboundQueue:
                        adminInteraction.PauseInboundQueue();
                        _inboundQueuePaused = true;
                        _btnPauseInbound.Enabled = false;
                        _btnResumeInbound.Enabled = true;
                        _btnRefreshInboundQueue.Enabled = true;
                        _msg = GetText(_languageID, TextIDInboundQueuePaused);
                        break;

                    case QueueCommandEnum.ResumeInboundQueue:
                        adminInteraction.ResumeInboundQueue();
                        _inboundQueuePaused = false;
                        _btnPauseInbound.Enabled = true;
                        _btnResumeInbound.Enabled = false;
                        _btnRefreshInboundQueue.Enabled = false;
                        _msg = GetText(_languageID, TextIDInboundQueueResumed);
                        break;

                }
                // The status line is set only on success; on failure it keeps its previous text.
                _lblInfoText.Text = _msg;
                // After a pause this fills the list for the selected tab; after a resume it leaves
                // the lists empty.
                LoadEmails();
            }
            catch (System.Runtime.Remoting.RemotingException remex)
            {
                MessageBox.Show(GetText(_languageID, TextIDUnableToConnect), "Error message");
                LogException(remex, false);
            }
            catch (Exception ex)
            {
                // Other errors are logged and shown only when _showExceptionWarning is set.
                LogException(ex, _showExceptionWarning);
            }
            finally
            {
                if (adminInteraction != null)
                {
                    // Clears only this local reference; the factory's shared client is not
                    // disposed here.
                    adminInteraction = null;
                }
            }
        }


        /// <summary>
        /// Hands out this form's section name and default strings to a caller.
        /// </summary>
        public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
        {
            textSection = TEXT_SECTION;
            text = TEXT;
        }

        ///<param name="textID">This is zero based index.</param>
        internal static string GetText(int languageID, int textID)
        {
            // Looks the text up in this form's section with TEXT[textID] as the default; an ID
            // outside 0 to 14 throws IndexOutOfRangeException before the lookup.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only the unable-to-connect text gets the service name formatted into it.
            if (textID == TextIDUnableToConnect)
            {
                text = string.Format(text, "PellaLor Mail Gateway");
            }

            return text;
        }


        private void _btnRefreshInboundQueue_Click(object sender, System.EventArgs e)
        {
            LoadEmails();
        }


        /// <summary>
        /// Like the inbound refresh, this reloads whichever tab is selected, not a fixed queue.
        /// </summary>
        private void _btnRefreshOutboundQueue_Click(object sender, System.EventArgs e)
        {
            LoadEmails();        
        }


        /// <summary>
        /// Resumes every queue this form paused so the service is not left paused after the browser
        /// exits; ExecuteQueueCommand reports its own errors.
        /// </summary>
        private void EmailBrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_outboundQueuePaused)
            {
                try
                {
                    ExecuteQueueCommand(QueueCommandEnum.ResumeOutboundQueue);
                }
                catch
                {
                }
            }

            if (_inboundQueuePaused)
            {
                try
                {
                    ExecuteQueueCommand(QueueCommandEnum.ResumeInboundQueue);
                }
                catch
                {
                }
            }
        }


        private void _lbOutbound_Click(object sender, System.EventArgs e)
        {
            displayOutboundQueueEmail();
        }


        private void _lbInbound_Click(object sender, System.EventArgs e)
        {
            displayInboundQueueEmail();
        }


        /// <summary>
        /// Switching tabs reloads, which empties the other tab's list and keeps _fileGuids in step
        /// with the visible one.
        /// </summary>
        private void _tcTabs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LoadEmails();
        }


        /// <summary>
        /// Both lists are cleared first, so a running queue or an unknown tab leaves them empty
        /// when the method returns early.
        /// </summary>
        private void LoadEmails()
        {
            int selectedTab = _tcTabs.SelectedIndex;
            _lbOutbound.Items.Clear();
            _lbInbound.Items.Clear();
            string queuePath = string.Empty;

            try
            {
                // Example: the outbound tab is selected and the outbound queue is paused, so
                // PATH_OUTBOUND is listed; if that queue is running, nothing is listed.
                if (selectedTab == OUTBOUND_QUEUE_TAB_INDEX && _outboundQueuePaused)
                {
                    queuePath = PATH_OUTBOUND;
                }
                else if (selectedTab == INBOUND_QUEUE_TAB_INDEX && _inboundQueuePaused)
                {
                    queuePath = PATH_INBOUND;
                }
                else
                {
                    return;
                }

                // Only files directly in the queue folder are read, with any extension.
                string[] files = Directory.GetFiles(queuePath, "*.*", SearchOption.TopDirectoryOnly);
                // Replaces the shared list, so later selections index the new file set.
                _fileGuids = GetFileGuidNames(files);

                if (selectedTab == OUTBOUND_QUEUE_TAB_INDEX)
                {
                    _lbOutbound.Items.AddRange(_fileGuids.ToArray());
                }
                else if (selectedTab == INBOUND_QUEUE_TAB_INDEX)
                {
                    _lbInbound.Items.AddRange(_fileGuids.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Listing errors, such as a missing queue folder, are always shown in a message
                // box as well as logged.
                LogException(ex, true);
            }
        }


        /// <summary>
        /// Shows the outbound mail picked in the list, only while the outbound tab is selected and
        /// its queue is paused.
        /// </summary>
        private void displayOutboundQueueEmail()
        {
            IOutboundTransactionData transactionData = null;

            try
            {
                int selectedIndex = 0;

                if (_tcTabs.SelectedIndex == OUTBOUND_QUEUE_TAB_INDEX && _outboundQueuePaused)
                {
                    selectedIndex = _lbOutbound.SelectedIndex;
                }
                else
                {
                    return;
                }

                // A SelectedIndex of -1 means nothing is selected; the count check keeps the index
                // inside _fileGuids.
                if (selectedIndex != -1 && selectedIndex < _fileGuids.Count)
                {
                    // A base name that is not a GUID makes the Guid constructor throw, which lands
                    // in the catch and is logged.
                    transactionData = TransactionDataProvider.LoadOutboundTransactionData(new Guid(_fileGuids[selectedIndex]), PATH_OUTBOUND);
                    _lblMailFrom.Text = ((ITransactionData)transactionData).MailFrom;

                    // Recipients are joined with "; ", e.g. two addresses become "a@x; b@y".
                    StringBuilder recipients = new StringBuilder(512);
                    foreach (string recipient in transactionData.MailTo)
                    {
                        if (recipients.Length != 0)
                        {
                            recipients.Append("; ");
                        }
                        recipients.Append(recipient);
                    }
                    _lblMailTo.Text = recipients.ToString();

                    IPluginMail mail = ((IMailTransaction)transactionData).Mail;
                    if (mail != null)
                    {
                        // The mail is written to a memory stream and rewound to position 0 so the
                        // read below starts at its first byte.
                        Stream stream = new MemoryStream();
                        ((IMail)mail).WriteToStream(stream);
                        stream.Position = 0;
                        // Convert.ToInt32 throws for a stream longer than Int32.MaxValue bytes,
                        // which the catch below logs.
                        int length = Convert.ToInt32(stream.Length);
                        byte[] buffer = new byte[length];
                        stream.Read(buffer, 0, length);
                        // Bytes are decoded as UTF-8 for display.
                        _rtbEmailContent.Text = Encoding.UTF8.GetString(buffer);
                    }
                    else
                    {
                        // A transaction without a mail shows the no-data text instead of content.
                        _rtbEmailContent.Text = GetText(_languageID, TextIDNoDataFound);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, _showExceptionWarning);
            }
        }


        /// <summary>
        /// Inbound counterpart of displayOutboundQueueEmail, reading Recipients and the stored
        /// content instead of the mail object.
        /// </summary>
        private void displayInboundQueueEmail()
        {
            IInboundTransactionData transactionData = null;

            try
            {
                int selectedIndex = 0;

                if (_tcTabs.SelectedIndex == INBOUND_QUEUE_TAB_INDEX && _inboundQueuePaused)
                {
                    selectedIndex = _lbInbound.SelectedIndex;
                }
                else
                {
                    return;
                }

                if (selectedIndex != -1 && selectedIndex < _fileGuids.Count)
                {
                    transactionData = TransactionDataProvider.LoadInboundTransactionData(new Guid(_fileGuids[selectedIndex]), PATH_INBOUND);
                    _lblMailFrom.Text = ((ITransactionData)transactionData).MailFrom;

                    StringBuilder recipients = new StringBuilder(512);
                    foreach (string recipient in transactionData.Recipients)
                    {
                        if (recipients.Length != 0)
                        {
                            recipients.Append("; ");
                        }
                        recipients.Append(recipient);
                    }
                    _lblMailTo.Text = recipients.ToString();

                    IASCIIStringBuffer content = transactionData.GetContent();
                    if (content != null)
                    {
                        // The stream is read from the position GetStream returns it at, without a
                        // rewind.
                        Stream stream = content.GetStream();
                        int length = Convert.ToInt32(stream.Length);
                        byte[] buffer = new byte[length];
                        stream.Read(buffer, 0, length);
                        _rtbEmailContent.Text = Encoding.UTF8.GetString(buffer);
                    }
                    else
                    {
                        _rtbEmailContent.Text = GetText(_languageID, TextIDNoDataFound);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, _showExceptionWarning);
            }
        }


        private void _btnPauseOutboundQueue_Click(object sender, System.EventArgs e)
        {
            ExecuteQueueCommand(QueueCommandEnum.PauseOutboundQueue);
        }


        private void _btnResumeOutboundQueue_Click(object sender, System.EventArgs e)
        {
            ExecuteQueueCommand(QueueCommandEnum.ResumeOutboundQueue);
        }


        /// <summary>
        /// Turns file paths into distinct base names in order of first appearance, one entry per
        /// transaction even when several files share a name.
        /// </summary>
        private List<string> GetFileGuidNames(string[] files)
        {
            List<string> fileGuids = new List<string>(files.Length);

            foreach (string file in files)
            {
                // Paths without a directory separator are skipped.
                int slashIndex = file.LastIndexOf(Path.DirectorySeparatorChar);
                if (slashIndex == -1)
                {
                    continue;
                }

                // The name ends at the first dot after the separator, so "C:\Q\abc.dat" and
                // "C:\Q\abc.meta.bak" both give "abc"; names with no dot are skipped.
                int dotIndex = file.IndexOf('.', slashIndex + 1);
                if (dotIndex != -1)
                {
                    string fileGuid = file.Substring(slashIndex + 1, dotIndex - slashIndex - 1);
                    // The duplicate check drops the second file of a pair like "abc.dat" and
                    // "abc.hdr", so the list shows "abc" once.
                    if (!fileGuids.Contains(fileGuid))
                    {
                        fileGuids.Add(fileGuid);
                    }
                }
            }

            return fileGuids;
        }


        /// <summary>
        /// Optionally shows the message, then appends one line to the log file.
        /// </summary>
        private void LogException(Exception ex, bool showInMessageBox)
        {
            if (showInMessageBox)
            {
                MessageBox.Show(ex.Message, "Error message");
            }

            try
            {
                // The relative path resolves against the process's current directory; the writer
                // appends with UTF-8.
                using (StreamWriter writer = new StreamWriter(LOG_FILE_PATH, true, Encoding.UTF8))
                {
                    StringBuilder line = new StringBuilder(512);
                    // Each line is a local timestamp such as "20240101 12:00:00:000", a tab and
                    // the exception message, with no stack trace.
                    line.Append(DateTime.Now.ToString("yyyyMMdd HH:mm:ss:fff"));
                    line.Append("\t");
                    line.Append(ex.Message);
                    writer.WriteLine(line.ToString());
                }
            }
            catch (Exception logEx)
            {
                // A failure to write the log is shown in a message box instead of being thrown.
                MessageBox.Show(logEx.Message);
            }
        }

	}
}
