/*
 * Names Exchange recipient kinds, each value a single bit, so several can be combined in one ulong
 * and tested with bitwise operations.
 */
namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
    public enum ExchangeRecipientTypeEnum : ulong
    {
        UserMailBox = 0x1,
        LinkedMailbox = 0x2,
        SharedMailbox = 0x4,
        LegacyMailbox = 0x8,
        RoomMailbox = 0x10,
        EquipmentMailbox = 0x20,
        MailContact = 0x40,
        MailEnabledUser = 0x80,
        MailEnabledUniversalDistributionGroup = 0x100,
        MailEnabledNonUniversalDistributionGroup = 0x200,
        MailEnabledUniversalSecurityGroup = 0x400,
        DynamicDistributionGroup = 0x800,
        MailEnabledPublicFolder = 0x1000,
        SystemAttendantMailbox = 0x2000,
        MailboxDatabaseMailbox = 0x4000,
        AcrossForestMailContact = 0x8000,
        User = 0x10000,
        Contact = 0x20000,
        UniversalDistributionGroup = 0x40000,
        UniversalSecurityGroup = 0x80000,
        NonUniversalGroup = 0x100000,
        DisabledUser = 0x200000,
        MicrosoftExchange = 0x400000,
        MicrosoftExchangeMailbox = 0x800000,
        /// <summary>
        /// 0x1000000 has no name; this member takes the next bit.
        /// </summary>
        ExchangeOnlineApplicationAccount = 0x2000000,

        /// <summary>
        /// 0x4000000 through 0x10000000 have no name; naming resumes at 0x20000000.
        /// </summary>
        ExchangeDiscoverySearchMailbox = 0x20000000,
        ExchangeOrganizationManagement = 0x40000000,
        /// <summary>
        /// 0x8000000000 is bit 39, beyond 32 bits, so the enum needs a 64-bit base type.
        /// </summary>
        ExchangeHealthMailbox = 0x8000000000,

        /// <summary>
        /// Unknown sets all 64 bits, so (Unknown &amp; flag) is non-zero for every flag; test it
        /// with ==.
        /// </summary>
        Unknown = ulong.MaxValue,
    }
}
