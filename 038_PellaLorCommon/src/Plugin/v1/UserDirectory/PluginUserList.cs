#region Imports

using System;
using System.Collections.Generic;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    /// <summary>
    /// A list of plug-in users, as the plug-in host hands it to plug-ins and the remoting interface
    /// hands it to the administration. Serializable, so it can cross the IPC boundary.
    /// </summary>
    [Serializable]
    public class PluginUserList : List<IPluginUser>
    {
        public PluginUserList()
        {
        }

        public PluginUserList(int capacity)
            : base(capacity)
        {
        }

        public PluginUserList(IEnumerable<IPluginUser> users)
            : base(users)
        {
        }

        /// <summary>
        /// Returns the user with the given unique ID, or null when the list does not hold it.
        /// </summary>
        public IPluginUser GetUser(Guid uniqueUserID)
        {
            for (int i = 0, c = Count; i != c; i++)
            {
                IPluginUser user = this[i];
                if (user != null && user.UniqueID == uniqueUserID)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// The number of users whose mails are filtered for spam, as the SMTP edition's user directory counts them
        /// for its licence.
        /// </summary>
        public uint FilterEnabledUsers
        {
            get { return CountUsers(PellaLor.Common.UserDirectory.UserStateEnum.FilterEnabled); }
        }

        /// <summary>
        /// The number of users whose mails are scanned for viruses.
        /// </summary>
        public uint AntivirusEnabledUsers
        {
            get { return CountUsers(PellaLor.Common.UserDirectory.UserStateEnum.AntivirusEnabled); }
        }

        private uint CountUsers(PellaLor.Common.UserDirectory.UserStateEnum state)
        {
            uint count = 0;
            foreach (IPluginUser user in this)
            {
                if (user != null && (user.UserState & state) == state)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the users of one usergroup; the global usergroup ID returns all users.
        /// </summary>
        public PluginUserList GetUsergroupUsers(Guid usergroupID)
        {
            if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                return new PluginUserList(this);
            }

            PluginUserList result = new PluginUserList();
            foreach (IPluginUser user in this)
            {
                if (user != null && user.UsergroupID == usergroupID)
                {
                    result.Add(user);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the users whose policy is the given policy.
        /// </summary>
        public PluginUserList GetPolicyUsers(Guid policyGUID)
        {
            PluginUserList result = new PluginUserList();
            foreach (IPluginUser user in this)
            {
                if (user != null && user.PolicyGUID == policyGUID)
                {
                    result.Add(user);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the users with the given unique IDs, in the order of this list.
        /// </summary>
        public PluginUserList GetUniqueIDUsers(IEnumerable<Guid> uniqueUserIDs)
        {
            HashSet<Guid> ids = new HashSet<Guid>(uniqueUserIDs);
            PluginUserList result = new PluginUserList();
            foreach (IPluginUser user in this)
            {
                if (user != null && ids.Contains(user.UniqueID))
                {
                    result.Add(user);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the users of this list but those with the given unique IDs.
        /// </summary>
        public PluginUserList Exclude(IEnumerable<Guid> uniqueUserIDs)
        {
            HashSet<Guid> ids = new HashSet<Guid>(uniqueUserIDs);
            PluginUserList result = new PluginUserList();
            foreach (IPluginUser user in this)
            {
                if (user != null && !ids.Contains(user.UniqueID))
                {
                    result.Add(user);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the user that has the e-mail address as its primary or one of its secondary
        /// addresses (case-insensitive), or null when no user of the list has it.
        /// </summary>
        public IPluginUser GetUserByEmailAddress(string emailAddress)
        {
            if (String.IsNullOrEmpty(emailAddress))
            {
                return null;
            }

            foreach (IPluginUser user in this)
            {
                if (user != null && PluginUserSearchHelper.HasEmailAddress(user, emailAddress))
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// The SMTP addresses of every user but the one of the unique ID.
        /// </summary>
        public List<string> GetAllSMTPAddressesExceptUniqueID(Guid uniqueID)
        {
            PluginUserList others = new PluginUserList();
            others.AddRange(FindAll(user => user != null && !user.UniqueID.Equals(uniqueID)));
            return others.GetAllSMTPAddresses();
        }

        /// <summary>
        /// Counts the users whose mails are filtered for spam and those whose mails are scanned for viruses.
        /// </summary>
        public void GetEnabledUsers(out uint enabledUsersSpam, out uint enabledUsersVirus)
        {
            enabledUsersSpam = 0;
            enabledUsersVirus = 0;
            foreach (IPluginUser user in this)
            {
                if (user == null)
                {
                    continue;
                }
                if ((user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.FilterEnabled) != 0)
                {
                    enabledUsersSpam++;
                }
                if ((user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.AntivirusEnabled) != 0)
                {
                    enabledUsersVirus++;
                }
            }
        }

        /// <summary>
        /// Returns a new list of the primary and secondary SMTP addresses of every user of this
        /// list, in the order of the users.
        /// </summary>
        public List<string> GetAllSMTPAddresses()
        {
            List<string> result = new List<string>();
            foreach (IPluginUser user in this)
            {
                if (user == null)
                {
                    continue;
                }
                if (!String.IsNullOrEmpty(user.PrimarySMTPAddress))
                {
                    result.Add(user.PrimarySMTPAddress);
                }
                if (user.SecondarySMTPAddresses != null)
                {
                    result.AddRange(user.SecondarySMTPAddresses);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the users whose field (the index of the search control's field,
        /// PluginUserSearchHelper.ConvertSearchFieldIndex) matches the search term in the way
        /// of whereType (PluginUserSearchHelper.WhereFieldEnum: equals, starts with, ends with, contains).
        /// </summary>
        public PluginUserList PerformSearch(int searchFieldIndex, int whereType, string searchTerm, bool ignoreCase)
        {
            PluginUserSearchHelper.SearchFieldTypeEnum searchField = PluginUserSearchHelper.ConvertSearchFieldIndex(searchFieldIndex);
            PluginUserList result = new PluginUserList();
            foreach (IPluginUser user in this)
            {
                if (user != null && PluginUserSearchHelper.IsMatch(user, searchField, (PluginUserSearchHelper.WhereFieldEnum)whereType, searchTerm, ignoreCase))
                {
                    result.Add(user);
                }
            }
            return result;
        }

        /// <summary>
        /// The search of the search controls, which name the kind of match by a byte; the matches as an array.
        /// </summary>
        public IPluginUser[] PerformSearch(int searchFieldIndex, byte whereType, string searchTerm, bool ignoreCase)
        {
            return PerformSearch(searchFieldIndex, (int)whereType, searchTerm, ignoreCase).ToArray();
        }

        /// <summary>
        /// Returns a new list holding a clone of every user, so changes to the copies do not reach
        /// the users of this list.
        /// </summary>
        public PluginUserList Clone()
        {
            PluginUserList result = new PluginUserList(Count);
            foreach (IPluginUser user in this)
            {
                result.Add(user == null ? null : user.Clone());
            }
            return result;
        }
    }
}
