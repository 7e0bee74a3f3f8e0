/*
 * Reads an application's Path and ApplicationPoolName by reflection on the object that
 * ApplicationCollectionWrapper.CreateWrappedObject hands in. Each getter looks up its property by
 * name on every call and converts the value to a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;


namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.Application Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class ApplicationWrapper : WrappedObject
    {
        static ApplicationWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        /// <summary>
        /// Application::Path Property Wrapper
        /// </summary>
        internal String Path
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("Path");
                // Convert.ToString turns a null value into an empty string, so callers get ""
                // rather than null.
                return Convert.ToString(GetPropertyValue(pi));
            }
        }

        /// <summary>
        /// Application::ApplicationPoolName Property Wrapper
        /// </summary>
        internal String ApplicationPoolName
        {
            get
            {
                PropertyInfo pi = GetPropertyInfo("ApplicationPoolName");
                return Convert.ToString(GetPropertyValue(pi));
            }
        }
    }
}
