using System;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    /// <summary>
    /// An object a shell command returned, read through reflection: its properties by name.
    /// </summary>
    internal sealed class PSObjectWrapper : WrappedObject
    {
        static PSObjectWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        private PSObjectWrapper()
        {
        }

        internal PSObjectWrapper(Object psObject) : base(psObject)
        {
        }

        internal PSMemberInfoCollectionWrapper Properties
        {
            get { return new PSMemberInfoCollectionWrapper(GetPropertyValue(GetPropertyInfo("Properties"))); }
        }

        /// <summary>
        /// The property of the name; null where the object has none.
        /// </summary>
        internal PSPropertyInfoWrapper GetProperty(String name)
        {
            PSPropertyInfoWrapper property = Properties[name];
            return property.InternalObject == null ? null : property;
        }
    }
}
