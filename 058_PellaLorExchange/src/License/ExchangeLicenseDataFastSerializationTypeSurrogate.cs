/*
 * Lets the fast serializer rebuild ExchangeLicenseData. The base surrogate calls
 * DeserializeProductType, which builds the object straight from the reader.
 * RegisterSerializationSurrogate adds a new instance of this surrogate to SerializationWriter's
 * shared TypeSurrogates list.
 */
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;

namespace PellaLor.Exchange.License
{
    public sealed class ExchangeLicenseDataFastSerializationTypeSurrogate : LicenseDataFastSerializationTypeSurrogate<ExchangeLicenseData>
    {
        public ExchangeLicenseDataFastSerializationTypeSurrogate()
        {
        }

        #region Deserialization

        protected override ExchangeLicenseData DeserializeProductType(SerializationReader reader)
        {
            return new ExchangeLicenseData(reader);
        }

        #endregion

        #region Public Methods

        public override void RegisterSerializationSurrogate()
        {
            SerializationWriter.TypeSurrogates.Add(new ExchangeLicenseDataFastSerializationTypeSurrogate());
        }

        #endregion
    }
}
