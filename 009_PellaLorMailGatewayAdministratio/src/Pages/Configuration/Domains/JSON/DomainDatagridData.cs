/*
 * Wraps one domain for the domains datagrid together with the username of its catch-all mailbox.
 * It writes the domain to JSON as the domain's own attributes plus that name. CreateList builds
 * the wrappers for a whole domain list and resolves each catch-all mailbox ID against a user list
 * fetched once per call.
 */
#region

using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.MailGateway.UserDirectory;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains.JSON
{
    public sealed class DomainDatagridData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        private readonly IDomain _domain;
        private readonly string _catchAllMailboxName;

        private DomainDatagridData(IDomain domain, string catchAllMailboxName)
        {
            _domain = domain;
            _catchAllMailboxName = catchAllMailboxName;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            // The CatchAllMailboxName attribute is written only when a mailbox ID is set. It can
            // still be an empty string when that ID matched no user.
            if (_domain.CatchAllMailboxID != Guid.Empty)
            {
                writer.Serialize(_domain.GetJsonAttributeSerializers(writer),
                    writer.CreateAttributeSerializer("CatchAllMailboxName", _catchAllMailboxName));
            }
            else
            {
                writer.Serialize(_domain.GetJsonAttributeSerializers(writer));
            }
        }

        internal IDomain Domain
        {
            get
            {
                return _domain;
            }
        }

        internal string CatchAllMailboxName
        {
            get
            {
                return _catchAllMailboxName;
            }
        }

        internal static List<DomainDatagridData> CreateList(List<IDomain> domainList)
        {
            // Capacity is preset to the input count because exactly one wrapper is added per
            // domain.
            List<DomainDatagridData> ddd = new List<DomainDatagridData>(domainList.Count);

            PluginUserList userList = EnterpriseCacheManager.GetUserList(true);
            IPluginUser catchAllMailbox;

            foreach (IDomain domain in domainList)
            {
                // Reset on every pass so that a domain without a catch-all ID never inherits the
                // user found for the previous domain.
                catchAllMailbox = null;

                if (domain.CatchAllMailboxID != Guid.Empty)
                {
                    catchAllMailbox = userList.GetUser(domain.CatchAllMailboxID);
                }

                ddd.Add(new DomainDatagridData(domain, catchAllMailbox != null ? catchAllMailbox.Username : string.Empty));
            }

            return ddd;
        }
    }
}
