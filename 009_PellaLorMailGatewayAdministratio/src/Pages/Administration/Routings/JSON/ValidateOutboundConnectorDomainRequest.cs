namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives

    using System;

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Net.Mail;

    #endregion

    /// <summary>
    /// Represents a domain validation outbound connector request.
    /// </summary>
    public sealed class ValidateOutboundConnectorDomainRequest : IJSONReadableObject
    {
        /// <summary>
        /// The domain.
        /// </summary>
        private string _domain;

        /// <summary>
        /// The unique ID.
        /// </summary>
        private Guid _uniqueID = Guid.Empty;

        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        /// <value>The unique ID.</value>
        internal Guid UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <value>The domain.</value>
        internal string Domain
        {
            get
            {
                return _domain;
            }
        }

        /// <summary>
        /// Deserializes the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // Both fields are optional. A missing domain stays null, and a missing ID stays
            // Guid.Empty.
            reader.Deserialize(new JsonAttributeDeserializer[]
                                   {
                                       reader.CreateAttributeDeserializer("UniqueID", v => _uniqueID = v, Guid.Empty, true),
                                       reader.CreateAttributeDeserializer("Domain", v => _domain = v, (string)null, true)
                                   });

            if (_domain != null)
            {
                // Trimming and lowercasing before validation means " Example.COM " and
                // "example.com" are handled as the same domain.
                _domain = _domain.Trim().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>True, if validation succeeded; otherwise, false.</returns>
        internal bool Validate()
        {
            // A null or empty domain fails before the wildcard check is reached.
            return !string.IsNullOrEmpty(_domain) && MailStrategy.ValidateWildcardDomain(_domain);
        }
    }
}
