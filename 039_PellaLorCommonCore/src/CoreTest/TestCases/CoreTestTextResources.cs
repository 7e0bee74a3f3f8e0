/*
 * Supplies the localized texts used by the core test. GetText asks TextResource for a text by
 * section name and numeric id in the given language, passing the English string at the same
 * position in TEXT as the default. The TEXT_ID constants are those positions, so the array order,
 * the constants and any stored translations keyed by these ids must stay aligned. Adding a text
 * means appending it to TEXT and adding the next id.
 */
using System;

using PellaLor.Common.Resources.Text;


namespace PellaLor.Common.Core.CoreTest.TestCases
{
    /// <summary>
    /// Static class that is used to wrap up the core test module text.
    /// It is automaticaly generated and shouldn't be edited manually.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    static class CoreTestTextResources
    {
        /// <summary>
        ///  Gets a text specified by an id from the database resource section TEXT_SECTION.
        /// </summary>
        public static string GetText(int languageId, int textId)
        {
            // TEXT[textId] is read before TextResource is called, so any id outside 0 to 48 throws
            // IndexOutOfRangeException here, whatever the database holds.
            return TextResource.GetText(languageId, TEXT_SECTION, textId, TEXT[textId]);
        }

        /// <summary>
        /// The databse resource name. The text id:s are numeric so this is never to be changed between releases.
        /// Changing the constant means more work than just translating the texts again.
        /// </summary>
        public const string TEXT_SECTION = "CommonCoreTest";

        /// <summary>
        /// Array with the english default text values.
        /// </summary>
        public static readonly string[] TEXT = new string[] 
        {
"Core Test",
"Testing Core modules",
"Loading mail resources",
"AV Engine test failed (Failed to load mail resource number |NUMBER|)",
"AV Engine test",
"AV Engine version |VERSION|",
"AV Definition version |VERSION|",
"AV Definition date |DATE|",
"AV Engine information not available",
"AV Engine scanning clean mail",
"AV Engine scanning virus mail",
"AV Engine scan successful",
"Mail infected with virus (|INFECTIONS|)",
"Mail not infected with virus",
"AV Engine test failed (Failed to scan mail)",
"AV Engine test failed (Failed to create scan handle)",
"AV Engine test failed",
"Community Module test",
"Community Core reachable servers |NUMBER|",
"Community Core unreachable servers |NUMBER|",
"Community Core latency |NUMBER| msec",
"Community Core connection failed",
"Trying to classify clean mail resource |RESOURCE|",
"Trying to classify rule invalid mail resource |RESOURCE|",
"Trying to classify rule unknown mail resource |RESOURCE|",
"Trying to classify rule wanted mail resource |RESOURCE|",
"Trying to classify spam animated image mail resource |RESOURCE|",
"Trying to classify spam image mail resource |RESOURCE|",
"Trying to classify spam plain mail resource |RESOURCE|",
"Community Core classification successful",
"Community Core specifies mail destined to retry, for mail resource |RESOURCE|",
"Mail rated with a community score of |SCORE| (Clean rating)",
"Mail rated with a community score of |SCORE| (Spam rating)",
"Community Module test failed (Failed to classify mail resource |RESOURCE|)",
"Community Module test failed (Failed to set community credentials on mail resource |RESOURCE|)",
"Community Module test failed",
"Language Module test",
"Language Module supports |COUNT| language(s)",
"Language Module connection failed (Could not get number of supported languages)",
"Trying to classify the text contents of the language mail resource |RESOURCE|",
"Mail was tested against LCID |LCID| and was rated with a weight of |WEIGHT|",
"Language Module relevance classification successful",
"The highest language rating was LCID |LCID| with a weight of |WEIGHT|",
"Language Module did not find any known language the mail text resembles",
"Language Module test failed (Failed to relevance classify language mail resource |RESOURCE|)",
"Language Module test failed",
"Core Test failed",
"Core Test warning",
"All Core tests finished successfully",
        };
        
        /// <summary>
        /// The english text string id:s 
        /// </summary>
        internal const int TEXT_ID_CORE_TEST                                                                                        = 0;
        /// <summary>
        /// Each id is the zero-based index of its English text in TEXT, so 0 selects "Core Test"
        /// and 1 selects "Testing Core modules".
        /// </summary>
        internal const int TEXT_ID_TESTING_CORE_MODULES                                                                             = 1;
        internal const int TEXT_ID_LOADING_MAIL_RESOURCES                                                                           = 2;
        /// <summary>
        /// CoreTest passes this text to String.Format together with the index of the resource that
        /// failed to load.
        /// </summary>
        internal const int TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_LOAD_MAIL_RESOURCE_NUMBER_NUMBER                                = 3;
        internal const int TEXT_ID_AV_ENGINE_TEST                                                                                   = 4;
        /// <summary>
        /// Ids 5 to 7 carry the engine version, definition version and definition date returned by
        /// the engine.
        /// </summary>
        internal const int TEXT_ID_AV_ENGINE_VERSION_VERSION                                                                        = 5;
        internal const int TEXT_ID_AV_DEFINITION_VERSION_VERSION                                                                    = 6;
        internal const int TEXT_ID_AV_DEFINITION_DATE_DATE                                                                          = 7;
        internal const int TEXT_ID_AV_ENGINE_INFORMATION_NOT_AVAILABLE                                                              = 8;
        internal const int TEXT_ID_AV_ENGINE_SCANNING_CLEAN_MAIL                                                                    = 9;
        internal const int TEXT_ID_AV_ENGINE_SCANNING_VIRUS_MAIL                                                                    = 10;
        /// <summary>
        /// Shown after any scan that returns true, before id 12 or 13 reports whether an infection
        /// was named.
        /// </summary>
        internal const int TEXT_ID_AV_ENGINE_SCAN_SUCCESSFUL                                                                        = 11;
        internal const int TEXT_ID_MAIL_INFECTED_WITH_VIRUS_INFECTIONS                                                              = 12;
        internal const int TEXT_ID_MAIL_NOT_INFECTED_WITH_VIRUS                                                                     = 13;
        internal const int TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_SCAN_MAIL                                                        = 14;
        internal const int TEXT_ID_AV_ENGINE_TEST_FAILED_FAILED_TO_CREATE_SCAN_HANDLE                                               = 15;
        internal const int TEXT_ID_AV_ENGINE_TEST_FAILED                                                                            = 16;
        internal const int TEXT_ID_COMMUNITY_MODULE_TEST                                                                            = 17;
        /// <summary>
        /// Ids 18 to 20 are the three community health lines, formatted with values returned by
        /// GetCommunityHealth.
        /// </summary>
        internal const int TEXT_ID_COMMUNITY_CORE_REACHABLE_SERVERS_NUMBER                                                          = 18;
        internal const int TEXT_ID_COMMUNITY_CORE_UNREACHABLE_SERVERS_NUMBER                                                        = 19;
        internal const int TEXT_ID_COMMUNITY_CORE_LATENCY_NUMBER_MSEC                                                               = 20;
        internal const int TEXT_ID_COMMUNITY_CORE_CONNECTION_FAILED                                                                 = 21;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_CLEAN_MAIL_RESOURCE_RESOURCE                                                  = 22;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_RULE_INVALID_MAIL_RESOURCE_RESOURCE                                           = 23;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_RULE_UNKNOWN_MAIL_RESOURCE_RESOURCE                                           = 24;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_RULE_WANTED_MAIL_RESOURCE_RESOURCE                                            = 25;
        /// <summary>
        /// Ids 26 to 28 pair in order with the SpamAnimatedImage, SpamImage and SpamPlain resources
        /// in CoreTest's classification list, with id 22 used for Clean.
        /// </summary>
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_SPAM_ANIMATED_IMAGE_MAIL_RESOURCE_RESOURCE                                    = 26;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_SPAM_IMAGE_MAIL_RESOURCE_RESOURCE                                             = 27;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_SPAM_PLAIN_MAIL_RESOURCE_RESOURCE                                             = 28;
        internal const int TEXT_ID_COMMUNITY_CORE_CLASSIFICATION_SUCCESSFUL                                                         = 29;
        internal const int TEXT_ID_COMMUNITY_CORE_SPECIFIES_MAIL_DESTINED_TO_RETRY_FOR_MAIL_RESOURCE_RESOURCE                      = 30;
        /// <summary>
        /// CoreTest picks id 31 for a community score below 50 and id 32 for a score of 50 or more.
        /// </summary>
        internal const int TEXT_ID_MAIL_RATED_WITH_A_COMMUNITY_SCORE_OF_SCORE_CLEAN_RATING                                          = 31;
        internal const int TEXT_ID_MAIL_RATED_WITH_A_COMMUNITY_SCORE_OF_SCORE_SPAM_RATING                                           = 32;
        internal const int TEXT_ID_COMMUNITY_MODULE_TEST_FAILED_FAILED_TO_CLASSIFY_MAIL_RESOURCE_RESOURCE                           = 33;
        /// <summary>
        /// Used when SetCommunityCredentials fails for a mail, in which case Classify is not tried.
        /// </summary>
        internal const int TEXT_ID_COMMUNITY_MODULE_TEST_FAILED_FAILED_TO_SET_COMMUNITY_CREDENTIALS_ON_MAIL_RESOURCE_RESOURCE      = 34; 
        internal const int TEXT_ID_COMMUNITY_MODULE_TEST_FAILED                                                                     = 35;
        /// <summary>
        /// Ids 36 to 45 belong to the language section; id 37 is formatted with the count of
        /// supported languages found.
        /// </summary>
        internal const int TEXT_ID_LANGUAGE_MODULE_TEST                                                                             = 36;
        internal const int TEXT_ID_LANGUAGE_MODULE_SUPPORTS_COUNT_LANGUAGES                                                         = 37;
        internal const int TEXT_ID_LANGUAGE_MODULE_CONNECTION_FAILED_COULD_NOT_GET_NUMBER_OF_SUPPORTED_LANGUAGES                   = 38;
        internal const int TEXT_ID_TRYING_TO_CLASSIFY_THE_TEXT_CONTENTS_OF_THE_LANGUAGE_MAIL_RESOURCE_RESOURCE                     = 39;
        /// <summary>
        /// Reported once for each language returned before the LCID 0 terminator, with that LCID
        /// and its weight.
        /// </summary>
        internal const int TEXT_ID_MAIL_WAS_TESTED_AGAINST_LCID_LCID_AND_WAS_RATED_WITH_A_WEIGHT_OF_WEIGHT                         = 40;
        internal const int TEXT_ID_LANGUAGE_MODULE_RELEVANCE_CLASSIFICATION_SUCCESSFUL                                              = 41;
        /// <summary>
        /// Reports the first LCID that reached the highest weight, since ties keep the earlier
        /// entry.
        /// </summary>
        internal const int TEXT_ID_THE_HIGHEST_LANGUAGE_RATING_WAS_LCID_LCID_WITH_A_WEIGHT_OF_WEIGHT                                = 42;
        internal const int TEXT_ID_LANGUAGE_MODULE_DID_NOT_FIND_ANY_KNOWN_LANGUAGE_THE_MAIL_TEXT_RESEMBLES                         = 43;
        internal const int TEXT_ID_LANGUAGE_MODULE_TEST_FAILED_FAILED_TO_RELEVANCE_CLASSIFY_LANGUAGE_MAIL_RESOURCE_RESOURCE        = 44;
        internal const int TEXT_ID_LANGUAGE_MODULE_TEST_FAILED                                                                      = 45;
        /// <summary>
        /// Ids 46 to 48 are the three footers, chosen in this order of precedence: failed, then
        /// warning, then success.
        /// </summary>
        internal const int TEXT_ID_CORE_TEST_FAILED                                                                                 = 46;
        internal const int TEXT_ID_CORE_TEST_WARNING                                                                                = 47;
        /// <summary>
        /// This is the last id; TEXT holds 49 entries, so 48 is the largest valid index.
        /// </summary>
        internal const int TEXT_ID_ALL_CORE_TESTS_FINISHED_SUCCESSFULLY                                                             = 48;
    }
}
