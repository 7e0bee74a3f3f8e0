/*
 * Resolves an assembly from its simple name in three stages. First it returns a matching assembly
 * that is already loaded in the current AppDomain. Next it searches the cache enumeration for a
 * display name with that prefix and loads it with Assembly.Load. If that fails, it scans the cache
 * folders under the Windows directory and loads the first file named after the simple name plus
 * ".dll". An exception is thrown only when the last stage also finds nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Reflection.GAC
{
    /// <summary>
    /// Class for accessing assemblies in GAC
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AssemblyCacheEnumEx
    {
        public static Assembly GetAssembly(string assemblySimpleName)
        {
            // Checking the loaded assemblies first avoids loading a second copy of one that is
            // already present.
            Assembly assembly = GetAlreadyLoadedAssembly(assemblySimpleName);
            if (assembly != null)
            {
                return assembly;
            }

            try
            {
                // GetAssemblyFullName throws when no cache entry matches; the catch below then
                // falls back to the folder scan.
                return Assembly.Load(GetAssemblyFullName(assemblySimpleName));
            }
            catch (Exception)
            {
                assembly = GetAssemblyInternal(assemblySimpleName);

                if (assembly == null)
                {
                    throw new Exception("Failed to locate " + assemblySimpleName);
                }

                return assembly;
            }
        }

        private static Assembly GetAlreadyLoadedAssembly(string assemblySimpleName)
        {
            // For example, "System.Web" becomes "System.Web, ", which matches "System.Web,
            // Version=..." but not "System.Web.Extensions, Version=...". The first match wins, so
            // with several versions loaded the enumeration order decides which one is returned.
            string cacheKeyNameToLookFor = assemblySimpleName + ", ";
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.FullName.StartsWith(cacheKeyNameToLookFor))
                {
                    return asm;
                }
            }
            return null;
        }

        private static string GetAssemblyFullName(string assemblySimpleName)
        {
            string cacheKeyNameToLookFor = assemblySimpleName + ", ";
            AssemblyCacheEnum assemblyCacheEnum = new AssemblyCacheEnum(null);
            string fullNameAssembly;
            while ((fullNameAssembly = assemblyCacheEnum.GetNextAssembly()) != null)
            {
                if (fullNameAssembly.StartsWith(cacheKeyNameToLookFor))
                {
                    return fullNameAssembly;
                }
            }
            throw new Exception("Failed to locate " + assemblySimpleName);
        }

        private static Assembly GetAssemblyInternal(string assemblySimpleName)
        {
            // File names are compared without regard to case, so "Foo" also matches "foo.dll".
            assemblySimpleName = assemblySimpleName + ".dll";

            DirectoryInfo[] directories = new DirectoryInfo(Path.Combine(EnvironmentEx.GetWindowsDirectory(), "assembly")).GetDirectories();
            // Only folders starting with GAC_64 or GAC_32 (chosen by the process bitness) or with
            // GAC_MSIL are searched, compared without regard to case.
            string folderStart = "GAC_" + (EnvironmentEx.Is64BitMode ? "64" : "32");
            foreach (DirectoryInfo d in directories)
            {
                if (d.Name.StartsWith(folderStart, true, CultureInfo.InvariantCulture) ||
                    d.Name.StartsWith("GAC_MSIL", true, CultureInfo.InvariantCulture))
                {
                    Assembly asm = EnumerateDirectory(assemblySimpleName, d);
                    if (asm != null)
                    {
                        return asm;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The search is depth-first: a directory's files are checked before its subdirectories,
        /// and the first match is loaded with Assembly.LoadFile.
        /// </summary>
        private static Assembly EnumerateDirectory(string assemblySimpleName, DirectoryInfo di)
        {
            foreach (FileInfo f in di.GetFiles())
            {
                if (Functions.StringCompareIgnoreCase(f.Name, assemblySimpleName))
                {
                    return Assembly.LoadFile(f.FullName);
                }
            }

            foreach (DirectoryInfo d in di.GetDirectories())
            {
                Assembly asm = EnumerateDirectory(assemblySimpleName, d);
                if (asm != null)
                {
                    return asm;
                }
            }
            return null;
        }
    }
}
