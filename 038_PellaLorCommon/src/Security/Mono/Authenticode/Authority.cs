/*
 * Lists Authenticode authority kinds as fixed integer values zero through two.
 */
namespace PellaLor.Common.Security.Mono.Authenticode
{
  public enum Authority
  {
    Individual = 0,
    Commercial = 1,
    Maximum    = 2
  }
}
