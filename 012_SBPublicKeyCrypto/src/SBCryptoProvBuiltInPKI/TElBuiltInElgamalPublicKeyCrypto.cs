/*
 * Implements Elgamal signing, verification, encryption and decryption on top of the built-in
 * public-key provider base class, using the SBElgamal big-integer routines. Each operation follows
 * an Init, Update, Final sequence: Init checks the key and clears the spool, Update appends input
 * to the spool or feeds a hash function, and Final turns the spooled bytes and key properties into
 * TLInt values, runs the Elgamal math and writes the result through WriteToOutput. When the key
 * holds an async computation token, signing and encryption finish through the global async
 * calculator instead. A nested MetaClass singleton reports the accepted algorithm code and builds
 * instances.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBSRTUtils;
using SBUtils;
using SBX509;
using SBMath;
using SBASN1;
using SBRDN;

using SBCryptoProvBuiltInHash;
using SBCryptoProv;
using SBBlowfish;
using SBDES;
using SBCryptASN1;
using SBElgamal;
using SBRC;
using SBTracing;
using SBRC2;
using SBCryptoProvBuiltIn;
using SBPKIAsync;
using SBPublicKeyCrypto;
namespace SBCryptoProvBuiltInPKI
{
/// <summary>
/// Built-in Elgamal engine whose FSpool, FHashFunction and FSignature state is only valid between
/// one operation's Init call and its matching Final call.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElBuiltInElgamalPublicKeyCrypto : TElBuiltInPublicKeyCrypto
{
    /// <summary>
    /// Input collected across Update calls: the raw hash when FInputIsHash is set during sign or
    /// verify, or the whole plaintext or ciphertext during encrypt and decrypt.
    /// </summary>
    byte[] FSpool;
    /// <summary>
    /// Created by SignInit or VerifyInit only when the input is not already a hash; freed and set
    /// to null by the matching Final call.
    /// </summary>
    SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
    /// <summary>
    /// Private copy of the signature bytes given to VerifyInit, so the caller's buffer may change
    /// before VerifyFinal decodes it.
    /// </summary>
    byte[] FSignature;
    /// <summary>
    /// Algorithm code passed to the hash function constructor; set to 0x7101 by every constructor
    /// and by Reset, and changeable through HashAlgorithm.
    /// </summary>
    int FHashAlgorithm;
    
    protected override bool GetSupportsEncryption()
    {
        return true;
    }
    
    protected override bool GetSupportsSigning()
    {
        return true;
    }
    
    /// <summary>
    /// Accepts only key material whose Algorithm is 0x7403, the same code IsAlgorithmSupported and
    /// EstimateOutputSize require; any other key throws and leaves the previous key in place.
    /// </summary>
    protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
        if (Material.Algorithm != 0x7403)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        FKeyMaterial = Material;

    }
    
    /// <summary>
    /// Adds nothing to the base behaviour; the Final methods route their encoded results through
    /// here into FOutput or the output stream.
    /// </summary>
    protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
    {
        base.WriteToOutput(Buffer, Index, Size);

    }
    
    /// <summary>
    /// After the base reset, input is again treated as a precomputed hash, so sign and verify spool
    /// the data instead of hashing it, and the hash algorithm returns to 0x7101.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        FInputIsHash = true;
        FHashAlgorithm = 0x7101;
    }
    
    /// <summary>
    /// Rejects the OID through the meta class check before any state is set, putting the OID's text
    /// form in the error message.
    /// </summary>
    public TElBuiltInElgamalPublicKeyCrypto(byte[] OID)  : base()
    {
        if (! ((TElBuiltInElgamalPublicKeyCrypto.MetaClass)this.GetMetaClass()).IsAlgorithmSupported(OID))
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
        }
        FHashAlgorithm = 0x7101;
    }
    
    /// <summary>
    /// Rejects any integer code the meta class does not accept, then sets the default hash
    /// algorithm.
    /// </summary>
    public TElBuiltInElgamalPublicKeyCrypto(int Alg)  : base()
    {
        if (! ((TElBuiltInElgamalPublicKeyCrypto.MetaClass)this.GetMetaClass()).IsAlgorithmSupported(Alg))
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", Alg));
        }
        FHashAlgorithm = 0x7101;
    }
    
    /// <summary>
    /// Uses 0x7403, the only code MetaClass.IsAlgorithmSupported(int) accepts, so this constructor
    /// passes the check.
    /// </summary>
    public TElBuiltInElgamalPublicKeyCrypto() : this(0x7403)
    {
    }
    
    /// <summary>
    /// Signing needs a secret key; the spool is emptied so data from an earlier operation cannot
    /// leak into this signature, and a fresh hash function is made for FHashAlgorithm when the
    /// input is raw data.
    /// </summary>
    public override void SignInit(bool Detached)
    {
        if (FKeyMaterial == null)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        if (! FKeyMaterial.IsSecret)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        SBUtils.__Global.SetLength(ref FSpool, 0);
        if (! FInputIsHash)
        {
            FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(FHashAlgorithm, (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
        }

    }
    
    /// <summary>
    /// In hash mode each call appends to the spool: a 20-byte spool plus Size 12 grows to 32 bytes,
    /// with the new bytes copied starting at offset 20.
    /// </summary>
    public override void SignUpdate(byte[] Buffer, int Index, int Size)
    {
        if (FInputIsHash)
        {
            int SpoolLen;
            int Len;
            if (FSpool == null)
            {
                SpoolLen = 0;
            }
            else
            {
                SpoolLen = ((Array)(FSpool)).Length;
            }
            Len = SpoolLen;
            SBUtils.__Global.SetLength(ref FSpool, Len + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);
        }
        else
        {
            FHashFunction.Update(Buffer, Index, Size);
        }

    }
    
    /// <summary>
    /// Works in two phases: the signature is computed and written to the output once, guarded by
    /// FFinished, and then for buffer output the stored result is copied or its size reported, so a
    /// size query with a null Buffer followed by a real call does not sign twice.
    /// </summary>
    public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
    {
        byte[] EncodedData = default(byte[]);
        int Len;
        byte[] R = default(byte[]);
        byte[] S = default(byte[]);
        byte[] Res = default(byte[]);
        byte[] PKProp;
        byte[] GProp;
        byte[] XProp;
        SBMath.TLInt PK = default(SBMath.TLInt);
        SBMath.TLInt G = default(SBMath.TLInt);
        SBMath.TLInt X = default(SBMath.TLInt);
        SBMath.TLInt R2 = default(SBMath.TLInt);
        SBMath.TLInt S2 = default(SBMath.TLInt);
        SBMath.TLInt HashInt = default(SBMath.TLInt);
        // FFinished is set only after the signature is written, so an exception in the math leaves
        // it false and a later call tries again.
        if (! FFinished)
        {
            // The spooled bytes are copied into EncodedData and then used as the hash value
            // itself.
            if (FInputIsHash)
            {
                int SpoolLen;
                if (FSpool == null)
                {
                    SpoolLen = 0;
                }
                else
                {
                    SpoolLen = ((Array)(FSpool)).Length;
                }
                SBUtils.__Global.SetLength(ref EncodedData, SpoolLen);
                SBUtils.__Global.Move(FSpool, 0, EncodedData, 0, (EncodedData != null) ? ((Array)(EncodedData)).Length : 0);
            }
            else
            {
                // The digest becomes the value to sign; the hash object is freed and the field
                // left null, so it must be recreated by SignInit before another raw-data
                // signature.
                EncodedData = FHashFunction.Finish();
                object TempHash = FHashFunction;
                SBUtils.__Global.FreeAndNil(ref TempHash);
                FHashFunction = (SBCryptoProvBuiltInHash.TElBuiltInHashFunction)TempHash;
            }
            // All big integers are created before the try block so the finally block can destroy
            // each one whichever branch runs or throws.
            SBMath.__Global.LCreate(out PK);
            SBMath.__Global.LCreate(out G);
            SBMath.__Global.LCreate(out X);
            SBMath.__Global.LCreate(out R2);
            SBMath.__Global.LCreate(out S2);
            SBMath.__Global.LCreate(out HashInt);
            try
            {
                // The direct path is used when the key is not a TElBuiltInElgamalCryptoKey or has
                // no async token; it reads P, X and G from the key properties and signs locally.
                if (!(KeyMaterial is TElBuiltInElgamalCryptoKey) || (((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken == null))
                {
                    PKProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.EmptyBuffer);
                    XProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyBuffer);
                    GProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.EmptyBuffer);
                    // PointerToLInt converts each byte buffer into a TLInt; missing key properties
                    // fall back to EmptyBuffer.
                    SBUtils.__Global.PointerToLInt(ref HashInt, EncodedData);
                    SBUtils.__Global.PointerToLInt(ref PK, PKProp);
                    SBUtils.__Global.PointerToLInt(ref G, GProp);
                    SBUtils.__Global.PointerToLInt(ref X, XProp);
                    SBElgamal.__Global.Sign(HashInt, PK, G, X, R2, S2);
                }
                else
                {
                    // Only X and the hash are loaded on the token path; P and G are not read here.
                    XProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyBuffer);
                    SBUtils.__Global.PointerToLInt(ref X, XProp);
                    SBUtils.__Global.PointerToLInt(ref HashInt, EncodedData, 0, (EncodedData != null) ? ((Array)(EncodedData)).Length : 0);
                    try
                    {
                        // The async calculator fills R2 and S2 from the token, the private value
                        // and the hash.
                        SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndElgamalSigning((((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken), X, HashInt, R2, S2);
                    }
                    finally
                    {
                        // Runs even if EndElgamalSigning throws; when the key owns its token it is
                        // freed and the field set to null, so the next operation with this key
                        // takes the direct path.
                        TElBuiltInElgamalCryptoKey ElgamalKey;
                        ElgamalKey = ((KeyMaterial is TElBuiltInElgamalCryptoKey) ? (TElBuiltInElgamalCryptoKey)KeyMaterial : null);
                        if (ElgamalKey.FReleaseToken)
                        {
                            object TempToken = ElgamalKey.FToken;
                            SBUtils.__Global.FreeAndNil(ref TempToken);
                            ElgamalKey.FToken = (SBPKIAsync.TElPublicKeyComputationToken)TempToken;
                        }
                    }
                }
                // Byte buffers are sized at four bytes per unit of TLInt Length, for example
                // Length 32 gives 128 bytes, before LIntToPointer fills them.
                SBUtils.__Global.SetLength(ref R, R2.Length * 4);
                SBUtils.__Global.SetLength(ref S, S2.Length * 4);
                SBUtils.__Global.LIntToPointer(R2, ref R);
                SBUtils.__Global.LIntToPointer(S2, ref S);
                // EncodeResult is called twice: first with Len 0 and an empty Res to obtain the
                // needed size, then after Res is resized to that length to produce the encoded R
                // and S pair.
                Len = 0;
                SBElgamal.__Global.EncodeResult(R, S, ref Res, ref Len);
                SBUtils.__Global.SetLength(ref Res, Len);
                SBElgamal.__Global.EncodeResult(R, S, ref Res, ref Len);
                WriteToOutput(Res, 0, Len);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref PK);
                SBMath.__Global.LDestroy(ref G);
                SBMath.__Global.LDestroy(ref X);
                SBMath.__Global.LDestroy(ref R2);
                SBMath.__Global.LDestroy(ref S2);
                SBMath.__Global.LDestroy(ref HashInt);
            }
            FFinished = true;
        }
        // For buffer output, a null Buffer only reports FOutput's length in Size; otherwise Size
        // must be at least that length, for example a 140-byte result copies into a caller Size of
        // 256 and sets Size to 140, while a Size of 128 throws.
        if (! FOutputIsStream)
        {
            if (Buffer == null)
            {
                int OutLen;
                if (FOutput == null)
                {
                    OutLen = 0;
                }
                else
                {
                    OutLen = ((Array)(FOutput)).Length;
                }
                Size = OutLen;
            }
            else if (Size >= ((FOutput != null) ? ((Array)(FOutput)).Length : 0))
            {
                int OutLen;
                if (FOutput == null)
                {
                    OutLen = 0;
                }
                else
                {
                    OutLen = ((Array)(FOutput)).Length;
                }
                Size = OutLen;
                SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
            }
            else
            {
                throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
            }
        }
    }
    
    /// <summary>
    /// Encryption needs a public key; the spool is cleared so only data from the following Update
    /// calls is encrypted.
    /// </summary>
    public override void EncryptInit()
    {
        if (FKeyMaterial == null)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        if (! FKeyMaterial.IsPublic)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        SBUtils.__Global.SetLength(ref FSpool, 0);

    }
    
    /// <summary>
    /// All input is appended to the spool, because EncryptFinal turns the whole message into a
    /// single big integer.
    /// </summary>
    public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
    {
        int SpoolLen;
        int Len;
        if (FSpool == null)
        {
            SpoolLen = 0;
        }
        else
        {
            SpoolLen = ((Array)(FSpool)).Length;
        }
        Len = SpoolLen;
        SBUtils.__Global.SetLength(ref FSpool, Len + Size);
        SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);

    }
    
    /// <summary>
    /// Reads the spooled message as integer X and produces the R2 and S2 pair either locally from
    /// P, G and Y or through the async token, then encodes the pair with the same two-pass
    /// EncodeResult used for signatures.
    /// </summary>
    public override void EncryptFinal()
    {
        int EncLen;
        byte[] R = default(byte[]);
        byte[] S = default(byte[]);
        byte[] Res = default(byte[]);
        SBMath.TLInt P2 = default(SBMath.TLInt);
        SBMath.TLInt G = default(SBMath.TLInt);
        SBMath.TLInt X = default(SBMath.TLInt);
        SBMath.TLInt Y = default(SBMath.TLInt);
        SBMath.TLInt R2 = default(SBMath.TLInt);
        SBMath.TLInt S2 = default(SBMath.TLInt);
        SBMath.__Global.LCreate(out P2);
        SBMath.__Global.LCreate(out G);
        SBMath.__Global.LCreate(out X);
        SBMath.__Global.LCreate(out Y);
        SBMath.__Global.LCreate(out R2);
        SBMath.__Global.LCreate(out S2);
        try
        {
            // Same choice of path as signing: a TElBuiltInElgamalCryptoKey with a non-null token
            // uses the async calculator, every other key uses the local Encrypt routine.
            if (!(KeyMaterial is TElBuiltInElgamalCryptoKey) || (((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken == null))
            {
                byte[] PKProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.EmptyBuffer);
                byte[] GProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.EmptyBuffer);
                byte[] YProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.EmptyBuffer);
                SBUtils.__Global.PointerToLInt(ref X, FSpool);
                SBUtils.__Global.PointerToLInt(ref P2, PKProp);
                SBUtils.__Global.PointerToLInt(ref G, GProp);
                SBUtils.__Global.PointerToLInt(ref Y, YProp);
                SBElgamal.__Global.Encrypt(X, P2, G, Y, R2, S2);
            }
            else
            {
                try
                {
                    // Only the message integer is passed with the token; the key properties are
                    // not read on this path.
                    SBUtils.__Global.PointerToLInt(ref X, FSpool);
                    SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndElgamalEncryption((((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken), X, R2, S2);
                }
                finally
                {
                    // The owned token is freed and cleared even when EndElgamalEncryption throws,
                    // the same release rule as in SignFinal.
                    TElBuiltInElgamalCryptoKey ElgamalKey;
                    ElgamalKey = ((KeyMaterial is TElBuiltInElgamalCryptoKey) ? (TElBuiltInElgamalCryptoKey)KeyMaterial : null);
                    if (ElgamalKey.FReleaseToken)
                    {
                        object TempToken = ElgamalKey.FToken;
                        SBUtils.__Global.FreeAndNil(ref TempToken);
                        ElgamalKey.FToken = (SBPKIAsync.TElPublicKeyComputationToken)TempToken;
                    }
                }
            }
            // Four bytes are reserved per unit of TLInt Length before conversion, matching the
            // sizing used in SignFinal.
            SBUtils.__Global.SetLength(ref R, R2.Length * 4);
            SBUtils.__Global.SetLength(ref S, S2.Length * 4);
            SBUtils.__Global.LIntToPointer(R2, ref R);
            SBUtils.__Global.LIntToPointer(S2, ref S);
            EncLen = 0;
            SBElgamal.__Global.EncodeResult(R, S, ref Res, ref EncLen);
            SBUtils.__Global.SetLength(ref Res, EncLen);
            SBElgamal.__Global.EncodeResult(R, S, ref Res, ref EncLen);
            WriteToOutput(Res, 0, EncLen);
        }
        finally
        {
            SBMath.__Global.LDestroy(ref P2);
            SBMath.__Global.LDestroy(ref G);
            SBMath.__Global.LDestroy(ref X);
            SBMath.__Global.LDestroy(ref Y);
            SBMath.__Global.LDestroy(ref R2);
            SBMath.__Global.LDestroy(ref S2);
        }

    }
    
    /// <summary>
    /// Decryption needs a secret key; the spool is cleared to hold only the ciphertext from the
    /// following Update calls.
    /// </summary>
    public override void DecryptInit()
    {
        if (FKeyMaterial == null)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        if (! FKeyMaterial.IsSecret)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        SBUtils.__Global.SetLength(ref FSpool, 0);

    }
    
    /// <summary>
    /// Collects the whole encoded ciphertext, which DecryptFinal splits into its R and S parts.
    /// </summary>
    public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
    {
        int SpoolLen;
        int Len;
        if (FSpool == null)
        {
            SpoolLen = 0;
        }
        else
        {
            SpoolLen = ((Array)(FSpool)).Length;
        }
        Len = SpoolLen;
        SBUtils.__Global.SetLength(ref FSpool, Len + Size);
        SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);

    }
    
    /// <summary>
    /// Splits the spooled ciphertext into R and S, decrypts it with P, G and X, and writes the
    /// resulting integer as bytes; the caller must have completed DecryptInit and all DecryptUpdate
    /// calls.
    /// </summary>
    public override void DecryptFinal()
    {
        int Len;
        int Len1;
        int Len2;
        byte[] R = default(byte[]);
        byte[] S = default(byte[]);
        byte[] Res = default(byte[]);
        SBMath.TLInt EncInt = default(SBMath.TLInt);
        SBMath.TLInt P2 = default(SBMath.TLInt);
        SBMath.TLInt G = default(SBMath.TLInt);
        SBMath.TLInt X = default(SBMath.TLInt);
        SBMath.TLInt R2 = default(SBMath.TLInt);
        SBMath.TLInt S2 = default(SBMath.TLInt);
        SBMath.__Global.LCreate(out EncInt);
        SBMath.__Global.LCreate(out P2);
        SBMath.__Global.LCreate(out G);
        SBMath.__Global.LCreate(out X);
        SBMath.__Global.LCreate(out R2);
        SBMath.__Global.LCreate(out S2);
        try
        {
            byte[] PKProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.EmptyBuffer);
            byte[] GProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.EmptyBuffer);
            byte[] XProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyBuffer);
            SBUtils.__Global.PointerToLInt(ref EncInt, FSpool);
            SBUtils.__Global.PointerToLInt(ref P2, PKProp);
            SBUtils.__Global.PointerToLInt(ref G, GProp);
            SBUtils.__Global.PointerToLInt(ref X, XProp);
            Len = 0;
            Len1 = 0;
            // First pass with zero lengths reports the sizes of R and S; the buffers are resized
            // and the second pass fills them.
            SBElgamal.__Global.DecodeResult(FSpool, ref R, ref Len, ref S, ref Len1);
            SBUtils.__Global.SetLength(ref R, Len);
            SBUtils.__Global.SetLength(ref S, Len1);
            SBElgamal.__Global.DecodeResult(FSpool, ref R, ref Len, ref S, ref Len1);
            SBUtils.__Global.PointerToLInt(ref R2, R, Len);
            SBUtils.__Global.PointerToLInt(ref S2, S, Len1);
            // Decrypt writes the recovered message into EncInt, replacing the value loaded from
            // the spool above.
            SBElgamal.__Global.Decrypt(P2, G, X, R2, S2, EncInt);
            // The output buffer is sized at four bytes per TLInt unit, and Len2 is passed by
            // reference so the written count comes from LIntToPointer.
            Len2 = EncInt.Length * 4;
            SBUtils.__Global.SetLength(ref Res, Len2);
            SBUtils.__Global.LIntToPointer(EncInt, ref Res, ref Len2);
            WriteToOutput(Res, 0, Len2);
        }
        finally
        {
            SBMath.__Global.LDestroy(ref EncInt);
            SBMath.__Global.LDestroy(ref P2);
            SBMath.__Global.LDestroy(ref G);
            SBMath.__Global.LDestroy(ref X);
            SBMath.__Global.LDestroy(ref R2);
            SBMath.__Global.LDestroy(ref S2);
        }
    }
    
    /// <summary>
    /// Verification needs a public key; the signature is copied out of the caller's buffer from
    /// Index for SigSize bytes, and a hash function is created when the input is raw data.
    /// </summary>
    public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
    {
        if (FKeyMaterial == null)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        if (! FKeyMaterial.IsPublic)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        SBUtils.__Global.SetLength(ref FSpool, 0);
        SBUtils.__Global.SetLength(ref FSignature, SigSize);
        SBUtils.__Global.Move(Signature, Index, FSignature, 0, SigSize);
        if (! FInputIsHash)
        {
            FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(FHashAlgorithm, (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
        }

    }
    
    /// <summary>
    /// Mirrors SignUpdate: hash-mode input is appended to the spool, and raw data is fed to the
    /// hash function.
    /// </summary>
    public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
    {
        if (FInputIsHash)
        {
            int SpoolLen;
            int Len;
            if (FSpool == null)
            {
                SpoolLen = 0;
            }
            else
            {
                SpoolLen = ((Array)(FSpool)).Length;
            }
            Len = SpoolLen;
            SBUtils.__Global.SetLength(ref FSpool, Len + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);
        }
        else
        {
            FHashFunction.Update(Buffer, Index, Size);
        }

    }
    
    /// <summary>
    /// Returns 0 when the signature checks out and 1 when the stored signature cannot be decoded or
    /// Verify rejects it; HashBuf comes from the finished hash function or from a copy of the
    /// spool.
    /// </summary>
    public override int VerifyFinal()
    {
        int RetVal;
        byte[] R = default(byte[]);
        byte[] S = default(byte[]);
        byte[] HashBuf = default(byte[]);
        int Len;
        int Len1;
        SBMath.TLInt EncInt = default(SBMath.TLInt);
        SBMath.TLInt P2 = default(SBMath.TLInt);
        SBMath.TLInt G = default(SBMath.TLInt);
        SBMath.TLInt Y = default(SBMath.TLInt);
        SBMath.TLInt R2 = default(SBMath.TLInt);
        SBMath.TLInt S2 = default(SBMath.TLInt);
        // The hash function is finished and freed here, so VerifyInit must run again before
        // another raw-data verification.
        if (! FInputIsHash)
        {
            HashBuf = FHashFunction.Finish();
            object TempHash = FHashFunction;
            SBUtils.__Global.FreeAndNil(ref TempHash);
            FHashFunction = (SBCryptoProvBuiltInHash.TElBuiltInHashFunction)TempHash;
        }
        else
        {
            int SpoolLen;
            if (FSpool == null)
            {
                SpoolLen = 0;
            }
            else
            {
                SpoolLen = ((Array)(FSpool)).Length;
            }
            SBUtils.__Global.SetLength(ref HashBuf, SpoolLen);
            SBUtils.__Global.Move(FSpool, 0, HashBuf, 0, (FSpool != null) ? ((Array)(FSpool)).Length : 0);
        }
        SBMath.__Global.LCreate(out EncInt);
        SBMath.__Global.LCreate(out P2);
        SBMath.__Global.LCreate(out G);
        SBMath.__Global.LCreate(out Y);
        SBMath.__Global.LCreate(out R2);
        SBMath.__Global.LCreate(out S2);
        try
        {
            byte[] PKProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.EmptyBuffer);
            byte[] GProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.EmptyBuffer);
            byte[] YProp = KeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.EmptyBuffer);
            SBUtils.__Global.PointerToLInt(ref EncInt, FSpool);
            SBUtils.__Global.PointerToLInt(ref P2, PKProp);
            SBUtils.__Global.PointerToLInt(ref G, GProp);
            SBUtils.__Global.PointerToLInt(ref Y, YProp);
            Len = 0;
            Len1 = 0;
            // Two-pass decode of the stored signature: the first call reports the lengths of R and
            // S, and the resized buffers are filled by the second.
            SBElgamal.__Global.DecodeResult(FSignature, ref R, ref Len, ref S, ref Len1);
            SBUtils.__Global.SetLength(ref R, Len);
            SBUtils.__Global.SetLength(ref S, Len1);
            // Only the second decode result is tested; a failure there marks the signature invalid
            // without running Verify.
            if (! (SBElgamal.__Global.DecodeResult(FSignature, ref R, ref Len, ref S, ref Len1)))
            {
                RetVal = 1;
            }
            else
            {
                SBUtils.__Global.PointerToLInt(ref R2, R, Len);
                SBUtils.__Global.PointerToLInt(ref S2, S, Len1);
                // EncInt is reloaded from HashBuf, so the value checked is the hash and not the
                // integer loaded from the spool above.
                SBUtils.__Global.PointerToLInt(ref EncInt, HashBuf);
                if (SBElgamal.__Global.Verify(EncInt, P2, G, Y, R2, S2))
                {
                    RetVal = 0;
                }
                else
                {
                    RetVal = 1;
                }
            }
        }
        finally
        {
            SBMath.__Global.LDestroy(ref EncInt);
            SBMath.__Global.LDestroy(ref P2);
            SBMath.__Global.LDestroy(ref G);
            SBMath.__Global.LDestroy(ref Y);
            SBMath.__Global.LDestroy(ref R2);
            SBMath.__Global.LDestroy(ref S2);
        }
        return RetVal;
    }
    
    /// <summary>
    /// Gives upper bounds in bytes from the key size: a 1024-bit key gives KeyBytes 128, so
    /// encryption and detached signing report 2 * 128 + 16 = 272, decryption 128, and verification
    /// 0.
    /// </summary>
    public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
    {
        long RetVal;
        int KeyBytes;
        RetVal = 0;
        // Checks the key algorithm again here, since a key may be assigned without going through
        // SetKeyMaterial's check.
        if (KeyMaterial.Algorithm != 0x7403)
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
        }
        KeyBytes = KeyMaterial.Bits >> 3;
        // Encryption input longer than KeyBytes is refused: with a 128-byte key, 129 input bytes
        // throw "Input too long".
        if ((Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt) && (InSize > KeyBytes))
        {
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
        }
        switch (Operation)
        {
            case TSBBuiltInPublicKeyOperation.pkoEncrypt:
            case TSBBuiltInPublicKeyOperation.pkoSignDetached:
                RetVal = KeyBytes * 2 + 16;
                break;
            case TSBBuiltInPublicKeyOperation.pkoDecrypt:
                RetVal = KeyBytes;
                break;
            case TSBBuiltInPublicKeyOperation.pkoVerify:
                RetVal = 0;
                break;
            // Any operation not listed, including other signing modes, keeps the initial estimate
            // of 0.
            default:
                break;
        }
        return RetVal;
    }
    
    /// <summary>
    /// Read only by SignInit and VerifyInit when they create the hash function, so a change made
    /// after Init does not affect the operation already in progress.
    /// </summary>
    public int HashAlgorithm
    {
        get { return FHashAlgorithm; }
        set { FHashAlgorithm = value; }
    }

    /// <summary>
    /// Returns the shared singleton, which the constructors cast to this class's MetaClass for the
    /// algorithm check.
    /// </summary>
    public override TElBuiltInPublicKeyCrypto.MetaClass  GetMetaClass()
    {
        return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance;
    }

    /// <summary>
    /// The static helpers forward to the singleton so the class can answer name, description and
    /// support queries without an instance.
    /// </summary>
    protected static string GetDescription()
    {
        return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.GetDescription();
    }

    protected static string GetName()
    {
        return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.GetName();
    }

    protected static bool IsAlgorithmSupported(byte[] OID)
    {
        return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
    }

    protected static bool IsAlgorithmSupported(int Alg)
    {
        return TElBuiltInElgamalPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
    }

    /// <summary>
    /// Describes the Elgamal engine to the provider: its runtime type, name and description, which
    /// algorithms it accepts, and factory methods that build engines.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
    {
        protected internal MetaClass() { }

        public static MetaClass Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Single shared descriptor created once with the type; Instance and the static helpers all
        /// return this object.
        /// </summary>
        internal static readonly MetaClass instance = new MetaClass();

        public override Type ActualType
        {
            get { return typeof(TElBuiltInElgamalPublicKeyCrypto); }
        }

        /// <summary>
        /// Builds an engine with the default code 0x7403.
        /// </summary>
        public override Object @new()
        {
            return new TElBuiltInElgamalPublicKeyCrypto();
        }

        /// <summary>
        /// The constructor throws for any code other than 0x7403.
        /// </summary>
        public override Object @new(int Alg)
        {
            return new TElBuiltInElgamalPublicKeyCrypto(Alg);
        }

        /// <summary>
        /// The OID constructor goes through IsAlgorithmSupported(byte[]) before building an engine.
        /// </summary>
        public override Object @new(byte[] OID)
        {
            return new TElBuiltInElgamalPublicKeyCrypto(OID);
        }

        protected internal override string GetDescription()
        {
            return "Implements Elgamal encryption and signing functions";
        }

        protected internal override string GetName()
        {
            return "Elgamal";
        }

        /// <summary>
        /// Returns false for every OID.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(byte[] OID)
        {
            return false;
        }

        /// <summary>
        /// Only the integer code 0x7403 is accepted, the same code SetKeyMaterial requires of keys.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(int Alg)
        {
            return Alg == 0x7403;
        }
    }
}
    
}
