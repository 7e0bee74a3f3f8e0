namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// (issue 15) The grid of the mailboxes of 010's WebForms mailboxes page, on the current mailbox grid: every column of a
	/// mailbox (<see cref="DataGridMailboxesBase.DataGridTypeEnum.Full"/>), as the SMTP edition's site (018) has its own.
	/// The older grid of this name (Controls\Data\DataGridMailboxes.cs, on the older DataGrid) is built in the older line's
	/// site; this one is built with the page that shows it, in 010's assembly.
	/// </summary>
	public sealed class DataGridMailboxes : DataGridMailboxesBase
	{
		public DataGridMailboxes() : base(DataGridTypeEnum.Full)
		{
		}
	}
}
