using System;
using System.Collections.Generic;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// The registrations of one kind of resource of the Exchange servers (their SMTP services, web service sites or
    /// PowerShell sites) in the order they were found; after Sort the local ones come first, and GetRegistration hands
    /// out the first.
    /// </summary>
    internal sealed class ExchangeServerResourceDirectory<T> where T : class, IComparable<T>
    {
        private readonly List<T> _registrations = new List<T>();

        /// <summary>
        /// Gets the number of registrations.
        /// </summary>
        internal int Count
        {
            get
            {
                lock (_registrations)
                {
                    return _registrations.Count;
                }
            }
        }

        /// <summary>
        /// Gets the registration at the given position.
        /// </summary>
        internal T this[int index]
        {
            get
            {
                lock (_registrations)
                {
                    return _registrations[index];
                }
            }
        }

        /// <summary>
        /// Adds a registration; one already held (by the text it is shown by) is not added again.
        /// </summary>
        internal void AddRegistration(T registration)
        {
            lock (_registrations)
            {
                foreach (T held in _registrations)
                {
                    if (String.Equals(held.ToString(), registration.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                _registrations.Add(registration);
            }
        }

        /// <summary>
        /// Removes a registration.
        /// </summary>
        internal void RemoveRegistration(T registration)
        {
            lock (_registrations)
            {
                _registrations.Remove(registration);
            }
        }

        /// <summary>
        /// Gets the registration to use: the first, or null when there is none.
        /// </summary>
        internal T GetRegistration()
        {
            lock (_registrations)
            {
                return _registrations.Count != 0 ? _registrations[0] : null;
            }
        }

        /// <summary>
        /// Orders the registrations by their comparison (the local ones first), keeping the order found among equals.
        /// </summary>
        internal void Sort()
        {
            lock (_registrations)
            {
                List<T> sorted = new List<T>(_registrations.Count);
                foreach (T registration in _registrations)
                {
                    int index = sorted.Count;
                    while (index > 0 && registration.CompareTo(sorted[index - 1]) < 0)
                    {
                        index--;
                    }
                    sorted.Insert(index, registration);
                }
                _registrations.Clear();
                _registrations.AddRange(sorted);
            }
        }
    }
}
