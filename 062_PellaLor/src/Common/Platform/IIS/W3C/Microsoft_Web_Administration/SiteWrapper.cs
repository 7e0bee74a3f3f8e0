/*
 * Wraps one site object handed out by SitesCollectionWrapper. It starts and stops the site through
 * the site's own Start and Stop methods and exposes its Name and its Applications collection.
 * Every member looks up its method or property by name through reflection each time it runs.
 * Applications returns an ApplicationCollectionWrapper over the site's collection, or null when
 * that collection is null.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;
using System;


namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.Site Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class SiteWrapper : WrappedObject
    {
        static SiteWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal SiteWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        /// <summary>
        /// Site::Stop Method Wrapper
        /// </summary>
        internal void Stop()
        {
            // Stop and Start take no arguments, so the lookup is by name alone and Invoke gets no
            // argument array.
            MethodInfo mi = GetMethodInfo("Stop");
            Invoke(mi);
        }

        /// <summary>
        /// Site::Start Method Wrapper
        /// </summary>
        internal void Start()
        {
            MethodInfo mi = GetMethodInfo("Start");
            Invoke(mi);
        }

        /// <summary>
        /// Site::Name Property Wrapper
        /// </summary>
        internal String Name
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("Name");
                // A null name comes back as an empty string through Convert.ToString.
                return Convert.ToString(GetPropertyValue(pi));
            }
        }

        /// <summary>
        /// Site::Applications Property Wrapper
        /// </summary>
        internal ApplicationCollectionWrapper Applications
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("Applications");
                object retval = GetPropertyValue(pi);
                // Null stays null instead of being wrapped, so callers must check before using the
                // wrapper.
                if (retval == null)
                {
                    return null;
                }

                return new ApplicationCollectionWrapper(retval);
                
            }
        }
    }
}
