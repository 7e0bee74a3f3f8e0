namespace PellaLor.Common.Algorithms.GreyListing.Service.Data
{
    /// <summary>
    /// What a greylisting check is made for.
    /// </summary>
    public enum GreyListingLingerCheckStateEnum
    {
        /// <summary>
        /// The mail is not delivered yet (the SMTP session asks whether to accept the recipient).
        /// </summary>
        Pending = 0,

        /// <summary>
        /// The mail is being delivered; an accepted triplet is recorded as one that delivered
        /// mail, which then vouches for its sender domain from the same IP address.
        /// </summary>
        Send = 1
    }
}
