/*
 * Byte-sized firewall kinds, as reported by IFirewall.FirewallType; Unknown is zero.
 */
namespace PellaLor.Common.Platform.Firewall
{
    public enum FirewallTypeEnum : byte
    {
        Unknown,
        WindowsFirewall,
    }
}
