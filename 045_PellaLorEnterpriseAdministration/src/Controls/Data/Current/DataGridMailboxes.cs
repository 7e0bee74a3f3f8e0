namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// The grid of the mailboxes of the Exchange edition's WebForms mailboxes page, on the current mailbox grid: every column of a
	/// mailbox (<see cref="DataGridMailboxesBase.DataGridTypeEnum.Full"/>), as the SMTP edition's site has its own.
	/// The older grid of this name, on the older DataGrid, belongs to the older line's site.
	/// </summary>
	public sealed class DataGridMailboxes : DataGridMailboxesBase
	{
		public DataGridMailboxes() : base(DataGridTypeEnum.Full)
		{
		}
	}
}
