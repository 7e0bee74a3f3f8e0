/*
 * Supplies the localized texts of the connectivity test. Each text ID is a key for
 * Resources.Text.TextResource and also an index into the English texts in TEXT, which are passed
 * with each lookup as its default. GetText returns one string, except for the server list, whose
 * entries it joins. For the help and welcome descriptions, GetText then fills positional
 * placeholders with HTML fragments. GetMultipleEntryText returns one entry of a multi-entry text
 * by position.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.Windows.Applications.ConnectivityTest
{
    /// <summary>
    /// Summary description for ConnectivityTestTextResources.
    /// </summary>
    internal sealed class ConnectivityTestTextResources
    {
        #region Constant declarations
        /// <summary>
        /// Section name given to every lookup. The text IDs below are also positions in TEXT, so
        /// each ID and its default entry must stay in the same order. An ID outside 0 to 11 throws
        /// IndexOutOfRangeException at TEXT[textID] before any lookup happens.
        /// </summary>
        public const String TEXT_SECTION = "ConnectivityTest";
        /* Text Strings */
        /// <summary>
        /// Text Help Description
        /// </summary>
        internal const int TextIDHelpDescription = 0;
        /// <summary>
        /// Text Page1 Description
        /// </summary>
        internal const int TextIDPage1Description = 1;
        /// <summary>
        /// Text ServerList
        /// </summary>
        internal const int TextIDPage1ServerList = 2;
        /// <summary>
        /// Text Connectivity Test
        /// </summary>
        internal const int TextIDConnectivityTest = 3;
        /// <summary>
        /// Text Test Types
        /// </summary>
        internal const int TextIDTestTypes = 4;
        /// <summary>
        /// Text Testing connectivity to PellaLor License Server
        /// </summary>
        internal const int TextIDTestingConnectivityToPellaLorLicenseServer = 5;
        /// <summary>
        /// Text Connection successfull
        /// </summary>
        internal const int TextIDConnectionSuccessfull = 6;
        /// <summary>
        /// Text Connection failed
        /// </summary>
        internal const int TextIDConnectionFailed = 7;
        /// <summary>
        /// Text Testing connectivity to PellaLor Community Network
        /// </summary>
        internal const int TextIDTestingConnectivityToPellaLorCommunityNetwork = 8;
        /// <summary>
        /// Text Testing connectivity to PellaLor Update Server
        /// </summary>
        internal const int TextIDTestingConnectivityToPellaLorUpdateServer = 9;
        /// <summary>
        /// Text All test successfully finished.
        /// </summary>
        internal const int TextIDAllTestFinished = 10;
        /// <summary>
        /// Text Connectivity Test failed
        /// </summary>
        internal const int TextIDTestFailed = 11;
        #endregion

        #region Constructor
        /// <summary>
        /// Private so the class cannot be instantiated; all of its members are static.
        /// </summary>
        private ConnectivityTestTextResources()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the text for textID in the given language. The server list is the only ID read as
        /// several entries, only the help and page-one descriptions get HTML substituted, and every
        /// other ID comes back exactly as looked up.
        /// </summary>
        public static String GetText(int languageID, int textID)
        {
            String returnValue = String.Empty;
            if (textID == TextIDPage1ServerList)
            {
                String[] text = Resources.Text.TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);

                // Each entry is trimmed before it is appended.
                foreach (String t in text)
                {
                    if (returnValue != null)
                    {
                        returnValue += "<br/>";
                    }
                    returnValue += t.Trim();
                }
            }
            else
            {
                // Only the two description IDs go through String.Format below, so other texts may
                // contain braces without causing a FormatException.
                returnValue = Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

                if (textID == TextIDHelpDescription)
                {

                    // The looked-up text is a format string whose placeholders {0} to {10} take
                    // these fragments in order. {0} and {1} make an image plus a bold, underlined
                    // heading and open a paragraph. {2} closes it, {3} and {4} wrap the help link,
                    // and {5} and {6} are breaks. {7} and {8} wrap the support link, {9} adds the
                    // support e-mail line, and {10} adds the WhitelabelConfiguration phone number.
                    // Image sources stay as the tokens $0, $1 and $2.
                    returnValue = String.Format(returnValue, "<img src=\"$0\"/>&nbsp;&nbsp;&nbsp;<b><u>",
                                                "</u></b><br/><p>",
                                                "</p><br/>",
                                                "<a id=\"help\">",
                                                "</a>",
                                                "<br/><br/>",
                                                "<br/>",
                                                "<a id=\"support\">",
                                                "</a><br/><br/>",
                                                "<img src=\"$1\"/>&nbsp;support@vendor.example", 
                                                "<br/><img src=\"$2\"/>&nbsp;" + WhitelabelConfiguration.ProductSupportPhoneNumber);

                    // Without a product manual, the help link is cut out together with everything
                    // after it, up to and including the next "<br/><br/>"; in the layout above,
                    // that is fragment {5}.
                    if (!WhitelabelConfiguration.HasProductManual)
                    {
                        int index = returnValue.IndexOf("<a id=\"help\">");
                        if (index != -1)
                        {
                            int end = returnValue.IndexOf("<br/><br/>", index);
                            if (end != -1)
                            {
                                // Example: with the link at index 40 and the next "<br/><br/>" at
                                // 70, end becomes 80, and Remove(40, 40) drops characters 40 to
                                // 79, the marker included. If either marker is missing, the text
                                // stays as it is.
                                end += "<br/><br/>".Length;
                                returnValue = returnValue.Remove(index, end - index);
                            }
                        }
                    }
                }
                else if (textID == TextIDPage1Description)
                {
                    // Page-one placeholders: {0} and {1} make bold, {2} opens a paragraph, {3}
                    // closes it with a break, and {4} and {5} are line breaks.
                    returnValue = String.Format(returnValue, "<b>", "</b>", "<p>", "</p><br/>", "<br/>", "<br/>");
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns one entry of a multi-entry text by zero-based position, with no trimming or HTML
        /// applied. An index past the returned entries throws IndexOutOfRangeException.
        /// </summary>
        public static String GetMultipleEntryText(int languageID, int textID, int index)
        {
            String[] text = Resources.Text.TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            return text[index];
        }
        #endregion

        #region Constant Text Declarations

        /// <summary>
        /// English defaults indexed by the TextID constants. Markers such as |BOLD| and |BR| are
        /// not {n} placeholders, so String.Format leaves them unchanged.
        /// </summary>
        public readonly static String[] TEXT = {"|BOLD|Help|/BOLD|"
                                                + "PellaLor gets its power from the millions of users in the PellaLor Community, "
                                                + "and thus PellaLor needs to be able to talk to this community over the Internet."
                                                + "|BR||LINK|Click here|/LINK|to read more about the requirements.|BR|"
                                                + "Need help?|BR||LINK|Contact PellaLor support|/LINK||SUPPORT EMAIL ADDRESS||SUPPORT PHONE NUMBER|",
                                                
                                                "|BOLD|Welcome to the PellaLor Connectivity Test.|/BOLD||BR|"
                                                + "This test will see if this machine can connect "
                                                + "to the following PellaLor resources:",
                                                
                                                "PellaLor License Server, PellaLor Community Network, PellaLor Update Server",
                                                
                                                "Connectivity Test",
                                                
                                                "License Test, Community Test, Update Test",
                                                
                                                "Testing connectivity to PellaLor License Server",
                                                
                                                "Connection successfull",
                                                
                                                "Connection failed",
                                                
                                                "Testing connectivity to PellaLor Community Network",
                                                
                                                "Testing connectity to PellaLor Update Server",
                                                
                                                "All tests successfully finished.",
                                                
                                                "Connectivity Test failed"};
        #endregion

    }
}
