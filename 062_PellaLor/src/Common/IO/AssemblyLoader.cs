/*
 * Hooks the current application domain's AssemblyResolve event in the static constructor, so that
 * loads the runtime cannot resolve are answered from assemblies already loaded there. The handler
 * first returns a loaded assembly whose full name equals the request exactly. Otherwise it walks
 * the shared redirect list in order and returns the first loaded assembly matching the redirect
 * pattern of a rule whose search pattern matches the request.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    [ComVisible(false)]
    public sealed class AssemblyLoader
    {
        private static readonly List<AssemblyBindingRedirectInformation> _assemblyBindingRedirectInfo;
        public static List<AssemblyBindingRedirectInformation> AssemblyBindingRedirectInfo { get { return _assemblyBindingRedirectInfo; } }
        static AssemblyLoader()
        {
            _assemblyBindingRedirectInfo = new List<AssemblyBindingRedirectInformation>();
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyInspectorDomain_AssemblyResolve);
        }

        private static Assembly AssemblyInspectorDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            int assemblyCount = assemblies.Length;
            Assembly assembly;
            for (int indx = 0; indx != assemblyCount; indx++)
            {
                assembly = assemblies[indx];
                if (args.Name == assembly.FullName)
                    return assembly;
            }
            List<AssemblyBindingRedirectInformation> arList = AssemblyBindingRedirectInfo;
            for (int assemblyIndx = 0, assemblyCnt = arList.Count; assemblyIndx != assemblyCnt; assemblyIndx++)
            {
                AssemblyBindingRedirectInformation abri = arList[assemblyIndx];
                Regex assemblyResolveRE = new Regex(abri.AssemblySearchString);
                if (assemblyResolveRE.Match(args.Name).Success)
                {
                    Regex assemblyRedirectRE = new Regex(abri.AssemblyRedirectName);
                    for (int indx = 0; indx != assemblyCount; indx++)
                    {
                        assembly = assemblies[indx];
                        if (assemblyRedirectRE.Match(assembly.FullName).Success)
                            return assembly;
                    }
                }
            }
            // Null lets the runtime fail the load as if no handler were registered.
            return null;
        }
    }
}
