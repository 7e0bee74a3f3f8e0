/*
 * Declares a user-cancelled message error whose constructors pass every argument unchanged to
 * EElMessageError and add no state of their own.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;

namespace SBMessages 
{
  internal class EElMessageUserCancelledError : EElMessageError
  {
    
    public EElMessageUserCancelledError(String Message) : base(Message)
    {
    }
    
    /// <summary>
    /// Fake defaults to 0 when omitted and is only passed on to the base constructor.
    /// </summary>
    public EElMessageUserCancelledError(String Message, Int32 Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
    {
    }
    
    public EElMessageUserCancelledError(String Message, Int32 Code, Boolean InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }

  }

}
