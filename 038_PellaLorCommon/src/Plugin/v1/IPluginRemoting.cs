/*
 * Remote calls into plug-in methods by module GUID and method name, and reads of a usergroup's
 * users and of the usergroup list.
 */
#region Imports

using System;
using PellaLor.Common.Plugin.v1.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1
{
    public interface IPluginRemoting
    {
        object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);

        /// <summary>
        /// Unlike the call above, this takes no returnValueExpected flag.
        /// </summary>
        object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID,
                                            MailDirectionEnum mailDirection, string methodName, object[] parameters);

        PluginUserList GetPluginUserList(Guid usergroupID);

        IPluginUsergroupList GetPluginUsergroupList();
    }
}
