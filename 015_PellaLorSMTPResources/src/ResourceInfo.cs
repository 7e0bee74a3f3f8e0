using System.IO;
using System.Reflection;
using PellaLor.Common.Resources;

namespace PellaLor.SMTP.Resources
{
    #region ResourceInfo

    /// <summary>
    /// Provides information and methods in order to use
    /// the resources contained within this assembly
    /// </summary>
    public sealed class ResourceInfo
    {
        private static readonly Assembly _resourceAssembly;

        static ResourceInfo()
        {
            _resourceAssembly = Assembly.GetAssembly( typeof( ResourceInfo ) );
        }

        /// <summary>
        /// Gets the assembly containing the resources
        /// </summary>
        static public Assembly ResourceAssembly
        {
            get { return _resourceAssembly; }
        }

        /// <summary>
        /// Extracts the files needed for the OutOfProceccEngine assembly to execute
        /// </summary>
        /// <param name="path">Path where to extract files</param>
        /// <param name="pathEXE">Returns the full path of the exe</param>
        /// <returns>True if successfully extracted resources</returns>
        static public bool Extract_OutOfProcessEngine( string path, out string pathEXE )
        {
            bool success = false;

            // pathEXE is set before extraction, so callers get it even when this returns false.
            pathEXE = Path.Combine( path, "SFOOPE344EEF55-2202-4b77-9363-02FA205C67E3.exe" );
            // The config name must be the exe name plus ".config" so the .NET runtime loads it as
            // the helper's application configuration.
            string pathConfig = Path.Combine( path, "SFOOPE344EEF55-2202-4b77-9363-02FA205C67E3.exe.config" );

            // The && short-circuits, so the config is only extracted after the exe succeeds; a
            // failed config extraction still leaves the exe on disk.
            if( ResourceExtractor.ExtractAssemblyResource( ResourcePathDefinitions.Platform_OutOfProcessEngine, pathEXE, ResourceAssembly ) &&
                ResourceExtractor.ExtractAssemblyResource( ResourcePathDefinitions.Platform_OutOfProcessEngineConfig, pathConfig, ResourceAssembly ) )
            {
                success = true;
            }

            return success;
        }
    }
    #endregion ResourceInfo
 


    #region OutOfProcessEngineArguments

    /// <summary>
    /// This structure contains the arguments recognized by OutOfProcessEngine.exe
    /// </summary>
    public sealed class OutOfProcessEngineArguments
    {
        /// <summary>
        /// The first two switches take no leading slash, while the last two do, and must be passed
        /// exactly as written.
        /// </summary>
        public const string RestartPellaLorService = "RestartPellaLorService";
        public const string Update                    = "RunUpdate";
        public const string Log                       = "/log";
        public const string ServicesToRestart         = "/servicesToRestart";
    }
    #endregion OutOfProcessEngineArguments
}
