/*
 * Supplies the localized texts for the move-to-folder policy action. It holds a table of English
 * strings indexed by integer IDs, a method that fetches a text for a language and fills in its
 * placeholders, and a method that splits a text into list entries. GetText looks each stored text
 * up through TextResource under one section name. For texts that embed other texts or markup, it
 * fetches those parts through recursive calls, so composite help texts come back fully assembled.
 * Four negative IDs stand for pieces cut out of formatted texts rather than stored entries.
 * GetMultipleEntryText builds on GetText for the one entry whose parts are separated by a '|'
 * inserted during formatting.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	internal static class MoveToFolderPolicyActionTextResource
	{
		/// <summary>
		/// English texts, each at the position given by the TextID constant named in its trailing
		/// comment. The order must stay in step with those constants, so a new text is appended at
		/// the end with a constant one above the last (45 next).
		/// </summary>
		internal static readonly string[] TEXT = new[]
		{
			"PellaLor Move To Folder Policy Action", // TextIDModuleFullName
			"Quarantines e-mails in a dedicated folder in the recipient's personal Mailbox", // TextIDModuleDescription
			"Stop e-mail delivery after move", // TextIDStopDeliveryAfterMove
			"Move to PellaLor folder", // TextIDMoveToPellaLorFolder
			"Move to Junk E-mail folder", // TextIDMoveToJunkEmailFolder
			"Move to custom folder", // TextIDMoveToCustomFolder
			"Stop further processing after move", // TextIDStopFutherProcessingAfterMove
			"|STRONG||MODULEFULLNAME||/STRONG|When an e-mail has been processed by PellaLor, the e-mail can be moved to a dedicated folder in the user's mailbox or Public Folder - or optionally place the e-mail in another user's mailbox.", // TextIDAdministrationDescription
			"Folder name", // TextIDFolderName
			"Where should the e-mail be moved to in the mailbox", // TextIDWhereShouldTheEmailBeMovedTo
			"Mark the e-mail as read", // TextIDMarkTheEmailAsRead
			"Please specify a valid folder name", // TextIDPleaseSpecifyAFolderName
			"Mailboxes|SEP|Public Folders|SEP|Contacts", // TextIDMailboxPublicFolderContacts
			"This Policy Action cannot be applied directly to Contacts because these e-mail addresses do not have a mailbox.|BR|It is however possible to redirect the Contact's e-mails to a another user's mailbox instead.|BR|Another option is to create a dedicated Policy for Contacts in which specific Policy Actions can be configured specifically for Contacts.", // TextIDContactsDescription
			"|MOVETOPELLALORFOLDER|: E-mails will be moved to a folder named |ITALIC|PellaLor|/ITALIC|. If the folder does not already exists, it will be created automatically.", //TextIDMoveToPellaLorFolderDescription
			"|MOVETOJUNKEMAILFOLDER|: E-mails will be moved to the standard |ITALIC|Junk E-mail|/ITALIC| folder.", // TextIDMoveToJunkEmailFolderDescription
			"|MOVETOCUSTOMFOLDER|: E-mails will be moved to a folder of your choice. If the folder does not already exists, it will be created automatically.", // TextIDMoveToCustomFolderDescription
			"|MODULEFULLNAME| is capable of moving an e-mail directly to a specified folder in the recipient's mailbox or Public Folder. It is also possible to redirect the e-mail to a dedicated mailbox - and thus keep the original mailbox \"clean\" of unwanted e-mails altogether. Depending on the type of mailbox, different settings are available.|BR|For all types of mailboxes the following settings are available:|REDIRECTTOMAILBOX|: Move e-mails to a dedicated mailbox.|BR||ADDORIGINALRECIPIENTTOHEADER|: Add header to e-mail containing the original recipient's e-mail address.|BR|For mailboxes the following settings are available:|MAILBOXSETTINGS|For Public Folders the following settings are available:|PUBLICFOLDERSETTINGS|", // TextIDHelpDescription
			"|MARKASREAD|: Indicates whether or not the e-mail should be marked as read or not when moved to the folder.", // TextIDMarkAsReadDescription
			"Delete spam e-mails after |TEXTBOX| days", // TextIDDeleteSpamAfterTextboxDays
			"Please enter a valid number of retention days", // TextIDPleaseEnterAValidNumberOfRetentionDays
			"|DELETEAFTERXDAYS|: Configure whether or not e-mails older than a defined number of days should be automatically deleted.", //TextIDDeleteSpamAfterTextboxDaysDescription
			"Choose redirect mailbox", // TextChooseRedirectMailbox
			"Place e-mail in dedicated mailbox", // TextIDPlaceEmailInDedicatedMailbox
			"Add original recipient to e-mail header", // TextIDAddOriginalRecipientToEmailHeader
			"Move to other user's mailbox", // TextIDMoveToOtherUsersMailbox
			"No user chosen", // TextIDNoUserChosen
			"Public folders do not have a Junk E-mail folder why this option has been disabled", // TextIDPublicFoldersDoNotHaveJunkEmailInfoMessage
			"For contacts the following settings are available:|CONTACTSDESCRIPTION|", // TextIDHelpDescriptionContacts
			"Blocked content administration", // TextIDBlockedContentAdministration

			// In list
			"From", // TextIDFrom
			"Subject", // TextIDSubject

			// Buttons
			"Unlock e-mail", // TextIDUnblockEmail
			"Delete e-mail", // TextIDDeleteEmail
			"View e-mail", // TextIDViewEmail
			"Empty folder", // TextIDEmptyFolder

			// Checkboxes
			"Delete selected e-mails", // TextIDDeleteSelectedEmails
			"Unblock selected e-mails", // TextIDUnblockSelectedEmails

			// E-mail
			"View as html", // TextIDViewAsHtml
			"View as plain text", // TextIDViewAsPlainText
			"Full header", // TextIDFullHeader
			"Empty content", // TextIDEmptyContent
			"This image has been removed for maximum security", // TextIDThisImageHasBeenRemovedForMaximumSecurity
			"Date", // TextIDDate
			"Blocked content" // TextIDBlockedContent

		};

		/// <summary>
		/// Section under which every text of this class is looked up in TextResource, in both
		/// GetText and GetMultipleEntryText.
		/// </summary>
		internal const string TEXT_SECTION = "ExchangePolicyActionMoveToFolder";

		/// <summary>
		/// The names the action's administration control gives the texts above.
		/// </summary>
		internal enum Index
		{
			/// <summary>
			/// Each member takes the value of a TextID constant, so casting a member to int yields
			/// the same position in TEXT and the same text from GetText.
			/// </summary>
			PolicyActionName = TextIDModuleFullName,
			PolicyActionDescription = TextIDModuleDescription,
			Folder_Exchange_Intro = TextIDAdministrationDescription,
			Folder_Type_Intro = TextIDWhereShouldTheEmailBeMovedTo,
			Folder_Type_DiscoverFolder = TextIDMoveToPellaLorFolder,
			Folder_Type_JunkEmail = TextIDMoveToJunkEmailFolder,
			Folder_Type_Other = TextIDMoveToCustomFolder,
			Folder_Name_Intro = TextIDFolderName,
			MarkAsRead = TextIDMarkTheEmailAsRead,
			Error_InvalidFolder = TextIDPleaseSpecifyAFolderName,
			Folder_Locations_TitleAlternative = TextIDMailboxPublicFolderContacts,
			Folder_Locations_Contact_Intro = TextIDContactsDescription,
			Folder_Locations_Help = TextIDHelpDescription,
			RetentionEnabled = TextIDDeleteSpamAfterTextboxDays,
			Error_InvalidRetentionDays = TextIDPleaseEnterAValidNumberOfRetentionDays,
			ChooseRedelegateUser = TextChooseRedirectMailbox,
			Folder_Options = TextIDPlaceEmailInDedicatedMailbox,
			RedelegateTo_AddHeader = TextIDAddOriginalRecipientToEmailHeader,
			RedelegateTo = TextIDMoveToOtherUsersMailbox,
			Folder_NotRedelegate = TextIDNoUserChosen,
			Info_NoSharedFolder = TextIDPublicFoldersDoNotHaveJunkEmailInfoMessage,
			Folder_Locations_Help_Contacts = TextIDHelpDescriptionContacts,
		}

		/// <summary>
		/// Positions in TEXT, running from 0 to 44 without gaps; each is also the ID handed to
		/// TextResource together with its array entry.
		/// </summary>
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDStopDeliveryAfterMove = 2;
		internal const int TextIDMoveToPellaLorFolder = 3;
		internal const int TextIDMoveToJunkEmailFolder = 4;
		internal const int TextIDMoveToCustomFolder = 5;
		internal const int TextIDStopFutherProcessingAfterMove = 6;
		internal const int TextIDAdministrationDescription = 7;
		internal const int TextIDFolderName = 8;
		internal const int TextIDWhereShouldTheEmailBeMovedTo = 9;
		internal const int TextIDMarkTheEmailAsRead = 10;
		internal const int TextIDPleaseSpecifyAFolderName = 11;
		internal const int TextIDMailboxPublicFolderContacts = 12;
		internal const int TextIDContactsDescription = 13;
		internal const int TextIDMoveToPellaLorFolderDescription = 14;
		internal const int TextIDMoveToJunkEmailFolderDescription = 15;
		internal const int TextIDMoveToCustomFolderDescription = 16;
		internal const int TextIDHelpDescription = 17;
		internal const int TextIDMarkAsReadDescription = 18;
		internal const int TextIDDeleteSpamAfterTextboxDays = 19;
		internal const int TextIDPleaseEnterAValidNumberOfRetentionDays = 20;
		internal const int TextIDDeleteSpamAfterTextboxDaysDescription = 21;
		internal const int TextChooseRedirectMailbox = 22;
		internal const int TextIDPlaceEmailInDedicatedMailbox = 23;
		internal const int TextIDAddOriginalRecipientToEmailHeader = 24;
		internal const int TextIDMoveToOtherUsersMailbox = 25;
		internal const int TextIDNoUserChosen = 26;
		internal const int TextIDPublicFoldersDoNotHaveJunkEmailInfoMessage = 27;
		internal const int TextIDHelpDescriptionContacts = 28;
		internal const int TextIDBlockedContentAdministration = 29;

		internal const int TextIDFrom = 30;
		internal const int TextIDSubject = 31;

		internal const int TextIDUnblockEmail = 32;
		internal const int TextIDDeleteEmail = 33;
		internal const int TextIDViewEmail = 34;
		internal const int TextIDEmptyFolder = 35;

		internal const int TextIDDeleteSelectedEmails = 36;
		internal const int TextIDUnblockSelectedEmails = 37;

		internal const int TextIDViewAsHtml = 38;
		internal const int TextIDViewAsPlainText = 39;
		internal const int TextIDFullHeader = 40;
		internal const int TextIDEmptyContent = 41;
		internal const int TextIDThisImageHasBeenRemovedForMaximumSecurity = 42;
		internal const int TextIDDate = 43;
		internal const int TextIDBlockedContent = 44;

		/// <summary>
		/// Negative IDs for derived texts that have no TEXT entry. Starting at int.MinValue keeps
		/// them far below the array range, and GetText handles them before any array access, which
		/// would otherwise be out of range.
		/// </summary>
		internal const int TextIDDescriptionHeader = int.MinValue;
		internal const int TextIDDescription = int.MinValue + 1;
		internal const int TextIDDeleteSpamAfterTextboxDaysPrefix = int.MinValue + 2;
		internal const int TextIDDeleteSpamAfterTextboxDaysPostfix = int.MinValue + 3;


		/// <summary>
		/// Returns the text for textID in the given language. The four derived IDs are cut out of
		/// already formatted texts; every other ID is looked up and, for the listed IDs, formatted
		/// with markup and with other texts fetched through recursive calls.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			string text;

			if (textID == TextIDDescriptionHeader)
			{
				// Fetches the formatted administration description, whose argument 0 is "<b>",
				// argument 1 the module name and argument 2 "</b><br/>", so the bold heading can
				// be cut out of it.
				text = GetText(languageID, TextIDAdministrationDescription);
				const int descriptionLength = 3;
				int indexOfSubstring = text.IndexOf("</b>", System.StringComparison.InvariantCulture);
				// 3 is the length of "<b>", so the substring starts right after it and ends just
				// before the first "</b>", leaving the module name as formatted into the heading.
				text = text.Substring(descriptionLength, indexOfSubstring - descriptionLength);
			}
			else if (textID == TextIDDescription)
			{
				text = GetText(languageID, TextIDAdministrationDescription);
				// 9 is the length of "</b><br/>" (4 plus 5), so the index lands on the first
				// character after the heading's closing tag and line break.
				const int descriptionLength = 9;
				int indexOfSubstring = text.IndexOf("</b>", System.StringComparison.InvariantCulture) + descriptionLength;

				text = text.Substring(indexOfSubstring);
			}
			else if (textID == TextIDDeleteSpamAfterTextboxDaysPrefix)
			{
				// The label is formatted with "|" at the textbox position, so the first "|" splits
				// it into the text before and after the textbox.
				text = GetText(languageID, TextIDDeleteSpamAfterTextboxDays);

				int indexOfSubstring = text.IndexOf("|", System.StringComparison.InvariantCulture);
				// Keeps everything before the first "|"; for a formatted label such as "Delete
				// spam e-mails after | days" this gives "Delete spam e-mails after ".
				text = text.Substring(0, indexOfSubstring);
			}
			else if (textID == TextIDDeleteSpamAfterTextboxDaysPostfix)
			{
				text = GetText(languageID, TextIDDeleteSpamAfterTextboxDays);

				int indexOfSubstring = text.IndexOf("|", System.StringComparison.InvariantCulture) + 1;

				// Skips the "|" itself. When it is the last character nothing follows and the
				// result is empty; otherwise the rest is returned, " days" in the example above.
				text = indexOfSubstring != text.Length ? text.Substring(indexOfSubstring) : string.Empty;
			}
			else
			{
				// Get text from resource
				text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

				// Texts with references to other texts and those that require value replacement are translated
				if (textID == TextIDAdministrationDescription)
				{
					// Arguments 0 and 2 wrap argument 1, the module name, in bold followed by a
					// line break. The two derived description IDs above rely on exactly these
					// markup strings and their lengths.
					text = string.Format(text,
										"<b>",
										GetText(languageID, TextIDModuleFullName),
										"</b><br/>");
				}
				else if (textID == TextIDMoveToPellaLorFolderDescription)
				{
					// Argument 0 is the option's label, fetched recursively; arguments 1 and 2
					// open and close italics.
					text = string.Format(text,
										GetText(languageID, TextIDMoveToPellaLorFolder),
										"<i>",
										"</i>");
				}
				else if (textID == TextIDMoveToJunkEmailFolderDescription)
				{
					text = string.Format(text,
										GetText(languageID, TextIDMoveToJunkEmailFolder),
										"<i>",
										"</i>");
				}
				else if (textID == TextIDMoveToCustomFolderDescription)
				{
					// Only the label is supplied, so this text can use placeholder 0 alone.
					text = string.Format(text,
										GetText(languageID, TextIDMoveToCustomFolder));
				}
				else if (textID == TextIDHelpDescription)
				{
					// Eight arguments, 0 to 7: the bold module name with breaks and the name
					// again, a break, a list opening with the dedicated-mailbox label, an item
					// separator, the header label, the list close, then the mailbox settings list
					// and the Public Folder settings list. The Public Folder list leaves out the
					// Junk E-mail item, matching the message that public folders have no such
					// folder. Nested description texts come back already formatted from their own
					// branches.
					text = string.Format(text,
										"<b>" + GetText(languageID, TextIDModuleFullName) + "</b><br/><br/>" + GetText(languageID, TextIDModuleFullName),
										"<br/><br/>",
										"<ul><li>" + GetText(languageID, TextIDPlaceEmailInDedicatedMailbox),
										"</li><li>",
										GetText(languageID, TextIDAddOriginalRecipientToEmailHeader),
										"</li></ul>",
										"<ul><li>" + GetText(languageID, TextIDMoveToPellaLorFolderDescription) +
											"</li><li>" + GetText(languageID, TextIDMoveToJunkEmailFolderDescription) +
											"</li><li>" + GetText(languageID, TextIDMoveToCustomFolderDescription) +
											"</li><li>" + GetText(languageID, TextIDMarkAsReadDescription) +
											"</li><li>" + GetText(languageID, TextIDDeleteSpamAfterTextboxDaysDescription) +
										"</li></ul>",
										"<ul><li>" + GetText(languageID, TextIDMoveToPellaLorFolderDescription) +
											"</li><li>" + GetText(languageID, TextIDMoveToCustomFolderDescription) +
											"</li><li>" + GetText(languageID, TextIDMarkAsReadDescription) +
											"</li><li>" + GetText(languageID, TextIDDeleteSpamAfterTextboxDaysDescription) +
										"</li></ul>");
				}
				else if (textID == TextIDContactsDescription)
				{
					// Both placeholders become double line breaks between the paragraphs.
					text = string.Format(text, "<br/><br/>", "<br/><br/>");
				}
				else if (textID == TextIDHelpDescriptionContacts)
				{
					// Prepends two line breaks before formatting. Argument 0 is the contact
					// description, fetched straight from TextResource and given the same two break
					// arguments as its own branch above.
					text = string.Format("<br/><br/>" + text,
						"<br/><br/>" + string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDContactsDescription, TEXT[TextIDContactsDescription]), "<br/><br/>", "<br/><br/>"));
				}
				else if (textID == TextIDMarkAsReadDescription)
				{
					// Argument 0 is the mark-as-read label, so the help line names the option as
					// the control shows it.
					text = string.Format(text, GetText(languageID, TextIDMarkTheEmailAsRead));
				}
				else if (textID == TextIDDeleteSpamAfterTextboxDays)
				{
					// Placeholder 0 becomes "|" as the textbox marker that the Prefix and Postfix
					// IDs split on.
					text = string.Format(text, "|");
				}
				else if (textID == TextIDDeleteSpamAfterTextboxDaysDescription)
				{
					// Uses the formatted label with every "|" replaced by "X", so the help text
					// shows the number of days as X rather than as a marker.
					text = string.Format(text, GetText(languageID, TextIDDeleteSpamAfterTextboxDays).Replace("|", "X"));
				}
				else if (textID == TextIDMailboxPublicFolderContacts)
				{
					// The two placeholders become "|" separators between the three location names,
					// which GetMultipleEntryText splits apart.
					text = string.Format(text, "|", "|");
				}
			}

			return text;
		}


		/// <summary>
		/// Returns a text split into entries. The location list is split on the "|" its formatting
		/// inserts, with empty parts dropped. Any other ID is split on commas by TextResource and
		/// must be a valid TEXT index, since TEXT[textID] is read.
		/// </summary>
		internal static string[] GetMultipleEntryText(int languageID, int textID)
		{
			if (textID == TextIDMailboxPublicFolderContacts)
			{
				// Going through GetText applies the "|" formatting first; for example, three names
				// separated by two "|" yield three entries.
				return GetText(languageID, textID).Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
			}

			return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], new[] { ',' });
		}
	}
}
