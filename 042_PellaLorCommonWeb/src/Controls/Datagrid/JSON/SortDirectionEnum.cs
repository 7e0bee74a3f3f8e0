namespace PellaLor.Common.Web.Controls.Datagrid.JSON
{
	/// <summary>
	/// Starts at 1, so the default value 0 is not a valid direction.
	/// </summary>
	public enum SortDirectionEnum
	{
		Ascending = 1,
		Descending = 2,
	}
}
