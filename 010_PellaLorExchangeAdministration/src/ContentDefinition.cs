namespace PellaLor.Exchange.Administration
{
	/// <summary>
	/// The help contents of the site's older pages, as their content titles take them: no page has one of its
	/// own (each older page gives 0), the diagnostics page names this one.
	/// </summary>
	public enum ContentDefinition
	{
		HelpDiagnostics = 0
	}
}
