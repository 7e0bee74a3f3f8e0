using System;
using System.Reflection;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    internal static class ManagementLoader
    {
        internal const string SYSTEM_MANAGEMENT_AUTOMATION = "System.Management.Automation";
        internal const string EXCHANGE_MANAGEMENT = "Microsoft.Exchange.Management";


        private static Boolean _initialized = false;

        /// <summary>
        /// Loads the scripting assembly once per process so later type lookups by name can resolve
        /// against it. The flag is not locked, so two threads may both load on first use.
        /// </summary>
        public static void EnsureLoad()
        {
            if (!_initialized)
            {
                // default load of System.Management.Automation
                try
                {
                    AssemblyCacheEnumEx.GetAssembly(SYSTEM_MANAGEMENT_AUTOMATION);
                }
                catch (Exception)
                {
                    // where the system's cache can't be enumerated (Mono has no fusion), the runtime's own binding finds
                    // it (its GAC, the programs' folder); the wrappers' lookups then find it loaded
                    Assembly.Load(SYSTEM_MANAGEMENT_AUTOMATION);
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Resolves a type by name inside the given assembly; the second true makes the lookup
        /// case-insensitive, and the first makes a missing type throw instead of returning null.
        /// </summary>
        public static Type GetType(String namespaceAndClassname, Assembly assembly)
        {
            return Type.GetType(namespaceAndClassname + "," + assembly.FullName, true, true);
        }
    }
}
