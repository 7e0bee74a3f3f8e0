using System;
using System.Collections.Generic;

namespace PellaLor.Common
{
    /// <summary>
    /// Copies of the lists and arrays that settings hold, for their copy constructors: the copy
    /// holds copies of the items that can be cloned (<see cref="ICloneable{T}"/> or
    /// <see cref="System.ICloneable"/>) and the other items (strings, GUIDs, numbers) as they are.
    /// A null list or array stays null.
    /// </summary>
    public static class CloneableHelper
    {
        public static T[] Clone<T>(T[] array)
        {
            if (array == null)
            {
                return null;
            }
            T[] result = new T[array.Length];
            for (int index = 0; index != array.Length; index++)
            {
                result[index] = Clone(array[index]);
            }
            return result;
        }

        public static List<T> Clone<T>(this List<T> list)
        {
            if (list == null)
            {
                return null;
            }
            List<T> result = new List<T>(list.Count);
            foreach (T item in list)
            {
                result.Add(Clone(item));
            }
            return result;
        }

        public static T Clone<T>(T item)
        {
            if (item == null)
            {
                return item;
            }
            ICloneable<T> cloneable = item as ICloneable<T>;
            if (cloneable != null)
            {
                return cloneable.Clone();
            }
            // An item may clone itself as one of its interfaces (an ExIPAddress as an IExIPAddressEntry).
            foreach (Type interfaceType in item.GetType().GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(ICloneable<>))
                {
                    object copy = interfaceType.GetMethod("Clone").Invoke(item, null);
                    if (copy is T)
                    {
                        return (T)copy;
                    }
                }
            }
            System.ICloneable systemCloneable = item as System.ICloneable;
            if (systemCloneable != null && !(item is string))
            {
                return (T)systemCloneable.Clone();
            }
            return item;
        }
    }
}
