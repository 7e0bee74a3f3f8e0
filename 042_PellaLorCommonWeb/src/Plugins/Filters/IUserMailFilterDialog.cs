namespace PellaLor.Common.Web.Plugins.Filters
{
	/// <summary>
	/// A mail filter's dialog that users configure too: the dialog managers also register it under "userfilter" and its module GUID.
	/// </summary>
	public interface IUserMailFilterDialog : IMailFilterDialog
	{
	}
}
