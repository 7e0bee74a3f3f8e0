using System;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Dynamically loads Microsoft.Web.Administration.dll
    /// </summary>
    [ComVisible(false)]
    internal static class AdministrationLoader
    {
        /// <summary>
        /// Value indicating whether the assembly is loaded
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// static constructor for early loading
        /// </summary>
        static AdministrationLoader()
        {

        }

        /// <summary>
        /// Ensures that the Assembly 'Microsoft.Web.Administration' is loaded and all required classes are available
        /// </summary>
        internal static void EnsureLoad()
        {
            // The flag is not thread-safe, so concurrent first calls may both load the assembly.
            // The flag is set only after the load succeeds, so a failed load is tried again on the
            // next call.
            if (!_initialized)
            {
                AssemblyCacheEnumEx.GetAssembly("Microsoft.Web.Administration");
                _initialized = true;
            }
        }

        /// <summary>
        /// Gets a type from Microsoft.Web.Administration assembly
        /// </summary>
        /// <param name="namespaceAndClassname">The namespace and the class name</param>
        /// <param name="assembly">The assembly holding the type</param>
        /// <returns>The Type specified or an exception if illegal parameter was provided</returns>
        internal static Type GetType(string namespaceAndClassname, Assembly assembly)
        {
            // Uses an assembly-qualified name. Lookup ignores case and throws when the type is
            // missing.
            return Type.GetType(namespaceAndClassname + "," + assembly.FullName, true, true);
        }
    }
}
