using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// Values shared by all plug-in modules.
    /// </summary>
    public static class PluginModule
    {
        /// <summary>
        /// The language of a module's texts where no user language applies (logs, diagnostics).
        /// </summary>
        public const int DEFAULT_LANGUAGE_ID = TextResource.DEFAULT_LANGUAGE;
    }
}
