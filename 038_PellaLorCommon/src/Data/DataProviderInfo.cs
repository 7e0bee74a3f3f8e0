using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// Finds the data provider of a kind (an interface such as IDataProvider) among the
    /// assemblies of a folder, such as the program's Data or Plugins folder, and creates it. Where a folder
    /// holds providers of the kind for several database types, the one of the database type
    /// (Configuration.DatabaseType unless given) is chosen.
    /// </summary>
    public static class DataProviderInfo
    {
        /// <summary>
        /// Creates the provider of the configured database type found in the folder; the
        /// assemblies are inspected in an isolated application domain.
        /// </summary>
        /// <typeparam name="T">The kind of provider.</typeparam>
        /// <param name="path">The folder of the provider assemblies.</param>
        /// <returns>The provider, or null when the folder holds none.</returns>
        public static T GetDatabaseProvider<T>(string path)
            where T : class
        {
            return GetDatabaseProvider<T>(Configuration.DatabaseType, path, true);
        }

        /// <summary>
        /// Creates the provider of the configured database type found in the folder.
        /// </summary>
        /// <param name="path">The folder of the provider assemblies.</param>
        /// <param name="useIsolatedAppDomain">Whether the assemblies are inspected in an isolated
        /// application domain; false for folders whose assemblies are loaded anyway, such as the
        /// plug-ins.</param>
        public static T GetDatabaseProvider<T>(string path, bool useIsolatedAppDomain)
            where T : class
        {
            return GetDatabaseProvider<T>(Configuration.DatabaseType, path, useIsolatedAppDomain);
        }

        /// <summary>
        /// Creates the provider of the given database type found in the folder.
        /// </summary>
        public static T GetDatabaseProvider<T>(DatabaseTypeEnum databaseType, string path)
            where T : class
        {
            return GetDatabaseProvider<T>(databaseType, path, true);
        }

        private static T GetDatabaseProvider<T>(DatabaseTypeEnum databaseType, string path, bool useIsolatedAppDomain)
            where T : class
        {
            AssemblyInspector inspector = new AssemblyInspector(new string[] { path }, "*.dll", new Type[] { typeof(T) }, useIsolatedAppDomain);
            // The data providers are plain objects, not MarshalByRefObjects.
            inspector.RequiresMarshalByRef = false;
            inspector.PerformSearch();

            foreach (AssemblyInspector.AssemblyInformation assemblyInformation in inspector.FoundAssemblies)
            {
                foreach (string typeName in assemblyInformation.TypeNames)
                {
                    object found = AssemblyInspector.CreateUninitializedObject(typeName, assemblyInformation.Filename);
                    // A data manager (the singleton that hands out its provider's calls) is no
                    // provider of itself.
                    if (found is ISingleton)
                        continue;
                    // A provider that is no database object serves every database type.
                    IDatabaseObject candidate = found as IDatabaseObject;
                    if (candidate == null || candidate.DatabaseType == databaseType)
                        return AssemblyInspector.CreateInstance(typeName, assemblyInformation.Filename) as T;
                }
            }
            return null;
        }
    }
}
