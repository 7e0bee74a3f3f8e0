namespace PellaLor.Common.Web.Plugins.PluginServices
{
	/// <summary>
	/// The configuration dialog of a plug-in service.
	/// </summary>
	public interface IPluginServiceDialog : IPluginDialog
	{
	}
}
