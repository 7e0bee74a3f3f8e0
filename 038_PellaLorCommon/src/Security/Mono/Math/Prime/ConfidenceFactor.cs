/*
 * Ranks primality-test confidence from ExtraLow (0) up to Provable (5).
 */
using System;

namespace PellaLor.Common.Security.Mono.Math.Prime
{
  public enum ConfidenceFactor
  {
    ExtraLow = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    ExtraHigh = 4,
    Provable = 5
  }
}
