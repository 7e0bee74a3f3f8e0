namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// The grid of the mailboxes of the Exchange edition's WebForms mailboxes page, on the current mailbox grid: every column of a
	/// mailbox (<see cref="DataGridMailboxesBase.DataGridTypeEnum.Full"/>), as the SMTP edition's site has its own.
	/// The older grid of this name (Controls\Data\DataGridMailboxes.cs, on the older DataGrid) belongs to the older line's
	/// site; this one goes with the page that shows it.
	/// </summary>
	public sealed class DataGridMailboxes : DataGridMailboxesBase
	{
		public DataGridMailboxes() : base(DataGridTypeEnum.Full)
		{
		}
	}
}
