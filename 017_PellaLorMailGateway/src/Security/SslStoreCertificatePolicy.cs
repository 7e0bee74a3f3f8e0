/*
 * Picks the SSL certificate from the computer's certificate store by its subject. The subject is
 * the only state that is stored. The binary callbacks write and read it after the base class data,
 * and JSON keeps it under "CertificateSubject". DotNetCertificate looks the certificate up on
 * first use and caches it. Setting Subject or reading JSON clears that cache, so the next read
 * searches the store again.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Security
{
    /// <summary>
    /// Certificate from computer certificate store
    /// </summary>
    [Serializable]
    public sealed class SslStoreCertificatePolicy : SslCertificatePolicyBase
    {
        #region Member Constants
        /// <summary>
        /// Binary format version of this class. DeserializeObjectDataCallback reads the subject
        /// only when the stream carries this same number.
        /// </summary>
        private const int VERSION = 1;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Initialize a new instance of the SslCertificatePolicy
        /// </summary>
        public SslStoreCertificatePolicy()
        {
        }

        /// <summary>
        /// Initialize a new instance of the SslCertificatePolicy
        /// </summary>
        public SslStoreCertificatePolicy(string certificateSubject) : this()
        {
            _certificateSubject = certificateSubject;
        }

        /// <summary>
        /// Intialize a new instance of the SslCertificatePolicy with serialized data.
        /// </summary>
        /// <param name="info">All data to construct a new instance of the SslCertificatePolicy</param>
        /// <param name="context">Source Information about the stream</param>
        private SslStoreCertificatePolicy(
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        #endregion

        #region Methods
        #region Public

        #region IFastSerializableObject
        /// <summary>
        /// Reads in the same order SerializeObjectDataCallback writes: base data first, then the
        /// subject. For any other version the subject keeps its current value.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            base.DeserializeObjectDataCallback(reader, version);

            if (version == VERSION)
			{
				// The null argument is the value used when the stream holds none. The cached
				// certificate is left as it is here.
				_certificateSubject = reader.ReadString(null);
			}
        }
        
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            base.SerializeObjectDataCallback(writer);
            
            // Written after the base data, so a reader must take the base data first and this
            // string second.
            writer.Write(_certificateSubject);
        }
        
        public override uint Version
        {
            get { return VERSION; }
        }
        #endregion

        #region IJSONWritableObject
        
        public override void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                GetJsonAttributeSerializers(writer),
                writer.CreateAttributeSerializer<string>("CertificateSubject", _certificateSubject, true));
        }
        #endregion
        #endregion

        #region IJSONReadableObject

        /// <summary>
        /// The cache is cleared before the subject is read. DotNetCertificate then searches the
        /// store for whatever subject the JSON provides, or returns null when there is none.
        /// </summary>
        public override void JsonDeserialize(JsonReader reader)
        {
            // Reset the certificates
            _certificate = null;
            
            reader.Deserialize(
                GetJsonAttributeDeserializers(reader),
                reader.CreateAttributeDeserializer("CertificateSubject", delegate(string v) { _certificateSubject = v; }, null, true));
        }
        #endregion

        #region	Internal
        #endregion	// Internal

        #endregion //Methods

        #region Properties
        #region Public
        /// <summary>
        /// Certificate 
        /// Subject
        /// </summary>
        public string Subject
        {
            get { return _certificateSubject; }
            // Clearing the cache here makes the next DotNetCertificate read search for the new
            // subject rather than return the certificate of the old one.
            set { _certificateSubject = value; _certificate = null; }
        }

        /// <summary>
        /// .NET certificate that should be used in the ssl communication
        /// </summary>
        /// <returns>X509Certificate2</returns>
        public override X509Certificate2 DotNetCertificate
        {
            // Searches only while nothing is cached and the subject is not null or empty. A failed
            // search leaves the cache null, so every later read tries again.
            get 
            {
                // Get all certificates
                if (_certificate == null && !String.IsNullOrEmpty(_certificateSubject))
                {
                    X509Certificate2Collection certs;
                    if (SslCertificateManager.GetCertificatesFromStore(_certificateSubject, out certs))
                    {
                        foreach (X509Certificate2 cert in certs)
                        {
                            // The first certificate with a private key wins. One without a private
                            // key cannot prove this side's identity in an SSL handshake.
                            if (cert.HasPrivateKey)
                            {
                                _certificate = cert;
                                break;
                            }
                        }
                    }
                }

                // Null when the subject is empty, when the store lookup reports failure, or when
                // no matching certificate has a private key.
                return _certificate;
            }
        }
        #endregion //Public
        #endregion //Properties

        #region Private Member Variables
        /// <summary>
        /// Certificate subject
        /// </summary>
        string _certificateSubject;

        /// <summary>
        /// Certificate
        /// </summary>
        X509Certificate2 _certificate;
        #endregion //Private Member Variables
    }
}
