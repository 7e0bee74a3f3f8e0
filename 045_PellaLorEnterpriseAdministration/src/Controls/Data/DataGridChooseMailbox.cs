namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// Data grid displaying all mailboxes - can be used to select a mailbox.
	/// </summary>
	public sealed class DataGridChooseMailbox : DataGridMailboxesBase
	{
		/////////////////////////////////////////////////////////////////
		// constructor

		/// <summary>
		/// DataGridChooseMailbox constructor.
		/// </summary>
		public DataGridChooseMailbox() : base(DataGridTypeEnum.DataGridSelectMailbox)
		{
		}
	}
}
