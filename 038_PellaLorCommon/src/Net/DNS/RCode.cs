namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The response codes of a DNS answer (RFC 1035 4.1.1).
    /// </summary>
    public enum RCode : byte
    {
        NoError = 0,
        FormErr = 1,
        ServFail = 2,
        NXDomain = 3,
        NotImp = 4,
        Refused = 5
    }
}
