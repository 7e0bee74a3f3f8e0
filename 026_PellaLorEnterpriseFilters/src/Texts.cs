namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// The IDs of the language filter's texts (its full name and description) in its text table (LanguageFilter.TEXT),
	/// where its administration (LanguageFilterAdmin) also finds them: the description second to last, the name last.
	/// </summary>
	internal enum Texts
	{
		Description = 0,
		TextFullName = 1
	}
}
