/*
 * Maps mail domains to user-group IDs and keeps every user's UserGroupID in step with the stored
 * user-group list. GetUserGroups loads the list from IDataManager.Current once and caches it.
 * Initialize turns the list's rows into lower-case domain and group-name lookup tables, and
 * UpdateUserUserGroupIDs pushes the same rows onto every user. SetUserGroups replaces the cached
 * list, saves it, reruns both steps and reloads the filter configuration, all under SyncObject. A
 * single shared instance is reached through Current.
 */
using System;
using System.Collections;
using System.Data;

namespace PellaLor.Enterprise.UserDirectory
{
	public class UserGroup : IUserGroup
	{
        public UserGroup()
        {
            // Each construction replaces the shared instance, and the instance is registered
            // before loading starts.
            _instance = this;
            Initialize();
        }

        private void Initialize()
        {
            // Populate the dictionaries with data from the database
            this._userGroupsByDomain.Clear();
            this._userGroupsByGroupName.Clear();

            System.Data.DataSet ds = this.GetUserGroups();
            if (ds != null)
            {
                if (ds.Tables.Count != 0)
                {
                    // Row layout as used here: column 0 is the group ID, column 2 a ';'-separated
                    // domain list, column 3 a ';'-separated group-name list, and columns 4 and 5
                    // mark rows to skip when either equals 1.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Only add non-default domains and non-default user groups..
                        if ((Convert.ToInt32(row[4]) != 1)
                            && (Convert.ToInt32(row[5]) != 1)) // Exclude default domains/user groups
                        {// Exclude default domains/user groups

                            int userGroupID = Convert.ToInt32(row[0]);

                            // Convert the domain names to Hastable entries
                            string[] domains = Convert.ToString(row[2]).ToLower().Split(';');
                            foreach (string domain in domains)
                            {
                                this._userGroupsByDomain[domain] = userGroupID;
                            }

                            string[] groups = Convert.ToString(row[3]).ToLower().Split(';');
                            foreach (string group in groups)
                            {
                                this._userGroupsByGroupName[group] = userGroupID;
                            }
                        }
                    }
                }
            }
        }

        public void UpdateUserUserGroupIDs()
        {
            System.Data.DataSet ds = this.GetUserGroups();
            if (ds != null)
            {
                if (ds.Tables.Count != 0)
                {
                    // Reset UserGroupID property for all users
                    IUser[] allUsers = EngineBase.Current.UserDirectory.AllUsers;
                    foreach (IUser u in allUsers)
                    {
                        ActiveDirectoryUser user = (ActiveDirectoryUser)u;
                        // Cleared without a cache reload; the single ReloadUserCache at the end
                        // covers all changes.
                        user.SetUserGroupID(-1, false);
                    }

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Only add non-default domains...
                        if ((Convert.ToInt32(row[4]) != 1)
                            && (Convert.ToInt32(row[5]) != 1)) // Exclude default domains/user groups
                        {// Exclude default domains/user groups
                            int userGroupID = Convert.ToInt32(row[0]);

                            // Set UserGroupID property on all users defined
                            // in the User Group's domain list.
                            string[] domains = Convert.ToString(row[2]).ToLower().Split(';');
                            foreach (string domain in domains)
                            {
                                foreach (IUser us in allUsers)
                                {
                                    ActiveDirectoryUser user = (ActiveDirectoryUser)us;
                                    // Users match on their lower-cased mailbox domain. A user
                                    // whose domain appears in several rows ends with the last
                                    // row's ID, and a user matching no row keeps -1.
                                    if (user.MailboxDomainName.ToLower().Equals(domain))
                                    {
                                        user.SetUserGroupID(userGroupID, false);
                                    }
                                }
                            }
                        }
                    }

                    IDataManager.Current.ReloadUserCache();
                }
            }
        }

        private void UpdateFilterConfigurations()
        {
            // Should reset user group configurations as well
            EngineBase.Current.ReloadFilterConfiguration();
        }
		#region IUserGroup members
		public static IUserGroup Current 
        {
            get
            {
			    if(_instance == null)
			    {
				    _instance = new UserGroup();
			    }
			    return _instance;
            }
		}

		/// <summary>
		/// Get userGroup from a mailboxes primary smtp address emaildomain.
		/// </summary>
		/// <remarks>
		/// Is thread safe.
		/// </remarks>
		/// <param name="primaryEmail"></param>
		/// <returns></returns>
		public int GetUserGroupFromPrimaryEmail(string primaryEmail)
		{
			lock(SyncObject)
			{
				int index   = primaryEmail.IndexOf('@');
				if (index != -1)
				{
					string mailDomain = primaryEmail.Substring(index + 1).ToLower();
					return this.GetUserGroupFromDomain(mailDomain);
				}
				else 
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Get userGroup from a maildomain.
		/// </summary>
		/// <remarks>
		/// Is thread safe.
		/// </remarks>
		/// <param name="domain"></param>
		/// <returns></returns>
		public int GetUserGroupFromDomain(string domain)
		{
			lock(SyncObject)
			{
                // Keys are lower-case, so callers must pass a lower-cased domain; an unknown
                // domain gives -1.
                if (this._userGroupsByDomain.ContainsKey(domain))
                {
                    return Convert.ToInt32(this._userGroupsByDomain[domain]);
                }
                else
                {
                    return -1;
                }
			}
		}

		public int GetUserGroupByGroupMembership(string username)
		{
			return -1;
		}

		public int GetUserGroupByUniqueID(string uniqueID)
		{
			// Prefers the in-memory user; only a user not found there falls back to a store lookup
			// by ID.
			IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID(uniqueID, false);
			if (user != null)
			{
				return user.UserGroupID;
			}
			else
			{
				return IDataManager.Current.GetUserGroupIDById(uniqueID);
			}
		}


		/// <summary>
		/// GetUserGroups
		/// </summary>
		/// <returns></returns>
		public PellaLor.Enterprise.Data.UserGroupListEx GetUserGroups()
		{
			// Loaded once and then reused until SetUserGroups replaces it.
			if (_userGroupList == null)
			{
				_userGroupList = IDataManager.Current.GetUserGroups();
			}
			return _userGroupList;
		}

		/// <summary>
		/// Set UserGroups
		/// </summary>
		/// <param name="ds"></param>
		public void SetUserGroups(PellaLor.Enterprise.Data.UserGroupListEx ds)
		{
			lock(SyncObject)
			{
				// The cache is replaced first because Initialize and UpdateUserUserGroupIDs both
				// read the list through GetUserGroups; running them earlier would rebuild from the
				// old list.
				_userGroupList = ds; 
				IDataManager.Current.SetUserGroups(ds);
                Initialize();
                this.UpdateUserUserGroupIDs();
                this.UpdateFilterConfigurations();
			}
		}

		#endregion
		#region private fields
		private static IUserGroup _instance = null;
		private readonly object SyncObject = new object();
		private Hashtable _userGroupsByDomain = new Hashtable();
        private Hashtable _userGroupsByGroupName = new Hashtable();
		private PellaLor.Enterprise.Data.UserGroupListEx _userGroupList = null;
		/// <summary>
		/// Kept separate from -1, which the lookups here return when no group matches.
		/// </summary>
		public const int USERGROUPID_UNKNOWN = -2;

		#endregion
	}
}
