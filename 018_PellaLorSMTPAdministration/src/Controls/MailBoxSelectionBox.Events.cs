namespace PellaLor.SMTP.Administration.Controls
{
	public sealed partial class MailBoxSelectionBox
	{
		/// <summary>
		/// Raised when the number of mailboxes shown per page is changed.
		/// </summary>
		public delegate void OnMailboxSelectionBoxIndexChange(object sender, int entriesPerPage);
	}
}
