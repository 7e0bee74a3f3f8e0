namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    /// <summary>
    /// Compression Levels
    /// </summary>
    public enum CompressionLevels
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = -1, // MUST BE THE FIRST

        /// <summary>
        /// Numbers 0 to 9 give the compression level directly; Default (-1) leaves the choice to
        /// the library.
        /// </summary>
        Highest = 9,

        Higher = 8,

        High = 7,

        More = 6,

        Normal = 5,

        Less = 4,

        Low = 3,

        Lower = 2,

        Lowest = 1,

        None = 0, // MUST BE THE LAST
    }
}
