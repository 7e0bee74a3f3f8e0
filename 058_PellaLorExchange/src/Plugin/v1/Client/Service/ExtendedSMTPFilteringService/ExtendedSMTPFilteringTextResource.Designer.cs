namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	using System;
	using PellaLor.Common.Resources.Text;

	internal static class ExtendedSMTPFilteringTextResource
	{
		#region TEXT_SECTION
		private const string TEXT_SECTION = "ExchangeExtendedSMTPFilteringService";
		#endregion


		#region 000-099 methods and misc
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;

		/// <summary>The title and description of the plug-in service, as its information provider asks for them.</summary>
		internal enum IDsPluginService { Title = TextIDModuleFullName, Descriptor = TextIDModuleDescription }
		#endregion

		#region 130-139 Enterprise admin - Network interface text
		public const int TextIDTabAreas = 2;
		#endregion

		#region 140-169 Enterprise - Extended SMTP filtering
		internal const int TextIDHeuristicLevels = 3;
		internal const int TextIDIntelligentRoutingHeader = 4;
		internal const int TextIDRestrictToUserTypesHeader = 5;
		internal const int TextIDHeuristicsHeader = 6;
		internal const int TextIDGreylistingHeader = 7;
		internal const int TextIDIntelligentRoutingEnableHeader = 8;
		internal const int TextIDRestrictToUserStatesHeader = 9;
		internal const int TextIDUserTypes = 10;
		internal const int TextIDUserTypeMessageBox = 11;
		internal const int TextIDRestrictIntelligentRoutingToTheFollowingMailboxes = 12;
		internal const int TextIDCatchAllHeader = 13;
		internal const int TextIDCatchAllEnableHeader = 14;
		internal const int TextIDConfigureCatchAllMailboxes = 15;
		internal const int TextIDAddNewCatchAllMailbox = 16;
		internal const int TextIDDomains = 17;
		internal const int TextIDConfigureCatchAllMailbox = 18;
		internal const int TextIDEnterDomainMonitoredByThisCatchAllMailbox = 19;
		internal const int TextIDPleaseEnterAValidDomainName = 20;
		internal const int TextIDPleaseAddAtLeastOneDomain = 21;
		internal const int TextIDHoneypotHeader = 22;
		internal const int TextIDHoneypotEnableHeader = 23;
		internal const int TextIDSuppressNDREnableHeader = 24;
		internal const int TextIDIntelligentRoutingHelp = 25;
		internal const int TextIDCatchAllHelp = 26;
		internal const int TextIDHoneypotHelp = 27;
		internal const int TextIDPleaseEnterAValidRegularExpression = 28;
		internal const int TextIDEnterARegularExpressionThatConfirmsAnEmailAddress = 29;
		internal const int TextIDWildcardAddressHeader = 30;
		internal const int TextIDAddRegexCharacter = 31;
		internal const int TextIDAddRegexAnyCharacter = 32;
		internal const int TextIDIntelligentRoutingHoursAgo = 33;
		internal const int TextIDIntelligentRoutingDaysAgo = 34;
		internal const int TextIDDynamicAddressingHoursAgo = 35;
		internal const int TextIDDynamicAddressingDaysAgo = 36;
		internal const int TextIDCatchAllHoursAgo = 37;
		internal const int TextIDCatchAllDaysAgo = 38;
		internal const int TextIDHoneypotHoursAgo = 39;
		internal const int TextIDHoneypotDaysAgo = 40;
		internal const int TextIDOriginalEmailAddress = 41;

		internal const int TextIDConfigureWildcardAddress = Int32.MaxValue;
		internal const int TextIDAddNewWildcardAddressMailbox = Int32.MaxValue - 1;
		internal const int TextIDWildcardAddressEnableHeader = Int32.MaxValue - 2;

		// the names the service's WebForms administration (its wildcard address dialog and statistics grid) gives
		// the texts above
		internal const int ESpamAdminMailboxConfigTitel = TextIDConfigureWildcardAddress;
		internal const int ESpamAdminMultipleMailboxConfigTitel = TextIDTabAreas;
		internal const int ESpamAdminInvalidWildcardAddress = TextIDPleaseEnterAValidRegularExpression;
		internal const int EAdminChooseUserWildcardAddressText = TextIDEnterARegularExpressionThatConfirmsAnEmailAddress;
		internal const int EAdminChooseUserRegexAddRegexChar = TextIDAddRegexCharacter;
		internal const int EAdminChooseUserRegexAddAnyRegexChar = TextIDAddRegexAnyCharacter;
		internal static class TextID
		{
			internal const int StatisticsMailboxCountText = TextIDTabAreas;
			internal const int OriginalRecipientAddress = TextIDOriginalEmailAddress;
		}
		#endregion


		private static readonly string[] TEXT = new string[]
		{
			// 000-099 methods and misc
			#region 000 [.DESCRIPTION.] Extended SMTP Filtering Service module name
			"|WHITELABELPARTNERSHORTNAME| Extended SMTP Filtering Service",
			#endregion
			#region 001 [.DESCRIPTION.] Extended SMTP Filtering Service module description
			"Manages catch-all mailboxes, intelligent routing and performs extended SMTP filtering",
			#endregion

			// 130-139 Enterprise admin Ė Network interface text
			#region 002 [.DESCRIPTION.] Tab titles for extended SMTP tabs
			"Intelligent Routing|SEP|Dynamic Addressing|SEP|Catch-all mailbox|SEP|Honeypot|HELPSEP|",
			#endregion

			// 140-169 Enterprise Ė Extended SMTP filtering
			#region 003 [.DESCRIPTION.] Heuristic levels
			"Off|SEP|Normal|SEP|High",
			#endregion
			#region 004 [.DESCRIPTION.] Intelligent routing header
			"|HEADER|In case an e-mail is sent to a non-existing e-mail address because of a spelling error (for example |WRONGEMAILADDRESS| instead of the correct |CORRECTEMAILADDRESS|) then this feature can help to redirect the e-mail to the correct e-mail address by intelligently trying to determine the correct e-mail address.|BR|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
			#endregion
			#region 005 [.DESCRIPTION.] Restrict to user types header
			"|BOLD|User types|/BOLD|Restrict intelligent routing to the following user types",
			#endregion
			#region 006 [.DESCRIPTION.] Heuristics header
			"|BOLD|Heuristics|/BOLD|How thorough should the search for a mailbox be",
			#endregion
			#region 007 [.DESCRIPTION.] Greylisting header
			"|BOLD|Greylisting|/BOLD|Use |GREYLISTING| to minimize unwanted content",
			#endregion
			#region 008 [.DESCRIPTION.] Intelligent routing enable header
			"|BOLD|Enable intelligent routing|/BOLD|Should intelligent routing be used",
			#endregion
			#region 009 [.DESCRIPTION.] User states header
			"|BOLD|User states|/BOLD|Restrict intelligent routing to the following user states",
			#endregion
			#region 010 [.DESCRIPTION.] User types
			"All mailboxes|SEP|SPAM filter enabled mailboxes|SEP|VIRUS filter enabled mailboxes|SEP|Only mailboxes marked for intelligent routing|SEP|E-mail enabled groups",
			#endregion
			#region 011 [.DESCRIPTION.] User type messagebox
			"User types|SEP|Use the user type checkboxes below to further restrict the type of mailboxes that should be eligible for intelligent routing.",
			#endregion
			#region 012 [.DESCRIPTION.] Restrict intelligent routing to the following mailboxes
			"Restrict intelligent routing to the following mailboxes",
			#endregion
			#region 013 [.DESCRIPTION.] Catch-all mailbox header
			"|HEADER|Vital customer communication could be lost in case the customer writes to a non-existing e-mail address. In these cases it is possible to redirect e-mails to a so-called |CATCHALLMAILBOX| which can be actively checked for such lost e-mails.|BR|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
			#endregion
			#region 014 [.DESCRIPTION.] Catch-all mailbox enable header
			"|BOLD|Enable |CATCHALLMAILBOX||/BOLD|Should |CATCHALLMAILBOX| be used",
			#endregion
			#region 015 [.DESCRIPTION.] Configure catch-all mailboxes
			"|BOLD|Configure |CATCHALLMAILBOX||/BOLD|",
			#endregion
			#region 016 [.DESCRIPTION.] Add new catch-all mailbox
			"Add new |CATCHALLMAILBOX|",
			#endregion
			#region 017 [.DESCRIPTION.] Domains
			"Domains to be monitored",
			#endregion
			#region 018 [.DESCRIPTION.] Configure catch-all mailbox
			"Configure |CATCHALLMAILBOX|",
			#endregion
			#region 019 [.DESCRIPTION.] Domain monitored by this catch-all
			"Enter domain monitored by this |CATCHALLMAILBOX|",
			#endregion
			#region 020 [.DESCRIPTION.] Please enter a valid domain name
			"Please enter a valid domain name and one that isn't already managed by another |CATCHALLMAILBOX|",
			#endregion
			#region 021 [.DESCRIPTION.] Please add at least one domain
			"Please add at least 1 domain",
			#endregion
			#region 022 [.DESCRIPTION.] Honeypot header
			"|HEADER|E-mails sent to non-existing mailboxes are very likely either spam or malware. Enabling the |INTELLIGENTROUTING| feature and / or the |CATCHALLMAILBOX| feature helps ensure valid e-mails are routed to relevant mailboxes, but there are often a large number of e-mails that clearly contains unwanted content.|BR|Enabling the |HONEYPOT| feature will help fight these unwanted e-mails by intelligently evaluating whether an e-mail has a high likelihood of containing unwanted content. In case of an e-mail containing unwanted content, it will automatically be reported to the global |WHITELABELPARTNER| community network and thereby reducing future spam and malware sent to your organization and other users / organizations.",
			#endregion
			#region 023 [.DESCRIPTION.] Honeypot enable header
			"|BOLD|Enable |HONEYPOT||/BOLD|Should |HONEYPOT| be enabled to fight unwanted content",
			#endregion
			#region 024 [.DESCRIPTION.] Suppress NDR header
			"|BOLD|Suppress |NDR||/BOLD|Suppress sending |NDR| messages for blocked e-mails",
			#endregion
			#region 025 [.DESCRIPTION.] Intelligent routing Help
			"|INTELLIGENTROUTINGHEADER|In order to determine possible e-mail addresses to redirect an e-mail with a mis-spelled address the system uses various heuristics.|BR||OFF|: This setting tells the system to use a specific algorithm to determine the likeness between known e-mail addresses and the mis-spelled address. It then takes the best match.|BR||NORMAL|: In addition to the algorithm used with |OFF| setting, this setting tells the system to use a phonetic algorithm to determine likeness of known e-mail addresses and the mis-spelled address.|BR||HIGH|: In addition to the algorithms used with the |OFF| and |NORMAL| settings, this setting tells the system to use a spelling algorithm.|BR||BOLD|User states|/BOLD|: Here it is possible to define which types of mailboxes that are eligible for receiving redirected e-mails.|BR|If |EMAILENABLEDGROUPS| is selected the system only includes groups that fulfil the other user states chosen - i.e. if |EMAILENABLEDGROUPS| and |SPAMENABLED| are chosen, only those groups that contain at least 1 SPAM filter enabled mailbox are included as a candidate.|BR|If |GREYLISTING| is chosen then an inbound e-mail with a mis-spelled e-mail address is first denied and the sending server is asked to retry the delivery of the e-mail. Legitimate e-mails are then delivered with a small delay, usually in the matter of minutes, whereas spammers most often cannot be bothered to send the e-mail again and thus spam and malware is greatly reduced.",
			#endregion
			#region 026 [.DESCRIPTION.] Catch-all mailbox Help
			"|GREYLISTHEADER|A |CATCHALLMAILBOX| is a normal, existing mailbox that monitors specific / all domains and will accept e-mails without a proper recipient address for these domains. On the |CATCHALLMAILBOXES| page you can configure which domains a given |CATCHALLMAILBOX| should monitor.|BR|A domain is specified as either a full domain name (i.e. |DOMAINNAMEEXAMPLE|) or by using wildcard characters (i.e. |WILDCARD| means all domains).|BR|If |GREYLISTING| is chosen then an inbound e-mail with a mis-spelled e-mail address is first denied and the sending server is asked to retry the delivery of the e-mail. Legitimate e-mails are then delivered with a small delay, usually in the matter of minutes, whereas spammers most often cannot be bothered to send the e-mail again and thus spam and malware is greatly reduced.",
			#endregion
			#region 027 [.DESCRIPTION.] Honeypot Help
			"|HONEYPOTHEADER|Per default Microsoft Exchange Server will automatically send a |NDR| when receiving e-mails sent to non-existing e-mail addresses. For legitimate e-mails this is a good thing, but in the case of spam or malware which most often is sent using forged e-mail addresses - sending a |NDR| back to such e-mail addresses greatly increases the risk of damaging the organization's e-mail reputation and being blacklisted on various online antispam services.|BR|By supressing sending |NDR| messages this risk is eliminated.",
			#endregion
			#region 028 [.DESCRIPTION.] Please enter a valid regular expression
			"Please enter a valid regular expression and one that isn't already managed by another |WILDCARDADDRESS|",
			#endregion
			#region 029 [.DESCRIPTION.] Enter a regular expression that confirms an e-mail address
			"Enter a regular expression that confirms an e-mail address",
			#endregion
			#region 030 [.DESCRIPTION.] Wildcard address header
			"|HEADER|This feature allows for configuration of mailboxes to receive e-mails sent to dynamically generated e-mail addresses.|BR|It is for example possible to have e-mails sent to |SUPPORT_PRODUCTA| and |SUPPORT_PRODUCTB| in a specified mailbox without adding these specific e-mail addresses to the mailbox.|BR|If |PRODUCTC| is added to the organization's portfolio at a later date then e-mails sent to |SUPPORT_PRODUCTC| will automatically be redirected to the same mailbox as |SUPPORT_PRODUCTA| and |SUPPORT_PRODUCTB|.|BR|This particular scenario could be accomplished by assigning the following regular expression |REGULAREXPRESSION| to a |WILDCARDADDRESS|.|BR|Unwanted content like spam or malware can be greatly minimized by enabling the |GREYLISTING| checkbox.",
			#endregion
			#region 031 [.DESCRIPTION.] Add character between A-Z
			"Add character between |A_Z|",
			#endregion
			#region 032 [.DESCRIPTION.] Add any character
			"Add any character",
			#endregion
			#region 033 [.DESCRIPTION.] Intelligent routing hours ago
			"Intelligent Routing |NUMBER| hours ago",
			#endregion
			#region 034 [.DESCRIPTION.] Intelligent routing days ago
			"Intelligent Routing |NUMBER| days ago",
			#endregion
			#region 035 [.DESCRIPTION.] Dynamic addressing hours ago
			"Dynamic Addressing |NUMBER| hours ago",
			#endregion
			#region 036 [.DESCRIPTION.] Dynamic addressing days ago
			"Dynamic Addressing |NUMBER| days ago",
			#endregion
			#region 037 [.DESCRIPTION.] Catch-all hours ago
			"Catch-all |NUMBER| hours ago",
			#endregion
			#region 038 [.DESCRIPTION.] Catch-all days ago
			"Catch-all |NUMBER| days ago",
			#endregion
			#region 039 [.DESCRIPTION.] Honeypot hours ago
			"Honeypot |NUMBER| hours ago",
			#endregion
			#region 040 [.DESCRIPTION.] Honeypot days ago
			"Honeypot |NUMBER| days ago",
			#endregion
			#region 041 [.DESCRIPTION.] Original e-mail address
			"Original e-mail address",
			#endregion
		};


		/// <summary>Returns the text corresponding to the specified language ID in the ExchangeExtendedSMTPFilteringService text section using the specified text ID.</summary>
		/// <param name="languageID">Current language ID.</param>
		/// <param name="textID">Text ID</param>
		internal static string GetText(int languageID, int textID)
		{
			string t;
			if (textID == TextIDWildcardAddressEnableHeader)
			{
				t = TextResource.GetText(
					languageID,
					TEXT_SECTION,
					TextIDCatchAllEnableHeader,
					TEXT[TextIDCatchAllEnableHeader]);
				t = String.Format(
					t,
					"<b>",
					GetMultipleEntryText(
						languageID,
						TextIDTabAreas)[1],
					"</b><br/>",
					GetMultipleEntryText(
						languageID,
						TextIDTabAreas)[1]);
			}
			else if (textID == TextIDAddNewWildcardAddressMailbox)
			{
				t = TextResource.GetText(
					languageID,
					TEXT_SECTION,
					TextIDAddNewCatchAllMailbox,
					TEXT[TextIDAddNewCatchAllMailbox]);
				t = String.Format(
					t,
					GetMultipleEntryText(
						languageID,
						TextIDTabAreas)[1]);
			}
			else if (textID == TextIDConfigureWildcardAddress)
			{
				t = TextResource.GetText(
					languageID,
					TEXT_SECTION,
					TextIDConfigureCatchAllMailboxes,
					TEXT[TextIDConfigureCatchAllMailboxes]);
				t = String.Format(
					t,
					"<b>",
					GetMultipleEntryText(
						languageID,
						TextIDTabAreas)[1],
					"</b>");
			}
			else
			{
				t = TextResource.GetText(
					languageID,
					TEXT_SECTION,
					textID,
					TEXT[textID]);
				if (textID == TextIDModuleFullName)
				{
					t = String.Format(
						t,
						PellaLor.Common.WhitelabelConfiguration.PartnerShortName);
				}
				else if (textID == TextIDTabAreas)
				{
					t = String.Format(
						t,
						";",
						";",
						";",
						";" + CommonPhrases.GetText(
							languageID,
							TextIDAddRegexCharacter));
				}
				else if (textID == TextIDHeuristicLevels)
				{
					t = String.Format(
						t,
						";",
						";");
				}
				else if (textID == TextIDIntelligentRoutingHeader)
				{
					t = String.Format(
						t,
						"<b>" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[0] + "</b><br/>",
						"\"suport@domain.com\"",
						"\"support@domain.com\"",
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
				else if (textID == TextIDCatchAllHeader)
				{
					t = String.Format(
						t,
						"<b>" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "</b><br/>",
						"\"" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "\"",
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
				else if (textID == TextIDCatchAllEnableHeader)
				{
					t = String.Format(
						t,
						"<b>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2],
						"</b><br/>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2]);
				}
				else if (textID == TextIDConfigureCatchAllMailboxes)
				{
					t = String.Format(
						t,
						"<b>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2],
						"</b>");
				}
				else if (
					(textID == TextIDAddNewCatchAllMailbox) ||
					(textID == TextIDConfigureCatchAllMailbox) ||
					(textID == TextIDEnterDomainMonitoredByThisCatchAllMailbox) ||
					(textID == TextIDPleaseEnterAValidDomainName))
				{
					t = String.Format(
						t,
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2]);
				}
				else if (
					(textID == TextIDRestrictToUserTypesHeader) ||
					(textID == TextIDHeuristicsHeader) ||
					(textID == TextIDIntelligentRoutingEnableHeader) ||
					(textID == TextIDRestrictToUserStatesHeader))
				{
					t = String.Format(
						t,
						"<b>",
						"</b><br/>");
				}
				else if (textID == TextIDGreylistingHeader)
				{
					t = String.Format(
						t,
						"<b>",
						"</b><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
				else if (textID == TextIDUserTypes)
				{
					t = String.Format(
						t,
						";",
						";",
						";",
						";");
				}
				else if (textID == TextIDUserTypeMessageBox)
				{
					t = String.Format(
						t,
						";");
				}
				else if (textID == TextIDHoneypotHeader)
				{
					t = String.Format(
						t,
						"<b>" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[3] + "</b><br/>",
						"\"" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[0] + "\"",
						"\"" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "\"",
						"<br/><br/>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[3],
						PellaLor.Common.WhitelabelConfiguration.PartnerShortName);
				}
				else if (textID == TextIDHoneypotEnableHeader)
				{
					t = String.Format(
						t,
						"<b>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[3],
						"</b><br/>",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[3]);
				}
				else if (textID == TextIDSuppressNDREnableHeader)
				{
					t = String.Format(
						t,
						"<b>",
						"NDR",
						"</b><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Non_delivery_report\" target=\"_blank\">Non-Delivery Report</a>");
				}
				else if (textID == TextIDIntelligentRoutingHelp)
				{
					t = String.Format(
						t,
						GetText(
							languageID,
							TextIDIntelligentRoutingHeader) + "<br/><br/>",
						"<br/><ul>",
						"<li><b>" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[0] + "</b>",
						"</li>",
						"<li><b>" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[1] + "</b>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[0] + "&quot;</i>",
						"</li>",
						"<li><b>" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[2] + "</b>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[0] + "&quot;</i>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDHeuristicLevels)[1] + "&quot;</i>",
						"</li></ul><br/>",
						"<b>",
						"</b>",
						"<br/><br/>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDUserTypes)[4] + "&quot;</i>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDUserTypes)[4] + "&quot;</i>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDUserTypes)[1] + "&quot;</i>",
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
				else if (textID == TextIDCatchAllHelp)
				{
					t = String.Format(
						t,
						GetText(
							languageID,
							TextIDCatchAllHeader) + "<br/><br/>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "&quot;</i>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "&quot;</i>",
						"<i>&quot;" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[2] + "&quot;</i>",
						"<br/><br/>",
						"&quot;mydomain.com&quot;",
						"&quot;*&quot;",
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
				else if (textID == TextIDHoneypotHelp)
				{
					t = String.Format(
						t,
						GetText(
							languageID,
							TextIDHoneypotHeader) + "<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Non_delivery_report\" target=\"_blank\">Non-Delivery Report</a>",
						"<a href=\"http://en.wikipedia.org/wiki/Non_delivery_report\" target=\"_blank\">Non-Delivery Report</a>",
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Non_delivery_report\" target=\"_blank\">Non-Delivery Report</a>");
				}
				else if (textID == TextIDWildcardAddressHeader)
				{
					t = String.Format(
						t,
						"<b>" + GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[1] + "</b><br/>",
						"<br/><br/>",
						"\"product_A_support@domain.com\"",
						"\"product_B_support@domain.com\"",
						"<br/><br/>",
						"\"Product B\"",
						"\"product_B_support@domain.com\"",
						"\"product_A_support@domain.com\"",
						"\"product_B_support@domain.com\"",
						"<br/><br/>",
						"\"product_[a-z]_support@domain.com\"",
						GetMultipleEntryText(
							languageID,
							TextIDTabAreas)[1],
						"<br/><br/>",
						"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">Greylisting</a>");
				}
			}
			return (t);
		}


		/// <summary>Returns an array of the text corresponding to the specified language ID in the ExchangeExtendedSMTPFilteringService text section using the specified text ID.</summary>
		/// <param name="languageID">Current language ID.</param>
		/// <param name="textID">Text ID</param>
		public static string[] GetMultipleEntryText(int languageID, int textID)
		{
			if (textID == TextIDTabAreas ||
				textID == TextIDHeuristicLevels ||
				textID == TextIDUserTypes)
			{
				string text = GetText(languageID, textID);
				return (text.Split(new char[] { ';' }));
			}
			else if (textID == TextIDUserTypeMessageBox)
			{
				string text = GetText(languageID, textID);
				return(text.Split(new char[] { ';' }));
			}
			return (GetMultipleEntryText(languageID, textID, new char[] { ';' }));
		}

		/// <summary>Returns an array of the text corresponding to the specified language ID in the ExchangeExtendedSMTPFilteringService text section using the specified text ID and splitting the text at each occurrence of the specified separator.</summary>
		/// <param name="languageID">Current language ID.</param>
		/// <param name="textID">Text ID</param>
		/// <param name="splitter">Character array containing the delimiting characters.</param>
		internal static string[] GetMultipleEntryText(int languageID, int textID, char[] splitter)
		{
			return (TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], splitter));
		}

		/// <summary>The name the administration site's WebForms mailboxes page (Mailboxes) gives the names of the service's tabs.</summary>
		internal const int TabNames = TextIDTabAreas;
	}
}
