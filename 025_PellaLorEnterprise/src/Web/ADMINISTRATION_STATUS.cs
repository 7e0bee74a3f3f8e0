namespace PellaLor.Enterprise.Web
{
    /// <summary>
    /// Summary for ADMINISTRATION_STATUS
    /// </summary>
    public enum ADMINISTRATION_STATUS : short
    {       
        /// <summary>
        /// The values are signed: ERROR is -1, and UNKNOWN is 0, which is the default.
        /// </summary>
        ERROR = -1,
        UNKNOWN = 0,
        ALLOWED = 1,
        DISALLOWED = 2
    }
}
