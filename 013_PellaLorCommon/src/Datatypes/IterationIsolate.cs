/*
 * Wraps a sequence so that iteration runs over a copied list. The source enumerator is taken at
 * construction. GetEnumerator then drains it into a List, disposes it where it can, and walks the
 * copy by index, so changes to the source during a walk never reach the consumer. A non-generic
 * source has each item cast to T while it is copied.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace PellaLor.Common.Datatypes
{
    public sealed class IterationIsolate<T> : IEnumerable<T>, IEnumerable
    {
        /// <summary>
        /// The constructors set one of these two fields and leave the other null, and GetEnumerator
        /// uses the non-generic one when it is set.
        /// </summary>
        readonly IEnumerator<T> _enumeratorGeneric;
        readonly IEnumerator _enumerator;

        /// <summary>
        /// The enumerator is obtained here at construction, not when GetEnumerator is called.
        /// </summary>
        public IterationIsolate(IEnumerable<T> enumerable):this(enumerable.GetEnumerator())
        {
        }

        /// <summary>
        /// A source that is no generic enumerable (as a web control's item collection): each item is
        /// cast to T when the snapshot is taken.
        /// </summary>
        public IterationIsolate(IEnumerable enumerable)
        {
            _enumerator = enumerable.GetEnumerator();

            _enumeratorGeneric = null;
        }

        public IterationIsolate(IEnumerator<T> enumerator)
        {
            _enumerator = null;

            _enumeratorGeneric = enumerator;
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The copy is made here, before the caller's first MoveNext, by whichever copying
            // constructor matches the non-null field.
            return ((_enumerator != null) ? new IterationIsolateEnumerator<T>(_enumerator) :
                new IterationIsolateEnumerator<T>(_enumeratorGeneric));
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((_enumerator != null) ? new IterationIsolateEnumerator<T>(_enumerator) :
                new IterationIsolateEnumerator<T>(_enumeratorGeneric));
        }

        #endregion

        struct IterationIsolateEnumerator<S>:IEnumerator<S>, IEnumerator
        {
            List<S> _items;
            int _currentItem;

            internal IterationIsolateEnumerator(IEnumerator enumerator)
            {
                _items = new List<S>();

                while(enumerator.MoveNext())
                {
                    // An item that isn't an S makes this cast throw InvalidCastException during
                    // the copy.
                    _items.Add((S)enumerator.Current);
                }

                //
                // Dispose if IDisposable
                //
                IDisposable disposable = enumerator as IDisposable;

                if(disposable != null)
                {
                    disposable.Dispose();
                }

                // Index -1 sits before the first item because MoveNext increments before Current
                // reads.
                _currentItem = -1;
            }

            internal IterationIsolateEnumerator(IEnumerator<S> enumerator)
            {
                _items = new List<S>();

                while (enumerator.MoveNext())
                {
                    _items.Add(enumerator.Current);
                }

                //
                // Always supported
                //
                enumerator.Dispose();

                _currentItem = -1;
            }

            #region IEnumerator<T> Members

            public void Reset()
            {
                _currentItem = -1;
            }

            public bool MoveNext()
            {
                _currentItem++;

                // With two items, the first two calls move to indexes 0 and 1 and return true, and
                // the third reaches 2, which equals Count, and returns false.
                return (_currentItem != _items.Count) ?
                    true : false;
            }

            public S Current
            {
                // Before the first MoveNext the index is -1, and the list indexer throws.
                get { return _items[_currentItem]; }
            }

            public void Dispose()
            {
                _items.Clear();
                _items = null;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return _items[_currentItem]; }
            }

            #endregion
        }
    }
}
