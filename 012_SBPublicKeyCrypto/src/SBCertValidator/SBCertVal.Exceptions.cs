/*
 * Defines the exception for internal validation failures. Its three constructors pass the message,
 * error code and code-in-message choice straight to ESecureBlackboxError, and Fake defaults to 0.
 */
using SBUtils;
using SBConstants;
using System.Runtime;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SBCertValidator
{
    public class EElValidationFailedInternalError : SBUtils.ESecureBlackboxError
    {
        public EElValidationFailedInternalError(string Message) : base(Message)
        {
        }

        public EElValidationFailedInternalError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

        public EElValidationFailedInternalError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
