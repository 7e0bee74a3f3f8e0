namespace PellaLor.Exchange.Resources.Text
{
	/// <summary>
	/// The names 010's older diagnostics page gives the entries of the menu's texts
	/// (<see cref="MenuDefinitionTextResources"/>).
	/// </summary>
	public enum MenuDefinition
	{
		AdministrationGeneric = MenuDefinitionTextResources.TextIDAdministration,
		HelpDiagnostics = MenuDefinitionTextResources.TextIDDiagnostics
	}
}
