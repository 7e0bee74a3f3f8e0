using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
  /// <summary>
  /// An enumeration type with 1:1 relation to a byte, from 0 to 255; parsing and description
  /// lookup are done by ExEnum.
  /// </summary>
  [Serializable]
  [ComVisible(false)]
  public class ByteEnum : ExEnum<byte>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ByteEnum"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="description">The description.</param>
    protected ByteEnum(byte value, string description)
      : base(value, description)
    {
    }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    protected ByteEnum(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// The bits that both values share, e.g. to test a key type against one of its flags.
    /// </summary>
    public static byte operator &(ByteEnum a, ByteEnum b)
    {
      return (byte)(a.Value & b.Value);
    }
  }
}
