/*
 * Runs a three-page wizard: the welcome page lists the diagnostic tests as checkboxes, the
 * progress page runs the checked tests on a worker thread, and the result page shows what the
 * tests found and offers repairs. Tests report back through two events, OnReportProgress and
 * OnAddRepairDescription. ReportProgress writes to the progress panel and AddRepairDescription
 * writes to the results panel, and both move onto the UI thread first. ShowPage drives navigation
 * and starts RunTest on page 1. _currentPage, _testComplete and _wrkThread are the shared state. A
 * repair runs on its own thread, guarded by _repairInProgress.
 */
namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    using PellaLor.Common;
    using PellaLor.Common.Core.CoreTest.TestCases;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Net;
    using PellaLor.Common.Threading;
    using PellaLor.Common.Windows;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.Common.Windows.Applications.ConnectivityTest.TestCases;
    using PellaLor.Common.Windows.TestCases;
    using PellaLor.Common.Security.Windows;
    using PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Data;
    using PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Exchange.Administration.TestCases;
    using PellaLor.Exchange.License.TestCases;
    using PellaLor.Exchange.Plugin.v1.UpdateTest.TestCases;
    using PellaLor.Exchange.Platform.Environment.TestCases;
    using PellaLor.Exchange.Platform.Exchange.Server.TestCases;
    using PellaLor.Exchange.UserDirectory.ActiveDirectory.TestCases;

    /// <summary>
    /// This application is designed to be used for diagnostics, self healing and quick fixes within SM
    /// </summary>
    public partial class SystemDiagnosticsApplication : WindowsApplicationEntryPoint
    {
        #region Constants

        /// <summary>
        /// Constant string that defines the name of the application
        /// </summary>
        private const string APPLICATION_NAME = "SystemDiagnostics";

        /// <summary>
        /// Constant bool that defines if a the program should be attached to a debugger at startup or not
        /// </summary>
        private const bool ATTACH_DEBUGGER = false;

        /// <summary>
        /// Constant class that defined the Display member for the unit test list
        /// </summary>
        private const string UNIT_TEST_DISPLAY_MEMBER = "TestDescription";

        /// <summary>
        /// Constant integer value for the first page in the wizard
        /// </summary>
        private const int PAGE_ID_WELCOME = 0;

        /// <summary>
        /// Constant integer value for the progress page in the wizard
        /// </summary>
        private const int PAGE_ID_TEST_PROGRESS = 1;

        /// <summary>
        /// Constant integer value for the test result page in the wizard
        /// </summary>
        private const int PAGE_ID_TEST_RESULT = 2;

        /// <summary>
        /// Constant integer value for the first page in the wizard
        /// </summary>
        private const int FIRST_PAGE = 0;

        /// <summary>
        /// Constant integer value for the last page in the wizard
        /// </summary>
        private const int LAST_PAGE = 2;

        #endregion Constants

        #region Private fields
        /// <summary>
        /// Contains all activation and diagnostics methods
        /// </summary>
        private SystemDiagnosticsDataManagerManager _dataManager;

        /// <summary>
        /// For antivirus connectivity
        /// </summary>
        private AntivirusTestCoreManager _antivirusCoreManager;

        /// <summary>
        /// Array of all tunit test cases
        /// </summary>
        private IUnitTest[] _tests;

        /// <summary>
        /// Panel array of all the wizard pages
        /// </summary>
        private Panel[] _panels;

        /// <summary>
        /// Current page that is being displayed
        /// </summary>
        private int _currentPage;

        /// <summary>
        /// Indicates whether the test is complete. This value is true 
        /// when the test has been completed and prevents the code from 
        /// running the test again if it does not have to
        /// </summary>
        private bool _testComplete;

        /// <summary>
        /// Working thread for the unit test
        /// </summary>
        private Thread _wrkThread;

        /// <summary>
        /// Indicates whether the repair procedure is physically being performed
        /// </summary>
        private volatile bool _repairInProgress;
        #endregion Private fields

        #region Constructor and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDiagnosticsApplication"/> class
        /// Initializes a new instance of the MainForm class and supplies it with all events
        /// </summary>
        public SystemDiagnosticsApplication()
            : base(APPLICATION_NAME, ApplicationTypeEnum.SystemDiagnostics)
        {
            this.Started = false;
            InitializeComponent();

            // The designer part never assigns components, so the container is created here. The
            // designer's Dispose(bool) disposes this container together with the form.
            if (this.components == null)
            {
                this.components = new Container();
            }

            // OnDispose is wrapped in a ComponentDisposer and kept in components, so the form's
            // own disposal reaches the manager and singleton cleanup below.
            this.components.Add(
                new ComponentDisposer(
                    new Action<bool>(this.OnDispose)));

            // The settings path is the executing assembly's file path with ".config" appended. For
            // example, C:\App\SystemDiagnostics.exe becomes C:\App\SystemDiagnostics.exe.config.
            // It is set before the bootstrappers below, one of which is given
            // Configuration.AssemblyPath.
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            // The four bootstrappers are registered in this order. The Bootstrapper is disposed as
            // soon as the block ends, still inside the constructor.
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                bootstrapper.AddBoostrapper(new SolutionBootstrapper());
                bootstrapper.AddBoostrapper(new SerializationBoostrapper(Configuration.AssemblyPath));
                bootstrapper.AddBoostrapper(new PellaLor.Common.Resources.Text.TextResourceBootstrapper());
                bootstrapper.AddBoostrapper(new SystemDiagnosticsBootstrapper());
            }
        }

        /// <summary>
        /// OnDispose handler that are called when the current object is disposed
        /// </summary>
        /// <param name="disposing"> True if we are directly disposing </param>
        private void OnDispose(bool disposing)
        {
            // Only a direct dispose releases anything; a call with false does nothing.
            if (disposing)
            {
                // Both managers are created lazily by RunTest, so they are still null if no test
                // ever ran. Setting each field to null after disposal makes a repeated call skip
                // them.
                if (_antivirusCoreManager != null)
                {
                    this._antivirusCoreManager.Dispose();
                    this._antivirusCoreManager = null;
                }

                if (_dataManager != null)
                {
                    this._dataManager.Dispose();
                    this._dataManager = null;
                }

                // The shutdown flag is raised after this form's managers are gone and before the
                // process-wide singletons and the task timer are disposed.
                PellaLor.Common.Configuration.ShutdownFlag = true;

                SingletonDisposer.Current.Dispose();
                TaskTimer.Current.Dispose();
            }
        }

        #endregion Constructor and destructor

        #region Public methods

        /// <summary>
        /// Gets the name of the application
        /// </summary>
        /// <returns>String containing the name of the application</returns>
        protected override string GetApplicationName()
        {
            // The same constant is passed to the base constructor, so both report one name.
            return APPLICATION_NAME;
        }

        /// <summary>
        /// Main Entry point of the application
        /// </summary>
        /// <param name="args">Contains the commandline parameters passed to the executable</param>
        /// <returns>An integer containing a zero indicates succesful execution an a one indicates unsuccesful 
        /// execution</returns>
        public override int Execute(string[] args)
        {
            // The administrator check comes before any UI setup. A non-administrator gets an error
            // box and exit code 1. InitializeApplication never runs in that case, so no tests are
            // created and the message loop is never entered.
            if (UserSecurity.IsAdministrator())
            {
                // This must run before base.Execute, because it fills the test list and shows page
                // 0 before the form is displayed.
                InitializeApplication();

                // enter the message handling loop
                return base.Execute(args);
            }
            else
            {
                MessageBox.Show(
                    "Access denied - must be an administrator to run the System Diagnostics",
                    "Access denied",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return 1;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Initializes the exchange application by setting important properties
        /// </summary>
        private void InitializeApplication()
        {
            // User painting with double buffering is switched on for the whole form.
            this.SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer,
                true);

            // The window title joins the localized dialog title and the white-label product name
            // with " :: ". The panel caption below uses only the localized title.
            this.Text = this.GetText(TEXT_RESOURCES.DIALOG_TITLE) + " :: " + WhitelabelConfiguration.ProductName;

            // The order of this array must match the PAGE_ID constants (0 welcome, 1 progress, 2
            // result), because ShowPage uses the page number as the index.
            this._panels = new Panel[] 
            {
                this._pnlPage0, 
                this._pnlPage1, 
                this._pnlPage2
            };

            this._pnlMain.CaptionText = this.GetText(TEXT_RESOURCES.DIALOG_TITLE);

            this._lblPage0_Description.Text = this.GetText(TEXT_RESOURCES.TEXT_WIZARD_INIT_DESCRIPTION);

            // Load text for use
            this._btnCancel.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PHRASE_ID_CANCEL);
            this._btnPrevious.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PHRASE_ID_BACK);
            this._btnNext.Text = CommonPhrases.GetText(this.LanguageID, CommonPhrases.PHRASE_ID_NEXT);
            // Finish takes its text from this application's own resources, while the other buttons
            // use the shared common phrases.
            this._btnFinish.Text = this.GetText(TEXT_RESOURCES.TEXT_BUTTON_FINISH);

            // DisplayMember is set before any item is added, so each test appears by its
            // TestDescription property rather than by ToString.
            this._clbPage0_UnitTests.DisplayMember = UNIT_TEST_DISPLAY_MEMBER;
            // The order here is both the display order and the run order, because RunTest walks
            // CheckedItems, which follow the list's item order. The same LanguageID is given to
            // every test, so their messages match the UI language.
            this._tests = new IUnitTest[] 
                {
                    new EnvironmentTest(this.LanguageID), 
                    new AdministrationTest(this.LanguageID), 
                    new ExchangeIntegrationTest(this.LanguageID), 
                    new ActiveDirectoryTest(this.LanguageID),
                    new ConnectivityTest(this.LanguageID),
                    new LicenseManagementTest(this.LanguageID),
                    new CoreTest(this.LanguageID),
                    new UpdateTest(this.LanguageID)
                };

            // Each test starts checked or unchecked according to its own TestShouldRunByDefault.
            // The handlers are subscribed once, here. Tests raise these events while RunTest runs
            // on the worker thread, which is why both handlers marshal to the UI thread.
            foreach (IUnitTest unitTest in this._tests)
            {
                this._clbPage0_UnitTests.Items.Add(
                    unitTest,
                    unitTest.TestShouldRunByDefault);

                unitTest.OnReportProgress += this.ReportProgress;
                unitTest.OnAddRepairDescription += this.AddRepairDescription;
            }

            // Page 0 also focuses Next and clears _testComplete, so the first Next always starts a
            // run.
            this.ShowPage(0);
        }

        /// <summary>
        /// Add a repair description
        /// </summary>
        /// <param name="repairDescription">repair description</param>
        private void AddRepairDescription(IUnitTestRepairDescription repairDescription)
        {
            // Any exception while marshalling or building the item is caught and dropped. In that
            // case the description simply does not appear.
            try
            {
                // When a test raises this from the worker thread, the call is re-posted to the UI
                // thread with the same description and returns at once. The re-entered call then
                // takes the else branch.
                if (this.InvokeRequired)
                {
                    this.SyncBeginInvoke(
                        delegate
                    {
                        this.AddRepairDescription(repairDescription);
                    });
                }
                else
                {
                    ReportPanelItem item = null;
                    // The test result sets the item's icon: Warning stays Warning, Success stays
                    // Success, and Failure becomes Error. Any other result leaves item null, so
                    // the description is not shown at all.
                    switch (repairDescription.Result)
                    {
                        case UnitTestResultEnum.Warning:
                            item = new ReportPanelItem(
                                      ReportPanelItem.ItemStatusEnum.Warning,
                                      repairDescription.Title);
                            break;
                        case UnitTestResultEnum.Success:
                            item = new ReportPanelItem(
                                      ReportPanelItem.ItemStatusEnum.Success,
                                      repairDescription.Title);
                            break;
                        case UnitTestResultEnum.Failure:
                            item = new ReportPanelItem(
                                      ReportPanelItem.ItemStatusEnum.Error,
                                      repairDescription.Title);
                            break;
                    }

                    if (item != null)
                    {
                        // The item is added to the results panel before its text, and each
                        // description line becomes tab-indented normal text under the title.
                        this._rpnlResults.AddItem(item);
                        foreach (string locLine in repairDescription.Lines)
                        {
                            item.AddText(
                                locLine,
                                ReportPanelItem.ItemTextStatusEnum.Normal,
                            ReportPanelItem.ItemTextTypeEnum.Tab);
                        }

                        // A repairable description gets a blank line and then a clickable link.
                        // The link's delegate captures this description and this item, so a click
                        // repairs exactly what the item shows.
                        if (repairDescription.CanRepair)
                        {
                            string repairLinkText = repairDescription.RepairLinkText;
                            // A null or empty link text from the test falls back to the
                            // application's resource text 7.
                            if (string.IsNullOrEmpty(repairLinkText))
                            {
                                repairLinkText = this.GetText(7);
                            }

                            item.AddText(string.Empty);
                            item.AddText(
                                repairLinkText,
                                ReportPanelItem.ItemTextStatusEnum.Normal,
                                ReportPanelItem.ItemTextTypeEnum.Tab,
                                delegate
                                {
                                    this.ExecuteRepairProcedure(repairDescription, item);
                                });
                        }

                        // The size is recalculated only after all lines and the link are added, so
                        // the item's height covers everything written into it.
                        item.CalculateSize();
                        item.Refresh();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Execute a requested repair procedure
        /// </summary>
        /// <param name="repairDescription">repair description</param>
        /// <param name="item">report item</param>
        private void ExecuteRepairProcedure(IUnitTestRepairDescription repairDescription, ReportPanelItem item)
        {
            // While a repair is running, a click on any other repair link is ignored. The flag is
            // set here on the UI thread and cleared by the worker. It is volatile so the worker's
            // clear is seen by later clicks.
            if (!this._repairInProgress)
            {
                this._repairInProgress = true;
                // Cancel, Next, Finish and Send are disabled so the form cannot be closed through
                // Cancel, or the log sent, halfway through a repair. The worker turns them back on
                // in its finally block.
                this._btnCancel.Enabled = false;
                this._btnNext.Enabled = false;
                this._btnFinish.Enabled = false;
                this._btnSendDiagnosticsLog.Enabled = false;
                // A ParameterizedThreadStart takes a single object, so the description and the
                // item travel as an object array. The array order must match the casts at the top
                // of the worker.
                Thread repairProc = new Thread(new ParameterizedThreadStart(this.ExecuteRepairProcedureWorker));
                repairProc.Name = "thrRepairWorker";
                repairProc.Start(new object[] { repairDescription, item });
            }
        }

        /// <summary>
        /// the worker thread to handle repair procedures
        /// </summary>
        /// <param name="data">object array containing the repair description and item</param>
        private void ExecuteRepairProcedureWorker(object data)
        {
            // Index 0 is the description and index 1 is the report item, as packed by
            // ExecuteRepairProcedure. Swapping them makes these casts throw before the try block
            // is reached.
            IUnitTestRepairDescription repairDescription = (IUnitTestRepairDescription)((object[])data)[0];
            ReportPanelItem item = (ReportPanelItem)((object[])data)[1];

            try
            {
                // This runs off the UI thread, so each control change goes through SyncInvoke. The
                // bar's percent text is emptied, its label is set to resource text 8, and the bar
                // is made visible with its ping-pong animation.
                this._repairProgressBar.SyncInvoke(
                   delegate
                   {
                       this._repairProgressBar.ProgressText = string.Empty;
                       this._repairProgressBar.Text = this.GetText(8);
                       this._repairProgressBar.Show();
                       this._repairProgressBar.Visible = true;
                       this._repairProgressBar.StartPingPongProgress();
                   });
                // The item switches to the Information status while its repair runs, and gets its
                // final status in the finally block.
                item.SyncInvoke(
                    delegate
                    { 
                        item.Status = ReportPanelItem.ItemStatusEnum.Information; 
                    });

                // run the requested repair
                repairDescription.RunRepair();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The finally block restores the UI whether RunRepair returned or threw, since
                // exceptions from the repair are caught and dropped above.
                this._repairProgressBar.SyncInvoke(
                    delegate
                    {
                        this._repairProgressBar.StopProgress();
                        this._repairProgressBar.Visible = false;
                        this._repairProgressBar.Hide();
                    });

                item.SyncInvoke(
                    delegate
                    {
                        // The final status comes only from RepairSuccessfull: true shows Success
                        // and false shows Warning. The item is then resized because its status has
                        // changed.
                        item.Status = repairDescription.RepairSuccessfull ? 
                            ReportPanelItem.ItemStatusEnum.Success :
                            ReportPanelItem.ItemStatusEnum.Warning;
                        item.CalculateSize();
                        item.Refresh();
                    });

                // The same four buttons that ExecuteRepairProcedure disabled are enabled again.
                this.SyncInvoke(
                    delegate
                    {
                        this._btnCancel.Enabled = true;
                        this._btnNext.Enabled = true;
                        this._btnFinish.Enabled = true;
                        this._btnSendDiagnosticsLog.Enabled = true;
                    });

                // The flag is cleared last, after the UI steps above, so the next repair click is
                // accepted only once this repair's cleanup has been issued.
                this._repairInProgress = false;
            }
        }

        /// <summary>
        /// Report the current progress of the unit test cases
        /// </summary>
        /// <param name="type">type of test</param>
        /// <param name="header">header value</param>
        /// <param name="message">message value</param>
        /// <param name="stepFrom">step value from</param>
        /// <param name="stepTo">step value to</param>
        private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
        {
            // Any exception while updating the panel is swallowed, so one bad progress message
            // does not stop the test run.
            try
            {
                // This uses the same marshalling as AddRepairDescription. All five arguments are
                // captured, and the call is replayed on the UI thread.
                if (this.InvokeRequired)
                {
                    this.SyncBeginInvoke(
                        delegate
                        {
                            this.ReportProgress(type, header, message, stepFrom, stepTo);
                        });
                }
                else
                {
                    #region Setup the table controls
                    // item stays null for a progress type this switch does not handle. The final
                    // resize and refresh are then skipped.
                    ReportPanelItem item = null;

                    switch (type)
                    {
                        // the progress item
                        case UnitTestProgressTypeEnum.StartInfo:
                            // StartInfo is the only case that creates an item. Every later message
                            // updates this item as the panel's last entry, until the next
                            // StartInfo. It also clears _testComplete, so a run counts as complete
                            // only after an End message.
                            this._testComplete = false;
                            item = new ReportPanelItem(ReportPanelItem.ItemStatusEnum.Information, header);
                            item.SetProgressBar(stepFrom, stepTo);
                            this._rpnlProgress.AddItem(item);

                            // Activity logging happens only while the activity log is enabled. A
                            // start is logged as a Startup event.
                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(
                                    ActivityTypeEnum.Startup, 
                                    ActivityStatusEnum.Information, 
                                    header);
                            }
                            break;
                        case UnitTestProgressTypeEnum.ProgressInfo:
                            // Every case other than StartInfo works on the most recent item, at
                            // index Count - 1. If GetItem returns null, the message is dropped.
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                // A header is added as a new line and a message as an indented
                                // line. Either one may be null and is then skipped. In this case
                                // both are logged as Unspecified/Information.
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Normal,
                                            ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Information, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                            ReportPanelItem.ItemTextStatusEnum.Normal,
                                                ReportPanelItem.ItemTextTypeEnum.Tab,
                                            message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Information, 
                                            message);
                                    }
                                }

                                // The item's progress bar moves to the reported step. For example,
                                // stepFrom 3 and stepTo 10 shows the third of ten steps.
                                item.SetProgressBar(stepFrom, stepTo);
                            }
                            break;
                        // ProgressSuccess has the same layout as ProgressInfo with normal text,
                        // but its log entries carry the Normal status.
                        case UnitTestProgressTypeEnum.ProgressSuccess:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Normal,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Normal, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Normal,
                                        ReportPanelItem.ItemTextTypeEnum.Tab,
                                        message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Normal, 
                                            message);
                                    }
                                }

                                item.SetProgressBar(stepFrom, stepTo);
                            }
                            break;
                        // ProgressWarning draws both the header and the message in warning style
                        // and logs them as warnings. The item's overall status is not changed.
                        case UnitTestProgressTypeEnum.ProgressWarning:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Warning,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Warning, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                            ReportPanelItem.ItemTextStatusEnum.Warning,
                                            ReportPanelItem.ItemTextTypeEnum.Tab,
                                            message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Warning, 
                                            message);
                                    }
                                }

                                item.SetProgressBar(stepFrom, stepTo);
                            }
                            break;
                        // ProgressError draws both the header and the message in error style and
                        // logs them as errors. The item's overall status changes only with
                        // EndError.
                        case UnitTestProgressTypeEnum.ProgressError:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Error,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Error, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                            ReportPanelItem.ItemTextStatusEnum.Error,
                                            ReportPanelItem.ItemTextTypeEnum.Tab,
                                            message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Unspecified, 
                                            ActivityStatusEnum.Error, 
                                            message);
                                    }
                                }

                                item.SetProgressBar(stepFrom, stepTo);
                            }
                            break;
                        // The End cases log as Shutdown events. They hide the progress bar, set
                        // the item's final status and set _testComplete. EndSuccess is the only
                        // one that also collapses the item.
                        case UnitTestProgressTypeEnum.EndSuccess:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Normal,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Normal, 
                                            header);
                                    }
                                }
                     
                                if (message != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Normal,
                                        ReportPanelItem.ItemTextTypeEnum.Tab,
                                        message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Normal, 
                                            message);
                                    }
                                }

                                item.ShowProgressBar = false;
                                item.Status = ReportPanelItem.ItemStatusEnum.Success;
                                item.Collapse = true;
                                this._testComplete = true;
                            }
                            break;
                        // EndError marks the item as Error and leaves it expanded. RunTest also
                        // sends this type when a test throws.
                        case UnitTestProgressTypeEnum.EndError:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Error,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Error, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Error,
                                        ReportPanelItem.ItemTextTypeEnum.Tab,
                                        message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Error, 
                                            message);
                                    }
                                }

                                item.Status = ReportPanelItem.ItemStatusEnum.Error;
                                item.ShowProgressBar = false;
                                this._testComplete = true;
                            }
                            break;
                        // EndWarning marks the item as Warning, hides its bar and leaves it
                        // expanded.
                        case UnitTestProgressTypeEnum.EndWarning:
                            item = this._rpnlProgress.GetItem(this._rpnlProgress.Count - 1);
                            if (item != null)
                            {
                                if (header != null)
                                {
                                    item.AddText(
                                        ReportPanelItem.ItemTextStatusEnum.Warning,
                                        ReportPanelItem.ItemTextTypeEnum.NewLine,
                                        header);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Warning, 
                                            header);
                                    }
                                }

                                if (message != null)
                                {
                                    item.AddText(
                                            ReportPanelItem.ItemTextStatusEnum.Warning,
                                            ReportPanelItem.ItemTextTypeEnum.Tab,
                                            message);

                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(
                                            ActivityTypeEnum.Shutdown, 
                                            ActivityStatusEnum.Warning, 
                                            message);
                                    }
                                }
                                item.Status = ReportPanelItem.ItemStatusEnum.Warning;
                                item.ShowProgressBar = false;
                                this._testComplete = true;
                            }
                            break;
                    }

                    // The resize and refresh happen once, after whichever case touched the item.
                    if (item != null)
                    {
                        item.CalculateSize();
                        item.Refresh();
                    }

                    #endregion Setup the table controls
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Show a specific page in the test wizard
        /// </summary>
        /// <param name="currentPage">Integer containing the current page</param>
        private void ShowPage(int currentPage)
        {
            // ButtonNextClick and ButtonPreviousClick have already changed _currentPage before
            // calling this, so this assignment matters mainly for the calls from
            // InitializeApplication and RunTest.
            this._currentPage = currentPage;
            this.SuspendLayout();

            // Enable buttons
            this._btnPrevious.Enabled = !(currentPage == 0);
            // Page 0 disables Previous. Page 2 hides Next and shows Finish. The Send button
            // follows Finish, so it is enabled only on the result page. Page 1 enables Previous
            // and Next here, but the test-start block below may override that.
            this._btnNext.Enabled = !(currentPage == 2);
            this._btnNext.Visible = this._btnNext.Enabled;
            this._btnFinish.Enabled = currentPage == 2;
            this._btnSendDiagnosticsLog.Enabled = this._btnFinish.Enabled;
            this._btnFinish.Visible = this._btnFinish.Enabled;
            // Next is reset as the accept button on every page change, so Enter means Next even
            // while it is hidden on page 2.
            this.AcceptButton = this._btnNext;

            // Show only the current page
            for (int i = 0, u = this._panels.Length; i != u; i++)
            {
                // All three page panels share one location and size. Only the panel at the current
                // index is visible.
                this._panels[i].Visible = i == currentPage;
            }

            if (this._currentPage == PAGE_ID_WELCOME)
            {
                // Returning to the welcome page clears _testComplete. The next press of Next then
                // runs the selected tests again instead of showing the old progress.
                this._btnNext.Focus();

                this._testComplete = false;
            }

            // Run test when the current page is set to test progress
            if ((currentPage == PAGE_ID_TEST_PROGRESS) && (!this._testComplete))
            {
                // Previous, Finish and Next are disabled for the run, and Cancel stays enabled.
                // When RunTest finishes, it calls ShowPage(PAGE_ID_TEST_RESULT), which sets the
                // buttons for the result page.
                this._btnPrevious.Enabled = false;
                this._btnFinish.Enabled = false;
                this._btnNext.Enabled = false;

                // Both panels are emptied so that progress and repair items from an earlier run do
                // not mix with the new run.
                this._rpnlProgress.Clear();
                this._rpnlProgress.Refresh();
                this._rpnlResults.Clear();
                this._rpnlResults.Refresh();

                if (this._wrkThread != null)
                {
                    // Any earlier worker is aborted through ThreadHelper and the field is cleared
                    // before a new worker is created. RunTest checks _wrkThread before each test.
                    ThreadHelper.AbortThread(this._wrkThread);
                    this._wrkThread = null;
                }

                this._wrkThread = new Thread(this.RunTest);
                this._wrkThread.Name = "Test Thread";
                // A foreground thread keeps the process alive until the test run returns, even
                // after the form's message loop has ended.
                this._wrkThread.IsBackground = false;
                this._wrkThread.Start();
            }

            if (currentPage == PAGE_ID_TEST_RESULT)
            {
                this._rpnlResults.SuspendLayout();

                // When no test added a repair description, the result page shows a single Success
                // item with resource text 4 instead of an empty panel.
                if (this._rpnlResults.Count == 0)
                {
                    ReportPanelItem item = new ReportPanelItem(ReportPanelItem.ItemStatusEnum.Success, this.GetText(4));
                    this._rpnlResults.AddItem(item);

                    item.CalculateSize();
                    item.Refresh();
                }

                this._rpnlResults.ResumeLayout();
                this._rpnlResults.Refresh();
            }

            // The form's layout is resumed only after the page switch, the optional test start and
            // the result fill-in are all done.
            this.ResumeLayout();
            this.Refresh();
        }

        /// <summary>
        /// Run the unit tests
        /// </summary>
        private void RunTest()
        {
            try
            {
                // The shared full diagnostics log is emptied at the start of every run, so it
                // holds only this run's entries.
                ObjectContainer.ResolveSingleton<SystemDiagnosticsFullLog>(true).DataLogger.Clear();

                // Create a new manger
                if ((this._dataManager == null) || (this._antivirusCoreManager == null))
                {
                    // The two managers are created once, on the first run, and reused by later
                    // runs until OnDispose. Their creation is reported as its own progress item.
                    // Its EndSuccess sets _testComplete, which the first test's StartInfo clears
                    // again.
                    this.ReportProgress(
                        UnitTestProgressTypeEnum.StartInfo,
                        this.GetText(9),
                        null,
                        0,
                        100);

                    if (this._dataManager == null)
                    {
                        this._dataManager = new SystemDiagnosticsDataManagerManager();
                    }

                    if (this._antivirusCoreManager == null)
                    {
                        this._antivirusCoreManager = new AntivirusTestCoreManager();
                    }

                    this.ReportProgress(
                        UnitTestProgressTypeEnum.EndSuccess,
                        PellaLor.Common.Resources.Text.CommonPhrases.GetText(
                            this.LanguageID,
                            5),
                        null,
                        99,
                        100);
                }

                // Run all unit test cases in the check list box
                foreach (IUnitTest unitTest in this._clbPage0_UnitTests.CheckedItems)
                {
                    // Before each test, the loop checks that the form is not disposed and that
                    // _wrkThread is still set. A test already running is not interrupted by this
                    // check.
                    if (!this.IsDisposed && (this._wrkThread != null))
                    {
                        unitTest.RunTest();
                    }
                }

                // Show the result page
                this.SyncInvoke(
                        delegate
                        {
                            // This runs after the last checked test. SyncInvoke moves the page
                            // change onto the UI thread.
                            this.ShowPage(PAGE_ID_TEST_RESULT);
                        });
            }
            catch (Exception ex)
            {
                // On an exception, the error message is added to the latest progress item as
                // EndError, and the result page is still shown. Both steps are skipped once the
                // form is disposed.
                if (!this.IsDisposed)
                {
                    this.ReportProgress(
                        UnitTestProgressTypeEnum.EndError,
                        null,
                        ex.Message,
                        0,
                        100);

                    this.SyncInvoke(
                            delegate
                            {
                                this.ShowPage(PAGE_ID_TEST_RESULT);
                            });
                }
            }
        }

        /// <summary>
        /// Returns a string containing resource text for the selected language
        /// </summary>
        /// <param name="textId">integer containing the text id to display</param>
        /// <returns>String containing the resource text for the current application</returns>
        private string GetText(int textId)
        {
            // Each id is looked up in this application's text resources for the current
            // LanguageID. It is unrelated to the CommonPhrases ids used for the buttons.
            return SystemDiagnosticsTextResources.GetText(this.LanguageID, textId);
        }

        #region Event delegates

        /// <summary>
        /// Event thats is triggered when the finish button has been clicked
        /// </summary>
        /// <param name="sender">Contains the sender of event</param>
        /// <param name="e">Event arguments</param>
        private void ButtonFinishClick(object sender, EventArgs e)
        {
            // Quit application
            this.Close();
        }

        /// <summary>
        /// Event thats is triggered when the cancel button has been clicked
        /// </summary>
        /// <param name="sender">Contains the sender of event</param>
        /// <param name="e">Event arguments</param>
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            // Quit application
            this.Close();
        }

        /// <summary>
        /// Event thats is triggered when the next button has been clicked
        /// </summary>
        /// <param name="sender">Contains the sender of event</param>
        /// <param name="e">Event arguments</param>
        private void ButtonNextClick(object sender, EventArgs e)
        {
            // If no unit tests are selected then abort operation
            if ((this._currentPage == PAGE_ID_WELCOME) && (this._clbPage0_UnitTests.CheckedItems.Count == 0))
            {
                // On the welcome page with nothing checked, an information box with resource texts
                // 3 and 0 is shown, and the page stays where it is.
                string body = this.GetText(3);
                string title = this.GetText(0);
                MessageBox.Show(
                    this,
                    body,
                    title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Change page
            if (this._currentPage != PAGE_ID_TEST_RESULT)
            {
                // The pre-increment updates _currentPage before ShowPage runs. For example, page 0
                // becomes 1, which starts a test run. On page 2 nothing happens.
                this.ShowPage(++this._currentPage);
            }
        }

        /// <summary>
        /// Event thats is triggered when the previous button has been clicked
        /// </summary>
        /// <param name="sender">Contains the sender of event</param>
        /// <param name="e">Event arguments</param>
        private void ButtonPreviousClick(object sender, EventArgs e)
        {
            // Change page
            if (this._currentPage != FIRST_PAGE)
            {
                // Going from page 2 back to page 1 shows the finished progress without a rerun,
                // because _testComplete is still true. Going from page 1 to page 0 clears that
                // flag.
                this.ShowPage(--this._currentPage);
            }
        }

        #endregion Event delegates

        /// <summary>
        /// The send-log dialog opens modally over this form in the same language and is disposed
        /// when it closes. The button is enabled only on the result page, and again after a repair
        /// finishes.
        /// </summary>
        private void _btnSendDiagnosticsLog_Click(object sender, EventArgs e)
        {
            using (SystemDiagnosticsSendLogForm sendLogForm = new SystemDiagnosticsSendLogForm())
            {
                sendLogForm.LanguageID = this.LanguageID;
                sendLogForm.ShowDialog(this);
            }
        }

        #endregion Private methods
    }
}
