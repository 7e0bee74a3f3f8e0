/*
 * Stores a PEM-encoded private key, public key, certificate signing request and signed
 * certificate, together with an identity GUID and a creation time, and turns them into a .NET
 * certificate with its private key attached. Create fills the three PEM strings from a
 * BouncyCastle key pair and request, and the certificate string is set afterwards through its
 * property. The binary and JSON paths each write and read the same six fields in one fixed order.
 * Subject details come from the stored request or, when there is none, from the generated
 * certificate. Failures in either path are logged when exception logging is enabled and yield null
 * instead of an exception.
 */
using System;
using System.ComponentModel;

namespace PellaLor.MailGateway.Security
{
    using Common.Diagnostics;
    using Common.IO.Serialization;
    using Common.IO.Serialization.JSON;

    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;

    /// <summary>
    /// A holder of a pair of keys like a public/private key, this is meant to be used in conjection with a asymetrical encryption algorithm.
    /// </summary>
    [Serializable]
    public sealed class CertificateKeyInfo : FastSerializableObject, IEquatable<CertificateKeyInfo>, IJSONSerializableObject
    {
        /// <summary>
        /// A fresh GUID and the current UTC time are set here. Besides deserialization, this is the
        /// only place they are assigned, because UniqueID and CreateTimeUTC have no setters.
        /// </summary>
        public CertificateKeyInfo()
        {
            _uniqueID = Guid.NewGuid();
            _createTimeUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// keyPair is dereferenced directly, so a null key pair throws here. The certificate field
        /// is left null until a caller assigns the signed certificate through the Certificate
        /// property.
        /// </summary>
        internal static CertificateKeyInfo Create(AsymmetricCipherKeyPair keyPair, Pkcs10CertificationRequest csr)
        {
            return new CertificateKeyInfo()
            {
                _privateKey = SslCertificateManager.PemFormatData(keyPair.Private),
                _publicKey = SslCertificateManager.PemFormatData(keyPair.Public),
                _certificateSigningRequest = SslCertificateManager.PemFormatData(csr)
            };
        }

        #region Serializable Code

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateKeyInfo"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <remarks>
        /// This &lt;init&gt;()-instance-method is a constructor used only for the purpose of 
        /// serialization. 
        /// 
        /// *** INTENDED FOR SERIALIZATION USE ONLY! *** NOT FOR GENERAL USE! *** 
        /// </remarks>
        private CertificateKeyInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Reads the fields in exactly the order SerializeObjectData writes them. Adding, removing
        /// or reordering a field on one side only would misalign every read that follows it.
        /// </summary>
        public override sealed void DeserializeObjectData(SerializationReader reader)
        {
            _uniqueID = reader.ReadGuid();
            _createTimeUTC = reader.ReadDateTime();
            _privateKey = reader.ReadString();
            _publicKey = reader.ReadString();
            _certificateSigningRequest = reader.ReadString();
            _certificate = reader.ReadString();
        }

        public override sealed void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
            writer.Write(_createTimeUTC);
            writer.Write(_privateKey);
            writer.Write(_publicKey);
            writer.Write(_certificateSigningRequest);
            writer.Write(_certificate);
        }
        #endregion

        /// <summary>
        /// Every attribute is written with serializeDefault true, so null strings and an empty GUID
        /// are still emitted. The names must match the ones JsonDeserialize looks for.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("UniqueID", _uniqueID, serializeDefault: true),
                writer.CreateAttributeSerializer("CreateTimeUTC", _createTimeUTC, serializeDefault: true),
                writer.CreateAttributeSerializer("PrivateKey", _privateKey, serializeDefault: true),
                writer.CreateAttributeSerializer("PublicKey", _publicKey, serializeDefault: true),
                writer.CreateAttributeSerializer("CertificateSigningRequest", _certificateSigningRequest, serializeDefault: true),
                writer.CreateAttributeSerializer("Certificate", _certificate, serializeDefault: true)
            );
        }

        /// <summary>
        /// The third argument of each deserializer is the default for that attribute: Guid.Empty,
        /// default(DateTime), or null for the PEM strings.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("UniqueID", (v) => { _uniqueID = v; }, Guid.Empty, deserializeDefault: true),
                reader.CreateAttributeDeserializer("CreateTimeUTC", (v) => { _createTimeUTC = v; }, default(DateTime), deserializeDefault: true),
                reader.CreateAttributeDeserializer("PrivateKey", (string v) => { _privateKey = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("PublicKey", (string v) => { _publicKey = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("CertificateSigningRequest", (string v) => { _certificateSigningRequest = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("Certificate", (string v) => { _certificate = v; }, null, deserializeDefault: true)
            );
        }

        [Description("A unique ID for this CertificateKeyInfo")]
        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        [Description("The create time UTC for when this CertificateKeyInfo was created by the user")]
        public DateTime CreateTimeUTC
        {
            get { return _createTimeUTC; }
        }

        [Description("The private key for the certificate")]
        public string PrivateKey
        {
            get { return _privateKey; }
            set { _privateKey = value; }
        }

        [Description("The public key for the certificate")]
        public string PublicKey
        {
            get { return _publicKey; }
            set { _publicKey = value; }
        }

        [Description("The certificate signing request that is sent to the certificate authority (Verisign, Comodo etc.)")]
        public string CertificateSigningRequest
        {
            get { return _certificateSigningRequest; }
            set { _certificateSigningRequest = value; }
        }

        [Description("The certificate returned from the certificate authority - the '.CRT' file")]
        public string Certificate
        {
            get { return _certificate; }
            set { _certificate = value; }
        }

        /// <summary>
        /// Recomputed on every get by parsing PEM text, so callers that read it repeatedly pay the
        /// parsing cost each time.
        /// </summary>
        public CertificateSigningRequestInfo CertificateSigningRequestInfo
        {
            get
            {
                CertificateSigningRequestInfo info = null;
                try
                {
                    Org.BouncyCastle.Asn1.X509.X509Name subject = null;

                    // The stored request is preferred. The certificate is consulted only when no
                    // request text is present.
                    if (!string.IsNullOrEmpty(_certificateSigningRequest))
                    {
                        Pkcs10CertificationRequest csr = SslCertificateManager.PemReadData<Pkcs10CertificationRequest>(_certificateSigningRequest);
                        subject = csr.GetCertificationRequestInfo().Subject;
                    }
                    else
                    {
                        // GenerateX509Certificate returns null when no certificate is stored or
                        // building it fails. subject then stays null and the property returns
                        // null.
                        var crt = GenerateX509Certificate();
                        if (crt != null && crt.Subject != null && crt.Subject != string.Empty)
                        {
                            // crt.Subject is the .NET distinguished-name string. BouncyCastle's
                            // X509Name parses it back into attributes that Create can read.
                            subject = new Org.BouncyCastle.Asn1.X509.X509Name(crt.Subject);
                        }
                    }

                    if (subject != null)
                    {
                        // Create itself returns null when the subject holds none of the seven
                        // recognised attributes, so a non-null subject can still end in a null
                        // result.
                        info = CertificateSigningRequestInfo.Create(subject);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception, such as unreadable PEM text, is caught here, so a corrupt
                    // field shows up only as a null result.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
                    }
                    info = null;
                }
                return info;
            }
        }

        /// <summary>
        /// Uses the stored certificate and private key with no export password and the default key
        /// set.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 GenerateX509Certificate()
        {
            return GenerateX509Certificate(null, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
        }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 GenerateX509Certificate(string exportPassword, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags flags)
        {
            // Forwards the instance's own certificate and private key to the static overload,
            // which holds all of the logic.
            return GenerateX509Certificate(_certificate, _privateKey, exportPassword, flags);
        }

        public static System.Security.Cryptography.X509Certificates.X509Certificate2 GenerateX509Certificate(string certificate, string privateKey)
        {
            return GenerateX509Certificate(certificate, privateKey, null, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
        }

        /// <summary>
        /// An empty or null certificate returns null without reading the private key. Otherwise
        /// both PEM strings are parsed, the certificate is rebuilt as a .NET object, and the
        /// private key is copied into a new key container under a fresh GUID name. flags take
        /// effect only when an export password is given; without one, the plain byte-array
        /// constructor is used.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 GenerateX509Certificate(
                string certificate,
                string privateKey,
                string exportPassword,
                System.Security.Cryptography.X509Certificates.X509KeyStorageFlags flags)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate2 = null;

            if (!string.IsNullOrEmpty(certificate))
            {
                try
                {
                    // The private key text must parse as a full key pair. Its private half is
                    // later cast to RSA CRT parameters, so a non-RSA key throws inside the try and
                    // yields null.
                    AsymmetricCipherKeyPair keyPair = SslCertificateManager.PemReadData<AsymmetricCipherKeyPair>(privateKey);
                    var bouncyCertificate = SslCertificateManager.PemReadData<Org.BouncyCastle.X509.X509Certificate>(certificate);

                    /*
                     *  NOTE: For strange BouncyCastle-DotNet reasons the X509Certificate is loaded twice. This due to the fact
                     *  that .NET needs the private key in encrypted form, where as BouncyCastle works better with one that 
                     *  is unencrypted.
                     */
                    certificate2 =
                        (string.IsNullOrEmpty(exportPassword)) ?
                            new System.Security.Cryptography.X509Certificates.X509Certificate2(bouncyCertificate.GetEncoded()) :
                            new System.Security.Cryptography.X509Certificates.X509Certificate2(bouncyCertificate.GetEncoded(), exportPassword, flags);

                    // Convert the RSA private key from Bouncy to .NET
                    var rsaPrivateKey = (System.Security.Cryptography.RSACryptoServiceProvider)DotNetUtilities.ToRSA(
                        (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)keyPair.Private
                    );

                    // Create a new RSA provider using a 'well known provider name' and the other defaults
                    var rsaCryptoProvider = new System.Security.Cryptography.RSACryptoServiceProvider(
                        new System.Security.Cryptography.CspParameters(
                            1, // We're assuming PROV_RSA_FULL
                            "Microsoft Strong Cryptographic Provider", // Well known RSA provider name
                            Guid.NewGuid().ToString(), // Key container name
                            new System.Security.AccessControl.CryptoKeySecurity(), // No apecial security needed
                            null // No special password needed
                        )
                    );
                    // Import the key into the closed system
                    rsaCryptoProvider.ImportCspBlob(rsaPrivateKey.ExportCspBlob(true));
                    // Assign the opened private key to the .NET certificate
                    certificate2.PrivateKey = rsaCryptoProvider;
                }
                catch (Exception exc)
                {
                    // Discards a certificate that may already be built but lacks its private key,
                    // so callers never get a half-finished object.
                    certificate2 = null;
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
                    }
                }
            }
            return certificate2;
        }

        /// <summary>
        /// Identity is the GUID alone: two instances holding identical keys but different IDs are
        /// unequal, and a deserialized copy equals its source.
        /// </summary>
        public bool Equals(CertificateKeyInfo other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if ((object)other == null)
            {
                return false;
            }
            return _uniqueID.Equals(other.UniqueID);
        }

        /// <summary>
        /// Assigned in the public constructor and restored by both deserialization paths.
        /// </summary>
        private Guid _uniqueID;
        private DateTime _createTimeUTC;
        /// <summary>
        /// PEM text as produced by SslCertificateManager.PemFormatData, and parsed back with
        /// PemReadData.
        /// </summary>
        private string _privateKey;
        private string _publicKey;
        private string _certificateSigningRequest;
        private string _certificate;
    }
}
