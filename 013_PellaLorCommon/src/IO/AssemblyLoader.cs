/*
 * Loads assemblies by file path, reusing one already loaded from that path, and resolves assembly
 * references the runtime cannot find. The static constructor runs on first use of the class in a
 * domain; it creates the redirect list and hooks AssemblyResolve for that domain. Attach and
 * SafeGetAssembly(null) serve to trigger it early. The handler first looks for a loaded assembly
 * with the exact requested name. It then walks the redirect entries, treating their two strings as
 * regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PellaLor.Common.IO
{
    public sealed class AssemblyLoader
    {
        #region Public Methods

        #region GetAssembly
        public static Assembly GetAssembly(string assemblyPath, bool loadExistingIfPresentInAppDomain = true)
        {
            Assembly result = null;
            try
            {
                if (loadExistingIfPresentInAppDomain)
                {
                    // Location holds the path a loaded assembly came from. Comparing it
                    // case-insensitively returns the loaded copy instead of loading the file
                    // twice, e.g. C:\App\X.dll matches a request for c:\app\x.dll.
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    for (int pos = 0, endPos = assemblies.Length; pos != endPos; ++pos)
                    {
                        var assembly = assemblies[pos];

                        if (Functions.StringCompareIgnoreCase(assembly.Location, assemblyPath))
                        {
                            return assembly;
                        }
                    }
                }

                // Assembly.Load reads its argument as an assembly display name, so a file path
                // makes it throw, and the catch loads the file by path with LoadFrom. An exception
                // from LoadFrom reaches the caller.
                result = Assembly.Load(assemblyPath);
            }
            catch
            {
                result = Assembly.LoadFrom(assemblyPath);
            }
            return result;
        }
        #endregion

        #region SafeGetAssembly
        /// <summary>
        /// As GetAssembly, but gives null instead of throwing. A call with null only makes sure
        /// the static constructor has hooked the resolver for the current domain.
        /// </summary>
        public static Assembly SafeGetAssembly(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                return null;
            }

            try
            {
                return GetAssembly(assemblyPath, true);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Attaches the resolver (through the static constructor) before anything needs it, as the SMTP edition's
        /// engine does before its bootstrappers run.
        /// </summary>
        public static void Attach()
        {
        }

        #region AssemblyInspectorDomain_AssemblyResolve
        private static Assembly AssemblyInspectorDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // An exact match on the full display name, version and public key token included, wins
            // over any redirect.
            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            var domainAssemblyCount = domainAssemblies.Length;
            Assembly assembly;

            for (var pos = 0; pos != domainAssemblyCount; pos++)
            {
                assembly = domainAssemblies[pos];

                if (args.Name == assembly.FullName)
                {
                    return assembly;
                }
            }

            var redirectInfo = AssemblyBindingRedirectInfo;

            // Entries are tried in list order. For an entry whose search pattern matches the
            // requested name, the first loaded assembly whose full name matches its redirect
            // pattern is returned. If no loaded assembly matches, the next entry is tried.
            for (int redirectInfoPos = 0, redirectInfoCount = redirectInfo.Count; redirectInfoPos != redirectInfoCount; ++redirectInfoPos)
            {
                var assemblyInfo = redirectInfo[redirectInfoPos];
                // Patterns are unanchored, so "Foo" also matches a request for "Foo.Extra,
                // Version=...".
                var assemblySearchRegex = new Regex(assemblyInfo.AssemblySearchString);
                Match m = assemblySearchRegex.Match(args.Name);
                if (m.Success)
                {
                    var assemblyRedirectRegex = new Regex(assemblyInfo.AssemblyRedirectName);

                    for (var pos = 0; pos != domainAssemblyCount; pos++)
                    {
                        assembly = domainAssemblies[pos];

                        if (assemblyRedirectRegex.Match(assembly.FullName).Success)
                        {
                            return assembly;
                        }
                    }
                }
            }

            // Returning null lets the load fail as it would without the handler.
            return null;
        }

        #endregion
        #endregion

        #region Static Properties

        #region AssemblyBindingRedirectInfo

        /// <summary>
        /// The list is shared and mutable, and entries added at any time affect later resolutions.
        /// Only assemblies already loaded can be returned, so a redirect target has to be loaded
        /// first.
        /// </summary>
        public static List<AssemblyBindingRedirectInformation> AssemblyBindingRedirectInfo
        {
            get
            {
                return _assemblyBindingRedirectInfo;
            }
        }
        #endregion
        #endregion

        #region Static Fields

        private static readonly List<AssemblyBindingRedirectInformation> _assemblyBindingRedirectInfo;

        #endregion

        #region Constructor

        static AssemblyLoader()
        {
            _assemblyBindingRedirectInfo = new List<AssemblyBindingRedirectInformation>();
            // The handler stays attached for the domain's lifetime. Each domain that uses this
            // class gets its own list and its own hook.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyInspectorDomain_AssemblyResolve;
        }

        #endregion
    }
}
