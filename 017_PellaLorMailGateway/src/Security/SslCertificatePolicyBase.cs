/*
 * Abstract base for settings objects that supply a .NET certificate. Derived classes provide
 * DotNetCertificate and the JSON read and write, while this class contributes a GUID identity and
 * its serialization. Derived JSON code obtains the GUID's attribute serializer and deserializer
 * arrays and combines them with its own. Certificate and Export both go through DotNetCertificate,
 * and both Equals overloads compare by GUID only.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace PellaLor.MailGateway.Security
{
    using Common.Diagnostics;
    using Common.IO.Serialization;
    using Common.IO.Serialization.JSON;

    /// <summary>
    /// A policy used to provide a certificate.
    /// </summary>
    public abstract class SslCertificatePolicyBase : Common.Data.Settings, ISslCertificatePolicy, IEquatable<SslCertificatePolicyBase>
    {
        public override uint Version
        {
            get { return VERSION; }
        }

        protected SslCertificatePolicyBase()
        {
            _uniqueID = Guid.NewGuid();
        }

        /// <summary>
        /// The GUID is not assigned here; DeserializeObjectDataCallback restores it.
        /// </summary>
        protected SslCertificatePolicyBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The version is ignored, and exactly one GUID is read, matching
        /// SerializeObjectDataCallback.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            _uniqueID = reader.ReadGuid();
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
        }

        public abstract void JsonSerialize(JsonWriter writer);

        /// <summary>
        /// Returns a one-element array. A derived JsonSerialize is expected to merge it with its
        /// own attributes, or UniqueID will not be written.
        /// </summary>
        protected JsonAttributeSerializer[] GetJsonAttributeSerializers(JsonWriter writer)
        {
            return new JsonAttributeSerializer[]
            {
                writer.CreateAttributeSerializer("UniqueID", _uniqueID, serializeDefault: true)
            };
        }

        public abstract void JsonDeserialize(JsonReader reader);

        /// <summary>
        /// This is the counterpart of GetJsonAttributeSerializers, so a derived JsonDeserialize
        /// must include it for the GUID to be restored.
        /// </summary>
        protected JsonAttributeDeserializer[] GetJsonAttributeDeserializers(JsonReader reader)
        {
            return new JsonAttributeDeserializer[]
            {
                reader.CreateAttributeDeserializer("UniqueID", (v) => { _uniqueID = v; }, Guid.Empty, deserializeDefault: true)
            };
        }

        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        public X509Certificate2 Certificate
        {
            get { return DotNetCertificate; }
        }

        public abstract X509Certificate2 DotNetCertificate{get;}

        /// <summary>
        /// Exports the private CRT file as a collection of bytes which may then be used to
        /// write to an output file with the CRT extension.
        /// </summary>
        /// <param name="password">A password used to encrypt the output data.</param>
        /// <param name="pfxBytes">The exported data if successful, otherwise null (see function return value).</param>
        /// <returns><c>true</c> if successful, otherwise <c>false</c>.</returns>
        public bool Export(string password, out byte[] pfxBytes)
        {
            // DotNetCertificate is read once into a local, so the null check and the export both
            // use the same object.
            X509Certificate2 certificate = DotNetCertificate;
            if (certificate != null)
            {
                try
                {
                    // Any exception from the export is caught below. In that case, or when there
                    // is no certificate, the method returns false with pfxBytes set to null.
                    pfxBytes = certificate.Export(X509ContentType.Pkcs12, password);
                    return pfxBytes != null;
                }
                catch (Exception)
                {
                }
            }
            pfxBytes = null;
            return false;
        }

        #region IEquatable<ISslCertificatePolicy> Members

        /// <summary>
        /// An ISslCertificatePolicy that does not derive from this class becomes null through the
        /// as cast, so the call returns false.
        /// </summary>
        public bool Equals(ISslCertificatePolicy other)
        {
            return Equals(other as SslCertificatePolicyBase);
        }

        #endregion

        #region IEquatable<SslCertificatePolicyBase> Members

        /// <summary>
        /// Equality is by GUID only, so two policies that yield the same certificate are still
        /// unequal when their IDs differ.
        /// </summary>
        public bool Equals(SslCertificatePolicyBase other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if ((object)other == null)
            {
                return false;
            }
            return _uniqueID.Equals(other._uniqueID);
        }

        #endregion

        /// <summary>
        /// Declared as int, and converted implicitly to uint when returned from Version.
        /// </summary>
        private const int VERSION = 1;

        private Guid _uniqueID = Guid.Empty;
    }
}
