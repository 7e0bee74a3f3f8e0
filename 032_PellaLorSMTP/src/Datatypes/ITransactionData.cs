/*
 * Declares what transactions share: a reader-writer lock for access, the inbound transaction id,
 * the sender address and a GUID.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Threading;

namespace PellaLor.SMTP.Datatypes
{
    public interface ITransactionData : IExDisposable
    {
        #region Public Properties
        //---PROPERTIES---
        IReaderWriterLock SyncObject { get; }
        Int64 InboundTransactionID { get; }
        String MailFrom { get; }
        Guid TransactionGUID { get; }
        #endregion Public Properties
    }
}
