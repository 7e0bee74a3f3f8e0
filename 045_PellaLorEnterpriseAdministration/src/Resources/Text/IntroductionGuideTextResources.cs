/*
 * Holds the built-in texts of the introduction guide and returns them in a requested language
 * through TextResource, using the TextID constants as indexes into TEXT. Several further constant
 * names alias the same indexes for the pages that show the guide. Only the welcome message is
 * post-processed, with its placeholders filled with HTML tags and the product name.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    public sealed class IntroductionGuideTextResources
    {
        /// <summary>
        /// Section key under which the translated guide texts are stored.
        /// </summary>
        internal const string TEXT_SECTION = "IntroductionGuide";

        /// <summary>
        /// Order must match the TextID constants: entry n is the default text for ID n.
        /// </summary>
        internal static readonly string[] TEXT = new[]
                {
                    "|BOLD|Welcome to the |SOLUTIONNAME| Basic guide|/BOLD||BR|This interactive guide will help you get an overview of the basic functionality of |SOLUTIONNAME||BR|The topics covered in this guide is:|ITEM|How to navigate|/ITEM||ITEM|How create mailboxes|/ITEM||ITEM|How to create domains|/ITEM||ITEM|How to configure the filtering of e-mails|/ITEM||ITEM|How to see statistics|/ITEM||BR|When ready to continue, click the link below.", 
                    "At first we need to configure at least one mailbox. This is done in Configuration - Mailboxes section.", 
                    "Please click on 'Mailboxes' to the left from the arrow", 
                    "Now we are on the mailbox configuration page.", 
                    "Since you have already configured another Usergroup and none is selected we have to choose one first.", 
                    "I am going to select the first usergroup in this drop down list.", 
                    "We can proceed to the creation of a new mailbox", 
                    "Now we can proceed to the creation of a new mailbox", 
                    "A click on this button opens a new form where we can create a new mailbox",
                    "Now we will take a look at Statistics.",
                    "Now we are on the Statistics page.<br/><br/>Here you can see detailed information about processing e-mails by PellaLor Mail Gateway ordered by time.",
                    "Here you can pick different time intervals.",
                    "On this tab you are able to change Statistics' e-mail details.",
                    "Now I am going to clik on this tab.",
                    "Basic tour",
                    "On this page you can configure information you want to receive in regular e-mail notification",
                    "And this is the end of our first guide.<br /><br /><br />Thank you for your attention :-)<br /><br />You will be now redirected to the Frontpage...",
                    "Frontpage.aspx"
                };

        /// <summary>
        /// IDs 0 to 17, one per TEXT entry.
        /// </summary>
        public const int TextIDWelcomeMessage = 0;
        public const int TextIDConfigureMailbox = 1;
        public const int TextIDClickMailboxes = 2;
        public const int TextIDWelcomeOnMailboxPage = 3;
        public const int TextIDUsergroupConfigured = 4;
        public const int TextIDSelectFirstUsergroup = 5;
        public const int TextIDProceedToCreation = 6;
        public const int TextIDNowProceedToCreation = 7;
        public const int TextIDClickOnButton = 8;
        public const int TextIDRedirectToStatistics = 9;
        public const int TextIDWelcomeOnStatisticsPage = 10;
        public const int TextIDPickDiffIntervals = 11;
        public const int TextIDStatisticsEmail = 12;
        public const int TextIDClickOnTab = 13;
        public const int TextIDGuideName = 14;
        public const int TextIDEmailNotification = 15;
        public const int TextIDEnd = 16;
        /// <summary>
        /// Index of the last entry, which holds a page name rather than guide prose.
        /// </summary>
        public const int TextIDStartPage = 17;
        // the names the WebForms mailbox dialog gives its guide's name and the page the guide starts on
        public const int GuideBasicTour = TextIDGuideName;
        public const int GuideBasicTourHowToMake1 = TextIDStartPage;
        // and the names the Exchange edition's WebForms mailboxes page gives the guide's texts on its page
        public const int GuideTitle = TextIDGuideName;
        public const int GuideDescription_Mailboxes = TextIDStartPage;
        public const int Exchange_Mailboxes_InGlobal_ToBeContinued = TextIDWelcomeOnMailboxPage;
        public const int Exchange_Mailboxes_InGlobal_SelectUsergroupPlease = TextIDUsergroupConfigured;
        public const int Exchange_SwitchToLocalPart = TextIDSelectFirstUsergroup;
        public const int Exchange_Mailboxes_ConfigureUnassigned = TextIDProceedToCreation;
        public const int Exchange_Mailboxes_ClickHereToContinue = TextIDNowProceedToCreation;
        /// <summary>
        /// Points at the statistics redirect text, ID 9, rather than at TextIDEnd.
        /// </summary>
        public const int Exchange_Mailboxes_Guide_End = TextIDRedirectToStatistics;

        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private IntroductionGuideTextResources() { }

        public static string GetText(int languageID, int textID)
        {
            // textID must lie in 0..17. TEXT[textID] is evaluated before the call, so any other
            // value throws IndexOutOfRangeException.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            // formatting
            if (textID == TextIDWelcomeMessage)
                text = string.Format(text, "<b>", WhitelabelConfiguration.ProductName, "</b>", 
                                     "<br/><br/>", WhitelabelConfiguration.ProductName, "<br/><br/>",
                                     "<ul><li>", "</li>",
                                     "<li>", "</li>",
                                     "<li>", "</li>",
                                     "<li>", "</li>",
                                     "<li>", "</li></ul>",
                                     "<br/>");
            // For the welcome message, text has been through string.Format above, whose seventeen
            // arguments fill {0} to {16}. {1} and {4} are the product name, {0} and {2} wrap bold
            // text, {3}, {5} and {16} are line breaks, and {6} to {15} open and close a five-item
            // list. A text with no placeholders comes back unchanged, while a brace that is not a
            // valid placeholder makes Format throw FormatException.
            return text;
        }
    }
}
