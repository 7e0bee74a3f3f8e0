using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
    /// <summary>
    /// Class which wraps response objects to UPLOAD_FILE requests.
    /// </summary>
    /// <typeparam name="TDATA">The inner type to wrap.</typeparam>
    public sealed class UploadFileResponseData<TDATA>: IJSONWritableObjectWithSurrogate
        where TDATA: class
    {
        /// <summary>
        /// Wrapped data, which is serialized in the <c>data</c> JSON attribute.
        /// </summary>
        private readonly TDATA _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadFileResponseData{TDATA}"/> class.
        /// </summary>
        /// <param name="data">The data to store, which when serialized, stored in the data attribute.</param>
        public UploadFileResponseData(TDATA data = null)
        {
            this._data = data;
        }

        /// <summary>
        /// This method is marked to be reserved and should not be used by the caller.
        /// This method is to be implemented by the target type to synchronize
        /// the instance's data.
        /// The implementing type is expected to use the passed writer to set
        /// JSON attribute value pairs.
        /// </summary>
        /// <param name="writer">JSON data writer.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // A null _data is still written under the "data" attribute; the other attributes are
            // not emitted.
            writer.Serialize(writer.CreateAttributeSerializer("data", _data));
        }
    }
}
