/*
 * Holds the built-in introduction-guide texts and returns one for a language and a text ID.
 * GetText passes the language, the section "IntroductionGuide", the ID and the built-in entry to
 * TextResource.GetText. Only the welcome message (ID 0) then goes through String.Format with a
 * fixed set of HTML fragments. The INTRODUCTION_GUIDE_ names are aliases that share values with
 * the TextID constants, so they fetch the same entries.
 */
using System;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	internal sealed class IntroductionGuideTextResources
	{        
        //-------------------------------------------------------------        
	    internal const string TEXT_SECTION = "IntroductionGuide";
     
		/// <summary>
		/// Each ID is also the index of its entry in TEXT, so the values must run 0 to 17 without
		/// gaps, in the same order as the array.
		/// </summary>
		internal const int TextIDWelcomeMessage = 0;
		internal const int TextIDConfigureMailbox = 1;
		internal const int TextIDClickMailboxes = 2;
		internal const int TextIDWelcomeOnMailboxPage = 3;
		internal const int TextIDUsergroupConfigured = 4;
		internal const int TextIDSelectFirstUsergroup = 5;
		internal const int TextIDProceedToCreation = 6;
		internal const int TextIDNowProceedToCreation = 7;
		internal const int TextIDClickOnButton = 8;
		internal const int TextIDRedirectToStatistics = 9;
		internal const int TextIDWelcomeOnStatisticsPage = 10;
		internal const int TextIDPickDiffIntervals = 11;

    	/// <summary>
    	/// Numbering carries on from 11 unchanged after the blank line.
    	/// </summary>
    	internal const int TextIDStatisticsEmail = 12;
		internal const int TextIDClickOnTab = 13;
		internal const int TextIDGuideName = 14;
		internal const int TextIDEmailNotification = 15;
		internal const int TextIDEnd = 16;
		/// <summary>
		/// Its entry is a page file name rather than a sentence.
		/// </summary>
		internal const int TextIDStartPage = 17;
		// the names the mailboxes page's basic tour gives its steps: on the mailbox page, a user group to choose first
		// (and the first one chosen), the creation of a mailbox with one user group or several, the button that opens it,
		// the way on to the statistics; the tour's title and its description
		internal const int INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_1 = TextIDWelcomeOnMailboxPage;
		internal const int INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_2 = TextIDUsergroupConfigured;
		internal const int INTRODUCTION_GUIDE_NO_USERGROUP_TEXT_3 = TextIDSelectFirstUsergroup;
		internal const int INTRODUCTION_GUIDE_HINT_ONE_USERGROUP = TextIDProceedToCreation;
		internal const int INTRODUCTION_GUIDE_HINT_MULTIPLE_USERGROUP = TextIDNowProceedToCreation;
		internal const int INTRODUCTION_GUIDE_HINT_START_CREATION = TextIDClickOnButton;
		internal const int INTRODUCTION_GUIDE_HINT_FINISH1 = TextIDRedirectToStatistics;
		internal const int INTRODUCTION_GUIDE_TITLE = TextIDGuideName;
		internal const int INTRODUCTION_GUIDE_DESCRIPTION = TextIDWelcomeMessage;

        //-------------------------------------------------------------
        internal readonly static string[] TEXT;

        //-------------------------------------------------------------
	    private IntroductionGuideTextResources()
        {

        }

        //-------------------------------------------------------------
        static IntroductionGuideTextResources()
        {
            // Built once by the static constructor with 18 entries in ID order; inserting an entry
            // would shift the text of every later ID.
            TEXT = new string[]
            {
                // TextIDWelcomeMessage
                "|BOLD|Welcome to the "
                + "|SOLUTIONNAME|" + " Basic guide|/BOLD|"
                + "|BR|This guide will help you get an overview of the basic functionality of " + "|SOLUTIONNAME|" + "|BR|" +
                "The topics covered in this guide is:"
                + "|ITEM|How to navigate|/ITEM|"
                + "|ITEM|How create mailboxes|/ITEM|"
                + "|ITEM|How to create domains|/ITEM|"
                + "|ITEM|How to configure the filtering of e-mails|/ITEM|"
                + "|ITEM|How to see statistics|/ITEM|"
                + "|BR|When ready to continue, click the link below.",

                // TextIDConfigureMailbox
                "At first we need to configure at least one mailbox. This is done in Configuration" +
                " - Mailboxes section.",

                // TextIDClickMailboxes
                "Please click on 'Mailboxes' to the left from the arrow",

                // TextIDWelcomeOnMailboxPage
                "Now we are on the mailbox configuration page.",

                // TextIDUsergroupConfigured
                "Since you have already configured another Usergroup and" +
                " none is selected we have to choose one first.",

                // TextIDSelectFirstUsergroup
                "I am going to select the first usergroup in this drop down list.",

                // TextIDProceedToCreation
                "We can proceed to the creation of a new mailbox",

                // TextIDNowProceedToCreation
                "Now we can proceed to the creation of a new mailbox",

                // TextIDClickOnButton
                "A click on this button opens a new form where we can create a new mailbox",

                // TextIDRedirectToStatistics
                "Now we will take a look at Statistics.",

                // TextIDWelcomeOnStatisticsPage
                "Now we are on the Statistics page.<br/><br/>Here you can see " +
                "detailed information about processing e-mails by " + "PellaLor Mail Gateway" +
                " ordered by time.",

                // TextIDPickDiffIntervals
                "Here you can pick different time intervals.",

				// TextIDStatisticsEmail
				"On this tab you are able to change Statistics' e-mail details.",

				// TextIDClickOnTab
				"Now I am going to clik on this tab.",

				// TextIDGuideName
				"Basic tour",

				// TextIDEmailNotification
				"On this page you can configure information you want to receive in regular e-mail notification",

				// TextIDEnd
				"And this is the end of our first guide.<br />" +
				"<br />" +
				"<br />" +
				"Thank you for your attention :-)" +
				"<br />" +
				"<br />" +
				"You will be now redirected to the Frontpage...",

				// TextIDStartPage
				"Frontpage.aspx"
            };
        }

		//-------------------------------------------------------------
		internal static string GetText(int languageID, int textID)
		{
			string temptext;
		    // TEXT[textID] is evaluated before the call, so an ID outside 0 to 17 throws
		    // IndexOutOfRangeException even if TextResource could supply the text. The |...|
		    // markers in the built-in strings are not replaced in this class.
		    temptext = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Tested by value, so both TextIDWelcomeMessage and its alias
            // INTRODUCTION_GUIDE_DESCRIPTION reach this branch.
            if (textID == TextIDWelcomeMessage)
            {
                // The 17 arguments fill placeholders {0} to {16} by position; for example {0}
                // becomes "<b>", {6} "<ul><li>" and {15} "</li></ul>". A placeholder index above
                // 16 or an unmatched brace in the looked-up text makes String.Format throw
                // FormatException, while text with no placeholders is returned unchanged.
                temptext = String.Format(temptext, new object[]{"<b>",
                                                                    "PellaLor Mail Gateway",
                                                                    "</b>",
                                                                    "<br/><br/>",
                                                                    "PellaLor Mail Gateway",
                                                                    "<br/><br/>",
                                                                    "<ul><li>",
                                                                    "</li>",
                                                                    "<li>",
                                                                    "</li>",
                                                                    "<li>",
                                                                    "</li>",
                                                                    "<li>",
                                                                    "</li>",
                                                                    "<li>",
                                                                    "</li></ul>",
                                                                    "<br/>"});
            }

            // For every ID other than 0, this is the TextResource result as is.
            return temptext;
		}
    }
}
