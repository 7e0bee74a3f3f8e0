namespace PellaLor.SMTP.Processing
{
    /// <summary>
    /// The check of the key that unlocks the inbound queue's option CatchAllResendToOriginalSender (a mail for an unknown
    /// recipient of a catch-all domain is filtered by the catch-all mailbox's policy but delivered to the address it was
    /// sent to). The maker's tool that generates these keys, and so the form of a valid key, is not part of the product: no key
    /// passes, and the option stays off, as it is without a key.
    /// </summary>
    internal static class GenerateCatchAllResendToOriginalKeyApplication
    {
        /// <summary>
        /// Whether the key unlocks the option: never, as no valid key can be told from another here.
        /// </summary>
        internal static bool ValidateKey(string key)
        {
            return false;
        }
    }
}
