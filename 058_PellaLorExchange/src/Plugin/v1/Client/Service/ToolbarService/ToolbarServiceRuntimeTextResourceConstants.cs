namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
	/// <summary>
	/// The names the toolbar service's user group administration gives the texts of <see cref="ToolbarServiceTextResource"/>.
	/// </summary>
	internal static class ToolbarServiceRuntimeTextResourceConstants
	{
		internal const int ModuleNameGlobal = ToolbarServiceTextResource.TextIDModuleFullName;
		internal const int ModuleDescriptionGlobal = ToolbarServiceTextResource.TextIDModuleDescription;
		internal const int ModuleMessageText = ToolbarServiceTextResource.TextIDConfigurationDescription;
		internal const int ModuleHelpMessage = ToolbarServiceTextResource.TextIDHelpDescription;
		internal const int GlobalSettingsLabelLogo = ToolbarServiceTextResource.TextIDLogo;
		internal const int GlobalSettingsLabelLogoUrl = ToolbarServiceTextResource.TextIDLogoUrl;
		internal const int ClientInitiatedToolbarUpdate = ToolbarServiceTextResource.TextIDUsersCanUpdateToolbarThemselves;
		internal const int ClientUpdateType = ToolbarServiceTextResource.TextIDUpdateInterval;
		internal const int ClientUpdateTypeDialogWithProgres = ToolbarServiceTextResource.TextIDUpdateWithProgressDialog;
		internal const int ClientUpdateTypeApplicationIcon = ToolbarServiceTextResource.TextIDUpdateFromApplicationIcon;
		internal const int ClientUpdateTypeDoNothing = ToolbarServiceTextResource.TextIDNeverUpdate;
		internal const int ClientSynchronizationAllowed = ToolbarServiceTextResource.TextIDUsersCanSynchronizeToolbarThemselves;
		internal const int ClientSynchronizationType = ToolbarServiceTextResource.TextIDSynchronizeInterval;
		internal const int ClientSynchronizationTypeImmediately = ToolbarServiceTextResource.TextIDSynchronizeImmediately;
		internal const int ClientSynchronizationTypeEvery10Minute = ToolbarServiceTextResource.TextIDEvery10Minutes;
		internal const int ClientSynchronizationTypeEvery30Minute = ToolbarServiceTextResource.TextIDEvery30Minutes;
		internal const int ClientSynchronizationTypeEvery12Hour = ToolbarServiceTextResource.TextIDEvery12Hours;
		internal const int ClientSynchronizationTypeEvery24Hour = ToolbarServiceTextResource.TextIDEvery24Hours;
		internal const int ClientSynchronizationTypeUpdateOnServerIPChange = ToolbarServiceTextResource.TextIDSynchronizeOnServerIPChange;
	}
}
