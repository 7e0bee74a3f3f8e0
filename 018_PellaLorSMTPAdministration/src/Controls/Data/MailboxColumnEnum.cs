using System;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// The column slots of the mailbox grid (DataGridMailboxesBase) in its full mode, as the mailboxes page sets their
	/// states: the antivirus column follows the id, the user type and the filter columns.
	/// </summary>
	internal enum MailboxColumnEnum
	{
		Antivirus = 3
	}
}
