/*
 * Base for web method handlers supplied by plugins. It gives them static access to the server
 * interaction and the plugin user list through delegates set with InitializeInteraction. Static
 * fields exist per closed generic type, so each pair of type arguments has its own delegates.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.WebMethods;
using PellaLor.Common.Web.Administration;

namespace PellaLor.Common.Web.Plugins
{
    public abstract class PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : WebMethodRequestHandler<TREQUESTCONTEXT>, IPluginWebMethodHandler 
        where TREQUESTCONTEXT : RequestHandlerContext
        where TADMININTERACTION : IAdminInteraction
    {

        #region static fields & properties
        static Func<TADMININTERACTION> _adminInteractionFunc;
        static Func<PluginUserList> _pluginUserListFunc;

        protected static PluginUserList GetUserList()
        {
            // Calls the delegate on every access. Until InitializeInteraction runs, the field is
            // null and this throws NullReferenceException.
            return _pluginUserListFunc();
        }

        protected static TADMININTERACTION ServerInteraction
        {
            get
            {
                return _adminInteractionFunc();
            }
        }

        /// <summary>
        /// Both delegates are replaced together; passing null for either makes the matching getter
        /// throw.
        /// </summary>
        public static void InitializeInteraction(Func<TADMININTERACTION> adminInteractionFunc, Func<PluginUserList> pluginUserListFunc)
        {
            _adminInteractionFunc = adminInteractionFunc;
            _pluginUserListFunc = pluginUserListFunc;
        }

        #endregion

        #region Constructors and deconstructors

        protected PluginWebMethodHandler()
        {
        }

        #endregion

        #region Abstract Members

        /// <summary>
        /// Returns the GUID of modules supported by this
        ///  web method handler.
        /// </summary>
        public abstract Guid[] ModuleGuids { get; }

        #endregion
    }
}
