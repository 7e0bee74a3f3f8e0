/*
 * Maps user groups by mail domain and by group name, using rows from a cached group list and
 * skipping rows whose fifth or sixth column equals 1. SetUserGroups replaces and stores that list,
 * rebuilds both lookup tables, reassigns every directory user's group ID by mailbox domain, and
 * then reloads filter configuration.
 */
using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using System.ServiceProcess;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.UserDirectory
{
	public class UserGroup : IUserGroup
	{

		private static IUserGroup _instance;
		
		public const int USERGROUPID_UNKNOWN = -2;
		private UserGroupListEx _userGroupList;
		private readonly object SyncObject = new object ();
		private Hashtable _userGroupsByDomain = new Hashtable();
		private Hashtable _userGroupsByGroupName = new Hashtable();
		public static IUserGroup Current
		{
			get
			{
				if (_instance == null)
					_instance = new UserGroup();
				
				return _instance;
			}
		}

		/// <summary>
		/// The constructor also replaces the shared instance that Current returns.
		/// </summary>
		public UserGroup()
		{
			_instance = this;
			Initialize();
		}

		private void Initialize()
		{
			_userGroupsByDomain.Clear();
			_userGroupsByGroupName.Clear();
			DataSet ds = GetUserGroups();
			if (ds != null && ds.Tables.Count != 0)
			{
				int i;
				string[] domains, groups;
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					// A row whose value is 1 in either column 4 or column 5 is left out of both
					// lookups.
					if (Convert.ToInt32(row[4]) != 1 && Convert.ToInt32(row[5]) != 1)
					{
						i = Convert.ToInt32(row[0]);
						// Column 2 holds domains separated by semicolons and is lowercased, so
						// "A.com;B.com" gives keys "a.com" and "b.com"; a domain listed in a later
						// row overwrites the earlier group ID.
						domains = Convert.ToString(row[2]).ToLower().Split(';');
						foreach (string domain in domains)
						{
							_userGroupsByDomain[domain] = i;
						}
						groups = Convert.ToString(row[3]).ToLower().Split(';');
						foreach (string group in groups)
						{
							_userGroupsByGroupName[group] = i;
						}
					}
				}
			}
		}

		/// <summary>
		/// This is called in UserGroup.SetUserGroups()
		/// </summary>
		public void UpdateUserUserGroupIDs ()
		{
			DataSet ds = GetUserGroups();
			if (ds != null && ds.Tables.Count != 0)
			{
				IUser[] users = EngineBase.Current.UserDirectory.AllUsers;
				ActiveDirectoryUser adu;
				
				foreach (IUser user in users)
				{
					// This cast throws unless every user in the directory is an
					// ActiveDirectoryUser.
					adu = (ActiveDirectoryUser) user ;
					// Every user is reset to -1 first, so users whose domain matches no row end up
					// with -1.
					adu.SetUserGroupID(-1, false);
				}
				int i;
				string[] domains;
				ActiveDirectoryUser converted_user;
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					if (Convert.ToInt32(row[4]) != 1 && Convert.ToInt32(row[5]) != 1)
					{
						i = Convert.ToInt32(row[0]);
						domains = Convert.ToString(row[2]).ToLower().Split(';');
						foreach (string domain in domains)
						{
							foreach (IUser user in users)
							{
								converted_user = (ActiveDirectoryUser) user;
								if (converted_user.MailboxDomainName.ToLower ().Equals (domain))
								{
									converted_user.SetUserGroupID(i, false);
								}
							}
						}
					}
				}
				IDataManager.Current.ReloadUserCache ();
			}

		}

		private void UpdateFilterConfigurations ()
		{
			EngineBase.Current.ReloadFilterConfiguration ();
		}

		public int GetUserGroupFromPrimaryEmail(string primaryEmail)
		{
			
			int indexOfDomain;
			string domain;
			
			lock (SyncObject)
			{
				indexOfDomain = primaryEmail.IndexOf ('@');
				if (indexOfDomain != -1)
				{
					domain = primaryEmail.Substring (indexOfDomain+1).ToLower ();
					return GetUserGroupFromDomain (domain);
				}
				else
				{
					return -1;
				}
			}
		}

		public int GetUserGroupFromDomain (string domain)
		{
			lock (SyncObject)
			{
				// Keys are stored in lowercase and this method does not lowercase its input, so a
				// mixed-case domain finds nothing here.
				if (_userGroupsByDomain.ContainsKey(domain))
					return Convert.ToInt32(_userGroupsByDomain[domain]);
				else
					return -1;
			}
		}

		public int GetUserGroupByGroupMembership(string username)
		{
			return -1;
		}

		public int GetUserGroupByUniqueID(string uniqueID)
		{
			IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID (uniqueID, false);
			if (user != null)
			{
				return user.UserGroupID;
			}
			else
			{
				return IDataManager.Current.GetUserGroupIDById (uniqueID);
			}
		}

		public UserGroupListEx GetUserGroups ()
		{
			// The list is fetched once and then reused until SetUserGroups replaces it.
			if (_userGroupList == null)
			{
				_userGroupList = IDataManager.Current.GetUserGroups();
			}
			return _userGroupList;

		}

		public void SetUserGroups(UserGroupListEx ds)
		{
			lock (SyncObject)
			{
				// The cache is set first so that Initialize and UpdateUserUserGroupIDs, which both
				// call GetUserGroups, read the new list rather than the old one.
				_userGroupList = ds;
				IDataManager.Current.SetUserGroups(ds);
				Initialize();
				UpdateUserUserGroupIDs ();
				UpdateFilterConfigurations ();
			}
		}

	}
}
