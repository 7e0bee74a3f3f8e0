using System;
using System.DirectoryServices;

namespace PellaLor.Enterprise.Common
{
	/// <summary>
	/// The Active Directory checks of the post-installation program: whether an account signs in with its password, and
	/// a user's membership of a group (found by name in the domain), which it adds.
	/// </summary>
	internal static class ActiveDirectoryHelper
	{
		/// <summary>Whether the domain accepts the account with the password.</summary>
		public static bool UserExists(string username, string password, string domain)
		{
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, domain + "\\" + username, password))
				{
					return entry.NativeObject != null;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool IsADUserInGroup(string username, string groupname)
		{
			using (DirectoryEntry group = Find("(&(objectClass=group)(sAMAccountName=" + groupname + "))"))
			using (DirectoryEntry user = Find("(&(objectClass=user)(sAMAccountName=" + username + "))"))
			{
				return group != null && user != null && group.Properties["member"].Contains(user.Properties["distinguishedName"].Value);
			}
		}

		public static void AddADUserToGroup(string username, string groupname)
		{
			using (DirectoryEntry group = Find("(&(objectClass=group)(sAMAccountName=" + groupname + "))"))
			using (DirectoryEntry user = Find("(&(objectClass=user)(sAMAccountName=" + username + "))"))
			{
				if (group == null || user == null)
				{
					throw new ArgumentException("No such user or group: " + username + ", " + groupname);
				}
				group.Properties["member"].Add(user.Properties["distinguishedName"].Value);
				group.CommitChanges();
			}
		}

		private static DirectoryEntry Find(string filter)
		{
			using (DirectorySearcher searcher = new DirectorySearcher(filter))
			{
				SearchResult result = searcher.FindOne();
				return result == null ? null : result.GetDirectoryEntry();
			}
		}
	}
}
