namespace PellaLor.Common.Platform
{
    /// <summary>
    /// Enumerator with Operating System types
    /// </summary>
    public enum OperatingSystemTypeEnum : byte
    {
        /// <summary>
        /// Unknown operating system
        /// </summary>
        Unknown,
        /// <summary>
        /// Microsoft Windows
        /// </summary>
        Windows,
        /// <summary>
        /// Linux
        /// </summary>
        Linux,
        /// <summary>
        /// Apple Machitosh
        /// </summary>
        Macintosh
    }
}
