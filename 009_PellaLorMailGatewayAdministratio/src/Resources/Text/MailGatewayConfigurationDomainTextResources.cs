/*
 * Serves the domain configuration wording: domain types, catch-all, auto-detection and extended
 * SMTP filtering help. GetText looks entries up through TextResource and fills their positional
 * slots with labels taken recursively from this class, from the extended SMTP filtering and
 * greylisting resources and from the whitelabel partner name. Two long help entries are private
 * and reachable only through the TextIDHelpDescription sentinel, which joins them.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.Enterprise.Policy.Filter.Greylisting;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	/// <summary>
	/// Provides the text resource used by the MailGatewayConfigurationDomain
	/// class and all classes which inherits from it.
	/// </summary>
	internal sealed class MailGatewayConfigurationDomainTextResources : IMailGatewayTextSection
	{
		private const string TEXT_SECTION = "MailGatewayConfigurationDomain";
		/// <summary>
		/// Index equals TextID. Entries 23 and 24 have no public id, and entries 25 to 29 are
		/// numbered through derived constants below.
		/// </summary>
		private static readonly string[] TEXT =
			new string[]
			{
				"Domain",							// 00 - TextIDDomain
				"Create new domain",				// 01 - TextIDCreateNewDomain
				"Configure domain",					// 02 - TextIDConfigureDomain
				"Catch All mailbox",				// 03 - TextIDCatchAllMailbox
				"Choose catch-all mailbox",			// 04 - TextIDChooseCatchAllMailbox
				"Disable catch-all",				// 05 - TextIDDisableCatchAll
				"Enter the domain name",			// 06 - TextIDEnterDomainName
				"Select a catch-all mailbox",		// 07 - TextIDSelectCatchAllMailbox
				"Please enter a valid domain name - for example domain.com",		// 08 - TextIDPleaseEnterAValidDomainName
				"This domain name already exists",	// 09 - TextIDThisDomainNameAlreadyExists
				// 10
				"Domain type",						// 10 - TextIDDomainType
				"Pass through",						// 11 - TextIDPassThrough
				"Use catch-all mailbox",			// 12 - TextIDUseCatchAllMailbox
				"Reject e-mails sent to unknown recipients",	// 13 - TextIDRejectEmailsSentToUnknownRecipients
				"Reject unknown",					// 14 - TextIDRejectUnknown
				"Auto-detect mailboxes",			// 15 - TextIDAutoDetectMailboxes
				"Auto-detection expiration",		// 16 - TextIDAutoDetectionExpiration
				"It is recommended to have an expiration date for auto-detection as auto-detection requires look-up on external servers.|BR|When time has expired, the domain type will automatically be converted to |DOMAINTYPE|.", // 17 - TextIDAutoDectionExpirationWarning
				"Invalid expiration date",			// 18 - TextIDInvalidExpirationDate
				"This usergroup does not allow this domain name", // 19 - TextIDThisUsergroupDoesNotAllowThisDomainName
				
				// 20
				"Extended SMTP filtering",			// 20 - TextIDExtendedSMTPFiltering
				"Directory harvest attack guard",	// 21 - TextIDDictionaryAttackGuardHeader
				"|GUARDAGAINSTDICTIONARYATTACKSHEADER|Use guard against |DICTIONARYATTACK|"	// 22 - TextIDDictionaryAttackGuardDescription
				,
				"|DOMAINHEADER|A domain configuration defines how e-mails sent to unknown recipients with an e-mail address belonging to the given domain name are handled.|BR||AUTODETECTMAILBOXES|When a domain is created the default setting is |AUTODETECTMAILBOXES| which configures the system to validate the e-mail address against the backend mail server before allowing the e-mail to enter the system. After a period of time the system will automatically change to the |REJECTUNKNOWN| configuration.|BR||USECATCHALLMAILBOX|In certain circumstances it is preferred to redirect e-mails sent to unknown e-mail addresses to a known so-called catch-all mailbox. This way potentially critical e-mails sent to a miss-spelled e-mail address is still delivered.|BR||REJECTUNKNOWN|This setting defines the system to reject e-mails sent to unknown e-mail addresses.|BR||PASSTHROUGH|This setting allows e-mails sent to unknown e-mail addresses to pass through to the backend mail server without being filtered.",
				
				"|EXTENDEDSMTPFILTERINGHEADER|This page extends the filtering mechanism of e-mails sent to unknown e-mail addresses.|BR||HONEYPOT| Enabling the |HONEYPOT| feature will help fight these unwanted e-mails by intelligently evaluating whether an e-mail has a high likelihood of containing unwanted content. In case of an e-mail containing unwanted content, it will automatically be reported to the global |WHITELABELPARTNER| community network and thereby reducing future spam and malware sent to your organization and other users / organizations.|BR||GUARDAGAINSTDICTIONARYATTACKSHEADER|It is possible for attackers to gain information regarding known users by performing a so-called |DICTIONARYATTACK|. By enabling this feature, the system makes it much more difficult for attackers to be successfull in this type of attack by not rejecting unknown recipients.Instead the system will allow e-mails to be accepted after which a so-called NDR message is sent back to the original sender. This increases the security greatly although the network load is increased a little bit. Also, it may increase the likelyhood of being flagged as a sender of unwanted content in case the attackers are using spoofed e-mail addresses.|BR||GREYLISTING|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
				
				// 25
				"The following options only apply to e-mails sent to unknown e-mail addresses.", // TextIDExtendedSMTPFilteringHeader
				"|AUTO_DETECT_MAILBOXES|: The system checks the backend mail server whether or not it will accept e-mails sent to the specific e-mail address.|BR|If the e-mail address is accepted, a mailbox is automatically created.", // TextIDPageHelp_AutoDetectMailboxes
				"|USE_CATCH_ALL_MAILBOX|: The e-mail is redirected to a pre-defined, existing mailbox.", // TextIDPageHelp_UseCatchAll
				"|REJECT_EMAILS|: The e-mail is rejected.", // TextIDPageHelp_RejectEmails
				"|PASS_THROUGH|: E-mails sent to unknown e-mail addresses passes through to the backend mail server without being filtered." // TextIDPageHelp_PassThrough
			};
		
		internal const int TextIDDomain = 0;
		internal const int TextIDCreateNewDomain = 1;
		internal const int TextIDConfigureDomain = 2;
		internal const int TextIDCatchAllMailbox = 3;
		internal const int TextIDChooseCatchAllMailbox = 4;
		internal const int TextIDDisableCatchAll = 5;
		internal const int TextIDEnterDomainName = 6;
		internal const int TextIDSelectCatchAllMailbox = 7;
		internal const int TextIDPleaseEnterAValidDomainName = 8;
		internal const int TextIDThisDomainNameAlreadyExists = 9;
		internal const int TextIDDomainType = 10;
		internal const int TextIDPassThrough = 11;
		internal const int TextIDUseCatchAllMailbox = 12;
		internal const int TextIDRejectEmailsSentToUnknownRecipients = 13;
		internal const int TextIDRejectUnknown = 14;
		internal const int TextIDAutoDetectMailboxes = 15;
		internal const int TextIDAutoDetectionExpiration = 16;
		internal const int TextIDAutoDectionExpirationWarning = 17;
		internal const int TextIDInvalidExpirationDate = 18;
		internal const int TextIDThisUsergroupDoesNotAllowThisDomainName = 19;
		internal const int TextIDExtendedSMTPFiltering = 20;
		internal const int TextIDDictionaryAttackGuardHeader = 21;
		internal const int TextIDDictionaryAttackGuardDescription = 22;
		
		/// <summary>
		/// Derived ids: the domain help is 22+1=23 and the extended filtering help is 24. Both are
		/// private, so outside code gets them only combined through TextIDHelpDescription.
		/// </summary>
		private const int TextIDDomainHelpDescription = TextIDDictionaryAttackGuardDescription + 1;
		private const int TextIDExtendedSMTPFilteringHelpDescription = TextIDDomainHelpDescription + 1;
		
		/// <summary>
		/// 24+1=25. The page help ids below continue at 26, 27, 28 and 29, matching the last four
		/// array entries.
		/// </summary>
		internal const int TextIDExtendedSMTPFilteringHeader = TextIDExtendedSMTPFilteringHelpDescription + 1;
		
		// Page help
		internal const int TextIDPageHelp_AutoDetectMailboxes = TextIDExtendedSMTPFilteringHelpDescription + 2;
		internal const int TextIDPageHelp_UseCatchAll = TextIDExtendedSMTPFilteringHelpDescription + 3;
		internal const int TextIDPageHelp_RejectEmails = TextIDExtendedSMTPFilteringHelpDescription + 4;
		internal const int TextIDPageHelp_PassThrough = TextIDExtendedSMTPFilteringHelpDescription + 5;
		
		/// <summary>
		/// Sentinel outside the array range, checked before any TEXT access.
		/// </summary>
		internal const int TextIDHelpDescription = int.MaxValue;
		#region Constructor
		private MailGatewayConfigurationDomainTextResources() {}
		#endregion
		
		/// <summary>
		/// Any id other than the sentinel indexes TEXT directly, so values outside 0..29 throw
		/// IndexOutOfRangeException.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			if (textID == TextIDHelpDescription)
			{
				// Joins the domain help and the extended filtering help with a paragraph break.
				// Each part is formatted by its own recursive call.
				return GetText(languageID, TextIDDomainHelpDescription) + "<br/><br/>" + GetText(languageID, TextIDExtendedSMTPFilteringHelpDescription);
			}
			
			string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			
			int pos;
			switch (textID)
			{
				case TextIDAutoDectionExpirationWarning:
					// The |DOMAINTYPE| slot takes the quoted label of entry 13, naming the type
					// the domain is converted to.
					text = string.Format(
						text,
						"<br/><br/>",
						"\"" + GetText(languageID, TextIDRejectEmailsSentToUnknownRecipients) + "\"");
					break;
					
				case TextIDDictionaryAttackGuardHeader:
					// Returns early with bold markup. The extended filtering help reuses this
					// through GetText, so its guard heading is bold too.
					return "<b>" + text + "</b>";
					
				case TextIDDictionaryAttackGuardDescription:
					// The first slot gets '|' and the second the Directory Harvest Attack link.
					// Cutting everything up to the first '|' drops the header slot and leaves "Use
					// guard against" plus the link.
					text = string.Format(text, "|", "<a href=\"http://en.wikipedia.org/wiki/Directory_Harvest_Attack\" target=\"_blank\">Directory Harvest Attack</a>");
					pos = text.IndexOf('|',0);
					text = text.Substring(pos + 1);
					break;
					
				case TextIDDomainHelpDescription:
					// Eleven slots in marker order. A marker that appears twice takes a different
					// form each time: the first auto-detect slot gets a bold label, the second a
					// quoted one. That is why the arguments are positional, not keyed by marker
					// name.
					text = string.Format(
						text,
						"<b>" + GetText(languageID, TextIDDomain) + "</b><br/>",
						"<br/><br/>",
						"<b>" + GetText(languageID, TextIDAutoDetectMailboxes) + "</b>: ",
						"\"" + GetText(languageID, TextIDAutoDetectMailboxes) + "\"",
						"\"" + GetText(languageID, TextIDRejectUnknown) + "\"",
						"<br/><br/>",
						"<b>" + GetText(languageID, TextIDUseCatchAllMailbox) + "</b>: ",
						"<br/><br/>",
						"<b>" + GetText(languageID, TextIDRejectUnknown) + "</b>: ",
						"<br/><br/>",
						"<b>" + GetText(languageID, TextIDPassThrough) + "</b>: ");
					break;
					
				case TextIDExtendedSMTPFilteringHelpDescription:
					// Eleven slots. The fourth entry of the extended SMTP filtering multi-entry
					// text 2 fills both |HONEYPOT| slots, bold the first time. The partner short
					// name fills |WHITELABELPARTNER|, and the attack and greylisting slots get
					// link markup.
					text = string.Format(
						text,
						"<b>" + GetText(languageID, TextIDExtendedSMTPFiltering) + "</b><br/>",
						"<br/><br/>",
						"<b>" + ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, 2)[3] + "</b>: ",
						ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, 2)[3],
						Common.WhitelabelConfiguration.PartnerShortName,
						"<br/><br/>",
						GetText(languageID, TextIDDictionaryAttackGuardHeader) + ": ",
						"<a href=\"http://en.wikipedia.org/wiki/Directory_Harvest_Attack\" target=\"_blank\">Directory Harvest Attack</a>",
						"<br/><br/>",
						"<b>" + GreylistingFilterTextResource.GetText(languageID, TextIDPassThrough) + "</b>: ",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
					break;
					
				case TextIDPageHelp_AutoDetectMailboxes:
					// Each page help line names its option with that option's own label, so it
					// matches the UI caption.
					text = string.Format(text, GetText(languageID, TextIDAutoDetectMailboxes), "<br/><br/>");
					break;
					
				case TextIDPageHelp_UseCatchAll:
					text = string.Format(text, GetText(languageID, TextIDCatchAllMailbox));
					break;
					
				case TextIDPageHelp_RejectEmails:
					text = string.Format(text, GetText(languageID, TextIDRejectEmailsSentToUnknownRecipients));
					break;
					
				case TextIDPageHelp_PassThrough:
					text = string.Format(text, GetText(languageID, TextIDPassThrough));
					break;
			}
			return text;
		}
	}
}
