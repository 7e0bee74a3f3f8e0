/*
 * Defines byte-backed enums for Exchange server versions and server roles. Versions run from
 * Unknown at 1 up to Exchange2019 at 8 in release order. Each ExchangeEx alias has the same value
 * as its plain member, so casts and comparisons cannot tell the two apart.
 */
using PellaLor.Common.Core;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    public enum ExchangeServerVersionEnum : byte
    {
        Unknown = 1,
        Exchange2000 = 2,
        Exchange2003 = 3,
        Exchange2007 = 4,
        Exchange2010 = 5,
        Exchange2013 = 6,
        Exchange2016 = 7,
        Exchange2019 = 8,
        // the names the transport agents' registration provider (TransportRegistrationProvider) gives them
        ExchangeEx2007 = Exchange2007,
        ExchangeEx2010 = Exchange2010,
        ExchangeEx2013 = Exchange2013,
        ExchangeEx2016 = Exchange2016,
        ExchangeEx2019 = Exchange2019
    }

    /// <summary>
    /// Role values start at 1, so a zero value matches no named role.
    /// </summary>
    internal enum ExchangeServerRoleTypeEnum : byte
    {
        FrontEnd = 1,
        BackEnd = 2,
    }
}
