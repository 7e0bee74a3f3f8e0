using System;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The service side of a plug-in administration control: the page that hosts the control hands
    /// it the administration interface it is connected with (its remoting handle), and the control
    /// asks the service through it.
    /// </summary>
    public sealed class AdministrationServerInteraction
    {
        #region Properties

        /// <summary>
        /// The administration interface of the service (the site's IPC client of it).
        /// </summary>
        public IPluginRemoting RemotingHandle
        {
            get { return _remotingHandle; }
            set { _remotingHandle = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The users of the user group (of all user groups for the global user group).
        /// </summary>
        public PluginUserList GetPluginUserList(Guid usergroupID)
        {
            return _remotingHandle.GetPluginUserList(usergroupID);
        }

        /// <summary>
        /// The user name of the user among the users of the user group, or null when the user is not
        /// one of them.
        /// </summary>
        public string GetUserName(Guid uniqueUserID, Guid usergroupID)
        {
            PluginUserList users = GetPluginUserList(usergroupID);
            IPluginUser user = users == null ? null : users.GetUser(uniqueUserID);
            return user == null ? null : user.Username;
        }

        #endregion

        #region Fields

        private IPluginRemoting _remotingHandle;

        #endregion
    }
}
