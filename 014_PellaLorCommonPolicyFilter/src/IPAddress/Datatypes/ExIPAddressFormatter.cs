/*
 * Turns an address into text: IPv4 through the framework's ToString, and IPv6 as all eight 16-bit
 * groups in hex separated by colons, with no collapsing of zero runs.
 */
using System.Linq;
using System.Text;
using System.Net;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    using IPAddress = System.Net.IPAddress;

    internal static class ExIPAddressFormatter
    {
        internal static string Format(IPAddress ip)
        {
            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                return ip.ToString();

            StringBuilder sbResult = new StringBuilder(64);

            byte[] bytes = ip.GetAddressBytes();
            // 2 << 3 is 16, the IPv6 byte count, walked two bytes per group.
            for (int i = 0; i < 2 << 3; i += 2)
            {
                if (i != 0) sbResult.Append(':');
                // For example, bytes 0x20 and 0x01 combine to 0x2001, which is written as "2001".
                int group = (bytes[i] << 8) + bytes[i + 1];
                if (group == 0)
                    sbResult.Append('0');
                else
                    sbResult.AppendFormat("{0:x2}", group);
            }
            return sbResult.ToString();
        }
    }
}
