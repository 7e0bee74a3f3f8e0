using System.Data;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Raised by Searcher when a mailbox search is done: the number of mailboxes found and their User table.
	/// </summary>
	public delegate void OnSearchComplete(object sender, int count, DataTable users);
}
