using System;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The dialog phrases (SMTPModalDialogCommonPhrases) under the names the change-usergroup dialog gives them: one
	/// address, or several, outside the allowed domains of the chosen user group.
	/// </summary>
	internal static class SMTPModalDialogCommonPhrasesGroups
	{
		internal const int ModalDialogChangeUsergroup_Domain_Not_Present = SMTPModalDialogCommonPhrases.TextIDCannotMoveEmailAddress;
		internal const int ModalDialogChangeUsergroup_Domain_Not_Present_Plural = SMTPModalDialogCommonPhrases.TextIDCannotMoveEmailAddresses;
	}
}
