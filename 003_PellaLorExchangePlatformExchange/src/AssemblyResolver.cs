/*
 * Loads the agent assembly from a path and finds types in it. Requests for
 * Microsoft.Exchange.Data.Common or Microsoft.Exchange.Data.Transport of any version are
 * redirected to the copies already loaded here. The static constructor captures both assemblies
 * and hooks AppDomain.AssemblyResolve before GetAssembly can run. As a result, agent types bind to
 * the same Exchange base types that the wrapper factories cast to.
 */
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport.Routing;
using System;
using System.Globalization;
using System.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Factory
{
    /// <summary>
    /// Resolves the Exchange data assembly references of loaded assembly. 
    /// </summary>
    internal static class AssemblyResolver
    {
        private static readonly Assembly ASSEMBLY_MICROSOFT_EXCHANGE_DATA_COMMON;
        private static readonly Assembly ASSEMBLY_MICROSOFT_EXCHANGE_DATA_TRANSPORT;

        static AssemblyResolver()
        {
            ASSEMBLY_MICROSOFT_EXCHANGE_DATA_COMMON = typeof(MimePart).Assembly;
            ASSEMBLY_MICROSOFT_EXCHANGE_DATA_TRANSPORT = typeof(RoutingAgentFactory).Assembly;
            // AssemblyResolve fires only after normal binding fails, so the handler covers
            // references the loader cannot find itself.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }
        
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {        
            // Matching only up to "Version=" ignores version, culture and key token, while the
            // name check stays case-sensitive.
            if(args.Name.StartsWith("Microsoft.Exchange.Data.Common, Version=", false, CultureInfo.InvariantCulture) == true)
            {
                return ASSEMBLY_MICROSOFT_EXCHANGE_DATA_COMMON;
            }
            else if(args.Name.StartsWith("Microsoft.Exchange.Data.Transport, Version=", false, CultureInfo.InvariantCulture) == true)
            {
                return ASSEMBLY_MICROSOFT_EXCHANGE_DATA_TRANSPORT;
            }
            
            // Returning null leaves other names to other handlers or to the normal load failure.
            return null;
        }
        
        /// <summary>
        /// Gets Assembly by file name. 
        /// </summary>
        internal static Assembly GetAssembly(string assemblyPath)
        {
            Assembly assembly = null;

            try
            {
                // Assembly.Load expects a display name, so a file path usually fails here and
                // falls through to LoadFrom, whose exceptions reach the caller.
                assembly = Assembly.Load(assemblyPath);
            }
            catch
            {
                assembly = Assembly.LoadFrom(assemblyPath);
            }
            
            return assembly;
        }

        /// <summary>
        /// Gets Type by namespace and class. 
        /// </summary>
        internal static Type GetType(string namespaceAndClassname, Assembly assembly)
        {
            Type type = null;
            if(assembly != null)
            {
                try
                {
                    // Appending the full assembly name forms an assembly-qualified name. Lookup
                    // ignores case, and any error turns into null.
                    type = Type.GetType(namespaceAndClassname + "," + assembly.FullName, true, true);
                }
                catch(Exception)
                {
                    type = null;
                }
            }
            return type;
        }
    }
}
