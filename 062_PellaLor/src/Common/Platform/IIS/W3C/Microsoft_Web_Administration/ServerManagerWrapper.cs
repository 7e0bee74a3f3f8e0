/*
 * Creates the root ServerManager object by reflection and leads to the other wrappers. Sites and
 * ApplicationPools wrap its collections, whose items become SiteWrapper and
 * ApplicationPoolWrapper, and CommitChanges saves pending configuration changes. Of the wrappers
 * here, it is the only one that derives from DisposableWrappedObject.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.ServerManager Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class ServerManagerWrapper : DisposableWrappedObject
    {
        static ServerManagerWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        public ServerManagerWrapper()
        {
            // The type is resolved from the Microsoft.Web.Administration assembly found in the
            // global assembly cache, so the class needs no compile-time reference to it.
            _wrappedType = AdministrationLoader.GetType(
                "Microsoft.Web.Administration.ServerManager",
                PellaLor.Common.Reflection.GAC.AssemblyCacheEnumEx.GetAssembly("Microsoft.Web.Administration")
                );
            // Activator.CreateInstance runs ServerManager's parameterless constructor. The base
            // fields are set directly here because no object is passed to a base constructor.
            _wrappedObject = Activator.CreateInstance(_wrappedType);
        }


        /// <summary>
        /// ServerManager::ApplicationPools Property Wrapper.
        /// The application pools configured on the server.
        /// </summary>
        internal ApplicationPoolCollectionWrapper ApplicationPools
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("ApplicationPools");
                object retval = GetPropertyValue(pi);
                // A null collection gives a null wrapper instead of one that wraps null. Sites
                // below follows the same rule.
                if (retval == null)
                {
                    return null;
                }

                return new ApplicationPoolCollectionWrapper(retval);
            }
        }

        /// <summary>
        /// ServerManager::sites Property Wrapper.
        /// The web sites that are available to match Web requests.
        /// </summary>
        internal SitesCollectionWrapper Sites
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("Sites");
                object retval = GetPropertyValue(pi);
                if (retval == null)
                {
                    return null;
                }

                return new SitesCollectionWrapper(retval);
            }
        }

        /// <summary>
        /// ServerManager::CommitChanges Method Wrapper.
        /// 
        /// Saves the pending configuration changes.
        /// </summary>
        internal void CommitChanges()
        {
            MethodInfo mi = GetMethodInfo("CommitChanges");
            // The change is saved only when this is called; nothing else in these wrappers
            // commits.
            Invoke(mi);
        }
    }
}
