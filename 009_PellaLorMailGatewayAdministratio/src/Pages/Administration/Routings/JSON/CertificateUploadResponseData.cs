namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.
    using PellaLor.Common.IO.Serialization.JSON;
    #endregion

    /// <summary>
    /// Represents a response containing information about certificate uploading.
    /// </summary>
    public sealed class CertificateUploadResponseData : IJSONWritableObject
    {
        /// <summary>
        /// True, if the operation succeeded. Defaults to false.
        /// </summary>
        private readonly bool _success;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="CertificateUploadResponseData"/> class.
        /// </summary>
        public CertificateUploadResponseData(bool success)
        {
            // Only the outcome is reported. An upload that fails gives no reason to the client.
            _success = success;
        }

        /// <summary>
        /// Serializes this object using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The client reads a single "Success" field.
            writer.Serialize(
                new JsonAttributeSerializer[]
                    {
                        writer.CreateAttributeSerializer("Success", _success, true)
                    });
        }
    }
}
