namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// The IDs of the language filter's texts (its full name and description) in its text table (LanguageFilter.TEXT).
	/// </summary>
	internal enum Texts
	{
		TextFullName = 0,
		Description = 1
	}
}
