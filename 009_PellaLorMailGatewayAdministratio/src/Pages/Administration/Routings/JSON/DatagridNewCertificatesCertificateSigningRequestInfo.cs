namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.MailGateway.Security;
    #endregion

    /// <summary>
    /// Represents a datagrid entry for a <see cref="DatagridNewCertificatesCertificateSigningRequestInfo"/>.
    /// </summary>
    internal sealed class DatagridNewCertificatesCertificateSigningRequestInfo : IJSONWritableObject
    {
        /// <summary>
        /// The certificate key information.
        /// </summary>
        private readonly CertificateKeyInfo _certificateKeyInfo;

        /// <summary>
        /// The certificate signing request information.
        /// </summary>
        private readonly CertificateSigningRequestInfo _certificateSigningRequestInfo;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="DatagridNewCertificatesCertificateSigningRequestInfo"/> class.
        /// </summary>
        /// <param name="certificateKeyInfo">The certificate key information.</param>
        internal DatagridNewCertificatesCertificateSigningRequestInfo(CertificateKeyInfo certificateKeyInfo)
        {
            // The signing request info is taken from the key info once and kept, so sorting and
            // serialization use the same object.
            _certificateKeyInfo = certificateKeyInfo;
            _certificateSigningRequestInfo = _certificateKeyInfo.CertificateSigningRequestInfo;
        }

        /// <summary>
        /// Gets the certificate key information.
        /// </summary>
        /// <value>The certificate key information.</value>
        internal CertificateKeyInfo CertificateKeyInfo
        {
            // Used as the sort key for the creation-time column.
            get
            {
                return _certificateKeyInfo;
            }
        }

        /// <summary>
        /// Gets the certificate signing request information.
        /// </summary>
        /// <value>The certificate signing request information.</value>
        internal CertificateSigningRequestInfo CertificateSigningRequestInfo
        {
            // Its string form is the sort key for the domains column.
            get
            {
                return _certificateSigningRequestInfo;
            }
        }

        /// <summary>
        /// Serializes this object using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The whole signing request object is serialized under one attribute, so its own JSON
            // shape reaches the client unchanged.
            writer.Serialize(
                new JsonAttributeSerializer[]
                    {
                        writer.CreateAttributeSerializer("UniqueID", _certificateKeyInfo.UniqueID, true),
                        writer.CreateAttributeSerializer("CreateTimeUTC", _certificateKeyInfo.CreateTimeUTC, true),
                        writer.CreateAttributeSerializer("CertificateSigningRequest", _certificateSigningRequestInfo, true)
                    });
        }
    }
}
