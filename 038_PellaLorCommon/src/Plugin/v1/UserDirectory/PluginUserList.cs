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
