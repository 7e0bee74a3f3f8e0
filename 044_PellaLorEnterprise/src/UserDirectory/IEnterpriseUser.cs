/*
 * Combines the solution and plugin user contracts with persistence and enterprise settings: state,
 * security type, two policy GUIDs, language ID and usergroup ID.
 */
using System;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Interface that a user of the UserDirectory needs to implement
    /// </summary>
    public interface IEnterpriseUser : ISolutionUser, IPluginUser
    {
        #region Functions

        void SaveToStore();
        /// <summary>
        /// The flag chooses whether saving also reloads the user cache; the parameterless overload
        /// leaves that choice to the implementation.
        /// </summary>
        void SaveToStore(bool reloadUserCache);
        void DeleteFromStore();
        
        #endregion

        #region Properties

        UserStateEnum UserState { get; set; }
        SecurityTypeEnum SecurityType { get; set; }

        Guid PolicyGUID { get; set; }
        Guid UserConfigurationPolicyGUID { get; set; }

        int LanguageID { get; set; }

        Guid UsergroupID { get; set; }
        
        #endregion
    }
}
