/*
 * String collection contract that inherits ICollection and IEnumerable, so an implementer supplies
 * both the typed CopyTo and GetEnumerator declared here and their untyped counterparts.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using System;
    using System.Collections;
    using PellaLor.Enterprise.Filters;


    public interface IstringCollection : ICollection, IEnumerable
    {
        int Count
        {
            get;
        }

        bool IsSynchronized
        {
            get;
        }

        object SyncRoot
        {
            get;
        }

        void CopyTo(System.String[] array, int arrayIndex);

        IstringEnumerator GetEnumerator();
    }
}
