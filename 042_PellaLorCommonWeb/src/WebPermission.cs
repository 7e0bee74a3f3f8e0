namespace PellaLor.Common.Web
{
    /// <summary>
    /// The access codes of the administration site's own parts (the master page's header, scripts and menu, the
    /// latest news).
    /// </summary>
    public static class WebPermission
    {
        /// <summary>
        /// The access codes a part of the site asks for.
        /// </summary>
        public enum AccessCodeEnum
        {
            /// <summary>The general access to the site that every request has; the pages check their users themselves.</summary>
            General_BasicGeneralAccess = 0
        }

        /// <summary>
        /// Tells whether the current request has the access of the code.
        /// </summary>
        public static bool HasAccessCode(AccessCodeEnum accessCode)
        {
            return accessCode == AccessCodeEnum.General_BasicGeneralAccess;
        }
    }
}
