namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    using System.Collections.Generic;

    using PellaLor.Common.IO.Serialization.JSON;

    /// <summary>
    /// Represents information about server IP adresses.
    /// </summary>
    internal sealed class ServerIPAddressInformation : IJSONWritableObject
    {
        /// <summary>
        /// The server IP addresses.
        /// </summary>
        private readonly List<string> _serverIPAddresses;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ServerIPAddressInformation"/> class.
        /// </summary>
        /// <param name="serverIPAddresses">The server IP addresses.</param>
        internal ServerIPAddressInformation(List<string> serverIPAddresses)
        {
            // The caller's list is kept by reference, so changes made before serialization are
            // included.
            _serverIPAddresses = serverIPAddresses;
        }

        /// <summary>
        /// Serializes this object using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The lowercase key "ipAddresses" is the name the client script reads.
            writer.Serialize(
                new JsonAttributeSerializer[]
                    {
                        writer.CreateAttributeSerializer("ipAddresses", _serverIPAddresses, true)
                    });
        }
    }
}
