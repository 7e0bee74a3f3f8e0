namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	/// <summary>
	/// The names the action's dialog that shows a moved e-mail gives the texts of
	/// <see cref="MoveToFolderPolicyActionTextResource"/> (its cancel button: the shared phrase).
	/// </summary>
	internal static class ResourceID
	{
		internal static class Common
		{
			internal const int PolicyActionName = MoveToFolderPolicyActionTextResource.TextIDModuleFullName;
			internal const int MsgBrowseEmail = MoveToFolderPolicyActionTextResource.TextIDViewEmail;
			internal const int LblViewAsHTML = MoveToFolderPolicyActionTextResource.TextIDViewAsHtml;
			internal const int LblViewAsPlainText = MoveToFolderPolicyActionTextResource.TextIDViewAsPlainText;
			internal const int LblFullHeader = MoveToFolderPolicyActionTextResource.TextIDFullHeader;
			internal const int BtnUnlockMail = MoveToFolderPolicyActionTextResource.TextIDUnblockEmail;
			internal const int BtnDeleteMail = MoveToFolderPolicyActionTextResource.TextIDDeleteEmail;
			internal const int Cancel = global::PellaLor.Common.Resources.Text.CommonPhrases.Cancel;
			// the text for a content the action could not read from the mailbox
			internal const int MsgProxyErrWhenConnectingWithService = MoveToFolderPolicyActionTextResource.TextIDEmptyContent;
		}
	}
}
