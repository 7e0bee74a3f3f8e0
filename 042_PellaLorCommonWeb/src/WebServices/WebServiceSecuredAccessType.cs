namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// Legal types of secured access.
    /// </summary>
    public enum WebServiceSecuredAccessType
    {
        /// <summary>
        /// Partly secured.
        /// </summary>
        ValidateIncomingCallsOnly = 1,
        /// <summary>
        /// Fully secured.
        /// </summary>
        ValidateAllCalls = 2,
    }
}
