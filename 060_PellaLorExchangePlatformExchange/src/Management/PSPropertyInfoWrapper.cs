/*
 * Wraps a property-info object and exposes its Value by reflection, after the static constructor
 * has ensured the automation assembly is loaded.
 */
using System;
using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    internal sealed class PSPropertyInfoWrapper : WrappedObject
    {
        static PSPropertyInfoWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        private PSPropertyInfoWrapper()
        {
        }

        internal PSPropertyInfoWrapper(Object psObject) : base(psObject)
        {
        }

        internal Object Value
        {
            get 
            {
                return GetPropertyValue(GetPropertyInfo("Value"));
            }
        }
    }
}
