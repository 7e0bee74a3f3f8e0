/*
 * Declares what the web administration can ask of the mail gateway. It joins the enterprise and
 * hosted admin contracts and adds domain upkeep, the routing list and its checks, server IP
 * addresses, routing domain errors, SSL certificate import, export and validation, and password
 * regeneration for a user.
 */
namespace PellaLor.MailGateway.Administration
{
    using System;
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Service;
    using PellaLor.Common.Security.Certificates;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Common.Web.Administration;
    using PellaLor.Enterprise.Administration;
    using PellaLor.MailGateway.UserDirectory;

    public interface IMailGatewayAdminInteraction :
        IEnterpriseAdminInteraction,
        IHostedAdminInteraction
    {
        // Additional Domain methods for WebAdmin
        IDomainDirectory GetDomainDirectory();

        void AddDomain(IDomain domain);

        void UpdateDomain(IDomain domain);

        void DeleteDomain(IDomain domain);

        ISettings GetRoutingList();

        void SetRoutingList(ISettings settings);

        bool CheckRoutingAddress(string address, ushort port);

        bool CheckRouting(Guid uniqueID);

        string[] GetServerIPAddresses();

        object[] GetRoutingDomainErrors();

        // Check Outbound Routings Command (Must be admin to initiate request).
        void CheckOutboundRoutings();

        /// <summary>
        /// Takes the certificate as PFX bytes and the password that opens them, and reports success
        /// as a bool.
        /// </summary>
        bool ImportSslCertificateIntoStore(byte[] pfxData, string password);

        /// <summary>
        /// Success comes back as the return value, and the certificate comes back as PFX bytes
        /// through the out parameter.
        /// </summary>
        bool ExportSslCertificate(Guid certificateUniqueID, string exportPassword,
                                  out byte[] pfxBytes);

        /// <summary>
        /// Returns the outcome as CertificateHelper's result enum, with any explanation given
        /// through errorMessage.
        /// </summary>
        CertificateHelper.CertificateValidationResultEnum
            ValidateCertificate(byte[] pfxCertificate,
                                string password,
                                out string errorMessage);

        void RegenerateAndSendPassword(Guid uniqueUserID);
    }
}
