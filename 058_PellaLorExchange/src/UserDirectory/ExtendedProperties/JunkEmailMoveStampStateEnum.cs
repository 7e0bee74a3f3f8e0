/*
 * Tracks the junk-email move stamp lookup: unknown, value found, or failed on the first or second
 * attempt.
 */
namespace PellaLor.Exchange.UserDirectory.ExtendedProperties
{
    public enum JunkEmailMoveStampStateEnum : byte
    {
        Unknown = 1,
        ValueExists = 2,
        FirstRetrievalFailed = 3,
        SecondRetrievalFailed = 4
    }
}
