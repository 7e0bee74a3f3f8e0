namespace PellaLor.Common.Web.Plugins.PolicyActions
{
	/// <summary>
	/// The configuration dialog of a policy action.
	/// </summary>
	public interface IPolicyActionDialog : IPluginDialog
	{
	}
}
