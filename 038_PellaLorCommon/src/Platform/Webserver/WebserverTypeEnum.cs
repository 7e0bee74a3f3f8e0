namespace PellaLor.Common.Platform.Webserver
{
    /// <summary>
    /// Enumeration of the different supported web servers.
    /// </summary>
    public enum WebserverTypeEnum : byte
    {
        /// <summary>
        /// Unknown webserver
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Microsoft IIS 5
        /// </summary>
        IIS5 = 1,
        /// <summary>
        /// Microsoft IIS 6
        /// </summary>
        IIS6 = 2,
        /// <summary>
        /// Microsoft IIS 7
        /// </summary>
        IIS7 = 3,
        /// <summary>
        /// PellaLor web server
        /// </summary>
        PellaLor = 4,
        /// <summary>
        /// Microsoft IIS 8
        /// </summary>
        IIS8 = 5,
        /// <summary>
        /// Microsoft IIS 10
        /// </summary>
        IIS10 = 6,
    }
}
