/*
 * Runs a self-check of license management for the Exchange edition and reports its progress
 * through events, on a 0–100 progress scale. RunTest first creates a plugin host and registers the
 * Exchange user and usergroup directory providers as container singletons. It then resolves the
 * license management provider, logs in and fetches license data, and checks the license state for
 * two product key types. Problems are reported as Warning or Failure, and repair descriptions are
 * attached when licenses are missing or can't be read. In the finally block the registered
 * singletons are removed and disposed, and so is the plugin host, so none of them outlive the
 * test.
 */
using System;
using System.Linq;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Enterprise;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Plugin.v1.Server;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.License.TestCases
{
    #region Class LicenseManagementTest

    public sealed class LicenseManagementTest : IUnitTest
    {
        #region Private constants

        /// <summary>
        /// Progress positions on the 0–100 scale, passed as the end of each reported step range.
        /// </summary>
        private const int STEP_0 = 0;
        private const int STEP_5 = 5;
        private const int STEP_10 = 10;
        private const int STEP_20 = 20;
        private const int STEP_30 = 30;
        private const int STEP_40 = 40;
        private const int STEP_50 = 50;
        private const int STEP_60 = 60;
        private const int STEP_70 = 70;
        private const int STEP_80 = 80;
        private const int STEP_85 = 85;
        private const int STEP_90 = 90;
        private const int STEP_95 = 95;
        private const int STEP_100 = 100;

        #endregion Private constants

        #region Private instance fields

        /// <summary>
        /// Language used for every text lookup, and handed on to the repair descriptions this test
        /// creates.
        /// </summary>
        private readonly int _languageID;

        #endregion Private instance fields

        #region Implementation of IUnitTest

        /// <summary>
        /// Both events are raised only through the ReportProgress and AddRepairDescription helpers,
        /// which skip raising when nobody has subscribed, so the test also runs without listeners.
        /// </summary>
        public event ReportProgressDelegate OnReportProgress;
        public event AddRepairDescription OnAddRepairDescription;

        public LicenseManagementTest(int languageID)
        {
            _languageID = languageID;
        }

        public bool RequiresDatabase
        {
            get
            {
                return true;
            }
        }

        public string TestDescription
        {
            get
            {
                return this.GetText(LicenseManagementTestTextResources.TextIDLicenseManagementTest);
            }
        }

        /// <summary>
        /// Defaults to true; callers may turn the test off for default runs through the setter.
        /// </summary>
        private bool _testShouldRunByDefault = true;
        public bool TestShouldRunByDefault
        {
            get
            {
                return _testShouldRunByDefault;
            }
            set { _testShouldRunByDefault = value; }
        }

        /// <summary>
        /// The result starts as Success and is downgraded by each check. Failure ends the license
        /// checks at once, while each of the two product checks can only move it to Warning. A
        /// later valid check never sets it back to Success.
        /// </summary>
        public UnitTestResultEnum RunTest()
        {
            UnitTestResultEnum testResult = UnitTestResultEnum.Success;
            // Running start of the current progress range. Traced: 0, then 5 after the header, 10
            // after the counters, and 40 before license retrieval; after that, fixed positions
            // replace it.
            int stepFrom = 0;

            ReportProgress(UnitTestProgressTypeEnum.Header, this.GetText(LicenseManagementTestTextResources.TextIDLicenseManagementTest), null, stepFrom, STEP_5);
            stepFrom += STEP_5;
            ExchangePluginHost pluginHost = null;
            try
            {
                // Created before anything is registered and disposed last in finally; it stays
                // null if the constructor throws, which the null check in finally covers.
                pluginHost = new ExchangePluginHost();

                //
                // Register exchange specific user directories and
                // user directory providers.
                //
                ObjectContainer.RegisterSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(new ExchangeUserDirectoryProvider());
                ObjectContainer.RegisterSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(new ExchangeUsergroupDirectoryProvider());

                EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser> userDirectoryProvider = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true);
                IExchangeUserDirectory userDirectory = userDirectoryProvider.Current;

                // The resolved provider's Current must be an ExchangeLicenseManagementTest; any
                // other type makes the cast throw, and the catch block then turns the run into
                // Failure.
                ExchangeLicenseManagementTest exchangeLicenseManagementTest = (ExchangeLicenseManagementTest)ObjectContainer.ResolveSingleton<PellaLor.Enterprise.License.EnterpriseLicenseManagementProvider>(true).Current;

                //
                // Report login system count information.
                //
                ReportProgress(UnitTestProgressTypeEnum.Information, null,
                    string.Format(GetText(LicenseManagementTestTextResources.TextIDLoggedLoginSystemErrorCount), exchangeLicenseManagementTest.TestGetLoginSystemErrorCount()), stepFrom, STEP_10);
                ReportProgress(UnitTestProgressTypeEnum.Information, null,
                    string.Format(GetText(LicenseManagementTestTextResources.TextIDLoggedLoginSystemSuccessCount), exchangeLicenseManagementTest.TestGetLoginSystemSuccessCount()), stepFrom, STEP_10);
                // Both counter messages shared the range 5→10, and only now does the start move on
                // to 10.
                stepFrom += STEP_5;

                //
                // Test updated license information.
                //
                ReportProgress(UnitTestProgressTypeEnum.Information,
                    string.Format(GetText(LicenseManagementTestTextResources.TextIDTestingLicenseRetrieval), exchangeLicenseManagementTest.TestGetLoginSystemSuccessCount()), null, stepFrom, STEP_80);

                // 10 + 30 = 40, so a failed retrieval is reported over the range 40→90.
                stepFrom += STEP_30;
                // Login runs before the license data is read from the same object.
                exchangeLicenseManagementTest.Login();
                LicenseDataList licenseDataList = exchangeLicenseManagementTest.GetLicenseData();
                // A null list and an empty list are both treated as a failed retrieval. This gives
                // a Failure result plus a repair description, and the product checks are skipped.
                if (licenseDataList == null || licenseDataList.Count == 0)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Failure, null, GetText(LicenseManagementTestTextResources.TextIDFailedToRetrieveLicenses), stepFrom, STEP_90);
                    testResult = UnitTestResultEnum.Failure;
                    this.AddRepairDescription(new ErrorFailedToRetrieveLicenseData(_languageID));
                }
                else
                {
                    testResult = UnitTestResultEnum.Success;
                    // From here on, fixed positions (79→80, then 81→85) are used instead of adding
                    // to the running start.
                    stepFrom = 79;
                    ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(LicenseManagementTestTextResources.TextIDLicenseRetrievalSuccessfull), stepFrom, STEP_80);

                    //
                    // License retrieval was successfull, check that license is valid.
                    //
                    stepFrom = 81;
                    ReportProgress(UnitTestProgressTypeEnum.Information, null, string.Format(GetText(LicenseManagementTestTextResources.TextIDLicenseCount), licenseDataList.Count), stepFrom, STEP_85);

                    stepFrom = STEP_85;

                    //
                    // Check License Manager Type license validity.
                    //
                    LicenseKeyCheckStateEnum licenseKeyCheckState_Sem;
                    uint totalMailboxCount_SEM;
                    licenseDataList.HasValidLicense(ExchangeLicenseKeyTypeEnum.SEMServer, out licenseKeyCheckState_Sem, out totalMailboxCount_SEM);
                    // State is tested as bit flags: if either the InvalidLicense or the NotFound
                    // bit is set, a warning is reported. For example, a state with only NotFound
                    // set still warns, while a state with neither bit gives an information line
                    // with the mailbox count.
                    if ((licenseKeyCheckState_Sem & LicenseKeyCheckStateEnum.InvalidLicense) == LicenseKeyCheckStateEnum.InvalidLicense ||
                        (licenseKeyCheckState_Sem & LicenseKeyCheckStateEnum.NotFound) == LicenseKeyCheckStateEnum.NotFound)
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Warning, null,
                            string.Format(GetText(LicenseManagementTestTextResources.TextIDInvalidProductNameLicense),
                            CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, _languageID, CommonPartnerPhrases.TextIDLicenseManagerTypeDisplayName), totalMailboxCount_SEM),
                            stepFrom, STEP_90);
                        testResult = UnitTestResultEnum.Warning;
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Information, null,
                            string.Format(GetText(LicenseManagementTestTextResources.TextIDHasValidProductNameLicense),
                            CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, _languageID, CommonPartnerPhrases.TextIDLicenseManagerTypeDisplayName), totalMailboxCount_SEM),
                            stepFrom, STEP_90);
                    }
                    stepFrom = STEP_90;

                    //
                    // Check License Gateway Type license validity.
                    //
                    LicenseKeyCheckStateEnum licenseKeyCheckState_VF;
                    uint totalMailboxCount_VF;
                    // The gateway key type is checked on its own, so either product, or both, can
                    // raise the Warning.
                    licenseDataList.HasValidLicense(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer, out licenseKeyCheckState_VF, out totalMailboxCount_VF);
                    if ((licenseKeyCheckState_VF & LicenseKeyCheckStateEnum.InvalidLicense) == LicenseKeyCheckStateEnum.InvalidLicense ||
                        (licenseKeyCheckState_VF & LicenseKeyCheckStateEnum.NotFound) == LicenseKeyCheckStateEnum.NotFound)
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Warning, null,
                            string.Format(GetText(LicenseManagementTestTextResources.TextIDInvalidProductNameLicense),
                            CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, _languageID, CommonPartnerPhrases.TextIDLicenseGatewayTypeDisplayName), totalMailboxCount_VF),
                            stepFrom, STEP_95);
                        testResult = UnitTestResultEnum.Warning;
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Information, null,
                            string.Format(GetText(LicenseManagementTestTextResources.TextIDHasValidProductNameLicense),
                            CommonPartnerPhrases.GetText(WhitelabelConfiguration.PartnerID, _languageID, CommonPartnerPhrases.TextIDLicenseGatewayTypeDisplayName), totalMailboxCount_VF),
                            stepFrom, STEP_95);
                    }
                    stepFrom = STEP_95;

                    //
                    // Check if there might be to few licenses, if so
                    // add repair description.
                    //
                    if (testResult == UnitTestResultEnum.Warning)
                    {
                        // Added once, even when both product checks warned.
                        this.AddRepairDescription(new WarningMissingLicenses(_languageID));
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including a failed registration, resolve or cast, is logged only
                // when exception logging is on. The result becomes Failure, but no failure message
                // or repair description is reported for it.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception);
                }
                testResult = UnitTestResultEnum.Failure;
            }
            finally
            {
                // Singletons are removed in reverse order of setup: usergroup provider, then user
                // directory provider, then plugin host. A null return means nothing was
                // registered, which happens when the try block failed earlier.
                IUsergroupDirectoryProvider usergroupDirectoryProvider = ObjectContainer.RemoveSingleton<IUsergroupDirectoryProvider>();
                if (usergroupDirectoryProvider != null)
                {
                    usergroupDirectoryProvider.Dispose();
                    usergroupDirectoryProvider = null;
                }

                EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser> userDirectoryProvider =
                    ObjectContainer.RemoveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>();
                if (userDirectoryProvider != null)
                {
                    userDirectoryProvider.Dispose();
                    userDirectoryProvider = null;
                }

                if (pluginHost != null)
                {
                    pluginHost.Dispose();
                    pluginHost = null;
                }
            }

            // Failure is tested before Warning, so a run with both flags set ends with the failed
            // message. The final step always covers 99→100.
            stepFrom = 99;
            if ((testResult & UnitTestResultEnum.Failure) == UnitTestResultEnum.Failure)
            {
                ReportProgress(UnitTestProgressTypeEnum.TestFailed, GetText(LicenseManagementTestTextResources.TextIDTestFailed), null, stepFrom, STEP_100);
            }
            else if ((testResult & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning)
            {
                ReportProgress(UnitTestProgressTypeEnum.TestWarning, GetText(LicenseManagementTestTextResources.TextIDTestWarning), null, stepFrom, STEP_100);
            }
            else
            {
                ReportProgress(UnitTestProgressTypeEnum.TestFinishedSuccessfully, GetText(LicenseManagementTestTextResources.TextIDTestFinishedSuccessfully), null, stepFrom, STEP_100);
            }
            return testResult;
        }

        #endregion Implementation of IUnitTest

        #region Private methods

        /// <summary>
        /// Returns text from resource.
        /// </summary>
        /// <returns>Text from resource.</returns>
        private string GetText(int textId)
        {
            // All texts come from the license test resource section, in this test's language.
            return LicenseManagementTestTextResources.GetText(_languageID, textId);
        }

        private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
        {
            if (OnReportProgress != null)
            {
                OnReportProgress(type, header, message, stepFrom, stepTo);
            }
        }

        private void AddRepairDescription(IUnitTestRepairDescription repairDescription)
        {
            if (OnAddRepairDescription != null)
            {
                OnAddRepairDescription(repairDescription);
            }
        }

        #endregion Private methods
    }

    #endregion Class LicenseManagementTest
}
