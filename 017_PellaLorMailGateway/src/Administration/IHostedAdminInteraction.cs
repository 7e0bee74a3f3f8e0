namespace PellaLor.MailGateway.Administration
{
    using System;
    using PellaLor.Common.UserDirectory;
    using PellaLor.MailGateway.Net.Routing;

    /// <summary>
    /// The trial methods return untyped arrays: index 0 is a bool success flag, index 1 an error or
    /// reason string, and on successful creation index 2 the new admin's username. Always read
    /// index 0 before index 2, which is absent on failure. The excludeUserIDInCheck arguments leave
    /// that one user out of duplicate checks, so editing a user does not clash with their own
    /// addresses.
    /// </summary>
    public interface IHostedAdminInteraction
    {
        /// <summary>
        /// Creates a trial solution using the given querystring.
        /// </summary>
        /// <param name="querystring">The details of the solution.</param>
        /// <returns>Returns an array of objects; the first is a boolean indicating whether
        /// the operation was a success or not, the second is a string indicating an error.
        /// If the first param is True, there should be another parameter following that contains
        /// the username of the admin that is created.</returns>
        object[] CreateHostedTrialSolution(string querystring);

        /// <summary>
        /// Validates the data provided for a trial solution.
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns>Returns an array of objects - the first entry is boolean that
        /// will determine if the solution can be created - the second entry is
        /// a msg that will be returned to the website stating why it cannot be created.</returns>
        object[] ValidateTrialSolutionDataForCreation(string querystring);

        /// <summary>
        /// Checks to see if an email address already exists.
        /// </summary>
        /// <param name="emailAddr">Email Address to check for.</param>
        /// <param name="excludeUserIDInCheck">
        /// ID of a user to exclude in the check. This allows us to use it when
        /// editing a user as well.
        /// </param>
        /// <returns>True if it exists, false if it does not.</returns>
        bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck);

        /// <summary>
        /// Used from a webpage to query the UD to see if any of the addresses
        /// in the list are already in use by other users.
        /// </summary>
        /// <param name="smtpAddresses">Addresses to search for.</param>
        /// <param name="excludeUserIDInCheck">User to exclude in the check - useful if
        /// editing an existing users addresses.</param>
        /// <returns>Returns an array of addresses currently in use by other users.</returns>
        string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck);

        /// <summary>
        /// Validates a username to see if it meets all the requirements.
        /// </summary>
        /// <param name="username">Username to check.</param>
        /// <param name="excludeUserIDInCheck">Guid of user to potentially exclude from search.
        /// Only useful if editing an existing user.</param>
        /// <returns>True if validates, false otherwise.</returns>
        bool ValidateUsername(string username, Guid excludeUserIDInCheck);

        /// <summary>
        /// Enables clients (mainly the website) to log information to the events folder
        /// if there is something bad going on in the automated solutions.
        /// </summary>
        /// <param name="logType">Type of log.</param>
        /// <param name="logMessage">Message for log.</param>
        void LogActivity(int logType, string logMessage);

        /// <summary>
        /// Returns the new group's Guid; its routing entry is supplied at creation rather than
        /// afterwards.
        /// </summary>
        Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data);

        /// <summary>
        /// Needs both the usergroup and a mailbox ID.
        /// </summary>
        void LoginUsergroup(Guid usergroupID, Guid mailboxID);
    }
}
