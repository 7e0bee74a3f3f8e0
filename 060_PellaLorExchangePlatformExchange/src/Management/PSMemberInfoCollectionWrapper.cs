/*
 * Wraps a member collection and reads one member by name through the collection's indexer.
 */
using System;
using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    internal sealed class PSMemberInfoCollectionWrapper : WrappedObject
    {
        private PSMemberInfoCollectionWrapper()
        {
        }

        internal PSMemberInfoCollectionWrapper(Object psObject) : base(psObject)
        {
        }

        internal PSPropertyInfoWrapper this[String name]
        {
            get 
            {
                // The indexer is reached as the "Item" property, with the name passed as its index
                // argument.
                return new PSPropertyInfoWrapper(GetPropertyValue(GetPropertyInfo("Item"), name));                
            }
        }        
    }
}
