// The BigInteger of Mono.Security (Mono.Math), of which this folder holds a part, with the
// members the product calls (a non-negative number from big-endian bytes, and its comparison);
// the arithmetic is that of System.Numerics.BigInteger.
using System;

namespace PellaLor.Common.Security.Mono.Math
{
  /// <summary>
  /// A non-negative integer of any size.
  /// </summary>
  public sealed class BigInteger
  {
    private readonly System.Numerics.BigInteger _value;

    /// <summary>
    /// The number whose unsigned big-endian bytes are given (e.g. the bytes of an IP address).
    /// </summary>
    public BigInteger(byte[] inData)
    {
      if (inData == null)
      {
        throw new ArgumentNullException("inData");
      }
      // System.Numerics reads little-endian two's complement: reverse, and add a zero byte so the
      // number stays non-negative.
      byte[] littleEndian = new byte[inData.Length + 1];
      for (int index = 0; index != inData.Length; index++)
      {
        littleEndian[index] = inData[inData.Length - 1 - index];
      }
      _value = new System.Numerics.BigInteger(littleEndian);
    }

    public static bool operator <=(BigInteger bi1, BigInteger bi2)
    {
      return bi1._value <= bi2._value;
    }

    public static bool operator >=(BigInteger bi1, BigInteger bi2)
    {
      return bi1._value >= bi2._value;
    }

    public static bool operator >(BigInteger bi1, BigInteger bi2)
    {
      return bi1._value > bi2._value;
    }

    public static bool operator <(BigInteger bi1, BigInteger bi2)
    {
      return bi1._value < bi2._value;
    }
  }
}
