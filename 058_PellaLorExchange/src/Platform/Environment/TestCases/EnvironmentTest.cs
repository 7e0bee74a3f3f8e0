using System;
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IPC;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Resources;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Common.Net;
using System.Threading;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Environment.TestCases
{
    public sealed class EnvironmentTest : IUnitTest
    {
        /// <summary>
        ///  Current step while testing.
        /// </summary>
        private const int STEP_0 = 0;

        /// <summary>
        ///  Points to step 5 while testing.
        /// </summary>
        private const int STEP_5 = 5;

        /// <summary>
        ///  Points to step 10 while testing.
        /// </summary>
        private const int STEP_10 = 10;

        /// <summary>
        ///  Points to step 20 while testing.
        /// </summary>
        private const int STEP_20 = 20;

        /// <summary>
        ///  Points to step 30 while testing.
        /// </summary>
        private const int STEP_30 = 30;

        /// <summary>
        ///  Points to step 40 while testing.
        /// </summary>
        private const int STEP_40 = 40;

        /// <summary>
        ///  Points to step 45 while testing.
        /// </summary>
        private const int STEP_45 = 45;

        /// <summary>
        ///  Points to step 50 while testing.
        /// </summary>
        private const int STEP_50 = 50;

        /// <summary>
        ///  Points to step 55 while testing.
        /// </summary>
        private const int STEP_55 = 55;

        /// <summary>
        ///  Points to step 60 while testing.
        /// </summary>
        private const int STEP_60 = 60;

        /// <summary>
        ///  Points to step 65 while testing.
        /// </summary>
        private const int STEP_65 = 65;

        /// <summary>
        ///  Points to step 70 while testing.
        /// </summary>
        private const int STEP_70 = 70;

        /// <summary>
        ///  Points to step 74 while testing.
        /// </summary>
        private const int STEP_74 = 74;

        /// <summary>
        ///  Points to step 76 while testing.
        /// </summary>
        private const int STEP_76 = 76;

        /// <summary>
        ///  Points to step 78 while testing.
        /// </summary>
        private const int STEP_78 = 78;

        /// <summary>
        ///  Points to step 80 while testing.
        /// </summary>
        private const int STEP_80 = 80;

        /// <summary>
        ///  Points to step 90 while testing.
        /// </summary>
        private const int STEP_90 = 90;

        /// <summary>
        ///  Points to step 99 while testing.
        /// </summary>
        private const int STEP_99 = 99;

        /// <summary>
        ///  Points to step 100 while testing. Final step of testing.
        /// </summary>
        private const int STEP_100 = 100;

        /// <summary>
        /// Which attempt of the port test is being executed
        /// </summary>
        private enum TestRetryEnum : byte
        {
            /// <summary>
            /// First time
            /// </summary>
            first = 0,

            /// <summary>
            /// Second time
            /// </summary>
            second,

            /// <summary>
            /// Third time
            /// </summary>
            third,

            /// <summary>
            /// Fourth time
            /// </summary>
            fourth,

            /// <summary>
            /// Fifth time
            /// </summary>
            fifth,

            /// <summary>
            /// Sixth time
            /// </summary>
            sixth,

            /// <summary>
            /// Seventh time
            /// </summary>
            seventh,

            /// <summary>
            /// Eighth time
            /// </summary>
            eighth,

            /// <summary>
            /// Ninth time
            /// </summary>
            ninth,

            /// <summary>
            /// Tenth time
            /// </summary>
            tenth
        }

        /// <summary>
        /// Language Id of the execution
        /// </summary>
        private readonly int _languageId;

        /// <summary>
        /// Test should run by default
        /// </summary>
        private bool _testShouldRunByDefault = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="languageId">Language Id of the execution</param>
        public EnvironmentTest(
            int languageId)
        {
            _languageId = languageId;
        }

        #region IUnitTest Members

        /// <summary>
        /// Delegate for reporting progress
        /// </summary>
        public event ReportProgressDelegate OnReportProgress;

        /// <summary>
        /// Delegate for adding repair suggestion
        /// </summary>
        public event AddRepairDescription OnAddRepairDescription;

        /// <summary>
        /// Determines if the database is needed
        /// </summary>
        public bool RequiresDatabase
        {
            get { return false; }
        }

        /// <summary>
        /// The test description
        /// </summary>
        public string TestDescription
        {
            // Text id 0 is the test description. In the run itself, id 0 is also used as the first
            // section header.
            get { return EnvironmentTestTextResources.GetText(_languageId, 0); }
        }

        /// <summary>
        /// Determines if the test should be run by default
        /// </summary>
        public bool TestShouldRunByDefault
        {
            get { return _testShouldRunByDefault; }
            set { _testShouldRunByDefault = value; }
        }

        /// <summary>
        /// Tests the environment
        /// </summary>
        /// <returns>Success or failure</returns>
        public UnitTestResultEnum RunTest()
        {
            // Results build up as flags. A successful step ORs in Success. A failing step assigns
            // FailWarning outright, which clears any earlier bits, and later Success ORs keep the
            // FailWarning bit set. For example, if step one succeeds and step two fails, the value
            // is FailWarning, and a later success makes it FailWarning | Success.
            UnitTestResultEnum retValue = default(UnitTestResultEnum);
            // currentStep goes up with most messages and is passed as the "from" value. The STEP_
            // constants are the "to" targets, and they rise from 5 to 100 as the sections go by.
            int currentStep = STEP_0;
            // Start Services section

			// *** Engine ***
			ReportProgress(UnitTestProgressTypeEnum.StartInfo, GetText(0), null, currentStep, STEP_5); currentStep++;
            // TEST:
            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(1), null, currentStep, STEP_10); currentStep++;

            // When the header is null, the message is a detail line. When the message is null, the
            // header starts a new section.
            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(2), currentStep, STEP_10);

            // This starts as false so that a failed lookup counts as "not installed". That flag
            // also controls whether the service is stopped or restarted later.
            bool isEngineServiceInstalled = false;
            try
            {
                isEngineServiceInstalled = ServiceHelper.IsServiceInstalled(
                    WhitelabelConfiguration.SolutionServiceName);
                if (isEngineServiceInstalled)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(3), currentStep, STEP_20); currentStep++;
                    retValue |= UnitTestResultEnum.Success;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(4), currentStep, STEP_20); currentStep++;
                    retValue |= UnitTestResultEnum.FailWarning;
                }
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(5), currentStep, STEP_20); currentStep++;
                // An exception while checking installation is treated as a failure, and the
                // service is then handled as not installed.
                retValue = UnitTestResultEnum.FailWarning;
                //an unexpected error occurred
            }

			// *** Webserver ***
			ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(6), currentStep, STEP_20); currentStep++;

            bool isWebserverServiceInstalled = false;
            try
            {
                isWebserverServiceInstalled = ServiceHelper.IsServiceInstalled(
                    WhitelabelConfiguration.WebserverServiceName);
                if (isWebserverServiceInstalled)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(7), currentStep, STEP_30); currentStep++;
                    retValue |= UnitTestResultEnum.Success;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(8), currentStep, STEP_30); currentStep++;
                    retValue |= UnitTestResultEnum.FailWarning;
                }
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(9), currentStep, STEP_30); currentStep++;
				retValue = UnitTestResultEnum.FailWarning;
				//an unexpected error occurred
            }
            // One repair suggestion covers both services, and it is added once even if both are
            // missing.
            if (isEngineServiceInstalled == false || isWebserverServiceInstalled == false)
            {
				AddRepairDescription(
					new RepairServicesNotInstalled(_languageId));
            }

            // Tests IPC settings.
            // TEST:
            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(STEP_10), null, currentStep, STEP_30); currentStep++;

            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(11), currentStep, STEP_30);
            // TCP/IP is the fallback when reading the configuration throws, so the port tests
            // still run in that case.
            IPCTypeEnum ipcType = IPCTypeEnum.TCPIP;

            try
            {
                // Read the configured IPC type.
                ipcType = Configuration.IpcType;
                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(12), ipcType), currentStep, STEP_40); currentStep++;
                retValue |= UnitTestResultEnum.Success;
            }
            catch (Exception)
            {
                // An unexpected error has occurred.
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(13), currentStep, STEP_40); currentStep++;
                retValue = UnitTestResultEnum.FailWarning;
            }

            // TEST:
            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(14), null, currentStep, STEP_40); currentStep++;

            ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(15), WhitelabelConfiguration.EngineIPCPort), currentStep, STEP_40);
            // The port checks make sense only for TCP/IP IPC. For other IPC types, both services
            // are left untouched.
            if (ipcType == IPCTypeEnum.TCPIP)
            { // The required IPC method is TCP/IP

                bool engineServiceWasRunning = false, engineServiceStopped = false;
                int numberOfTries;
                bool hasSucceeded;
                try
                {
                    engineServiceWasRunning = false;
                    engineServiceStopped = false;
                    
                    // An engine that is not installed is never stopped or started. Only its port
                    // is checked.
                    if (isEngineServiceInstalled)
                    {
						// Stop Engine
						ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(3), currentStep, STEP_40);
                    
						// Whether the engine was running is recorded before anything is stopped,
						// because that decides the later restart.
						engineServiceWasRunning = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName);
                    
						if (engineServiceWasRunning)
						{
							// Stop the service
							ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(16), currentStep, STEP_45); currentStep++;

							ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(17), currentStep, STEP_45);
							// Stopping the service frees its IPC port, so the free-port test below
							// shows whether anything else is using it.
							engineServiceStopped = ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName);

							if (engineServiceStopped)
							{
								ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(18), currentStep, STEP_50); 
								currentStep++;
							}
							if (engineServiceStopped == false)
							{
                                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(19), currentStep, STEP_55); 
                                currentStep++;
								retValue = UnitTestResultEnum.FailWarning;
							}
						}
						else
						{
							// A service that is installed but not running is only a warning
							// message. It does not change the result.
							ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(20), currentStep, STEP_55); currentStep++;
						}
                    }

					// Use TCP/IP to test the settings and try again
					ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(21), WhitelabelConfiguration.EngineIPCPort), currentStep, STEP_60);

                    // The port test runs only when the engine cannot be holding the port: it is
                    // not installed, it was not running, or it was stopped here. If the stop
                    // failed, the test is skipped, because the port would still be in use.
                    if (isEngineServiceInstalled == false || engineServiceWasRunning == false || engineServiceStopped)
                    {
                        hasSucceeded = false;
                        // This tries up to 10 times, 4000 ms apart, so a busy port can hold the
                        // test for about 40 seconds before it fails. The count must stay at 10 or
                        // less so that the TestRetryEnum cast below always gives a named value (0
                        // = first … 9 = tenth).
                        for (numberOfTries = 0; numberOfTries < 10; numberOfTries++)
                        {
                            // Test the Port to see if it is free.
                            int numberTest = PortHelper.PortTest(WhitelabelConfiguration.EngineIPCPort);

                            // The port counts as free only when PortTest returns the same port
                            // number it was given. Any other return value is treated as busy and
                            // the loop tries again.
                            if (numberTest == WhitelabelConfiguration.EngineIPCPort)
                            {
                                // The cast turns the zero-based attempt index into an ordinal for
                                // the message, e.g. 2 becomes "third".
                                ReportProgress(UnitTestProgressTypeEnum.Success, null, String.Format(GetText(22), (TestRetryEnum)numberOfTries), currentStep, STEP_60);
                                retValue |= UnitTestResultEnum.Success;
                                hasSucceeded = true;
                                break;
                            }
                            else
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(23), (TestRetryEnum)numberOfTries), currentStep, STEP_60); currentStep++;
                                // The wait gives a service that was just stopped time to release
                                // its socket before the next check.
                                Thread.Sleep(4000);
                            }
                        }
                        // If every attempt fails, the result is FailWarning. The engine is still
                        // restarted below if it was stopped.
                        if (hasSucceeded == true)
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(24), WhitelabelConfiguration.EngineIPCPort), currentStep, STEP_70); currentStep++;
                            retValue |= UnitTestResultEnum.Success;
                        }
                        else
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Error, null, String.Format(GetText(25), WhitelabelConfiguration.EngineIPCPort), currentStep, STEP_70); currentStep++;
                            retValue = UnitTestResultEnum.FailWarning;
                        }
                    }
                    // The engine is restarted only when it was running before and this test
                    // stopped it, so the service ends in the same state it started in.
                    if (isEngineServiceInstalled)
                    {
						if (engineServiceWasRunning)
						{
							if (engineServiceStopped)
							{
								ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(26), currentStep, STEP_70); currentStep++;

								// Start it again only if it was running before.
								bool engineServiceStarted = ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
							
								if (engineServiceStarted)
								{
									ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(16), currentStep, STEP_70);
								}
								else
								{
									ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(27), currentStep, STEP_70);
									retValue = UnitTestResultEnum.FailWarning;
								}
							}
						}
                    }
                }
                catch (Exception)
                {
                    // If an exception happens after the stop, the engine is started again here.
                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(28), currentStep, STEP_70); currentStep++;
                    retValue = UnitTestResultEnum.FailWarning;
                    if (engineServiceStopped)
                    {
                        try
                        {
                            ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    //an unexpected error occurred
                }

                // Check to see if the webserver was running and stop it so that the free port test can run.
                IWebserverConfiguration webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
                int webPort = webserverConfiguration.GetSolutionWebsitePort();
                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(29), webPort), currentStep, STEP_70); currentStep++;
                bool webserverServiceStopped = false;
                try
                {
                    bool webserverServiceWasRunning = false;

                    // A webserver that is not installed is never stopped or started. Only its port
                    // is checked.
                    if (isWebserverServiceInstalled)
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(7), currentStep, STEP_70);
                        
                        webserverServiceWasRunning = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.WebserverServiceName);

                        if (webserverServiceWasRunning)
                        {
                            // Stop the service
                            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(30), currentStep, STEP_70); currentStep++;

                            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(31), currentStep, STEP_70);
                            webserverServiceStopped = ServiceHelper.StopService(WhitelabelConfiguration.WebserverServiceName);

                            if (webserverServiceStopped)
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(32), currentStep, STEP_70); currentStep++;
                            }
                            if (webserverServiceStopped == false)
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(33), currentStep, STEP_70); currentStep++;
                                retValue = UnitTestResultEnum.FailWarning;
                            }
                        }
                        else
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(34), currentStep, STEP_70); currentStep++;
                        }
                    }

                    // The same rule as for the engine applies, but there is a single check and no
                    // retries. A webserver that was just stopped gets no wait time before its port
                    // is tested.
                    if (isWebserverServiceInstalled == false || webserverServiceWasRunning == false || webserverServiceStopped)
                    {
                        // Test the Port to see if it is free.
                        int numberTest = PortHelper.PortTest(webPort);

                        if (numberTest == webPort)
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(35), webPort), currentStep, STEP_70); currentStep++;
                            retValue |= UnitTestResultEnum.Success;
                        }
                        else
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Error, null, String.Format(GetText(36), webPort), currentStep, STEP_70); currentStep++;
                            retValue = UnitTestResultEnum.FailWarning;
                        }
                    }
                    // The webserver is restarted only if this test stopped it. A failed restart is
                    // reported but does not stop the remaining checks.
                    if (isWebserverServiceInstalled)
                    {
                        if (webserverServiceWasRunning)
                        {
                            if (webserverServiceStopped)
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(37), currentStep, STEP_70); 
								currentStep++;

                                // Start it again only if it was running before.
                                bool webserverServiceStarted = ServiceHelper.StartService(WhitelabelConfiguration.WebserverServiceName);

                                if (webserverServiceStarted)
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(30), currentStep, STEP_70);
                                }
                                else
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(38), currentStep, STEP_70);
                                    retValue = UnitTestResultEnum.FailWarning;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // If an exception happens after the stop, the webserver is started again here.
                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(39), currentStep, STEP_70); currentStep++;
                    retValue = UnitTestResultEnum.FailWarning;
                    if (webserverServiceStopped)
                    {
                        try
                        {
                            ServiceHelper.StartService(WhitelabelConfiguration.WebserverServiceName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    //an unexpected error occurred
                }
            }
            else
            {
                // The IPC type was not TCP/IP so let the customer know that we are ignoring the port test for now.
                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(12), ipcType), currentStep, STEP_70); currentStep++;

                ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(STEP_40), currentStep, STEP_70);
            }
            // This checks again after any restarts. It only looks at running state when both
            // services are installed, because otherwise the "not installed" suggestion already
            // applies.
            if (isEngineServiceInstalled && isWebserverServiceInstalled)
            {
                if (ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName) == false ||
                    ServiceHelper.IsServiceRunning(WhitelabelConfiguration.WebserverServiceName) == false)
                {
					AddRepairDescription(
						new RepairServiceNotRunning(_languageId));
                }
            }

            // Get some OS specifications.
            // TEST:

            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(41), null, currentStep, STEP_80); currentStep++;

            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(42), currentStep, STEP_80);
            // All four OS queries share one try block, so the first one that throws skips the rest
            // and gives a single error message.
            try
            {
                string productName = OSInfoEx.GetOperatingSystemName();
                
                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(43), productName), currentStep, STEP_80); currentStep++;
                retValue |= UnitTestResultEnum.Success;

                string productType = OSInfoEx.GetOperatingProductType();

                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(44), productType), currentStep, STEP_80); currentStep++;
                retValue |= UnitTestResultEnum.Success;

                string platformName = EnvironmentEx.PlatformName;

                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(45), platformName), currentStep, STEP_80); currentStep++;
                retValue |= UnitTestResultEnum.Success;

                OperatingSystemVersionEnum operatingSystemVersion = OSInfoEx.GetOperatingSystemType();

                ReportProgress(UnitTestProgressTypeEnum.Running, null, String.Format(GetText(46), operatingSystemVersion), currentStep, STEP_80); currentStep++;
                retValue |= UnitTestResultEnum.Success;
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(47), currentStep, STEP_80); currentStep++;
                retValue = UnitTestResultEnum.FailWarning;
                //an unexpected error occurred
            }

            // 64bits check
            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(48), null, currentStep, STEP_90); currentStep++;

            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(49), currentStep, STEP_90);
            try
            {
                // If the process is not in 64-bit mode, it is reported as 32-bit. Both outcomes
                // count as success, so this check only informs.
                bool is32Bit = EnvironmentEx.Is64BitMode == false;

                if (is32Bit)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(50), currentStep, STEP_90); currentStep++;
                    retValue |= UnitTestResultEnum.Success;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(51), currentStep, STEP_90); currentStep++;
                    retValue |= UnitTestResultEnum.Success;
                }
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(52), currentStep, STEP_90); currentStep++;
                retValue = UnitTestResultEnum.FailWarning;
                //an unexpected error occurred
            }

            // Determine the Exchange server version.
            // TEST:
            ReportProgress(UnitTestProgressTypeEnum.Running, GetText(53), null, currentStep, STEP_90); currentStep++;

            ReportProgress(UnitTestProgressTypeEnum.Running, null, GetText(54), currentStep, STEP_90);

            try
            {
                // get the exchange version
                SimpleServerDirectory simpleServerDirectory = new SimpleServerDirectory();
                // The version name is taken from the enum with Enum.GetName. A value with no named
                // member gives a null name in the message.
                ExchangeServerVersionEnum exchangeServerVersion = simpleServerDirectory.GetExchangeServerVersionUsingSimpleCheck();
                
                
                // Report the Exchange version
                ReportProgress(UnitTestProgressTypeEnum.Running, null, 
                    String.Format(GetText(55), 
                    Enum.GetName(typeof(ExchangeServerVersionEnum), exchangeServerVersion)), 
                    currentStep, STEP_99); currentStep++;
                
                
                retValue |= UnitTestResultEnum.Success;

            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(56), currentStep, STEP_99); currentStep++;
                retValue = UnitTestResultEnum.FailWarning;
                //an unexpected error occurred
            }
            
            // The final verdict checks only whether the FailWarning bit is set, so any failure
            // anywhere in the run outweighs every success. Nothing in this method sets Warning, so
            // that branch depends only on the flag values of UnitTestResultEnum.
            if ((retValue & UnitTestResultEnum.FailWarning) == UnitTestResultEnum.FailWarning)
            {
                // Something unexpected has happened, tell the customer to contact support.
                ReportProgress(UnitTestProgressTypeEnum.Finished_Failed, GetText(57), null, currentStep, STEP_100);
            }
            else if ((retValue & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning)
            {
                // Something happened and as such we need to let the customer know.
                ReportProgress(UnitTestProgressTypeEnum.Finished_Warning, GetText(58), null, currentStep, STEP_100);
            }
            else
            {
                // Everything seems to be fine so let the customer know.
                ReportProgress(UnitTestProgressTypeEnum.Finished_Succeeded, GetText(59), null, currentStep, STEP_100);
            }
            // The caller gets the flag combination, not just the final message type.
            return retValue;
        }

        #endregion

        /// <summary>
        /// Returns the text at the position
        /// </summary>
        /// <param name="textId">Text Id</param>
        /// <returns>Text</returns>
        private string GetText(int textId)
        {
            // Localization - start

            return EnvironmentTestTextResources.GetText(_languageId, textId);

            // Localization - end
        }

        /// <summary>
        /// Reports Progress
        /// </summary>
        /// <param name="type">Report Progress Type</param>
        /// <param name="header">Header text</param>
        /// <param name="message">Message text</param>
        /// <param name="stepFrom">Step Count</param>
        /// <param name="stepTo">Steps to do</param>
        private void ReportProgress(
            UnitTestProgressTypeEnum type,
            string header,
            string message,
            int stepFrom,
            int stepTo)
        {
            // With no subscriber, progress is silently dropped and the test still runs.
            if (OnReportProgress != null)
            {
                OnReportProgress(type, header, message, stepFrom, stepTo);
            }
        }

        /// <summary>
        /// Add repair description
        /// </summary>
        /// <param name="repairDescription">repairDescription</param>
        private void AddRepairDescription(
            IUnitTestRepairDescription repairDescription)
        {
            // With no subscriber, repair suggestions are discarded.
            if (OnAddRepairDescription != null)
            {
                OnAddRepairDescription(repairDescription);
            }
        }
    }
}
