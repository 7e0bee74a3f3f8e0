/*
 * Supplies three cipher back ends for the built-in symmetric framework: AES with 16-, 24- or
 * 32-byte keys and 16-byte blocks, Blowfish with 8-byte blocks, and an identity transform that
 * copies bytes unchanged. Constructors map an integer algorithm ID or an OID byte array to
 * FKeySize and FBlockSize, and throw on anything they do not accept. SetKeyMaterial checks key and
 * IV lengths before the key is stored. EncryptBlock and DecryptBlock read the key schedule or
 * context that the matching Expand method fills, so an expand call with the current key must come
 * before any block call. Each class has a nested MetaClass singleton that builds instances and
 * answers support and default-length queries, and protected static wrappers forward to it.
 */
namespace SBCryptoProvBuiltInSym
{
using SBCryptoProv;
using SBBlowfish;
using SBAES;
using SBUtils;
using System;
using SBConstants;

#pragma warning disable
/// <summary>
/// AES back end whose block routines dispatch on FKeySize to one of three separately held key
/// schedules.
/// </summary>
internal class TElBuiltInAESSymmetricCrypto : TElBuiltInSymmetricCrypto
{
    /// <summary>
    /// Round keys for a 16-byte key, in encryption form after ExpandKeyForEncryption or converted
    /// in place to decryption form after ExpandKeyForDecryption, so it holds one direction at a
    /// time.
    /// </summary>
    protected uint[] FKey128;
    protected uint[] FKey192;
    protected uint[] FKey256;
    /// <summary>
    /// A null IV counts as length 0 and passes; otherwise the IV must be exactly 16 bytes, one AES
    /// block. A null key counts as 0 and fails; the key must be 16, 24 or 32 bytes, so a 20-byte
    /// key throws. Only after both checks does the material reach the base class.
    /// </summary>
    protected override void SetKeyMaterial(TElCustomCryptoKey Material)
    {
        int Size;
        if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 16)
        {
            throw new EElSymmetricCryptoError("Invalid key material");
        }

        Size = (Material.Value == null ? 0 : Material.Value.Length);
        if (Size != 16 && Size != 24 && Size != 32)
        {
            throw new EElSymmetricCryptoError("Invalid key material");
        }

        base.SetKeyMaterial(Material);
    }

    /// <summary>
    /// Encrypts one 16-byte block from Buffer at Index directly into OutBuffer at OutIndex, using
    /// the schedule array that matches FKeySize; that array must already hold the encryption form
    /// built by ExpandKeyForEncryption.
    /// </summary>
    protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
    {
        if (FKeySize == 16)
        {
            SBAES.__Global.Encrypt128(Buffer, Index, FKey128, ref OutBuffer, OutIndex);
        }
        else
        {
            if (FKeySize == 24)
            {
                SBAES.__Global.Encrypt192(Buffer, Index, FKey192, ref OutBuffer, OutIndex);
            }
            else
            {
                if (FKeySize == 32)
                {
                    SBAES.__Global.Encrypt256(Buffer, Index, FKey256, ref OutBuffer, OutIndex);
                }
            }
        }
    }

    /// <summary>
    /// The decrypt routines take a whole array starting at offset 0 and hand back a new output
    /// array, so the 16 input bytes are first copied into a scratch array and the result is copied
    /// out afterwards. Because the input is copied before anything is written, input and output
    /// ranges may overlap.
    /// </summary>
    protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
    {
        byte[] tmpBuf;
        byte[] tmpBuf2;
        tmpBuf = new byte[16];
        tmpBuf2 = new byte[16];
        SBUtils.__Global.Move(Buffer, Index, tmpBuf, 0, 16);
        if (FKeySize == 16)
        {
            SBAES.__Global.Decrypt128(tmpBuf, FKey128, out tmpBuf2);
        }
        else
        {
            if (FKeySize == 24)
            {
                SBAES.__Global.Decrypt192(tmpBuf, FKey192, out tmpBuf2);
            }
            else
            {
                if (FKeySize == 32)
                {
                    SBAES.__Global.Decrypt256(tmpBuf, FKey256, out tmpBuf2);
                }
            }
        }

        SBUtils.__Global.Move(tmpBuf2, 0, OutBuffer, OutIndex, 16);
    }

    /// <summary>
    /// Builds only the schedule for the current FKeySize from FKeyMaterial.Value; the other two
    /// arrays keep whatever they held before.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
        if (FKeySize == 16)
        {
            SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, out FKey128);
        }
        else
        {
            if (FKeySize == 24)
            {
                SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, out FKey192);
            }
            else
            {
                if (FKeySize == 32)
                {
                    SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, out FKey256);
                }
            }
        }
    }

    /// <summary>
    /// Each decryption schedule is derived from the encryption schedule: the first call builds it,
    /// and the second rewrites that same array in place through ref. After this the array is in
    /// decryption form, so EncryptBlock needs ExpandKeyForEncryption to run again first.
    /// </summary>
    protected override void ExpandKeyForDecryption()
    {
        if (FKeySize == 16)
        {
            SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, out FKey128);
            SBAES.__Global.ExpandKeyForDecryption128(ref FKey128);
        }
        else
        {
            if (FKeySize == 24)
            {
                SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, out FKey192);
                SBAES.__Global.ExpandKeyForDecryption192(ref FKey192);
            }
            else
            {
                if (FKeySize == 32)
                {
                    SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, out FKey256);
                    SBAES.__Global.ExpandKeyForDecryption256(ref FKey256);
                }
            }
        }
    }

    /// <summary>
    /// Maps the integer ID to a key size: 28677 gives 16 bytes, 28678 gives 24 and 28679 gives 32.
    /// Any other ID throws, and Mode goes to the base class without a check here.
    /// </summary>
    public TElBuiltInAESSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        if (AlgID == 28677)
        {
            FKeySize = 16;
        }
        else
        {
            if (AlgID == 28678)
            {
                FKeySize = 24;
            }
            else
            {
                if (AlgID == 28679)
                {
                    FKeySize = 32;
                }
                else
                {
                    throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
                }
            }
        }

        // Every AES variant uses a 16-byte block, whatever the key size.
        FBlockSize = 16;
    }

    /// <summary>
    /// Matches AlgOID by byte content against the three AES CBC OIDs. For a match, Mode must be
    /// cmDefault or cmCBC or the constructor throws; the OID is then kept in FOID and the key size
    /// set to 16, 24 or 32. An unknown OID throws with its string form from OIDToStr.
    /// </summary>
    public TElBuiltInAESSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC))
        {
            if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC)
                throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
            FOID = AlgOID;
            FKeySize = 16;
        }
        else
        {
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC))
            {
                if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC)
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FKeySize = 24;
            }
            else
            {
                if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC))
                {
                    if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC)
                        throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                    FOID = AlgOID;
                    FKeySize = 32;
                }
                else
                {
                    throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
                }
            }
        }

        FBlockSize = 16;
    }

    /// <summary>
    /// With no ID given, the constructor chains to ID 28677, the 16-byte key variant.
    /// </summary>
    public TElBuiltInAESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28677, Mode) { }
    /// <summary>
    /// Returns the shared descriptor instance, not a new one per object.
    /// </summary>
    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() { return MetaClass.instance; }
    public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
    {
        protected internal MetaClass()
        {
        }

        public static MetaClass Instance { get { return MetaClass.instance; } }
        /// <summary>
        /// The single instance shared by GetMetaClass, Instance and the static wrappers below.
        /// </summary>
        internal static readonly MetaClass instance = new MetaClass();
        public override System.Type ActualType { get { return typeof(TElBuiltInAESSymmetricCrypto); } }
        public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInAESSymmetricCrypto(Mode); }
        public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInAESSymmetricCrypto(AlgOID, Mode); }
        public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInAESSymmetricCrypto(AlgID, Mode); }
        /// <summary>
        /// Reports lengths without constructing or throwing. The three AES CBC OIDs give key
        /// lengths 16, 24 or 32 with block length 16; any other OID sets both to 0.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES128_CBC))
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            else
            {
                if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES192_CBC))
                {
                    KeyLen = 24;
                    BlockLen = 16;
                }
                else
                {
                    if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES256_CBC))
                    {
                        KeyLen = 32;
                        BlockLen = 16;
                    }
                    else
                    {
                        KeyLen = 0;
                        BlockLen = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same ID mapping as the constructor, so 28678 yields KeyLen 24 and BlockLen 16.
        /// An unknown ID sets both to 0 where the constructor would throw.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            if (AlgID == 28677)
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            else if (AlgID == 28678)
            {
                KeyLen = 24;
                BlockLen = 16;
            }
            else if (AlgID == 28679)
            {
                KeyLen = 32;
                BlockLen = 16;
            }
            else
            {
                KeyLen = 0;
                BlockLen = 0;
            }
        }

        /// <summary>
        /// True for exactly the three OIDs the OID constructor accepts, so a true answer means that
        /// constructor passes its OID check when Mode is cmDefault or cmCBC.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            bool result;
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC) || SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC) || SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Accepts the same three IDs as the integer constructor and nothing else.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            bool result;
            if (AlgID == 28677 || AlgID == 28678 || AlgID == 28679)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
    }
    /// <summary>
    /// Static forms route through the singleton, so the type-level answers and the instance answers
    /// come from one place.
    /// </summary>
    protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen); }
    protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen); }
    protected static bool IsAlgorithmSupported(byte[] AlgOID) { return MetaClass.instance.IsAlgorithmSupported(AlgOID); }
    protected static bool IsAlgorithmSupported(int AlgID) { return MetaClass.instance.IsAlgorithmSupported(AlgID); }
}

/// <summary>
/// Pass-through transform: output bytes equal input bytes, no key is used, blocks are 1 byte and
/// the descriptor reports a stream cipher.
/// </summary>
public class TElBuiltInIdentitySymmetricCrypto : TElBuiltInSymmetricCrypto
{
    /// <summary>
    /// Stores the material as given, with no length checks and without calling the base
    /// SetKeyMaterial; no key bytes are ever read.
    /// </summary>
    protected override void SetKeyMaterial(TElCustomCryptoKey Material)
    {
        FKeyMaterial = Material;
    }

    /// <summary>
    /// Overrides the sized overload and copies exactly Size bytes. With a 1-byte block, any length
    /// is a whole number of blocks.
    /// </summary>
    protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        SBUtils.__Global.Move(Buffer, Index, OutBuffer, OutIndex, Size);
    }

    /// <summary>
    /// Decryption is the same copy as encryption, so any data round-trips unchanged.
    /// </summary>
    protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
        SBUtils.__Global.Move(Buffer, Index, OutBuffer, OutIndex, Size);
    }

    /// <summary>
    /// Nothing to expand, because neither block routine reads a schedule.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
    }

    protected override void ExpandKeyForDecryption()
    {
    }

    /// <summary>
    /// All three constructors set key size 0 and block size 1 and ignore the ID or OID they
    /// receive. Only the MetaClass support checks limit the algorithm, to ID 28682 or
    /// SB_OID_IDENTITY.
    /// </summary>
    public TElBuiltInIdentitySymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        FKeySize = 0;
        FBlockSize = 1;
    }

    public TElBuiltInIdentitySymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        FKeySize = 0;
        FBlockSize = 1;
    }

    public TElBuiltInIdentitySymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        FKeySize = 0;
        FBlockSize = 1;
    }

    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() { return MetaClass.instance; }
    public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
    {
        protected internal MetaClass()
        {
        }

        public static MetaClass Instance { get { return MetaClass.instance; } }
        internal static readonly MetaClass instance = new MetaClass();
        public override System.Type ActualType { get { return typeof(TElBuiltInIdentitySymmetricCrypto); } }
        public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInIdentitySymmetricCrypto(Mode); }
        public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInIdentitySymmetricCrypto(AlgOID, Mode); }
        public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInIdentitySymmetricCrypto(AlgID, Mode); }
        /// <summary>
        /// Both overloads give 0 and 0 for any input, including algorithms this class does not
        /// support.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 0;
            BlockLen = 0;
        }

        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 0;
            BlockLen = 0;
        }

        /// <summary>
        /// Supported only for the identity OID, compared by byte content.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_IDENTITY);
        }

        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            return AlgID == 28682;
        }

        /// <summary>
        /// Reports a stream cipher, in line with the 1-byte block size set by the constructors.
        /// </summary>
        protected internal override bool GetIsStreamCipher()
        {
            return true;
        }
    }
    protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen); }
    protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen); }
    protected static bool IsAlgorithmSupported(byte[] AlgOID) { return MetaClass.instance.IsAlgorithmSupported(AlgOID); }
    protected static bool IsAlgorithmSupported(int AlgID) { return MetaClass.instance.IsAlgorithmSupported(AlgID); }
    protected static bool GetIsStreamCipher() { return MetaClass.instance.GetIsStreamCipher(); }
}

/// <summary>
/// Blowfish back end in which one shared context, built from the key, drives both directions.
/// </summary>
internal class TElBuiltInBlowfishSymmetricCrypto : TElBuiltInSymmetricCrypto
{
    /// <summary>
    /// Cipher state derived from the key by Initialize; both block routines read it by ref.
    /// </summary>
    protected TSBBlowfishContext FContext;
    /// <summary>
    /// A null IV counts as length 0 and passes; otherwise the IV must be exactly 8 bytes, one
    /// block. The key must be 4 to 56 bytes inclusive, so 3 or 57 bytes throw while 16 passes, and
    /// a null key counts as 0 and fails.
    /// </summary>
    protected override void SetKeyMaterial(TElCustomCryptoKey Material)
    {
        int Size;
        if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 8)
        {
            throw new EElSymmetricCryptoError("Invalid key material");
        }

        Size = (Material.Value == null ? 0 : Material.Value.Length);
        if (((Material.Value == null ? 0 : Material.Value.Length) < 4) || ((Material.Value == null ? 0 : Material.Value.Length) > 56))
        {
            throw new EElSymmetricCryptoError("Invalid key material");
        }

        base.SetKeyMaterial(Material);
    }

    /// <summary>
    /// Packs the 8 input bytes into two big-endian 32-bit halves, so bytes 01 02 03 04 give x1 =
    /// 0x01020304, and encrypts the pair in place. Index + 8 must fit in Buffer, and OutIndex + 8
    /// in OutBuffer, or indexing throws.
    /// </summary>
    protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
    {
        uint x1, x2;
        x1 = (uint)Buffer[0 + Index] << 24 | (uint)Buffer[1 + Index] << 16 | (uint)Buffer[2 + Index] << 8 | Buffer[3 + Index];
        x2 = (uint)Buffer[4 + Index] << 24 | (uint)Buffer[5 + Index] << 16 | (uint)Buffer[6 + Index] << 8 | Buffer[7 + Index];
        SBBlowfish.__Global.EncryptBlock(ref FContext, ref x1, ref x2);
        // Both halves are read before any byte is written, so this works even when OutBuffer is
        // Buffer at the same offset. The output is unpacked in the same big-endian order used for
        // the input.
        OutBuffer[0 + OutIndex] = (byte)(x1 >> 24);
        OutBuffer[1 + OutIndex] = (byte)((x1 >> 16) & 0xFF);
        OutBuffer[2 + OutIndex] = (byte)((x1 >> 8) & 0xFF);
        OutBuffer[3 + OutIndex] = (byte)(x1 & 0xFF);

        OutBuffer[4 + OutIndex] = (byte)(x2 >> 24);
        OutBuffer[5 + OutIndex] = (byte)((x2 >> 16) & 0xFF);
        OutBuffer[6 + OutIndex] = (byte)((x2 >> 8) & 0xFF);
        OutBuffer[7 + OutIndex] = (byte)(x2 & 0xFF);
    }

    /// <summary>
    /// Uses the same big-endian packing as EncryptBlock; only the cipher call differs. A change to
    /// byte order on one side would break round-tripping.
    /// </summary>
    protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
    {
        uint x1, x2;
        x1 = (uint)Buffer[0 + Index] << 24 | (uint)Buffer[1 + Index] << 16 | (uint)Buffer[2 + Index] << 8 | Buffer[3 + Index];
        x2 = (uint)Buffer[4 + Index] << 24 | (uint)Buffer[5 + Index] << 16 | (uint)Buffer[6 + Index] << 8 | Buffer[7 + Index];
        SBBlowfish.__Global.DecryptBlock(ref FContext, ref x1, ref x2);
        OutBuffer[0 + OutIndex] = (byte)(x1 >> 24);
        OutBuffer[1 + OutIndex] = (byte)((x1 >> 16) & 0xFF);
        OutBuffer[2 + OutIndex] = (byte)((x1 >> 8) & 0xFF);
        OutBuffer[3 + OutIndex] = (byte)(x1 & 0xFF);

        OutBuffer[4 + OutIndex] = (byte)(x2 >> 24);
        OutBuffer[5 + OutIndex] = (byte)((x2 >> 16) & 0xFF);
        OutBuffer[6 + OutIndex] = (byte)((x2 >> 8) & 0xFF);
        OutBuffer[7 + OutIndex] = (byte)(x2 & 0xFF);
    }

    /// <summary>
    /// Encryption and decryption build the same context from the key; the direction is chosen only
    /// by which block routine runs.
    /// </summary>
    protected override void ExpandKeyForEncryption()
    {
        SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
    }

    protected override void ExpandKeyForDecryption()
    {
        SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
    }

    /// <summary>
    /// Accepts only ID 28688 and sets the 8-byte block; any other ID throws.
    /// </summary>
    public TElBuiltInBlowfishSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
    {
        if (AlgID == 28688)
        {
            FBlockSize = 8;
        }
        else
        {
            throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
        }
    }

    /// <summary>
    /// Unlike the AES class, this constructor passes AlgOID to the base class. It accepts only
    /// SB_OID_BLOWFISH_CBC, and only with cmDefault or cmCBC, then fixes a 16-byte key size and an
    /// 8-byte block. Any other OID throws with its string form.
    /// </summary>
    public TElBuiltInBlowfishSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
    {
        if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC))
        {
            if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC)
                throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
            FOID = AlgOID;
            FBlockSize = 8;
            FKeySize = 16;
        }
        else
        {
            throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
        }
    }

    /// <summary>
    /// With no ID given, the constructor chains to ID 28688.
    /// </summary>
    public TElBuiltInBlowfishSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28688, Mode) { }
    public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() { return MetaClass.instance; }
    public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
    {
        protected internal MetaClass()
        {
        }

        public static MetaClass Instance { get { return MetaClass.instance; } }
        /// <summary>
        /// The single descriptor returned by GetMetaClass and Instance and used by the static
        /// wrappers.
        /// </summary>
        internal static readonly MetaClass instance = new MetaClass();
        public override System.Type ActualType { get { return typeof(TElBuiltInBlowfishSymmetricCrypto); } }
        public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInBlowfishSymmetricCrypto(Mode); }
        public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInBlowfishSymmetricCrypto(AlgOID, Mode); }
        public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) { return new TElBuiltInBlowfishSymmetricCrypto(AlgID, Mode); }
        /// <summary>
        /// Returns a 16-byte key and an 8-byte block for every OID, without checking it;
        /// IsAlgorithmSupported is the filter.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 16;
            BlockLen = 8;
        }

        /// <summary>
        /// Same fixed answer for every ID, including unsupported ones.
        /// </summary>
        protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            KeyLen = 16;
            BlockLen = 8;
        }

        /// <summary>
        /// True only for the Blowfish CBC OID, which is also the only OID the OID constructor
        /// accepts.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC);
        }

        /// <summary>
        /// Accepts only 28688, the single ID the integer constructor allows.
        /// </summary>
        protected internal override bool IsAlgorithmSupported(int AlgID)
        {
            bool result;
            if (AlgID == 28688)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
    }
    /// <summary>
    /// Static forms forward to the singleton, so type-level and instance-level answers agree.
    /// </summary>
    protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen); }
    protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen) { MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen); }
    protected static bool IsAlgorithmSupported(byte[] AlgOID) { return MetaClass.instance.IsAlgorithmSupported(AlgOID); }
    protected static bool IsAlgorithmSupported(int AlgID) { return MetaClass.instance.IsAlgorithmSupported(AlgID); }
}

#pragma warning restore

}
