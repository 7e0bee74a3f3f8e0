/*
 * Exception type for symmetric crypto failures; each constructor only forwards its message,
 * optional numeric code, code-insertion flag and Fake value to ESecureBlackboxError.
 */
using System.Runtime.InteropServices;
using SBUtils;

namespace SBSymmetricCrypto
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElSymmetricCryptoError : ESecureBlackboxError
    {
        public EElSymmetricCryptoError(string Message) : base(Message)
        {
        }

        public EElSymmetricCryptoError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
        {
        }

        public EElSymmetricCryptoError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }

}
