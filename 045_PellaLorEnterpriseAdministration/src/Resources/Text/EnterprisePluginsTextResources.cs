/*
 * Supplies the default English texts of the plugins page and its help, and returns them by ID for
 * a given language. Ordinary IDs index TEXT and go through TextResource under the
 * EnterprisePlugins section. Three header IDs are then passed through String.Format with the
 * product name from WhitelabelConfiguration. One negative ID has no entry in TEXT; GetText builds
 * that text as HTML from three other texts, fetching each one with a recursive call.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    internal static class EnterprisePluginsTextResources
    {
        /// <summary>
        /// The position of each entry is its text ID, from 0 to 12, so the constants below must
        /// keep matching this order.
        /// </summary>
        private static readonly String[]	TEXT =
        {
            "Plugins",
            "Services",
			"Mail processors",
            "E-mail filters",
			"Policy Actions",
            "All plugins",
            "Configure, install or remove plugins used by |SOLUTION NAME|",
            "|SOLUTION NAME| is capable of being extended to suit almost every kind of e-mail processing need.|BR||SOLUTION NAME| is not just a e-mail filter, it is an application server capable of running custom plugins - either developed by yourself, or by a third party developer.|BR||NUMBER OF PLUGINTYPES| types of plugins exists for use in |SOLUTION NAME|:|BR||EMAIL FILTERS|: An e-mail filter is a plugin capable of analysing an e-mail and determining whether or not the e-mail is safe to deliver or not. Examples of e-mail filters in |SOLUTION NAME| is the Community Filter or the Antivirus Filter.|BR||POLICY ACTIONS|: A policy action is a plugin capable of applying an action based on whether the e-mail is safe or not. An example is the Quarantine Policy Action that stores unsafe e-mails in quarantine and blocks the delivery.|BR||SERVICES|: A plugin service is a self-contained component that does not have anything particular to do with the actual filtering of e-mails. Instead it is used to provide added services to |SOLUTION NAME|. An example of this is the POP3 Connector - which downloads e-mails from external e-mail servers and delivers them for scanning by |SOLUTION NAME|.|BR||MAIL PROCESSORS|: A mail processor is a component that is run either just before or just after an e-mail is being scanned by |SOLUTION NAME|. An example of the use for this is the E-mail Storage Copy plugin, that saves a copy of all safe e-mails in a database.|BR|More information|BR|To read more indepth information of the plugin capabilities of |SOLUTION NAME| or development of dedicated plugins - please refer to the |HELPURL|help system|/HELPURL|.",
			"|SOLUTION NAME| plugin system",
			"|SOLUTION NAME| is capable of being extended to suit almost every kind of e-mail processing need.",
			"|SOLUTION NAME| comes with predefined service plugins that are able to work on data outside the normal e-mail filtering procedure.",
			"These plugins provide valuable services such as retrieving e-mails from external mail servers and checking for operating system updates.",
			"Clicking on the |CONFIGURE SERVICE| button opens the configuration dialog for the specific service."
        };

        private const String TEXT_SECTION = "EnterprisePlugins";

        internal const Int32 TextIDPlugins = 0;
		internal const Int32 TextIDServices = 1;
		internal const Int32 TextIDMailProcessors = 2;
		internal const Int32 TextIDEmailFilters = 3;
		internal const Int32 TextIDPolicyActions = 4;
		internal const Int32 TextIDAllPlugins = 5;
        /// <summary>
        /// Shares index 0 with TextIDPlugins, so the page title and the plugins label both resolve
        /// to the same "Plugins" text.
        /// </summary>
        internal const Int32 TextIDPageTitle = 0;
		private const Int32 TextIDPageDescription_OLD = 6;
		internal const Int32 TextIDHelpDescription = 7;
		internal const Int32 TextIDHelpHeader = 8;
		internal const Int32 TextIDPageHelp_Header = 9;
		internal const Int32 TextIDPageHelp_ServicesDescriptionHeader = 10;
		internal const Int32 TextIDPageHelp_ServicesDescription = 11;
		internal const Int32 TextIDPageHelp_ConfigureService = 12;
		internal const Int32 TextIDPageHelp_Description_Aggregated = Int32.MinValue;
		/// <summary>
		/// Negative, so it can never collide with an index into TEXT. GetText handles it before
		/// TEXT is indexed.
		/// </summary>
		internal const Int32 TextIDPageDescription = Int32.MinValue + 1;

        internal static String GetText(Int32 languageID, Int32 textID)
        {
			String text;

			switch (textID)
			{
				// Joins texts 9, 10 and 11 into three paragraphs. Texts 9 and 10 go through the
				// recursive call, so they already carry the product-name formatting. This gives
				// "<p>" + text 9 + "</p><p>" + text 10 + "</p><p>" + text 11 + "</p>".
				case TextIDPageDescription:
					// special case: this is a combination of three texts
					text = "<p>" + GetText(languageID, TextIDPageHelp_Header) + "</p><p>" +
						GetText(languageID, TextIDPageHelp_ServicesDescriptionHeader) + "</p><p>" +
						GetText(languageID, TextIDPageHelp_ServicesDescription) + "</p>";
					break;
				default:
					// TEXT[textID] is evaluated first as the fallback default, so textID must be 0
					// to 12 here. Any other value throws IndexOutOfRangeException, even when a
					// translation exists.
					text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
					switch(textID)
					{
						// These three cases fall through to one String.Format. All other texts are
						// returned exactly as TextResource gives them.
						case TextIDHelpHeader:
						case TextIDPageHelp_Header:
						case TextIDPageHelp_ServicesDescriptionHeader:
							// The default texts contain no {0} placeholder, only |SOLUTION NAME|,
							// so Format returns them unchanged. The product name is inserted only
							// when the looked-up text contains {0}.
							text = String.Format(text, WhitelabelConfiguration.ProductName);
							break;
					}
                    break;
			}

            return text;
        }
    } // EnterprisePluginsTextResources
}
