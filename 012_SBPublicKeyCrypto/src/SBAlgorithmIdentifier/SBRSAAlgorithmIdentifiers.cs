/*
 * Converts RSA-family algorithm identifiers between their ASN.1 form and typed settings for plain
 * or digest-paired RSA, RSA-PSS signatures and RSA-OAEP encryption. Each class plugs into
 * TElAlgorithmIdentifier by overriding OID matching, parameter loading, capability queries and
 * Assign, so callers can ask for signature, encryption or public key support without knowing the
 * concrete type. LoadParameters reads the parameters from the field at index 1 of the given tag
 * and checks them against ASN.1 tag numbers: 5 NULL, 2 INTEGER, 4 OCTET STRING, 6 OBJECT
 * IDENTIFIER, 48 SEQUENCE, and 160 to 163 for the context-specific constructed tags [0] to [3].
 * The PSS and OAEP SaveParameters write the same shape back, a bare NULL when every setting is at
 * its default and otherwise a SEQUENCE holding only the non-default entries. Assign copies
 * settings between instances, and the PSS and OAEP classes take their defaults when given a plain
 * RSA identifier.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{
#pragma warning disable
/// <summary>
/// Covers plain RSA encryption and the RSA signature OIDs that name a fixed digest. SetAlgorithmOID
/// derives the digest from the Algorithm code, and SetHashAlgorithm derives the Algorithm code from
/// the digest.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public
    class
    TElRSAAlgorithmIdentifier
: TElAlgorithmIdentifier
#pragma warning restore
{
    /// <summary>
    /// Digest paired with the RSA operation: one of the SB_ALGORITHM_DGST_* codes, or
    /// SB_ALGORITHM_UNKNOWN for plain RSA encryption or any Algorithm code the switches do not
    /// list.
    /// </summary>
    internal int FHashAlgorithm;
    /// <summary>
    /// Accepts either no parameters (Tag.Count of 1) or a single parameter at index 1 that is a
    /// primitive NULL or INTEGER; three or more fields, or any other type, raise
    /// EElAlgorithmIdentifierError. The parameters are only checked and never stored, so the digest
    /// comes from the OID alone.
    /// </summary>
    internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
        if ( Tag.Count == 1 )
        {
            return;
        }
        if ( (Tag.Count > 2) || (!Tag.GetField(1).CheckType(5, false) && !Tag.GetField(1).CheckType(2, false)) )
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
    }

    /// <summary>
    /// One class answers for plain RSA encryption and every listed digest-with-RSA OID, which is
    /// why the digest has to be derived afterwards in SetAlgorithmOID. The list also includes
    /// SB_OID_MD5 on its own.
    /// </summary>
    internal override bool CheckAlgorithmOID(byte[] OID)
    {
        return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EA_RSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION2)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160)
        || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5);
    }

    /// <summary>
    /// The base call runs first because the switch reads Algorithm as the base set it from the OID.
    /// Example: a SHA-256-with-RSA OID yields SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION, so
    /// FHashAlgorithm becomes SB_ALGORITHM_DGST_SHA256; plain RSA encryption leaves it unknown.
    /// </summary>
    internal override void SetAlgorithmOID(byte[] Value)
    {
        base.SetAlgorithmOID(Value);
        switch ( Algorithm  ) {
            case SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_MD2;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
                break;
            case SBConstants.__Global.SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
                break;
            // An unlisted Algorithm code sets the digest to unknown rather than keeping a value
            // left from an earlier OID.
            default:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
                break;
        }
    }

    /// <summary>
    /// Reverse of the SetAlgorithmOID mapping: the digest is stored first, then the matching
    /// digest-with-RSA code is chosen. Example: SB_ALGORITHM_DGST_SHA384 sets Algorithm to
    /// SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION.
    /// </summary>
    internal void SetHashAlgorithm(int Value)
    {
        FHashAlgorithm = Value;
        switch ( FHashAlgorithm  ) {
            case SBConstants.__Global.SB_ALGORITHM_DGST_MD2:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION;
                break;
            case SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160:
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160;
                break;
            // A digest with no RSA pairing here, including SB_ALGORITHM_UNKNOWN itself, is
            // overwritten with unknown and turns the identifier back into plain RSA encryption.
            // This keeps FHashAlgorithm from holding a code that Algorithm cannot express.
            default:
                FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
                Algorithm = SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION;
                break;
        }
    }

    /// <summary>
    /// Every identifier of this class reports as both a signature and an encryption algorithm,
    /// whatever digest it carries.
    /// </summary>
    internal override bool GetIsSignatureAlgorithm()
    {
        return true;
    }

    /// <summary>
    /// Only the digest-free RSA encryption code counts as a public key algorithm; any
    /// digest-with-RSA code returns false.
    /// </summary>
    internal override bool GetIsPublicKeyAlgorithm()
    {
        return Algorithm == SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION;
    }

    internal override bool GetIsEncryptionAlgorithm()
    {
        return true;
    }

    /// <summary>
    /// For plain RSA encryption this is SB_ALGORITHM_UNKNOWN.
    /// </summary>
    internal override int GetSignatureHashAlgorithm()
    {
        return HashAlgorithm;
    }

    /// <summary>
    /// Starts with the plain RSA encryption OID, written through the AlgorithmOID property, whereas
    /// the PSS and OAEP constructors write FAlgorithm and FAlgorithmOID directly.
    /// </summary>
    public TElRSAAlgorithmIdentifier()
        : base()
    {
        AlgorithmOID = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
    }

    /// <summary>
    /// Base settings are copied first, and only then is the source type checked, so a PSS or OAEP
    /// source raises EElAlgorithmIdentifierError after base.Assign has already run. FHashAlgorithm
    /// is copied as a field and bypasses SetHashAlgorithm, so Algorithm stays as base.Assign left
    /// it.
    /// </summary>
    public override void Assign(TElAlgorithmIdentifier Source)
    {
        base.Assign(Source);
        if (!(Source is TElRSAAlgorithmIdentifier))
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
        FHashAlgorithm = (Source as TElRSAAlgorithmIdentifier).FHashAlgorithm;
    }

    /// <summary>
    /// Writing goes through SetHashAlgorithm, so setting HashAlgorithm also changes Algorithm and
    /// may reset an unpaired digest to unknown.
    /// </summary>
    public int HashAlgorithm
    {
        get
        {
            return FHashAlgorithm;
        }
        set
        {
            SetHashAlgorithm(value);
        }
    }
    
} // class TElRSAAlgorithmIdentifier

#pragma warning disable
/// <summary>
/// Holds RSA-PSS signature settings: the message digest, the salt length, the trailer field, a mask
/// generation function code and the digest used by that function. The defaults are SHA-1, 20, 1,
/// 513 and SHA-1. They are set in the constructor, at the start of LoadParameters, and on
/// assignment from a plain RSA identifier.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public
    class
    TElRSAPSSAlgorithmIdentifier
: TElAlgorithmIdentifier
#pragma warning restore
{
    internal int FHashAlgorithm;
    internal int FSaltSize;
    internal int FTrailerField;
    /// <summary>
    /// SaveParameters accepts only 513, and LoadParameters never sets any other value, because it
    /// leaves the default in place after checking the MGF1 OID.
    /// </summary>
    internal int FMGF;
    internal int FMGFHashAlgorithm;

    /// <summary>
    /// Every setting is reset to its default before parsing, so an entry missing from the encoding
    /// reads as its default rather than as a value from an earlier load. A NULL at index 1 means
    /// all defaults. Otherwise the parameters must be a SEQUENCE of at most four context-tagged
    /// entries, each wrapping exactly one element.
    /// </summary>
    internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
        FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FSaltSize = 20;
        FTrailerField = 1;
        FMGF = 513;
        FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        if (Tag.GetField(1).CheckType(5, false))
        {
            return;
        }
        if (!Tag.GetField(1).CheckType(48, true))
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        SBASN1Tree.TElASN1ConstrainedTag Parameters = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
        if (Parameters.Count > 4)
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        // Position is one past the highest tag number read so far, and each branch rejects a tag
        // whose slot lies behind it, so entries must come in the order [0], [1], [2], [3], with
        // any of them left out. Example: [0] then [2] passes and ends with Position 3; [2] then
        // [0] fails at [0] because Position is already 3.
        int Position = 0;
        int i = 0;
        // The loop also ends once [3] has set Position to 4, so nothing after a trailer entry is
        // read.
        while (!((Position >= 4) || (i >= Parameters.Count)))
        {
            if (!Parameters.GetField(i).IsConstrained)
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
            SBASN1Tree.TElASN1ConstrainedTag LastTag = Parameters.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag;
            i = i + 1;
            if (LastTag.Count != 1)
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
            // [0] message digest: a SEQUENCE of an OID and an optional NULL, mapped to a digest
            // code by GetHashAlgorithmByOID. A second [0] fails because Position is then 1.
            if (LastTag.TagId == 160)
            {
                if (Position > 0 || !LastTag.GetField(0).IsConstrained)
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                LastTag = LastTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if ((LastTag.Count > 2 || LastTag.Count < 1) || !LastTag.GetField(0).CheckType(6, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (LastTag.Count > 1 && !LastTag.GetField(1).CheckType(5, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                Position = 1;
            }
            else if (LastTag.TagId == 161)
            {
                // [1] mask generation: a SEQUENCE holding the MGF1 OID and a SEQUENCE that names
                // its digest in the same OID-plus-optional-NULL form. Any other mask function OID
                // is reported as unsupported rather than invalid, and FMGF keeps its default.
                if (Position > 1 || !LastTag.GetField(0).IsConstrained)
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                LastTag = LastTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if (LastTag.Count != 2 || !LastTag.GetField(0).CheckType(6, false) || !LastTag.GetField(1).CheckType(48, true))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (!SBUtils.__Global.CompareContent((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_MGF1))
                {
                    throw new EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                }
                LastTag = LastTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                if ((LastTag.Count > 2 || LastTag.Count < 1) || !LastTag.GetField(0).CheckType(6, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (LastTag.Count > 1 && !LastTag.GetField(1).CheckType(5, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                FMGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                Position = 2;
            }
            else if (LastTag.TagId == 162)
            {
                // [2] salt length, read as an INTEGER and stored through the SaltSize property
                // with no range check.
                if (Position > 2 || !LastTag.GetField(0).CheckType(2, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                SaltSize = SBASN1Tree.__Global.ASN1ReadInteger(LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                Position = 3;
            }
            else if (LastTag.TagId == 163)
            {
                // [3] trailer field: the INTEGER is stored, and any value other than 1 raises the
                // unsupported-parameters error.
                if (Position > 3 || !LastTag.GetField(0).CheckType(2, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                TrailerField = SBASN1Tree.__Global.ASN1ReadInteger(LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                if (TrailerField != 1)
                {
                    throw new EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                }
                Position = 4;
            }
            else
            {
                // A context tag of [4] or higher makes the parameters invalid.
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
        }
    }

    /// <summary>
    /// Appends the parameters as the next field of Tag, and reads the new field back at index 1, so
    /// Tag must already hold exactly one field. MGF must be 513 or EElAlgorithmIdentifierError is
    /// raised. When the digests are SHA-1, the salt is 20 and the trailer is 1, a bare NULL is
    /// written.
    /// </summary>
    internal override void SaveParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
        if (FMGF != 513)
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        if (FHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 && FSaltSize == 20 && FMGFHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 && FTrailerField == 1)
        {
            Tag.AddField(false);
            Tag.GetField(1).TagId = 5;
        }
        else
        {
            // Otherwise a SEQUENCE is placed at index 1 and Tag is repointed into it, so each
            // later entry goes inside the SEQUENCE. Example: digest SHA-256, salt 32, MGF digest
            // SHA-1 and trailer 1 give SEQUENCE { [0] SEQUENCE { SHA-256 OID, NULL }, [2] INTEGER
            // 32 }.
            Tag.AddField(true);
            Tag.GetField(1).TagId = 48;
            Tag = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            SBASN1Tree.TElASN1ConstrainedTag NewTag;
            SBASN1Tree.TElASN1SimpleTag SimpleTag;
            // Entries are added in ascending tag order, which is the order LoadParameters requires
            // when reading them back.
            if (FHashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 160;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 5;
            }
            // The MGF entry nests two SEQUENCEs: the outer one names MGF1, and the inner one names
            // its digest followed by NULL.
            if (FMGFHashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 161;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = (byte[])SBConstants.__Global.SB_OID_MGF1;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FMGFHashAlgorithm);
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 5;
            }
            // The salt length is written even when it is 20, because reaching this branch means
            // some other setting is not at its default.
            NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
            NewTag.TagId = 162;
            SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
            SimpleTag.TagId = 2;
            SBASN1Tree.__Global.ASN1WriteInteger(SimpleTag, SaltSize);
            // A [3] trailer entry is written only for a value other than 1.
            if (FTrailerField != 1)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 163;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 2;
                SBASN1Tree.__Global.ASN1WriteInteger(SimpleTag, TrailerField);
            }
        }
    }

    /// <summary>
    /// Only the RSA-PSS OID selects this class.
    /// </summary>
    internal override bool CheckAlgorithmOID(byte[] OID)
    {
        return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS);
    }

    /// <summary>
    /// PSS reports as a signature and public key algorithm, but never as an encryption algorithm.
    /// </summary>
    internal override bool GetIsSignatureAlgorithm()
    {
        return true;
    }

    internal override bool GetIsPublicKeyAlgorithm()
    {
        return true;
    }

    internal override bool GetIsEncryptionAlgorithm()
    {
        return false;
    }

    internal override int GetSignatureHashAlgorithm()
    {
        return HashAlgorithm;
    }

    /// <summary>
    /// Writes FAlgorithm and FAlgorithmOID directly, so the identifier starts as RSA-PSS with every
    /// default setting.
    /// </summary>
    public TElRSAPSSAlgorithmIdentifier()
        : base()
    {
        FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FSaltSize = 20;
        FTrailerField = 1;
        FMGF = 513;
        FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FAlgorithm = SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSAPSS;
        FAlgorithmOID = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
    }

    /// <summary>
    /// Base settings are copied first. A plain RSA source then resets this identifier to the PSS
    /// defaults, and a PSS source has all five settings copied. Any other type raises
    /// EElAlgorithmIdentifierError after base.Assign has already run.
    /// </summary>
    public override void Assign(TElAlgorithmIdentifier Source)
    {
        base.Assign(Source);
        if (Source is TElRSAAlgorithmIdentifier)
        {
            FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
            FSaltSize = 20;
            FTrailerField = 1;
            FMGF = 513;
            FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        }
        else if (Source is TElRSAPSSAlgorithmIdentifier)
        {
            FHashAlgorithm = (Source as TElRSAPSSAlgorithmIdentifier).FHashAlgorithm;
            FSaltSize = (Source as TElRSAPSSAlgorithmIdentifier).FSaltSize;
            FTrailerField = (Source as TElRSAPSSAlgorithmIdentifier).FTrailerField;
            FMGF = (Source as TElRSAPSSAlgorithmIdentifier).FMGF;
            FMGFHashAlgorithm = (Source as TElRSAPSSAlgorithmIdentifier).FMGFHashAlgorithm;
        }
        else
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
    }

    /// <summary>
    /// These setters store values unchecked; MGF is validated only in SaveParameters and the
    /// trailer only in LoadParameters.
    /// </summary>
    public int HashAlgorithm
    {
        get
        {
            return FHashAlgorithm;
        }
        set
        {
            FHashAlgorithm = value;
        }
    }

    public int SaltSize
    {
        get
        {
            return FSaltSize;
        }
        set
        {
            FSaltSize = value;
        }
    }

    public int TrailerField
    {
        get
        {
            return FTrailerField;
        }
        set
        {
            FTrailerField = value;
        }
    }

    public int MGF
    {
        get
        {
            return FMGF;
        }
        set
        {
            FMGF = value;
        }
    }

    public int MGFHashAlgorithm
    {
        get
        {
            return FMGFHashAlgorithm;
        }
        set
        {
            FMGFHashAlgorithm = value;
        }
    }
}

#pragma warning disable
/// <summary>
/// Holds RSA-OAEP encryption settings: the digest, a mask generation function code, the digest used
/// by that function, and a label kept as a string. The defaults are SHA-1, 513, SHA-1 and an empty
/// label. They are set in the constructor, at the start of LoadParameters, and on assignment from a
/// plain RSA identifier.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public
    class
    TElRSAOAEPAlgorithmIdentifier
: TElAlgorithmIdentifier
#pragma warning restore
{
    internal int FHashAlgorithm;
    internal int FMGF;
    internal int FMGFHashAlgorithm;
    /// <summary>
    /// Label taken from the [2] entry: StringOfBytes converts the OCTET STRING content on load and
    /// BytesOfString converts it back on save. When saving, null and empty both mean there is no
    /// label.
    /// </summary>
    internal string FStrLabel;

    /// <summary>
    /// Follows the same defaults-first, NULL-or-SEQUENCE scheme as the PSS parser, with up to three
    /// context-tagged entries: [0] digest, [1] MGF1 with its digest, [2] label source.
    /// </summary>
    internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
        FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FMGF = 513;
        FStrLabel = "";
        if (Tag.GetField(1).CheckType(5, false))
        {
            return;
        }
        if (!Tag.GetField(1).CheckType(48, true))
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        SBASN1Tree.TElASN1ConstrainedTag LastTag;
        SBASN1Tree.TElASN1ConstrainedTag Parameters = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
        if (Parameters.Count > 3)
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        int Position = 0;
        int i = 0;
        // Position tracks tag order as in the PSS parser, and the loop stops once the label entry
        // has set Position to 3.
        while (!((Position >= 3) || (i >= Parameters.Count)))
        {
            LastTag = Parameters.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag;
            i = i + 1;
            if (!LastTag.IsConstrained || (LastTag.Count != 1))
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
            if (LastTag.TagId == 160)
            {
                if (Position > 0 || !LastTag.GetField(0).IsConstrained)
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                LastTag = LastTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if ((LastTag.Count > 2 || LastTag.Count < 1) || !LastTag.GetField(0).CheckType(6, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (LastTag.Count > 1 && !LastTag.GetField(1).CheckType(5, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                Position = 1;
            }
            else if (LastTag.TagId == 161)
            {
                if (Position > 10 || !LastTag.GetField(0).IsConstrained)
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                LastTag = LastTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if (LastTag.Count != 2 || !LastTag.GetField(0).CheckType(6, false) || !LastTag.GetField(1).CheckType(48, true))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (!SBUtils.__Global.CompareContent((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_MGF1))
                {
                    throw new EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                }
                LastTag = LastTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                if ((LastTag.Count > 2 || LastTag.Count < 1) || !LastTag.GetField(0).CheckType(6, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (LastTag.Count > 1 && !LastTag.GetField(1).CheckType(5, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                FMGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                Position = 2;
            }
            else if (LastTag.TagId == 162)
            {
                // [2] label source: a SEQUENCE of exactly two fields, the specified-source OID and
                // an OCTET STRING holding the label. Any other source OID is reported as
                // unsupported.
                if (Position > 2 || !LastTag.GetField(0).CheckType(48, true))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                LastTag = LastTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if (LastTag.Count != 2 || !LastTag.GetField(0).CheckType(6, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                if (!SBUtils.__Global.CompareContent((LastTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED))
                {
                    throw new EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                }
                if (!LastTag.GetField(1).CheckType(4, false))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
                // An empty OCTET STRING yields an empty label, which SaveParameters treats the
                // same as the default.
                FStrLabel = SBUtils.__Global.StringOfBytes((LastTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
                Position = 3;
            }
            else
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
        }
    }

    /// <summary>
    /// Mirrors the PSS save. MGF must be 513 and Tag must already hold one field. A NULL is written
    /// when both digests are SHA-1 and the label is empty, and otherwise a SEQUENCE of only the
    /// non-default entries in ascending tag order. Example: SHA-1 digests with a non-empty label
    /// give SEQUENCE { [2] SEQUENCE { specified-source OID, OCTET STRING of the label bytes } }.
    /// </summary>
    internal override void SaveParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
    {
        if (FMGF != 513)
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        if (FHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 && (FStrLabel == null || FStrLabel.Length == 0) && FMGFHashAlgorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
        {
            Tag.AddField(false);
            Tag.GetField(1).TagId = 5;
        }
        else
        {
            Tag.AddField(true);
            Tag.GetField(1).TagId = 48;
            Tag = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            SBASN1Tree.TElASN1ConstrainedTag NewTag;
            SBASN1Tree.TElASN1SimpleTag SimpleTag;
            if (FHashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 160;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 5;
            }
            if (FMGFHashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 161;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = (byte[])SBConstants.__Global.SB_OID_MGF1;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FMGFHashAlgorithm);
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 5;
            }
            // Reads the label through the StrLabel property, which returns the same field checked
            // earlier to choose between the NULL and SEQUENCE forms.
            if (StrLabel != null && StrLabel.Length != 0)
            {
                NewTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 162;
                NewTag = NewTag.GetField(NewTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                NewTag.TagId = 48;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 6;
                SimpleTag.Content = (byte[])SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED;
                SimpleTag = NewTag.GetField(NewTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                SimpleTag.TagId = 4;
                SimpleTag.Content = SBUtils.__Global.BytesOfString(StrLabel);
            }
        }
    }

    /// <summary>
    /// Only the RSA-OAEP OID selects this class.
    /// </summary>
    internal override bool CheckAlgorithmOID(byte[] OID)
    {
        return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
    }

    /// <summary>
    /// OAEP reports as an encryption and public key algorithm, but not as a signature algorithm.
    /// </summary>
    internal override bool GetIsSignatureAlgorithm()
    {
        return false;
    }

    internal override bool GetIsPublicKeyAlgorithm()
    {
        return true;
    }

    internal override bool GetIsEncryptionAlgorithm()
    {
        return true;
    }

    /// <summary>
    /// Writes the fields directly, so the identifier starts as RSA-OAEP with SHA-1 digests, MGF 513
    /// and an empty label.
    /// </summary>
    public TElRSAOAEPAlgorithmIdentifier()
        : base()
    {
        FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FMGF = 513;
        FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FStrLabel = "";
        FAlgorithmOID = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
        FAlgorithm = SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSAOAEP;
    }

    /// <summary>
    /// Base settings are copied first. A plain RSA source then resets this identifier to the OAEP
    /// defaults, and an OAEP source has all four settings copied. Any other type raises
    /// EElAlgorithmIdentifierError after base.Assign has already run.
    /// </summary>
    public override void Assign(TElAlgorithmIdentifier Source)
    {
        base.Assign(Source);
        if (Source is TElRSAAlgorithmIdentifier)
        {
            FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
            FStrLabel = "";
            FMGF = 513;
            FMGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        }
        else if (Source is TElRSAOAEPAlgorithmIdentifier)
        {
            FHashAlgorithm = (Source as TElRSAOAEPAlgorithmIdentifier).FHashAlgorithm;
            FStrLabel = (Source as TElRSAOAEPAlgorithmIdentifier).FStrLabel;
            FMGF = (Source as TElRSAOAEPAlgorithmIdentifier).FMGF;
            FMGFHashAlgorithm = (Source as TElRSAOAEPAlgorithmIdentifier).FMGFHashAlgorithm;
        }
        else
        {
            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
    }

    public int HashAlgorithm
    {
        get
        {
            return FHashAlgorithm;
        }
        set
        {
            FHashAlgorithm = value;
        }
    }

    public int MGF
    {
        get
        {
            return FMGF;
        }
        set
        {
            FMGF = value;
        }
    }

    public int MGFHashAlgorithm
    {
        get
        {
            return FMGFHashAlgorithm;
        }
        set
        {
            FMGFHashAlgorithm = value;
        }
    }

    /// <summary>
    /// The label is stored as given; it is converted to bytes only when SaveParameters writes the
    /// [2] entry.
    /// </summary>
    public string StrLabel
    {
        get
        {
            return FStrLabel;
        }
        set
        {
            FStrLabel = value;
        }
    }

} // class TElRSAOAEPAlgorithmIdentifier

} // namespace SBAlgorithmIdentifier
