/*
 * Holds the known-user recipients of one message, each with its position, so a caller can sort
 * them by policy GUID and read them back in that order.
 */
using System;
using System.Collections.Generic;

using PellaLor.Exchange.UserDirectory;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Exchange.Processing
{

    /// <summary>
    /// Orders only by the user's PolicyGUID; Index keeps the recipient's original position. Users
    /// with equal policies compare as equal, and List.Sort is not stable, so their order among
    /// themselves is not kept.
    /// </summary>
    internal struct ProcessingTransactionKnownUser : IComparer<ProcessingTransactionKnownUser>, IComparable<ProcessingTransactionKnownUser>
    {
        public readonly IExchangeUser User;
        public readonly int Index;

        internal ProcessingTransactionKnownUser(IExchangeUser user, int index)
        {
            User = user;
            Index = index;
        }

        #region Comparer members

        public int Compare(ProcessingTransactionKnownUser x, ProcessingTransactionKnownUser y)
        {
            return x.CompareTo(y);
        }

        public int CompareTo(ProcessingTransactionKnownUser other)
        {
            return User.PolicyGUID.CompareTo(other.User.PolicyGUID);
        }

        #endregion
    }

    internal sealed class ProcessingTransaction
    {
        private readonly List<ProcessingTransactionKnownUser> _knownUsers;
        private readonly Sender _sender;

        private ProcessingTransaction()
        {
        }

        internal ProcessingTransaction(Sender sender, int recipientCount)
        {
            _sender = sender;
            // The list capacity is set from recipientCount.
            _knownUsers = new List<ProcessingTransactionKnownUser>(recipientCount);
        }

        public void AddUser(ProcessingTransactionKnownUser knownUser)
        {
            _knownUsers.Add(knownUser);
        }

        public void SortByPolicy()
        {
            // Sorts with CompareTo, so every User must be non-null.
            _knownUsers.Sort();
        }

        public ProcessingTransactionKnownUser GetKnownUser(int index)
        {
            // Index is a position after any sort, not the recipient Index.
            return _knownUsers[index];
        }

        #region Properties


        public int KnownUserCount
        {
            get { return _knownUsers.Count; }
        }

        public Sender Sender
        {
            get { return _sender; }
        }

        #endregion
    }
}
