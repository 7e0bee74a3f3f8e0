/*
 * Wraps an ElGamal key held by a crypto provider, reading and writing P, G, Y and X as named
 * properties of FKey. The constructors create an empty provider key. LoadPublic, LoadSecret and
 * LoadFromXML fill it, and SaveToXML and Equals read it back. Assign and Clone replace the key
 * with a provider-made copy of another instance's key. The nested MetaClass creates instances from
 * a type object.
 */
namespace SBPublicKeyCrypto
{
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

using SBCustomCrypto;
using SBCrypto;
using SBCryptoProv;
using SBConstants;
using SBUtils;

/*
Overview
Inherits from: TElPublicKeyMaterial
Properties: P, G, Y, X
*/

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public partial class TElElGamalKeyMaterial : TElPublicKeyMaterial
{
    /// <summary>
    /// Algorithm identifier passed to CreateKey in both constructors.
    /// </summary>
    private const Int32 ElGamalAlgorithmId = 29699;

    /// <summary>
    /// Treats null as length zero, so the XML and comparison code can test for absent parameters
    /// without separate null checks.
    /// </summary>
    private static Int32 BufLen(Byte[] Buffer) {
        return (Buffer != null) ? Buffer.Length : 0;
    }

    /// <summary>
    /// Declared with new, so it hides rather than overrides the base Reset, and a call through a
    /// base-typed reference does not reach it.
    /// </summary>
    protected internal new void Reset() {
        FStoreFormat = TSBKeyStoreFormat.ksfRaw;
    }
    /// <summary>
    /// Validity and bit size come straight from the provider key.
    /// </summary>
    protected override Boolean GetValid() {
        return FKey.IsValid;
    }
    
    protected override Int32 GetBits() { 
        return FKey.Bits; 
    }
    /// <summary>
    /// Each getter reads one named property from the provider key on every call.
    /// </summary>
    protected internal Byte[] GetP() { 
        return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, null);
    }
    protected internal Byte[] GetG() { 
        return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, null); 
    }
    protected internal Byte[] GetY() { 
        return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, null); 
    }
    protected internal Byte[] GetX() { 
        return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, null); 
    }
    
    /// <summary>
    /// Generation of the requested bit size is delegated entirely to the provider key.
    /// </summary>
    protected internal override void InternalGenerate(Int32 Bits) { 
        TSBProgressFunc progressFunc;
        if (FWorkingThread != null)
            progressFunc = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
        else
            progressFunc = null;
        
        FKey.Generate(Bits, null, null, null);
    }
    protected override void Dispose(Boolean Disposing) { 
        base.Dispose(Disposing);
    }
    
    /// <summary>
    /// Both constructors reset the store format to raw and then create an empty ElGamal key through
    /// FProvider.
    /// </summary>
    public TElElGamalKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov) {
        Reset();
        FKey = FProvider.CreateKey(ElGamalAlgorithmId, 0, null);
    }

	public TElElGamalKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov) {
        Reset();
        FKey = FProvider.CreateKey(ElGamalAlgorithmId, 0, null);
    }

	/// <summary>
	/// Any other key material type throws. The current key is released through the current provider
	/// before being replaced. The copy is made by the source key's own provider, and then the
	/// source's provider and manager are adopted.
	/// </summary>
	public override void Assign(TElKeyMaterial Source) {
        if (!(Source is TElElGamalKeyMaterial))
            throw new EElPublicKeyCryptoError("Invalid key material type");

        FProvider.ReleaseKey(ref FKey);

        FKey = (Source as TElElGamalKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElElGamalKeyMaterial).FKey);

        FProvider = (Source as TElElGamalKeyMaterial).FProvider;
        FProviderManager = (Source as TElElGamalKeyMaterial).FProviderManager;
    }
    
    /// <summary>
    /// The new instance first gets its own empty key, which Assign then releases and replaces with
    /// a copy of this key.
    /// </summary>
    public override TElKeyMaterial Clone() {
        TElKeyMaterial material = new TElElGamalKeyMaterial(FProvider);
        material.Assign(this);
        return material;
    }
    
    /// <summary>
    /// Each parameter is stored from its index and size slice. X is set to the empty buffer, so no
    /// secret value from an earlier load stays in that property.
    /// </summary>
    public void LoadPublic(Byte[] P, Int32 PIndex, Int32 PSize, Byte[] G, Int32 GIndex, Int32 GSize, Byte[] Y, Int32 YIndex, Int32 YSize) { 
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyBuffer);
    }
        
    /// <summary>
    /// Same as LoadPublic, but X is also stored from its slice, giving a key with a secret part.
    /// </summary>
    public void LoadSecret(Byte[] P, Int32 PIndex, Int32 PSize,
                        Byte[] G, Int32 GIndex, Int32 GSize,
                        Byte[] Y, Int32 YIndex, Int32 YSize,
                        Byte[] X, Int32 XIndex, Int32 XSize)  { 
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.CloneBuffer(X, XIndex, XSize));
    }

    public override void LoadFromXML(String Str) {
        Clear();
        // The parse result must have exactly six entries, or the string is rejected.
        Byte[][] parsedParams = __Global.ParseXmlString(Str, "ElGamalKeyValue", __Global.xmlElGamalParamNames);
        if (((parsedParams != null) ? parsedParams.Length : 0) != 6) 
            throw new EElPublicKeyCryptoError("Invalid XML string");

        // An empty entry 1 takes entry 4's value, and an empty entry 2 takes entry 5's value,
        // before the required-entry check below.
        if (BufLen(parsedParams[1]) == 0)
            parsedParams[1] = parsedParams[4];
        if (BufLen(parsedParams[2]) == 0)
            parsedParams[2] = parsedParams[5];
        if ((BufLen(parsedParams[0]) == 0) || (BufLen(parsedParams[1]) == 0) || (BufLen(parsedParams[2]) == 0))
            throw new EElPublicKeyCryptoError("Invalid XML string");

        // A non-empty entry 3 selects LoadSecret. For example, a string with entries 0 to 2 set
        // and entry 3 empty loads a public-only key.
        if (BufLen(parsedParams[3]) > 0)
            LoadSecret(parsedParams[0], 0, BufLen(parsedParams[0]),  
                parsedParams[1], 0, BufLen(parsedParams[1]), 
                parsedParams[2], 0, BufLen(parsedParams[2]), 
                parsedParams[3], 0, BufLen(parsedParams[3]));
        else LoadPublic(parsedParams[0], 0, BufLen(parsedParams[0]),  
            parsedParams[1], 0, BufLen(parsedParams[1]), 
            parsedParams[2], 0, BufLen(parsedParams[2]));
    }
    
    /// <summary>
    /// The private form needs both IncludePrivateKey and SecretKey. If IncludePrivateKey is true
    /// but the key is public only, the public form is written. If PublicKey is false, the result is
    /// an empty string.
    /// </summary>
    public override String SaveToXML(Boolean IncludePrivateKey=false) {
        String result = "";
        if ((IncludePrivateKey && SecretKey)) {
            result = String.Format("<ElGamalKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y><X>{3}</X></ElGamalKeyValue>", 
                new Object[]{ __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y), __Global.ConvertToBase64String(X) });
        }
        else if (PublicKey) {
            result = String.Format("<ElGamalKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y></ElGamalKeyValue>",
                new Object[]{ __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y) });
        }

        return result;
    }

    /// <summary>
    /// Returns false for another material type or a different public flag. When both keys are
    /// secret and PublicOnly is false, the provider's key comparison decides.
    /// </summary>
    public override Boolean Equals(TElKeyMaterial Source, bool PublicOnly) {
        Byte[] A = null, B = null;
        Boolean result = false;
        SBUtils.__Global.SetLength(ref A, 0);
        SBUtils.__Global.SetLength(ref B, 0);
        if (!(Source is TElElGamalKeyMaterial))
            return result;

        if (Key.IsPublic != Source.Key.IsPublic)
            return result;

        if (Key.IsSecret && Source.Key.IsSecret && !PublicOnly) {
            result = Key.Equals(Source.Key, false, null);
            return result;
        }

        A = (Source as TElElGamalKeyMaterial).GetG();
        B = GetG();
        // Comparing lengths first keeps CompareMem within both buffers, for example 128 against
        // 128 bytes. Each later step requires the earlier ones to have matched, so a G mismatch
        // makes the result false whatever P and Y hold.
        result = 
            BufLen(A) == BufLen(B)
            && SBUtils.__Global.CompareMem(B, 0, A, 0, BufLen(B));
        A = (Source as TElElGamalKeyMaterial).GetP();
        B = GetP();
        result =
            result
            && BufLen(A) == BufLen(B)
            && SBUtils.__Global.CompareMem(B, 0, A, 0, BufLen(B));
        A = (Source as TElElGamalKeyMaterial).GetY();
        B = GetY();
        result =
            result
            && BufLen(A) == BufLen(B)
            && SBUtils.__Global.CompareMem(B, 0, A, 0, BufLen(B));

        return result;
    }

    /// <summary>
    /// Both clear methods act on the provider key directly.
    /// </summary>
    public override void ClearSecret() {
        FKey.ClearSecret();
    }

    public override void ClearPublic() {
        FKey.ClearPublic();
    }

    /// <summary>
    /// Returns the shared MetaClass singleton rather than a new object.
    /// </summary>
    public override SBPublicKeyCrypto.TElPublicKeyMaterial.MetaClass GetMetaClass()
    {
        return TElElGamalKeyMaterial.MetaClass.instance;
    }

    public Byte[] P { get { return GetP(); } }

    public Byte[] G { get { return GetG(); } }
    public Byte[] Y { get { return GetY(); } }
    public Byte[] X { get { return GetX(); } }
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class MetaClass : TElPublicKeyMaterial.MetaClass
    {
        internal static readonly MetaClass instance = new MetaClass();
        protected internal MetaClass() { }

        public static MetaClass Instance { get { return instance; } }
        public override Type ActualType {
            get { return typeof(TElElGamalKeyMaterial); }
        }
        public override System.Object @new() {
            return new TElElGamalKeyMaterial();
        }
        public override System.Object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) {
            return new TElElGamalKeyMaterial(Manager, Prov);
        }
        public override System.Object @new (TElCustomCryptoProvider Prov) {
            return new TElElGamalKeyMaterial(Prov);
        }
    }
    
}


}
