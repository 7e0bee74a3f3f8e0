/*
 * Base for handlers that answer named web methods with JSON. It requires authentication, turns
 * caching off and sets the JSON content type. Each subclass lists the method names it serves.
 */
using System;

namespace PellaLor.Common.Web.WebMethods
{
    /// <summary>
    /// Handles all webmethods. You can define subclasses if you wish to support in different Modules.
    /// </summary>
    public abstract class WebMethodRequestHandler<TREQUESTCONTEXT> : BaseRequestHandler<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and Destructors

        protected WebMethodRequestHandler()
        {
        }

        #endregion Constructors and Destructors

        #region Properties

        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsCaching
        {
            get
            {
                return false;
            }
        }

        protected override String DefaultContentType
        {
            get
            {
                return "application/json";
            }
        }

        #endregion Properties

        /// <summary>
        /// Each subclass returns the web method names it handles, in the way PluginWebMethodHandler
        /// subclasses return ModuleGuids.
        /// </summary>
        public abstract String[] SupportedWebMethodNames { get; }
    }
}
