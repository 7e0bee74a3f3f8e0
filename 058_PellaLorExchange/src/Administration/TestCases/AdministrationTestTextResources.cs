/*
 * Holds the English default texts for the administration test messages and gives them out by
 * integer ID. Each TEXT_ID constant is also an index into the TEXT array. GetText sends the
 * language, this class's section name, the ID and the matching English string on to
 * TextResource.GetText and returns whatever that call returns. Callers use the constants rather
 * than raw numbers, so the constants, the array order and the section name must stay in step.
 */
namespace PellaLor.Exchange.Administration.TestCases
{
    using PellaLor.Exchange.Resources.Text;
    using PellaLor.Common.Resources.Text;


        // Texts for Administration Test.
        internal sealed class AdministrationTestTextResources : IExchangeTextSection
        {
            /// <summary>
            /// Section key given to TextResource.GetText, which sets these IDs apart from those of
            /// other text sections; renaming it changes which stored texts the lookup is asked for.
            /// </summary>
            private const string TEXT_SECTION                                           = "ExchangeAdministrationTest";
            /// <summary>
            /// Each ID is used directly as an index into TEXT, so the value must equal the position
            /// of its string in the array, e.g. ID 0 reads TEXT[0], "Administration Test".
            /// </summary>
            internal const int TEXT_ID_ADMINISTRATION_TEST                               = 0;
            /// <summary>
            /// Listed out of numeric order, but the value 24 still points at TEXT[24],
            /// "Administration Module Test"; the order of declarations here does not matter, only
            /// the values do.
            /// </summary>
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST                                      = 24;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_SEM_SERVICE_AND_ADMINISTRATION_MODULE_SERVICE_MUST_BOTH_BE_RUNNING = 1;
            internal const int TEXT_ID_TESTING_SEM_SERVICE_INSTALLED                         = 2;
            internal const int TEXT_ID_SEM_SERVICE_IS_INSTALLED                              = 3;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_CAN_NOT_BE_PERFORMED_SEM_SERVICE_IS_NOT_INSTALLED = 4;
            internal const int TEXT_ID_SEM_SERVICE_INSTALLED_TEST_FAILED                       = 5;
            internal const int TEXT_ID_TESTING_ADMINISTRATION_MODULE_SERVICE_INSTALLED                  = 6;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_IS_INSTALLED                       = 7;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_CAN_NOT_BE_PERFORMED_ADMINISTRATION_MODULE_SERVICE_IS_NOT_INSTALLED  = 8;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_INSTALLED_TEST_FAILED             = 9;
            internal const int TEXT_ID_TESTING_SEM_SERVICE_IS_RUNNING                        = 10;
            internal const int TEXT_ID_SEM_SERVICE_IS_RUNNING                                = 11;
            internal const int TEXT_ID_SEM_SERVICE_IS_NOT_RUNNING                            = 12;
            internal const int TEXT_ID_TRYING_TO_START_SEM_SERVICE                           = 13;
            internal const int TEXT_ID_SEM_SERVICE_IS_STARTED                                = 14;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_CAN_NOT_BE_PERFORMED_FAILED_TO_START_SEM_SERVICE  = 15;
            internal const int TEXT_ID_SEM_SERVICE_RUNNING_TEST_FAILED                         = 16;
            internal const int TEXT_ID_TESTING_ADMINISTRATION_MODULE_SERVICE_IS_RUNNING               = 17;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_IS_RUNNING                       = 18;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_IS_NOT_RUNNING                   = 19;
            internal const int TEXT_ID_TRYING_TO_START_ADMINISTRATION_MODULE_SERVICE                  = 20;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_IS_STARTED                       = 21;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_CAN_NOT_BE_PERFORMED_FAILED_TO_START_ADMINISTRATION_MODULE_SERVICE = 22;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_RUNNING_TEST_FAILED               = 23;
            /// <summary>
            /// The retry count and delay appear only in the wording of entry 25; nothing in this
            /// class enforces them, so the text must be edited if the connectivity test's loop
            /// changes.
            /// </summary>
            internal const int TEXT_ID_TESTING_CONNECTIVITY_TO_ADMINISTRATION_MODULE_RETRYING_10_TIMES_WITH_A_DELAY_OF_1_SECOND_BETWEEN = 25;
            /// <summary>
            /// Entries 26 and 27 carry the literal |RETRY| token, and this class does not replace
            /// it; any substitution has to happen on the string that GetText returns.
            /// </summary>
            internal const int TEXT_ID_CONNECTION_SUCCEEDED_AT_RETRY_TRY                     = 26;
            internal const int TEXT_ID_CONNECTION_FAILED_AT_RETRY_TRY                        = 27;
            internal const int TEXT_ID_CONNECTION_SUCCESSFUL                                 = 28;
            internal const int TEXT_ID_CONNECTION_FAILED                                     = 29;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_TEST_FAILED                               = 30;
            internal const int TEXT_ID_TRYING_TO_STOP_SEM_SERVICE                            = 31;
            internal const int TEXT_ID_SEM_SERVICE_IS_STOPPED                                = 32;
            internal const int TEXT_ID_FAILED_TO_STOP_SEM_SERVICE                            = 33;
            internal const int TEXT_ID_SEM_SERVICE_STOP_TEST_FAILED                            = 34;
            internal const int TEXT_ID_TRYING_TO_STOP_ADMINISTRATION_MODULE_SERVICE                   = 35;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_IS_STOPPED                        = 36;
            internal const int TEXT_ID_FAILED_TO_STOP_ADMINISTRATION_MODULE_SERVICE                   = 37;
            internal const int TEXT_ID_ADMINISTRATION_MODULE_SERVICE_STOP_TEST_FAILED                 = 38;
            internal const int TEXT_ID_ADMINISTRATION_TEST_FAILED                            = 39;
            internal const int TEXT_ID_ADMINISTRATION_TEST_WARNING                           = 40;
            internal const int TEXT_ID_ALL_ADMINISTRATION_TESTS_FINISHED_SUCCESSFULLY                  = 41;

            /// <summary>
            /// English strings in ID order: the comment before each entry is its index, and a new
            /// text must be appended at the next free position (42 onward) together with a constant
            /// of that same value. Inserting an entry in the middle would shift every later ID onto
            /// the wrong text.
            /// </summary>
            private static readonly string[] TEXT = new string[] {
                /*  0   */  "Administration Test",
                /*  1   */  "Administration Module Test (SEM Service and Administration Module Service must both be running)",
                /*  2   */  "Testing SEM Service installed",
                /*  3   */  "SEM Service is installed",
                /*  4   */  "Administration Module Test can not be performed (SEM service is not installed)",
                /*  5   */  "SEM Service installed test failed",
                /*  6   */  "Testing Administration Module Service installed",
                /*  7   */  "Administration Module Service is installed",
                /*  8   */  "Administration Module Test can not be performed (Administration Module service is not installed)",
                /*  9   */  "Administration Module Service installed test failed",
                /* 10   */  "Testing SEM Service is running",
                /* 11   */  "SEM Service is running",
                /* 12   */  "SEM Service is not running",
                /* 13   */  "Trying to start SEM Service",
                /* 14   */  "SEM Service is started",
                /* 15   */  "Administration Module Test can not be performed (Failed to start SEM service)",
                /* 16   */  "SEM Service installed test failed",
                /* 17   */  "Testing Administration Module Service is running",
                /* 18   */  "Administration Module Service is running",
                /* 19   */  "Administration Module Service is not running",
                /* 20   */  "Trying to start Administration Module Service",
                /* 21   */  "Administration Module Service is started",
                /* 22   */  "Administration Module Test can not be performed (Failed to start Administration Module service)",
                /* 23   */  "Administration Module Service installed test failed",
                /* 24   */  "Administration Module Test",
                /* 25   */  "Testing connectivity to Administration Module (Retrying 10 times, with a delay of 1 second between)",
                /* 26   */  "Connection succeeded at |RETRY| try",
                /* 27   */  "Connection failed at |RETRY| try",
                /* 28   */  "Connection successful",
                /* 29   */  "Connection failed",
                /* 30   */  "Administration Module Test failed",
                /* 31   */  "Trying to stop SEM Service",
                /* 32   */  "SEM Service is stopped",
                /* 33   */  "Failed to stop SEM Service",
                /* 34   */  "SEM Service stop test failed",
                /* 35   */  "Trying to stop Administration Module Service",
                /* 36   */  "Administration Module Service is stopped",
                /* 37   */  "Failed to stop Administration Module Service",
                /* 38   */  "Administration Module Service stop test failed",
                /* 39   */  "Administration Test failed",
                /* 40   */  "Administration Test warning",
                /* 41   */  "All Administration tests finished successfully"
                };

            /// <summary>
            /// Returns the text for textId in the given language by calling TextResource.GetText
            /// with this class's section name and the English entry from TEXT.
            /// </summary>
            internal static string GetText(int languageId, int textId)
            {
                // TEXT[textId] is evaluated before TextResource.GetText runs, so an ID outside 0
                // to 41 throws IndexOutOfRangeException here whatever the language, and the
                // English entry is read on every call.
                return TextResource.GetText(languageId, AdministrationTestTextResources.TEXT_SECTION, textId, AdministrationTestTextResources.TEXT[textId]);
            }

        }
}
