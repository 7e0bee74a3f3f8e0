namespace PellaLor.Common.Windows.Applications.NETFrameworkInstaller
{
    using PellaLor.Common.Platform.NETFramework;

    internal sealed class NETFrameworkInstallerApplication : IApplicationEntryPoint
	{
		#region CLASS FIELDS

		private const string APPLICATION_NAME = "NETFrameworkInstaller";
        
		#endregion CLASS FIELDS

        public NETFrameworkInstallerApplication()
		{}

		#region ApplicationEntryPoint members

		/// <summary>
		/// This method is called once if the application has to start.
		/// This is the place, where you can do your real application logic.
		/// </summary>
		/// <param name="args">The command line arguments pass by the system.</param>
		/// <returns>Returns with zero when the execution was succesful or non-zero value otherwise.</returns>
		public int Execute(string[] args)
		{
            // Always returns 0, so a failure inside the helper is not shown by the exit code.
            FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
			return 0;
		}

		/// <summary>
		/// The application type property to let the caller know 
		/// what kind of application should it start.
		/// </summary>
		public ApplicationTypeEnum ApplicationType
		{
			get
			{
				return ApplicationTypeEnum.ConsoleApplication;
			}
		}

		/// <summary>
		/// Gets whether this application should show the splash screen.
		/// </summary>
		public bool ShowSplashScreen
		{
			get {return _showSplashScreen;}
			set {_showSplashScreen = value;}
		}

		/// <summary>
		/// Gets or sets whether this application is Started.
		/// </summary>
		public bool Started
		{
			get {return _started;}
			set {_started = value;}
		}

		/// <summary>
		/// Gets or sets the language identifier.
		/// </summary>
		public int LanguageID
		{
			// The language is fixed at 2057, and assignments are ignored.
			get {return 2057;}
			set {}
		}

		/// <summary>
		/// Gets a readonly property to return the application name.
		/// </summary>
		public string ApplicationName
		{
			get {return APPLICATION_NAME;}
		}

		#endregion ApplicationEntryPoint members

		/// <summary>
		/// These fields only back the interface properties, and nothing in this class reads them.
		/// </summary>
		private bool _started          = false; 
		private bool _showSplashScreen = false;
	}
}
