namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	/// <summary>
	/// The names the action's dialogs give the texts of <see cref="MoveToFolderPolicyActionTextResource"/>.
	/// </summary>
	internal static class TextIdentifier
	{
		internal const int ModalDialogChooseRedelegateUserTitle = MoveToFolderPolicyActionTextResource.TextChooseRedirectMailbox;
	}
}
