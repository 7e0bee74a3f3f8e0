namespace PellaLor.Common.Web.Plugins
{
	/// <summary>
	/// A plug-in web-method handler of a policy's plug-in (a mail filter or a policy action).
	/// </summary>
	public interface IPolicyPluginWebMethodHandler : IPluginWebMethodHandler
	{
	}
}
