/*
 * Exception type for OCSP parsing errors. It derives directly from ESecureBlackboxError rather
 * than from EElOCSPError, so a handler catching EElOCSPError does not catch it.
 */
namespace SBOCSPCommon
{
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] 
public class EElOCSPParseError : ESecureBlackboxError
{
    public EElOCSPParseError(String Message) : base(Message) {
    }
    public EElOCSPParseError(String Message, Int32 Code, [DefaultParameterValue(0)]  Int32 Fake) : base(Message, Code, Fake) {
    }
    public EElOCSPParseError(String Message, Int32 Code, Boolean InsertCodeToErrorMessage, [DefaultParameterValue(0)] Int32 Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {
    }
}


}
