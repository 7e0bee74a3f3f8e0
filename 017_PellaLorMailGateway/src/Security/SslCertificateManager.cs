/*
 * Holds the mail gateway's SSL settings: a list of certificate policies with one of them active, a
 * list of certificate key entries, and the enabled SSL protocols. These settings are persisted
 * through both the Settings binary callbacks and JSON. Both formats store the active policy as its
 * index in the policy list, with Int32.MinValue meaning none, and resolve it again after the list
 * is loaded. Static helpers work on the local machine Root store: each opens it per call, closes
 * it in finally, logs failures and returns false instead of throwing. Other helpers use
 * BouncyCastle to create RSA key pairs with PKCS#10 signing requests and to convert between PEM
 * text and certificate objects.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using System.IO;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Security
{
    [Serializable]
    public sealed class SslCertificateManager : Settings, IJSONWritableObjectWithSurrogate, IJSONReadableObjectWithSurrogate
    {
        #region Constants

        /// <summary>
        /// Layout version returned by Version; the version-3 branch of
        /// DeserializeObjectDataCallback reads exactly what SerializeObjectDataCallback writes.
        /// </summary>
        private const UInt32 VERSION = 3;
        /// <summary>
        /// BouncyCastle signature algorithm name used when a caller gives no hashing algorithm.
        /// </summary>
        private const String DEFAULT_HASHING_SIGNATURE = "SHA256WITHRSA";

        #endregion

        #region Members

        /// <summary>
        /// Held by reference but persisted only as its position in _certificatePolicyList. An
        /// active policy that is not in the list is therefore saved as index -1 and loads back as
        /// no active policy.
        /// </summary>
        private ISslCertificatePolicy _activeCertificatePolicy;
        private List<ISslCertificatePolicy> _certificatePolicyList = new List<ISslCertificatePolicy>(1);
        private List<CertificateKeyInfo> _certificateKeyInfoList = new List<CertificateKeyInfo>(1);
        /// <summary>
        /// Starts from Configuration.SslProtocolsSupported; the version 1 to 3 readers and the JSON
        /// reader overwrite it.
        /// </summary>
        private SslProtocols _serverSslProtocolsSupported = Configuration.SslProtocolsSupported;

        #endregion

        #region Constructors

        public SslCertificateManager() { }

        private SslCertificateManager(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        #region Settings Implementation

        /// <summary>
        /// Reads fields in the same order SerializeObjectDataCallback writes them. The version
        /// number selects the layout, and an unknown version leaves every field unchanged.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            switch (version)
            {
                case VERSION:
                    {
                        // Cleared first so that an invalid stored index leaves no policy from
                        // before the load active.
                        this._activeCertificatePolicy = null;

                        Int32 count = reader.ReadInt32(0);
                        this._certificatePolicyList = new List<ISslCertificatePolicy>(count);
                        for (int i = 0; i < count; i++)
                        {
                            // Entries that do not read back as a policy are skipped, so the list
                            // can end up shorter than count.
                            ISslCertificatePolicy item = reader.ReadObject(null) as ISslCertificatePolicy;
                            if (item != null)
                            {
                                this._certificatePolicyList.Add(item);
                            }
                        }

                        Int32 activeCertificatePolicyIndex = reader.ReadInt32(Int32.MinValue);
                        // Int32.MinValue means no active policy. The index must fall inside the
                        // filtered list.
                        if (activeCertificatePolicyIndex >= 0 &&
                            activeCertificatePolicyIndex < this._certificatePolicyList.Count)
                        {
                            this._activeCertificatePolicy = this._certificatePolicyList[activeCertificatePolicyIndex];
                        }

                        // Key-info entries follow the active index and are filtered the same way
                        // as policies.
                        count = reader.ReadInt32(0);
                        this._certificateKeyInfoList = new List<CertificateKeyInfo>(count);
                        for (int i = 0; i < count; i++)
                        {
                            CertificateKeyInfo item = reader.ReadObject(null) as CertificateKeyInfo;
                            if (item != null)
                            {
                                this._certificateKeyInfoList.Add(item);
                            }
                        }

                        this._serverSslProtocolsSupported = (SslProtocols)(reader.ReadInt32((Int32)(Configuration.SslProtocolsSupported)));
                    }

                    break;
                // Versions 1 and 2 stored one object before the protocol value. It is read only to
                // move past it and then dropped, so both lists and the active policy keep their
                // current values.
                case 1:
                case 2:
                    {
                        reader.ReadObject(null);
                        this._serverSslProtocolsSupported = (SslProtocols)(reader.ReadInt32((Int32)(Configuration.SslProtocolsSupported)));
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Layout: policy count, each policy, active index, key-info count, each key info, then the
        /// protocol flags as Int32. A null list is written as count 0 with no items.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            Int32 count = 0;

            count = (this._certificatePolicyList != null ? this._certificatePolicyList.Count : 0);
            writer.Write(count);
            for (int i = 0; i != count; i++)
            {
                writer.WriteObject(this._certificatePolicyList[i]);
            }

            Int32 activeCertificatePolicyIndex = Int32.MinValue;
            if (this._activeCertificatePolicy != null)
            {
                // FindIndex compares references, so only the very instance in the list matches,
                // and no match gives -1. Example: with list [A, B] and B active, 1 is written;
                // with no active policy, Int32.MinValue is written.
                activeCertificatePolicyIndex = this._certificatePolicyList.FindIndex(delegate(ISslCertificatePolicy current)
                {
                    return (current == this._activeCertificatePolicy);
                });
            }

            writer.Write(activeCertificatePolicyIndex);

            count = (this._certificateKeyInfoList != null ? this._certificateKeyInfoList.Count : 0);
            writer.Write(count);
            for (int i = 0; i != count; i++)
            {
                writer.WriteObject(this._certificateKeyInfoList[i]);
            }

            writer.Write((Int32)(this._serverSslProtocolsSupported));
        }

        public override UInt32 Version
        {
            get { return VERSION; }
        }

        #endregion

        #region JSON serialization

        /// <summary>
        /// Writes the same four values as the binary format as named attributes, again with the
        /// active policy stored as an index.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            Int32 activeCertificatePolicyIndex = Int32.MinValue;
            if (this._activeCertificatePolicy != null)
            {
                activeCertificatePolicyIndex = this._certificatePolicyList.FindIndex(delegate(ISslCertificatePolicy current)
                {
                    return (current == this._activeCertificatePolicy);
                });
            }
            
            writer.Serialize(
                writer.CreateAttributeSerializer("CertificatePolicyList", this._certificatePolicyList),
                writer.CreateAttributeSerializer("ActiveCertificatePolicyIndex", activeCertificatePolicyIndex),
                writer.CreateAttributeSerializer("CertificateKeyInfoList", this._certificateKeyInfoList),
                writer.CreateAttributeSerializer("ServerSslProtocolsSupported", (Int32)(this._serverSslProtocolsSupported))
                );
        }

        /// <summary>
        /// Each delegate assigns a field as its attribute is read. The active index goes into a
        /// local so that it can be resolved once the policy list is known.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            Int32 activeCertificatePolicyIndex = Int32.MinValue;

            reader.Deserialize(
                reader.CreateAttributeDeserializer<ISslCertificatePolicy>("CertificatePolicyList", delegate(List<ISslCertificatePolicy> v) { this._certificatePolicyList = v; }),
                reader.CreateAttributeDeserializer("ActiveCertificatePolicyIndex", delegate(Int32 v) { activeCertificatePolicyIndex = v; }, Int32.MinValue),
                reader.CreateAttributeDeserializer<CertificateKeyInfo>("CertificateKeyInfoList", delegate(List<CertificateKeyInfo> v) { this._certificateKeyInfoList = v; }),
                reader.CreateAttributeDeserializer<Int32>("ServerSslProtocolsSupported", delegate(Int32 v) { this._serverSslProtocolsSupported = (SslProtocols)v; }, (Int32)(Configuration.SslProtocolsSupported))
                );

            // A null list from the reader is replaced by an empty one, so the index check below
            // and later lookups always have a list to work on.
            if (this._certificatePolicyList == null)
            {
                this._certificatePolicyList = new List<ISslCertificatePolicy>(0);
            }

            if (this._certificateKeyInfoList == null)
            {
                this._certificateKeyInfoList = new List<CertificateKeyInfo>(0);
            }

            // A negative or out-of-range index, including the Int32.MinValue default, leaves no
            // active policy.
            this._activeCertificatePolicy = (
                (activeCertificatePolicyIndex >= 0 &&
                 activeCertificatePolicyIndex < this._certificatePolicyList.Count) ?
                 this._certificatePolicyList[activeCertificatePolicyIndex] :
                 null);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Certificate of the active policy, or null when no policy is active.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate ServerX509Certificate
        {
            get
            {
                return (this._activeCertificatePolicy != null ? this._activeCertificatePolicy.Certificate : null);
            }
        }

        public SslProtocols ServerSslProtocolsSupported
        {
            get
            {
                return this._serverSslProtocolsSupported;
            }
            set
            {
                this._serverSslProtocolsSupported = value;
            }
        }

        public ISslCertificatePolicy ActiveCertificatePolicy
        {
            get
            {
                return this._activeCertificatePolicy;
            }
            set
            {
                this._activeCertificatePolicy = value;
            }
        }

        public List<ISslCertificatePolicy> SslCertificatePolicyList
        {
            get
            {
                return this._certificatePolicyList;
            }
            set 
            {
                this._certificatePolicyList = value;
            }
        }

        public List<CertificateKeyInfo> CertificateKeyInfoList
        {
            get
            {
                return this._certificateKeyInfoList;
            }
            set
            {
                this._certificateKeyInfoList = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Matches on UniqueID and returns the first match, or null when there is none.
        /// </summary>
        public CertificateKeyInfo GetCertificateKeyInfo(Guid certificateKeyInfoUniqueID)
        {
            return this._certificateKeyInfoList.Find(delegate(CertificateKeyInfo cki)
            {
                return cki.UniqueID.Equals(certificateKeyInfoUniqueID);
            });
        }

        /// <summary>
        /// Removes by UniqueID; an unknown ID does nothing.
        /// </summary>
        public void RemoveCertificateKeyInfo(Guid certificateKeyInfoUniqueID)
        {
            CertificateKeyInfo cki = this.GetCertificateKeyInfo(certificateKeyInfoUniqueID);
            if (cki != null)
            {
                this._certificateKeyInfoList.Remove(cki);
            }
        }

        public void RemoveCertificateKeyInfo(CertificateKeyInfo certificateKeyInfo)
        {
            this.RemoveCertificateKeyInfo(certificateKeyInfo.UniqueID);
        }

        /// <summary>
        /// Compares the subject with both the certificate's distinguished-name string and its
        /// Subject. Policies without a .NET certificate are skipped, and the first match wins.
        /// </summary>
        public ISslCertificatePolicy GetCertificatePolicy(string subject)
        {
            foreach (ISslCertificatePolicy scp in this._certificatePolicyList)
            {
                X509Certificate2 certificate = scp.DotNetCertificate;
                if (certificate != null)
                {
                    if (certificate.SubjectName.Name == subject || certificate.Subject == subject)
                    {
                        return scp;
                    }
                }
            }

            return null;
        }

        public ISslCertificatePolicy GetCertificatePolicy(Guid certificatePolicyUniqueID)
        {
            foreach (ISslCertificatePolicy scp in this._certificatePolicyList)
            {
                if (scp.UniqueID.Equals(certificatePolicyUniqueID))
                {
                    return scp;
                }
            }

            return null;
        }

        public void RemoveCertificatePolicy(Guid certificatePolicyUniqueID)
        {
            ISslCertificatePolicy certificatePolicy = this.GetCertificatePolicy(certificatePolicyUniqueID);
            if (certificatePolicy != null)
            {
                this.RemoveCertificatePolicy(certificatePolicy);
            }
        }
        
        /// <summary>
        /// Clears the active policy when it has the same UniqueID, then tries to remove the given
        /// object. If Remove finds no equal item, the loop looks the policy up by UniqueID and
        /// retries with the stored one, and it ends once a removal succeeds or no policy with that
        /// ID is left. Example: passing a copy of listed policy P fails the first Remove, finds P
        /// and removes it on the second pass.
        /// </summary>
        public void RemoveCertificatePolicy(ISslCertificatePolicy certificatePolicy)
        {
            while (certificatePolicy != null)
            {
                if (this._activeCertificatePolicy != null && this._activeCertificatePolicy.UniqueID == certificatePolicy.UniqueID)
                {
                    this._activeCertificatePolicy = null;
                }

                if (this._certificatePolicyList.Remove(certificatePolicy))
                {
                    break;
                }

                certificatePolicy = this.GetCertificatePolicy(certificatePolicy.UniqueID);
            }
        }

        #endregion

        #region Public u32 bit Methods

        /// <summary>
        /// Looks the policy up by UniqueID; an unknown ID gives false and null bytes.
        /// </summary>
        internal Boolean ExportSslCertificate(Guid certificateUniqueID, String exportPassword, out Byte[] pfxBytes)
        {
            ISslCertificatePolicy certificatePolicy = this.GetCertificatePolicy(certificateUniqueID);
            if (certificatePolicy != null)
            {
                return this.ExportSslCertificate(certificatePolicy, exportPassword, out pfxBytes);
            }

            pfxBytes = null;
            return false;
        }

        /// <summary>
        /// Returns the policy's own export result. Any exception from Export is swallowed and
        /// reported as false with null bytes, as is a null policy.
        /// </summary>
        internal Boolean ExportSslCertificate(ISslCertificatePolicy certificatePolicy, String exportPassword, out Byte[] pfxBytes)
        {
            if (certificatePolicy != null)
            {
                try
                {
                    return certificatePolicy.Export(exportPassword, out pfxBytes);
                }
                catch (Exception)
                {
                }
            }

            pfxBytes = null;
            return false;
        }

        #endregion Public u32 bit Methods

        #region Private Methods

        /// <summary>
        /// Opens the local machine Root store with the given flags. On failure it logs, closes a
        /// partly opened store and returns null. Callers then fail on the null store inside their
        /// own try block, log that too and return false.
        /// </summary>
        private static X509Store OpenCertificateStore(OpenFlags flags)
        {
            X509Store result = null;

            try
            {
                result = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                result.Open(flags);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                }

                if (result != null)
                {
                    result.Close();
                    result = null;
                }
            }

            return result;
        }

        internal static Boolean ImportCertificateIntoStore(CertificateKeyInfo cki, String pkcs12Password)
        {
            // The flags place the private key in the machine key set, keep it exportable and
            // persist it, so the key outlives the generated certificate object.
            return ImportCertificateIntoStore(cki.GenerateX509Certificate(pkcs12Password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
        }

        internal static Boolean ImportCertificateIntoStore(String certificate, String privateKey, String pkcs12Password)
        {
            return ImportCertificateIntoStore(CertificateKeyInfo.GenerateX509Certificate(certificate, privateKey, pkcs12Password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
        }

        /// <summary>
        /// Tries every certificate even after one fails. The result is true only if all of them
        /// were imported, and false for a null or empty collection.
        /// </summary>
        internal static Boolean ImportCertificateIntoStore(X509Certificate2Collection certificate2Collection)
        {
            if (certificate2Collection != null && certificate2Collection.Count > 0)
            {
                Boolean result = true;

                foreach (X509Certificate2 certificate2 in certificate2Collection)
                {
                    if (!ImportCertificateIntoStore(certificate2))
                    {
                        result = false;
                    }
                }

                return result;
            }

            return false;
        }

        internal static Boolean ImportCertificateIntoStore(X509Certificate2 certificate)
        {
            if (certificate != null)
            {
                X509Store store = null;

                try
                {
                    store = OpenCertificateStore(
                        OpenFlags.ReadWrite |
                        OpenFlags.OpenExistingOnly
                        );

                    // A certificate that is already present is not added again, and that case
                    // still counts as success.
                    if (!store.Certificates.Contains(certificate))
                    {
                        store.Add(certificate);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                    }
                }
                finally
                {
                    if (store != null)
                    {
                        store.Close();
                        store = null;
                    }
                }
            }

            return false;
        }

        internal static Boolean GetCertificatesFromStore(X509Name subject, out X509Certificate2Collection certificateCollection)
        {
            return GetCertificatesFromStore(subject.ToString(), out certificateCollection);
        }

        /// <summary>
        /// A null or empty subject returns false with a null collection, without opening the store.
        /// </summary>
        internal static Boolean GetCertificatesFromStore(String subject, out X509Certificate2Collection certificateCollection)
        {
            if (!String.IsNullOrEmpty(subject))
            {
                X509Store store = null;

                try
                {
                    store = OpenCertificateStore(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    // An exact distinguished-name match is tried first, and the broader
                    // subject-name search is used only when nothing matches. validOnly false
                    // returns certificates whether or not they chain to a valid root.
                    certificateCollection = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subject, false);
                    if (certificateCollection.Count == 0)
                    {
                        certificateCollection = store.Certificates.Find(X509FindType.FindBySubjectName, subject, false);
                    }

                    return (certificateCollection.Count > 0);
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                    }
                }
                finally
                {
                    if (store != null)
                    {
                        store.Close();
                        store = null;
                    }
                }
            }

            certificateCollection = null;
            return false;
        }

        /// <summary>
        /// Returns true only when the certificate was in the store and was removed; an absent
        /// certificate gives false.
        /// </summary>
        internal static Boolean RemoveCertificateFromStore(X509Certificate2 certificate)
        {
            X509Store store = null;

            try
            {
                store = OpenCertificateStore(
                    OpenFlags.ReadWrite |
                    OpenFlags.OpenExistingOnly
                    );

                if (store.Certificates.Contains(certificate))
                {
                    store.Remove(certificate);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                }
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                    store = null;
                }
            }

            return false;
        }

        internal static Boolean RemoveCertificateFromStore(X509Name subject)
        {
            return RemoveCertificateFromStore(subject.ToString());
        }

        internal static Boolean RemoveCertificateFromStore(String subject)
        {
            if (!String.IsNullOrEmpty(subject))
            {
                X509Store store = null;

                try
                {
                    X509Certificate2Collection certificateCollection = null;
                    // Matches are collected through a read-only open first. The store is reopened
                    // read-write only when something matched, and then the whole matched set is
                    // removed.
                    if (GetCertificatesFromStore(subject, out certificateCollection))
                    {
                        store = OpenCertificateStore(
                            OpenFlags.ReadWrite |
                            OpenFlags.OpenExistingOnly
                            );

                        store.RemoveRange(certificateCollection);

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                    }
                }
                finally
                {
                    if (store != null)
                    {
                        store.Close();
                        store = null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This method returns all X509 certificates in the certificate store, it may
        /// be used to get a list of all server ssl certificates.
        /// </summary>
        internal static Boolean GetCertificatesFromStore(out X509Certificate2Collection certificateCollection)
        {
            // The collection is taken before the finally block closes the store; on failure the
            // output is null and the result false.
            X509Store store = null;

            try
            {
                store = OpenCertificateStore(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                certificateCollection = store.Certificates;

                return true;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                }
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                    store = null;
                }
            }

            certificateCollection = null;
            return false;
        }

        /// <summary>
        /// Public entry that takes the subject and key length from csrInfo and signs with the
        /// SHA256WITHRSA default.
        /// </summary>
        public static Boolean CreateCertificateSigningRequest(CertificateSigningRequestInfo csrInfo, out CertificateKeyInfo csrKeyInfo)
        {
            return CreateCertificateSigningRequest(csrInfo, DEFAULT_HASHING_SIGNATURE, out csrKeyInfo);
        }

        internal static Boolean CreateCertificateSigningRequest(CertificateSigningRequestInfo csrInfo, String hashingAlgorithm, out CertificateKeyInfo csrKeyInfo)
        {
            return CreateCertificateSigningRequest(csrInfo.X509Name, csrInfo.KeyLength, hashingAlgorithm, out csrKeyInfo);
        }

        internal static Boolean CreateCertificateSigningRequest(X509Name subject, Int32 keyLength, out CertificateKeyInfo csrKeyInfo)
        {
            return CreateCertificateSigningRequest(subject, keyLength, DEFAULT_HASHING_SIGNATURE, out csrKeyInfo);
        }

        /// <summary>
        /// Generates a fresh RSA key pair of keyLength bits and builds a key-usage extension that
        /// allows only key encipherment. The extension is wrapped in a PKCS#9 extension-request
        /// attribute, and the PKCS#10 request is signed with the new private key using
        /// hashingAlgorithm. The key pair and request are packed into a CertificateKeyInfo; any
        /// failure is logged and gives false with null.
        /// </summary>
        internal static Boolean CreateCertificateSigningRequest(X509Name subject, Int32 keyLength, String hashingAlgorithm, out CertificateKeyInfo csrKeyInfo)
        {
            try
            {
                RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
                keyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), keyLength));

                AsymmetricCipherKeyPair keyPair = keyPairGenerator.GenerateKeyPair();

                KeyUsage keyUse = new KeyUsage(KeyUsage.KeyEncipherment);
                X509ExtensionsGenerator extensionGenerator = new X509ExtensionsGenerator();
                // true marks the key-usage extension as critical.
                extensionGenerator.AddExtension(X509Extensions.KeyUsage, true, keyUse);

                Org.BouncyCastle.Asn1.X509.AttributeX509 attribute = new Org.BouncyCastle.Asn1.X509.AttributeX509(
                    PkcsObjectIdentifiers.Pkcs9AtExtensionRequest,
                    new DerSet(extensionGenerator.Generate()));

                Pkcs10CertificationRequest request =
                    new Pkcs10CertificationRequest(hashingAlgorithm, subject, keyPair.Public, new DerSet(attribute), keyPair.Private);

                csrKeyInfo = CertificateKeyInfo.Create(keyPair, request);
                return true;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.High);
                }
            }

            csrKeyInfo = null;
            return false;
        }

        /// <summary>
        /// Parses PEM text into a BouncyCastle certificate and builds a .NET certificate from its
        /// DER encoding. Any failure, including PEM that holds some other kind of object, returns
        /// null.
        /// </summary>
        public static X509Certificate2 GetDotNetCertificateFromPEM(String pemData)
        {
            try
            {
                Org.BouncyCastle.X509.X509Certificate certificate = SslCertificateManager.PemReadData<Org.BouncyCastle.X509.X509Certificate>(pemData);
                if (certificate != null)
                {
                    return new X509Certificate2(certificate.GetEncoded());
                }
            }
            catch (Exception)
            {
            }
            
            return null;
        }

        /// <summary>
        /// Returns the first PEM object cast to T. Another object type throws InvalidCastException,
        /// and reader errors propagate because there is only a finally block here.
        /// </summary>
        public static T PemReadData<T>(String data)
        {
            StringReader sr = null;

            try
            {
                sr = new StringReader(data);

                PemReader pemReader = new PemReader(sr);

                return (T)pemReader.ReadObject();
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
            }
        }

        /// <summary>
        /// Renders a BouncyCastle object as PEM text.
        /// </summary>
        internal static String PemFormatData(Object data)
        {
            StringWriter sw = null;

            try
            {
                sw = new StringWriter();

                PemWriter pemFormatter = new PemWriter(sw);

                pemFormatter.WriteObject(data);
                // Flush pushes any buffered PEM output into the StringWriter before its text is
                // read.
                pemFormatter.Writer.Flush();

                return sw.ToString();
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
            }
        }

        #endregion Private Methods
    }
}
