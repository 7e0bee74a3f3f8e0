/*
 * A plug-in with settings of type TSETTINGS that is also distributed and cluster aware, and can be
 * called by method name with an array of arguments.
 */
#region Imports

using System;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;

#endregion

namespace PellaLor.Common.Plugin.v1.Client
{
    public interface IDistributedPlugin<TSETTINGS> : IPlugin<TSETTINGS>,
                                                     IDistributedObject,
                                                     IClusterAwareObject where TSETTINGS : ISettings
    {
        object PluginMethodInvocation(String methodName, object[] parameters, bool returnValueExpected);
    }
}
