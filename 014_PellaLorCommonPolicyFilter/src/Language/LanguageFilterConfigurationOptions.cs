namespace PellaLor.Common.Policy.Filter.Language
{
    /// <summary>
    /// The options of the language filter's web dialog.
    /// </summary>
    internal static class LanguageFilterConfigurationOptions
    {
        /// <summary>
        /// The language lists the dialog offers: the common languages, or all of them.
        /// </summary>
        internal enum LanguageListEnum : byte
        {
            Curated = 1,
            Advanced = 2
        }
    }
}
