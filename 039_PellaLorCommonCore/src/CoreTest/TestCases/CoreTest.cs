/*
 * Runs a self-test of three core engines and streams localized progress to subscribers. RunTest
 * first loads six embedded test mails, one byte array per resource. It then scans the clean and
 * virus mails with an antivirus engine, but only when Configuration.AntivirusUpdateEnabled is set.
 * Next it classifies the clean mail and three spam mails through CommunityCore, and rates the
 * language mail with LanguageCore. Each section catches its own exceptions, so a failure in one
 * does not stop the next. All outcomes are folded into a UnitTestResultEnum, which selects the
 * final footer and is returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Interop.C;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Resources;
using PellaLor.Common.Windows.TestCases;


namespace PellaLor.Common.Core.CoreTest.TestCases
{
    /// <summary>
    /// Every message goes through ReportProgress, which raises OnReportProgress with a stepFrom and
    /// stepTo pair. Texts come from CoreTestTextResources in the language given to the constructor.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class CoreTest: IUnitTest
    {
        /// <summary>
        /// Language id handed to CoreTestTextResources.GetText for every text this test reports.
        /// </summary>
        private readonly int                _languageId;
        /// <summary>
        /// Backing field for OnReportProgress. It is only ever replaced whole, through
        /// Interlocked.CompareExchange in the event accessors.
        /// </summary>
        private ReportProgressDelegate      onReportProgress;
        private AddRepairDescription        onAddRepairDescription;
        /// <summary>
        /// Starts true and is exposed unchanged through TestShouldRunByDefault; nothing else in
        /// this class reads it.
        /// </summary>
        private bool                        _testShouldRunByDefault = true;


        // Enum to point to the test mails
        private enum TestMailResourceType : byte
        {
            /// <summary>
            /// These values double as array indexes into TestMailResourcePath and into RunTest's
            /// loaded buffers, so they must stay 0 to 5 in this order. RunTest also hard-codes 0
            /// and 5 for its antivirus scans.
            /// </summary>
            Clean                                   = 0x00,
            Language                                = 0x01,
            SpamAnimatedImage                       = 0x02,
            SpamImage                               = 0x03,
            SpamPlain                               = 0x04,
            Virus                                   = 0x05,
        };
        private static readonly String[] TestMailResourcePath = new String[]    // Mail resources. Indexes must match TestMailResourceType enums
        {
            "PellaLor.Common.Core.Resources.TestMailCleanPlain.eml",         // TestMailResourceType.Clean
            "PellaLor.Common.Core.Resources.TestMailLanguage.eml",           // TestMailResourceType.Language
            "PellaLor.Common.Core.Resources.TestMailSPAMAnimatedImage.eml",  // TestMailResourceType.SpamAnimatedImage
            "PellaLor.Common.Core.Resources.TestMailSPAMImage.eml",          // TestMailResourceType.SpamImage
            "PellaLor.Common.Core.Resources.TestMailSPAMPlain.eml",          // TestMailResourceType.SpamPlain
            "PellaLor.Common.Core.Resources.TestMailVirus.obscurificated",   // TestMailResourceType.Virus
        };

        // Steps in the testing to divide the overall progress into smaller steps
        private const int STEP_0   = 0;
        /// <summary>
        /// These are passed as stepTo, the upper bound of the current phase's progress span, while
        /// RunTest's running counter supplies stepFrom. STEP_40 is also reused as the starting
        /// capacity of the language list.
        /// </summary>
        private const int STEP_10  = 10;
        private const int STEP_20  = 20;
        private const int STEP_30  = 30;
        private const int STEP_40  = 40;
        private const int STEP_50  = 50;
        private const int STEP_60  = 60;
        private const int STEP_70  = 70;
        private const int STEP_80  = 80;
        private const int STEP_90  = 90;
        private const int STEP_100 = 100;


        /// <summary>
        /// Subscriptions are added and removed without a lock. Each accessor builds a new combined
        /// delegate from a snapshot and publishes it only if the field still holds that snapshot.
        /// </summary>
        public event ReportProgressDelegate OnReportProgress
        {
            add
            {
                ReportProgressDelegate original = onReportProgress;
                ReportProgressDelegate comparand;
                do
                {
                    comparand = original;
                    ReportProgressDelegate combined = (ReportProgressDelegate) Delegate.Combine(comparand, value);
                    // CompareExchange returns the value it found. If another thread changed the
                    // field since the snapshot, that value differs from comparand and the loop
                    // retries with it. Example: thread A snapshots X, thread B stores X+B, A's
                    // exchange sees X+B and fails, and A retries and stores X+B+A, so no
                    // subscription is lost.
                    original = Interlocked.CompareExchange(ref onReportProgress, combined, comparand);
                }
                while ((object) original != comparand);
            }
            remove
            {
                ReportProgressDelegate original = onReportProgress;
                ReportProgressDelegate comparand;
                do
                {
                    comparand = original;
                    // Delegate.Remove yields null once the last handler is removed, which leaves
                    // the field null so ReportProgress stays silent.
                    ReportProgressDelegate removed = (ReportProgressDelegate) Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref onReportProgress, removed, comparand);
                }
                while ((object) original != comparand);
            }
        }

        /// <summary>
        /// Uses the same lock-free combine-and-compare loop as OnReportProgress, applied to
        /// onAddRepairDescription.
        /// </summary>
        public event AddRepairDescription OnAddRepairDescription
        {
            add
            {
                AddRepairDescription original = onAddRepairDescription;
                AddRepairDescription comparand;
                do
                {
                    comparand = original;
                    AddRepairDescription combined = (AddRepairDescription) Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref onAddRepairDescription, combined, comparand);
                }
                while ((object) original != comparand);
            }
            remove
            {
                AddRepairDescription original = onAddRepairDescription;
                AddRepairDescription comparand;
                do
                {
                    comparand = original;
                    AddRepairDescription removed = (AddRepairDescription) Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref onAddRepairDescription, removed, comparand);
                }
                while ((object) original != comparand);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the test requires the presence of a database connection.
        /// </summary>
        public bool RequiresDatabase { get { return true; } }

        /// <summary>
        /// Gets a short description of the Unit Test.
        /// </summary>
        public string TestDescription
        {
            // The text is looked up on each read, in the language chosen at construction.
            get
            {
                return GetText(CoreTestTextResources.TEXT_ID_CORE_TEST);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this test should run by default.
        /// </summary>
        public bool TestShouldRunByDefault
        {
            get
            {
                return _testShouldRunByDefault;
            }
            set
            {
                _testShouldRunByDefault = value;
            }
        }

        /// <summary>
        /// Only stores the language; no engine is touched until RunTest runs.
        /// </summary>
        public CoreTest(int languageId)
        {
            _languageId = languageId;
        }

        /// <summary>
        /// Use this to execute the Unit Test
        /// </summary>
        /// <returns>A UnitTestResultEnum based on how the test passed</returns>
        public UnitTestResultEnum RunTest()
        {
            // Starts as None. Warnings and successes are ORed in with |=, but every failure
            // assigns Suspicious with plain =, which drops any flags gathered before it. Later
            // successes can then OR Success back on top.
            UnitTestResultEnum testResult           = UnitTestResultEnum.None;
            // Running stepFrom value that grows by 2 after each report, so after the first three
            // reports below it is 6. It is never clamped to the phase's stepTo.
            int                progressStepGoal     = STEP_0;

            // The Header entry opens the report. The next two are plain results, with either the
            // header slot or the message slot left null.
            ReportProgress(UnitTestProgressTypeEnum.Header,         GetText(CoreTestTextResources.TEXT_ID_CORE_TEST),                                                                                                  null,                                                                 progressStepGoal, STEP_10);
            progressStepGoal += 2;
            ReportProgress(UnitTestProgressTypeEnum.Result,         GetText(CoreTestTextResources.TEXT_ID_TESTING_CORE_MODULES),                                                                                       null,                                                                 progressStepGoal, STEP_10);
            progressStepGoal += 2;
            ReportProgress(UnitTestProgressTypeEnum.Result,         null,                                                                                                                                              GetText(CoreTestTextResources.TEXT_ID_LOADING_MAIL_RESOURCES),       progressStepGoal, STEP_20);
            progressStepGoal += 2;

            // Six paths give six slots, and a slot stays null if its resource fails to load.
            int                mailResourceNumber   = TestMailResourcePath.Length;
            byte[][]           mailResourcePointer  = new byte[mailResourceNumber][];
            
            for (int mailResourceIndex = 0; mailResourceIndex < mailResourceNumber; mailResourceIndex++)
            {
                // Entries in mailResourcePointer may be null. If that happens, the resource has failed loading.
                if (ResourceExtractor.ExtractAssemblyResource(TestMailResourcePath[mailResourceIndex], ref mailResourcePointer[mailResourceIndex], Assembly.GetExecutingAssembly()) == false ||         // Extracting the resource has failed ...
                    mailResourcePointer[mailResourceIndex] == null)                                                                                                                                                          // ... or a null buffer has passed QA
                {
                    // A failed load marks the run Suspicious, but the loop goes on so the other
                    // resources still load. The index in the message equals the
                    // TestMailResourceType value.
                    ReportProgress(UnitTestProgressTypeEnum.Error, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_LOAD_MAIL_RESOURCE_NUMBER_NUMBER), mailResourceIndex), progressStepGoal, STEP_30);
                    progressStepGoal += 2;
                    testResult = UnitTestResultEnum.Suspicious;
                }

                // Deobscurifacte the virus
                if (mailResourceIndex == (int) TestMailResourceType.Virus &&
                    mailResourcePointer[mailResourceIndex] != null)
                {
                    // Transforms the Virus buffer in place over its full length before any scan
                    // sees it. This is skipped when that resource did not load.
                    Obfuscator.DeObfuscate(mailResourcePointer[mailResourceIndex], 0, mailResourcePointer[mailResourceIndex].Length);
                }
            }

            // When this setting is off, the whole antivirus section is skipped and testResult gets
            // nothing from it.
            if (Configuration.AntivirusUpdateEnabled)
            {
                ReportProgress(UnitTestProgressTypeEnum.Result, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_TEST), null, progressStepGoal, STEP_40);
                progressStepGoal += 2;

                // Declared outside the try so the finally block can release the handle and dispose
                // the engine on every path.
                IAntivirus antivirus  = null;
                nint       scanHandle = IntPtr.Zero;
 
                try
                {
                    // A fresh AntivirusTestCore is created for this run and disposed in the
                    // finally below.
                    if (antivirus == null)
                        antivirus = new AntivirusTestCore();
                    
                    // Get engine information
                    if (antivirus.GetEngineInformation(out String engineVersion, out String definitionVersion, out DateTime definitionDate))
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_VERSION_VERSION), engineVersion),         progressStepGoal, STEP_40);
                        progressStepGoal += 2;
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_AV_DEFINITION_VERSION_VERSION), definitionVersion), progressStepGoal, STEP_40);
                        progressStepGoal += 2;
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_AV_DEFINITION_DATE_DATE), definitionDate),         progressStepGoal, STEP_40);
                        progressStepGoal += 2;
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_INFORMATION_NOT_AVAILABLE), progressStepGoal, STEP_40);
                        progressStepGoal += 2;
                        testResult |= UnitTestResultEnum.Warning;
                    }

                    // The bool result is not read. Success is judged only by the handle being
                    // non-zero, and a zero handle leads to the Suspicious branch below.
                    antivirus.GetScanHandle(false, true, Antivirus.AntivirusCore.AVE_Scan_type_t.AVE_Scan_type_normal, Antivirus.AntivirusCore.AVE_Heu_level_t.AVE_Heu_normal, out scanHandle);
                    if (scanHandle != IntPtr.Zero)
                    {
                        // Values 0 and 5 are TestMailResourceType.Clean and Virus, used to index
                        // the loaded buffers. currentProgress holds their messages at the same
                        // positions.
                        byte[]   mailsToScan          = new byte[] { 0, 5 };

                        string[] currentProgress      = new String[mailsToScan.Length];
                        currentProgress[0]            = GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_SCANNING_CLEAN_MAIL);
                        currentProgress[1]            = GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_SCANNING_VIRUS_MAIL);

                        for (int mailsToScanIndex = 0; mailsToScanIndex < mailsToScan.Length; mailsToScanIndex++)
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Result, null, currentProgress[mailsToScanIndex], progressStepGoal, STEP_40);
                            progressStepGoal += 2;

                            // Each mail is wrapped only for the duration of its scan and disposed
                            // in the finally.
                            CoreMail coreMail = new CoreMail(mailResourcePointer[mailsToScan[mailsToScanIndex]]);
                            try
                            {
                                IASCIIStringBuffer mailBuffer = coreMail.Eml;

                                // The engine gets the Eml buffer's internal array, with its Length
                                // as the byte count. Convert.ToUInt32 throws on a negative length,
                                // and the outer catch turns that into Suspicious.
                                if (antivirus.Scan(
                                    mailBuffer.InternalBuffer,
                                    Convert.ToUInt32(mailBuffer.Length),
                                    scanHandle,
                                    out String infectionsInfo))
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.SubResult, null, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_SCAN_SUCCESSFUL), progressStepGoal, STEP_40);
                                    progressStepGoal += 2;
                                    testResult |= UnitTestResultEnum.Success;

                                    // A non-null infectionsInfo means the engine named an
                                    // infection. Either outcome is only reported, so the scan step
                                    // passes whether or not the virus mail is flagged.
                                    if (infectionsInfo != null)
                                    {
                                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_MAIL_INFECTED_WITH_VIRUS_INFECTIONS), infectionsInfo), progressStepGoal, STEP_40);
                                        progressStepGoal += 2;
                                    }
                                    else
                                    {
                                        ReportProgress(UnitTestProgressTypeEnum.Result, null, GetText(CoreTestTextResources.TEXT_ID_MAIL_NOT_INFECTED_WITH_VIRUS), progressStepGoal, STEP_40);
                                        progressStepGoal += 2;
                                    }
                                }
                                else
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_SCAN_MAIL), progressStepGoal, STEP_40);
                                    progressStepGoal += 2;
                                    testResult = UnitTestResultEnum.Suspicious;
                                }
                            }
                            finally
                            {
                                if (coreMail != null)
                                {
                                    coreMail.Dispose();
                                }
                            }
                        }
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_CREATE_SCAN_HANDLE), progressStepGoal, STEP_40);
                        progressStepGoal += 2;
                        testResult = UnitTestResultEnum.Suspicious;
                    }

                }
#pragma warning disable PH0008
                catch (Exception e)
                {
                    ReportProgress(UnitTestProgressTypeEnum.Error, GetText(CoreTestTextResources.TEXT_ID_AV_ENGINE_TEST_FAILED), null, progressStepGoal, STEP_40);
                    progressStepGoal += 2;
                    testResult = UnitTestResultEnum.Suspicious;
                }
#pragma warning restore PH0008
                finally
                {
                    // The handle is released before the engine is disposed, and both variables are
                    // cleared. If creating the engine threw, antivirus is still null and nothing
                    // is done.
                    if (antivirus != null)
                    {
                        if (scanHandle != IntPtr.Zero)
                        {
                            antivirus.ReleaseHandle(scanHandle);
                            scanHandle = IntPtr.Zero;
                        }

                        antivirus.Dispose();
                        antivirus = null;
                    }
                }
            }

            // The community section runs whether the antivirus section was skipped, passed or
            // failed.
            ReportProgress(UnitTestProgressTypeEnum.Result, GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_MODULE_TEST), null, progressStepGoal, STEP_50);
            progressStepGoal += 2;

            try
            {
                // The instance obtained from CommunityCore.Current is disposed by this test in the
                // finally below.
                CommunityCore communityCore = CommunityCore.Current;
                try
                {
                    // A false result only adds Warning, and classification is still attempted
                    // afterwards.
                    if (communityCore.GetCommunityHealth(
                        true,
                        out uint uLatency,
                        out uint uUnreachableServerCount,
                        out uint uReachableServerCount))
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_REACHABLE_SERVERS_NUMBER), uLatency),             progressStepGoal, STEP_60);
                        progressStepGoal += 2;
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_UNREACHABLE_SERVERS_NUMBER), uUnreachableServerCount), progressStepGoal, STEP_60);
                        progressStepGoal += 2;
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_LATENCY_NUMBER_MSEC), uReachableServerCount),    progressStepGoal, STEP_60);
                        progressStepGoal += 2;
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_CONNECTION_FAILED), progressStepGoal, STEP_60);
                        progressStepGoal += 2;
                        testResult |= UnitTestResultEnum.Warning;
                    }

                    // The four mails to classify, given as enum values that index the loaded
                    // buffers. mailTypesDescription must list its texts in the same order.
                    byte[] mailTypesToTest = new byte[] {
                        (byte)TestMailResourceType.Clean,
                        (byte)TestMailResourceType.SpamAnimatedImage,
                        (byte)TestMailResourceType.SpamImage,
                        (byte)TestMailResourceType.SpamPlain };
                    
                    string[] mailTypesDescription = new String[]
                    {
                        GetText(CoreTestTextResources.TEXT_ID_TRYING_TO_CLASSIFY_CLEAN_MAIL_RESOURCE_RESOURCE),
                        GetText(CoreTestTextResources.TEXT_ID_TRYING_TO_CLASSIFY_SPAM_ANIMATED_IMAGE_MAIL_RESOURCE_RESOURCE),
                        GetText(CoreTestTextResources.TEXT_ID_TRYING_TO_CLASSIFY_SPAM_IMAGE_MAIL_RESOURCE_RESOURCE),
                        GetText(CoreTestTextResources.TEXT_ID_TRYING_TO_CLASSIFY_SPAM_PLAIN_MAIL_RESOURCE_RESOURCE)
                    };

                    for (int mailTypeToTestIndex = 0; mailTypeToTestIndex != mailTypesToTest.Length; mailTypeToTestIndex++)
                    {
                        CoreMail coreMail = new CoreMail(mailResourcePointer[mailTypesToTest[mailTypeToTestIndex]]);
                        try
                        {
                            // The enum byte value is the format argument for the description text.
                            ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(mailTypesDescription[mailTypeToTestIndex], mailTypesToTest[mailTypeToTestIndex]), progressStepGoal, STEP_70);
                            progressStepGoal += 2;

                            // Prepares the mail through the login provider before its engine
                            // handle, account id and secret are read below.
                            ObjectContainer.ResolveSingleton<CommunityLoginIDProvider>(true).InitializeEngineMail(coreMail);

                            _ = coreMail.ScanningEngineHandleValid;

                            // Credentials must be set on the handle before Classify is called. If
                            // either step fails, the run is marked Suspicious for that mail and
                            // the loop moves on to the next.
                            if (communityCore.SetCommunityCredentials(coreMail.ScanningEngineHandle, coreMail.ScanningEngineAccountID, coreMail.ScanningEngineSecretPassword))
                            {
                                if (communityCore.Classify(
                                    coreMail.ScanningEngineHandle,
                                    coreMail.MessageID,
                                    out uint uScore,
                                    out bool bRetryMailLater))
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.SubResult, null, GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_CLASSIFICATION_SUCCESSFUL), progressStepGoal, STEP_70);
                                    progressStepGoal += 2;
                                    testResult |= UnitTestResultEnum.Success;

                                    // The retry flag is only reported and does not change
                                    // testResult.
                                    if (bRetryMailLater)
                                    {
                                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_CORE_SPECIFIES_MAIL_DESTINED_TO_RETRY_FOR_MAIL_RESOURCE_RESOURCE), mailTypesToTest[mailTypeToTestIndex]), progressStepGoal, STEP_70);
                                        progressStepGoal += 2;
                                    }

                                    // Scores below 50 are reported as clean and 50 or above as
                                    // spam, so 49 reads clean and 50 reads spam. The rating is not
                                    // compared with whether the mail was the clean resource or a
                                    // spam resource.
                                    if (uScore < 50)
                                    {
                                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_MAIL_RATED_WITH_A_COMMUNITY_SCORE_OF_SCORE_CLEAN_RATING), uScore), progressStepGoal, STEP_70);
                                        progressStepGoal += 2;
                                    }
                                    else
                                    {
                                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_MAIL_RATED_WITH_A_COMMUNITY_SCORE_OF_SCORE_SPAM_RATING), uScore), progressStepGoal, STEP_70);
                                        progressStepGoal += 2;
                                    }
                                }
                                else
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.Error, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_MODULE_TEST_FAILED_FAILED_TO_CLASSIFY_MAIL_RESOURCE_RESOURCE), mailTypesToTest[mailTypeToTestIndex]), progressStepGoal, STEP_70);
                                    progressStepGoal += 2;
                                    testResult = UnitTestResultEnum.Suspicious;
                                }
                            }
                            else
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Error, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_MODULE_TEST_FAILED_FAILED_TO_SET_COMMUNITY_CREDENTIALS_ON_MAIL_RESOURCE_RESOURCE), mailTypesToTest[mailTypeToTestIndex]), progressStepGoal, STEP_70);
                                progressStepGoal += 2;
                                testResult = UnitTestResultEnum.Suspicious;
                            }
                        }
                        finally
                        {
                            if (coreMail != null)
                            {
                                coreMail.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes the community instance even when classification throws; the
                    // exception then reaches the catch below.
                    if (communityCore != null)
                    {
                        communityCore.Dispose();
                    }
                }
            }
#pragma warning disable PH0008
            catch (Exception e)
            {
                // Any exception in the community section ends up here, and the language section
                // still runs.
                ReportProgress(UnitTestProgressTypeEnum.Error, GetText(CoreTestTextResources.TEXT_ID_COMMUNITY_MODULE_TEST_FAILED), null, progressStepGoal, STEP_70);
                progressStepGoal += 2;
                testResult = UnitTestResultEnum.Suspicious;
            }
#pragma warning restore PH0008

            ReportProgress(UnitTestProgressTypeEnum.Result, GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_TEST), null, progressStepGoal, STEP_80);
            progressStepGoal += 2;

            try
            {
                LanguageCore languageCore = LanguageCore.Current;
                try
                {
                    // STEP_40 serves only as the initial capacity of 40, not as a limit.
                    List<int> knownLanguages = new List<int>(STEP_40);
                    // Asks for indexes from 0 upward until the call fails or returns LCID 0, which
                    // ends the list. Each non-zero LCID is collected, so knownLanguages.Count is
                    // the number of supported languages.
                    for (uint indexSupportedLanguages                       = 0;
                        languageCore.GetSupportedLanguages(indexSupportedLanguages, out uint lcidSupportedLanguageCurrent) &&
                        lcidSupportedLanguageCurrent                        != 0;
                        indexSupportedLanguages++)
                    {
                        if (lcidSupportedLanguageCurrent                    != 0)
                        {
                            knownLanguages.Add(Convert.ToInt32(lcidSupportedLanguageCurrent));
                        }
                    }

                    // Finding no languages is only a Warning; the relevance test below still runs.
                    if (knownLanguages.Count > 0)
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_SUPPORTS_COUNT_LANGUAGES), knownLanguages.Count),               progressStepGoal, STEP_80);
                        progressStepGoal += 2;
                    }
                    else
                    {
                        ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_CONNECTION_FAILED_COULD_NOT_GET_NUMBER_OF_SUPPORTED_LANGUAGES), progressStepGoal, STEP_80);
                        progressStepGoal += 2;
                        testResult |= UnitTestResultEnum.Warning;
                    }

                    // One-element arrays keep the same shape as the community loop, with only the
                    // Language resource.
                    var mailTypesToTest = new byte[] { (byte)TestMailResourceType.Language };
                    var mailTypesDescription = new String[] { GetText(CoreTestTextResources.TEXT_ID_TRYING_TO_CLASSIFY_THE_TEXT_CONTENTS_OF_THE_LANGUAGE_MAIL_RESOURCE_RESOURCE) };
                    for (int mailTypeToTestIndex = 0; mailTypeToTestIndex < mailTypesToTest.Length; mailTypeToTestIndex++)
                    {
                        // The using block disposes the mail even when a relevance call throws.
                        using (CoreMail coreMail = new CoreMail(mailResourcePointer[mailTypesToTest[mailTypeToTestIndex]]))
                        {
                            ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(mailTypesDescription[mailTypeToTestIndex], mailTypesToTest[mailTypeToTestIndex]), progressStepGoal, STEP_90);
                            progressStepGoal += 2;

                            // Best LCID and weight so far, where 0 means none yet. A language with
                            // weight 0 is therefore never recorded as best.
                            uint lastHighestScoringCandidate                            = 0;
                            uint highestCandidateRelevanceWeight                        = 0;

                            uint indexSupportedLanguages                                = 0;

                            bool relevanceClassifyDidStoreResult                        = false;
                            // Asks for one language per index until the call returns false or
                            // yields the LCID 0 terminator.
                            while(languageCore.GetLanguageRelevance(
                                coreMail.ScanningEngineHandle,
                                coreMail.MessageID,
                                indexSupportedLanguages,
                                out uint lcidSupportedLanguageCurrent,
                                out uint supportedLanguageCurrentWeight))
                            {
                                // This is set before the terminator check, so a call that returns
                                // only the terminator still counts as stored. In that case the
                                // best LCID stays 0.
                                relevanceClassifyDidStoreResult                         = true;

                                // Break if we chucked the LCID == 0 terminator
                                if (lcidSupportedLanguageCurrent == 0x00000000)
                                {
                                    break;
                                }

                                ReportProgress(UnitTestProgressTypeEnum.Result, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_MAIL_WAS_TESTED_AGAINST_LCID_LCID_AND_WAS_RATED_WITH_A_WEIGHT_OF_WEIGHT), lcidSupportedLanguageCurrent, supportedLanguageCurrentWeight), progressStepGoal, STEP_100);
                                progressStepGoal += 2;

                                // Track which language got the highest rating
                                if (supportedLanguageCurrentWeight > highestCandidateRelevanceWeight)
                                {
                                    // The strict greater-than keeps the first language on ties, so
                                    // weights 10, 30, 30 leave the second entry as best.
                                    highestCandidateRelevanceWeight                 = supportedLanguageCurrentWeight;
                                    lastHighestScoringCandidate                     = lcidSupportedLanguageCurrent;
                                }

                                ++indexSupportedLanguages;
                            }

                            // Success needs at least one successful call and a non-zero best LCID;
                            // otherwise the run is marked Suspicious.
                            if (relevanceClassifyDidStoreResult &&
                                lastHighestScoringCandidate != 0x00000000)
                            {
                                ReportProgress(UnitTestProgressTypeEnum.SubResult, null, GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_RELEVANCE_CLASSIFICATION_SUCCESSFUL), progressStepGoal, STEP_100);
                                progressStepGoal += 2;
                                testResult |= UnitTestResultEnum.Success;
                                if (lastHighestScoringCandidate != 0x00000000)
                                {
                                    ReportProgress(UnitTestProgressTypeEnum.SubResult, null, String.Format(GetText(CoreTestTextResources.TEXT_ID_THE_HIGHEST_LANGUAGE_RATING_WAS_LCID_LCID_WITH_A_WEIGHT_OF_WEIGHT), lastHighestScoringCandidate, highestCandidateRelevanceWeight), progressStepGoal, STEP_100);
                                    progressStepGoal += 2;
                                }
                            }
                            else
                            {
                                ReportProgress(UnitTestProgressTypeEnum.Error, null, GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_TEST_FAILED_FAILED_TO_RELEVANCE_CLASSIFY_LANGUAGE_MAIL_RESOURCE_RESOURCE), progressStepGoal, STEP_100);
                                progressStepGoal += 2;
                                testResult = UnitTestResultEnum.Suspicious;
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes the instance obtained from LanguageCore.Current.
                    if (languageCore != null)
                    {
                        languageCore.Dispose();
                    }
                }
            }
#pragma warning disable PH0008
            catch (Exception e)
            {
                ReportProgress(UnitTestProgressTypeEnum.Error, GetText(CoreTestTextResources.TEXT_ID_LANGUAGE_MODULE_TEST_FAILED), null, progressStepGoal, STEP_100);
                progressStepGoal += 2;
                testResult = UnitTestResultEnum.Suspicious;
            }
#pragma warning restore PH0008

            // Last progress update
            progressStepGoal = 99;
            // The footer always uses 99 as stepFrom, whatever the counter reached. Suspicious
            // takes precedence over Warning, and Warning over success, so a run with both a
            // warning and a failure shows the failed footer.
            if ((testResult & UnitTestResultEnum.Suspicious) == UnitTestResultEnum.Suspicious)
            {
                ReportProgress(UnitTestProgressTypeEnum.Footer, GetText(CoreTestTextResources.TEXT_ID_CORE_TEST_FAILED), null, progressStepGoal, STEP_100);
            }
            else if ((testResult & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning)
            {
                ReportProgress(UnitTestProgressTypeEnum.FooterWarning, GetText(CoreTestTextResources.TEXT_ID_CORE_TEST_WARNING), null, progressStepGoal, STEP_100);
            }
            else
            {
                ReportProgress(UnitTestProgressTypeEnum.FooterSuccess, GetText(CoreTestTextResources.TEXT_ID_ALL_CORE_TESTS_FINISHED_SUCCESSFULLY), null, progressStepGoal, STEP_100);
            }

            // Returns the flags as built above, which can include Success bits alongside Warning
            // or Suspicious.
            return testResult;
        }

        /// <summary>
        /// Looks up the text in the constructor's language, passing the English text as the
        /// default.
        /// </summary>
        private string GetText(int textId)
        {
            return CoreTestTextResources.GetText(_languageId, textId);
        }

        /// <summary>
        /// Does nothing when no one has subscribed, so a run without a listener still completes and
        /// returns its result.
        /// </summary>
        private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
        {
            if ((onReportProgress != null))
            {
                onReportProgress(type, header, message, stepFrom, stepTo);
            }
        }
    }
}
