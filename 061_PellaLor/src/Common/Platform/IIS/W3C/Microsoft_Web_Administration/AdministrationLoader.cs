/*
 * Reaches Microsoft.Web.Administration purely through reflection. AdministrationLoader loads the
 * assembly into the AppDomain and resolves type names against it. Every wrapper's static
 * constructor calls EnsureLoad, so the assembly is requested before any wrapper type is first
 * used. ServerManagerWrapper creates the root ServerManager instance. Its Sites and
 * ApplicationPools properties, and the Applications property of each site, wrap the returned
 * library objects in new wrappers, reading members by name through the base classes'
 * GetPropertyInfo and GetPropertyValue.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    [ComVisible(false)]
    static class AdministrationLoader
    {
        /// <summary>
        /// Records whether EnsureLoad has already requested the assembly; a load that throws leaves
        /// it false, so the next call tries again.
        /// </summary>
        private static bool _initialized;

        static AdministrationLoader()
        {
            _initialized = false;
        }

        internal static void EnsureLoad()
        {
            if (!_initialized)
            {
                AssemblyCacheEnumEx.GetAssembly("Microsoft.Web.Administration"); // This load the assembly in the AppDomain
                _initialized = true;
            }
        }

        /// <summary>
        /// Builds an assembly-qualified name, the type name followed by a comma and the assembly's
        /// FullName, and calls Type.GetType with throwOnError and ignoreCase both true, so an
        /// unknown name throws instead of returning null.
        /// </summary>
        internal static Type GetType(string namespaceAndClassname, Assembly assembly)
        {
            return Type.GetType(namespaceAndClassname + "," + assembly.FullName, true, true);
        }
    }

    [ComVisible(false)]
    sealed class ApplicationCollectionWrapper : PellaLor.Common.Reflection.CollectionWrapper<ApplicationWrapper>
    {
        static ApplicationCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        /// <summary>
        /// Wraps each element that the base collection enumerates as an ApplicationWrapper.
        /// </summary>
        protected override ApplicationWrapper CreateWrappedObject(object item)
        {
            return new ApplicationWrapper(item);
        }
    }

    [ComVisible(false)]
    sealed class ApplicationPoolCollectionWrapper : PellaLor.Common.Reflection.CollectionWrapper<ApplicationPoolWrapper>
    {
        static ApplicationPoolCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationPoolCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal ApplicationPoolWrapper this[string name]
        {
            get
            {
                // Finds the collection's Item property that takes one string parameter, the
                // library's name indexer, and reads it with the given name; a null result becomes
                // null rather than an empty wrapper.
                object result = this.GetPropertyValue(this.GetPropertyInfo("Item", new Type[] { typeof(string) }), name);
                if (result == null)
                {
                    return null;
                }

                return new ApplicationPoolWrapper(result);
            }
        }

        protected override ApplicationPoolWrapper CreateWrappedObject(object item)
        {
            return new ApplicationPoolWrapper(item);
        }
    }

    [ComVisible(false)]
    sealed class ApplicationPoolWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        static ApplicationPoolWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationPoolWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal bool Enable32BitAppOnWin64
        {
            get { return Convert.ToBoolean(this.GetPropertyValue(this.GetPropertyInfo("Enable32BitAppOnWin64"))); }
        }

        internal ManagedPipelineMode ManagedPipelineMode
        {
            // The library enum is read as its integer value and cast to the local
            // ManagedPipelineMode, which therefore has to use the same numeric values.
            get { return (ManagedPipelineMode)(Convert.ToInt32(this.GetPropertyValue(this.GetPropertyInfo("ManagedPipelineMode")))); }
        }
    }

    [ComVisible(false)]
    sealed class ApplicationWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        static ApplicationWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal string Path
        {
            // Convert.ToString turns a null property value into an empty string, so Path and
            // ApplicationPoolName never return null.
            get { return Convert.ToString(this.GetPropertyValue(this.GetPropertyInfo("Path"))); }
        }

        internal string ApplicationPoolName
        {
            get { return Convert.ToString(this.GetPropertyValue(this.GetPropertyInfo("ApplicationPoolName"))); }
        }
    }

    [ComVisible(false)]
    sealed class ServerManagerWrapper : PellaLor.Common.Reflection.DisposableWrappedObject
    {
        static ServerManagerWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        public ServerManagerWrapper()
            : base()
        {
            // Fills the fields declared by DisposableWrappedObject: the resolved ServerManager
            // type, and a new instance made with its parameterless constructor. IIS7Configuration
            // disposes this wrapper through using blocks.
            _wrappedType = AdministrationLoader.GetType("Microsoft.Web.Administration.ServerManager", AssemblyCacheEnumEx.GetAssembly("Microsoft.Web.Administration"));
            _wrappedObject = Activator.CreateInstance(_wrappedType);
        }

        internal ApplicationPoolCollectionWrapper ApplicationPools
        {
            get
            {
                // Each read builds a new collection wrapper around the value returned at that
                // moment; a null property value gives null.
                object result = this.GetPropertyValue(this.GetPropertyInfo("ApplicationPools"));
                if (result == null)
                {
                    return null;
                }

                return new ApplicationPoolCollectionWrapper(result);
            }
        }

        internal SitesCollectionWrapper Sites
        {
            get
            {
                object result = this.GetPropertyValue(this.GetPropertyInfo("Sites"));
                if (result == null)
                {
                    return null;
                }

                return new SitesCollectionWrapper(result);
            }
        }
    }

    [ComVisible(false)]
    [System.Reflection.DefaultMember("Item")]
    sealed class SitesCollectionWrapper : PellaLor.Common.Reflection.CollectionWrapper<SiteWrapper>
    {
        static SitesCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal SitesCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        protected override SiteWrapper CreateWrappedObject(object item)
        {
            return new SiteWrapper(item);
        }
    }

    [ComVisible(false)]
    sealed class SiteWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        static SiteWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal SiteWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal string Name
        {
            get { return Convert.ToString(this.GetPropertyValue(this.GetPropertyInfo("Name"))); }
        }

        internal ApplicationCollectionWrapper Applications
        {
            get
            {
                object result = this.GetPropertyValue(this.GetPropertyInfo("Applications"));
                if (result == null)
                {
                    return null;
                }

                return new ApplicationCollectionWrapper(result);
            }
        }
    }
}
