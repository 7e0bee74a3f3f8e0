/*
 * Selects a domain name form: DNS, NetBIOS or plain domain name.
 */
namespace PellaLor.Exchange.Security
{
    public enum SystemUserAccountDomainNameTypeEnum
    {
        DnsDomainName = 1,
        NetbiosDomainName = 2,
        DomainName = 3
    }
}
