using System;
using System.Collections.Generic;
using System.Globalization;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Texts shared by every part of the product, looked up by number in the "CommonPhrases"
    /// section. The English texts held here are the defaults: the default language never loads a
    /// phrase file, and any other language falls back to them for a number its file lacks.
    /// </summary>
    public static class CommonPhrases
    {
        private const string TEXT_SECTION = "CommonPhrases";
        private const string COUNTRY_TEXT_SECTION = "CommonPhrasesCountryNames";

        #region Phrase numbers
        public const int Save = 0;
        public const int SAVE = Save;
        public const int SaveChanges = Save;
        public const int SaveChangesButton = Save;
        public const int PhraseIDSaveChanges = Save;
        public const int TextIDSave = Save;
        public const int Cancel = 1;
        public const int CANCEL = Cancel;
        public const int CancelButton = Cancel;
        public const int CancelChanges = Cancel;
        public const int PhraseIDCancel = Cancel;
        public const int PHRASE_ID_CANCEL = Cancel;
        public const int Resource_Cancel = Cancel;
        public const int Delete = 2;
        public const int DeleteButton = Delete;
        public const int Add = 3;
        public const int ADD = Add;
        public const int AddButton = Add;
        public const int Common_Button_Add = Add;
        public const int Remove = 4;
        public const int REMOVE = Remove;
        public const int RemoveButton = Remove;
        public const int Common_Button_Remove = Remove;
        public const int OK = 5;
        public const int TextIDOk = OK;
        public const int PHRASE_ID_NEXT = 11;
        public const int Close = 13;
        public const int CLOSE = Close;
        public const int TextIDClose = Close;
        public const int Help = 31;
        public const int HelpLabel = Help;
        public const int PHRASE_Help = Help;
        public const int Key_Help = Help;
        public const int Common_Import = 32;
        public const int Common_Export = 33;
        public const int DefaultPolicyTextLink = 35;
        public const int TextIDDefaultPolicy = DefaultPolicyTextLink;
        public const int Configuration = 37;
        public const int PHRASE_Configuration = Configuration;
        public const int Key_Configuration = Configuration;
        public const int Common_Configuration = Configuration;
        public const int TextID_Tab_Configuration = Configuration;
        public const int PhraseIDPolicyConfiguration = Configuration;
        public const int MON = 39;
        public const int TUE = 40;
        public const int WED = 41;
        public const int THU = 42;
        public const int FRI = 43;
        public const int SAT = 44;
        public const int SUN = 45;
        public const int PAGE = 59;
        public const int DataGridPageInfo = PAGE;
        public const int Configure = 61;
        public const int Plugins = 73;
        public const int ActiveDirectory = 75;
        public const int PHRASE_ID_BACK = 168;
        public const int WarningCaption = 169;
        public const int FindUpdates = 171;
        public const int CREATE_NEW_DOMAIN_SELECT_USERGROUP_WARNING = 173;
        public const int USERNAME = 178;
        public const int FULLNAME = 197;
        public const int MAILDIRECTIONENUM_MULTIPLE = 201;
        public const int TextIDAllPolicies = 203;
        public const int MESSAGE_COMPANY = 207;
        public const int MESSAGE_CONTACT = 208;
        public const int MESSAGE_COMPANYEMAILADDRESS = 209;
        public const int MESSAGE_SERVERHOST = 210;
        public const int TextIDFoundNumberItems = 462;
        public const int TextIDDisplayingTheFirstResult = 463;
        public const int TextIDMailboxes = 464;
        public const int Common_About = 214;
        public const int TextID_Tab_About = Common_About;
        public const int Settings = 215;
        public const int Search = 216;
        public const int ADVANCED_SETTINGS = 217;
        public const int USERGROUPS = 218;
        public const int TextIDOptions = 219;
        public const int DeliverySettings = 234;
        public const int ProductSettings = 235;
        public const int GotoPolicyTextLink = 236;
        public const int Resource_And = 237;
        public const int TODAY = 238;
        public const int NEXT_MONTH = 239;
        public const int PREVIOUS_MONTH = 240;
        public const int JANUARY = 241;
        public const int FEBRUARY = 242;
        public const int MARCH = 243;
        public const int APRIL = 244;
        public const int MAY = 245;
        public const int JUNE = 246;
        public const int JULY = 247;
        public const int AUGUST = 248;
        public const int SEPTEMBER = 249;
        public const int OCTOBER = 250;
        public const int NOVEMBER = 251;
        public const int DECEMBER = 252;
        public const int RemoveSelectedEntries = 469;
        public const int Recipients = 470;
        public const int EntryActionsInformation = 471;
        public const int ChangesTakeEffectWhenSaved = 472;
        public const int LearnMoreAboutGreylisting = 473;
        public const int GreylistingRecipientsClarification = 474;
        public const int HeaderName = 475;
        public const int DeleteAreYouSure = 461;

        /// <summary>
        /// The phrase groups below name the same numbers as the constants above, under the names
        /// the callers use.
        /// </summary>
        public static class CommonPhras
        {
            public const int Cancel = CommonPhrases.Cancel;
            public const int Settings = CommonPhrases.Settings;
            public const int About = Common_About;
            public const int Browse = 205;
        }

        public static class CommonPhrasesEnum
        {
            public const int Help = CommonPhrases.Help;
            public const int RELOAD = 226;
            public const int ServiceControllerStatusRunning = 18;
            public const int ServiceControllerStatusStopped = 19;
            public const int ServiceControllerStatusUnknown = 23;
            public const int ServiceControllerStatusContinuePending = 63;
            public const int ServiceControllerStatusPaused = 64;
            public const int ServiceControllerStatusPausePending = 65;
            public const int ServiceControllerStatusStartPending = 66;
            public const int ServiceControllerStatusStopPending = 67;
        }

        public static class CommonPhraseEnum
        {
            public const int SearchText = Search;
            public const int SavePhrase = Save;
            public const int CancelPhrase = Cancel;
            // the name the Exchange edition's catch-all grid gives it
            public const int Delete = CommonPhrases.Delete;
        }

        public static class CommonPhrasesText
        {
            public const int DATABINDING_COMPANYCONTROL_SEARCH = Search;
            public const int DATABINDING_COMPANYCONTROL_PAGING = PAGE;
            public const int MAILBOX = 69;
        }

        public static class Entries
        {
            public const int Add = CommonPhrases.Add;
            public const int Add2 = CommonPhrases.Add;
            public const int Remove = CommonPhrases.Remove;
            public const int RemoveContent = 34;
            public const int About = Common_About;
            public const int About2 = Common_About;
        }

        public static class EnumText
        {
            public const int Ok = OK;
            public const int Cancel = CommonPhrases.Cancel;
            public const int UploadImage = 190;
        }

        public static class GenericPhrasesEnum
        {
            public const int btnAdd = Add;
            public const int btnRemove = 34;
            public const int btnImport = Common_Import;
            public const int btnExport = Common_Export;
            public const int tabAbout = Common_About;
        }

        public static class ID
        {
            public const int SaveChanges = Save;
            public const int Cancel = CommonPhrases.Cancel;
            public const int Close = CommonPhrases.Close;
            public const int Help = CommonPhrases.Help;
            public const int Configuration = CommonPhrases.Configuration;
            public const int DefaultPolicy = DefaultPolicyTextLink;
        }

        public static class IDs
        {
            public const int Add = CommonPhrases.Add;
            public const int ADD = CommonPhrases.Add;
            public const int REMOVE = CommonPhrases.Remove;
            public const int Delete = CommonPhrases.Delete;
            public const int Cancel = CommonPhrases.Cancel;
            public const int HELP = Help;
            public const int Configure = CommonPhrases.Configure;
            public const int Page = PAGE;
        }

        public static class id
        {
            public const int Save = CommonPhrases.Save;
            public const int Cancel = CommonPhrases.Cancel;
            public const int Delete = CommonPhrases.Delete;
            public const int Add = CommonPhrases.Add;
            public const int Remove = CommonPhrases.Remove;
            public const int Help = CommonPhrases.Help;
        }

        /// <summary>
        /// Callers cast these to byte, so every value stays below 256.
        /// </summary>
        public static class IDsEnum
        {
            public const int LOADING = 27;
            public const int CHANGE_TITLE = 225;
            public const int BROWSE_TITLE = 205;
            public const int IMPORT_TITLE = Common_Import;
            public const int EXPORT_TITLE = Common_Export;
            public const int CLEAR_TITLE = 167;
        }

        public static class Index
        {
            public const int Help_TabTitle = Help;
        }

        public static class Keys
        {
            public const int ButtonAdd = Add;
            public const int ButtonRemove = 34;
            public const int LinkImport = Common_Import;
            public const int LinkExport = Common_Export;
            public const int SettingsHeader = Configuration;
            public const int AboutHeader = Common_About;
            public const int InformationHeader = 220;
        }

        public static class PhraseID
        {
            public const int Cancel = CommonPhrases.Cancel;
            public const int Update = FindUpdates;
            public const int General = 233;
        }

        public static class ResourceIndexEnum
        {
            public const int Recommended = 227;
            public const int NotRecommended = 228;
        }

        public static class Resources
        {
            public const int CPRSave = Save;
            public const int CPRCancel = Cancel;
            public const int CPRDelete = Delete;
            public const int CPRCompanyName = MESSAGE_COMPANY;
            public const int CPRFullname = FULLNAME;
            public const int CPRChangePassword = 229;
            public const int CPRLanguage = 230;
            public const int CPRPasswordStrengthVeryWeak = 231;
            public const int CPRSystemFromAddressName = 232;
        }

        public static class TextID
        {
            public const int Loading = IDsEnum.LOADING;
            public const int Error = 221;
            public const int Filter = 222;
            public const int ShowCategories = 223;
            public const int All = 74;
            public const int Help = CommonPhrases.Help;
            public const int TabConfiguration = Configuration;
            public const int DefaultBrowseButtonText = CommonPhras.Browse;
            public const int FileUploader_Message_NoFileSelectedWatermark = 224;
        }

        public static class TextMessageEnum
        {
            public const int Configuration = CommonPhrases.Configuration;
            public const int About = Common_About;
        }
        #endregion

        /// <summary>
        /// Default texts by phrase number. Markup between bars becomes numbered placeholders in
        /// TextResource.PrepareText, so "|PAGE| of |PAGECOUNT|" is formatted as "{0} of {1}".
        /// The language names follow the numbers TextResource.GetLanguageNameTranslated uses.
        /// </summary>
        private static readonly Dictionary<int, string> TEXT = new Dictionary<int, string>
        {
            { 0, "Save" },
            { 1, "Cancel" },
            { 2, "Delete" },
            { 3, "Add" },
            { 4, "Remove" },
            { 5, "Ok" },
            { 6, "Yes" },
            { 7, "No" },
            { 8, "Please wait" },
            { 9, "Please wait" },
            { 11, "Next" },
            { 12, "Quarantine report" },
            { 13, "Close" },
            { 18, "Running" },
            { 19, "Stopped" },
            { 20, "Starting" },
            { 21, "Stopping" },
            { 22, "Version" },
            { 23, "Unknown" },
            { 25, "Enabled" },
            { 26, "Filter properties" },
            { 27, "Loading" },
            { 31, "Help" },
            { 32, "Import" },
            { 33, "Export" },
            { 34, "Remove" },
            { 35, "Default policy" },
            { 36, "Disabled" },
            { 37, "Configuration" },
            { 39, "Monday" },
            { 40, "Tuesday" },
            { 41, "Wednesday" },
            { 42, "Thursday" },
            { 43, "Friday" },
            { 44, "Saturday" },
            { 45, "Sunday" },
            { 59, "|PAGE| of |PAGECOUNT|" },
            { 61, "Configure" },
            { 62, "Usergroup" },
            { 63, "Continue pending" },
            { 64, "Paused" },
            { 65, "Pause pending" },
            { 66, "Start pending" },
            { 67, "Stop pending" },
            { 68, "Restarting service" },
            { 69, "Mailbox" },
            { 70, "Configure" },
            { 73, "Plugins" },
            { 74, "All" },
            { 75, "Active Directory" },
            { 76, "Arabic" },
            { 77, "Bulgarian" },
            { 78, "Catalan" },
            { 79, "Chinese" },
            { 80, "Czech" },
            { 81, "Danish" },
            { 82, "German" },
            { 83, "Greek" },
            { 84, "English" },
            { 85, "Finnish" },
            { 86, "French" },
            { 87, "Hebrew" },
            { 88, "Hungarian" },
            { 89, "Icelandic" },
            { 90, "Italian" },
            { 91, "Japanese" },
            { 92, "Korean" },
            { 93, "Dutch" },
            { 94, "Norwegian" },
            { 95, "Polish" },
            { 96, "Portuguese" },
            { 97, "Romanian" },
            { 98, "Russian" },
            { 99, "Croatian" },
            { 100, "Slovak" },
            { 101, "Albanian" },
            { 102, "Swedish" },
            { 103, "Thai" },
            { 104, "Turkish" },
            { 105, "Urdu" },
            { 106, "Indonesian" },
            { 107, "Ukrainian" },
            { 108, "Belarusian" },
            { 109, "Slovenian" },
            { 110, "Estonian" },
            { 111, "Latvian" },
            { 112, "Lithuanian" },
            { 113, "Persian" },
            { 114, "Vietnamese" },
            { 115, "Armenian" },
            { 116, "Azeri" },
            { 117, "Basque" },
            { 118, "Macedonian" },
            { 119, "Afrikaans" },
            { 120, "Georgian" },
            { 121, "Faroese" },
            { 122, "Hindi" },
            { 123, "Malay" },
            { 124, "Kazakh" },
            { 125, "Kyrgyz" },
            { 126, "Kiswahili" },
            { 127, "Uzbek" },
            { 128, "Tatar" },
            { 129, "Punjabi" },
            { 130, "Gujarati" },
            { 131, "Tamil" },
            { 132, "Telugu" },
            { 133, "Kannada" },
            { 134, "Marathi" },
            { 135, "Sanskrit" },
            { 136, "Mongolian" },
            { 137, "Galician" },
            { 138, "Konkani" },
            { 139, "Syriac" },
            { 140, "Divehi" },
            { 141, "Spanish" },
            { 142, "Serbian" },
            { 143, "Sami" },
            { 144, "Bosnian" },
            { 145, "Romansh" },
            { 146, "Maori" },
            { 147, "Mohawk" },
            { 148, "Mapudungun" },
            { 149, "Irish" },
            { 150, "Quechua" },
            { 151, "Luxembourgish" },
            { 152, "Sesotho sa Leboa" },
            { 153, "Filipino" },
            { 154, "Pashto" },
            { 155, "Frisian" },
            { 156, "Nepali" },
            { 157, "Welsh" },
            { 158, "Maltese" },
            { 159, "Zulu" },
            { 160, "Xhosa" },
            { 161, "Setswana" },
            { 162, "Inuktitut" },
            { 167, "Clear" },
            { 168, "Back" },
            { 169, "Warning" },
            { 170, "Remember me" },
            { 171, "Update" },
            { 173, "Please select a usergroup" },
            { 174, "|FIRST| - |LAST|" },
            { 175, "Administration" },
            { 178, "Username" },
            { 182, "License expired" },
            { 185, "Ascending" },
            { 186, "Descending" },
            { 187, "Amharic" },
            { 188, "Tibetan" },
            { 189, "Time zone" },
            { 190, "Upload" },
            { 193, "Filter properties" },
            { 194, "Revert to default" },
            { 196, "Toolkit user ID" },
            { 197, "Full name" },
            { 198, "Select all" },
            { 199, "Select none" },
            { 200, "Simple, Advanced" },
            { 201, "Inbound, Outbound, Internal" },
            { 202, "Per policy" },
            { 203, "All policies" },
            { 204, "Certificate" },
            { 205, "Browse" },
            { 207, "Company" },
            { 208, "Contact" },
            { 209, "Email" },
            { 210, "Server" },
            { 211, "Created" },
            { 212, "Example" },
            { 213, "Details" },
            { 214, "About" },
            { 215, "Settings" },
            { 216, "Search" },
            { 217, "Advanced settings" },
            { 218, "Usergroups" },
            { 219, "Options" },
            { 220, "Information" },
            { 221, "Error" },
            { 222, "Filter" },
            { 223, "Show categories" },
            { 224, "No file selected" },
            { 225, "Change" },
            { 226, "Reload" },
            { 227, "Recommended" },
            { 228, "Not recommended" },
            { 229, "Change password" },
            { 230, "Language" },
            { 231, "Very weak" },
            { 232, "System sender name" },
            { 233, "General" },
            { 234, "Delivery settings" },
            { 235, "Product settings" },
            { 236, "Go to policy" },
            { 237, "and" },
            { 238, "Today" },
            { 239, "Next month" },
            { 240, "Previous month" },
            { 241, "January" },
            { 242, "February" },
            { 243, "March" },
            { 244, "April" },
            { 245, "May" },
            { 246, "June" },
            { 247, "July" },
            { 248, "August" },
            { 249, "September" },
            { 250, "October" },
            { 251, "November" },
            { 252, "December" },
            { 457, "Login" },
            { 458, "This field must not be empty" },
            { 460, "The value must be a number between |MINIMUM| and |MAXIMUM|" },
            { 461, "Are you sure you want to delete?|LINEBREAK||FIRST||SECOND|" },
            { 462, "Found |NUMBER| |ITEMS|" },
            { 463, "Displaying the first |NUMBER| results" },
            { 464, "Mailboxes" },
            { 465, "Download" },
            { 466, "Start rescan" },
            { 467, "Configure policy" },
            { 468, "Configure policy action" },
            { 469, "Remove the selected entries" },
            { 470, "Recipients" },
            { 471, "Point at an entry to see the actions you can take on it." },
            { 472, "The changes take effect when they are saved." },
            { 473, "Learn more about greylisting" },
            { 474, "Mails to the recipients are delayed until their sender tries again." },
            { 475, "Header name" },
            // the texts of the SMTP site's service state and its user group dialog (CommonTextEnum)
            { 476, "The administration service does not answer" },
            { 477, "The service is not running" },
            { 478, "Global administration" },
            // the help link of the Enterprise pages' title control (ContentTitleControl, CommonPhrase)
            { 479, "More information" },
            // the warning of the SMTP site's hosted product keys page (CommonPhrasesEnum): company, two breaks, the link to sales
            { 480, "Every product key type licensed to this user group by {0} is used up.{1}{2}Contact {3}{4}{5} sales for more product keys." },
            // the mark of a filter on a trial licence in the SMTP site's filter list (WebPhraseTypeEnum)
            { 481, "Trial" },
            // the messages of the Exchange edition's toolbar administration (CommonPhraseConstants)
            { 482, "A technical problem occurred" },
            { 483, "This action is not allowed in this context" },
            { 484, "The settings have been saved" }
        };

        /// <summary>
        /// A number without a default text still reads the phrase files, and gives an empty text
        /// when none of them holds it.
        /// </summary>
        public static string GetText(int languageID, int textID)
        {
            string text;
            if(!TEXT.TryGetValue(textID, out text))
                text = string.Empty;

            return TextResource.GetText(languageID, TEXT_SECTION, textID, text);
        }

        /// <summary>
        /// Splits a comma separated phrase into its trimmed entries, e.g. phrase 201 into the
        /// inbound, outbound and internal mail direction names.
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, int textID)
        {
            return TextResource.GetMultipleEntryText(GetText(languageID, textID), new[] { ',' });
        }

        /// <summary>
        /// Country names are phrases of their own section, numbered from the two letters of the
        /// ISO 3166 code (first letter times 26 plus the second, A being 0). The default text is
        /// the runtime's English name of the region, or the code itself when the runtime does not
        /// know it.
        /// </summary>
        public static string GetCountryName(int languageID, string twoLetterISORegionName)
        {
            var code = twoLetterISORegionName.Trim().ToUpperInvariant();

            string text;
            try
            {
                text = new RegionInfo(code).EnglishName;
            }
            catch(ArgumentException)
            {
                text = code;
            }

            var id = 0;
            foreach(var c in code)
                id = id * 26 + (c - 'A');

            return TextResource.GetText(languageID, COUNTRY_TEXT_SECTION, id, text);
        }
    }
}
