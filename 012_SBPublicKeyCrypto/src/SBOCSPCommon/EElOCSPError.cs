/*
 * Exception type for OCSP errors. Its constructors forward the message, an optional numeric code
 * and a code-in-message flag unchanged to ESecureBlackboxError.
 */
namespace SBOCSPCommon
{
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] 
public class EElOCSPError : ESecureBlackboxError
{
    public EElOCSPError(String Message) : base(Message) {
    }
    public EElOCSPError(String Message, Int32 Code, [DefaultParameterValue(0)]  Int32 Fake) : base(Message, Code, Fake) {
    }
    public EElOCSPError(String Message, Int32 Code, Boolean InsertCodeToErrorMessage, [DefaultParameterValue(0)]  Int32 Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {
    }
}

}
