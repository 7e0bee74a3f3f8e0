using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes.Collections
{
    /// <summary>
    /// A list that owns its items: disposing the list disposes every item still in it, so a
    /// using block releases all of them at once.
    /// </summary>
    [ComVisible(false)]
    public class AutoDisposableList<T> : List<T>, IDisposable
        where T : IDisposable
    {
        public AutoDisposableList()
        {
        }

        public AutoDisposableList(int capacity)
            : base(capacity)
        {
        }

        public AutoDisposableList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void Dispose()
        {
            // A failing item does not keep the others from being disposed.
            for (int index = 0, end = Count; index != end; index++)
            {
                T item = this[index];
                if (item != null)
                {
                    try
                    {
                        item.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            Clear();
        }
    }
}
