namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    /// <summary>
    /// Compression algorithm
    /// </summary>
    public enum Algorithms
    {
        /// <summary>
        /// deflate
        /// </summary>
        Deflate,

        /// <summary>
        /// gzip
        /// </summary>
        GZip,

        /// <summary>
        /// default
        /// </summary>
        Default = -1,
    }
}
