using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
  /// <summary>
  /// Values are unsigned 32-bit, from 0 to 4294967295; parsing and description lookup are done by
  /// ExEnum.
  /// </summary>
  [Serializable]
  [ComVisible(false)]
  public class UIntEnum : ExEnum<UInt32>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UIntEnum"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="description">The description.</param>
    protected UIntEnum(UInt32 value, string description)
      : base(value, description)
    {
    }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    protected UIntEnum(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
