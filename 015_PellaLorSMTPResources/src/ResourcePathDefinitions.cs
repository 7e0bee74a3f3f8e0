/*
 * Holds constant resource locations: dotted names that ResourceInfo extracts from its assembly,
 * and slash-separated web script paths.
 */
namespace PellaLor.SMTP.Resources
{
    /// <summary>
    /// Definitions of paths within this assembly
    /// </summary>
    public sealed class ResourcePathDefinitions
    {
        /// <summary>
        /// Extract_OutOfProcessEngine returns true only when both this executable and the config
        /// below are extracted.
        /// </summary>
        public const string Platform_OutOfProcessEngine             = "PellaLor.SMTP.Resources.Platform.Process.PellaLor.SMTP.Resources.OutOfProcessEngine.exe";
        public const string Platform_OutOfProcessEngineConfig       = "PellaLor.SMTP.Resources.Platform.Process.PellaLor.SMTP.Resources.OutOfProcessEngine.exe.config";

        /// <summary>
        /// These use slashes, not the dotted form above.
        /// </summary>
        public const string Web_Scripts_CSS_Solution                = "Web/Scripts/CSS/PellaLor.Solution.css";
        public const string Web_Scripts_CSS_Autocomplete            = "Web/Scripts/CSS/jquery.autocomplete.css";
        public const string Web_Scripts_JavaScript_Solution         = "Web/Scripts/JavaScript/PellaLor.Solution.js";
    }
}
