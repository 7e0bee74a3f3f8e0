using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Ex2013WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2013
{
    internal abstract class EWSMailboxItem : PellaLor.Common.ExDisposable, IMailboxItem
    {
        private ReferenceCountedObject<ExchangeServiceBinding> _wrappedBinding;
        private string _id;

        /// <summary>
        /// Keeps derived items from being created without a binding and an id, since only the
        /// protected constructor can be chained to.
        /// </summary>
        private EWSMailboxItem()
        {}

        /// <summary>
        /// Stores both values as given, with no null check, so a null binding or id only shows up
        /// when a derived item uses it.
        /// </summary>
        protected EWSMailboxItem(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, string id)
        {
            _wrappedBinding = wrappedBinding;
            _id = id;
        }

        /// <summary>
        /// Derived items reach the shared service through this. It returns null once Dispose has
        /// run.
        /// </summary>
        protected ReferenceCountedObject<ExchangeServiceBinding> WrappedBinding
        {
            get { return _wrappedBinding; }
        }

        /// <summary>
        /// Implements <see cref="PellaLor.Exchange.Platform.IMailboxItem.ID"/>.
        /// </summary>
        public string ID
        {
            get { return _id; }
            protected set { _id = value; }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="PellaLor.Common.ExDisposable"/> object.
        /// </summary>
        /// <param name="disposing">true if called by <see cref="PellaLor.Common.ExDisposable.Dispose()"/>;
        /// otherwise false if called by the garbage collector. If disposing equals true, the method has
        /// been called directly or indirectly  by a user's code. Managed and unmanaged resources can be disposed.
        /// If disposing equals false, the method has been called by the  runtime from inside the finalizer and
        /// only unmanaged resources can be disposed. When an exception is thrown by this method it should be
        /// ignored, since finalizers should never throw exceptions.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // After disposal ID returns null, and WrappedBinding also returns null because the
            // field is cleared below.
            _id = null;
            if (_wrappedBinding != null)
            {
                if (disposing)
                {
                    _wrappedBinding.Dispose();
                }
                _wrappedBinding = null;
            }
        }
    }
}
