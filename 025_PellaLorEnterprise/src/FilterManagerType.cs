namespace PellaLor.Enterprise
{
	/// <summary>
	/// The kinds of filters a filter manager runs: the mail filters (ISPAMfilter) of the engine.
	/// </summary>
	public enum FilterManagerType
	{
		EMAIL
	}
}
