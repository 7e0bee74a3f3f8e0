/*
 * Supplies the UI strings of the POP3 connector plugin by numeric id. Each constant is an index
 * into TEXT, which holds the built-in English text at that same position. GetText asks the shared
 * TextResource for the string of a given language under TEXT_SECTION and hands it the built-in
 * entry as well. It then puts the partner short name in place of the built-in product name. To add
 * a string, add a constant equal to the next free index and append its text at that position in
 * TEXT.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.PluginService.Pop3Connector.Resources.Text
{
	internal static class Pop3TextResource
	{
		/// <summary>
		/// Section key passed to TextResource, which keeps these ids apart from other sections that
		/// use the same numbers.
		/// </summary>
		internal const string TEXT_SECTION = "SFPluginPop3ConnectorPlugin";

		#region Enum

		/// <summary>
		/// Ids run from 0 to 48 without gaps, and each must equal the position of its TEXT entry.
		/// LabelHeader 0 picks the first string and LabelGeneralSettings 48 the last.
		/// </summary>
		internal const int LabelHeader = 0;
		internal const int LabelDescription = 1;
		internal const int TabMailboxes = 2;
		internal const int TabStatistics = 3;
		internal const int TabAdvanced = 4;
		internal const int ButtonConfigureMailbox = 5;
		internal const int ButtonCreateNewMailbox = 6;
		/// <summary>
		/// Has the same built-in text as ButtonConfigureMailbox but its own id, so the two can be
		/// translated separately.
		/// </summary>
		internal const int LabelConfigureMailbox = 7;
		internal const int WaterMarkAddressOfRemoteServer = 8;
		internal const int WaterMarkPortOfRemoteServer = 9;
		internal const int WaterMarkUsernameOnRemoteServer = 10;
		internal const int WaterMarkPasswordOnRemoteServer = 11;
		internal const int CheckBoxEnabled = 12;
		internal const int CheckBoxDeleteMessages = 13;
		internal const int WaterMarkDeleteMessagesDays = 14;
		internal const int WaterMarkLocalMailbox = 15;
		internal const int ButtonLocalMailbox = 16;
		internal const int LabelRemotePOP3Server = 17;
		internal const int LabelRemotePOP3Port = 18;
		internal const int LabelRemotePOP3Username = 19;
		internal const int LabelRemotePOP3Password = 20;
		internal const int LabelRemotePOP3DeleteMessages = 21;
		internal const int LabelRemotePOP3DeleteMessagesDays = 22;
		internal const int LabelLocalMailbox = 23;
		internal const int ButtonSaveChanges = 24;
		internal const int ButtonDeleteMailbox = 25;
		internal const int ButtonCancelChanges = 26;
		internal const int LabelErrorInData = 27;
		internal const int LabelTitleChooseRecipient = 28;
		internal const int DataGridHeaderUsername = 29;
		internal const int DataGridHeaderFullname = 30;
		internal const int LabelRecipientDeleted = 31;
		internal const int LabelRetrieveMailsNow = 32;
		/// <summary>
		/// The text for this id is a single comma-separated string of eleven poll choices, running
		/// from every minute to never. Splitting it and mapping the choices to intervals happens
		/// wherever the string is used.
		/// </summary>
		internal const int DropDownPollInterval = 33;
		internal const int CheckboxAddHeader = 34;
		internal const int LabelNameOfHeader = 35;
		internal const int WaterMarkInputNameOfHeader = 36;
		internal const int LabelValueOfHeader = 37;
		internal const int WaterMarkInputValueOfHeader = 38;
		internal const int LabelRetrieveMails = 39;
		internal const int LabelIntervalBetweenRetrieval = 40;
		internal const int LabelHeaderValueParameters = 41;
		internal const int TabHelp = 42;
		internal const int LabelHelpDescription = 43;
        /// <summary>
        /// Like DropDownPollInterval, this is one comma-separated string, here holding eight
        /// retention choices from never delete to delete after 30 days.
        /// </summary>
        internal const int DropDownDeleteInterval = 44;
        internal const int DataGridHeaderLastRetrieval = 45;
        internal const int LabelRetrievalCommenced = 46;
        internal const int LabelUseSSL = 47;
        internal const int LabelGeneralSettings = 48;

        #endregion

		#region Text

		/// <summary>
		/// textID indexes TEXT before TextResource is called, so an id outside 0 to 48 throws
		/// IndexOutOfRangeException. The name replacement applies to every occurrence in the
		/// returned string, translated ones included. Markers such as |BR| are returned unchanged.
		/// </summary>
		public static string GetText(int languageID, int textID)
		{
			var retval = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			return retval.Replace("PellaLor", WhitelabelConfiguration.PartnerShortName);
		}

		/// <summary>
		/// Holds 49 entries, one per id, and their order matters because an entry's position is its
		/// id. The entries at 41 and 43 contain the |BR| and |EMAILADDRESS_PARAMETER| markers,
		/// which GetText leaves in place.
		/// </summary>
		internal static readonly string[] TEXT = new string[] 
		                                         	{
														"PellaLor POP3 Connector", 
														"Downloads e-mails from external mail servers and delivers them locally", 
														"Mailboxes",
														"Statistics",
														"Advanced",
														"Configure mailbox",
														"Create new mailbox",
														"Configure mailbox",
														"Input address of remote POP3 server",
														"Input port of remote POP3 server",
														"Input username for remote POP3 mailbox",
														"Input password for remote POP3 mailbox",
														"Enabled",
														"Delete messages on remote server",
														"Number of days to keep mails on remote server",
														"Mailbox to deliver remote mails to",
														"Choose mailbox",
														"Remote POP3 server",
														"Remote POP3 port",
														"Remote POP3 username",
														"Remote POP3 password",
														"Delete messages",
														"Retention days",
														"Delivery mailbox",
														"Save changes",
														"Delete mailbox",
														"Cancel changes",
														"Error in data",
														"Choose recipient",
														"Username",
														"Full name",
														"Recipient has been deleted",
														"Retrieve mails now",
														"Every 1 minute, Every 5 minutes, Every 10 minutes, Every 15 minutes, Every 30 minutes, Every 1 hour, Every 2 hours, Every 5 hours, Every 10 hours, Every day, Never",
														"Add header to retrieved mails",
														"Header name",
														"Input name of header",
														"Header value",
                                                        "Input value of header",
                                                        "Retrieve mails",
                                                        "Interval between retrieval",
														"The following variable can be used in the header value:|BR||EMAILADDRESS_PARAMETER|",
                                                        "Help",
														"PellaLor POP3 Connector is a plugin that can retrieve e-mails from remote POP3 mailboxes and deliver them locally.|BR|",
														"Never delete, Delete immediately, Delete after 1 day, Delete after 2 days, Delete after 5 days, Delete after 7 days, Delete after 14 days, Delete after 30 days",
                                                        "Last retrieval",
                                                        "Retrieval commenced",
														"Use SSL",
														"General settings"
		                                         	};
		#endregion		
	}
}
