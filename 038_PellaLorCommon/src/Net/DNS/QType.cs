namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The types of resource record a query asks for (RFC 1035 3.2.2, RFC 3596, RFC 4408).
    /// </summary>
    public enum QType : ushort
    {
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SPF = 99,
        ANY = 255
    }
}
