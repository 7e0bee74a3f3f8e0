namespace PellaLor.Common.Platform.Webserver
{
	/// <summary>
	/// Contract for defining webserver (IIS) settings from SP_AntiSpam Service application
	/// </summary>
	public interface IWebserverConfiguration
	{
		/// <summary>
		/// Removes the Solution Website from the webserver threw installer projectusing <i>VirtualDir.exe</i>
		/// </summary>
		/// <returns>Deinstallation status</returns>
		bool RemoveSolutionWebsite();

		/// <summary>
		/// Ensures that Solution website is up and running
		/// </summary>
		/// <returns>Website running status</returns>
		/// <remarks>
		/// In case that website is still not in running state it tries <b>1 more tries</b> to run it.
		/// </remarks>
		bool EnsureSolutionWebsiteRunning();

		/// <summary>
		/// Stops the specified website
		/// </summary>
		/// <param name="websiteName">Name of the specified website</param>
		/// <returns>True if website's state is <b>stopped</b>, otherwise false</returns>
		bool StopWebsite(string websiteName);

		/// <summary>
		/// Starts the specified website
		/// </summary>
		/// <param name="websiteName">Name of the specified website</param>
		/// <returns>True if website's state is <b>Started</b>, otherwise false</returns>
		bool StartWebsite(string websiteName);

		/// <summary>
		/// Get Solution Website location on local file system
		/// </summary>
		/// <returns>Solution Website path</returns>
		string GetSolutionWebsiteLocation();

		/// <summary>
		/// Get port on which the Solution Website is running
		/// </summary>
		/// <returns>Solution Website port</returns>
		int GetSolutionWebsitePort();

		/// <summary>
		/// Set port on which the Solution Website will run
		/// </summary>
		/// <param name="port">Solution Website port</param>
		void SetSolutionWebsitePort(int port);

		/// <summary>
		/// Gets the host name configured for the web site
		/// </summary>
		/// <returns>Host name</returns>
		string GetSolutionWebsiteNetworkInterface();
	}
}
