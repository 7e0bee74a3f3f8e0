/*
 * Declares the mail gateway's data access on top of the enterprise provider: reading, writing and
 * deleting domains, and looking up a user's database state.
 */
namespace PellaLor.MailGateway.Data
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Common.Data;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
    using PellaLor.MailGateway.UserDirectory;

    internal interface IMailGatewayDataProvider :
        IEnterpriseDataProvider
    {
        List<IDomain> GetDomainList();

        /// <summary>
        /// Domain writes take cluster-aware wrappers rather than bare IDomain values.
        /// </summary>
        void SetDomainInformation(ClusterAwareData<IDomain> domain);

        void SetDomainList(ClusterAwareDataList<IDomain> domainList);

        void DeleteDomain(ClusterAwareData<IDomain> domain);

        /// <summary>
        /// Try-style lookup: the bool tells whether the user was found, and the state comes back
        /// through the out parameter.
        /// </summary>
        bool GetUserDBStateByUniqueID(Guid uniqueID, out MailGatewayUserDatabaseState userDBState);

        /// <summary>
        /// Marked obsolete, so any use draws a compiler warning.
        /// </summary>
        [Obsolete]
        NotificationList GetLegacyNotificationList();
    }
}
