/*
 * RSA signing, verification, encryption and decryption are built here on a built-in public-key
 * crypto base. PKCS#1 v1.5, PSS, OAEP or SSL3-style handling is chosen from an algorithm OID or
 * integer identifier at construction. Each operation runs Init, Update, Final: Init checks the
 * operation is allowed and the key has the needed part, Update feeds a hash object or appends
 * bytes to a spool, and Final runs the RSA primitive and hands the result to WriteToOutput. Hash,
 * salt, mask-generation and trailer settings come from instance properties when set, otherwise
 * from the key. VerifyInit recovers or stores the signature so VerifyFinal only needs the message
 * hash, and a nested MetaClass singleton builds instances and reports supported algorithms.
 */
namespace SBCryptoProvBuiltInPKI {
    /// <summary>
    /// Per-operation state (FSpool, FHashFunction, FSignature and the base class's finished flag)
    /// lives in fields, so an Init call must come before Update: Init is what empties the spool or
    /// creates the hash object that Update writes into.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElBuiltInRSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto {
        /// <summary>
        /// Algorithm OID set by the constructors or SetCryptoType. Besides matching the crypto
        /// type, it picks the default hash in GetUsedHashFunction and decides in
        /// IsExpectedHashAlgorithm whether a recovered hash OID is checked at all.
        /// </summary>
        private byte[] FOID;
        /// <summary>
        /// Checked first in every encryption and decryption entry point; PSS clears it in the
        /// constructors and in SetCryptoType.
        /// </summary>
        private bool FSupportsEncryption;
        /// <summary>
        /// Checked at the start of the signing and verifying entry points except VerifyUpdate; OAEP
        /// clears it.
        /// </summary>
        private bool FSupportsSigning;
        /// <summary>
        /// Selects which branch of SignFinal, EncryptFinal, DecryptFinal, VerifyInit and
        /// VerifyFinal runs; read through the CryptoType property in several places, so it must
        /// stay in step with FOID.
        /// </summary>
        private TSBBuiltInRSAPublicKeyCryptoType FCryptoType;
        /// <summary>
        /// When true, PKCS#1 signing wraps the hash in a DigestInfo and VerifyInit unwraps it;
        /// Reset sets it to true and SSL3 ignores it.
        /// </summary>
        private bool FUseAlgorithmPrefix;
        /// <summary>
        /// Collects plaintext or ciphertext for encrypt and decrypt, and the caller's precomputed
        /// hash when FInputIsHash is set; each Init call empties it and each Update call appends to
        /// it.
        /// </summary>
        private byte[] FSpool;
        /// <summary>
        /// Created by SignInit or VerifyInit only when the input is not already a hash, then
        /// finished and freed by SignFinal or VerifyFinal, which leave the field null.
        /// </summary>
        private SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
        /// <summary>
        /// Filled by VerifyInit and read by VerifyFinal: the recovered digest for PKCS#1, the whole
        /// recovered block for SSL3, or the raw signature bytes for PSS. An empty value makes the
        /// PKCS#1 comparison fail.
        /// </summary>
        private byte[] FSignature;
        /// <summary>
        /// Explicit hash OID; when non-empty it wins over FHashAlgorithm and over the default
        /// derived from FOID, both in GetUsedHashFunctionOID and in SignInit.
        /// </summary>
        private byte[] FHashFuncOID;
        /// <summary>
        /// 32767 means not set; Reset leaves this field alone, so each constructor sets it right
        /// after calling Reset.
        /// </summary>
        private int FHashAlgorithm;
        /// <summary>
        /// Zero means the MGF algorithm is taken from the key's property when signing or verifying
        /// with PSS.
        /// </summary>
        private int FMGFAlgorithm;
        /// <summary>
        /// Zero means the PSS salt size is read from the key, falling back to the default buffers
        /// below.
        /// </summary>
        private int FSaltSize;
        /// <summary>
        /// Zero means the PSS trailer field is read from the key; any resolved value other than 1
        /// is rejected.
        /// </summary>
        private int FTrailerField;
        /// <summary>
        /// Default buffer passed to GetKeyProp when the key has no salt-size property during PSS
        /// signing.
        /// </summary>
        private static readonly byte[] DefaultSignSaltSize;
        /// <summary>
        /// Default buffer passed to GetKeyProp when the key has no salt-size property during PSS
        /// verification.
        /// </summary>
        private static readonly byte[] DefaultVerifySaltSize;
        /// <summary>
        /// Resolves the hash algorithm in priority order: an explicit FHashAlgorithm; for non-PSS
        /// types, a fixed mapping from FOID; for the PSS type with a PSS or OAEP OID, the key's
        /// hash property, or a fixed default when no key is attached. Any other combination yields
        /// 32767, the same "not set" value the rest of the class tests for. The plain RSA
        /// encryption OID maps to the same value as the SHA-1 signature OID, so a bare RSA key
        /// still gets a hash to sign with.
        /// </summary>
        private int GetUsedHashFunction() {
            int result;
            if (FHashAlgorithm != 32767) {
                result = FHashAlgorithm;
            } else if (CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS) {
                if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAENCRYPTION)) {
                    result = 28929;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)) {
                    result = 28931;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)) {
                    result = 28930;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)) {
                    result = 28929;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)) {
                    result = 28935;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)) {
                    result = 28932;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)) {
                    result = 28933;
                } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)) {
                    result = 28934;
                } else {
                    result = 32767;
                }
            } else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAPSS) || SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAOAEP)) {
                // Before key material is attached the key cannot be asked, so a fixed value is
                // returned instead.
                if (FKeyMaterial != null) {
                    result = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
                } else {
                    result = 28929;
                }
            } else {
                result = 32767;
            }
            return result;
        }
        /// <summary>
        /// An explicitly set FHashFuncOID is returned as is; otherwise the resolved algorithm is
        /// turned into its OID, which may come back empty when nothing resolved.
        /// </summary>
        private byte[] GetUsedHashFunctionOID() {
            int oidLength = FHashFuncOID != null ? FHashFuncOID.Length : 0;
            if (oidLength > 0) {
                return FHashFuncOID;
            }
            return SBUtils.__Global.GetOIDByHashAlgorithm(GetUsedHashFunction());
        }
        /// <summary>
        /// Decides whether the hash OID recovered from a PKCS#1 signature is acceptable. It accepts
        /// anything when no expected OID is known, or when the instance is a plain RSA encryption
        /// OID with no hash configured, since then there is nothing to check against. Otherwise the
        /// OIDs must match byte for byte, or both must map to the same known algorithm; an unknown
        /// expected algorithm (32767) never matches by that second route.
        /// </summary>
        private bool IsExpectedHashAlgorithm(byte[] HashAlg) {
            byte[] expectedOID = GetUsedHashFunctionOID();
            if ((expectedOID != null ? expectedOID.Length : 0) == 0) {
                return true;
            }
            // Any one of these counts as a configured hash: an explicit OID, an explicit
            // algorithm, or an FOID other than plain RSA encryption, which names its own hash.
            bool hashConfigured = (FHashFuncOID != null ? FHashFuncOID.Length : 0) > 0
                || FHashAlgorithm != 32767
                || !SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAENCRYPTION);
            if (!hashConfigured) {
                return true;
            }
            if (SBUtils.__Global.CompareContent(HashAlg, expectedOID)) {
                return true;
            }
            // Comparing by algorithm as well as by bytes accepts two different OID encodings of
            // the same hash.
            int expectedAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(expectedOID);
            return expectedAlgorithm != 32767 && SBUtils.__Global.GetHashAlgorithmByOID(HashAlg) == expectedAlgorithm;
        }
        /// <summary>
        /// Builds a DER DigestInfo, SEQUENCE { SEQUENCE { OID, NULL }, OCTET STRING hash }, from
        /// the inside out. Each length is written as a single byte, the short form. Example with a
        /// 9-byte OID and a 32-byte hash: OID element 2+9 = 11, plus the 2-byte NULL gives 13, the
        /// inner SEQUENCE is 2+13 = 15, adding the 2+32 = 34-byte OCTET STRING gives 49, and the
        /// outer SEQUENCE is 51 bytes.
        /// </summary>
        private byte[] AddAlgorithmPrefix(byte[] Hash) {
            byte[] hashOID = GetUsedHashFunctionOID();
            int oidLength = hashOID != null ? hashOID.Length : 0;
            // Tag 0x06 (OBJECT IDENTIFIER), one length byte, then the OID bytes.
            byte[] result = (byte[])(SBUtils.__Global.BytesOfString(string.Concat("\u0006", new string((char)oidLength, 1))) + (SBUtils.TBufferTypeConst)hashOID);
            // Appends an ASN.1 NULL (tag 0x05, length 0) as the algorithm parameters.
            result = (byte[])((SBUtils.TBufferTypeConst)result + SBUtils.__Global.BytesOfString("\u0005\0"));
            int algIdLength = result != null ? result.Length : 0;
            // Wraps the OID and NULL in a SEQUENCE (the character '0' is tag 0x30), giving the
            // AlgorithmIdentifier.
            result = (byte[])(SBUtils.__Global.BytesOfString(string.Concat("0", new string((char)algIdLength, 1))) + (SBUtils.TBufferTypeConst)result);
            int hashLength = Hash != null ? Hash.Length : 0;
            // Appends the hash as an OCTET STRING (tag 0x04) after the AlgorithmIdentifier.
            result = (byte[])((SBUtils.TBufferTypeConst)result + SBUtils.__Global.BytesOfString(string.Concat("\u0004", new string((char)hashLength, 1))) + Hash);
            int digestInfoLength = result != null ? result.Length : 0;
            // The outer SEQUENCE length covers the AlgorithmIdentifier and the OCTET STRING
            // together.
            return (byte[])(SBUtils.__Global.BytesOfString(string.Concat("0", new string((char)digestInfoLength, 1))) + (SBUtils.TBufferTypeConst)result);
        }
        /// <summary>
        /// Parses a DigestInfo, returning the digest and setting HashAlg to the OID content and
        /// HashPar to the encoded parameters, or to empty when absent. Any layout other than one
        /// SEQUENCE holding a SEQUENCE { OID [, params] } and an OCTET STRING throws "Bad signature
        /// formatting", so callers never see a partial result.
        /// </summary>
        private byte[] RemoveAlgorithmPrefix(byte[] Value, ref byte[] HashAlg, ref byte[] HashPar) {
            SBASN1Tree.TElASN1ConstrainedTag tag, sequence;
            bool success = false;
            tag = new SBASN1Tree.TElASN1ConstrainedTag();
            int paramSize;
            byte[] digest = null;
            try {
                int valueLength = Value != null ? Value.Length : 0;
                if (tag.LoadFromBuffer(Value, 0, valueLength)) {
                    // Exactly one top-level element, and it must be a constructed SEQUENCE (tag
                    // 48).
                    if (tag.Count == 1 && tag.GetField(0).CheckType(48, true)) {
                        sequence = tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                        // The outer SEQUENCE must hold the AlgorithmIdentifier SEQUENCE followed
                        // by a primitive OCTET STRING (tag 4).
                        if (sequence.Count == 2 && sequence.GetField(0).CheckType(48, true) && sequence.GetField(1).CheckType(4, false)) {
                            digest = (sequence.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
                            sequence = sequence.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                            // The AlgorithmIdentifier may carry the OID alone or the OID plus one
                            // parameters element.
                            if (sequence.Count <= 2 && sequence.GetField(0).CheckType(6, false)) {
                                HashAlg = (sequence.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
                                if (sequence.Count == 2) {
                                    paramSize = 0;
                                    // Two passes: the first call with a zero size learns the
                                    // needed length, the buffer is sized, and the second call
                                    // writes the encoded parameters.
                                    sequence.GetField(1).SaveToBuffer(ref HashPar, ref paramSize);
                                    SBUtils.__Global.SetLength(ref HashPar, paramSize);
                                    sequence.GetField(1).SaveToBuffer(ref HashPar, ref paramSize);
                                    SBUtils.__Global.SetLength(ref HashPar, paramSize);
                                } else {
                                    SBUtils.__Global.SetLength(ref HashPar, 0);
                                }
                                success = true;
                            }
                        }
                    }
                }
            } finally {
                // The tag tree is freed whether parsing succeeded, failed or threw, so the error
                // is raised only after cleanup.
                object tagObject = tag;
                SBUtils.__Global.FreeAndNil(ref tagObject);
                tag = tagObject as SBASN1Tree.TElASN1ConstrainedTag;
            }
            if (!success) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad signature formatting");
            }
            return digest;
        }
        protected override bool GetSupportsEncryption() {
            return FSupportsEncryption;
        }
        protected override bool GetSupportsSigning() {
            return FSupportsSigning;
        }
        /// <summary>
        /// Only key material whose Algorithm is 29697 is accepted; anything else throws before
        /// FKeyMaterial is replaced, so the previous key stays attached.
        /// </summary>
        protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material) {
            if (Material.Algorithm != 29697) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
            }
            FKeyMaterial = Material;
        }
        /// <summary>
        /// Changing the type also replaces FOID and both support flags. PSS becomes signing-only
        /// with the PSS OID, OAEP encryption-only with the OAEP OID, and every other type, SSL3
        /// included, allows both and uses the plain RSA encryption OID, which drops any hash named
        /// by the earlier OID.
        /// </summary>
        protected void SetCryptoType(TSBBuiltInRSAPublicKeyCryptoType Value) {
            FCryptoType = Value;
            FSupportsEncryption = true;
            FSupportsSigning = true;
            if (Value == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS) {
                FSupportsEncryption = false;
                FOID = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
            } else if (Value == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP) {
                FSupportsSigning = false;
                FOID = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
            } else {
                FOID = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
            }
        }
        /// <summary>
        /// Results from the Final methods go through here; SignFinal later copies them out of
        /// FOutput when the output is not a stream.
        /// </summary>
        protected override void WriteToOutput(byte[] Buffer, int Index, int Size) {
            base.WriteToOutput(Buffer, Index, Size);
        }
        /// <summary>
        /// Restores the per-operation defaults: both operations allowed, input treated as data to
        /// be hashed, DigestInfo prefix on, PKCS#1 type and no explicit salt, hash OID, MGF or
        /// trailer.
        /// </summary>
        protected override void Reset() {
            base.Reset();
            FSupportsEncryption = true;
            FSupportsSigning = true;
            FInputIsHash = false;
            FUseAlgorithmPrefix = true;
            FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
            FSaltSize = 0;
            FHashFuncOID = SBUtils.__Global.EmptyBuffer;
            FMGFAlgorithm = 0;
            FTrailerField = 0;
        }
        /// <summary>
        /// Always true, so DigestInfo wrapping in SignFinal depends only on UseAlgorithmPrefix and
        /// on the type not being SSL3.
        /// </summary>
        protected bool AlgorithmPrefixNeeded() {
            return true;
        }
        /// <summary>
        /// Builds an instance from an algorithm OID: any PKCS#1 RSA or RSA-with-hash OID gives the
        /// PKCS#1 type with both operations, the PSS OID gives signing only, the OAEP OID
        /// encryption only. Any other OID throws with its text form in the message. FOID keeps the
        /// caller's OID, so a hash-specific OID later sets the default hash.
        /// </summary>
        public TElBuiltInRSAPublicKeyCrypto(byte[] OID) {
            Reset();
            FHashAlgorithm = 32767;
            FOID = OID;
            if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
                || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)) {
                FSupportsSigning = true;
                FSupportsEncryption = true;
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
            } else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS)) {
                FSupportsSigning = true;
                FSupportsEncryption = false;
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
            } else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP)) {
                FSupportsSigning = false;
                FSupportsEncryption = true;
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
            } else {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", new object[] { SBUtils.__Global.OIDToStr(OID) }));
            }
        }
        /// <summary>
        /// Builds an instance from an integer identifier; FOID starts empty so an unmatched
        /// identifier can be detected afterwards.
        /// </summary>
        public TElBuiltInRSAPublicKeyCrypto(int Alg) {
            Reset();
            FHashAlgorithm = 32767;
            FOID = SBUtils.__Global.EmptyBuffer;
            // With non-short-circuit operators, & binds tighter than |, so this reads (0..3) or
            // (7..10): for example 2 and 9 are PKCS#1 identifiers while 5 and 11 are not.
            if (Alg >= 0 & Alg <= 3 | Alg >= 7 & Alg <= 10) {
                FSupportsSigning = true;
                FSupportsEncryption = true;
                // The identifier is looked up first as a public-key algorithm and, if that gives
                // no OID, as a signature algorithm.
                FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
                int oidLength = FOID != null ? FOID.Length : 0;
                if (oidLength == 0) {
                    FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
                }
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
            } else if (Alg == 11) {
                FSupportsSigning = true;
                FSupportsEncryption = false;
                FOID = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
            } else if (Alg == 12) {
                FSupportsSigning = false;
                FSupportsEncryption = true;
                FOID = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
                FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
            }
            // Reached with an empty FOID when the identifier is outside 0..3 and 7..12, or when
            // neither lookup produced an OID.
            if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer)) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", new object[] { Alg }));
            }
        }
        /// <summary>
        /// Default construction is the plain RSA encryption OID, meaning PKCS#1 with both
        /// operations and the default hash.
        /// </summary>
        public TElBuiltInRSAPublicKeyCrypto() : this((byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION) {
            FHashFuncOID = SBUtils.__Global.EmptyBuffer;
            FSaltSize = 0;
        }
        /// <summary>
        /// Starts a signature: needs signing support and a key with its secret part, and empties
        /// the spool. A hash object is made only when the caller will pass data rather than a
        /// finished hash, built from FHashFuncOID when set, otherwise from the resolved algorithm.
        /// Detached is not read here.
        /// </summary>
        public override void SignInit(bool Detached) {
            if (!FSupportsSigning) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            if (!FKeyMaterial.IsSecret) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
            if (!FInputIsHash) {
                if ((FHashFuncOID != null ? FHashFuncOID.Length : 0) > 0) {
                    FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(FHashFuncOID, (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
                } else {
                    FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
                }
            }
        }
        /// <summary>
        /// Appends to the spool when the caller passes a precomputed hash, otherwise feeds the hash
        /// object created by SignInit.
        /// </summary>
        public override void SignUpdate(byte[] Buffer, int Index, int Size) {
            if (!FSupportsSigning) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            if (FInputIsHash) {
                // Example: with 20 bytes spooled and Size 12, the spool grows to 32 and the new
                // bytes land at offset 20.
                int oldLength = FSpool != null ? FSpool.Length : 0;
                SBUtils.__Global.SetLength(ref FSpool, oldLength + Size);
                SBUtils.__Global.Move(Buffer, Index, FSpool, oldLength, Size);
            } else {
                FHashFunction.Update(Buffer, Index, Size);
            }
        }
        /// <summary>
        /// Finishes a signature and copies it out. The RSA step runs only on the first call,
        /// because FFinished is then set. A caller can pass a null Buffer to learn the size and
        /// call again with a buffer of that size to receive the same bytes without signing twice.
        /// </summary>
        public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size) {
            if (!FSupportsSigning) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            if (!FFinished) {
                byte[] hash = null;
                if (FInputIsHash) {
                    // With FInputIsHash the spooled bytes are used as the hash directly.
                    int spoolLength = FSpool != null ? FSpool.Length : 0;
                    SBUtils.__Global.SetLength(ref hash, spoolLength);
                    SBUtils.__Global.Move(FSpool, 0, hash, 0, hash != null ? hash.Length : 0);
                } else {
                    hash = FHashFunction.Finish();
                    // The hash object is freed as soon as its digest is taken, leaving
                    // FHashFunction null.
                    object hashFunction = FHashFunction;
                    SBUtils.__Global.FreeAndNil(ref hashFunction);
                    FHashFunction = hashFunction as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
                }
                byte[] secretKey = null;
                int secretKeySize = 0;
                // Two-pass export: the first call reports the secret key's size, the buffer is
                // sized, the second call fills it. A size of zero is later reported as "Secret key
                // not found".
                FKeyMaterial.ExportSecret(ref secretKey, 0, ref secretKeySize, null);
                SBUtils.__Global.SetLength(ref secretKey, secretKeySize);
                FKeyMaterial.ExportSecret(ref secretKey, 0, ref secretKeySize, null);
                byte[] signature = null;
                int signatureSize;
                byte[] keyFormat;
                if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS) {
                    // A key without a format property counts as PKCS#1; PSS signing accepts PKCS#1
                    // or PSS formatted keys.
                    keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                    if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && !SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS)) {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                    }
                    signatureSize = 0;
                    if (secretKeySize > 0) {
                        int hashAlgorithm, saltSize, trailerField, mgfAlgorithm;
                        // Each PSS parameter uses the instance's value when set (32767 for the
                        // hash, zero for the others means unset), otherwise the key's property.
                        if (FHashAlgorithm != 32767) {
                            hashAlgorithm = FHashAlgorithm;
                        } else {
                            hashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
                        }
                        if (FSaltSize == 0) {
                            saltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, DefaultSignSaltSize), 0);
                        } else {
                            saltSize = FSaltSize;
                        }
                        if (FTrailerField == 0) {
                            trailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null), 0);
                        } else {
                            trailerField = FTrailerField;
                        }
                        if (FMGFAlgorithm == 0) {
                            mgfAlgorithm = SBUtils.__Global.GetAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBUtils.__Global.EmptyBuffer), false);
                        } else {
                            mgfAlgorithm = FMGFAlgorithm;
                        }
                        // Only trailer field 1 with MGF algorithm 513 is handled; any other pair
                        // throws with both values in the message, for example "2/513".
                        if (trailerField != 1 || mgfAlgorithm != 513) {
                            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})", new object[] { string.Concat(trailerField.ToString(), "/", mgfAlgorithm.ToString()) }));
                        }
                        int hashLength = hash != null ? hash.Length : 0;
                        // Size query: the first call reports the signature length, the buffer is
                        // sized, and the second call produces the signature and must succeed.
                        SBRSA.__Global.SignPSS(hash, 0, hashLength, hashAlgorithm, saltSize, secretKey, 0, secretKeySize, ref signature, 0, ref signatureSize);
                        SBUtils.__Global.SetLength(ref signature, signatureSize);
                        if (!SBRSA.__Global.SignPSS(hash, 0, hashLength, hashAlgorithm, saltSize, secretKey, 0, secretKeySize, ref signature, 0, ref signatureSize)) {
                            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
                        }
                    } else {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
                    }
                    WriteToOutput(signature, 0, signatureSize);
                } else {
                    // PKCS#1 and SSL3 signing need a PKCS#1 key format, again defaulting to PKCS#1
                    // when the key has no format property.
                    keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                    if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1)) {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                    }
                    // SSL3 signs the bare hash; the other types wrap it in a DigestInfo unless
                    // UseAlgorithmPrefix is turned off.
                    if (CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3) {
                        if (FUseAlgorithmPrefix && AlgorithmPrefixNeeded()) {
                            hash = AddAlgorithmPrefix(hash);
                        }
                    }
                    signatureSize = 0;
                    if (secretKeySize > 0) {
                        // Same two-call size query as the PSS branch, here with the possibly
                        // prefixed hash and the secret key.
                        SBRSA.__Global.Sign(hash, secretKey, ref signature, ref signatureSize);
                        SBUtils.__Global.SetLength(ref signature, signatureSize);
                        if (!SBRSA.__Global.Sign(hash, secretKey, ref signature, ref signatureSize)) {
                            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
                        }
                    } else {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
                    }
                    WriteToOutput(signature, 0, signatureSize);
                }
                // Set only after a signature has been written, so a failed signing attempt leaves
                // the instance unfinished.
                FFinished = true;
            }
            // For stream output the signature has already been written through WriteToOutput, and
            // Buffer and Size are left untouched.
            if (!FOutputIsStream) {
                int outputLength = FOutput != null ? FOutput.Length : 0;
                // A null Buffer is a size query: Size receives the signature length and nothing is
                // copied.
                if (Buffer == null) {
                    Size = outputLength;
                } else if (Size >= outputLength) {
                    Size = outputLength;
                    SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
                } else {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
                }
            }
        }
        /// <summary>
        /// Encryption uses only the public part of the key, so unlike DecryptInit no secret-key
        /// check is made; the spool is emptied for the new plaintext.
        /// </summary>
        public override void EncryptInit() {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }
        /// <summary>
        /// Plaintext is only collected here; the whole message is encrypted in one RSA operation in
        /// EncryptFinal.
        /// </summary>
        public override void EncryptUpdate(byte[] Buffer, int Index, int Size) {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            int oldLength = FSpool != null ? FSpool.Length : 0;
            SBUtils.__Global.SetLength(ref FSpool, oldLength + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, oldLength, Size);
        }
        /// <summary>
        /// Encrypts the spooled plaintext with the key's modulus and public exponent, using OAEP or
        /// PKCS#1 depending on the type, and passes the ciphertext to WriteToOutput.
        /// </summary>
        public override void EncryptFinal() {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            int encryptedSize;
            byte[] encrypted = null;
            byte[] keyFormat;
            byte[] modulus, exponent;
            if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP) {
                // OAEP encryption accepts keys in PKCS#1 or OAEP format, treating a missing format
                // property as PKCS#1.
                keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && !SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                encryptedSize = 0;
                // The OAEP label and hash algorithm come only from the key's properties;
                // FHashAlgorithm and FHashFuncOID are not used on this path.
                byte[] label = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, SBUtils.__Global.EmptyBuffer);
                int hashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
                modulus = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
                exponent = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
                int spoolLength = FSpool != null ? FSpool.Length : 0;
                int modulusLength = modulus != null ? modulus.Length : 0;
                int exponentLength = exponent != null ? exponent.Length : 0;
                int labelLength = label != null ? label.Length : 0;
                // Size query: the first call, made with a null output array, reports the
                // ciphertext length; the array is sized and the second call fills it.
                SBRSA.__Global.EncryptOAEP(FSpool, 0, spoolLength, modulus, 0, modulusLength, exponent, 0, exponentLength, label, 0, labelLength, hashAlgorithm, encrypted, 0, ref encryptedSize);
                SBUtils.__Global.SetLength(ref encrypted, encryptedSize);
                if (!SBRSA.__Global.EncryptOAEP(FSpool, 0, spoolLength, modulus, 0, modulusLength, exponent, 0, exponentLength, label, 0, labelLength, hashAlgorithm, encrypted, 0, ref encryptedSize)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption failed");
                }
                WriteToOutput(encrypted, 0, encryptedSize);
            } else {
                // PKCS#1 encryption requires a PKCS#1 key format.
                keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                modulus = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
                exponent = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
                encryptedSize = 0;
                // Same two-call pattern: learn the ciphertext size, size the array, encrypt for
                // real.
                SBRSA.__Global.Encrypt(FSpool, modulus, exponent, ref encrypted, ref encryptedSize);
                SBUtils.__Global.SetLength(ref encrypted, encryptedSize);
                if (!SBRSA.__Global.Encrypt(FSpool, modulus, exponent, ref encrypted, ref encryptedSize)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption failed");
                }
                WriteToOutput(encrypted, 0, encryptedSize);
            }
        }
        /// <summary>
        /// Decryption needs the secret part of the key, so a public-only key is rejected here
        /// before any ciphertext is collected.
        /// </summary>
        public override void DecryptInit() {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            if (!FKeyMaterial.IsSecret) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }
        /// <summary>
        /// Ciphertext is collected here and decrypted as one block in DecryptFinal.
        /// </summary>
        public override void DecryptUpdate(byte[] Buffer, int Index, int Size) {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            int oldLength = FSpool != null ? FSpool.Length : 0;
            SBUtils.__Global.SetLength(ref FSpool, oldLength + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, oldLength, Size);
        }
        /// <summary>
        /// Decrypts the spooled ciphertext with the exported secret key, by OAEP or PKCS#1
        /// depending on the type, and passes the plaintext to WriteToOutput.
        /// </summary>
        public override void DecryptFinal() {
            if (!FSupportsEncryption) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            int spoolLength = FSpool != null ? FSpool.Length : 0;
            int decryptedSize;
            byte[] decrypted = null, encrypted = null;
            // The ciphertext is copied out of the spool before decryption, so the RSA routines
            // work on a separate array.
            SBUtils.__Global.SetLength(ref encrypted, spoolLength);
            SBUtils.__Global.Move(FSpool, 0, encrypted, 0, spoolLength);
            int encryptedSize = spoolLength;
            byte[] keyFormat;
            byte[] secretKey = null;
            int secretKeySize = 0;
            // Two-pass secret export as in SignFinal; a zero size leads to "Secret key not found"
            // in either branch.
            FKeyMaterial.ExportSecret(ref secretKey, 0, ref secretKeySize, null);
            SBUtils.__Global.SetLength(ref secretKey, secretKeySize);
            FKeyMaterial.ExportSecret(ref secretKey, 0, ref secretKeySize, null);
            if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP) {
                keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && !SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                decryptedSize = 0;
                // The label and hash algorithm come from the key, so they must match the values
                // used when encrypting or decryption fails.
                byte[] label = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, null);
                if (secretKeySize > 0) {
                    int hashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
                    int labelLength = label != null ? label.Length : 0;
                    // Size query, then the real decryption into an array of the reported size; the
                    // second call must succeed or "Decryption failed" is thrown.
                    SBRSA.__Global.DecryptOAEP(encrypted, 0, encryptedSize, secretKey, 0, secretKeySize, label, 0, labelLength, hashAlgorithm, ref decrypted, 0, ref decryptedSize);
                    SBUtils.__Global.SetLength(ref decrypted, decryptedSize);
                    if (!SBRSA.__Global.DecryptOAEP(encrypted, 0, encryptedSize, secretKey, 0, secretKeySize, label, 0, labelLength, hashAlgorithm, ref decrypted, 0, ref decryptedSize)) {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Decryption failed");
                    }
                } else {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
                }
                WriteToOutput(decrypted, 0, decryptedSize);
            } else {
                keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                decryptedSize = 0;
                if (secretKeySize > 0) {
                    // PKCS#1 decryption uses the same two-call size pattern as the OAEP branch.
                    SBRSA.__Global.Decrypt(encrypted, secretKey, ref decrypted, ref decryptedSize);
                    SBUtils.__Global.SetLength(ref decrypted, decryptedSize);
                    if (!SBRSA.__Global.Decrypt(encrypted, secretKey, ref decrypted, ref decryptedSize)) {
                        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Decryption failed");
                    }
                } else {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
                }
                WriteToOutput(decrypted, 0, decryptedSize);
            }
        }
        /// <summary>
        /// Prepares verification, which needs signing support and the key's public part. For PKCS#1
        /// and SSL3 the signature is opened with the public key at once and the digest is kept in
        /// FSignature. For PSS the raw signature is kept for VerifyFinal. The hash OID found here,
        /// or the configured one, decides which hash object later digests the data. Detached is not
        /// read here.
        /// </summary>
        public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) {
            if (!FSupportsSigning) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            if (!FKeyMaterial.IsPublic) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
            }
            int decryptedSize;
            byte[] decrypted = null, hashAlgOID = null, hashParams = null, signature = null;
            // The caller's signature is copied at Index so later steps work on a private array.
            SBUtils.__Global.SetLength(ref signature, SigSize);
            SBUtils.__Global.Move(Signature, Index, signature, 0, SigSize);
            SBUtils.__Global.SetLength(ref FSpool, 0);
            byte[] encrypted = null;
            // A key without a format property counts as PKCS#1 in both branches below.
            byte[] keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
            byte[] modulus, exponent;
            TSBBuiltInRSAPublicKeyCryptoType cryptoType = CryptoType;
            if (cryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1 | cryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3) {
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                SBUtils.__Global.SetLength(ref encrypted, SigSize);
                SBUtils.__Global.Move(signature, 0, encrypted, 0, SigSize);
                decryptedSize = 0;
                modulus = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
                exponent = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
                // Public-key decryption of the signature: the first call learns the size, the
                // second recovers the padded-off content.
                SBRSA.__Global.Decrypt(encrypted, modulus, exponent, ref decrypted, ref decryptedSize);
                SBUtils.__Global.SetLength(ref decrypted, decryptedSize);
                if (SBRSA.__Global.Decrypt(encrypted, modulus, exponent, ref decrypted, ref decryptedSize)) {
                    // Trims the array to the length the second call reports.
                    SBUtils.__Global.SetLength(ref decrypted, decryptedSize);
                    if (CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3) {
                        if (UseAlgorithmPrefix) {
                            decrypted = RemoveAlgorithmPrefix(decrypted, ref hashAlgOID, ref hashParams);
                            // When the signature names a different hash than expected, FSignature
                            // is left empty, which makes VerifyFinal return 1 while the hash
                            // object is still built from the expected OID.
                            if (!IsExpectedHashAlgorithm(hashAlgOID)) {
                                hashAlgOID = GetUsedHashFunctionOID();
                                decrypted = SBUtils.__Global.EmptyBuffer;
                            }
                        } else {
                            // Without DigestInfo wrapping the recovered bytes are taken as the
                            // bare digest, and the hash to compute comes from configuration.
                            hashAlgOID = GetUsedHashFunctionOID();
                        }
                    }
                    int decryptedLength = decrypted != null ? decrypted.Length : 0;
                    SBUtils.__Global.SetLength(ref FSignature, decryptedLength);
                    SBUtils.__Global.Move(decrypted, 0, FSignature, 0, decryptedLength);
                } else {
                    // FSignature is cleared before throwing so a later VerifyFinal cannot match
                    // stale data.
                    SBUtils.__Global.SetLength(ref FSignature, 0);
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid signature");
                }
            } else if (CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS) {
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && !SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                // PSS signatures cannot be opened without the message hash, so the raw bytes are
                // kept and checked in VerifyFinal.
                SBUtils.__Global.SetLength(ref FSignature, SigSize);
                SBUtils.__Global.Move(signature, 0, FSignature, 0, SigSize);
                hashAlgOID = GetUsedHashFunctionOID();
            } else {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption type");
            }
            // The hash object is built from hashAlgOID here, so a hash recovered from the
            // signature can be used.
            if (!FInputIsHash) {
                FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(hashAlgOID, (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
            }
        }
        /// <summary>
        /// Mirrors SignUpdate: bytes go to the spool when a precomputed hash is supplied, otherwise
        /// into the hash object created by VerifyInit.
        /// </summary>
        public override void VerifyUpdate(byte[] Buffer, int Index, int Size) {
            if (FInputIsHash) {
                int oldLength = FSpool != null ? FSpool.Length : 0;
                SBUtils.__Global.SetLength(ref FSpool, oldLength + Size);
                SBUtils.__Global.Move(Buffer, Index, FSpool, oldLength, Size);
            } else {
                FHashFunction.Update(Buffer, Index, Size);
            }
        }
        /// <summary>
        /// Returns 0 when the signature matches and 1 when it does not; malformed keys or
        /// unsupported PSS parameters throw instead. The message hash comes from the hash object,
        /// which is then freed, or from the spool when FInputIsHash is set.
        /// </summary>
        public override int VerifyFinal() {
            if (!FSupportsSigning) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
            }
            byte[] hash = null;
            int result;
            if (!FInputIsHash) {
                hash = FHashFunction.Finish();
                object hashFunction = FHashFunction;
                SBUtils.__Global.FreeAndNil(ref hashFunction);
                FHashFunction = hashFunction as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
            } else {
                int spoolLength = FSpool != null ? FSpool.Length : 0;
                SBUtils.__Global.SetLength(ref hash, spoolLength);
                SBUtils.__Global.Move(FSpool, 0, hash, 0, spoolLength);
            }
            byte[] keyFormat = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
            TSBBuiltInRSAPublicKeyCryptoType cryptoType = CryptoType;
            if (cryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1 | cryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3) {
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                int signatureLength = FSignature != null ? FSignature.Length : 0;
                int hashLength = hash != null ? hash.Length : 0;
                // PKCS#1 and SSL3 pass only when the recovered value is non-empty, has the same
                // length as the hash and matches it byte for byte. Example: a 32-byte hash against
                // a 32-byte recovered digest that differs in any one byte gives 1.
                if (signatureLength > 0 && hashLength == signatureLength && SBUtils.__Global.CompareMem(hash, 0, FSignature, 0, hashLength)) {
                    result = 0;
                } else {
                    result = 1;
                }
            } else if (CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS) {
                if (!SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && !SBUtils.__Global.CompareContent(keyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS)) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
                }
                int hashAlgorithm, saltSize, mgfAlgorithm, trailerField;
                byte[] propValue;
                // Reads the HashAlgorithm property, which returns FHashAlgorithm; 32767 falls back
                // to the key's hash property.
                if (HashAlgorithm == 32767) {
                    hashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
                } else {
                    hashAlgorithm = HashAlgorithm;
                }
                if (FSaltSize == 0) {
                    saltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, DefaultVerifySaltSize), 0);
                } else {
                    saltSize = FSaltSize;
                }
                // Unlike SignFinal, when neither the instance nor the key gives an MGF algorithm,
                // 513 is assumed so the check below accepts it.
                if (FMGFAlgorithm == 0) {
                    propValue = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBUtils.__Global.EmptyBuffer);
                    if ((propValue != null ? propValue.Length : 0) > 0) {
                        mgfAlgorithm = SBUtils.__Global.GetAlgorithmByOID(propValue, false);
                    } else {
                        mgfAlgorithm = 513;
                    }
                } else {
                    mgfAlgorithm = FMGFAlgorithm;
                }
                // Likewise, a missing trailer-field property is taken as 1.
                if (FTrailerField == 0) {
                    propValue = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null);
                    if ((propValue != null ? propValue.Length : 0) > 0) {
                        trailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(propValue, 0);
                    } else {
                        trailerField = 1;
                    }
                } else {
                    trailerField = FTrailerField;
                }
                // The same trailer 1 and MGF 513 restriction as in signing; any other pair throws
                // rather than returning 1.
                if (trailerField != 1 || mgfAlgorithm != 513) {
                    throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})", new object[] { string.Concat(trailerField.ToString(), "/", mgfAlgorithm.ToString()) }));
                }
                byte[] modulus = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
                byte[] exponent = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
                int hashLength = hash != null ? hash.Length : 0;
                int modulusLength = modulus != null ? modulus.Length : 0;
                int exponentLength = exponent != null ? exponent.Length : 0;
                int signatureLength = FSignature != null ? FSignature.Length : 0;
                // The PSS check runs on the public modulus and exponent, the resolved hash and
                // salt size, and the raw signature stored by VerifyInit.
                if (SBRSA.__Global.VerifyPSS(hash, 0, hashLength, hashAlgorithm, saltSize, modulus, 0, modulusLength, exponent, 0, exponentLength, FSignature, 0, signatureLength)) {
                    result = 0;
                } else {
                    result = 1;
                }
            } else {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", new object[] { "" }));
            }
            return result;
        }
        /// <summary>
        /// Returns the modulus length as the output size for every accepted operation. Example: a
        /// 256-byte modulus gives 256 for encrypt or decrypt of up to 256 input bytes.
        /// </summary>
        public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation) {
            bool signOrVerify = Operation == TSBBuiltInPublicKeyOperation.pkoSign | Operation == TSBBuiltInPublicKeyOperation.pkoVerify;
            // PKCS#1 and PSS sign and verify calls are rejected here, so for signing and verifying
            // only the other types reach the size checks.
            if (signOrVerify && (CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1 | CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Only detached signing supported");
            }
            // The long input size is narrowed to int before comparison.
            int inputSize = (int)InSize;
            byte[] modulus = FKeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
            int modulusLength = modulus != null ? modulus.Length : 0;
            if ((Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt | Operation == TSBBuiltInPublicKeyOperation.pkoDecrypt) && inputSize > modulusLength) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
            }
            // Signing a precomputed value reserves 11 bytes of the modulus, the PKCS#1 v1.5
            // padding overhead. Example: with a 256-byte modulus, input above 245 bytes is
            // rejected.
            if (Operation == TSBBuiltInPublicKeyOperation.pkoSign && InputIsHash && inputSize > modulusLength - 11) {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
            }
            return modulusLength;
        }
        /// <summary>
        /// Returns the shared MetaClass singleton, which acts as this type's factory and
        /// descriptor.
        /// </summary>
        public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass() {
            return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance;
        }
        /// <summary>
        /// These static helpers all forward to the MetaClass singleton, so name, description and
        /// supported-algorithm answers have one source.
        /// </summary>
        protected static string GetDescription() {
            return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance.GetDescription();
        }
        protected static string GetName() {
            return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance.GetName();
        }
        protected static bool IsAlgorithmSupported(byte[] OID) {
            return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
        }
        protected static bool IsAlgorithmSupported(int Alg) {
            return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
        }
        /// <summary>
        /// Setting the type goes through SetCryptoType, which also rewrites FOID and the support
        /// flags, so any hash implied by the constructor's OID is lost.
        /// </summary>
        public TSBBuiltInRSAPublicKeyCryptoType CryptoType {
            get {
                return FCryptoType;
            }
            set {
                SetCryptoType(value);
            }
        }
        /// <summary>
        /// Read by VerifyInit through this property; SignFinal reads the backing field directly.
        /// </summary>
        public bool UseAlgorithmPrefix {
            get {
                return FUseAlgorithmPrefix;
            }
            set {
                FUseAlgorithmPrefix = value;
            }
        }
        /// <summary>
        /// A non-empty value overrides FHashAlgorithm and the default derived from FOID when
        /// choosing the hash to compute.
        /// </summary>
        public byte[] HashFuncOID {
            get {
                return FHashFuncOID;
            }
            set {
                FHashFuncOID = value;
            }
        }
        /// <summary>
        /// 32767 means unset and lets the hash come from FOID or from the key's properties.
        /// </summary>
        public int HashAlgorithm {
            get {
                return FHashAlgorithm;
            }
            set {
                FHashAlgorithm = value;
            }
        }
        /// <summary>
        /// Zero means the PSS salt size is read from the key.
        /// </summary>
        public int SaltSize {
            get {
                return FSaltSize;
            }
            set {
                FSaltSize = value;
            }
        }
        /// <summary>
        /// Zero means the MGF algorithm is read from the key; only the resolved value 513 is
        /// accepted.
        /// </summary>
        public int MGFAlgorithm {
            get {
                return FMGFAlgorithm;
            }
            set {
                FMGFAlgorithm = value;
            }
        }
        /// <summary>
        /// Zero means the trailer field is read from the key; only the resolved value 1 is
        /// accepted.
        /// </summary>
        public int TrailerField {
            get {
                return FTrailerField;
            }
            set {
                FTrailerField = value;
            }
        }
        /// <summary>
        /// Fills the default salt-size buffers used when the key lacks a salt-size property.
        /// </summary>
        static TElBuiltInRSAPublicKeyCrypto() {
            DefaultSignSaltSize = new byte[] { 0, 0, 0, 20 };
            DefaultVerifySaltSize = new byte[] { 0, 0, 0, 20 };
        }
        /// <summary>
        /// Descriptor and factory for the RSA crypto class; one shared instance creates objects
        /// through the same constructors a caller would use.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass {
            protected internal MetaClass() {
            }
            /// <summary>
            /// Public access to the single instance created by the static field below.
            /// </summary>
            public static TElBuiltInRSAPublicKeyCrypto.MetaClass Instance {
                get {
                    return instance;
                }
            }
            internal static readonly TElBuiltInRSAPublicKeyCrypto.MetaClass instance = new TElBuiltInRSAPublicKeyCrypto.MetaClass();
            public override System.Type ActualType {
                get {
                    return typeof(TElBuiltInRSAPublicKeyCrypto);
                }
            }
            /// <summary>
            /// These factory overloads match the three constructors, so unsupported identifiers or
            /// OIDs throw just as direct construction does.
            /// </summary>
            public override object @new() {
                return new TElBuiltInRSAPublicKeyCrypto();
            }
            public override object @new(int Alg) {
                return new TElBuiltInRSAPublicKeyCrypto(Alg);
            }
            public override object @new(byte[] OID) {
                return new TElBuiltInRSAPublicKeyCrypto(OID);
            }
            protected internal override string GetDescription() {
                return "Implements base RSA encrypting and signing functionality";
            }
            protected internal override string GetName() {
                return "RSA";
            }
            /// <summary>
            /// Lists the OIDs reported as supported: the PKCS#1 RSA and RSA-with-hash OIDs plus the
            /// PSS and OAEP OIDs.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(byte[] OID) {
                return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS)
                    || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
            }
            /// <summary>
            /// Uses short-circuit operators over 0..3 and 7..12, matching the integer constructor's
            /// PKCS#1 range (7..10) plus PSS (11) and OAEP (12).
            /// </summary>
            protected internal override bool IsAlgorithmSupported(int Alg) {
                return Alg >= 0 && Alg <= 3 || Alg >= 7 && Alg <= 12;
            }
        }
    }
}
