/*
 * Checks whether this machine can reach three services in a fixed order: a license server and an
 * update server by HTTP GET, then the community network through CommunityCore. Each check reports
 * its start and its outcome through OnReportProgress, using localized texts from
 * ConnectivityTestTextResources. Each check also folds its outcome into a UnitTestResultEnum flag
 * set, which the final summary step reads. The two HTTP checks share one client variable and one
 * response-stream variable; each finally block disposes them and resets them to null before the
 * next check reuses them. A failing check never stops the later ones.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Core;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Common.Net.Http;
using System.IO;

namespace PellaLor.Common.Windows.Applications.ConnectivityTest.TestCases
{
    /// <summary>
    /// Connection check test
    /// </summary>
    public sealed class ConnectivityTest : IUnitTest
    {
        #region Private declarations
        /// <summary>
        /// Backing field for OnReportProgress. It is null while nothing is subscribed, and then
        /// ReportProgress drops every report.
        /// </summary>
        private ReportProgressDelegate onReportProgress;
        /// <summary>
        /// Backing field for OnAddRepairDescription; RunTest never raises it.
        /// </summary>
        private AddRepairDescription onAddRepairDescription;
        /// <summary>
        /// Language ID passed to every text lookup; it is fixed at construction.
        /// </summary>
        private readonly int _languageId;
        private bool _testShouldRunByDefault = true;
        #endregion

        #region Public declarations
        public event ReportProgressDelegate OnReportProgress
        {
            // Lock-free subscribe: read the current list, build the combined one, and publish it
            // with CompareExchange only if no other thread changed the field in between; otherwise
            // retry. Delegate.Combine treats a null list as empty, so the first handler becomes
            // the list itself.
            add
            {
                ReportProgressDelegate oldValue;
                ReportProgressDelegate newValue;
                do
                {
                    oldValue = onReportProgress;
                    newValue = (ReportProgressDelegate)Delegate.Combine(oldValue, value);
                } while (oldValue != System.Threading.Interlocked.CompareExchange<ReportProgressDelegate>(ref onReportProgress, newValue, oldValue));
            }
            // Same retry loop for unsubscribing. Removing the last handler leaves the field null,
            // and removing a handler that is not subscribed leaves the list unchanged.
            remove
            {
                ReportProgressDelegate oldValue;
                ReportProgressDelegate newValue;
                do
                {
                    oldValue = onReportProgress;
                    newValue = (ReportProgressDelegate)Delegate.Remove(oldValue, value);
                } while (oldValue != System.Threading.Interlocked.CompareExchange<ReportProgressDelegate>(ref onReportProgress, newValue, oldValue));
            }
        }
        /// <summary>
        /// Same lock-free accessors as OnReportProgress, here for the repair-description handlers.
        /// </summary>
        public event AddRepairDescription OnAddRepairDescription
        {
            add
            {
                AddRepairDescription oldValue;
                AddRepairDescription newValue;
                do
                {
                    oldValue = onAddRepairDescription;
                    newValue = (AddRepairDescription)Delegate.Combine(oldValue, value);
                } while (oldValue != System.Threading.Interlocked.CompareExchange<AddRepairDescription>(ref onAddRepairDescription, newValue, oldValue));
            }
            remove
            {
                AddRepairDescription oldValue;
                AddRepairDescription newValue;
                do
                {
                    oldValue = onAddRepairDescription;
                    newValue = (AddRepairDescription)Delegate.Remove(oldValue, value);
                } while (oldValue != System.Threading.Interlocked.CompareExchange<AddRepairDescription>(ref onAddRepairDescription, newValue, oldValue));
            }
        }

        /// <summary>
        /// This test never needs a database.
        /// </summary>
        public bool RequiresDatabase
        {
            get { return false; }
        }

        public bool TestShouldRunByDefault
        {
            get { return _testShouldRunByDefault; }
            set { _testShouldRunByDefault = value; }
        }

        /// <summary>
        /// Runs the three checks and returns their combined flags. A success ORs in ThingsFixed. A
        /// false return ORs in FatalError, except in the update check, which ORs in CouldNotFixAll.
        /// An exception in any check sets FatalError.
        /// </summary>
        public UnitTestResultEnum RunTest()
        {
            #region Variable declarations
            UnitTestResultEnum result = UnitTestResultEnum.Unaffected;

            /* Steps */
            const int STEP_0 = 0;
            // Progress percentages: 0 to 5 for the title, 5 to 30 for the license check, 30 to 60
            // for update, 60 to 90 for community, and 99 to 100 for the summary. A check's start
            // is reported over its whole range, and its success or false-return outcome at the
            // range's end.
            const int STEP_5 = 5;
            const int STEP_30 = 30;
            const int STEP_60 = 60;
            const int STEP_90 = 90;
            const int STEP_99 = 99;
            const int STEP_100 = 100;
            #endregion

            // Title report with an empty message. Each check below first sends its test-type name
            // as the header with a null message, then the detail text with a null header.
            ReportProgress(UnitTestProgressTypeEnum.Important, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectivityTest), "", STEP_0, STEP_5);
            
            #region License Server
            // Entry 0 of the TestTypes text names the license check.
            ReportProgress(UnitTestProgressTypeEnum.Normal, ConnectivityTestTextResources.GetMultipleEntryText(_languageId, ConnectivityTestTextResources.TextIDTestTypes, 0), null, STEP_5, STEP_30);
            ReportProgress(UnitTestProgressTypeEnum.Normal, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDTestingConnectivityToPellaLorLicenseServer), STEP_5, STEP_30);

            // Declared outside the try so that finally can dispose them; the update check reuses
            // both variables.
            HttpClient httpClient = null;
            Stream data = null;
            try
            {
                httpClient = new HttpClient();
                // Success needs both a true return and a non-empty body; an empty response counts
                // as a failure.
                // the licence server: the app setting LicenseServerUrl, else the vendor's
                if (httpClient.Get(Configuration.AppSettings["LicenseServerUrl"] ?? "http://login.vendor.example/loginsystem/Profile/?", out data)
                    && data.Length != 0)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Succeeded, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionSuccessfull), STEP_30, STEP_30);
                    result |= UnitTestResultEnum.ThingsFixed;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_30, STEP_30);
                    result |= UnitTestResultEnum.FatalError;
                }
            }
            catch
            {
                ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_30, STEP_30);
                result = UnitTestResultEnum.FatalError;
            }
            finally
            {
                // Resetting to null after Dispose matters because the update check reuses these
                // variables. If its HttpClient constructor threw, its finally would otherwise
                // dispose these already-disposed objects again.
                if (data != null)
                {
                    data.Dispose();
                    data = null;
                }
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
            #endregion

            #region Update Server
            // Index 2 is Update in the default TestTypes text, which lists License, Community,
            // Update, while the run order here puts Update second.
            ReportProgress(UnitTestProgressTypeEnum.Normal, ConnectivityTestTextResources.GetMultipleEntryText(_languageId, ConnectivityTestTextResources.TextIDTestTypes, 2), null, STEP_30, STEP_60);
            ReportProgress(UnitTestProgressTypeEnum.Normal, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDTestingConnectivityToPellaLorUpdateServer), STEP_30, STEP_60);

            try
            {
                // A fresh client for this check, since the license check's finally disposed the
                // previous one.
                httpClient = new HttpClient();
                // An Update failure without an exception only adds CouldNotFixAll, so on its own
                // it reports RepairFailed instead of FatalError.
                // the update server: the app setting ProductUpdateServerUrl, else the vendor's
                if (httpClient.Get(Configuration.AppSettings["ProductUpdateServerUrl"] ?? "http://update.vendor.example/Enterprise/Service.axd?Action=QueryUpdate", out data)
                    && data.Length != 0)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Succeeded, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionSuccessfull), STEP_60, STEP_60);
                    result |= UnitTestResultEnum.ThingsFixed;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_60, STEP_60);
                    result |= UnitTestResultEnum.CouldNotFixAll;
                }
            }
            catch
            {
                ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_60, STEP_60);
                result = UnitTestResultEnum.FatalError;
            }
            finally
            {
                if (data != null)
                {
                    data.Dispose();
                    data = null;
                }
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
            #endregion

            #region Community Server
            // Entry 1 of the TestTypes text names the community check.
            ReportProgress(UnitTestProgressTypeEnum.Normal, ConnectivityTestTextResources.GetMultipleEntryText(_languageId, ConnectivityTestTextResources.TextIDTestTypes, 1), null, STEP_60, STEP_90);
            ReportProgress(UnitTestProgressTypeEnum.Normal, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDTestingConnectivityToPellaLorCommunityNetwork), STEP_60, STEP_90);

            // The health values are required out arguments, but only the boolean return decides
            // the outcome.
            uint onlinePhases, combinedSpamCaught, myTasks;
            CommunityCore communityCore = null;
            try
            {
                communityCore = CommunityCore.Current;
                if (communityCore.GetCommunityHealth(true, out onlinePhases, out combinedSpamCaught, out myTasks))
                {
                    ReportProgress(UnitTestProgressTypeEnum.Succeeded, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionSuccessfull), STEP_90, STEP_90);
                    result |= UnitTestResultEnum.ThingsFixed;
                }
                else
                {
                    ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_90, STEP_90);
                    result |= UnitTestResultEnum.FatalError;
                }
            }
            catch
            {
                ReportProgress(UnitTestProgressTypeEnum.Failed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectionFailed), STEP_60, STEP_60);
                result = UnitTestResultEnum.FatalError;
            }
            finally
            {
                if (communityCore != null)
                {
                    communityCore.Dispose();
                    communityCore = null;
                }
            }
            #endregion

            #region Summary
            // The worst outcome wins: FatalError is tested first, then CouldNotFixAll. Example: if
            // the license check fails and the update check returns false, FatalError and
            // CouldNotFixAll are both set, so the FatalError summary is chosen.
            if ((result & UnitTestResultEnum.FatalError) == UnitTestResultEnum.FatalError)
            {
                ReportProgress(UnitTestProgressTypeEnum.FatalError, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDTestFailed), STEP_99, STEP_100);
            }
            else if ((result & UnitTestResultEnum.CouldNotFixAll) == UnitTestResultEnum.CouldNotFixAll)
            {
                ReportProgress(UnitTestProgressTypeEnum.RepairFailed, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDTestFailed), STEP_99, STEP_100);
            }
            else
            {
                // Reached only when neither failure flag is set, which means every check succeeded
                // and only ThingsFixed was added.
                ReportProgress(UnitTestProgressTypeEnum.NoRepairRequired, null, ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDAllTestFinished), STEP_99, STEP_100);
            }
            #endregion

            // Callers get the raw flags, so they can tell apart the same cases as the summary
            // step.
            return result;
        }

        public String TestDescription
        {
            get
            {
                // Same localized title as the step-0 report in RunTest.
                return ConnectivityTestTextResources.GetText(_languageId, ConnectivityTestTextResources.TextIDConnectivityTest);
            }
        }
        #endregion

        #region Constructor
        public ConnectivityTest(int languageId)
        {
            _languageId = languageId;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Forwards the report to subscribers when there are any; with none, the report is lost,
        /// not queued.
        /// </summary>
        private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
        {
            if (onReportProgress != null)
            {
                onReportProgress(type, header, message, stepFrom, stepTo);
            }
        }
        #endregion
    }
}
