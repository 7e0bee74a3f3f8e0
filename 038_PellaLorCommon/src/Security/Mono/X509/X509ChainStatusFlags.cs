/*
 * Bit flags for certificate-chain problems; NoError is zero, meaning no flag is set.
 */
using System;

namespace PellaLor.Common.Security.Mono.X509
{
  /// <summary>
  /// Flags allows OR-combining, for example NotTimeValid (0x1) | UntrustedRoot (0x20) gives 0x21.
  /// </summary>
  [Flags]
  [Serializable]
  public enum X509ChainStatusFlags
  {
    InvalidBasicConstraints = 0x00000400,
    NoError = 0x00000000,
    NotSignatureValid = 0x00000008,
    NotTimeNested = 0x00000002,
    NotTimeValid = 0x00000001,
    PartialChain = 0x00010000,
    UntrustedRoot = 0x00000020,
  }
}
