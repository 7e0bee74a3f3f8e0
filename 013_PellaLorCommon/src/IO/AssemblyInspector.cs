/*
 * Finds, in the files of given folders, assemblies containing classes that implement given
 * interfaces or derive from given classes. Each hit is reported as file path, full name and
 * matching type names. PerformSearch can scan inside a new AppDomain: it creates a second
 * AssemblyInspector there through a proxy, copies its settings over, lets it scan, copies the
 * results back and unloads the domain. That keeps scanned assemblies out of the caller's domain.
 * Static helpers also create instances or uninitialized objects of types held in assembly files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using PellaLor.Common.Data;
using System.Security.Policy;
using System.Globalization;
using System.Runtime.Remoting;

namespace PellaLor.Common.IO
{
    /// <summary>
    /// It is mostly used to search a dll/class for types that implements an
    /// interface tree, at RUNTIME.
    /// 
    /// You can also use the class to search for types that can cast to
    /// a interface tree or a class.
    /// </summary>
    public sealed class AssemblyInspector : MarshalByRefObject
    {
        #region Public Methods

        #region IncludeAbstractClasses
        /// <summary>
        /// When false, abstract types are skipped. Interfaces count as abstract, so when this is
        /// true and RequiresMarshalByRef is off, an interface that extends a searched interface
        /// also matches.
        /// </summary>
        public bool IncludeAbstractClasses
        {
            get
            {
                return _includeAbstractClasses;
            }
            set
            {
                _includeAbstractClasses = value;
            }
        }
        private bool _includeAbstractClasses;
        #endregion

        #region ExcludeFileNames
        /// <summary>
        /// Each entry is compared with the file name only, without folder, as a whole and
        /// case-insensitively, e.g. "foo.dll" excludes C:\bin\Foo.DLL.
        /// </summary>
        public string[] ExcludeFileNames
        {
            get
            {
                return mExcludeFileNames;
            }
            set
            {
                mExcludeFileNames = value;
            }
        }
        private string[] mExcludeFileNames = new String[0];
        #endregion

        #region mSearchPath
        /// <summary>
        /// Folders that do not exist are skipped, and only the top level of each folder is scanned.
        /// </summary>
        public string[] SearchPaths
        {
            get
            {
                return mSearchPaths;
            }
            set
            {
                mSearchPaths = value;
            }
        }
        private string[] mSearchPaths = new String[0];
        #endregion

        #region mSearchType
        /// <summary>
        /// An interface matches types that implement it directly or through a base; a class matches
        /// itself and its subclasses. A type that matches two search types is listed twice.
        /// </summary>
        public Type[] SearchTypes
        {
            get
            {
                return _searchTypes;
            }
            set
            {
                _searchTypes = value;
            }
        }
        private Type[] _searchTypes = new Type[0];
        #endregion

        #region mRequiresMarshalByRef
        /// <summary>
        /// On by default, so only types that derive from MarshalByRefObject count. The static
        /// PerformSearch that takes paths turns it off.
        /// </summary>
        public bool RequiresMarshalByRef
        {
            get
            {
                return _requiresMarshalByRef;
            }
            set
            {
                _requiresMarshalByRef = value;
            }
        }
        private bool _requiresMarshalByRef = true;
        #endregion

        #region SearchPattern
        /// <summary>
        /// Passed unchanged to DirectoryInfo.GetFiles, so wildcards follow its rules.
        /// </summary>
        public string SearchPattern
        {
            get
            {
                return _filePattern;
            }
            set
            {
                _filePattern = value;
            }
        }
        private string _filePattern = "*.dll";
        #endregion

        #region UseIsolatedAppDomain

        /// <summary>
        /// On by default. When on, the assemblies loaded for the scan live in a temporary domain
        /// that is unloaded afterwards.
        /// </summary>
        public bool UseIsolatedAppDomain
        {
            get
            {
                return _useIsolatedAppDomain;
            }
            set
            {
                _useIsolatedAppDomain = value;
            }
        }
        private bool _useIsolatedAppDomain = true;
        #endregion

        #region FoundAssemblies
        /// <summary>
        /// Replaced by PerformSearch only when the search finds something, so it can still hold
        /// earlier results after a search that found nothing; rely on the returned count.
        /// </summary>
        public AssemblyInformation[] FoundAssemblies
        {
            get
            {
                return _foundAssemblies;
            }
        }
        private AssemblyInformation[] _foundAssemblies = new AssemblyInformation[0];
        #endregion

        #region CreateUninitializedObject
        /// <summary>
        /// No constructor or field initializer runs, so all fields are zero or null.
        /// </summary>
        public static object CreateUninitializedObject(Type type)
        {
            return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
        }

        /// <summary>
        /// The first argument is compared, case-sensitively, with each type's FullName. The first
        /// match is created without a constructor; null is returned when no type matches.
        /// </summary>
        public static object CreateUninitializedObject(string pFullyQualifiedAssemblyName, string pFilename)
        {
            object result = null;
            Assembly a = AssemblyLoader.GetAssembly(pFilename, true);
            if (a != null)
            {
                var assemblyTypes = a.GetTypes();
                foreach (Type type in assemblyTypes)
                {
                    if (pFullyQualifiedAssemblyName == type.FullName)
                    {
                        result = CreateUninitializedObject(type);
                        break;
                    }
                }
            }

            return result;
        }
        #endregion

        #region GetType
        /// <summary>
        /// Gets a type of a loaded assembly by its full name; null when the assembly holds no such type.
        /// </summary>
        public static Type GetType(string pFullyQualifiedTypeName, Assembly assembly)
        {
            return assembly == null ? null : assembly.GetType(pFullyQualifiedTypeName, false);
        }

        /// <summary>
        /// Gets a type of an assembly file by its full name; null when the assembly holds no such type.
        /// </summary>
        public static Type GetType(string pFullyQualifiedTypeName, string pFilename)
        {
            Assembly a = AssemblyLoader.GetAssembly(pFilename, true);
            return a == null ? null : a.GetType(pFullyQualifiedTypeName, false);
        }
        #endregion

        #region CreateInstance
        public static object CreateInstance(string pFullyQualifiedAssemblyName, string pFilename, params object[] contructorParameters)
        {
            // CreateInstanceFrom loads the file by path and finds the type by name ignoring case.
            // The public instance constructor is picked by the runtime types of the parameters.
            var handle = Activator.CreateInstanceFrom(pFilename,
                                                      pFullyQualifiedAssemblyName,
                                                      true,
                                                      BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
                                                      null, //Binder
                                                      contructorParameters,
                                                      null, //CultureInfo
                                                      null, //activation attributes
                                                      null);//Evidence

            // The handle wraps the new object, and Unwrap returns it.
            return handle.Unwrap();
        }

        /// <summary>
        /// Creates an instance of the given type with the public constructor that fits the parameters.
        /// </summary>
        public static object CreateInstance(Type type, params object[] contructorParameters)
        {
            // Throws MissingMethodException when no public constructor fits the parameters.
            return Activator.CreateInstance(type, contructorParameters);
        }
        #endregion

        #region CreateGenericInstance
        /// <summary>
        /// Creates an instance of a generic type definition of an assembly file, closed with the given type argument.
        /// Throws when the type is not a generic type definition of one parameter that the argument fits.
        /// </summary>
        public static object CreateGenericInstance<T>(string pFullyQualifiedTypeName, string pFilename, params object[] contructorParameters)
        {
            // The name must be that of the open definition, including its arity suffix, e.g.
            // "Ns.Cache`1" closed with typeof(T) gives Ns.Cache<T>.
            return CreateGenericInstance(pFullyQualifiedTypeName, pFilename, new[] { typeof(T) }, contructorParameters);
        }

        /// <summary>
        /// Creates an instance of a generic type definition of an assembly file, closed with the two given type arguments.
        /// </summary>
        public static object CreateGenericInstance<T1, T2>(string pFullyQualifiedTypeName, string pFilename, params object[] contructorParameters)
        {
            return CreateGenericInstance(pFullyQualifiedTypeName, pFilename, new[] { typeof(T1), typeof(T2) }, contructorParameters);
        }

        private static object CreateGenericInstance(string pFullyQualifiedTypeName, string pFilename, Type[] typeArguments, object[] contructorParameters)
        {
            Assembly a = AssemblyLoader.GetAssembly(pFilename, true);
            // throwOnError true makes a missing type throw TypeLoadException rather than pass null
            // to MakeGenericType.
            Type type = a.GetType(pFullyQualifiedTypeName, true);

            // MakeGenericType throws ArgumentException when the argument count or the constraints
            // do not fit the definition.
            return Activator.CreateInstance(type.MakeGenericType(typeArguments), contructorParameters);
        }
        #endregion

        #region PerformSearch
        /// <summary>
        /// Searches the paths for assemblies with types of the given kinds (which need not derive from
        /// MarshalByRefObject) and returns what was found, an empty array when nothing was.
        /// </summary>
        public static AssemblyInformation[] PerformSearch(string[] searchPaths, Type[] searchTypes, string searchPattern, bool useIsolatedAppDomain)
        {
            AssemblyInspector inspector = new AssemblyInspector(searchPaths, searchPattern, searchTypes, useIsolatedAppDomain);
            // Turned off so searches for types that do not derive from MarshalByRefObject succeed.
            // Abstract classes and excluded names keep their defaults, false and none.
            inspector.RequiresMarshalByRef = false;

            return inspector.PerformSearch() > 0 ? inspector.FoundAssemblies : new AssemblyInformation[0];
        }

        /// <summary>
        /// Searches the paths for assemblies with types of the given kind.
        /// </summary>
        public static AssemblyInformation[] PerformSearch(string[] searchPaths, Type searchType, string searchPattern, bool useIsolatedAppDomain)
        {
            return PerformSearch(searchPaths, new Type[] { searchType }, searchPattern, useIsolatedAppDomain);
        }

        /// <summary>
        /// The full names of the types of a loaded assembly that are of the given kinds; with
        /// requiresMarshalByRef set, only those that derive from MarshalByRefObject.
        /// </summary>
        public static string[] PerformSearch(Assembly assembly, Type[] searchTypes, bool requiresMarshalByRef)
        {
            // Runs in the current domain on an already loaded assembly, so no domain is created
            // and abstract types are skipped.
            AssemblyInspector inspector = new AssemblyInspector();
            inspector.SearchTypes = searchTypes;
            inspector.RequiresMarshalByRef = requiresMarshalByRef;

            return inspector.FindValidTypes(assembly);
        }

        public int PerformSearch()
        {
            var foundCount = 0;

            AppDomain useAppDomain = null;
            AssemblyInspector searcher = null;
            try
            {
                if (_useIsolatedAppDomain)
                {
                    // The counter gives each domain a distinct name, e.g.
                    // AssemblyInspectorSearcher1 then AssemblyInspectorSearcher2, even across
                    // threads. Reusing this domain's evidence, base folder, private path and
                    // shadow-copy setting makes assemblies resolve there as they would here.
                    useAppDomain = AppDomain.CreateDomain("AssemblyInspectorSearcher"+ Interlocked.Increment(ref _instancesCreated), AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath, AppDomain.CurrentDomain.ShadowCopyFiles);                 

                    var type = GetType();

                    // Because the class derives from MarshalByRefObject, this is a proxy to an
                    // inspector in the new domain, and each property set below crosses the domain
                    // boundary.
                    searcher = (AssemblyInspector)useAppDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);

                    searcher.SearchPaths = SearchPaths;
                    searcher.SearchPattern = SearchPattern;
                    searcher.SearchTypes = SearchTypes;
                    searcher.RequiresMarshalByRef = RequiresMarshalByRef;
                    searcher.IncludeAbstractClasses = IncludeAbstractClasses;
                    searcher.ExcludeFileNames = ExcludeFileNames;
                    // The copied flag has no effect there, because the remote searcher runs
                    // PerformSearchInternal directly and creates no further domain.
                    searcher.UseIsolatedAppDomain = UseIsolatedAppDomain;
                }
                else
                {
                    searcher = this;
                }

                // In isolated mode the scanned files load into the new domain, not into this one.
                foundCount = searcher.PerformSearchInternal();

                if (foundCount > 0)
                {
                    var assemblies = new List<AssemblyInformation>();
                    // Items arriving from the other domain are proxies, since AssemblyInformation
                    // derives from MarshalByRefObject. They are copied into local objects here
                    // because the proxies stop working once the domain is unloaded in finally.
                    foreach (AssemblyInformation ai in searcher.FoundAssemblies)
                    {
                        assemblies.Add(new AssemblyInformation(ai.Filename, ai.Fullname, ai.TypeNames));
                    }
                    _foundAssemblies = assemblies.ToArray();
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a domain that cannot be created, reports 0 and leaves
                // FoundAssemblies unchanged.
                foundCount = 0;
            }
            finally
            {
                // Unloading here, also after a failure, releases every assembly the scan loaded
                // into that domain.
                if (useAppDomain != null)
                {
                    AppDomain.Unload(useAppDomain);
                    useAppDomain = null;
                }
            }
            return foundCount;
        }
        #endregion
        #endregion

        #region Private Methods

        #region PerformSearchInternal
        private int PerformSearchInternal()
        {
            try
            {
                String[] files = FindFiles();

                // A file enters the result once, with every matching type name that FindValidTypes
                // returned for it; files with no matching type are left out.
                if (files.Length > 0)
                {
                    List<AssemblyInformation> assemblies = new List<AssemblyInformation>();

                    foreach (String file in files)
                    {
                        //
                        // Don't attempt to load the dll if it doesn't contain any of the Types we are searching for
                        //
                        String[] types = FindValidTypes(file);
                        if (types.Length > 0)
                        {
                            Assembly ass = null;
                            try
                            {
                                // A failure loading the file for its full name drops only this
                                // file.
                                ass = AssemblyLoader.GetAssembly(file, true);
                                if (ass != null)
                                {
                                    AssemblyInformation ai = new AssemblyInformation();
                                    ai.Filename = file;
                                    ai.Fullname = ass.FullName;
                                    ai.TypeNames = types;
                                    assemblies.Add(ai);
                                }
                            }
                            catch (Exception e)
                            {
                                //couldn't load dll
                            }
                            finally
                            {
                                ass = null;
                            }
                        }
                    }
                    // Set only when at least one file was found. With no files the earlier array
                    // stays, and its length is returned.
                    _foundAssemblies = assemblies.ToArray();
                }
            }
            catch (Exception e)
            {
                //do nothing
            }
            return _foundAssemblies.Length;
        }
        #endregion

        #region FindFiles
        private String[] FindFiles()
        {
            List<String> files = new List<String>();

            // Folders are visited in list order; a folder listed twice yields its files twice.
            foreach (String path in mSearchPaths)
            {
                DirectoryInfo directory = new DirectoryInfo(path);
                if (directory.Exists)
                {
                    FileInfo[] dirFiles = directory.GetFiles(_filePattern);
                    foreach (FileInfo fileInfo in dirFiles)
                    {
                        bool isAccepted = true;
                        foreach (String token in mExcludeFileNames)
                        {
                            if (Functions.StringCompareIgnoreCase(fileInfo.Name, token))
                            {
                                isAccepted = false;
                                break;
                            }
                        }
                        if (isAccepted)
                        {
                            files.Add(fileInfo.FullName);
                        }
                    }
                }
            }
            return files.ToArray();
        }
        #endregion

        #region FindValidTypes(String pInFile)
        private String[] FindValidTypes(String pInFile)
        {
            try
            {
                // A file that is not a .NET assembly, or cannot be loaded, gives an empty list and
                // is skipped.
                return FindValidTypes(AssemblyLoader.GetAssembly(pInFile, true));
            }
            catch (Exception e)
            {
                //Perhaps not a dll.. anyways file couldn't be loaded
            }
            return new String[] { };
        }
        #endregion

        #region FindValidTypes(Assembly pAssembly)
        private String[] FindValidTypes(Assembly assembly)
        {
            List<String> types = new List<String>();

            // If GetTypes itself throws, for instance when a dependency is missing, the whole
            // assembly yields no names.
            try
            {
                // Runs through all found types in assembly and checks for
                // valid types.
                foreach (Type type in assembly.GetTypes())
                {
                    try
                    {
                        // Checked first, so non-MarshalByRefObject types are dropped before any
                        // search type is tried.
                        if (_requiresMarshalByRef && !type.IsMarshalByRef)
                        {
                            continue;
                        }

                        // Each search type is tested on its own, so a type is added once per
                        // search type it matches.
                        foreach (var validType in _searchTypes)
                        {
                            // Example: searching for IPlugin with an abstract Base : IPlugin and a
                            // Derived : Base adds Derived, and adds Base only with
                            // IncludeAbstractClasses.
                            if (validType.IsInterface)
                            {
                                // GetInterfaces also returns interfaces inherited through base
                                // classes and other interfaces, so indirect implementers match.
                                if ((_includeAbstractClasses || !type.IsAbstract) &&
                                    (Array.IndexOf(type.GetInterfaces(), validType) != -1))
                                {
                                    types.Add(type.FullName);
                                }
                            }
                            else if (validType.IsAbstract || validType.IsClass)
                            {
                                // Reached for class search types. IsSubclassOf is strict, hence
                                // the separate equality test. A value-type search type reaches
                                // neither branch and matches nothing.
                                if (_includeAbstractClasses || !type.IsAbstract)
                                {
                                    // The search type itself and the types derived from it match.
                                    if (type == validType || type.IsSubclassOf(validType))
                                    {
                                        types.Add(type.FullName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //we could have a try here,
                        //since there might be situations
                        //where you got a type but can't instantiate it because of a internal error
                    }
                }
                return types.ToArray();
            }
            catch (Exception e)
            {
            }
            return new String[] { };
        }
        #endregion
        #endregion

        #region AssemblyInformation

        /// <summary>
        /// Holds one result: the file path, the assembly's full name and the matching type full
        /// names. Instances made in another domain reach callers only as proxies.
        /// </summary>
        public sealed class AssemblyInformation : MarshalByRefObject
        {
            #region Member Declaration
            public AssemblyInformation()
            {
            }

            public AssemblyInformation(string filename, string fullname, string[] typeNames)
            {
                Filename = filename;
                Fullname = fullname;
                TypeNames = typeNames;
            }

            public string Filename;
            public string Fullname;
            public string[] TypeNames;
            #endregion Member Declaration
        }
        #endregion

        #region Member Declaration
        /// <summary>
        /// Static fields are per domain, so each domain numbers its searcher domains from 1.
        /// Interlocked keeps the numbers distinct across threads.
        /// </summary>
        private static long _instancesCreated = 0;

        #endregion

        #region Public

        /// <summary>
        /// Used by PerformSearch to create the searcher in the isolated AppDomain; the caller sets
        /// its search paths and types afterwards.
        /// </summary>
        public AssemblyInspector()
        {
        }

        /// <summary>
        /// Leads to the array form with one folder and one type, pattern "*.dll" and an isolated
        /// domain.
        /// </summary>
        public AssemblyInspector(string pSearchPath, Type pSearchType)
            : this(new string[] { pSearchPath }, new Type[] { pSearchType })
        {
        }

        public AssemblyInspector(string[] pSearchPath, Type[] pSearchType)
            : this(pSearchPath, "*.dll", pSearchType)
        {
        }

        /// <summary>
        /// Searches several folders for one type (the web-service security facade's search for IWebService).
        /// </summary>
        public AssemblyInspector(string[] pSearchPath, Type pSearchType)
            : this(pSearchPath, new Type[] { pSearchType })
        {
        }

        /// <summary>
        /// Isolation is on unless the four-argument form says otherwise.
        /// </summary>
        public AssemblyInspector(string[] pSearchPath, string searchPattern, Type[] pSearchType)
            : this(pSearchPath, searchPattern, pSearchType, true)
        {
        }

        /// <summary>
        /// RequiresMarshalByRef, IncludeAbstractClasses and ExcludeFileNames keep their field
        /// defaults: true, false and empty.
        /// </summary>
        public AssemblyInspector(string[] pSearchPath, string searchPattern, Type[] pSearchType, bool useIsolatedAppDomain)
        {
            SearchPaths = pSearchPath;
            SearchTypes = pSearchType;
            SearchPattern = searchPattern;
            UseIsolatedAppDomain = useIsolatedAppDomain;
        }
        #endregion
    }
}
