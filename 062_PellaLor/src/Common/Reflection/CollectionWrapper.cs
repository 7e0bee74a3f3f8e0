/*
 * Presents a late-bound collection object as a typed sequence of wrappers. Each enumeration walks
 * the wrapped object as a non-generic IEnumerable and passes every element to the subclass's
 * CreateWrappedObject. It then returns an enumerator over the finished list, so wrappers are built
 * fresh on every pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace PellaLor.Common.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [DefaultMember("Item")]
    internal abstract class CollectionWrapper<T> : WrappedObject, IEnumerable<T>
        where T : WrappedObject
    {
        protected CollectionWrapper(object wrappedObject)
            : base(wrappedObject)
        {
        }

        /// <summary>
        /// The subclass converts one raw element into its wrapper type T.
        /// </summary>
        protected abstract T CreateWrappedObject(object item);

        #region IEnumerable Members

        /// <summary>
        /// Gets an IEnumerator for this collection
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return PrivateGetEnumerator().GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return PrivateGetEnumerator().GetEnumerator();
        }

        private List<T> PrivateGetEnumerator()
        {
            var list = new List<T>();
            // If the wrapped object is not IEnumerable, the cast yields null and the foreach
            // throws NullReferenceException.
            var newInternal = _wrappedObject as IEnumerable;
            foreach (var o in newInternal)
            {
                list.Add(CreateWrappedObject(o));
            }
            return list;
        }

        #endregion
    }
}
