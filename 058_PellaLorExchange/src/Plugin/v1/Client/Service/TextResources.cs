namespace PellaLor.Exchange.Plugin.v1.Client.Service
{
	/// <summary>
	/// The texts of the plug-in services' titles and descriptions, by service, as their information providers ask their
	/// services' text resources for them.
	/// </summary>
	internal static class TextResources
	{
		internal enum RescanService
		{
			Title = PellaLor.Exchange.Plugin.v1.Client.Service.RescanService.RescanServiceTextResource.TextIDModuleFullName,
			Description = PellaLor.Exchange.Plugin.v1.Client.Service.RescanService.RescanServiceTextResource.TextIDModuleDescription
		}

		internal enum ToolbarService
		{
			Title = PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.ToolbarServiceTextResource.TextIDModuleFullName,
			Description = PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.ToolbarServiceTextResource.TextIDModuleDescription
		}
	}
}
