namespace PellaLor.Exchange.Resources.Text
{
	/// <summary>
	/// The names the administration site's older diagnostics page (pageHelpDiagnostics) gives the entries of the menu's texts
	/// (<see cref="MenuDefinitionTextResources"/>).
	/// </summary>
	public enum MenuDefinition
	{
		AdministrationGeneric = MenuDefinitionTextResources.TextIDAdministration,
		HelpDiagnostics = MenuDefinitionTextResources.TextIDDiagnostics
	}
}
