namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Raised by ListSorter when the user chooses another page size, sort field or direction.
	/// </summary>
	public delegate void ListSorterChanged(object sender, int pageSize, string sortField, string sortDirection);
}
