/*
 * Maps symmetric cipher modes and paddings to and from integer property values, and declares the
 * error message texts used by the symmetric crypto classes. Modes use ECB 1, CBC 2, CFB8 3, CTR 4,
 * CCM 6 and GCM 7. Any other mode becomes 0, and any other integer, 5 included, comes back as
 * cmDefault. Padding uses 1 for cpPKCS5 and 0 for everything else, so any padding other than
 * cpPKCS5 reads back as cpNone. For example, cmGCM goes to 7 and back to cmGCM, while 0 or 5 come
 * back as cmDefault. Unit derives from __Global so the same static members are also reachable
 * under that name.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBSymmetricCrypto;
using SBConstants;

namespace SBSymmetricCrypto
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class __Global
    {
        // Converts cipher type into symmetric crypto mode
        static internal int ConvertSymmetricCryptoMode(TSBSymmetricCryptoMode Value)
        {
            int result;

            switch (Value)
            {
                case TSBSymmetricCryptoMode.cmECB:
                    result = 1;
                    break;
                case TSBSymmetricCryptoMode.cmCBC:
                    result = 2;
                    break;
                case TSBSymmetricCryptoMode.cmCFB8:
                    result = 3;
                    break;
                case TSBSymmetricCryptoMode.cmCCM:
                    result = 6;
                    break;
                case TSBSymmetricCryptoMode.cmGCM:
                    result = 7;
                    break;
                case TSBSymmetricCryptoMode.cmCTR:
                    result = 4;
                    break;
                default:
                    result = 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reverse of the mapping above. Modes missing from that mapping come back as cmDefault,
        /// not as themselves.
        /// </summary>
        static internal TSBSymmetricCryptoMode ConvertSymmetricCryptoMode(int Value)
        {
            TSBSymmetricCryptoMode result;

            switch (Value)
            {
                case 1:
                    result = TSBSymmetricCryptoMode.cmECB;
                    break;
                case 2:
                    result = TSBSymmetricCryptoMode.cmCBC;
                    break;
                case 3:
                    result = TSBSymmetricCryptoMode.cmCFB8;
                    break;
                case 6:
                    result = TSBSymmetricCryptoMode.cmCCM;
                    break;
                case 7:
                    result = TSBSymmetricCryptoMode.cmGCM;
                    break;
                case 4:
                    result = TSBSymmetricCryptoMode.cmCTR;
                    break;
                default:
                    result = TSBSymmetricCryptoMode.cmDefault;
                    break;
            }

            return result;
        }

        // Converts cipher padding into symmetric crypto propery value
        static internal int ConvertSymmetricCipherPadding(TSBSymmetricCipherPadding Padding)
        {
            int result;

            if (Padding == TSBSymmetricCipherPadding.cpPKCS5)
                result = 1;
            else
                result = 0;

            return result;
        }

        // Converts cipher padding back
        static internal TSBSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
        {
            TSBSymmetricCipherPadding result;

            if (Padding == 1)
                result = TSBSymmetricCipherPadding.cpPKCS5;
            else
                result = TSBSymmetricCipherPadding.cpNone;

            return result;
        }

        // Error message "Output buffer too small"
        internal const string SOutputBufferTooSmall = "Output buffer too small";
        // Error message "Unsupported algorithm {0}"
        internal const string SUnsupportedAlgorithm = "Unsupported algorithm {0}";
        // Error message "Crypto provider error {0}"
        internal const string SCryptoProviderError = "Crypto provider error {0}";
        // Error message "This constructor is pure virtual, please use another one"
        internal const string SUseAnotherConstructor = "This constructor is pure virtual, please use another one";
        // Error message "Symmetric crypto is already initialized"
        internal const string SCryptoAlreadyInitialized = "Symmetric crypto is already initialized";
        // Error message "Internal exception"
        internal const string SInternalException = "Internal exception";
        // Error message "Invalid key format"
        internal const string SInvalidKeyFormat = "Invalid key format";
        // Error message "Key material is not set"
        internal const string SKeyMaterialIsNotSet = "Key material is not set";
    }

    /// <summary>
    /// Adds no members; it only exposes __Global's statics under another name.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }

}
