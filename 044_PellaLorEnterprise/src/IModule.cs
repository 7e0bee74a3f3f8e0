using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// A module of the engine that users log in to (the user directories): a plug-in module with
    /// its names and GUID, and a login.
    /// </summary>
    public interface IModule : IPluginModule
    {
        /// <summary>
        /// Logs the user in to the module.
        /// </summary>
        /// <param name="logonInfo">Information about the logon method</param>
        /// <returns>object containing rights and user information</returns>
        LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo logonInfo);
    }
}
