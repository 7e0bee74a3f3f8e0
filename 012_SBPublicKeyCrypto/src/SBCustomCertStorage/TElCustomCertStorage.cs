/*
 * Keeps an abstract, index-based collection of X.509 certificates on top of two virtual hooks,
 * GetCount and GetCertificates, which derived storages supply along with Add and Remove. On that
 * base it validates certificates against stored issuers and an optional CRL, finds certificates by
 * encoding, SHA-1 or MD5 digest, and groups them into chains. BuildAllChains caches the indices of
 * certificates that are not the issuer of any other stored certificate, and BuildChain walks
 * issuers upward from one of them. The whole collection can be loaded and saved as PKCS#7 signed
 * data, Java keystores and PKCS#12, with each stream method working through a byte buffer. A
 * shared reader/writer resource guards scans and bulk loads, and FRebuildChains marks the cached
 * chain list stale so it is rebuilt lazily on the next chain query.
 */
using System;
using System.IO;
using SBUtils;
using SBCryptoProv;
using SBJKS;
using SBX509;
using SBPKCS7;
using SBPKCS12;
using SBCustomCertStorageBase;
using SBCRL;
using SBPEM;
using SBASN1Tree;
using SBASN1;
using SBRDN;
using SBConstants;
using SBRandom;
using SBSHA;
using SBMD;
using SBSharedResource;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace SBCustomCertStorage
{
    [ToolboxItem(false)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract partial class TElCustomCertStorage : SBX509.TElBaseCertStorage
    {

        /// <summary>
        /// Class-level metadata object: one shared instance reports the storage type and a
        /// read-only flag, and its factory methods throw because this storage type is abstract.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : MarshalByRefObject
        {
            protected internal MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            /// <summary>
            /// Single shared instance, returned by Instance and GetMetaClass and read by the static
            /// ReadOnly.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();

            public virtual Type ActualType { get { return typeof(TElCustomCertStorage); } }

            /// <summary>
            /// Returns false, and the static TElCustomCertStorage.ReadOnly forwards to this
            /// instance, so that reports false as well.
            /// </summary>
            public virtual bool ReadOnly() { return false; }

            /// <summary>
            /// Throws on every call because the described class is abstract and cannot be created;
            /// the overload below behaves the same.
            /// </summary>
            public System.Object @new()
        {
            throw new System.Exception("Abstract Class");
        }

            public System.Object @new(Component Owner)
        {
            throw new System.Exception("Abstract Class");
        }
        }
        
        /// <summary>
        /// Option bits. Only bit 1 is tested, in IsIssuerCertificate, where it turns on the key
        /// identifier comparison; the constructor sets 1, so that comparison is on by default.
        /// </summary>
        private short FOptions;
        
        /// <summary>
        /// Set once Dispose has run, so repeated Dispose calls do nothing.
        /// </summary>
        protected internal bool FDisposed;

        /// <summary>
        /// True when the cached list in FChains may be stale; GetChainCount and GetChain rebuild it
        /// before reading, and Add and Clear set this flag again.
        /// </summary>
        protected internal bool FRebuildChains;

        /// <summary>
        /// Indices of stored certificates that are not the issuer of any other stored certificate,
        /// one per chain, in index order; filled by BuildAllChains.
        /// </summary>
        protected internal int[] FChains;

        /// <summary>
        /// Optional revocation list; when set, Validate marks any certificate present in it as
        /// invalid with Reason bit 2.
        /// </summary>
        protected internal TElCertificateRevocationList FCRL;

        /// <summary>
        /// Reader/writer guard shared by scans, bulk loads and BeginRead/EndRead; each WaitToRead
        /// or WaitToWrite is matched by Done. Freed in Dispose.
        /// </summary>
        protected internal TElSharedResource FSharedResource;

        /// <summary>
        /// Optional provider manager handed to the PKCS#12 message in LoadFromBufferPFX; when null
        /// the message is left as created.
        /// </summary>
        protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

        /// <summary>
        /// Compares the six name components with string value equality; one differing component,
        /// including a null against an empty string, gives false.
        /// </summary>
        protected bool Equal(SBX509.TName N1, SBX509.TName N2)
        {
            bool _equal_result = default;
            if ((N1.Country == N2.Country)
                && (N1.StateOrProvince == N2.StateOrProvince)
                && (N1.Locality == N2.Locality)
                && (N1.Organization == N2.Organization)
                && (N1.OrganizationUnit == N2.OrganizationUnit)
                && (N1.CommonName == N2.CommonName))
                _equal_result = true;
            else
                _equal_result = false;
            return _equal_result;
        }
        
        /// <summary>
        /// Base count of zero; derived storages override this and GetCertificates, and every loop
        /// in this class goes through them.
        /// </summary>
        protected virtual int GetCount()
        {
            return 0;
        }
        
        /// <summary>
        /// Rebuilds the chain list first if it is marked stale, then returns its length, or 0 when
        /// no list exists.
        /// </summary>
        protected int GetChainCount()
        {
            if (FRebuildChains)
                BuildAllChains();
            if (FChains != null)
                return ((FChains).Length);
            else
                return 0;
        }
        
        /// <summary>
        /// Alias callback used only for the sizing pass in SaveToStreamJKSEx: it gives every entry
        /// a 64-character alias and returns true, so the default alias text is never chosen in that
        /// pass.
        /// </summary>
        protected bool AliasNeededInt(SBX509.TElX509Certificate Cert, ref string Alias)
        {
            SBUtils.__Global.SetLength(ref Alias, 64);
            return true;
        }
        
        /// <summary>
        /// Decides whether Issuer could have issued Subject. The subject's issuer name must match
        /// the candidate's subject name as a set of attributes, so order does not matter: an issuer
        /// name of CN=A, O=B matches a subject name of O=B, CN=A, while a name with an extra OU
        /// fails at the count check.
        /// </summary>
        protected bool IsIssuerCertificate(SBX509.TElX509Certificate Subject, SBX509.TElX509Certificate Issuer)
        {
            bool _iscertificateissuer_result = false;
            int I = 0;
            int J = 0;
            SBRDN.TElRelativeDistinguishedName r1;
            SBRDN.TElRelativeDistinguishedName r2;
            bool Found = false;
            System.Collections.ArrayList lst;
            r1 = Subject.IssuerRDN;
            r2 = Issuer.SubjectRDN;
            // Unequal attribute counts rule out a match without comparing any values.
            if (r1.Count != r2.Count)
                return _iscertificateissuer_result;
            lst = new System.Collections.ArrayList();
            _iscertificateissuer_result = true;
            for (I = 0; I <= (r1.Count - 1); I++)
            {
                // Collects every value the candidate's name holds for this OID, so repeated
                // attributes such as two OU values are all tried.
                r2.GetValuesByOID(r1.get_OIDs(I), lst);
                Found = false;
                for (J = 0; J <= (lst.Count - 1); J++)
                {
                    // Values are compared byte for byte, with no case folding or other
                    // normalisation.
                    if ((SBUtils.__Global.CompareMem((lst[J] as byte[]), r1[I])))
                    {
                        Found = true;
                        break;
                    }
                }
                if (!Found)
                {
                    _iscertificateissuer_result = false;
                    break;
                }
            }
            if (!_iscertificateissuer_result)
                return _iscertificateissuer_result;
            // With bit 1 of Options clear, the name match alone decides.
            if ((((Options) & 1) == 0))
                return _iscertificateissuer_result;
            // When the issuer's Included mask has bit 2 and the subject's has bit 1, the issuer's
            // subject key identifier must equal the subject's authority key identifier; otherwise
            // the name match stands.
            if (((((Issuer.Extensions.Included) & 2) == 2) && (((Subject.Extensions.Included) & 1) == 1)))
                _iscertificateissuer_result = (SBUtils.__Global.CompareContent(Issuer.Extensions.SubjectKeyIdentifier.KeyIdentifier, Subject.Extensions.AuthorityKeyIdentifier.KeyIdentifier));
            return _iscertificateissuer_result;
        }
        
        /// <summary>
        /// Marks every stored certificate that GetIssuerCertificate returns for some certificate,
        /// then records the unmarked ones as chain ends. Example: with [root, intermediate, leaf],
        /// root finds no issuer other than itself, intermediate gives 0 and leaf gives 1, so the
        /// marks are [true, true, false] and FChains becomes [2]. The read lock is held throughout,
        /// and FRebuildChains is cleared at the end.
        /// </summary>
        protected void BuildAllChains()
        {
            FSharedResource.WaitToRead();
            int i = 0;
            int idx = 0;
            bool[] takenBySomeone = new bool[0];
            SBX509.TElX509Certificate Cert;
            SBUtils.__Global.SetLength(ref takenBySomeone, Count);
            for (i = 0; i <= (Count - 1); i++)
                takenBySomeone[i] = false;
            for (i = 0; i <= (Count - 1); i++)
            {
                Cert = this[i];
                idx = GetIssuerCertificate(Cert);
                if (idx >= 0)
                    takenBySomeone[idx] = true;
            }
            // FChains is emptied and then regrown one slot per unmarked certificate.
            SBUtils.__Global.SetLength(ref FChains, 0);
            for (i = 0; i <= (Count - 1); i++)
                if (!takenBySomeone[i])
                {
                    idx = (FChains) == null ? 0 : ((FChains).Length);
                    SBUtils.__Global.SetLength(ref FChains, idx + 1);
                    FChains[idx] = i;
                }
            FRebuildChains = false;
            FSharedResource.Done();
        }
        
        /// <summary>
        /// Assigns only when a different object is passed; the reference itself is kept, so the
        /// caller's list is the one Validate consults.
        /// </summary>
        protected void SetCRL(TElCertificateRevocationList Value)
        {
            if (!((object)FCRL == (object)(Value)))
            {
                FCRL = Value;
            }
        }
        
        /// <summary>
        /// Same reference-only assignment as SetCRL.
        /// </summary>
        protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
        {
            if (!((object)FCryptoProviderManager == (object)(Value)))
            {
                FCryptoProviderManager = Value;
            }
        }
        
#pragma warning disable
        /// <summary>
        /// Base implementation returns null for any index; derived storages override it to return
        /// their certificate at Index, from 0 to Count - 1.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual SBX509.TElX509Certificate GetCertificates(int Index)
        {
            return null;
        }
#pragma warning restore
        
#pragma warning disable
        /// <summary>
        /// Maps a chain number to the storage index of that chain's end certificate, rebuilding the
        /// list if stale; an index outside 0 to ChainCount - 1 gives -1.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetChain(int Index)
        {
            if (FRebuildChains)
                BuildAllChains();
            if (((Index >= 0) && (Index < ((FChains) == null ? 0 : ((FChains).Length)))))
                return FChains[Index];
            else
                return -1;
        }
#pragma warning restore
        
        /// <summary>
        /// Runs once. On explicit disposal it frees the shared resource and suppresses
        /// finalization, and base.Dispose is called from the finally block even if that cleanup
        /// throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
						System.Object o;
						o = FSharedResource;
                        // FreeAndNil takes an object reference, so the field goes through a local
                        // and is read back, which leaves it null.
                        SBUtils.__Global.FreeAndNil(ref o);
						FSharedResource = o as TElSharedResource;
                        GC.SuppressFinalize(this);
                    }
                    FDisposed = true;
                }

                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }
        
        /// <summary>
        /// Owner is not stored. FRebuildChains starts true so the first chain query builds the
        /// list, and Options starts at 1 so key identifiers are checked during issuer matching.
        /// </summary>
        public TElCustomCertStorage(Component Owner) : base()
        {
            FRebuildChains = true;
            FSharedResource = new TElSharedResource();
            FOptions = 1;
            FDisposed = false;
        }
        
        /// <summary>
        /// Same as passing a null owner.
        /// </summary>
        public TElCustomCertStorage() : this((Component)null)
        {
        }
        
        /// <summary>
        /// Checks validity at ValidityMoment without checking the dates of stored issuers.
        /// </summary>
        public virtual SBX509.TSBCertificateValidity Validate(SBX509.TElX509Certificate Certificate, ref int Reason, DateTime ValidityMoment)
        {
            return Validate(Certificate, ref Reason, false, ValidityMoment);
        }
        
        /// <summary>
        /// Produces a verdict and a Reason bit mask. Reason starts at 32 and keeps it until an
        /// issuer, a stored copy or self-signing is found; 4 and 8 flag a moment before ValidFrom
        /// or after ValidTo, 2 a CRL entry and 16 a failed signature. Example: a certificate inside
        /// its dates, not in the CRL, verified by a stored issuer ends with Reason 0 and cvOk; with
        /// no issuer or copy stored it ends with 32 and cvInvalid. Any exception gives
        /// cvStorageError.
        /// </summary>
        public virtual SBX509.TSBCertificateValidity Validate(SBX509.TElX509Certificate Certificate, ref int Reason,
            bool CheckCACertDates, DateTime ValidityMoment)
        {
            SBUtils.__Global.CheckLicenseKey();
            SBX509.TElX509Certificate storCert;
            int iss = 0;
            double DT;
            SBX509.TSBCertificateValidity _validate_result = SBX509.TSBCertificateValidity.cvOk;
            Reason = 32;
            try
            {
                DT = ValidityMoment.ToOADate();
                // A default DateTime converts to an OLE date of 0, so passing it checks against
                // the current UTC time.
                if (DT == 0)
                {
                    DT = DateTime.Now.ToUniversalTime().ToOADate();
                }
                if (!(Certificate.ValidFrom.ToOADate() <= DT))
                {
                    Reason |= 4;
                    _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                }
                if (!(Certificate.ValidTo.ToOADate() >= DT))
                {
                    Reason |= 8;
                    _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                }
                // A self-signed certificate keeps cvInvalid from the date checks, and otherwise
                // becomes cvSelfSigned. If its own signature verifies, the method returns here
                // with that result, without consulting the CRL or the store.
                if (Certificate.SelfSigned)
                {
                    if (_validate_result != SBX509.TSBCertificateValidity.cvInvalid)
                    {
                        _validate_result = SBX509.TSBCertificateValidity.cvSelfSigned;
                    }
                    Reason &= ~32;
                    if (!(Certificate.Validate()))
                    {
                        _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                        Reason |= 16;
                    }
                    else
                        return _validate_result;
                }
                // Reached by certificates that are not self-signed and by self-signed ones whose
                // signature failed.
                if (FCRL != null && (FCRL.IsPresent(Certificate)))
                {
                    _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                    Reason |= 2;
                }
                // The read lock covers the whole scan of stored certificates and is released in
                // the finally block.
                FSharedResource.WaitToRead();
                try
                {
                    for (iss = 0; iss <= (GetCount() - 1); iss++)
                    {
                        storCert = GetCertificates(iss);
                        // With CheckCACertDates set, the dates of a stored issuer are checked;
                        // other stored certificates do not affect the result.
                        if (CheckCACertDates && IsIssuerCertificate(Certificate, storCert))
                        {
                            if (!(storCert.ValidFrom.ToOADate() <= DT))
                            {
                                Reason |= 4;
                                _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                            }
                            if (!(storCert.ValidTo.ToOADate() >= DT))
                            {
                                Reason |= 8;
                                _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                            }
                        }
                        // Stored issuers are tried in order. The first that verifies the signature
                        // clears bits 16 and 32 and ends the scan, while a failing one sets bit 16
                        // and cvInvalid and the scan continues.
                        if (IsIssuerCertificate(Certificate, storCert))
                        {
                            if (Certificate.ValidateWithCA(storCert))
                            {
                                Reason &= ~16;
                                Reason &= ~32;
                                break;
                            }
                            else
                            {
                                Reason |= 16;
                                Reason &= ~32;
                                _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                            }
                        }
                        else if (Certificate.CertificateSize == storCert.CertificateSize &&
                            SBUtils.__Global.CompareMem(Certificate.CertificateBinary, storCert.CertificateBinary))
                        {
                            // A byte-identical copy of the certificate in the store counts as
                            // found and ends the scan without a signature check.
                            Reason &= ~16;
                            Reason &= ~32;
                            break;
                        }
                    }
                }

                finally
                {
                    FSharedResource.Done();
                }
                // Bit 32 still set means neither an issuer nor a copy was found, so the
                // certificate is invalid even if every other check passed.
                if ((Reason & 32) == 32)
                {
                    _validate_result = SBX509.TSBCertificateValidity.cvInvalid;
                }
            }
            catch
            {
                _validate_result = SBX509.TSBCertificateValidity.cvStorageError;
            }
            return _validate_result;
        }

        /// <summary>
        /// Base implementation stores nothing and only marks the chain list stale; every loader in
        /// this class adds through this virtual method.
        /// </summary>
        public virtual void Add(SBX509.TElX509Certificate Certificate, [DefaultParameterValue(true)] bool CopyPrivateKey)
        {
            FRebuildChains = true;
        }
        
        /// <summary>
        /// Base implementation does nothing; Clear calls it repeatedly with index 0.
        /// </summary>
        public virtual void Remove(int Index)
        {
        }
        
        /// <summary>
        /// Copies every certificate into Storage through its Add, asking for private keys as well.
        /// Duplicates are not filtered, and no lock is taken here.
        /// </summary>
        public virtual void ExportTo(TElCustomCertStorage Storage)
        {
            SBUtils.__Global.CheckLicenseKey();
            int iss = 0;
            for (iss = 0; iss <= (Count - 1); iss++)
            {
                Storage.Add(this[iss], true);
            }
        }
        
        /// <summary>
        /// Accepts the PKCS#7 data as Base64 text in either of the two forms tested below, or as
        /// raw binary, and adds every certificate in the signed data. A parser error code other
        /// than 0 is returned unchanged, content that is not signed data throws
        /// EElCertStorageError, and a null buffer counts as length 0.
        /// </summary>
        public int LoadFromBufferPKCS7(byte[] Buffer)
        {
            byte[] p7encoded = default;
            SBUtils.__Global.CheckLicenseKey();
			int bufferLen;
			if (Buffer != null)
				bufferLen = ((Buffer).Length);
			else
				bufferLen = 0;
			int len = bufferLen;
            SBPKCS7.TElPKCS7Message p7;
            int result = 0;
            int i = 0;
            if ((SBPEM.__Global.IsBase64UnicodeSequence(Buffer)))
            {
                // The decoded output is never longer than the encoded input, so the input length
                // is enough. len is updated to the decoded length, and p7encoded is then cut to
                // that length.
                SBUtils.__Global.SetLength(ref p7encoded, len);
                SBUtils.__Global.Base64UnicodeDecode(Buffer, ref p7encoded, ref len);
                SBUtils.__Global.SetLength(ref p7encoded, len);
            }
            else if ((SBPEM.__Global.IsBase64Sequence(Buffer)))
            {
                SBUtils.__Global.SetLength(ref p7encoded, len);
                SBUtils.__Global.Base64Decode(Buffer, ref p7encoded, ref len);
                SBUtils.__Global.SetLength(ref p7encoded, len);
            }
            else
            {
                // Anything not recognised as Base64 is passed to the parser as is.
                p7encoded = Buffer;
            }
            p7 = new SBPKCS7.TElPKCS7Message();
            try
            {
                result = p7.LoadFromBuffer(p7encoded);
                if (result != 0)
                    return result;
                if (p7.ContentType != SBPKCS7.TSBPKCS7ContentType.ctSignedData)
                {
                    throw new EElCertStorageError("No signed data found");
                }
                // The write lock is taken only after parsing succeeds and is held while all
                // certificates are added.
                FSharedResource.WaitToWrite();
                try
                {
                    for (i = 0; i <= (p7.SignedData.Certificates.Count - 1); i++)
                    {
                        Add(p7.SignedData.Certificates[i], true);
                    }
                }

                finally
                {
                    FSharedResource.Done();
                }
            }

            finally
            {
				System.Object o;
				o = p7;
                SBUtils.__Global.FreeAndNil(ref o);
				p7 = o as SBPKCS7.TElPKCS7Message;
            }
            return result;
        }
        
        /// <summary>
        /// Packs every stored certificate into a version 1 PKCS#7 signed data message and returns
        /// the result of its SaveToBuffer. The read lock is held while exporting, and both the lock
        /// and the message are released in the finally block.
        /// </summary>
        public bool SaveToBufferPKCS7(ref byte[] Buffer, ref int Size)
        {
            bool _savetobufferpkcs7_result = false;
            SBUtils.__Global.CheckLicenseKey();
            FSharedResource.WaitToRead();
            SBPKCS7.TElPKCS7Message p7 = new SBPKCS7.TElPKCS7Message();
            p7.ContentType = SBPKCS7.TSBPKCS7ContentType.ctSignedData;
            try
            {
                p7.SignedData.Version = 1;
                // The message's certificate list is itself a storage, so ExportTo copies the
                // certificates into it through its Add.
                ExportTo(p7.SignedData.Certificates);
                _savetobufferpkcs7_result = p7.SaveToBuffer(ref Buffer, ref Size);
                return _savetobufferpkcs7_result;
            }

            finally
            {
                FSharedResource.Done();
				System.Object o;
				o = p7;
                SBUtils.__Global.FreeAndNil(ref o);
				p7 = o as SBPKCS7.TElPKCS7Message;
            }
        }
        
        /// <summary>
        /// Count 0 means read to the end of the stream, and a larger Count is clamped to what
        /// remains. Example: with length 100 at position 40, Count 0 and Count 80 both give 60,
        /// while Count 20 gives 20.
        /// </summary>
        public int LoadFromStreamPKCS7(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
        {
            if (Count == 0)
            {
                Count = (int)((Stream.Length - Stream.Position));
            }
            else
            {
                Count = (int)((SBUtils.__Global.Min((long)Count, Stream.Length - Stream.Position)));
            }
            byte[] Buffer = default;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferPKCS7(Buffer);
        }
        
        /// <summary>
        /// Two-pass save. The first call, with an empty buffer, only serves to set Size; the buffer
        /// is then grown to Size and the save is repeated, and the stream is written only if that
        /// second call succeeds.
        /// </summary>
        public bool SaveToStreamPKCS7(System.IO.Stream Stream)
        {
            bool _savetostreampkcs7_result = false;
            byte[] Buffer = default;
            int Size = 0;
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferPKCS7(ref Buffer, ref Size);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            _savetostreampkcs7_result = SaveToBufferPKCS7(ref Buffer, ref Size);
            if (_savetostreampkcs7_result)
                Stream.Write(Buffer, 0, Size);
            return _savetostreampkcs7_result;
        }
        
        /// <summary>
        /// Loads a Java keystore. Trusted certificate entries are added directly, and key entries
        /// add all their certificates, with the private key attached to the first when it can be
        /// recovered. Returns false if the keystore fails to load or any key cannot be recovered or
        /// loaded, but the other entries are still added in those cases.
        /// </summary>
        public bool LoadFromBufferJKS(byte[] Buffer, string Pass, [DefaultParameterValue(null)] TElJKSPasswordEvent OnPasswordNeeded)
        {
            bool _loadfrombufferjks_result = false;
            SBUtils.__Global.CheckLicenseKey();
            SBJKS.TElJKS jks;
            int i = 0;
            int j = 0;
            SBX509.TElX509Certificate Cert;
            byte[] key = default;
            string curPass = default;
            string alias = default;
            bool done = false;
            int constLen = 0;
            _loadfrombufferjks_result = true;
            jks = new SBJKS.TElJKS();
            try
            {
                i = 0;
                int bufferLen;
				if (Buffer != null)
					bufferLen = ((Buffer).Length);
                else
					bufferLen = 0;
                constLen = bufferLen;
                // i is the read offset and starts at 0; the whole buffer length is given as
                // available.
                if (jks.LoadFromBuffer(Buffer, constLen, ref i, Pass) == 0)
                {
                    for (i = 0; i <= (jks.Entries_Count - 1); i++)
                    {
                        if (!(jks.get_IsPrivateKey(i)))
                        {
                            Add(jks.GetTrustedCertificate(i), true);
                        }
                        else if (jks[i] > 0)
                        {
                            // The indexer is used as the number of certificates in the entry: the
                            // one at 0 receives the key, and those at 1 onward are added after it.
                            Cert = jks.GetKeyCertificate(i, 0);
                            alias = jks.GetAlias(i);
                            done = true;
                            curPass = Pass;
                            // Tries Pass first. On failure the callback is asked for a password
                            // for this alias, and each password it returns is tried in turn, until
                            // one works or the callback is missing or returns false.
                            while (true)
                            {
                                if ((jks.GetPrivateKey(i, curPass, ref key)))
                                {
                                    break;
                                }
                                // Cleared so the callback starts from an empty string rather than
                                // the password that just failed.
                                curPass = "";
                                if (!((OnPasswordNeeded != null) && (OnPasswordNeeded(alias, ref curPass))))
                                {
                                    done = false;
                                    break;
                                }
                            }
                            if (done)
                            {
                                try
                                {
                                    Cert.LoadKeyFromBuffer(key);
                                }
                                catch
                                {
                                    _loadfrombufferjks_result = false;
                                }
                            }
                            else
                                _loadfrombufferjks_result = false;
                            // Added even when no key could be loaded, so the certificate is kept
                            // without its private key.
                            Add(Cert, true);
                            for (j = 1; j <= (jks[i] - 1); j++)
                            {
                                Add(jks.GetKeyCertificate(i, j), true);
                            }
                        }
                    }
                }
                else
                    _loadfrombufferjks_result = false;
            }

            finally
            {
				System.Object o;
				o = jks;
                SBUtils.__Global.FreeAndNil(ref o);
				jks = o as SBJKS.TElJKS;
            }
            return _loadfrombufferjks_result;
        }
        
        /// <summary>
        /// Same as SaveToBufferJKSEx with default aliases alias1, alias2 and so on.
        /// </summary>
        public bool SaveToBufferJKS(ref byte[] Buffer, string Pass, ref int Size)
        {
            return SaveToBufferJKSEx(ref Buffer, Pass, ref Size, null);
        }
        
        /// <summary>
        /// Builds a keystore from all stored certificates: those without a private key become
        /// trusted entries, and the rest become key entries saved with Pass together with their
        /// certificate. If Buffer is empty or Size is too small, Size is set to the required length
        /// and false is returned; otherwise the keystore is written from offset 0 and Size becomes
        /// the number of bytes written. The keystore is rebuilt on every call.
        /// </summary>
        public bool SaveToBufferJKSEx(ref byte[] Buffer, string Pass, ref int Size, TElJKSAliasNeededEvent OnAliasNeeded)
        {
            bool _savetobufferjksex_result = false;
            SBUtils.__Global.CheckLicenseKey();
            SBJKS.TElJKS jks;
            byte[] key = default;
            int i = 0;
            int entryNum = 0;
            int CurrAliasIndex = 0;
            CurrAliasIndex = 1;
            jks = new SBJKS.TElJKS();
            try
            {
                for (i = 0; i <= (Count - 1); i++)
                {
                    if (!(this[i].PrivateKeyExists))
                    {
                        entryNum = jks.AddTrustedCertificate(this[i]);
                        // The value returned by the add call is treated as the entry count, so
                        // entryNum - 1 addresses the entry just added.
                        jks.SetAlias(entryNum - 1, NextAlias(this[i], OnAliasNeeded, ref CurrAliasIndex));
                    }
                    else
                    {
                        SBUtils.__Global.SetLength(ref key, 0);
                        // The key is exported from the certificate, then handed with Pass to
                        // AddPrivateKey.
                        this[i].SaveKeyToBuffer(out key);
                        entryNum = jks.AddPrivateKey(Pass, key);
                        jks.AddKeyCertificate(entryNum - 1, this[i]);
                        jks.SetAlias(entryNum - 1, NextAlias(this[i], OnAliasNeeded, ref CurrAliasIndex));
                    }
                }
                int bufferLen;
				if (Buffer != null)
					bufferLen = ((Buffer).Length);
                else
					bufferLen = 0;
                // The size check runs after all entries are built, because the required size
                // depends on them.
                if (bufferLen == 0 || (Size < jks.GetSaveBufferSize()))
                {
                    Size = jks.GetSaveBufferSize();
                    _savetobufferjksex_result = false;
                    return _savetobufferjksex_result;
                }
                i = 0;
                _savetobufferjksex_result = jks.SaveToBuffer(ref Buffer, Size, ref i, Pass) == 0;
                if (_savetobufferjksex_result)
                    Size = i;
            }

            finally
            {
				System.Object o;
				o = jks;
                SBUtils.__Global.FreeAndNil(ref o);
				jks = o as SBJKS.TElJKS;
            }
            return _savetobufferjksex_result;
        }
        
        /// <summary>
        /// Reads Count bytes as LoadFromStreamPKCS7 does and passes them to LoadFromBufferJKS.
        /// </summary>
        public bool LoadFromStreamJKS(System.IO.Stream Stream, string Pass, [DefaultParameterValue(0)] int Count, [DefaultParameterValue(null)] TElJKSPasswordEvent OnPasswordNeeded)
        {
            if (Count == 0)
            {
                Count = (int)((Stream.Length - Stream.Position));
            }
            else
            {
                Count = (int)((SBUtils.__Global.Min((long)Count, Stream.Length - Stream.Position)));
            }
            byte[] Buffer = default;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferJKS(Buffer, Pass, OnPasswordNeeded);
        }
        
        public bool SaveToStreamJKS(System.IO.Stream Stream, string Pass)
        {
            return SaveToStreamJKSEx(Stream, Pass, null);
        }

        /// <summary>
        /// The sizing pass uses AliasNeededInt, which gives every entry a 64-character alias. The
        /// buffer is sized from that pass and the real save then runs with the caller's callback,
        /// and the stream is written only if that second call succeeds, which requires the real
        /// keystore to fit the measured size.
        /// </summary>
        public bool SaveToStreamJKSEx(System.IO.Stream Stream, string Pass, TElJKSAliasNeededEvent OnAliasNeeded)
        {
            bool _savetostreamjksex_result = false;
            byte[] Buffer = default;
            int Size = 0;
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferJKSEx(ref Buffer, Pass, ref Size, new TElJKSAliasNeededEvent(AliasNeededInt));
            SBUtils.__Global.SetLength(ref Buffer, Size);
            _savetostreamjksex_result = SaveToBufferJKSEx(ref Buffer, Pass, ref Size, OnAliasNeeded);
            if (_savetostreamjksex_result)
                Stream.Write(Buffer, 0, Size);
            return _savetostreamjksex_result;
        }
        
        /// <summary>
        /// Parses PKCS#12 data with Password and, when the result is 0, adds every certificate it
        /// holds. The parser's result code is returned either way, and the message is freed
        /// afterwards.
        /// </summary>
        public int LoadFromBufferPFX(byte[] Buffer, string Password)
        {
            int _loadfrombufferpfx_result = 0;
            SBUtils.__Global.CheckLicenseKey();
            SBPKCS12.TElPKCS12Message pfx;
            int i = 0;
            pfx = new SBPKCS12.TElPKCS12Message();
            if (FCryptoProviderManager != null)
            {
                pfx.CryptoProviderManager = FCryptoProviderManager;
            }
            pfx.Password = Password;
            _loadfrombufferpfx_result = pfx.LoadFromBuffer(Buffer);
            if (_loadfrombufferpfx_result == 0)
            {
                for (i = 0; i <= (pfx.Certificates.Count - 1); i++)
                {
                    Add(pfx.Certificates[i], true);
                }
            }

            {
				System.Object o;
				o = pfx;
                SBUtils.__Global.FreeAndNil(ref o);
				pfx = o as SBPKCS12.TElPKCS12Message;
            }
            return _loadfrombufferpfx_result;
        }
        
        /// <summary>
        /// Writes all stored certificates into a PKCS#12 message using the given password, key and
        /// certificate encryption algorithms, and 2048 iterations, then returns the message's
        /// SaveToBuffer result code.
        /// </summary>
        public int SaveToBufferPFX(ref byte[] Buffer, ref int Size, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
        {
            int _savetobufferpfx_result = 0;
            SBUtils.__Global.CheckLicenseKey();
            SBPKCS12.TElPKCS12Message pfx;
            int i = 0;
            pfx = new SBPKCS12.TElPKCS12Message();
            pfx.Password = Password;
            pfx.KeyEncryptionAlgorithm = KeyEncryptionAlgorithm;
            pfx.CertEncryptionAlgorithm = CertEncryptionAlgorithm;
            pfx.Iterations = 2048;
            for (i = 0; i <= (Count - 1); i++)
            {
                pfx.Certificates.Add(this[i], true);
            }
            _savetobufferpfx_result = pfx.SaveToBuffer(ref Buffer, ref Size);
            {
				System.Object o;
				o = pfx;
                SBUtils.__Global.FreeAndNil(ref o);
				pfx = o as SBPKCS12.TElPKCS12Message;
            }
            return _savetobufferpfx_result;
        }
        
        /// <summary>
        /// Saves with fixed algorithm constants into a temporary buffer of Size bytes and copies
        /// the output into Buffer at StartIndex only when the result is 0. Buffer must already have
        /// room for StartIndex plus the written Size.
        /// </summary>
        public int SaveToBufferPFX(ref byte[] Buffer, int StartIndex, ref int Size, string Password)
        {
            int _savetobufferpfx_result = 0;
            byte[] buf = default;
            SBUtils.__Global.SetLength(ref buf, Size);
            _savetobufferpfx_result = SaveToBufferPFX(ref buf, ref Size, Password, 29187, 29189);
            if (_savetobufferpfx_result == 0)
                SBUtils.__Global.Move(buf, 0, Buffer, StartIndex, Size);
            return _savetobufferpfx_result;
        }
        
        /// <summary>
        /// Count is handled as in LoadFromStreamPKCS7.
        /// </summary>
        public int LoadFromStreamPFX(System.IO.Stream Stream, string Password, [DefaultParameterValue(0)] int Count)
        {
            if (Count == 0)
            {
                Count = (int)((Stream.Length - Stream.Position));
            }
            else
            {
                Count = (int)((SBUtils.__Global.Min((long)Count, Stream.Length - Stream.Position)));
            }
            byte[] Buffer = default;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferPFX(Buffer, Password);
        }

        /// <summary>
        /// Uses the same two-pass sizing as SaveToStreamPKCS7, writing only when the second save
        /// returns 0.
        /// </summary>
        public int SaveToStreamPFX(System.IO.Stream Stream, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
        {
            int _savetostreampfx_result = 0;
            byte[] Buffer = default;
            int Size = 0;
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            _savetostreampfx_result = SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
            if (_savetostreampfx_result == 0)
                Stream.Write(Buffer, 0, Size);
            return _savetostreampfx_result;
        }
        
        /// <summary>
        /// Uses the same fixed algorithm constants as the StartIndex overload of SaveToBufferPFX.
        /// </summary>
        public int SaveToStreamPFX(System.IO.Stream Stream, string Password)
        {
            return SaveToStreamPFX(Stream, Password, 29187, 29189);
        }
        
        /// <summary>
        /// Returns null for a chain number past the last chain. Otherwise it starts from that
        /// chain's end certificate and follows issuers upward with FindFirst, matching each
        /// certificate's issuer name against stored subject names. Example: with leaf, intermediate
        /// and root stored, the chain gets leaf, intermediate and root, and the walk stops when the
        /// root's lookup finds the root again.
        /// </summary>
        public SBX509.TElX509CertificateChain BuildChain(int ChainIndex)
        {
            if (ChainIndex > ChainCount - 1)
                return null;
            SBX509.TElX509CertificateChain _buildchain_result = new SBX509.TElX509CertificateChain((SBUtils.TSBComponentBase)null);
            SBX509.TElX509Certificate curCert;
            SBX509.TElX509Certificate issuer;
            int issIdx = 0;
            System.Collections.ArrayList lst;
            TElCertificateLookup table;
            curCert = this[get_Chains(ChainIndex)];
            // An empty slot yields an empty chain rather than null.
            if (!(curCert != null))
                return _buildchain_result;
            lst = new System.Collections.ArrayList();
            try
            {
                issuer = curCert;
                AddToChain(_buildchain_result, curCert);
                lst.Add(curCert);
                // The lookup's criteria and options stay fixed for the whole walk; only the
                // subject name is replaced on each step.
                table = new TElCertificateLookup((Component)null);
                table.SubjectRDN.Assign(curCert.IssuerRDN);
                table.Criteria = 2;
                table.Options = 3;
                issIdx = FindFirst(table);
                while (issIdx != -1)
                {
                    curCert = this[issIdx];
                    // Reaching a certificate already in the chain ends the walk, which stops at a
                    // self-signed root and breaks any naming cycle.
                    if (lst.IndexOf(curCert) >= 0)
                        break;
                    if ((object)curCert != (object)issuer)
                    {
                        AddToChain(_buildchain_result, curCert);
                        lst.Add(curCert);
                    }
                    // issuer holds the previous certificate, so a lookup returning it again is not
                    // added a second time.
                    issuer = curCert;
                    table.SubjectRDN.Assign(curCert.IssuerRDN);
                    issIdx = FindFirst(table);
                }

            }

            finally
            {
				System.Object o;
				o = lst;
                SBUtils.__Global.FreeAndNil(ref o);
				lst = o as System.Collections.ArrayList;
            }
            return _buildchain_result;
        }

        /// <summary>
        /// Linear search that compares full encodings byte for byte and returns the first match, or
        /// -1.
        /// </summary>
        public virtual int IndexOf(SBX509.TElX509Certificate Certificate)
        {
            SBUtils.__Global.CheckLicenseKey();
            int i = 0;
            SBX509.TElX509Certificate curCert;
            for (i = 0; i <= (Count - 1); i++)
            {
                curCert = this[i];
                if (SBUtils.__Global.CompareMem(curCert.CertificateBinary, Certificate.CertificateBinary))
                    return i;
            }
            return -1;
        }
        
        public bool IsPresent(SBX509.TElX509Certificate Certificate)
        {
            return IndexOf(Certificate) >= 0;
        }
        
        /// <summary>
        /// Removes index 0 until Count reaches 0, so the loop ends only if each Remove lowers
        /// Count.
        /// </summary>
        public virtual void Clear()
        {
            while (Count > 0)
            {
                Remove(0);
            }
            FRebuildChains = true;
        }
        
        /// <summary>
        /// Hashes each certificate's full encoding with SHA-1 and returns the first index whose
        /// digest equals Digest, or -1; a certificate with no encoding is hashed as zero bytes.
        /// </summary>
        public int FindByHashSHA1(SBUtils.TMessageDigest160 Digest)
        {
            SBUtils.__Global.CheckLicenseKey();
            SBUtils.TMessageDigest160 certHash;
            int idx = 0;
            int i = 0;
            SBX509.TElX509Certificate cert;
            idx = -1;
            for (i = 0; i <= (GetCount() - 1); i++)
            {
                cert = GetCertificates(i);
                certHash = SBSHA.__Global.HashSHA1((cert.CertificateBinary), (uint)((((cert.CertificateBinary) == null ? 0 : ((cert.CertificateBinary).Length)))));
                if ((SBUtils.__Global.CompareMD160(certHash, Digest)))
                {
                    idx = i;
                    break;
                }
            }
            return idx;
        }
        
        /// <summary>
        /// Same search using MD5 digests.
        /// </summary>
        public int FindByHashMD5(SBUtils.TMessageDigest128 Digest)
        {
            SBUtils.__Global.CheckLicenseKey();
            SBUtils.TMessageDigest128 certHash;
            int idx = 0;
            int i = 0;
            SBX509.TElX509Certificate cert;
            idx = -1;
            for (i = 0; i <= (GetCount() - 1); i++)
            {
                cert = GetCertificates(i);
                certHash = SBMD.__Global.HashMD5((cert.CertificateBinary), (uint)((((cert.CertificateBinary) == null ? 0 : ((cert.CertificateBinary).Length)))));
                if ((SBUtils.__Global.CompareMD128(certHash, Digest)))
                {
                    idx = i;
                    break;
                }
            }
            return idx;
        }
        
        /// <summary>
        /// Returns the first stored certificate that passes IsIssuerCertificate and whose MD5
        /// digest differs from Certificate's, so a self-signed certificate is never reported as its
        /// own issuer; returns -1 if none.
        /// </summary>
        public virtual int GetIssuerCertificate(SBX509.TElX509Certificate Certificate)
        {
            SBUtils.__Global.CheckLicenseKey();
            int i = 0;
            SBX509.TElX509Certificate curCert;
            SBUtils.TMessageDigest128 subjectHash;
            SBUtils.TMessageDigest128 issuerHash;
            int issuerIdx = -1;
            for (i = 0; i <= (Count - 1); i++)
            {
                curCert = this[i];
                if (IsIssuerCertificate(Certificate, curCert))
                {
                    subjectHash = Certificate.GetHashMD5();
                    issuerHash = curCert.GetHashMD5();
                    if (!(SBUtils.__Global.CompareMD128(subjectHash, issuerHash)))
                    {
                        issuerIdx = i;
                        break;
                    }
                }
            }
            return issuerIdx;
        }
        
        /// <summary>
        /// Resets the lookup's position so the search starts before index 0; FindNext then
        /// continues from wherever the lookup left off.
        /// </summary>
        public int FindFirst(TElCertificateLookup Lookup)
        {
            Lookup.FLastIndex = -1;
            return FindNext(Lookup);
        }
        
        public int FindNext(TElCertificateLookup Lookup)
        {
            return Lookup.FindNext(this);
        }
        
        public virtual void ImportFrom(SBX509.TElX509CertificateChain Chain)
        {
            ImportFrom(Chain, true);
        }
        
        /// <summary>
        /// When ImportEndEntity is false, element 0 of the chain is skipped. Each remaining
        /// certificate is added with its private key unless Contains already finds it.
        /// </summary>
        public virtual void ImportFrom(SBX509.TElX509CertificateChain Chain, bool ImportEndEntity)
        {
            int i = 0;
            int result;
            if (ImportEndEntity)
            {
                result = 0;
            }
            else
            {
                result = 1;
            }
            for (i = result; i <= (Chain.Count - 1); i++)
            {
                if (!(Contains(Chain[i])))
                {
                    Add(Chain[i], true);
                }
            }
        }
        
        /// <summary>
        /// Takes the shared read lock for the caller, for example around reading Count and then the
        /// indexer; every call must be matched by EndRead.
        /// </summary>
        public void BeginRead()
        {
            FSharedResource.WaitToRead();
        }
        
        /// <summary>
        /// Finds a candidate by SHA-1 digest, then confirms it with Equals.
        /// </summary>
        public bool Contains(SBX509.TElX509Certificate Certificate)
        {
            bool _contains_result = false;
            int i = 0;
            i = FindByHashSHA1(Certificate.GetHashSHA1());
            if (i != -1)
            {
                _contains_result = Certificate.Equals(this[i]);
            }
            return _contains_result;
        }
        
        public void EndRead()
        {
            FSharedResource.Done();
        }
        
        public virtual MetaClass GetMetaClass() { return MetaClass.instance; }
        
        /// <summary>
        /// Always reports false, the value given by the base metaclass instance.
        /// </summary>
        public static bool ReadOnly() { return MetaClass.instance.ReadOnly(); }

        /// <summary>
        /// Count and the indexer forward to the virtual GetCount and GetCertificates.
        /// </summary>
        public int Count { get { return GetCount(); } }

        [System.Runtime.CompilerServices.IndexerName("Certificates")]
        public SBX509.TElX509Certificate this[int Index] { get { return GetCertificates(Index); } }

        /// <summary>
        /// Triggers a chain rebuild when the list is stale.
        /// </summary>
        public int ChainCount { get { return GetChainCount(); } }

        public int get_Chains(int Index) { return GetChain(Index); }

        public TElCertificateRevocationList CRL { get { return FCRL; } set { SetCRL(value); } }

        public TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { SetCryptoProviderManager(value); } }

        public short Options { get { return FOptions; } set { FOptions = value; } }

        /// <summary>
        /// Uses the callback's alias when the callback returns true, and otherwise "alias" plus the
        /// counter. The counter advances for every certificate either way, so if the callback names
        /// only the first of two certificates, the second gets alias2.
        /// </summary>
        private string NextAlias(SBX509.TElX509Certificate Cert, TElJKSAliasNeededEvent OnAliasNeeded, ref int CurrAliasIndex)
        {
            bool result;
            string Alias = "";
            result = false;
            if (OnAliasNeeded != null)
            {
                result = OnAliasNeeded(Cert, ref Alias);
            }
            if (!result)
            {
                Alias = "alias" + SBUtils.__Global.IntToStr(CurrAliasIndex);
            }
            CurrAliasIndex = CurrAliasIndex + 1;
            return Alias;
        }
    }
}
