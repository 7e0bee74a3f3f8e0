namespace PellaLor.Common.Web.Plugins.Filters
{
	/// <summary>
	/// The configuration dialog of a mail filter.
	/// </summary>
	public interface IMailFilterDialog : IPluginDialog
	{
	}
}
