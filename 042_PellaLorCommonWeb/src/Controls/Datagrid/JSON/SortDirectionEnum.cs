namespace PellaLor.Common.Web.Controls.Datagrid.JSON
{
	/// <summary>
	/// Starts at 1, so the default value 0 is not a valid direction.
	/// </summary>
	public enum SortDirectionEnum
	{
		Ascending = 1,
		Descending = 2,

		/// <summary>
		/// The names the enterprise administration's usergroup grid and the Mail Gateway site's domain grid give <see cref="Ascending"/> and <see cref="Descending"/>
		/// </summary>
		ASC = Ascending,
		DESC = Descending,

		/// <summary>
		/// The name the quarantine page's grid gives <see cref="Descending"/>
		/// </summary>
		desc = Descending
	}
}
