namespace PellaLor.Enterprise.Administration.Help
{
	/// <summary>
	/// The help articles of the older site's pages, as the storage page names them; the number goes to the help
	/// server as "helpid" (BasePage, DataInterface.GetHelpUrl), after HelpFileID's.
	/// </summary>
	public enum HelpArticles
	{
		USER_STORAGE = 2
	}
}
