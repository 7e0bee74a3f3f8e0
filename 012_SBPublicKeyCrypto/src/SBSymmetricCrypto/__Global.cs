/*
 * Adds shared constants to the global class: a 16384-byte block size and CBC as the default mode.
 */
using SBUtils;
using SBSymmetricCrypto;
using SBConstants;
using SBRandom;
using SBStrUtils;

namespace SBSymmetricCrypto
{
    public partial class __Global
    {
        //Constants
        internal const int SYMMETRIC_BLOCK_SIZE = 16384;
        internal const TSBSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBSymmetricCryptoMode.cmCBC;
    }

}
