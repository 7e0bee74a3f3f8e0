/*
 * Declares how a user group ID is found, by primary email, domain, unique ID or group membership,
 * and how the group list is read, saved and applied to users.
 */
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IUserGroup.
	/// </summary>
	public interface IUserGroup
	{
        int GetUserGroupFromPrimaryEmail(string primaryEmail);
        int GetUserGroupFromDomain(string domain);
        int GetUserGroupByUniqueID(string uniqueID);
        int GetUserGroupByGroupMembership(string username);

		UserGroupListEx GetUserGroups();
		void SetUserGroups(UserGroupListEx ds);
        void UpdateUserUserGroupIDs();
	}
}
