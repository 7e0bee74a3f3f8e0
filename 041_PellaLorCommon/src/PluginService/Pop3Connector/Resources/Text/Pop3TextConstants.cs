namespace PellaLor.Common.PluginService.Pop3Connector.Resources.Text
{
	/// <summary>
	/// The names the POP3 connector's web dialogs and mailbox grid give the texts of
	/// <see cref="Pop3TextResource"/> (the lists they split at the commas among them: the poll
	/// intervals and the delete intervals).
	/// </summary>
	internal static class Pop3TextConstants
	{
		internal const int PLUGINSERVICE_TITLE = Pop3TextResource.LabelHeader;
		internal const int GENERAL_SETTINGS = Pop3TextResource.LabelGeneralSettings;
		internal const int ADD_HEADER = Pop3TextResource.CheckboxAddHeader;
		internal const int TEXT_CASE_SENSITIV = Pop3TextResource.LabelHeaderValueParameters;
		internal const int POLL_INTERVAL_CHANGES = Pop3TextResource.LabelIntervalBetweenRetrieval;
		internal const int WARNING_INFO = Pop3TextResource.DropDownPollInterval;
		internal const int RETREIVE_EMAILS = Pop3TextResource.LabelRetrieveMailsNow;
		internal const int POP3ACCOUNTS_INFO = Pop3TextResource.LabelHelpDescription;
		internal const int CONFIGURE = Pop3TextResource.ButtonConfigureMailbox;
		internal const int CREATE_NEW = Pop3TextResource.ButtonCreateNewMailbox;
		internal const int DELIVERY_MAILBOX = Pop3TextResource.LabelLocalMailbox;
		internal const int REMOTE_SERVER = Pop3TextResource.LabelRemotePOP3Server;
		internal const int REMOTE_SERVER_PORT = Pop3TextResource.LabelRemotePOP3Port;
		internal const int USERNAME = Pop3TextResource.LabelRemotePOP3Username;
		internal const int PASSWORD = Pop3TextResource.LabelRemotePOP3Password;
		internal const int RETRIEVAL_INTERVAL = Pop3TextResource.LabelRemotePOP3DeleteMessages;
		internal const int POP3_USERID_INFO = Pop3TextResource.DropDownDeleteInterval;
		internal const int DELETE_ON_RETRIEVE = Pop3TextResource.CheckBoxDeleteMessages;
		internal const int MAILBOX_INFORMATION = Pop3TextResource.DataGridHeaderUsername;
		internal const int LAST_RETRIEVAL = Pop3TextResource.DataGridHeaderLastRetrieval;
	}
}
