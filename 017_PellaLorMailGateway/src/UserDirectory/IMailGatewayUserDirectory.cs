/*
 * Adds one mail-gateway query to the enterprise user directory: the mail direction to apply to
 * outbound email for a given user group and domain name.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    /// <summary>
    /// Because of the out modifier, a directory of a derived user type can be used where a base
    /// mail-gateway user type is expected.
    /// </summary>
    public interface IMailGatewayUserDirectory<out TUserType> : IEnterpriseUserDirectory<TUserType>
        where TUserType : IMailGatewayUser
    {
        MailDirectionEnum GetMailDirectionForOutboundEmail(Guid usergroupID, string domainName);
    }
}
