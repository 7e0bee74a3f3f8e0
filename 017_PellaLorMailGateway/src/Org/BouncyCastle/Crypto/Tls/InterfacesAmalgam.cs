namespace Org.BouncyCastle.Crypto.Tls
{
    using System;
    using System.IO;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Security;

    /// <summary>
    /// Values are the single-byte codes sent on the wire in TLS handshakes, so members must never
    /// be renumbered.
    /// </summary>
    public enum CompressionMethod : byte
    {
        NULL    = 0,
        DEFLATE = 1
    }

    /// <summary>
    /// Record-layer content types with the numbers fixed by the TLS standard; a received byte
    /// outside 20 to 23 has no named member.
    /// </summary>
    public enum ContentType : byte
    {
        change_cipher_spec  = 20,
        alert               = 21,
        handshake           = 22,
        application_data    = 23
    }

    /// <summary>
    /// Passed with the encryption algorithm to TlsCipherFactory.CreateCipher, so the pair together
    /// selects the cipher built for a suite.
    /// </summary>
    public enum DigestAlgorithm : int
    {
        NULL    = 0,
        MD5     = 1,
        SHA     = 2,
        SHA256  = 3,
        SHA384  = 4,
    }

    /// <summary>
    /// Curve-type byte from the ECC key-exchange parameters; values are the standard TLS codes and
    /// must stay as listed.
    /// </summary>
    public enum ECCurveType : byte
    {
        explicit_prime  = 1,
        explicit_char2  = 2,
        named_curve     = 3
    }

    /// <summary>
    /// Point-format codes as exchanged in TLS; 0 is uncompressed.
    /// </summary>
    public enum ECPointFormat : byte
    {
        uncompressed                = 0,
        ansiX962_compressed_prime   = 1,
        ansiX962_compressed_char2   = 2
    }

    /// <summary>
    /// Client credentials for key-agreement suites: the shared secret is derived from the server's
    /// public key instead of being signed.
    /// </summary>
    public interface TlsAgreementCredentials : TlsCredentials
    {
        byte[] GenerateAgreement(AsymmetricKeyParameter serverPublicKey);
    }

    /// <summary>
    /// Superseded by TlsAuthentication.NotifyServerCertificate; kept only so older callers still
    /// compile.
    /// </summary>
    [Obsolete("Perform certificate verification in TlsAuthentication implementation")]
    public interface ICertificateVerifyer
    {
        /// <returns>true if this certificate is to be accepted, otherwise false</returns>
        /// <exception cref="IOException"></exception>
        bool IsValid(X509CertificateStructure[] certs);
    }

    /// <summary>
    /// Certificate checks belong here: the server certificate is reported before client credentials
    /// are requested, matching the TLS handshake order.
    /// </summary>
    public interface TlsAuthentication
    {
        /// <exception cref="IOException"></exception>
        void NotifyServerCertificate(Certificate serverCertificate);

        /// <exception cref="IOException"></exception>
        TlsCredentials GetClientCredentials(CertificateRequest certificateRequest);
    }

    public interface TlsCipherFactory
    {
        /// <exception cref="IOException"></exception>
        TlsCipher CreateCipher(TlsClientContext context, EncryptionAlgorithm encryptionAlgorithm, DigestAlgorithm digestAlgorithm);
    }

    /// <summary>
    /// Per-connection state handed to cipher and key-exchange code; SecurityParameters holds the
    /// values negotiated for this connection.
    /// </summary>
    public interface TlsClientContext
    {
        SecureRandom SecureRandom
        {
            get;
        }

        SecurityParameters SecurityParameters
        {
            get;
        }

        /// <summary>Optional: Used with TlsProtocolHandler</summary>
        object UserObject
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both methods wrap a stream rather than transforming a buffer, so data goes through the
    /// returned stream.
    /// </summary>
    public interface TlsCompression
    {
        /// <exception cref="IOException"></exception>
        Stream Compress(Stream output);

        /// <exception cref="IOException"></exception>
        Stream Decompress(Stream output);
    }

    /// <summary>
    /// Marker interface for a specific form of credentials supported by this client.
    /// </summary>
    /// <remarks>
    /// <see cref="TlsProtocolHandler.Connect(TlsClient)"/>
    /// </remarks>
    public interface TlsCredentials
    {
        Certificate Certificate
        {
            get;
        }
    }

    /// <summary>
    /// An interface encapsulating a TLS key exchange factory for a specified key exchange.
    /// </summary>
    public interface TlsKeyExchange
    {
        /// <exception cref="IOException"></exception>
        void SkipServerCertificate();

        /// <exception cref="IOException"></exception>
        void ProcessServerCertificate(Certificate serverCertificate);

        /// <exception cref="IOException"></exception>
        void SkipServerKeyExchange();

        /// <exception cref="IOException"></exception>
        void ProcessServerKeyExchange(Stream input);

        /// <exception cref="IOException"></exception>
        void ValidateCertificateRequest(CertificateRequest certificateRequest);

        /// <exception cref="IOException"></exception>
        void SkipClientCredentials();

        /// <exception cref="IOException"></exception>
        void ProcessClientCredentials(TlsCredentials clientCredentials);

        /// <exception cref="IOException"></exception>
        void GenerateClientKeyExchange(Stream output);

        /// <exception cref="IOException"></exception>
        byte[] GeneratePremasterSecret();
    }

    /// <summary>
    /// The argument is the MD5 and SHA-1 handshake hashes concatenated, 16 + 20 = 36 bytes, which
    /// this method signs.
    /// </summary>
    public interface TlsSignerCredentials : TlsCredentials
    {
        /// <exception cref="IOException"></exception>
        byte[] GenerateCertificateSignature(byte[] md5andsha1);
    }
}
namespace Org.BouncyCastle.Math.EC.Multiplier
{
    using System;
    using Org.BouncyCastle.Math;

    // Note: Part of API avoid unnecessary break changes (prefixed with internal)
    internal interface ECMultiplier
    {
        /// <summary>
        /// Computes k times p; preCompInfo lets repeated multiplications of the same point reuse
        /// earlier precomputation.
        /// </summary>
        ECPoint Multiply(ECPoint p, BigInteger k, PreCompInfo preCompInfo);
    }
}
namespace Org.BouncyCastle.OpenSsl
{
    using System;

    /// <remarks>PasswordFinder.</remarks>
    public interface IPasswordFinder
    {
        /// <summary>Return the password to use.</summary>
        /// <returns>The password as a <c>char[]</c>.</returns>
        char[] GetPassword();
    }
}
namespace Org.BouncyCastle.Utilities.Encoders
{
    using System;
    using System.IO;

    /// <summary>
    /// Decode and DecodeString write their bytes to outStream instead of returning an array.
    /// </summary>
    public interface IEncoder
    {
        int Encode(byte[] data, int off, int length, Stream outStream);

        int Decode(byte[] data, int off, int length, Stream outStream);

        int DecodeString(string data, Stream outStream);
    }
}
namespace Org.BouncyCastle.Utilities.IO.Pem
{
    /// <remarks>A generic interface for PEM generation for the Bouncy Castle Project.</remarks>
    public interface PemObjectGenerator
    {
        /// <returns>A PEM object.</returns>
        /// <exception cref="PemGenerationException"/>
        PemObject Generate();
    }

    /// <summary>Base interface for classes able to parse PEM objects</summary>
    public interface PemObjectParser
    {
        /// <exception cref="IOException"></exception>
        object ParseObject(PemObject obj);
    }
}
namespace Org.BouncyCastle.X509
{
    using System;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Utilities.Collections;

    /// <summary>
    /// Extensions are split by the critical flag; a verifier must reject a certificate with a
    /// critical extension it does not understand.
    /// </summary>
    public interface IX509Extension
    {
        /**
         * Returns a set of extension oids that are marked critical.
         * @return a Set of string-based OIDs that are marked critical.
         */
        ISet GetCriticalExtensionOids();

        /**
         * Returns a set of extension oids that are not marked critical.
         * @return a Set of string-based OIDs that are not marked critical.
         */
        ISet GetNonCriticalExtensionOids();

        /**
         * get the value of a given extension,返回特定oid的extension
         * @param oid the oid of the extension.
         * @return an Asn1OctetString object containing the value of the extension referred to by the given oid.
         */
        [Obsolete("Use version taking a DerObjectIdentifier instead")]
        Asn1OctetString GetExtensionValue(string oid);

        /// <summary>
        /// Preferred overload; the string form is obsolete.
        /// </summary>
        Asn1OctetString GetExtensionValue(DerObjectIdentifier oid);
    }
}
namespace Org.BouncyCastle.X509.Store
{
    /// <summary>
    /// Match takes object so one selector can be tested against any kind of store entry.
    /// </summary>
    public interface IX509Selector : System.ICloneable
    {
        bool Match(object obj);
    }

    /// <summary>
    /// The semantics for a store are different than for a list or collection. When querying for
    /// information the returned collection may or may not contain all the possible objects.
    /// </summary>
    public interface IX509Store
    {
        /// <summary>
        /// Returns all objects in the store that match the given selector.
        /// </summary>
        System.Collections.ICollection GetMatches(IX509Selector selector);
    }
}
