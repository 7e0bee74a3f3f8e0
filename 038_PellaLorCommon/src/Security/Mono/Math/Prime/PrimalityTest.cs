/*
 * Delegate type for a primality check that takes a number and a requested confidence level.
 */
using System;

namespace PellaLor.Common.Security.Mono.Math.Prime
{
  public delegate bool PrimalityTest(BigInteger bi, ConfidenceFactor confidence);
}
