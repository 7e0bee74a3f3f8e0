using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// The interface describing an application - implementations are singletons.
	/// </summary>
	[ComVisible(false)]
	public interface IApplicationEntryPoint
	{
		/// <summary>
		/// Gets the applicationType
		/// </summary>
		ApplicationTypeEnum ApplicationType { get; }
		/// <summary>
		/// Get/Set the current LanguageID for the application
		/// </summary>
		int LanguageID { get; set; }
		/// <summary>
		/// Gets the application name - the name of the application - typical the name of the assembly.
		/// </summary>
		string ApplicationName { get; }
		/// <summary>
		/// The main method which executes the application
		/// </summary>
		/// <param name="args">The application start parameters</param>
		/// <returns>Process exit code</returns>
		int Execute(string[] args);
		/// <summary>
		/// Gets/Sets a boolean indicating if the application has been completly started
		/// </summary>
		bool Started { get; set; }
		/// <summary>
		/// Gets/Sets the boolean indicating if the application should show a splash screen
		/// </summary>
		bool ShowSplashScreen { get; set; }
	}
}
