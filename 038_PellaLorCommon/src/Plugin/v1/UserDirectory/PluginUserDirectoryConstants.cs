/*
 * Event tag strings for user directory changes: users deleted, a user changed, users merged and a
 * user logged in.
 */
namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public static class PluginUserDirectoryConstants
    {
        /// <summary>
        /// Each value is the constant's name without the EVENTTAG_ prefix and without underscores.
        /// </summary>
        public const string EVENTTAG_USERDIRECTORY_DELETE_USERS = "USERDIRECTORYDELETEUSERS";
        public const string EVENTTAG_USERDIRECTORY_CHANGE_USER = "USERDIRECTORYCHANGEUSER";
        public const string EVENTTAG_USERDIRECTORY_MERGE_USERS = "USERDIRECTORYMERGEUSERS";
        public const string EVENTTAG_USERDIRECTORY_USER_LOGGED_IN = "USERDIRECTORYUSERLOGGEDIN";
    }
}
