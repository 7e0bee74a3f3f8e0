using System;

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public static class PluginUsergroupConstants
    {
        /// <summary>
        /// The ID that stands for all usergroups together: a user list of this ID holds every user.
        /// </summary>
        public static readonly Guid GLOBAL_USERGROUPID = new Guid("{3C9A27E4-5D60-4B8F-A1C2-7E0D94B3F512}");

        /// <summary>
        /// The ID of the usergroup that exists from the start and takes every user not placed in
        /// another usergroup.
        /// </summary>
        public static readonly Guid DEFAULT_USERGROUPID = new Guid("{6F1E0C52-8B1D-4C3A-9E57-2D4B8A0F1C01}");
    }
}
