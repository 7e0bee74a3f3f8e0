namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.

    using System;

    using PellaLor.Common.IO.Serialization.JSON;

    #endregion

    /// <summary>
    /// Represents a validation of outbound connector state request.
    /// </summary>
    public sealed class ValidateOutboundConnectorStateRequest : IJSONReadableObject
    {
        /// <summary>
        /// The address.
        /// </summary>
        private string _address;

        /// <summary>
        /// The port.
        /// </summary>
        private ushort _port;

        /// <summary>
        /// The unique ID.
        /// </summary>
        private Guid _uniqueID;

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>The address.</value>
        internal string Address
        {
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>The port.</value>
        internal ushort Port
        {
            get
            {
                return _port;
            }
        }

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
        /// Deserializes the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // A missing port defaults to 65535, and a missing ID or address falls back to
            // Guid.Empty or null.
            reader.Deserialize(
                new JsonAttributeDeserializer[]
                    {
                        reader.CreateAttributeDeserializer("UniqueID", v => _uniqueID = v, Guid.Empty, true),
                        reader.CreateAttributeDeserializer("Address", v => _address = v, (string)null, true),
                        reader.CreateAttributeDeserializer("Port", v => _port = v, (ushort)65535, true)
                    });
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>True, if validation succeeded; otherwise, false.</returns>
        internal bool Validate()
        {
            // A known connector ID is enough by itself. Without one, a non-empty address is
            // required. The port test always holds for a ushort.
            return this._uniqueID != Guid.Empty || (!string.IsNullOrEmpty(this._address) && this._port <= ushort.MaxValue);
        }
    }
}
