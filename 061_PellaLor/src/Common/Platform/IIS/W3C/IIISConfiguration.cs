using System.DirectoryServices;
using System.Runtime.InteropServices;
using PellaLor.Common.Platform.Webserver;


namespace PellaLor.Common.Platform.IIS.W3C
{
	/// <summary>
	/// Interface for working with IIS configuration
	/// </summary>
	[ComVisible(false)]
	public interface IIISConfiguration : IWebserverConfiguration
	{
		/// <summary>
		/// Uses the System.DirectoryServices to return the IIS application pool mode.
		/// For better performance the method caches the result, so if the mode has changed while your 
		/// application is running (which it most probably will not) the changes will not be reflected.
		/// </summary>
		/// <param name="applicationPoolName">The name of the application pool</param>
		/// <returns>The application pool mode</returns>
		IISManagedPipelineModeEnum GetAppPoolMode(string applicationPoolName);

		/// <summary>
		/// Get the name of the application pool from IIS
		/// </summary>
		/// <param name="websiteName">The name ofthe website</param>
		/// <returns>The name of the application pool</returns>
		string GetAppPoolName(string websiteName);

		/// <summary>
		/// Determines if the 32 bit compatible flag is set for the Application Pool
		/// </summary>
		/// <param name="applicationPoolName">The name of the application pool</param>
		/// <returns>The value of the 32bit app on win64 flag</returns>
		bool Is32BitAppOnWin64(string applicationPoolName);

		/// <summary>
		/// Set access execute value for the entry in question. System.DirectoryServices shortcoming workaround
		/// </summary>
		/// <param name="websiteEntry">The website to set the access execute on</param>
		/// <param name="value">The value of the AccessExecute setting</param>
		void SetAccessExecute(DirectoryEntry websiteEntry, bool value);

		/// <summary>
		/// Gets the ISAPI filters node for an entry in IIS
		/// </summary>
		/// <param name="websiteEntry">The entry to get the filters node for</param>
		/// <returns>The filter node</returns>
		DirectoryEntry GetISAPIFiltersNode(DirectoryEntry websiteEntry);

		/// <summary>
		/// Add an ISAPI filter
		/// </summary>
		/// <param name="webFiltersEntry">The node indicating where to add the filter</param>
		/// <param name="filterName">The name of the filter - without file extension (.dll etc)</param>
		/// <param name="filterPath">The full path off the filter dll</param>
		void AddISAPIFilter(DirectoryEntry webFiltersEntry, string filterName, string filterPath);

		/// <summary>
		/// Add an ISAPI extension
		/// </summary>
		/// <param name="websiteRoot">The node indicating where to add the extension</param>
		/// <param name="fileExtension">The file extension to attach to the dll, example: .dll</param>
		/// <param name="extensionPath">The full path of the dll</param>
		void AddISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

		/// <summary>
		/// Add a WebService extension
		/// </summary>
		/// <param name="webserverRoot">The node indicating where to add the web service extension</param>
		/// <param name="description">A description of the web service extension</param>
		/// <param name="extensionPath">The full path to the ISAPI DLL</param>
		/// <param name="identifier">An identifier - makes it easier to identify and remove afterwards</param>
		void AddWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

		/// <summary>
		/// Remove an ISAPI filter
		/// </summary>
		/// <param name="webFiltersEntry">The node to remove the ISAPI filter from</param>
		/// <param name="filterName">The name of the filter</param>
		void RemoveISAPIFilter(DirectoryEntry webFiltersEntry, string filterName);

		/// <summary>
		/// Remove an ISAPI extension
		/// </summary>
		/// <param name="websiteRoot">The node to remove the ISAPI extension from</param>
		/// <param name="fileExtension">The extension to remove</param>
		/// <param name="extensionPath">The full path of the ISAPI extension</param>
		void RemoveISAPIExtension(DirectoryEntry websiteRoot, string fileExtension, string extensionPath);

		/// <summary>
		/// Remove a web service extension
		/// </summary>
		/// <param name="webserverRoot">The webserver root to remove the web service extension from</param>
		/// <param name="description">The description of the web service extension</param>
		/// <param name="extensionPath">The full path of the web service extension to remove</param>
		/// <param name="identifier">The identifier of the web service extension</param>
		void RemoveWebServiceExtension(DirectoryEntry webserverRoot, string description, string extensionPath, string identifier);

		/// <summary>
		/// Ensures the appropriate access to the directory used for ISAPI communication
		/// </summary>
		/// <param name="directory">The directory to ensure right access to</param>
		void EnsureISAPIDirectoryACL(string directory);

		/// <summary>
		/// Restarts the IIS after a modification to the Global ISAPI.ini
		/// </summary>
		/// <returns>boolean indicating if the restart was successful</returns>
		bool RestartIIS();
	}
}
