namespace PellaLor.SMTP.Administration.Controls
{
    /// <summary>
    /// What the signed-in user of this session may do, as the user group dialog asks before it builds, fills and saves
    /// itself: administer (a solution or user group administrator, the session's security type that the pages' own
    /// administration state reads). Every caller passes false for each flag: the answer alone, nothing thrown or shown.
    /// </summary>
    internal static class AppSessionInfo
    {
        internal static bool HasPermissionToGenerator(bool showMessage, bool redirect = false, bool throwException = false)
        {
            return SMTPSecurityManager.IsAdministrationAllowed;
        }

        internal static bool HasPermissionToEditConfiguration(bool showMessage)
        {
            return SMTPSecurityManager.IsAdministrationAllowed;
        }
    }

    /// <summary>
    /// The user directory types under the names the user group dialog compares the installation's "UserDirectoryType"
    /// column with (the values of the SMTP edition's UserDirectoryTypeEnum, which the service writes there).
    /// </summary>
    internal static class UserDirectoryTypeConstants
    {
        internal enum UserDirectoryType : byte
        {
            DatabaseDirectory = PellaLor.SMTP.UserDirectory.UserDirectoryTypeEnum.DatabaseDirectory,
            ActiveDirectory = PellaLor.SMTP.UserDirectory.UserDirectoryTypeEnum.ActiveDirectory
        }
    }
}
