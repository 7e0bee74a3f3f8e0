namespace PellaLor.Common.Windows.Applications.InstallAware
{
    using System;
    using System.IO;
    using PellaLor.Common.IO;

    /// <summary>
    /// Represents the OnUninstall cmd line application.
    /// This application is used by the MSI's on uninstall operations.
    /// Note: This is the entry point of the project compiled into the "OnUninstall.exe" file.
    /// </summary>
    internal sealed class OnUninstallApplication : ConsoleApplicationEntryPoint
	{
		private const string APPLICATION_NAME = "OnUninstall";

        /// <summary>
        /// Initializes an OnUninstallApplication instance. This class can not be inherited.
        /// </summary>
        public OnUninstallApplication() : base(APPLICATION_NAME)
		{}

		#region ApplicationEntryPoint methods

        /// <summary>
        /// Gets the name of this application.
        /// </summary>
        /// <returns>The application name.</returns>
        protected override string GetApplicationName()
		{
            return APPLICATION_NAME;
		}

        /// <summary>
        /// This override does nothing it only avoids the base to load unnecessary resource files.
        /// </summary>
        protected override void InitializeLanguageResources()
        {
        }

        #endregion  ApplicationEntryPoint methods
        
        /// <summary>
        /// Applies the operations on uninstall.
        /// </summary>
        /// <param name="args">before|after productDirectory previousVersion	Applies the before/after uninstall operations</param>
        /// <returns>0 if the command execution was succesful otherwise 1.</returns>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            // The bootstrapper runs before the argument check, so it runs even when the call ends
            // with exit code 1.
            new InstallAwareBootstrapper().RunBootstrapper();
            // Exactly three arguments are required: before or after, the product directory and the
            // previous version. Any other count returns 1.
            if (args.Length == 3)
            {
                string cmdParam = args[0];
                string productDirectory = args[1];
                string previousVersion = args[2];
                // If any argument is null or empty, nothing runs but the exit code is still 0.
                if (!String.IsNullOrEmpty(cmdParam) && !String.IsNullOrEmpty(productDirectory) && !String.IsNullOrEmpty(previousVersion))
                {
                    // NGEN QUEUE UPDATE SHOULD RUN IF THE UPGRADED VERSION IS LESS THAN 3.0.6.0
                    if (Functions.StringCompareIgnoreCase(cmdParam, "after") 
                        && Conversion.ConvertVersionNumberToLong(previousVersion) < Conversion.ConvertVersionNumberToLong("3.0.6.0"))
                    {
                        // A failed queue update is swallowed so that it cannot stop the plug-in
                        // cleanup below.
                        try
                        {
                            Platform.NETFramework.NGenProcessor.UpdateQueue(false);
                        }
                        catch
                        { }
                    }

                    // Plug-in libraries are looked up only in the App/bin subfolder of the product
                    // directory, for example C:\Product\App\bin.
                    string libraryFolder = Path.Combine(Path.Combine(productDirectory, "App"), "bin");
                    if (DirectoryHelper.DirectoryExists(libraryFolder))
                    {
                        // Only types assignable to SolutionInstallAwareProcessor are gathered from
                        // each *.dll.
                        AssemblyInspector inspector = new AssemblyInspector(libraryFolder, typeof(SolutionInstallAwareProcessor));
                        inspector.RequiresMarshalByRef = false;
                        inspector.SearchPattern = "*.dll";

                        if (inspector.PerformSearch() != 0)
                        {
                            foreach (AssemblyInspector.AssemblyInformation assemblyInformation in inspector.FoundAssemblies)
                            {
                                foreach (string typeName in assemblyInformation.TypeNames)
                                {
                                    // Each type is created and run on its own, so an exception
                                    // from one plug-in is swallowed and the rest still run.
                                    try
                                    {
                                        SolutionInstallAwareProcessor processor = 
                                            AssemblyInspector.CreateInstance(typeName, assemblyInformation.Filename) as SolutionInstallAwareProcessor;
                                        
                                        if (processor != null)
                                        {
                                            // The verb is compared without case, so "Before" and
                                            // "BEFORE" both match. A verb other than before or
                                            // after creates each processor but calls nothing.
                                            if (Functions.StringCompareIgnoreCase(cmdParam, "before"))
                                            { 
                                                // UNINSTALLATION OPERATIONS
                                                processor.OnBeforeUninstall(productDirectory, previousVersion);
                                            }
                                            else if (Functions.StringCompareIgnoreCase(cmdParam, "after"))
                                            {
                                                // POST UNINSTALL OPERATIONS
                                                processor.OnAfterUninstall(productDirectory, previousVersion);
                                            }
                                        }
                                    }
                                    catch
                                    {}
                                }
                            }
                        }
                    }
                }
                // Success is reported whether or not any plug-in was found or succeeded.
                return 0; //exit code = Success = 0
            }
            else 
            {
                return 1; // exit code = Error = 1
            }
        }
    }
}
