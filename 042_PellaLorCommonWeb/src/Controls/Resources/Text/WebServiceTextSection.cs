/*
 * Maps numeric text IDs to localized descriptions of the web services. GetText asks TextResource
 * for the text in the given language under one section name, and passes the English entry of TEXT
 * at the same index as the fallback. Each constant's value is therefore an index into TEXT, and
 * the two must stay in step.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.Resources.Text
{
    /// <summary>
    /// Provides the localized description texts of the web services.
    /// The language ID is passed with each text lookup.
    /// </summary>
    public static class WebServiceTextSection
    {
        #region Private members

        /// <summary>
        /// Every text ID in this class is looked up under this single section name.
        /// </summary>
        internal const string TEXT_SECTION = "CommonWebServiceTextSection";

        #endregion

        #region Public properties

        public const int TextIDCreateNewUsergoups = 0;

        public const int TextIDPluginNameGuidList = 1;

        public const int TextIDUsergroupNameGuidList = 2;

        public const int TextIDRevomeUsergoup = 3;

        public const int TextIDUpdateUsergroup = 4;

        public const int TextIDGetToken = 5;

        public const int TextIDTokenProviderDescription = 6;

        public const int TextIDMailboxManagerDescription = 7;

        public const int TextIDCreateMailboxes = 8;

        /// <summary>
        /// IDs 9 and 10 have no constant; their TEXT slots are empty strings that keep later
        /// indexes aligned.
        /// </summary>
        public const int TextIDDeleteMailboxByUniqueUserID = 11;

        public const int TextIDDeleteMailboxByPrimarySMTPAddress = 12;

        public const int TextIDPolicyListForUsergroup = 13;

        public const int TextIDAllLanguageIDs = 14;

        public const int TextIDCheckOutEmail = 15;

        public const int TextIDCheckOutDomains = 16;

        public const int TextIDCheckOutCompanyName = 17;

        public const int TextIDLoginusergroup = 18;

        public const int TextIDUpdateMailbox = 19;

        public const int TextIDCreateMailbox = 20;

        public const int TextIDMatchDomainsMXRecords = 21;

        public const int TextIDCheckOutUserName = 22;

        public const int TextIDCreateDomain = 23;

        public const int TextIDAddMailboxToNotificationList = 24;

        public const int TextIDCreateHostedMailGatewayTrialSolution = 25;

        public const int TextIDValidateTrialSolutionDataForCreation = 26;
        #endregion

        /// <summary>
        /// Entry n is the English default for text ID n. For example, TextIDCreateDomain is 23, and
        /// index 23 here is "Creates a new domain". Inserting an entry anywhere but the end shifts
        /// every later ID. A new text is appended here, with a constant equal to its index.
        /// </summary>
        internal static readonly string[] TEXT = { 
					   "Creates new usergroups", 
					   "Provides a list of names and guids of available plugins",
					   "Provides a list of names and guids of all usegroups",
					   "Removes usergroups",
					   "Updates usergroups",
					   "Provides a security token and salt",
					   "A web service which provides security tokens.",
					   "A web service for managing mailboxes.",
					   "Creates new mailboxes",
					   "",//text id 9
					   "",//text id 10
					   "Deletes mailbox identified by Unique User ID",
					   "Deletes mailbox identified by primary SMTP address",
					   "Provides a list of policies for specified usergroup",
					   "Provides a list of all available language IDs",
					   "Checks out whether an e-mail exists in the solution",
					   "Checks out whether a domain exists in the solution",
                       "Checks out whether a company name exists in the solution",
                       "Performs login",
					   "Updates mailboxes",
					   "Creates a new mailbox",
                       "Matches domain names with mx records",
                       "Checks out whether a user name exists in the solution",
                       "Creates a new domain",
					   "Adds an e-mail address into the notification list",
                       "Create Hosted Mail Gateway trial solution",
                       "Validates data before creation of Hosted Mail Gateway trial solution",
        };

        public static string GetText(int languageID, int textID)
        {
            // TEXT[textID] is evaluated before TextResource is called, so an ID outside 0 to 26
            // throws IndexOutOfRangeException even if a translation exists.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
