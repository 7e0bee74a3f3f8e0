/*
 * Declares the user directory module: search switches, user lookup by unique ID, username, mailbox
 * or public folder path, enabled counts, credential checks, administration status and logon.
 */
using PellaLor.Enterprise;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IUserDirectory.
	/// </summary>
	public interface IUserDirectory : IModule, ICaching, IConfigurable
	{
		bool DisableSearchForPublicFolders { get;set;}
		bool DisableSearchForDistributionGroups { get;set;}
		bool IncludeUser(IUser user);
		void SetWebDAVCredentials(string domain, string username, string password);
		void RebuildPublicFolderPaths(string storePath);
		IUser[] AllUsers { get; }
		int FilterEnabledUsers{get;}
		int AntivirusEnabledUsers{get;}

        /// <summary>
        /// Read-only indexer keyed by mailbox username, mailbox domain and USER_TYPE together.
        /// </summary>
        IUser this[string mailboxUsername, string mailboxDomainName, USER_TYPE userType]
        {
            get;
        }

        IUser GetUserFromUniqueID(string uniqueID);
        IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown);
        /// <summary>
        /// The overloads add searchIfNotknown and then addToCache, and the one-argument form leaves
        /// both choices to the implementation.
        /// </summary>
        IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown, bool addToCache);
        IUser GetUserFromUsername(string username);

        bool ValidateCredentials(string username, string password, string domain);
		IUser GetUserFromPublicFolderPath(string path);
        bool SMTPAddressExists(string emailAddress);
        /// <summary>
        /// ERROR (-1) and UNKNOWN (0) are separate from ALLOWED (1) and DISALLOWED (2), so a test
        /// for access must check ALLOWED.
        /// </summary>
        ADMINISTRATION_STATUS GetAdministrationStatus(string username);
        LogonUserInformation LogonUser(string username, string password, string domain);
    }
}
