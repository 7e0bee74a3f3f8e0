using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService {
	/// <summary>
	/// Toolbar service text resource management class
	/// </summary>
	internal sealed class ToolbarServiceTextResource : IExchangeTextSection {
		/// <summary>
		/// Text resource section name
		/// </summary>
		private const string TEXT_SECTION = @"ExchangeToolbarService";

		/// <summary>
		/// Text id for module full name
		/// </summary>
		internal const int TextIDModuleFullName = 0;
		/// <summary>
		/// Text id for module description
		/// </summary>
		internal const int TextIDModuleDescription = 1;
		/// <summary>
		/// Text id for module configuration description
		/// </summary>
		internal const int TextIDConfigurationDescription = 2;
		/// <summary>
		/// Text id for logo
		/// </summary>
		internal const int TextIDLogo = 3;
		/// <summary>
		/// Text id for logo url
		/// </summary>
		internal const int TextIDLogoUrl = 4;
		/// <summary>
		/// Text id for messages
		/// </summary>
		internal const int TextIDMessage = 5;
		/// <summary>
		/// Text id for message url
		/// </summary>
		internal const int TextIDMessageUrl = 6;
        /// <summary>
        /// Text id for image error
        /// </summary>
        internal const int TextIDFailedToUploadFile = 7;
        /// <summary>
        /// Text id of the description at the logo
        /// </summary>
        internal const int TextIDUploadDescription = 8;
        /// <summary>
        /// Text id for synchronization
        /// </summary>
        internal const int TextIDSynchronization = 9;
        /// <summary>
        /// Text id for synchronization description
        /// </summary>
        internal const int TextIDSynchronizationDescription = 10;
        /// <summary>
        /// Text id for the process user toolbar command timeout
        /// </summary>
        internal const int TextIDProcessCommandsTimeout = 11;
        /// <summary>
        /// Text id for the prepare configurations for the user toolbar commands (default, and received commands not processed during the first try)
        /// </summary>
        internal const int TextIDToolbarConfigurationCommandsRefreshTimeout = 12;
        /// <summary>
        /// Text id for the prepare configurations for the user toolbar commands (default, and received commands not processed during the first try)
        /// </summary>
        internal const int TextIDFirstRefreshTimeout = 13;
        /// <summary>
        /// Text id for the prepare configurations for the user toolbar commands (default, and received commands not processed during the first try)
        /// </summary>
        internal const int TextIDSubsequentRefreshTimeout = 14;
		/// <summary>
		/// Text ID for please enter a number
		/// </summary>
		internal const int TextIDPleaseEnterAnInteger = 15;
        /// <summary>
        /// Text id for module full name
        /// </summary>
        internal const int TextIDOWAToolbarUpdateModuleFullName = 16;
        /// <summary>
        /// Text id for module description
        /// </summary>
        internal const int TextIDOWAToolbarUpdateModuleDescription = 17;
        /// <summary>
        /// Text ID for the help description
        /// </summary>
        internal const int TextIDHelpDescription = 18;

        /// <summary>
        /// Text id for the checkbox "Users can update toolbar themselves"
        /// </summary>
        internal const int TextIDUsersCanUpdateToolbarThemselves = 19;
        /// <summary>
        /// Text id for the select list "Synchronization"
        /// </summary>
        internal const int TextIDSynchronizationTypes = 20;
        /// <summary>
        /// Text id for the checkbox "Users can synchronize toolbar themselves"
        /// </summary>
        internal const int TextIDUsersCanSynchronizeToolbarThemselves = 21;
        /// <summary>
        /// Text id for the  select list the "Synchronize interval"
        /// </summary>
        internal const int TextIDSynchronizeInterval = 22;
        /// <summary>
        /// Text id for the select list the "Update"
        /// </summary>
        internal const int TextIDUpdateTypes = 23;
        /// <summary>
        /// Text id for the select list the "Update interval"
        /// </summary>
        internal const int TextIDUpdateInterval = 24;
        /// <summary>
        /// Text ids of the update and synchronization choices of the user group administration
        /// (ToolbarServiceRuntimeTextResourceConstants) that the lists above do not hold
        /// </summary>
        internal const int TextIDUpdateWithProgressDialog = 25;
        internal const int TextIDUpdateFromApplicationIcon = 26;
        internal const int TextIDSynchronizeImmediately = 27;
        internal const int TextIDEvery12Hours = 28;
        internal const int TextIDEvery24Hours = 29;
        internal const int TextIDSynchronizeOnServerIPChange = 30;
        /// <summary>
        /// Text ID for "Never synchronize"
        /// </summary>
        internal const int TextIDNeverSynchronize = int.MinValue + 0;
        /// <summary>
        /// Text ID for "Every 10 minutes"
        /// </summary>
        internal const int TextIDEvery10Minutes = int.MinValue + 1;
        /// <summary>
        /// Text ID for "Every 20 minutes"
        /// </summary>
        internal const int TextIDEvery20Minutes = int.MinValue + 2;
        /// <summary>
        /// Text ID for "Every 30 minutes"
        /// </summary>
        internal const int TextIDEvery30Minutes = int.MinValue + 3;
        /// <summary>
        /// Text ID for "Every hour"
        /// </summary>
        internal const int TextIDEveryHour = int.MinValue + 4;
        /// <summary>
        /// Text ID for "Every 2 hours"
        /// </summary>
        internal const int TextIDEvery2Hours = int.MinValue + 5;
        /// <summary>
        /// Text ID for "Ask user first"
        /// </summary>
        internal const int TextIDAskUserFirst = int.MinValue + 6;
        /// <summary>
        /// Text ID for "Update automatically"
        /// </summary>
        internal const int TextIDUpdateAutomatically = int.MinValue + 7;
        /// <summary>
        /// Text ID for "Never update"
        /// </summary>
        internal const int TextIDNeverUpdate = int.MinValue + 8;

		/// <summary>
		/// Private constructor
		/// </summary>
		private ToolbarServiceTextResource() { }

		/// <summary>
		/// Accesses the text resource
		/// </summary>
		/// <param name="languageID">The language id to access the text resource for</param>
		/// <param name="textID">The id of the text to get</param>
		/// <returns>String with the resource or MISSING_TEXT on language or id mismatch</returns>
		internal static string GetText(int languageID, int textID) {
            // Negative IDs are derived choice-list IDs with no resource entry of their own. They
            // start as empty and are filled by the branches below. Non-negative IDs must be below
            // TEXT.Length (31) because TEXT[textID] is evaluated as the fallback.
            string text = textID >= 0 ? PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]) : string.Empty;
			if (TextIDModuleDescription == textID) {
				// The product name fills placeholder 0 of the module description.
				text = String.Format(text, WhitelabelConfiguration.ProductName);
			}
			else if (TextIDConfigurationDescription == textID) {
				// Six arguments fill the placeholders in order. The first three are blanked, the
				// fourth is the product name, and the last two are line breaks.
				text = String.Format(text, new object[] { @"", @"", @"", WhitelabelConfiguration.ProductName, @"<br/><br/>", @"<br/><br/>" });
			}
            else if (TextIDUploadDescription == textID)
            {
                text = string.Format(text, new object[] { @"<h4>", @"</h4>", 80, TextIDSynchronizationTypes, @"<br/><br/>", "JPEG, GIF, PNG, BMP, TIFF" });
                // Keeps only the text after the first '|'. With no '|', IndexOf returns -1 and the
                // whole string is kept.
                int index = text.IndexOf(@"|", System.StringComparison.InvariantCulture);
                text = text.Substring(index + 1);
            }
            else if (TextIDSynchronizationDescription == textID)
            {
                text = String.Format(text, new object[] { @"<b>", @"</b><br/><br/>", WhitelabelConfiguration.ProductName, @"<br/><br/>", WhitelabelConfiguration.ProductName });
            }
            else if (TextIDOWAToolbarUpdateModuleDescription == textID)
            {
                text = String.Format(text, WhitelabelConfiguration.ProductName);
            }
            else if (TextIDHelpDescription == textID)
            {
                // Recursive call for the module full name. This is safe only because that ID has
                // no branch that leads back here.
                text = String.Format(text, new object[] { @"", GetText(languageID, TextIDModuleFullName), @"<a href=""/toolbars"">", WhitelabelConfiguration.ProductName, @"</a>", WhitelabelConfiguration.ProductName, @"<br/><br/>", @"<br/><br/>" });
            }
            else if (TextIDSynchronizationTypes == textID)
            {
                // Five '|' separators turn the list into six '|'-delimited entries, which
                // GetMultipleEntryText splits. The indexes 0..5 used below depend on that count.
                text = String.Format(text, new object[] { @"|", @"|", @"|", @"|", @"|" });
            }
            else if (TextIDNeverSynchronize == textID)
            {
                // The index maps to a position in the split list. Because empty entries are
                // removed, an empty localized item would shift every later index.
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[0];
            }
            else if (TextIDEvery10Minutes == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[1];
            }
            else if (TextIDEvery20Minutes == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[2];
            }
            else if (TextIDEvery30Minutes == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[3];
            }
            else if (TextIDEveryHour == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[4];
            }
            else if (TextIDEvery2Hours == textID)
            {
                // Index 5 is the last of the six synchronization entries. A translation with fewer
                // entries throws IndexOutOfRangeException here.
                text = GetMultipleEntryText(languageID, TextIDSynchronizationTypes)[5];
            }
            else if (TextIDUpdateTypes== textID)
            {
                // Two separators give three update choices, indexed 0..2 below.
                text = String.Format(text, @"|", @"|");
            }
            else if (TextIDAskUserFirst == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDUpdateTypes)[0];
            }
            else if (TextIDUpdateAutomatically == textID)
            {
                text = GetMultipleEntryText(languageID, TextIDUpdateTypes)[1];
            }
            else if (TextIDNeverUpdate == textID)
            {
                // Index 2 is the last update entry, so a localized list with fewer than three
                // items throws here.
                text = GetMultipleEntryText(languageID, TextIDUpdateTypes)[2];
            }

			// IDs with no branch are returned as looked up, without formatting.
			return text;
		}
        /// <summary>
        /// Gets a multiple entry text at the specified text id and language.
        /// </summary>
        /// <param name="languageID">The language id to access the text resource for.</param>
        /// <param name="textID">The id of the text to get.</param>
        /// <returns>A string array with the text or empty string on language or id mismatch.</returns>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
            // Splits the formatted text on '|' and drops empty pieces, so a text with no
            // separators yields one entry and an empty text yields an empty array.
            return GetText(languageID, textID).Split(
                new char[] { '|' },
                StringSplitOptions.RemoveEmptyEntries);
        }
		/// <summary>
		/// Text resource information
		/// </summary>
		private static readonly string[] TEXT = {
			@"PellaLor Toolbar Service",
            @"Manages communication between |SOLUTIONNAME| toolbars and engine.",
            @"|STRONG||MODULEFULLNAME||/STRONG||SOLUTIONNAME| offers toolbars which users can use to improve their personal filtering experience.|BR|These toolbars can be modified to brand your organization and/or provide messages to users directly in their personal e-mail reading experience.|BR|You can change the logo and make the logo open your intranet etc. when clicked.",
            @"Logo",
            @"Logo url",
            @"Message",
            @"Message url",
            @"Failed to upload file - no data received",
            @"|STRONG|Upload logo|/STRONG|The logo must be a maximum of |MAXWIDTH| x |MAXHEIGHT| pixels in size. If the dimensions are larger than this the image will be scaled to fit.|BR|The following image formats are supported: |SUPPORTEDIMAGEFORMATS|",
            @"Synchronization",
            @"|STRONG|Global synchronization settings|/STRONG|Communication between |SOLUTIONNAME| and the toolbars is done through an asynchronious protocol.|BR|The following property fields makes it possible to configure how often |SOLUTIONNAME| should check for commands from the toolbars and/or how often commands should be sent to the toolbars.",
            @"Process toolbar commands timeout",
            @"Toolbar configuration publication interval",
            @"First configuration publication",
            @"Subsequent configuration publications",
            @"Please enter an integer",
            @"OWA Toolbar update",
            @"Handles incremental update of |SOLUTIONNAME| OWA Toolbar",
            @"|MODULE_FULLNAME|The |MODULE_FULLNAME| manages communication between the |LINK||SOLUTIONNAME| toolbars|/LINK| and the |SOLUTIONNAME| engine.|BR|The primary focus for the toolbars is to customize and improve users' personal filtering experience through custom 'Block' and 'Unblock' buttons and personalize filter settings.|BR|In addition to the above it is possible for the administrators to customize the toolbars by for example replacing the standard logo with your own custom logo which brands your organization etc.",
            @"Users can update toolbar themselves",
            @"Never synchronize|SEP|Every 10 minutes|SEP|Every 20 minutes|SEP|Every 30 minutes|SEP|Every hour|SEP|Every 2 hours",
            @"Users can synchronize toolbar themselves",
            @"Synchronize interval",
            @"Ask user first|SEP|Update automatically|SEP|Never update",
            @"Update interval",
            @"Show a dialog with the progress",
            @"Show an application icon",
            @"Immediately",
            @"Every 12 hours",
            @"Every 24 hours",
            @"When the server's IP address changes"
		};
    }
}
