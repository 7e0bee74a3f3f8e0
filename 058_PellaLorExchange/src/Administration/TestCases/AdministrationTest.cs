namespace PellaLor.Exchange.Administration.TestCases
{
    using System;
    using System.Threading;

    using PellaLor.Common;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Platform.Service;
    using PellaLor.Common.Platform.Webserver;
    using PellaLor.Common.Windows.TestCases;

    /// <summary>
    /// Tests the administration module: the engine (SEM) service and the administration module's webserver service must
    /// both be installed and running (a service that is not is started, and stopped again at the end), and the
    /// administration module must answer its system diagnostics web method (wm/sysdiagtest) with "1".
    /// </summary>
    public sealed class AdministrationTest : IUnitTest
    {
        /// <summary>
        /// The web method of the administration module that answers the system diagnostics.
        /// </summary>
        private const string SYSTEM_DIAGNOSTICS_TEST_METHOD = "wm/sysdiagtest";

        /// <summary>
        /// Attempts to reach the administration module, one second apart (as its text says).
        /// </summary>
        private const int CONNECTION_RETRIES = 10;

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
        public AdministrationTest(int languageId)
        {
            _languageId = languageId;
        }

        #region IUnitTest Members

        public event ReportProgressDelegate OnReportProgress;

        public event AddRepairDescription OnAddRepairDescription;

        public bool RequiresDatabase
        {
            get { return false; }
        }

        public string TestDescription
        {
            get { return GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_TEST); }
        }

        public bool TestShouldRunByDefault
        {
            get { return _testShouldRunByDefault; }
            set { _testShouldRunByDefault = value; }
        }

        /// <summary>
        /// Tests the administration module
        /// </summary>
        /// <returns>Success, or the warning and failure flags of the steps that did not succeed</returns>
        public UnitTestResultEnum RunTest()
        {
            UnitTestResultEnum result = UnitTestResultEnum.None;

            ReportProgress(UnitTestProgressTypeEnum.StartInfo, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_TEST), null, 0, 5);
            ReportProgress(UnitTestProgressTypeEnum.Progress, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_MODULE_TEST_SEM_SERVICE_AND_ADMINISTRATION_MODULE_SERVICE_MUST_BOTH_BE_RUNNING), null, 5, 10);

            bool engineInstalled = IsInstalled(WhitelabelConfiguration.SolutionServiceName, AdministrationTestTextResources.TEXT_ID_TESTING_SEM_SERVICE_INSTALLED, ref result, 10);
            bool webserverInstalled = IsInstalled(WhitelabelConfiguration.WebserverServiceName, AdministrationTestTextResources.TEXT_ID_TESTING_ADMINISTRATION_MODULE_SERVICE_INSTALLED, ref result, 20);

            if (engineInstalled && webserverInstalled)
            {
                bool engineStarted, webserverStarted;
                bool engineRunning = IsRunning(WhitelabelConfiguration.SolutionServiceName, AdministrationTestTextResources.TEXT_ID_TESTING_SEM_SERVICE_IS_RUNNING, ref result, out engineStarted, 30);
                bool webserverRunning = IsRunning(WhitelabelConfiguration.WebserverServiceName, AdministrationTestTextResources.TEXT_ID_TESTING_ADMINISTRATION_MODULE_SERVICE_IS_RUNNING, ref result, out webserverStarted, 40);

                if (engineRunning && webserverRunning)
                {
                    TestConnectivity(ref result);
                }

                // What this test started is stopped again, so the services end as they were.
                if (engineStarted)
                {
                    Stop(WhitelabelConfiguration.SolutionServiceName, AdministrationTestTextResources.TEXT_ID_TRYING_TO_STOP_SEM_SERVICE, ref result, 90);
                }
                if (webserverStarted)
                {
                    Stop(WhitelabelConfiguration.WebserverServiceName, AdministrationTestTextResources.TEXT_ID_TRYING_TO_STOP_ADMINISTRATION_MODULE_SERVICE, ref result, 95);
                }
            }

            if ((result & UnitTestResultEnum.Failure) == UnitTestResultEnum.Failure)
            {
                ReportProgress(UnitTestProgressTypeEnum.EndError, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_TEST_FAILED), null, 99, 100);
            }
            else if ((result & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning)
            {
                ReportProgress(UnitTestProgressTypeEnum.EndWarning, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_TEST_WARNING), null, 99, 100);
            }
            else
            {
                ReportProgress(UnitTestProgressTypeEnum.EndSuccess, GetText(AdministrationTestTextResources.TEXT_ID_ALL_ADMINISTRATION_TESTS_FINISHED_SUCCESSFULLY), null, 99, 100);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Whether the service is installed; the texts follow the one of the test (testing, installed, can not be
        /// performed, test failed).
        /// </summary>
        private bool IsInstalled(string serviceName, int textId, ref UnitTestResultEnum result, int step)
        {
            ReportProgress(UnitTestProgressTypeEnum.Progress, null, GetText(textId), step, step + 5);
            try
            {
                if (ServiceHelper.IsServiceInstalled(serviceName))
                {
                    ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(textId + 1), step, step + 5);
                    result |= UnitTestResultEnum.Success;
                    return true;
                }

                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(textId + 2), step, step + 5);
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(textId + 3), step, step + 5);
            }

            result |= UnitTestResultEnum.Failure;
            return false;
        }

        /// <summary>
        /// Whether the service runs, starting it when it does not; the texts follow the one of the test (testing,
        /// running, not running, trying to start, started, can not be performed, test failed).
        /// </summary>
        private bool IsRunning(string serviceName, int textId, ref UnitTestResultEnum result, out bool started, int step)
        {
            started = false;
            ReportProgress(UnitTestProgressTypeEnum.Progress, null, GetText(textId), step, step + 5);
            try
            {
                if (ServiceHelper.IsServiceRunning(serviceName))
                {
                    ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(textId + 1), step, step + 5);
                    result |= UnitTestResultEnum.Success;
                    return true;
                }

                ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(textId + 2), step, step + 5);
                ReportProgress(UnitTestProgressTypeEnum.Progress, null, GetText(textId + 3), step, step + 5);
                if (ServiceHelper.StartService(serviceName))
                {
                    started = true;
                    ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(textId + 4), step, step + 5);
                    result |= UnitTestResultEnum.Warning;
                    return true;
                }

                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(textId + 5), step, step + 5);
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(textId + 6), step, step + 5);
            }

            result |= UnitTestResultEnum.Failure;
            return false;
        }

        /// <summary>
        /// Stops a service this test started; the texts follow the one of the test (trying to stop, stopped, failed to
        /// stop, stop test failed).
        /// </summary>
        private void Stop(string serviceName, int textId, ref UnitTestResultEnum result, int step)
        {
            ReportProgress(UnitTestProgressTypeEnum.Progress, null, GetText(textId), step, step + 4);
            try
            {
                if (ServiceHelper.StopService(serviceName))
                {
                    ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(textId + 1), step, step + 4);
                    return;
                }

                ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(textId + 2), step, step + 4);
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(textId + 3), step, step + 4);
            }

            result |= UnitTestResultEnum.Warning;
        }

        /// <summary>
        /// Asks the administration module's system diagnostics web method, up to ten times, a second apart.
        /// </summary>
        private void TestConnectivity(ref UnitTestResultEnum result)
        {
            ReportProgress(UnitTestProgressTypeEnum.Progress, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_MODULE_TEST), null, 50, 60);
            ReportProgress(UnitTestProgressTypeEnum.Progress, null, GetText(AdministrationTestTextResources.TEXT_ID_TESTING_CONNECTIVITY_TO_ADMINISTRATION_MODULE_RETRYING_10_TIMES_WITH_A_DELAY_OF_1_SECOND_BETWEEN), 50, 60);
            try
            {
                IWebserverConfiguration webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
                string url = string.Format("http://{0}:{1}/{2}", webserverConfiguration.GetSolutionWebsiteLocation(), webserverConfiguration.GetSolutionWebsitePort(), SYSTEM_DIAGNOSTICS_TEST_METHOD);

                for (int attempt = 1; attempt <= CONNECTION_RETRIES; attempt++)
                {
                    string answer;
                    bool answered;
                    using (HttpClient httpClient = new HttpClient())
                    {
                        answered = httpClient.DownloadString(url, out answer);
                    }

                    if (answered && answer == "1")
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Progress, null, String.Format(GetText(AdministrationTestTextResources.TEXT_ID_CONNECTION_SUCCEEDED_AT_RETRY_TRY), attempt), 60, 80);
                        ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(AdministrationTestTextResources.TEXT_ID_CONNECTION_SUCCESSFUL), 60, 80);
                        result |= UnitTestResultEnum.Success;
                        return;
                    }

                    ReportProgress(UnitTestProgressTypeEnum.Progress, null, String.Format(GetText(AdministrationTestTextResources.TEXT_ID_CONNECTION_FAILED_AT_RETRY_TRY), attempt), 60, 80);
                    if (attempt != CONNECTION_RETRIES)
                    {
                        Thread.Sleep(1000);
                    }
                }

                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(AdministrationTestTextResources.TEXT_ID_CONNECTION_FAILED), 60, 80);
            }
            catch (Exception)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(AdministrationTestTextResources.TEXT_ID_ADMINISTRATION_MODULE_TEST_FAILED), 60, 80);
            }

            result |= UnitTestResultEnum.Failure;
        }

        /// <summary>
        /// Returns the text of the id
        /// </summary>
        private string GetText(int textId)
        {
            return AdministrationTestTextResources.GetText(_languageId, textId);
        }

        /// <summary>
        /// Reports Progress
        /// </summary>
        private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
        {
            if (OnReportProgress != null)
            {
                OnReportProgress(type, header, message, stepFrom, stepTo);
            }
        }
    }
}
