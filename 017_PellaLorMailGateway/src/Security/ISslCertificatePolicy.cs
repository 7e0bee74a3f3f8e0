/*
 * Describes a stored SSL certificate as a datatype with its unique ID, two properties that each
 * return an X509Certificate2, and export to PFX.
 */
namespace PellaLor.MailGateway.Security
{
    using System;
    using PellaLor.Common.Datatypes;
    using dotNet = System.Security.Cryptography.X509Certificates;

    public interface ISslCertificatePolicy :
        IDatatype
    {
        Guid UniqueID { get; }

        dotNet.X509Certificate2 Certificate { get; }

        dotNet.X509Certificate2 DotNetCertificate { get; }

        /// <summary>
        /// Returns success, with the PFX bytes coming back through the out parameter.
        /// </summary>
        bool Export(string password, out byte[] pfxBytes);
    }
}
