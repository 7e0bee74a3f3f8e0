namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// The help articles of the older site's pages, as the installation details page names them; the number
	/// goes to the help server as "helpid" (BasePage, DataInterface.GetHelpUrl).
	/// </summary>
	public enum HelpFileID
	{
		ADMINISTRATION_DETAILS_HELP = 1
	}
}
