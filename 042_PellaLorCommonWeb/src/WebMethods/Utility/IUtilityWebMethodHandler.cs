namespace PellaLor.Common.Web.WebMethods.Utility
{
	/// <summary>
	/// Marks a utility web-method handler (uploads, form validation) that the web-method managers find in the plug-in assemblies and register by its method names.
	/// </summary>
	public interface IUtilityWebMethodHandler
	{
	}
}
