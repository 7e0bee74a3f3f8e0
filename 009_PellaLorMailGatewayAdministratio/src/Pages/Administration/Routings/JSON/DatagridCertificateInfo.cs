namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    using System;

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.MailGateway.Security;

    /// <summary>
    /// Represents a datagrid entry for a <see cref="DatagridCertificateInfo"/>.
    /// </summary>
    internal sealed class DatagridCertificateInfo : IJSONWritableObject
    {
        /// <summary>
        /// The unique ID of the certificate policy.
        /// </summary>
        private readonly Guid _uniqueID;

        /// <summary>
        /// Distinguished name of certificate holder/owner.
        /// </summary>
        private readonly string _subject;

        /// <summary>
        /// The date from which the certificate is valid.
        /// </summary>
        private readonly DateTime _validFrom;

        /// <summary>
        /// The date until the certificate is valid.
        /// </summary>
        private readonly DateTime _validTo;

        /// <summary>
        /// Whether the certificate is the active certificate.
        /// </summary>
        private readonly bool _isActiveCertificate;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="DatagridCertificateInfo"/> class.
        /// </summary>
        /// <param name="certificatePolicy">The certificate policy.</param>
        /// <param name="isActiveCertificate">Active certificate or not.</param>
        internal DatagridCertificateInfo(ISslCertificatePolicy certificatePolicy, bool isActiveCertificate)
        {
            // Every displayed value is read from the .NET certificate when the row is built, so
            // later changes to the policy do not show in this row.
            var x509Certificate = certificatePolicy.DotNetCertificate;

            _uniqueID = certificatePolicy.UniqueID;
            _subject = x509Certificate.SubjectName.Name;
            // The certificate gives its dates as local-time strings, and parsing them back with
            // the current culture gives DateTime values that sort chronologically rather than as
            // text.
            _validFrom = DateTime.Parse(x509Certificate.GetEffectiveDateString());
            _validTo = DateTime.Parse(x509Certificate.GetExpirationDateString());
            _isActiveCertificate = isActiveCertificate;
        }

        /// <summary>
        /// Gets the certificates distinguished name which is connected to certificate holder/owner.
        /// </summary>
        internal string Subject
        {
            // Used as the sort key for the subject column.
            get
            {
                return _subject;
            }
        }

        /// <summary>
        /// Gets the date from which the certificate is valid.
        /// </summary>
        internal DateTime ValidFrom
        {
            // Used as the sort key for the valid-from column.
            get
            {
                return _validFrom;
            }
        }

        /// <summary>
        /// Gets the date until the certificate is valid.
        /// </summary>
        internal DateTime ValidTo
        {
            // Used as the sort key for the valid-to column.
            get
            {
                return _validTo;
            }
        }

        /// <summary>
        /// Serializes this object using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // UniqueID identifies the policy, not the certificate, so client actions act on the
            // policy.
            writer.Serialize(
                new JsonAttributeSerializer[]
                    {
                        writer.CreateAttributeSerializer("UniqueID", _uniqueID, true),
                        writer.CreateAttributeSerializer("Subject", _subject, true),
                        writer.CreateAttributeSerializer("ValidFrom", _validFrom, true),
                        writer.CreateAttributeSerializer("ValidTo", _validTo, true),
                        writer.CreateAttributeSerializer("IsActiveCertificate", _isActiveCertificate, true)
                    });
        }
    }
}
