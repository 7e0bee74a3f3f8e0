/*
 * Extends the enterprise user directory for Exchange users. Users can be found by X.500 or X.400
 * address, by an address of unknown form, or by ADO message URI. Distribution groups can be
 * reached as a list, by SMTP address, or as all their SMTP addresses. The message-URI overload
 * takes a searchIfNotKnown flag that decides whether a user not yet known is searched for.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.UserDirectory
{
    public interface IExchangeUserDirectory : IEnterpriseUserDirectory<IExchangeUser>
    {
        IExchangeUser GetUserFromX500Address(String X500Address);
        IExchangeUser GetUserFromX400Address(String X400Address);
        IExchangeUser GetUserFromUnknownAddress(String address);

        IExchangeUser GetUserFromAdoMessageUri(String messageUri);
        IExchangeUser GetUserFromAdoMessageUri(String messageUri, Boolean searchIfNotKnown);

        List<String> GetDistributionGroupSMTPAddresses();
        ExchangeActiveDirectoryGroupList DistributionGroups { get; }
        IExchangeActiveDirectoryDistributionGroup GetDistributionGroupFromSMTPAddress(String smtpAddress);
    }
}
