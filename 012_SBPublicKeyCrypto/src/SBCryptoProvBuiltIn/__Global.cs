/*
 * Creates one shared built-in crypto provider on first request and registers it as a global
 * object. It also holds the algorithm scheme name constants and converts the built-in symmetric
 * mode and padding enums to integer codes and back. Each conversion maps any value it does not
 * list to a fallback.
 */
using System.Runtime.InteropServices;

using SBConstants;
using SBMath;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvIntf;
using SBCryptoProvBuiltInPK;
using SBCryptoProvBuiltInSym;
using SBCryptoProvBuiltInHash;
using SBCryptoProvBuiltInFastSym;

using SBX509;
using SBRSAKeyMaterial;
using SBMSKeyStorage;
using SBBLKeyStorage;
using SBCustomCertStorage;
using SBBinaryTreeListMemoryStorage;
using SBRandomGenerator;
using SBPEM;

namespace SBCryptoProvBuiltIn
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public sealed class __Global
  {
    /// <summary>
    /// Cached provider. It stays null until the first call to BuiltInCryptoProvider creates it.
    /// </summary>
    static internal TElCustomCryptoProvider BuiltInCryptoProv = null;

    private __Global() { }

    /// <summary>
    /// The first call builds the provider and registers it. Later calls return that same instance
    /// without registering it again.
    /// </summary>
    public static TElCustomCryptoProvider BuiltInCryptoProvider()
    {
      if (BuiltInCryptoProv == null)
      {
        BuiltInCryptoProv = new TElBuiltInCryptoProvider();
        SBUtils.__Global.RegisterGlobalObject(BuiltInCryptoProv);
      }
      return BuiltInCryptoProv;
    }

    internal static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1
        = (TBufferTypeConst)"pkcs#1";
    internal static readonly TBufferTypeConst SB_ALGSCHEME_OAEP
        = (TBufferTypeConst)"oaep";
    internal static readonly TBufferTypeConst SB_ALGSCHEME_PSS
        = (TBufferTypeConst)"pss";

    // Helper functions

    // Symmetric routines

    internal static int ConvertSymmetricCipherMode(TSBBuiltInSymmetricCryptoMode Mode)
    {
      // Each listed mode gets a fixed code, for example cmCCM gives 6. Any mode not listed,
      // cmDefault included, gives 0.
      switch (Mode)
      {
        case TSBBuiltInSymmetricCryptoMode.cmECB:
          return 1;
        case TSBBuiltInSymmetricCryptoMode.cmCBC:
          return 2;
        case TSBBuiltInSymmetricCryptoMode.cmCFB8:
          return 3;
        case TSBBuiltInSymmetricCryptoMode.cmCTR:
          return 4;
        case TSBBuiltInSymmetricCryptoMode.cmCCM:
          return 6;
        case TSBBuiltInSymmetricCryptoMode.cmGCM:
          return 7;
        default:
          return 0;
      }
    }

    internal static TSBBuiltInSymmetricCryptoMode ConvertSymmetricCipherMode(int Mode)
    {
      // This is the inverse of the overload above. Any code not listed, such as 0 or 5, comes back
      // as cmDefault.
      switch (Mode)
      {
        case 1:
          return TSBBuiltInSymmetricCryptoMode.cmECB;
        case 2:
          return TSBBuiltInSymmetricCryptoMode.cmCBC;
        case 3:
          return TSBBuiltInSymmetricCryptoMode.cmCFB8;
        case 4:
          return TSBBuiltInSymmetricCryptoMode.cmCTR;
        case 6:
          return TSBBuiltInSymmetricCryptoMode.cmCCM;
        case 7:
          return TSBBuiltInSymmetricCryptoMode.cmGCM;
        default:
          return TSBBuiltInSymmetricCryptoMode.cmDefault;
      }
    }

    internal static int ConvertSymmetricCipherPadding(TSBBuiltInSymmetricCipherPadding Padding)
    {
      // Only cpPKCS5 maps to 1. Every other padding value maps to 0.
      if (Padding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
        return 1;
      else
        return 0;
    }

    internal static TSBBuiltInSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
    {
      // Code 1 gives cpPKCS5 and anything else gives cpNone. A round trip therefore keeps PKCS5
      // and turns every other padding into cpNone.
      if (Padding == 1)
        return TSBBuiltInSymmetricCipherPadding.cpPKCS5;
      else
        return TSBBuiltInSymmetricCipherPadding.cpNone;
    }
  }

}
