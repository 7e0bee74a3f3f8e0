/*
 * Supplies the localized texts of the toolbar download page from the "ExchangeToolbars" section,
 * with the TEXT entry of the same index as built-in text. After the lookup, most IDs are formatted
 * with the whitelabel product name and HTML line breaks. The two description texts also get an
 * anchor tag that carries the toolbar plugin's GUID in Base64. The page title, the two toolbar
 * names and the download, install and uninstall labels are returned as looked up.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

namespace PellaLor.Exchange.Administration.Resources.Text
{
    /// <summary>
    /// Summary description for ExchangeToolbarTextResources.
    /// </summary>
    internal static class ExchangeToolbarTextResources
    {
        #region Text section
        /// <summary>
        /// Section name for every lookup in this class.
        /// </summary>
        private const string TEXT_SECTION = "ExchangeToolbars";
        #endregion

        #region Text IDs
        /// <summary>
        /// IDs 0..14 are consecutive and index TEXT; a new one takes 15 and its string goes at the
        /// end of TEXT.
        /// </summary>
        internal const int TextIDPageTitle = 0;
        internal const int TextIDPageDescription = 1;
        internal const int TextIDOutlookToolbar = 2;
        internal const int TextIDOWAToolbar = 3;
        internal const int TextIDOutlookToolbarDescription = 4;
        internal const int TextIDDownloadOutlookToolbar = 5;
        internal const int TextIDOWAToolbarDescription = 6;
        internal const int TextIDDownloadOWAToolbarSetupFile = 7;
        internal const int TextIDInstallOWAToolbar = 8;
        internal const int TextIDInstallOWAToolbarMessageBoxText = 9;
        internal const int TextIDUninstallOWAToolbar = 10;
        internal const int TextIDAnErrorOccurredDuringInstallation = 11;
        internal const int TextIDAnErrorOccurredDuringUninstallation = 12;
        internal const int TextIDOWAToolbarHasBeenSuccessfullyInstalled = 13;
        internal const int TextIDOWAToolbarHasBeenRemovedSuccessfully = 14;
        #endregion

        #region Methods

        #region internal static string GetText(int languageID, int textID)
        /// <summary>
        /// Gets the specified text based on language ID.
        /// </summary>
        /// <param name="languageID">The requested langauge ID</param>
        /// <param name="textID">The text ID</param>
        /// <returns>A text according to the specified language</returns>
        internal static string GetText(int languageID, int textID)
        {
            // TEXT[textID] throws IndexOutOfRangeException for IDs outside 0..14. The branches
            // below pass arguments in the order of the |...| markers in each TEXT entry.
            string textResult = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDPageDescription)
            {
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDOutlookToolbarDescription)
            {
                // Ten arguments in marker order. Product name and double break follow the pattern
                // product, break, product, break, break, product, break, break, then the opening
                // anchor and "</a>" surround "Administration Module". The anchor's href is "#" and
                // its data-pluginguid holds the 16 bytes of MODULE_GUID as 24 Base64 characters.
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName, "<br/><br/>", "<br/><br/>", WhitelabelConfiguration.ProductName, "<br/><br/>", "<br/><br/>", "<a class='toolbar-plugin-link' href=\"#\" data-pluginguid=\"" + Convert.ToBase64String(ToolbarServiceConstants.MODULE_GUID.ToByteArray()) + "\">", "</a>");
            }
            else if (textID == TextIDOWAToolbarDescription)
            {
                // The community-network marker gets the fixed name "PellaLor", not the whitelabel
                // product name. The link is built the same way as for the Outlook toolbar text.
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>", "PellaLor", "<br/><br/>", WhitelabelConfiguration.ProductName, "<a class='toolbar-plugin-link' href=\"#\" data-pluginguid=\"" + Convert.ToBase64String(ToolbarServiceConstants.MODULE_GUID.ToByteArray()) + "\">", "</a>");
            }
            else if (textID == TextIDInstallOWAToolbarMessageBoxText)
            {
                // Five arguments: the product name twice, a double break for each |BR|, then the
                // product name for the last marker.
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, WhitelabelConfiguration.ProductName, "<br/><br/>", "<br/><br/>", WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDAnErrorOccurredDuringInstallation)
            {
                // Product name, then a double break before the request to verify the installation;
                // the uninstallation text below uses the same two arguments.
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>");
            }
            else if (textID == TextIDAnErrorOccurredDuringUninstallation)
            {
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>");
            }
            else if (textID == TextIDOWAToolbarHasBeenSuccessfullyInstalled)
            {
                // Only the product name; the removal message below is formatted the same way.
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDOWAToolbarHasBeenRemovedSuccessfully)
            {
                textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
            }

            return textResult;
        }
        #endregion

        #endregion

        #region Private static constants
        /// <summary>
        /// English texts for IDs 0..14 in order.
        /// </summary>
        private static readonly string[] TEXT = {
												"Toolbars", //TextIDPageTitle
												"Download Toolbars for |SOLUTIONNAME|.", //TextIDPageDescription
                                                "Outlook toolbar", //TextIDOutlookToolbar
                                                "Outlook Web Application", //TextIDOWAToolbar
                                                "|SOLUTIONNAME| offers toolbars which users can use to improve their personal filtering experience.|BR|The |SOLUTIONNAME| for Outlook is a plugin for Microsoft Outlook 2003, 2007, 2010, 2013 and 2016 that users can install locally on their computers.|BR|By doing this users are given the option to report e-mails directly in their personal Outlook by clicking 'Block' or 'Unblock', create their own blacklists and whitelists and configure their own language filter settings.|BR|Custom settings applied in a client's personal |SOLUTIONNAME| toolbar will be combined with the policy settings done here in the Administration Module and thereby create a full set of rules by which e-mails sent to the user will be filtered.|BR|In case of a conflict between the custom client settings and a policy setting (for example, the client has whitelisted 'name@company.com' whereas the user's policy dictates that this e-mail address is blacklisted) the custom client settings will per default take precedence.|BR|The toolbars can be modified at runtime in various ways, for example to brand your organization logo. All modifications are done right here in the |LINK|Administration Module|/LINK|.", //TextIDOutlookToolbarDescription
                                                "Download Outlook Toolbar", //TextIDDownloadOutlookToolbar
                                                "|SOLUTIONNAME| offers a toolbar for Outlook Web Applications (known as Outlook Web Access in Exchange 2000/2003/2007).|BR|The Outlook Web Application toolbar empowers users with the ability to report e-mails to the |PELLALOR_NAME| Community Network by clicking either 'Block' or 'Unblock' directly in Outlook Web Application.|BR|The |SOLUTIONNAME| toolbar for Outlook Web Applications can be modified at runtime to brand your organization logo directly in their personal e-mail reading experience. All modifications are done right here in the |LINK|Administration Module|/LINK|.", //TextIDOWAToolbarDescription
                                                "Download OWA Toolbar setup file", //TextIDDownloadOWAToolbarSetupFile
                                                "Install OWA Toolbar", //TextIDInstallOWAToolbar
                                                "The current version of |SOLUTIONNAME| OWA Toolbar only supports installation on the same server as |SOLUTIONNAME| is installed on.|BR|Does this server also run the OWA website?|BR|Do you wish to continue with the installation of the |SOLUTIONNAME| OWA Toolbar?", //TextIDInstallOWAToolbarMessageBoxText
                                                "Uninstall OWA Toolbar", //TextIDUninstallOWAToolbar
                                                "An error occurred during installation af |SOLUTIONNAME| OWA Toolbar.|BR|Please manually verify that the toolbar has been installed successfully.", //TextIDAnErrorOccurredDuringInstallation
                                                "An error occurred during removal of |SOLUTIONNAME| OWA Toolbar.|BR|Please manually verify that the toolbar has been uninstalled successfully.", //TextIDAnErrorOccurredDuringUninstallation
                                                "|SOLUTIONNAME| OWA Toolbar has been successfully installed.", //TextIDOWAToolbarHasBeenSuccessfullyInstalled
                                                "|SOLUTIONNAME| OWA Toolbar has been removed successfully.", //TextIDOWAToolbarHasBeenRemovedSuccessfully
        };
        #endregion
    }
}
