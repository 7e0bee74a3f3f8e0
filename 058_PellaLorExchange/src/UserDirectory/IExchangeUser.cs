/*
 * Extends the Active Directory user with Exchange attributes: the legacy Exchange DN, home server
 * name, address-book visibility and SID. It also carries extended properties that can be both read
 * and replaced.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Net.Mail;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties;

using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.UserDirectory
{
    public interface IExchangeUser : IEnterpriseActiveDirectoryUser
    {
        String LegacyExchangeDN { get; }
        String ExchangeHomeServerName { get; }
        Boolean HiddenFromAddressBook { get; }
        
        String Sid { get; }

        IExchangeUserExtendedProperties ExtendedProperties { get; set; }
    }
}
