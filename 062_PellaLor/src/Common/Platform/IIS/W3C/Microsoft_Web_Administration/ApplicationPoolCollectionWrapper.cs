/*
 * Wraps the application pool collection that ServerManagerWrapper.ApplicationPools builds from the
 * object it reads by reflection. A name lookup goes through the collection's string indexer.
 * Remove hands the unwrapped pool back to the collection's own Remove. CreateWrappedObject turns
 * items into ApplicationPoolWrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    /// <summary>
    /// Microsoft_Web_Administration.ApplicationPoolCollection Wrapper
    /// </summary>
    [ComVisible(false)]
    internal sealed class ApplicationPoolCollectionWrapper : CollectionWrapper<ApplicationPoolWrapper>
    {
        static ApplicationPoolCollectionWrapper()
        {
            AdministrationLoader.EnsureLoad();
        }

        internal ApplicationPoolCollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        internal void Remove(ApplicationPoolWrapper applicationPool)
        {
            // The overload is chosen by the wrapped pool's InternalType, and InternalObject is
            // passed rather than the wrapper, because the remote method expects its own pool type.
            MethodInfo mi = GetMethodInfo("Remove", new Type[] { applicationPool.InternalType });
            Invoke(mi, new object[] { applicationPool.InternalObject });
        }

        /// <summary>
        /// Gets the <see cref="ApplicationPoolWrapper"/> with the specified name.
        /// </summary>
        internal ApplicationPoolWrapper this[string name]
        {
            get
            {
                // A C# indexer is exposed to reflection as a property named Item, so the
                // string-keyed indexer is found by that name and the string parameter type.
                PropertyInfo pi = GetPropertyInfo("Item", new Type[] { typeof(string) });

                object retval = GetPropertyValue(pi, name);

                // A null result is returned as null rather than wrapped, so callers test the
                // returned wrapper for null.
                if (retval != null)
                {
                    return new ApplicationPoolWrapper(retval);
                }

                return null;
            }
        }

        protected override ApplicationPoolWrapper CreateWrappedObject(object item)
        {
            return new ApplicationPoolWrapper(item);
        }
    }
}
