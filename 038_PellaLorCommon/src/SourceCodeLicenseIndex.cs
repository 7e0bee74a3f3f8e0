/*
 * Gathers the license texts of external code once, when the class is initialized: it searches the
 * assembly folder and its Data and Plugins subfolders for types implementing IExternalLicense,
 * creates each one and keeps its LicenseText.
 */
using System;
using System.Collections;
using System.IO;

using PellaLor.Common.IO;
using PellaLor.Common.Resources;

namespace PellaLor.Common
{
    /// <summary>
    /// Collects the license texts of external code, found by AssemblyInspector
    /// in the assembly, data and plugin folders.
    /// </summary>
    public static class SourceCodeLicenseIndex
    {
        /// <summary>
        /// All license text initialized when executed the first time
        /// </summary>
        public static readonly String[] LicenseText = InitializeLicenseIndex();

        private static String[] InitializeLicenseIndex()
        {
            // Folders to search
            String[] paths = Functions.Split(".;Data;Plugins", ";");
            // Each relative name is made absolute under Configuration.AssemblyPath; "." stands for
            // the assembly folder itself.
            for (Int32 i = 0, count = paths.Length; i != count; i++)
            {
                paths[i] = Path.Combine(Configuration.AssemblyPath, paths[i]);
            }

            AssemblyInspector inspector = new AssemblyInspector(
                paths,
                new Type[]
				{
                    typeof(IExternalLicense)
				}
                );
            inspector.RequiresMarshalByRef = false;

            ArrayList licenses = new ArrayList();

            // When the search finds nothing the result is an empty array.
            if (inspector.PerformSearch() != 0)
            {
                foreach (AssemblyInspector.AssemblyInformation assembly in inspector.FoundAssemblies)
                {
                    foreach (String typeName in assembly.TypeNames)
                    {
                        try
                        {
                            // Any failure while creating a type or reading its text, including a
                            // null from the cast, is swallowed so one broken plugin does not stop
                            // the others from being listed.
                            IExternalLicense license = AssemblyInspector.CreateInstance(typeName, assembly.Filename) as IExternalLicense;
                            licenses.Add(license.LicenseText);
                            license = null;
                        }
                        catch (Exception) { }
                    }
                }
            }
            
            // The result is never null, only possibly empty.
            return licenses.ToArray(typeof(String)) as String[];
        }
    }
}
