/*
 * Pairs a known Exchange user with an index and orders such pairs by the user's policy GUID. This
 * is the ordering that InboundProcessingTransactionBase.SortByPolicy relies on.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Exchange.UserDirectory;
    using PellaLor.Enterprise.UserDirectory;

    /// <summary>
    /// Compare ignores the instance it is called on and simply forwards to x.CompareTo(y).
    /// </summary>
    internal struct ProcessingTransactionKnownUser : IComparer<ProcessingTransactionKnownUser>, IComparable<ProcessingTransactionKnownUser>
    {
        public readonly IExchangeUser User;
        /// <summary>
        /// Index plays no part in comparison, so sorting leaves it as given to the constructor.
        /// </summary>
        public readonly int Index;

        internal ProcessingTransactionKnownUser(IExchangeUser user, int index)
        {
            User = user;
            Index = index;
        }

        public int Compare(ProcessingTransactionKnownUser x, ProcessingTransactionKnownUser y)
        {
            return x.CompareTo(y);
        }

        /// <summary>
        /// A default-constructed value has a null User, and comparing it throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(ProcessingTransactionKnownUser other)
        {
            return User.PolicyGUID.CompareTo(other.User.PolicyGUID);
        }
    } // end of internal struct ProcessingTransactionKnownUser : IComparer<ProcessingTransactionKnownUser>, IComparable<ProcessingTransactionKnownUser>
} // end of namespace PellaLor.Exchange.Processing.Transaction
