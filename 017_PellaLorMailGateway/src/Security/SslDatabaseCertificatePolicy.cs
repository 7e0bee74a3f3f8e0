using System;
using System.Security.Cryptography.X509Certificates;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Security
{
    /// <summary>
    /// Certificate with private key stored in data base.
    /// </summary>
    [Serializable]
    public sealed class SslDatabaseCertificatePolicy : SslCertificatePolicyBase
    {
        #region Member Constants
        /// <summary>
        /// Stamped on every write through Version and compared on read; key info is restored only
        /// from data carrying this exact version.
        /// </summary>
        private const int VERSION = 1;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Initialize a new instance of the SslDatabaseCertificatePolicy
        /// </summary>
        public SslDatabaseCertificatePolicy()
        {
        }

        /// <summary>
        /// Initialize a new instance of the SslDatabaseCertificatePolicy
        /// </summary>
        public SslDatabaseCertificatePolicy(CertificateKeyInfo certificateKeyInfo) : this()
        {
            _certificateKeyInfo = certificateKeyInfo;
        }

        /// <summary>
        /// Intialize a new instance of the SslDatabaseCertificatePolicy 
        /// with serialized data.
        /// </summary>
        /// <param name="info">All data to construct a new instance of the SslDatabaseCertificatePolicy</param>
        /// <param name="context">Source Information about the stream</param>
        private SslDatabaseCertificatePolicy(
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        #endregion

        #region Methods
        #region Public

        #region IFastSerializableObject
        /// <summary>
        /// Base data is read before the key info because SerializeObjectDataCallback writes it
        /// first; the two orders must stay in step. For any other version _certificateKeyInfo is
        /// left as it was.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            base.DeserializeObjectDataCallback(reader, version);

            if (version == VERSION)
			{
                // A stored value that is not a CertificateKeyInfo becomes null through the cast.
                _certificateKeyInfo = reader.ReadObject(null) as CertificateKeyInfo;
                _certificate = null;
			}
        }
        
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            base.SerializeObjectDataCallback(writer);

            writer.WriteObject(_certificateKeyInfo);
        }
        
        public override uint Version
        {
            get { return VERSION; }
        }
        #endregion

        #region IJSONWritableObject
        
        public override void JsonSerialize(JsonWriter writer)
        {
            // The attribute name must match the one read in JsonDeserialize, or the key info is
            // lost on a round trip.
            writer.Serialize(
                GetJsonAttributeSerializers(writer),
                writer.CreateAttributeSerializer<CertificateKeyInfo>("CertificateKeyInfo", _certificateKeyInfo, true));
        }
        #endregion
        #endregion

        #region IJSONReadableObject

        public override void JsonDeserialize(JsonReader reader)
        {
            // Cleared first so that JSON without the attribute leaves no key info from an earlier
            // state.
            _certificateKeyInfo = null;
            _certificate = null;
            
            reader.Deserialize(
                GetJsonAttributeDeserializers(reader),
                reader.CreateAttributeDeserializer("CertificateKeyInfo", delegate(CertificateKeyInfo v) { _certificateKeyInfo = v; }, null, true));
        }
        #endregion

        #region	Internal
        #endregion	// Internal

        #endregion //Methods

        #region Properties
        #region Public
        /// <summary>
        /// Certificate
        /// </summary>
        public override X509Certificate2 DotNetCertificate
        {
            // Built on first read and then cached in _certificate; stays null while no key info is
            // set.
            get 
            {
                // if we havn't already created it, and we can, create it now.
                if (_certificate == null && _certificateKeyInfo != null)
                {
                    _certificate = _certificateKeyInfo.GenerateX509Certificate();
                }
                
                return _certificate;
            }
        }

        /// <summary>
        /// Certificate key info
        /// </summary>
        public CertificateKeyInfo CertificateKeyInfo
        {
            get { return _certificateKeyInfo; }
            set { _certificateKeyInfo = value; _certificate = null; }
        }
        #endregion //Public
        #endregion //Properties

        #region Private Member Variables
        /// <summary>
        /// Certificate key info
        /// </summary>
        CertificateKeyInfo _certificateKeyInfo;

        /// <summary>
        /// Certificate
        /// </summary>
        X509Certificate2 _certificate;
        #endregion //Private Member Variables
    }
}
