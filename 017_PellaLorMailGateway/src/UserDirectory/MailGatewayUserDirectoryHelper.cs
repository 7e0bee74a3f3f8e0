/*
 * Classifies mail for a domain as local, outbound or relayed by finding the first user owning an
 * address in that domain and comparing that user's group with a given group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    internal static class MailGatewayUserDirectoryHelper<TUserType> where TUserType : IMailGatewayUser
    {
        #region Internal Methods

        internal static MailDirectionEnum GetMailDirectionForOutboundEmail(Guid usergroupID, String domainName,
            IEnumerable<TUserType> users)
        {
            CultureInfo _ci = CultureInfo.InvariantCulture;
            foreach (TUserType _user in users)
            {
                if (_user.PrimarySMTPAddress.EndsWith(domainName, true, _ci))
                {
                    return _user.UsergroupID.Equals(usergroupID) ?
                        MailDirectionEnum.Local : MailDirectionEnum.Outbound;
                }
                foreach (String _secondary_smtp_address in _user.SecondarySMTPAddresses)
                {
                    if (_secondary_smtp_address.EndsWith(domainName, true, _ci))
                    {
                        return _user.UsergroupID.Equals(usergroupID) ?
                            MailDirectionEnum.Local : MailDirectionEnum.Outbound;
                    }
                }
            }
            return MailDirectionEnum.Relay;
        }

        #endregion
    }
}
