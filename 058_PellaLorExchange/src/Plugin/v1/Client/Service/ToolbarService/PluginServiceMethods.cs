namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
	/// <summary>
	/// The names of the toolbar service's methods that its administration calls in the engine
	/// (<see cref="ToolbarService.GetUsergroupSettings"/>, <see cref="ToolbarService.SetUsergroupSetting"/>).
	/// </summary>
	internal static class PluginServiceMethods
	{
		internal const string GetUsergroupSettings = "GetUsergroupSettings";
		internal const string SetUsergroupSetting = "SetUsergroupSetting";
	}
}
