/*
 * Builds the localized interface and help strings for the extended SMTP filtering settings pages.
 * Base strings sit in TEXT, indexed by the TextID constants 0 to 47, and are looked up per
 * language through TextResource under one section key. GetText then fills each string's numbered
 * placeholders with separators, HTML markup, links, tab names and other already built texts. IDs
 * near int.MaxValue and int.MinValue have no TEXT entry; they are built by reformatting a base
 * string with different arguments or by cutting a slice out of a fully formatted help text.
 * GetMultipleEntryText splits list strings on ';', and GetText calls it and itself to insert tab,
 * level and user type names.
 */
namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering
{
	using System;
	using PellaLor.Common;
	using PellaLor.Common.Resources.Text;
    /// <summary>
    /// Holds no instance state: every result is rebuilt from TEXT, the language lookup and the
    /// fixed format arguments on each call, so repeated calls repeat the same lookups and
    /// formatting.
    /// </summary>
    internal static class ExtendedSMTPFilteringTextResource
    {
        /// <summary>
        /// Built-in strings passed to TextResource alongside each lookup; the position of each
        /// entry is its TextID, so the order of entries and the constants 0 to 47 below must change
        /// together. The |NAME| markers line up with the positional arguments that GetText supplies
        /// for the same ID.
        /// </summary>
        static readonly string[] TEXT = new string[] {	
            "|WHITELABELPARTNERSHORTNAME| Extended SMTP Filtering Service",
            
            // START -> TextIDModuleDescription
            "Manages catch-all mailboxes, intelligent routing and performs extended SMTP filtering",
            // END
            
            // START -> TextIDTabAreas
            "Intelligent Routing|SEP|Dynamic Addressing|SEP|Catch-all mailbox|SEP|Honeypot|HELPSEP|",
            // END
            
            // START -> TextIDHeuristicLevels
            "Off|SEP|Normal|SEP|High",
            // END
            
            // START -> TextIDIntelligentRoutingHeader
            "|HEADER|In case an e-mail is sent to a non-existing e-mail address because of a spelling error (for example |WRONGEMAILADDRESS| instead of the correct |CORRECTEMAILADDRESS|) then this feature can help to redirect the e-mail to the correct e-mail address by " +
            "intelligently trying to determine the correct e-mail address.|BR|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
            // END
            
            // START -> TextIDRestrictToUserTypesHeader
            "|BOLD|User types|/BOLD|Restrict intelligent routing to the following user types",
            // END
            
            // START -> TextIDHeuristicsHeader
            "|BOLD|Heuristics|/BOLD|How thorough should the search for a mailbox be", 
            // END
            
            // START -> TextIDGreylistingHeader
            "|BOLD|Greylisting|/BOLD|Use |GREYLISTING| to minimize unwanted content", 
            // END
            
            // START -> TextIDIntelligentRoutingEnableHeader
            "|BOLD|Enable intelligent routing|/BOLD|Should intelligent routing be used",
            // END
            
            // START -> TextIDRestrictToUserStatesHeader
            "|BOLD|User states|/BOLD|Restrict intelligent routing to the following user states",
            // END
            
            // START -> TextIDUserTypes
            "All mailboxes|SEP|SPAM filter enabled mailboxes|SEP|VIRUS filter enabled mailboxes|SEP|Only mailboxes marked for intelligent routing|SEP|E-mail enabled groups",
            // END
            
            // START -> TextIDUserTypeMessageBox
            "User types|SEP|Use the user type checkboxes below to further restrict the type of mailboxes that should be eligible for intelligent routing.",
            // END
            
            // START -> TextIDRestrictIntelligentRoutingToTheFollowingMailboxes
            "Restrict intelligent routing to the following mailboxes",
            // END
            
            // START -> TextIDCatchAllHeader
            "|HEADER|Vital customer communication could be lost in case the customer writes to a non-existing e-mail address. In these cases it is possible to redirect e-mails to a so-called |CATCHALLMAILBOX| which can be actively checked for such lost e-mails.|" +
            "BR|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
            // END
            
            // START -> TextIDCatchAllEnableHeader
            "|BOLD|Enable |CATCHALLMAILBOX||/BOLD|Should |CATCHALLMAILBOX| be used",
            // END
            
            // START -> TextIDConfigureCatchAllMailboxes
            "|BOLD|Configure |CATCHALLMAILBOX||/BOLD|",
            // END
            
            // START -> TextIDAddNewCatchAllMailbox
            "Add new |CATCHALLMAILBOX|",
            // END
            
            // START -> TextIDDomains
            "Domains to be monitored",
            // END
            
            // START -> TextIDConfigureCatchAllMailbox
            "Configure |CATCHALLMAILBOX|",
            // END
            
            // START -> TextIDEnterDomainMonitoredByThisCatchAllMailbox
            "Enter domain monitored by this |CATCHALLMAILBOX|",
            // END
            
            // START -> TextIDPleaseEnterAValidDomainName
            "Please enter a valid domain name and one that isn't already managed by another |CATCHALLMAILBOX|",
            // END
            
            // START -> TextIDPleaseAddAtLeastOneDomain
            "Please add at least 1 domain",
            // END
            
            // START -> TextIDHoneypotHeader
            "|HEADER|E-mails sent to non-existing mailboxes are very likely either spam or malware. Enabling the |INTELLIGENTROUTING| feature and / or the |CATCHALLMAILBOX| feature helps ensure valid e-mails are routed to relevant mailboxes, but there are often a large " +
            "number of e-mails that clearly contains unwanted content.|BR|Enabling the |HONEYPOT| feature will help fight these unwanted e-mails by intelligently evaluating whether an e-mail has a high likelihood of containing unwanted content. " +
            "In case of an e-mail containing unwanted content, it will automatically be reported to the global |WHITELABELPARTNER| community network and thereby reducing future spam and malware sent to your organization and other users / organizations.",
            // END
            
            // START -> TextIDHoneypotEnableHeader
            "|BOLD|Enable |HONEYPOT||/BOLD|Should |HONEYPOT| be enabled to fight unwanted content",
            // END
            
            // START -> TextIDSuppressNDREnableHeader
            "|BOLD|Suppress |NDR||/BOLD|Suppress sending |NDR| messages for blocked e-mails",
            // END
            
            // START -> TextIDIntelligentRoutingHelp
            "|INTELLIGENTROUTINGHEADER|In order to determine possible e-mail addresses to redirect an e-mail with a mis-spelled address the system uses various heuristics." +
            "|BR||OFF|: This setting tells the system to use a specific algorithm to determine the likeness between known e-mail addresses and the mis-spelled address. It then takes the best match." +
            "|BR||NORMAL|: In addition to the algorithm used with |OFF| setting, this setting tells the system to use a phonetic algorithm to determine likeness of known e-mail addresses and the mis-spelled address." +
            "|BR||HIGH|: In addition to the algorithms used with the |OFF| and |NORMAL| settings, this setting tells the system to use a spelling algorithm." +
            "|BR||BOLD|User states|/BOLD|: Here it is possible to define which types of mailboxes that are eligible for receiving redirected e-mails." +
            "|BR|If |EMAILENABLEDGROUPS| is selected the system only includes groups that fulfil the other " +
            "user states chosen - i.e. if |EMAILENABLEDGROUPS| and |SPAMENABLED| are chosen, only those groups that contain at least 1 SPAM filter enabled mailbox are included as a candidate." +
            "|BR|If |GREYLISTING| is chosen then an inbound e-mail with a mis-spelled e-mail address is first denied and the sending " +
            "server is asked to retry the delivery of the e-mail. Legitimate e-mails are then delivered with a small delay, usually in the matter of minutes, whereas spammers most often " +
            "cannot be bothered to send the e-mail again and thus spam and malware is greatly reduced.",
            // END
            
            // START -> TextIDCatchAllHelp
            "|GREYLISTHEADER|A |CATCHALLMAILBOX| is a normal, existing mailbox that monitors specific / all domains and will accept e-mails without a proper recipient address for these domains. " +
            "On the |CATCHALLMAILBOXES| page you can configure which domains a given |CATCHALLMAILBOX| should monitor." +
            "|BR|A domain is specified as either a full domain name (i.e. |DOMAINNAMEEXAMPLE|) or by using wildcard characters (i.e. |WILDCARD| means all domains)." +
            "|BR|If |GREYLISTING| is chosen then an inbound e-mail with a mis-spelled e-mail address is first denied and the sending " +
            "server is asked to retry the delivery of the e-mail. Legitimate e-mails are then delivered with a small delay, usually in the matter of minutes, whereas spammers most often " +
            "cannot be bothered to send the e-mail again and thus spam and malware is greatly reduced.",
            // END
            
            // START -> TextIDHoneypotHelp
            "|HONEYPOTHEADER|Per default Microsoft Exchange Server will automatically send a |NDR| when receiving e-mails sent to non-existing e-mail addresses. For legitimate e-mails this is a good thing, " +
            "but in the case of spam or malware which most often is sent using forged e-mail addresses - sending a |NDR| back to such e-mail addresses greatly increases the risk of " +
            "damaging the organization's e-mail reputation and being blacklisted on various online antispam services." +
            "|BR|By supressing sending |NDR| messages this risk is eliminated.",
            // END
            
            // START -> TextIDPleaseEnterAValidRegularExpression
            "Please enter a valid regular expression and one that isn't already managed by another |WILDCARDADDRESS|",
            // END
            
            // START -> TextIDEnterARegularExpressionThatConfirmsAnEmailAddress
            "Enter a regular expression that confirms an e-mail address",
            // END
            
            // START -> TextIDWildcardAddressHeader
            "|HEADER|This feature allows for configuration of mailboxes to receive e-mails sent to dynamically generated e-mail addresses.|BR|" +
            "It is for example possible to have e-mails sent to |SUPPORT_PRODUCTA| and |SUPPORT_PRODUCTB| in a specified mailbox without adding these specific e-mail addresses to the mailbox.|BR|" +
            "If |PRODUCTC| is added to the organization's portfolio at a later date then e-mails sent to |SUPPORT_PRODUCTC| will automatically be redirected to the same mailbox as |SUPPORT_PRODUCTA| and |SUPPORT_PRODUCTB|.|BR|" +
            "This particular scenario could be accomplished by assigning the following regular expression |REGULAREXPRESSION| to a |WILDCARDADDRESS|.|BR|" +
            "Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
            // END
            
            // START -> TextIDAddRegexCharacter
            "Add character between |A_Z|",
            // END
            
            // START -> TextIDAddRegexAnyCharacter
            "Add any character",
            // END
            
            // START -> TextIDIntelligentRoutingHoursAgo
            "Intelligent Routing |NUMBER| hours ago",
            // END
            
            // START -> TextIDIntelligentRoutingDaysAgo
            "Intelligent Routing |NUMBER| days ago",
            // END
            
            // START -> TextIDDynamicAddressingHoursAgo
            "Dynamic Addressing |NUMBER| hours ago",
            // END
            
            // START -> TextIDDynamicAddressingDaysAgo
            "Dynamic Addressing |NUMBER| days ago",
            // END
            
            // START -> TextIDCatchAllHoursAgo
            "Catch-all |NUMBER| hours ago",
            // END
            
            // START -> TextIDCatchAllDaysAgo
            "Catch-all |NUMBER| days ago",
            // END
            
            // START -> TextIDHoneypotHoursAgo
            "Honeypot |NUMBER| hours ago",
            // END
            
            // START -> TextIDHoneypotDaysAgo
            "Honeypot |NUMBER| days ago",
            // END
            
            // START -> TextIDOriginalEmailAddress
            "Original e-mail address",
            // END
            
            // START -> TextIDWildcardAddressHelp
            "A |DYNAMIC_ADDRESS| is a virtual e-mail address which contains dynamic parts that are computed when needed. " +
            "An existing mailbox may have one or more |DYNAMIC_ADDRESS| attached to it.|BR|When an e-mail is sent to a non-existing e-mail address, " +
            "|SOLUTION NAME| will try to match the non-existing e-mail address to one of the dynamic addresses by computing the " +
            "dynamic parts to see if it can match the requested e-mail address.|BR|In case of a match, for example when an e-mail sent is to |SUPPORT_PRODUCTA| " +
            "where a mailbox has the |DYNAMIC_ADDRESS| |REGULAREXPRESSION| assigned, then the e-mail is automatically redirected to this mailbox.",
            // END
            
            // START -> TextIDDynamicAddress
            "Dynamic Address",
            // END
            
            // START -> TextIDHowToCreateDynamicAddress
            "You create a new |DYNAMIC ADDRESS| by clicking the |BUTTONTEXT| which will open a dialog where you can configure your |DYNAMIC ADDRESS|.",
            // END
            
            // START -> TextIDHowToEnableOrDisableFeature
            "You enable / disable this feature by clicking this checkbox.",
            // END
            
            // START -> TextIDPageHelp_ExtendedSMTPFilteringServiceDescription
            "The |EXTENDEDSMTPFILTERING| service handles e-mails sent to unknown e-mail addresses." +
            "|BR|Its purpose is to assist not losing e-mails that has been sent to for example misspelled e-mail addresses - and does this by providing the following services:",
            // END
            
            // START -> TextIDPageHelp_ServiceTitle
            "Extended SMTP Filtering",
            // END
        };

        /// <summary>
        /// Positions inside the list returned by GetMultipleEntryText for TextIDTabAreas; they must
        /// follow the order of the tab names in that string, because GetText picks tab names by
        /// these indices.
        /// </summary>
        public const int TABID_INTELLIGENT_ROUTING = 0;
        public const int TABID_WILDCARD_ADDRESS = 1;
        public const int TABID_CATCHALL = 2;
        public const int TABID_HONEYPOT = 3;
        public const int TABID_STATISTICS = 4;
        public const int TABID_HELP = 5;

        /// <summary>
        /// Section key under which every lookup in this class asks TextResource for a text ID; the
        /// numeric IDs are only unique within this section.
        /// </summary>
        const string TEXT_SECTION = "EnterpriseExtendedSMTPFilteringService";

        /// <summary>
        /// HTML anchor for the greylisting term, opening in a new window via target _blank; it is
        /// inserted wherever a text needs a linked greylisting reference.
        /// </summary>
        const string GREYLISTINGText = "<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>";
        /// <summary>
        /// HTML anchor for the non-delivery report term, inserted into the NDR switch question and
        /// the honeypot help; the short switch title uses the plain "NDR" instead.
        /// </summary>
        const string NDRText = "<a href=\"http://en.wikipedia.org/wiki/Non_delivery_report\" target=\"_blank\">Non-Delivery Report</a>";

        #region Language Text IDs
		
		/// <summary>
		/// IDs 0 to 47 index TEXT directly and go through the default branch of GetText; each value
		/// must equal the position of its entry in TEXT.
		/// </summary>
		public const int TextIDModuleFullName = 0;
        public const int TextIDModuleDescription = 1;
        public const int TextIDTabAreas = 2;
        public const int TextIDHeuristicLevels = 3;
        public const int TextIDIntelligentRoutingHeader = 4;
        public const int TextIDRestrictToUserTypesHeader = 5;
        public const int TextIDHeuristicsHeader = 6;
        public const int TextIDGreylistingHeader = 7;
        public const int TextIDIntelligentRoutingEnableHeader = 8;
        public const int TextIDRestrictToUserStatesHeader = 9;
        public const int TextIDUserTypes = 10;
        public const int TextIDUserTypeMessageBox = 11;
        public const int TextIDRestrictIntelligentRoutingToTheFollowingMailboxes = 12;
        public const int TextIDCatchAllHeader = 13;
        public const int TextIDCatchAllEnableHeader = 14;
        public const int TextIDConfigureCatchAllMailboxes = 15;
        public const int TextIDAddNewCatchAllMailbox = 16;
        public const int TextIDDomains = 17;
        public const int TextIDConfigureCatchAllMailbox = 18;
        public const int TextIDEnterDomainMonitoredByThisCatchAllMailbox = 19;
        public const int TextIDPleaseEnterAValidDomainName = 20;
        public const int TextIDPleaseAddAtLeastOneDomain = 21;
        public const int TextIDHoneypotHeader = 22;
        public const int TextIDHoneypotEnableHeader = 23;
        public const int TextIDSuppressNDREnableHeader = 24;
        public const int TextIDIntelligentRoutingHelp = 25;
        public const int TextIDCatchAllHelp = 26;
        public const int TextIDHoneypotHelp = 27;
        public const int TextIDPleaseEnterAValidRegularExpression = 28;
        public const int TextIDEnterARegularExpressionThatConfirmsAnEmailAddress = 29;
        public const int TextIDWildcardAddressHeader = 30;
        public const int TextIDAddRegexCharacter = 31;
        public const int TextIDAddRegexAnyCharacter = 32;
        public const int TextIDIntelligentRoutingHoursAgo = 33;
        public const int TextIDIntelligentRoutingDaysAgo = 34;
        public const int TextIDDynamicAddressingHoursAgo = 35;
        public const int TextIDDynamicAddressingDaysAgo = 36;
        public const int TextIDCatchAllHoursAgo = 37;
        public const int TextIDCatchAllDaysAgo = 38;
        public const int TextIDHoneypotHoursAgo = 39;
        public const int TextIDHoneypotDaysAgo = 40;
        public const int TextIDOriginalEmailAddress = 41;
        public const int TextIDWildcardAddressHelp = 42;
        public const int TextIDDynamicAddress = 43;
        public const int TextIDHowToCreateDynamicAddress = 44;
        public const int TextIDHowToEnableOrDisableFeature = 45;
        public const int TextIDPageHelp_ExtendedSMTPFilteringServiceDescription = 46;
        public const int TextIDPageHelp_ServiceTitle = 47;
        /// <summary>
        /// Derived IDs counting down from int.MaxValue have no TEXT entry, so each needs its own
        /// case in GetText's outer switch; falling into the default branch would index TEXT out of
        /// range and throw IndexOutOfRangeException.
        /// </summary>
        public const int TextIDConfigureWildcardAddress = 2147483647;
        public const int TextIDAddNewWildcardAddressMailbox = 2147483646;
        public const int TextIDWildcardAddressEnableHeader = 2147483645;
        public const int TextIDPageHelp_IntelligentRouting_Header = 2147483644;
        public const int TextIDPageHelp_UnwantedContent_EnableGreylisting = 2147483643;
        public const int TextIDPageHelp_IntelligentRouting_HeuristicsDescription = 2147483642;
        public const int TextIDPageHelp_IntelligentRouting_Heuristics_Off = 2147483641;
        public const int TextIDPageHelp_IntelligentRouting_Heuristics_Normal = 2147483640;
        public const int TextIDPageHelp_IntelligentRouting_Heuristics_High = 2147483639;
        public const int TextIDPageHelp_IntelligentRouting_UserStates_Description = 2147483638;
        public const int TextIDPageHelp_IntelligentRouting_UserStates_EmailEnabledGroups = 2147483637;
        public const int TextIDPageHelp_IntelligentRouting_UserStatesHeader = 2147483636;
        public const int TextIDPageHelp_HeuristicsHeader = 2147483635;
        public const int TextIDPageHelp_WildcardAddress_Header_1 = 2147483634;
        public const int TextIDWildcardAddressFullHelp = 2147483633;
        public const int TextIDPageHelp_CatchAll_Header = 2147483632;
        public const int TextIDPageHelp_WildcardAddress_Header_2 = 2147483631;
        public const int TextIDPageHelp_WildcardAddress_Header_3 = 2147483630;
        public const int TextIDPageHelp_WildcardAddress_Header_4 = 2147483629;
        public const int TextIDPageHelp_CatchAll_AddNew = 2147483628;
        /// <summary>
        /// Derived IDs counting up from int.MinValue each return the question part of a two-part
        /// "title|question" heading, while the matching base ID returns the title part.
        /// </summary>
        public const int TextIDIntelligentRoutingShouldBeUsed = -2147483648;
        public const int TextIDIntelligentRoutingHowThoroughShouldTheSearchForAMailboxBe = -2147483647;
        public const int TextIDGreylistingUseGreylistingToMinimizeUnwantedContent = -2147483646;
        public const int TextIDRestrictIntelligentRoutingToTheFollowingUserStates = -2147483645;
        public const int TextIDShouldHoneypotBeEnabledToFightUnwantedContent = -2147483644;
        public const int TextIDSuppressSendingNDRMessagesForBlockedEmails = -2147483643;
        public const int TextIDShouldDynamicAddressingBeUsed = -2147483642;
        public const int TextIDShouldCatchAllBeUsed = -2147483641;
        #endregion

        /// <summary>
        /// Returns the finished text for a base or derived ID in the given language. Derived IDs
        /// are handled in the outer switch; everything else is looked up and, for IDs that need it,
        /// formatted in the nested switch. Nested calls for tab, level or user type names stay
        /// finite because the list IDs themselves never call back into other texts.
        /// </summary>
        public static string GetText(int languageID, int textID)
        {
        	string text;
        	int posStart, posEnd;
			
			// Cases that cut slices out of formatted help texts depend on the exact markup
			// arguments passed in the nested switch below; changing one of those arguments moves
			// the slice boundaries.
			switch (textID)
			{
				// The enable heading has a bold title and a question; formatting with {0} empty
				// and {1} as "|" yields "title|question", and the text after the first '|' is
				// kept. If the translation has no '|' after formatting, IndexOf gives -1, posStart
				// becomes 0 and the whole text is returned.
				case TextIDIntelligentRoutingShouldBeUsed:
					
					/* START -> TextIDIntelligentRoutingShouldBeUsed */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDIntelligentRoutingEnableHeader, TEXT[TextIDIntelligentRoutingEnableHeader]); // GETTING THE CORRECT TEXT
					// For example, "{0}Enable intelligent routing{1}Should intelligent routing be
					// used" becomes "Enable intelligent routing|Should intelligent routing be
					// used".
					text = String.Format(text, string.Empty, "|");
					// The + 1 skips the separator itself; in the example above, '|' sits at index
					// 26, so the substring starts at 27 and yields "Should intelligent routing be
					// used".
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDIntelligentRoutingHowThoroughShouldTheSearchForAMailboxBe:
					
					/* START -> TextIDIntelligentRoutingHowThoroughShouldTheSearchForAMailboxBe */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDHeuristicsHeader, TEXT[TextIDHeuristicsHeader]); // GETTING THE CORRECT TEXT
					text = String.Format(text, string.Empty, "|");
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDGreylistingUseGreylistingToMinimizeUnwantedContent:
					
					/* START -> TextIDGreylistingUseGreylistingToMinimizeUnwantedContent */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDGreylistingHeader, TEXT[TextIDGreylistingHeader]); // GETTING THE CORRECT TEXT
					// The third argument puts the greylisting link into the question part, so the
					// returned question carries a clickable term, while the title form of this ID
					// passes an empty string there.
					text = String.Format(text, string.Empty, "|", GREYLISTINGText);
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDRestrictIntelligentRoutingToTheFollowingUserStates:
					
					/* START -> TextIDRestrictIntelligentRoutingToTheFollowingUserStates */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDRestrictToUserStatesHeader, TEXT[TextIDRestrictToUserStatesHeader]); // GETTING THE CORRECT TEXT
					text = String.Format(text, string.Empty, "|");
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDShouldHoneypotBeEnabledToFightUnwantedContent:
					
					/* START -> TextIDShouldHoneypotBeEnabledToFightUnwantedContent */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDHoneypotEnableHeader, TEXT[TextIDHoneypotEnableHeader]); // GETTING THE CORRECT TEXT
					// {1} is blanked and {3} receives the Honeypot tab name, so only the question
					// part that follows the '|' separator names the feature; the title part before
					// it is discarded.
					text = String.Format(text, string.Empty, string.Empty, "|", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_HONEYPOT]);
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDSuppressSendingNDRMessagesForBlockedEmails:
					
					/* START -> TextIDSuppressSendingNDRMessagesForBlockedEmails */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDSuppressNDREnableHeader, TEXT[TextIDSuppressNDREnableHeader]); // GETTING THE CORRECT TEXT
					text = String.Format(text, string.Empty, string.Empty, "|", NDRText);
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDShouldDynamicAddressingBeUsed:
					
					/* START -> TextIDShouldDynamicAddressingBeUsed */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDCatchAllEnableHeader, TEXT[TextIDCatchAllEnableHeader]); // GETTING THE CORRECT TEXT
					// Reuses the catch-all enable heading but substitutes the Dynamic Addressing
					// tab name at {3}, so the question part names that feature instead of the
					// catch-all one.
					text = String.Format(text, string.Empty, string.Empty, "|", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS]);
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDShouldCatchAllBeUsed:
					
					/* START -> TextIDShouldCatchAllBeUsed */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDCatchAllEnableHeader, TEXT[TextIDCatchAllEnableHeader]); // GETTING THE CORRECT TEXT
					// Same template as the previous case, with the Catch-all mailbox tab name
					// inserted into the question part.
					text = String.Format(text, string.Empty, string.Empty, "|", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL]);
					posStart = text.IndexOf("|", StringComparison.InvariantCulture) + 1;
					text = text.Substring(posStart);
					break;
					/* END */
				
				case TextIDPageHelp_CatchAll_AddNew:
					
					/* START -> TextIDPageHelp_CatchAll_AddNew */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDHowToCreateDynamicAddress, TEXT[TextIDHowToCreateDynamicAddress]); // GETTING THE CORRECT TEXT
					// Reuses the "how to create" template with catch-all names: {0} and {2} get
					// the italic, quoted Catch-all tab name and {1} the quoted label of the
					// add-new button, built by a nested GetText call.
					text = String.Format(text, "\"<i>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "</i>\"", "\"" + GetText(languageID, TextIDAddNewCatchAllMailbox) + "\"", "\"<i>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "</i>\"");
					break;
					/* END */
				
				case TextIDPageHelp_WildcardAddress_Header_4:
					
					/* START -> TextIDPageHelp_WildcardAddress_Header_4 */ 
					text = GetText(languageID, TextIDWildcardAddressHeader); // GETTING THE CORRECT TEXT			
					// Header_4 is the text between the third and fourth double break; 10 is the
					// length of "<br/><br/>", so each step moves past one break. In the formatted
					// header these breaks come from arguments {1}, {4}, {9} and {12}, so the slice
					// is the regex example sentence.
					posStart = text.IndexOf("<br/><br/>", StringComparison.InvariantCulture) + 10;
					posStart = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture) + 10;
					posStart = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture) + 10;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */		
					
				case TextIDPageHelp_WildcardAddress_Header_3:
					
					/* START -> TextIDPageHelp_WildcardAddress_Header_3 */ 
					text = GetText(languageID, TextIDWildcardAddressHeader); // GETTING THE CORRECT TEXT			
					// Text between the second and third double break, that is between format
					// arguments {4} and {9} of the wildcard header: the sentence about a later
					// product.
					posStart = text.IndexOf("<br/><br/>", StringComparison.InvariantCulture) + 10;
					posStart = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture) + 10;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */		
				
				case TextIDPageHelp_WildcardAddress_Header_2:
					
					/* START -> TextIDPageHelp_WildcardAddress_Header_2 */ 
					text = GetText(languageID, TextIDWildcardAddressHeader); // GETTING THE CORRECT TEXT			
					// Text between the first and second double break, arguments {1} and {4} of the
					// wildcard header: the product A and B example.
					posStart = text.IndexOf("<br/><br/>", StringComparison.InvariantCulture) + 10;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */	
				
				case TextIDPageHelp_WildcardAddress_Header_1:
					
					/* START -> TextIDPageHelp_WildcardAddress_Header_1 */ 
					text = GetText(languageID, TextIDWildcardAddressHeader); // GETTING THE CORRECT TEXT			
					// Starts after the single "<br/>" that closes the bold title in argument {0}
					// (5 characters) and stops at the first double break, giving the opening
					// sentence without its title.
					posStart = text.IndexOf("<br/>", StringComparison.InvariantCulture) + 5;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCulture);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */	
				
				case TextIDPageHelp_CatchAll_Header:
					
					/* START -> TextIDPageHelp_CatchAll_Header */ 
					text = GetText(languageID, TextIDCatchAllHeader); // GETTING THE CORRECT TEXT
					// Everything before the last double break is the title and description; the
					// greylisting sentence after it is dropped. With no double break the full
					// header is returned unchanged.
					posStart = text.LastIndexOf("<br/><br/>", StringComparison.InvariantCulture);
					if (posStart == -1) 
					{
						break;
					}
					text = text.Substring(0, posStart);
					break;
					/* END */
							
				case TextIDWildcardAddressFullHelp:
					
					/* START -> TextIDWildcardAddressFullHelp */ 
					text = GetText(languageID, TextIDWildcardAddressHeader) + "<br/><br/>" + GetText(languageID, TextIDWildcardAddressHelp); // GETTING THE CORRECT TEXT
					break;
					/* END */
					
				case TextIDPageHelp_HeuristicsHeader:
					
					/* START -> TextIDPageHelp_HeuristicsHeader */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDHeuristicsHeader, TEXT[TextIDHeuristicsHeader]); // GETTING THE CORRECT TEXT
					// Formatting with bold tags lets the title be found between "<b>" and "</b>";
					// + 3 skips the opening tag, so for "<b>Heuristics</b>How thorough…" the slice
					// is "Heuristics".
					text = String.Format(text, "<b>", "</b>");
					posStart = text.IndexOf("<b>", StringComparison.InvariantCultureIgnoreCase) + 3;
					posEnd = text.IndexOf("</b>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */

				case TextIDPageHelp_IntelligentRouting_UserStatesHeader:
					
					/* START -> TextIDPageHelp_IntelligentRouting_UserStatesHeader */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDRestrictToUserStatesHeader, TEXT[TextIDRestrictToUserStatesHeader]); // GETTING THE CORRECT TEXT
					// Same bold-tag technique as the heuristics title, returning only the user
					// states title.
					text = String.Format(text, "<b>", "</b>");
					posStart = text.IndexOf("<b>", StringComparison.InvariantCultureIgnoreCase) + 3;
					posEnd = text.IndexOf("</b>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */	
					
				case TextIDPageHelp_IntelligentRouting_UserStates_EmailEnabledGroups:
					
					/* START -> TextIDPageHelp_IntelligentRouting_UserStates_EmailEnabledGroups */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// The email-enabled-groups paragraph follows the user states description; the
					// search text is that description, built by another GetText call, so both must
					// come from the same formatted help text.
					string findString = GetText(languageID, TextIDPageHelp_IntelligentRouting_UserStates_Description); // GETTING THE CORRECT TEXT
					// Start is past the description plus the 10-character double break (argument
					// {13} of the help) and the end is the next double break (argument {17}),
					// leaving the email-enabled-groups paragraph.
					posStart = text.IndexOf(findString, StringComparison.InvariantCultureIgnoreCase) + findString.Length + 10;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */					
				
				case TextIDPageHelp_IntelligentRouting_UserStates_Description:
					
					/* START -> TextIDPageHelp_IntelligentRouting_UserStates_Description */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// Starts after "</ul><br/>", which is argument {10} of the routing help (10
					// characters), and ends at the next double break, argument {13}: the user
					// states description including its bold title.
					posStart = text.IndexOf("</ul><br/>", StringComparison.InvariantCultureIgnoreCase) + 10;
					posEnd = text.IndexOf("<br/><br/>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */

				case TextIDPageHelp_IntelligentRouting_Heuristics_High:
					
					/* START -> TextIDPageHelp_IntelligentRouting_Heuristics_High */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// Skips three "<li>" openers (4 characters each) to reach the third list item,
					// argument {7}, then stops at its "</li>"; the result still begins with the
					// bold level name.
					posStart = text.IndexOf("<li>", StringComparison.InvariantCultureIgnoreCase) + 4;
					posStart = text.IndexOf("<li>", posStart, StringComparison.InvariantCultureIgnoreCase) + 4;
					posStart = text.IndexOf("<li>", posStart, StringComparison.InvariantCultureIgnoreCase) + 4;
					posEnd = text.IndexOf("</li>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */	
					
				case TextIDPageHelp_IntelligentRouting_Heuristics_Normal:
					
					/* START -> TextIDPageHelp_IntelligentRouting_Heuristics_Normal */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// Second list item, argument {4} of the routing help, from after its "<li>" to
					// its "</li>".
					posStart = text.IndexOf("<li>", StringComparison.InvariantCultureIgnoreCase) + 4;
					posStart = text.IndexOf("<li>", posStart, StringComparison.InvariantCultureIgnoreCase) + 4;
					posEnd = text.IndexOf("</li>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */		
					
				case TextIDPageHelp_IntelligentRouting_Heuristics_Off:
					
					/* START -> TextIDPageHelp_IntelligentRouting_Heuristics_Off */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// First list item, argument {2}, describing the Off level.
					posStart = text.IndexOf("<li>", StringComparison.InvariantCultureIgnoreCase) + 4;
					posEnd = text.IndexOf("</li>", posStart, StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(posStart, posEnd - posStart);
					break;
					/* END */	
					
				case TextIDPageHelp_IntelligentRouting_HeuristicsDescription: 
					
					/* START -> TextIDPageHelp_IntelligentRouting_HeuristicsDescription */ 
					text = GetText(languageID, TextIDIntelligentRoutingHelp); // GETTING THE CORRECT TEXT
					// Drops the leading header plus double break, which is exactly argument {0} of
					// the routing help, so the header must format identically in both calls; the
					// rest is cut at "<br/><ul>", argument {1}, leaving the heuristics
					// introduction.
					text = text.Substring((GetText(languageID, TextIDIntelligentRoutingHeader) + "<br/><br/>").Length); // CLEANING OFF THE FIRST PART OF THE TEXT
					posEnd = text.IndexOf("<br/><ul>", StringComparison.InvariantCultureIgnoreCase);
					text = text.Substring(0, posEnd);
					break;
					/* END */	
					
				case TextIDPageHelp_UnwantedContent_EnableGreylisting:
					
					/* START -> TextIDPageHelp_UnwantedContent_EnableGreylisting */ 
					text = GetText(languageID, TextIDIntelligentRoutingHeader); // GETTING THE CORRECT TEXT
					// Keeps only what follows the last double break in the routing header,
					// argument {3}: the greylisting sentence. + 10 skips the break; with none
					// found the whole header is returned.
					posStart = text.LastIndexOf("<br/><br/>", StringComparison.InvariantCulture);
					if (posStart == -1) 
					{
						break;
					}
					text = text.Substring(posStart + 10);
					break;
					/* END */

				case TextIDPageHelp_IntelligentRouting_Header:
					
					/* START -> TextIDPageHelp_IntelligentRouting_Header */ 
					text = GetText(languageID, TextIDIntelligentRoutingHeader); // GETTING THE CORRECT TEXT
					// Counterpart of the previous case: keeps the title and description before the
					// last double break.
					posStart = text.LastIndexOf("<br/><br/>", StringComparison.InvariantCulture);
					if (posStart == -1) 
					{
						break;
					}
					text = text.Substring(0, posStart);
					break;
					/* END */
					
				case TextIDWildcardAddressEnableHeader:
					
					/* START -> TextIDWildcardAddressEnableHeader */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDCatchAllEnableHeader, TEXT[TextIDCatchAllEnableHeader]); // GETTING THE CORRECT TEXT
					// Catch-all enable template with the Dynamic Addressing tab name at {1}; the
					// text before the '|' at {2} is the title. Substring throws
					// ArgumentOutOfRangeException if the formatted translation contains no '|',
					// since posEnd is then -1.
					text = String.Format(text, string.Empty, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS], "|", string.Empty);
					posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
					text = text.Substring(0, posEnd);
					break;
					/* END */	

				case TextIDAddNewWildcardAddressMailbox:
					
					/* START -> TextIDAddNewWildcardAddressMailbox */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDAddNewCatchAllMailbox, TEXT[TextIDAddNewCatchAllMailbox]); // GETTING THE CORRECT TEXT
					// The add-new catch-all template has one placeholder, filled here with the
					// Dynamic Addressing tab name instead of the catch-all one.
					text = String.Format(text, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS]);
					break;
					/* END */
					
				case TextIDConfigureWildcardAddress:
					
					/* START -> TextIDConfigureWildcardAddress */ 
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, TextIDConfigureCatchAllMailboxes, TEXT[TextIDConfigureCatchAllMailboxes]); // GETTING THE CORRECT TEXT
					// The configure heading wraps the Dynamic Addressing tab name in bold tags
					// passed as {0} and {2}.
					text = String.Format(text, "<b>", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS], "</b>");
					break;
					/* END */
				
				default:
					// Base IDs only: textID must lie in 0 to 47 for TEXT[textID] to exist, and the
					// built-in string is passed along with the section and ID.
					text = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
					
					switch (textID)
					{
						case TextIDModuleFullName:
							// The module name takes the partner short name from
							// WhitelabelConfiguration as its only argument.
							text = String.Format(text, PellaLor.Common.WhitelabelConfiguration.PartnerShortName);
							break;
						
						case TextIDTabAreas:
							// Four separators turn the tab names into a ';' list for
							// GetMultipleEntryText; the fourth separator is followed by a phrase
							// CommonPhrases returns for ID 31.
							text = String.Format(text, ";", ";", ";", ";" + CommonPhrases.GetText(languageID, TextIDAddRegexCharacter));
							break;
						
						case TextIDHeuristicLevels:
							// Two separators give three level names; the routing help reads
							// indices 0, 1 and 2.
							text = String.Format(text, ";", ";");
							break;

						case TextIDIntelligentRoutingHeader:
							// {0} is the bold tab title plus a line break, {1} and {2} are quoted
							// misspelled and correct example addresses, {3} is the double break
							// that the derived header cases split on, and {4} is the greylisting
							// link.
							text = String.Format(text, "<b>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_INTELLIGENT_ROUTING] + "</b><br/>", "\"suport@domain.com\"", "\"support@domain.com\"", "<br/><br/>", GREYLISTINGText);
							break;
						
						case TextIDCatchAllHeader:
							// {0} is the bold title, {1} the quoted tab name, {2} the double break
							// that TextIDPageHelp_CatchAll_Header splits on, and {3} the
							// greylisting link.
							text = String.Format(text, "<b>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "</b><br/>", "\"" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "\"", "<br/><br/>", GREYLISTINGText);
							break;
						
						case TextIDCatchAllEnableHeader:
							// Bold tags are blanked, the tab name goes into {1} and '|' into {2};
							// cutting before the first '|' returns the title, for example "Enable
							// Catch-all mailbox".
							text = String.Format(text, string.Empty, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL], "|", string.Empty);
							posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
							text = text.Substring(0, posEnd);
							break;
						
						case TextIDConfigureCatchAllMailboxes:
							// Bold tags around the Catch-all tab name, the same shape as the
							// dynamic addressing configure heading.
							text = String.Format(text, "<b>", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL], "</b>");
							break;
						
						case TextIDAddNewCatchAllMailbox:
						case TextIDConfigureCatchAllMailbox:
						case TextIDEnterDomainMonitoredByThisCatchAllMailbox:
						case TextIDPleaseEnterAValidDomainName:
							// Each of these texts has a single placeholder, filled with the
							// Catch-all mailbox tab name.
							text = String.Format(text, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL]);
							break;
						
						case TextIDRestrictToUserTypesHeader:
						case TextIDHeuristicsHeader:
						case TextIDIntelligentRoutingEnableHeader:
						case TextIDRestrictToUserStatesHeader:
							// Title form of the two-part headings: formatted to "title|question"
							// and cut before the first '|'. The derived int.MinValue IDs keep the
							// part after it instead.
							text = String.Format(text, string.Empty, "|");
							posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
							text = text.Substring(0, posEnd);						
							break;
						
						case TextIDGreylistingHeader:
							// Three arguments because the greylisting heading has a third
							// placeholder for the link, blanked here since only the title is kept.
							text = String.Format(text, string.Empty, "|", string.Empty);
							posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
							text = text.Substring(0, posEnd);						
							break;

						case TextIDUserTypes:
							// Four separators give five user type entries; the routing help reads
							// indices 1 and 4.
							text = String.Format(text, ";", ";", ";", ";");
							break;
						
						case TextIDUserTypeMessageBox:
							// One separator splits the message box text into two entries.
							text = String.Format(text, ";");
							break;

						case TextIDHoneypotHeader:
							// {0} bold Honeypot title, {1} and {2} quoted routing and catch-all
							// tab names, {3} double break, {4} the Honeypot name in the body text
							// and {5} the partner short name.
							text = String.Format(text, "<b>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_HONEYPOT] + "</b><br/>", "\"" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_INTELLIGENT_ROUTING] + "\"", "\"" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "\"", "<br/><br/>", GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_HONEYPOT], PellaLor.Common.WhitelabelConfiguration.PartnerShortName);
							break;

						case TextIDHoneypotEnableHeader:
							// Title part of the honeypot heading, with the tab name at {1} and the
							// text cut before the '|' at {2}.
							text = String.Format(text, string.Empty, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_HONEYPOT], "|", string.Empty);
							posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
							text = text.Substring(0, posEnd);
							break;

						case TextIDSuppressNDREnableHeader:
							// The title uses the plain "NDR" at {1}; the question form of this
							// heading gets the link instead.
							text = String.Format(text, string.Empty, "NDR", "|", string.Empty);
							posEnd = text.IndexOf("|", StringComparison.InvariantCulture);
							text = text.Substring(0, posEnd);
							break;

						case TextIDIntelligentRoutingHelp:
							// Each argument carries the markup the derived help cases search for:
							// {0} header plus double break, {1} "<br/><ul>", {2}, {4} and {7} open
							// the Off, Normal and High items, {10} closes the list with
							// "</ul><br/>", {13} and {17} are double breaks, and {18} the
							// greylisting link. Level names come from TextIDHeuristicLevels, user
							// type names 4 and 1 from TextIDUserTypes.
							text = String.Format(text, GetText(languageID, TextIDIntelligentRoutingHeader) + "<br/><br/>", "<br/><ul>", "<li><b>" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[0] + "</b>", "</li>",
								"<li><b>" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[1] + "</b>", "<i>&quot;" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[0] + "&quot;</i>", "</li>",
								"<li><b>" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[2] + "</b>", "<i>&quot;" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[0] + "&quot;</i>",
								"<i>&quot;" + GetMultipleEntryText(languageID, TextIDHeuristicLevels)[1] + "&quot;</i>", "</li></ul><br/>", "<b>", "</b>", "<br/><br/>", "<i>&quot;" + GetMultipleEntryText(languageID,
								TextIDUserTypes)[4] + "&quot;</i>", "<i>&quot;" + GetMultipleEntryText(languageID, TextIDUserTypes)[4] + "&quot;</i>", "<i>&quot;" + GetMultipleEntryText(languageID,
								TextIDUserTypes)[1] + "&quot;</i>", "<br/><br/>", GREYLISTINGText);
							break;
						
						case TextIDCatchAllHelp:
							// {0} is the catch-all header plus a double break, {1} to {3} the
							// quoted tab name, {4} and {7} double breaks, {5} and {6} the quoted
							// domain and wildcard examples, {8} the greylisting link.
							text = String.Format(text, GetText(languageID, TextIDCatchAllHeader) + "<br/><br/>", "<i>&quot;" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "&quot;</i>", "<i>&quot;" + GetMultipleEntryText(languageID,
								TextIDTabAreas)[TABID_CATCHALL] + "&quot;</i>", "<i>&quot;" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_CATCHALL] + "&quot;</i>", "<br/><br/>", "&quot;mydomain.com&quot;", "&quot;*&quot;", "<br/><br/>", GREYLISTINGText);
							break;
							
						case TextIDHoneypotHelp:
							// The honeypot header leads the help; the NDR link fills {1}, {2} and
							// {4}, with a double break at {3}.
							text = String.Format(text, GetText(languageID, TextIDHoneypotHeader) + "<br/><br/>", NDRText, NDRText, "<br/><br/>", NDRText);
							break;
						
						case TextIDWildcardAddressHeader:
							// Fourteen arguments; double breaks sit at {1}, {4}, {9} and {12}, and
							// the TextIDPageHelp_WildcardAddress_Header cases slice the paragraphs
							// between them, so moving a break changes what those cases return.
							text = String.Format(text, "<b>" + GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS] + "</b><br/>", "<br/><br/>", "\"product_A_support@domain.com\"", "\"product_B_support@domain.com\"", "<br/><br/>", "\"Product B\"", "\"product_B_support@domain.com\"",
								"\"product_A_support@domain.com\"", "\"product_B_support@domain.com\"", "<br/><br/>", "\"product_[a-z]_support@domain.com\"", GetMultipleEntryText(languageID,
								TextIDTabAreas)[TABID_WILDCARD_ADDRESS], "<br/><br/>", GREYLISTINGText);
							break;

						case TextIDWildcardAddressHelp:
							// The italic, quoted term from TextIDDynamicAddress fills {0}, {1} and
							// {6}; {3} is the product name from WhitelabelConfiguration, and {5}
							// and {7} give a matching address and its pattern.
							text = String.Format(text, "\"<i>" + GetText(languageID, TextIDDynamicAddress) + "</i>\"", "\"<i>" + GetText(languageID, TextIDDynamicAddress) + "</i>\"", "<br/><br/>", PellaLor.Common.WhitelabelConfiguration.ProductName, "<br/><br/>", "\"product_A_support@domain.com\"", "\"<i>" + GetText(languageID, TextIDDynamicAddress) + "</i>\"",
								"\"product_[a-z]_support@domain.com\"");
							break;
						
						case TextIDHowToCreateDynamicAddress:
							// {1} is the quoted add-new label built from the derived ID
							// TextIDAddNewWildcardAddressMailbox, which in turn uses the Dynamic
							// Addressing tab name.
							text = String.Format(text, "\"<i>" + GetText(languageID, TextIDDynamicAddress) + "</i>\"", "\"" + GetText(languageID, TextIDAddNewWildcardAddressMailbox) + "\"", "\"<i>" + GetText(languageID, TextIDDynamicAddress) + "</i>\"");
							break;
						
						case TextIDPageHelp_ExtendedSMTPFilteringServiceDescription:
							// The full module name, already carrying the partner short name, is
							// inserted at {0}.
							text = String.Format(text, GetText(languageID, TextIDModuleFullName), "<br/><br/>");
							break;
						
						case TextIDPleaseEnterAValidRegularExpression:
							// The regex error names the Dynamic Addressing tab in its single
							// placeholder.
							text = String.Format(text, GetMultipleEntryText(languageID, TextIDTabAreas)[TABID_WILDCARD_ADDRESS]);
							break;
					}
					break;
			}
			// Texts whose ID has no nested case return the looked-up string unformatted; slice
			// cases that find no separator return the text they looked up.
			return text;
        }
        
        /// <summary>
        /// Returns a text split into entries. The four list IDs are first built by GetText, which
        /// inserts the ';' separators, and then split; other IDs are split by TextResource on ';'.
        /// Empty entries are kept, so indices stay aligned with separator positions.
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, int textID)
        {
			// These IDs must be formatted before splitting because their separators exist only
			// after GetText inserts them; split any earlier and they would come back as a single
			// entry.
			if (textID == TextIDTabAreas || textID == TextIDHeuristicLevels || textID == TextIDUserTypes || textID == TextIDUserTypeMessageBox)
			{
				string text = GetText(languageID, textID); // GETTING THE CORRECT TEXT
				return text.Split(';');
			}
			// Other IDs are split on ';' by TextResource, without the formatting done in GetText.
			return GetMultipleEntryText(languageID, textID, new[] { ';' });
		}
		
		/// <summary>
		/// Splits on any of the given characters; textID must lie in 0 to 47, because TEXT[textID]
		/// is read before TextResource is called and throws IndexOutOfRangeException for derived
		/// IDs.
		/// </summary>
		internal static string[] GetMultipleEntryText(int languageID, int textID, char[] splitter)
		{
			return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], splitter);
		}
    }
}
