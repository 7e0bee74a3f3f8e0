/*
 * Common state of a mail processing transaction: mail direction, sender, a typed recipient list,
 * and a post-processing e-mail manipulation manager fixed at construction. Instances are reference
 * counted through ReferenceCounter and can be reused from a pool. Initialize resets the sender and
 * direction for a new message, and ReleasedToPool clears the per-message state. Subclasses fill
 * and read the recipient list through AddRecipient and GetRecipient, or through the protected
 * field directly.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using System.Collections.Generic;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

    internal class ProcessingTransactionBase<TRecipientType> : ReferenceCounter, IProcessingTransaction
    {
        /// <summary>
        /// Readonly, so the manager survives pooling and is shared by every message the instance
        /// handles.
        /// </summary>
        private readonly IPolicyActionPostProcessingEmailManipulationManager _policyActionPostProcessingManager;
        private MailDirectionEnum _mailDirection;
        private Sender _sender;

        protected List<TRecipientType> _recipientList;

        /// <summary>
        /// Being private, this constructor leaves the protected constructor as the only way for
        /// subclasses to build an instance.
        /// </summary>
        private ProcessingTransactionBase()
        {
        }

        /// <summary>
        /// recipientCount only sets the list's starting capacity; a negative value makes the List
        /// constructor throw ArgumentOutOfRangeException.
        /// </summary>
        protected ProcessingTransactionBase(Sender sender, int recipientCount, MailDirectionEnum mailDirection, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager)
        {
            _mailDirection = mailDirection;
            _sender = sender;
            _recipientList = new List<TRecipientType>(recipientCount);
            _policyActionPostProcessingManager = policyActionPostProcessingManager;
        }

        /// <summary>
        /// Leaves the recipient list and the manager alone, so the list must already have been
        /// emptied by ReleasedToPool.
        /// </summary>
        public void Initialize(Sender sender, int recipientCount, MailDirectionEnum mailDirection)
        {
            _mailDirection = mailDirection;
            _sender = sender;
        }

        /// <summary>
        /// Subclasses that override this must call the base so that the recipients are cleared and
        /// the manager is notified.
        /// </summary>
        public virtual void ReleasedToPool()
        {
            _sender = null;
            _recipientList.Clear();
            _policyActionPostProcessingManager.ReleasedToPool();
        }

        /// <summary>
        /// The last reference is gone: the transaction lets go of its sender and recipients.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            // Unlike ReleasedToPool, this does not call ReleasedToPool on the manager.
            _sender = null;
            _recipientList.Clear();
        }

        public MailDirectionEnum MailDirection
        {
            get
            {
                return _mailDirection;
            }
        }

        public Sender Sender
        {
            get
            {
                return _sender;
            }
        }

        /// <summary>
        /// Entries are appended with no check for duplicates, and the list grows past the capacity
        /// given at construction if needed.
        /// </summary>
        internal void AddRecipient(TRecipientType recipient)
        {
            _recipientList.Add(recipient);
        }

        /// <summary>
        /// An index outside 0 to RecipientCount - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        internal TRecipientType GetRecipient(int index)
        {
            return _recipientList[index];
        }

        /// <summary>
        /// Counts the recipients actually added, not the recipientCount given to the constructor.
        /// </summary>
        public int RecipientCount
        {
            get
            {
                return _recipientList.Count;
            }
        }

        public IPolicyActionPostProcessingEmailManipulationManager PolicyActionPostProcessingEmailManipulationManager
        {
            get
            {
                return _policyActionPostProcessingManager;
            }
        }
    } // end of internal class ProcessingTransactionBase<TRecipientType> : IProcessingTransaction
} // end of namespace PellaLor.Exchange.Processing.Transaction
