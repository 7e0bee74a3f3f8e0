/*
 * Pairs an SMTP recipient with an index and picks the best available address for it.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

    internal struct ProcessingTransactionRecipient
    {
        public readonly Recipient Recipient;
        public readonly int Index;

        internal ProcessingTransactionRecipient(Recipient recipient, int index)
        {
            Recipient = recipient;
            Index = index;
        }

        /// <summary>
        /// Tries SMTPAddress, then OriginalSMTPAddress, then X500Address, taking the first that is
        /// not null or empty. For example, an empty SMTPAddress with an OriginalSMTPAddress of
        /// "a@b" returns "a@b".
        /// </summary>
        public string RecipientAddress
        {
            get
            {
                var address = Recipient.SMTPAddress;
                if (string.IsNullOrEmpty(address))
                {
                    address = Recipient.OriginalSMTPAddress;
                    if (string.IsNullOrEmpty(address))
                    {
                        address = Recipient.X500Address;
                    }
                }
                // An empty X500Address is turned into null, so callers see null, never "", when
                // all three addresses are missing.
                return string.IsNullOrEmpty(address) ? null : address;
            }
        }
    } // end of internal struct ProcessingTransactionRecipient
} // end of namespace PellaLor.Exchange.Processing.Transaction
