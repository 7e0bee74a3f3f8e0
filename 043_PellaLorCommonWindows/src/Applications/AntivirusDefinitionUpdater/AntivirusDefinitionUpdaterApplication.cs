/*
 * Runs an antivirus definition update on its own thread while the form shows progress, and
 * restores the solution service afterwards. Execute reads an optional /full argument, starts the
 * update thread, then enters the message loop through the base class. The thread stops the service
 * if it is running, can reset the definition folder, runs the prepare and update steps, and
 * reports through helpers that marshal every control change through ControlsHelper. The static
 * _serviceStopped flag links the thread with the cancel and closing path, so leaving early
 * restarts a service the update had stopped. On success the thread closes the application itself
 * after a short pause.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using PellaLor.Common;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Core.Update;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Resources;
using PellaLor.Common.Threading;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows.Applications.AntivirusDefinitionUpdater
{
    internal partial class AntivirusDefinitionUpdaterApplication : WindowsApplicationEntryPoint
    {
        #region Definition update thread

        /// <summary>
        /// Created in the constructor and started once in Execute. As a foreground thread it would
        /// keep the process alive, but the cancel and closing paths end the process with
        /// Environment.Exit, which ends this thread as well.
        /// </summary>
        private readonly Thread _updateThread;

        #endregion

        #region Error code enum

        /// <summary>
        /// Shown to the user as four hex digits by SetErrorText; for example, UnknownError is
        /// displayed as 0x1004.
        /// </summary>
        private enum ErrorCodeEnum
        {
            FailedToCopyFiles = 0x1000,
            FailedToDownloadFile = 0x1001,
            ChecksumValidationFailed = 0x1002,
            UpdateEngineFailed = 0x1003,
            UnknownError = 0x1004,
        }

        #endregion

        #region Application specific properties

        /// <summary>
        /// Passed to the base constructor as the application name; GetApplicationName also builds
        /// its prefixed variant from it.
        /// </summary>
        public const string APPLICATION_NAME = "AntivirusDefinitionUpdater";

        #endregion

        /// <summary>
        /// Holds the last text passed to SetProgressText, so the finally block can put an error
        /// message back after it has shown the service-start text.
        /// </summary>
        private string _currentText = null;

        /// <summary>
        /// Execute sets this before starting the thread, and Thread.Start makes the value visible
        /// to that thread. It is true only when the single argument is /full, compared without
        /// regard to case.
        /// </summary>
        private bool _fullUpdate = false;

        /// <summary>
        /// Static and volatile because the update thread writes it and the static cancel handler
        /// reads it on the UI thread. It is true only between stopping the service and starting it
        /// again.
        /// </summary>
        private static volatile bool _serviceStopped = false;

        /// <summary>
        /// The base constructor has already called InitializeLanguageResources, and that calls
        /// InitializeComponent, so the controls exist here. The update thread is created here and
        /// started in Execute, before the message loop.
        /// </summary>
        public AntivirusDefinitionUpdaterApplication() : base(APPLICATION_NAME, ApplicationTypeEnum.CommandLineApplication)
        {
            // Replaces the designer's 0–100 range at position 50 with an empty bar on a 0–1000
            // scale; BeginUpdate later sets its own ranges through SetProgress.
            this._prgUpdateStatus.PositionMin = 0;
            this._prgUpdateStatus.PositionMax = 1000;
            this._prgUpdateStatus.Position = 0;

            _updateThread = new Thread(this.BeginUpdate);
            _updateThread.IsBackground = false;
        }

        protected override string GetApplicationName()
        {
            // Reports "CANNOT_RUN_AntivirusDefinitionUpdater" when the configuration says the
            // engine is unavailable; the base ApplicationName property returns whatever this
            // gives.
            if (!Configuration.AntivirusEngineAvailable)
            {
                return "CANNOT_RUN_" + AntivirusDefinitionUpdaterApplication.APPLICATION_NAME;
            }
            else
            {
                return APPLICATION_NAME;
            }
        }

		protected override void InitializeLanguageResources()
		{
			// This runs inside the base constructor, before this class's constructor body, so the
			// text bootstrapper has to run here before any GetText call below.
			new PellaLor.Common.Resources.Text.TextResourceBootstrapper().RunBootstrapper();
			// Building the controls here, and not in the constructor, means they already exist
			// when the localized texts are assigned to them.
			this.InitializeComponent();

            this.Text = " " + AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDVIRUSfighterForSolutionName);

            // The button caption comes from the shared phrase table (ID 1) in place of the
            // designer text.
            this._btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, 1);

            this._lblText.Text = AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDInitializing);

            this._grpMain.Text = AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDVIRUSfighterMalwareFilterDefinitionUpdate);
        }

		#region Override methods

        public override int Execute(string[] args)
        {
            // Only a single argument is examined; any other count, or a different single argument,
            // runs a normal update.
            if (args.Length == 1)
            {
                if (Functions.StringCompareIgnoreCase(args[0], "/full"))
                {
                    // The update thread runs PrepareFullUpdate after it has stopped the service.
                    _fullUpdate = true;
                }
            }

            // The thread must start before base.Execute, because Application.Run blocks for as
            // long as the form is open.
            _updateThread.Start();
            return base.Execute(args);
        }


        #endregion

        /// <summary>
        /// Prepare the system for a full update
        /// If definition folder exists, move it
        /// If old rename folder exists, delete it
        /// Ensures that definition folder exists
        /// </summary>
        /// <param name="definitionPath">Definition folder path</param>
        static private void PrepareFullUpdate(string definitionPath)
        {
            string definitionFullPath = definitionPath;
            // Removes one trailing backslash so the sibling name is built correctly; for example,
            // C:\Defs\ becomes C:\Defs, and the old copy goes to C:\Defs_OLD.
            string trimmedPath = ((definitionFullPath.EndsWith(@"\", StringComparison.Ordinal)) ? definitionFullPath.Substring(0, definitionFullPath.Length-1) : definitionFullPath);
            string oldPath = trimmedPath + "_OLD";
            // The current folder is moved aside, the moved copy is deleted, and an empty folder is
            // created at the original path. Each step is followed by a one-second pause, which
            // adds about three seconds to a full update.
            DirectoryHelper.DirectoryMoveTo(definitionFullPath, oldPath);
            Thread.Sleep(1000);
            DirectoryHelper.DirectoryDelete(oldPath);
            Thread.Sleep(1000);
            DirectoryHelper.DirectoryEnsureExists(definitionPath);
            Thread.Sleep(1000);
        }

		private static void AntivirusDefinitionUpdaterApplication_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Any closing of the form, including by the user, goes through the cancel logic, which
			// restarts a stopped service and ends the process.
			_btnCancel_Click(null, EventArgs.Empty);
		}

		#region Update thread

		private void BeginUpdate()
        {
			// Set by a failed prepare step, a failed update or any exception. It decides between
			// showing the error state and closing automatically.
			bool hasProblem = false;

			BringWindowToFront();
			Thread.Sleep(1000);

            // Read once before anything is stopped. The finally block uses this snapshot, not
            // _serviceStopped, so a restart is tried even if StopService threw before the flag was
            // set.
            bool solutionServiceRunning = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName);

            IAntivirus antivirus = null;
            try
			{
                // Update progressbar
                SetProgressText(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDInitializing));
                // Switches the bar to a 0–100 scale, which replaces the 0–1000 range set in the
                // constructor.
                SetProgress(0, 100, 5);

                //Stop solution services
                if (solutionServiceRunning)
                {
                    SetProgressText(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDStoppingSolutionName));
                    ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName);
                    _serviceStopped = true;
                }

                // Update progressbar
                StartProgress(5, 25);

                // The folder reset happens only after the service has been stopped.
                if (_fullUpdate)
                {
                    PrepareFullUpdate(Configuration.AntivirusDefinitionPath);
                }

				// Get instances of singletons
                antivirus = AntivirusCore.Current;

                // Switch off malware filter update
				SolutionEventPool.Current.FireEvent("FENVONIXUPDATESTOPTIMER");

				//Update definition
                using (AntivirusDefinitionProductUpdateSetting definitionProductUpdateSetting = new AntivirusDefinitionProductUpdateSetting())
                {
                    // A false result skips the update step and shows error code 0x1000.
                    if (!definitionProductUpdateSetting.PrepareDefinitionUpdate(Configuration.AntivirusDefinitionPath))
                    {
                        SetErrorText(ErrorCodeEnum.FailedToCopyFiles);
                        hasProblem = true;
                    }
                    else
                    {
                        SetProgressText(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDUpdatingVIRUSFighterEngine));

                        // The bar animates from its current position while the blocking update
                        // call runs.
                        StartPingPongProgress();
                        bool success = definitionProductUpdateSetting.UpdateDefinitionFiles(false);
                        
                        // Update progressbar
                        if (success)
                        {
                            StopProgress();
                            SetProgressText(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDUpdateSuccessfull));
                            // Stops at 95 when the service still has to be restarted, leaving the
                            // last 5 for the finally block; otherwise it goes straight to 100.
                            SetProgress(0, 100, solutionServiceRunning ? 95 : 100);
                        }
                        else
                        {
                            StopProgress();
                            hasProblem = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one from stopping the service or resetting folders, is
                // shown as 0x1004.
                SetErrorText(ErrorCodeEnum.UnknownError);
                hasProblem = true;
            }
            finally
            {
                if (antivirus != null)
                {
                    // The engine instance is disposed here, whether or not the update succeeded.
                    antivirus.Dispose();
                    antivirus = null;
                }

                if (hasProblem)
                {
                    SetErrorIcon();
                }

                if (solutionServiceRunning)
                {
                    // Saved so that an error message, briefly replaced by the service-start text,
                    // can be restored afterwards.
                    string progressText = this.GetProgressText();
                    SetProgressText(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDStartingSolutionName));
                    ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
                    _serviceStopped = false;

                    if (hasProblem)
                    {
                        SetProgressText(progressText);
                    }
                    else
                    {
                        // Update progressbar
                        SetProgress(0, 100, 100);
                    }
                }
                
				// Both controls are repainted so that the final state is drawn before the thread
				// waits or the process ends.
				ControlsHelper.SyncInvoke(this._lblText, delegate ()
				{
					this._lblText.Refresh();
				});

				ControlsHelper.SyncInvoke(this._prgUpdateStatus, delegate ()
				{
					this._prgUpdateStatus.Refresh();
				});

				// On success the window stays for two seconds and then closes through the cancel
				// logic on the UI thread. On failure it stays open until the user closes it.
				if (!hasProblem)
				{
					Thread.Sleep(2000);

					ControlsHelper.SyncInvoke(this, delegate ()
					{
						_btnCancel_Click(null, EventArgs.Empty);
					});
				}
			}
        }
        #endregion

        #region Callback methods

        private void SetErrorIcon()
        {
            // Loads the error icon from an embedded resource and swaps it into the group box. It
            // uses the BeginInvoke variant, whereas every other UI helper in this class uses
            // SyncInvoke.
            ControlsHelper.SyncBeginInvoke(this._grpMain, delegate()
            {
                using (Stream stream = ResourceExtractor.GetAssemblyResourceStream("PellaLor.Common.Windows.Resources.Windows.Images.error_32x32.ico", Assembly.GetExecutingAssembly()))
                {
                    Icon oldIcon = this._grpMain.Icon;
                    this._grpMain.Icon = new Icon(stream);
                    // the group box has no icon when the form's resources hold none
                    if (oldIcon != null)
                        oldIcon.Dispose();
                }
            });
        }

        private void SetErrorText(ErrorCodeEnum errorCode)
        {
            // The code is formatted as 0x plus four uppercase hex digits (0x1000 for
            // FailedToCopyFiles). It is then passed with the localized failure text to
            // string.Format, and the window is flashed.
            string errorText = string.Format(AntivirusDefinitionUpdaterTextResources.GetText(this.LanguageID, AntivirusDefinitionUpdaterTextResources.TextIDFailedWithErrorCode), string.Format("0x{0:X4}", (int)errorCode));
            SetProgressText(errorText);

            ControlsHelper.SyncInvoke(this, delegate()
            {
                ControlsHelper.FlashWindowEx(this);
            });
        }

        private string GetProgressText()
        {
            return _currentText;
        }

        private void SetProgressText(string text)
        {
            // Stored on the calling thread before the label update is marshalled, so
            // GetProgressText reflects the request even before the label repaints.
            _currentText = text;

            ControlsHelper.SyncInvoke(this._lblText, delegate()
            {
                this._lblText.Text = text;
            });
        }

        private void BringWindowToFront()
        {
            ControlsHelper.SyncInvoke(this, delegate()
            {
                this.BringToFront();
            });
        }

        private void SetProgress(int min, int max, int current)
        {
            ControlsHelper.SyncInvoke(this._prgUpdateStatus, delegate()
            {
                // Each call sets the range and the position together, replacing whatever scale was
                // in use before.
                this._prgUpdateStatus.PositionMin = min;
                this._prgUpdateStatus.PositionMax = max;
                this._prgUpdateStatus.Position = current;
            });
        }

        private void StartProgress(int fromPos, int toPos)
        {
            ControlsHelper.SyncInvoke(this._prgUpdateStatus, delegate()
            {
                this._prgUpdateStatus.StartProgress(fromPos, toPos);
            });
        }

        private void StopProgress()
        {
            ControlsHelper.SyncInvoke(this._prgUpdateStatus, delegate()
            {
                this._prgUpdateStatus.StopProgress();
            });
        }

        private void StartPingPongProgress()
        {
            ControlsHelper.SyncInvoke(this._prgUpdateStatus, delegate()
            {
                // Ping-pong animation starts from whatever position the bar currently holds.
                this._prgUpdateStatus.StartPingPongProgress(this._prgUpdateStatus.Position);
            });
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Environment.Exit ends the process immediately, including the foreground update thread;
        /// a service that the update has stopped is started again first.
        /// </summary>
        private static void _btnCancel_Click(object sender, EventArgs e)
        {
            // Because the flag is volatile, a stop recorded on the update thread is seen here on
            // the UI thread.
            if (_serviceStopped)
            {
                ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
            }
            Environment.Exit(0);
        }

        #endregion
    }
}
