/*
 * Abstract base for an HTTP handler factory whose subclasses supply GetHandler, with static
 * helpers that check whether the fixed handler path is mapped in the httpHandlers config section.
 * EnsureHandlerFactory throws when IsRegistered is false. IsRegistered keeps the lookup result in
 * the application cache when a request context exists and otherwise recomputes it on every call.
 * DetermineIsRegistered uses reflection to call the section's FindMapping for a GET request. When
 * that method is absent, it scans the section's handler list instead.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.Caching;
namespace PellaLor.Enterprise.Web.Controls
{
    public abstract class GenericHTTPHandlerFactory : IHttpHandlerFactory
    {
        // Class Methods
        public abstract IHttpHandler GetHandler(System.Web.HttpContext context, String requestType, String url, String pathTranslated);

        /// <summary>
        /// Nothing is done on release: handlers returned by GetHandler are not tracked here.
        /// </summary>
        public void ReleaseHandler(IHttpHandler handler)
        {
        }

		public static void EnsureHandlerFactory()
        {
            if (!IsRegistered)
            {
                throw new System.ApplicationException("The '" + HandlerName + "' IHttpHandlerFactory must be registered with web.config.");
            }
        }

        // Class Properties
        private static Boolean IsRegistered
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return DetermineIsRegistered();

                String cacheKey = "IHttpHandlerFactory Installed " + HandlerName;
                // The result is cached as a boxed Boolean with no expiry, so a later config change
                // is seen only after the cache entry goes away.
                if (context.Cache[cacheKey] == null)
                    context.Cache.Insert(cacheKey, DetermineIsRegistered());

                return (Boolean)context.Cache[cacheKey];
            }
        }

        private static Boolean DetermineIsRegistered()
        {
            object httpHandlersSection = HttpContext.GetAppConfig("system.web/httpHandlers");
            if (httpHandlersSection == null)
                return false;

            // Public and non-public instance methods are both searched, so an internal FindMapping
            // is still found.
            MethodInfo mapping = httpHandlersSection.GetType().GetMethod("FindMapping", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (mapping == null)
            {
                // Mono's section has no FindMapping: its public list of handlers is looked through
                foreach (System.Web.Configuration.HttpHandlerAction action in ((System.Web.Configuration.HttpHandlersSection)httpHandlersSection).Handlers)
                    if (action.Path == HandlerName && (action.Verb == "*" || Array.IndexOf(action.Verb.Split(','), "GET") != -1))
                        return true;
                // Reached when no entry has exactly this path and a verb of "*" or a comma-split
                // list holding "GET": "GET,POST" matches, but "POST, GET" splits into "POST" and "
                // GET" and does not.
                return false;
            }

            // The arguments are the verb "GET" and the handler path, and a null result means no
            // mapping applies.
            Object mappingNode = mapping.Invoke(httpHandlersSection, new Object[] { "GET", HandlerName });
            if (mappingNode == null)
                return false;

            PropertyInfo types = mappingNode.GetType().GetProperty("Path", BindingFlags.NonPublic | BindingFlags.Instance);
            if (types == null)
                return false;

            String typesName = types.GetValue(mappingNode, null) as String;
            if (typesName == null)
                return false;
            // The comparison is exact and case-sensitive, so a returned mapping whose Path is
            // "*.axd" counts as not registered.
            if (typesName != HandlerName)
                return false;

            return true;
        }

		public static String HandlerName
        {
			get { return "PellaLor.axd"; }
        }

		public static String HandlerNameKey
        {
			get { return "PellaLor"; }
        }
    }
}
