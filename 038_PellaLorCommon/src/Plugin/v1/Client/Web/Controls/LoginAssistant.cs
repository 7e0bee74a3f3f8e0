using System;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Builds the address of the administration that logs a user in without asking for the
    /// password, as the links of the notification mails use it (for one, the quarantine's
    /// notification: the administration address and port, then this address). The login assistant
    /// URL rewrite of the administration reads the unique user ID back from it, sets the temporary
    /// login cookie of that user and redirects.
    /// </summary>
    public static class LoginAssistant
    {
        /// <summary>
        /// The page of the login assistant, relative to the administration's root.
        /// </summary>
        public const string LOGIN_ASSISTANT_PAGE = "LoginAssistant.aspx";

        /// <summary>
        /// The query string parameter that carries the unique user ID.
        /// </summary>
        public const string UNIQUE_USER_ID_PARAMETER = "u";

        /// <summary>
        /// Returns the address, relative to the administration's root, that logs in the given user.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID of the user to log in.</param>
        /// <returns>The relative address, for one "LoginAssistant.aspx?u=6d349eeb-3c6d-4700-ab92-54f59b219d2e".</returns>
        public static string AssistLoginOfUser(Guid uniqueUserID)
        {
            return LOGIN_ASSISTANT_PAGE + "?" + UNIQUE_USER_ID_PARAMETER + "=" + uniqueUserID.ToString("D");
        }

        /// <summary>
        /// The address a plug-in's URL rewrite sends a link of a mail to when the page it leads to needs
        /// the mailbox's user signed in: the login assistant's address for the user; the page the
        /// link leads to reads what the rewrite remembered once the user is signed in.
        /// </summary>
        /// <param name="page">The page of the administration the link leads to (for one "QuarantineUnlock").</param>
        /// <param name="uniqueUserID">The unique user ID of the user to log in.</param>
        public static string AssistLoginOfUser(string page, Guid uniqueUserID)
        {
            return AssistLoginOfUser(uniqueUserID);
        }
    }
}
