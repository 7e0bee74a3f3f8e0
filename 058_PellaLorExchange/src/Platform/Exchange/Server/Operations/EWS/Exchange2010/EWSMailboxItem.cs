/*
 * Keeps the wrapped EWS binding and the item ID that derived mailbox items use for their server
 * calls. Derived classes reach the binding through WrappedBinding and may replace the ID, for
 * example after a move. Disposal clears both, so the item no longer holds its share of the
 * binding.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Ex2010WebServices;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2010
{
    abstract class EWSMailboxItem : ExDisposable, IMailboxItem
    {
        #region Members

        ReferenceCountedObject<ExchangeServiceBinding> _wrappedBinding;
        string _id;

        /// <summary>
        /// Being private, this constructor forces every derived class through the protected one, so
        /// a binding and an ID are always supplied.
        /// </summary>
        private EWSMailboxItem()
        {
        }

        protected EWSMailboxItem(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, string id)
        {
            _wrappedBinding = wrappedBinding;
            _id = id;
        }

        #endregion

        #region Public properties - IMailboxItem Members

        protected ReferenceCountedObject<ExchangeServiceBinding> WrappedBinding
        {
            get { return _wrappedBinding; }
        }

        public string ID
        {
            get { return _id; }
            protected set { _id = value; }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Releases this item's reference to the shared binding; after this, ID returns null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _id = null;

            if (_wrappedBinding != null)
            {
                // The binding is released only on explicit disposal; on the finalizer path the
                // field is only dropped, because other managed objects may already be finalized.
                if (disposing)
                {
                    _wrappedBinding.Dispose();
                }
                _wrappedBinding = null;
            }
        }

        #endregion
    }
}
