/*
 * Declares the services a host offers enterprise plugins: product key validation, user and
 * usergroup lookup, the plugin service manager, mail sending, and calling a named method on
 * another module by its GUID. It is disposable, so whoever holds it disposes it when done.
 */
using System;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Plugin.v1.Server
{
    public interface IEnterprisePluginHost : IDisposable
    {
        bool ValidateProductKey(string productKey, int languageID, out string processResult);

        PluginUserList GetUserList();
        PluginUserList GetUserList(Guid usergroupID);
        IPluginUsergroupList UsergroupList { get; }
        
        IPluginServiceManager PluginServiceManager { get; }

        /// <summary>
        /// The mail arrives either as a raw stream or as an IPluginMail object; both overloads also
        /// take the sending plugin and a processing type.
        /// </summary>
        bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender)
            where TSETTINGS : ISettings;

        bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPlugin<TSETTINGS> sender)
            where TSETTINGS : ISettings;

        object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);
    }
}
