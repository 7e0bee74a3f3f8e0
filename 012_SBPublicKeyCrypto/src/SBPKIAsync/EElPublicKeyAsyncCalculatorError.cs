/*
 * Assembly-internal error type whose three constructors pass the message, optional numeric code
 * and code-in-message flag unchanged to ESecureBlackboxError.
 */
namespace SBPKIAsync
{
using System;
using System.Runtime.InteropServices;
using SBPublicKeyCrypto;
using SBUtils;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
internal class EElPublicKeyAsyncCalculatorError : ESecureBlackboxError
{
    public EElPublicKeyAsyncCalculatorError(String Message) : base(Message) {
    }
    public EElPublicKeyAsyncCalculatorError(String Message, Int32 Code, [DefaultParameterValue(0)] Int32 Fake) : base(Message, Code, Fake) {
    }
    public EElPublicKeyAsyncCalculatorError(String Message, Int32 Code, Boolean InsertCodeToErrorMessage, [DefaultParameterValue(0)] Int32 Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {
    }
}

}
