using System.Net;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using PellaLor.Common.Net.DNS;

namespace PellaLor.Common.Policy.Filter.DNSBL
{
    /// <summary>
    /// Checks a sender against DNS blacklist zones by resolving the reversed address under each
    /// zone.
    /// </summary>
    internal static class DNSBLLookup
    {
        /// <summary>
        /// Returns the first server under which the query name resolves, or null when none do or no
        /// address bytes are available.
        /// </summary>
        internal static string Lookup(System.Net.IPAddress senderIP, string[] dnsblServers)
        {
            StringBuilder builder = new StringBuilder(128);

            byte[] ip4BytesReversed = Net.IPConfig.ConvertIPv6ToIPv4(senderIP).GetAddressBytes();

            if (ip4BytesReversed.Length != 0)
            {
                int i = ip4BytesReversed.Length;
                while (i != 0)
                {
                    builder.Append(ip4BytesReversed[--i].ToString(CultureInfo.InvariantCulture));

                    builder.Append('.');
                }

                int length = dnsblServers.Length;
                for (i = 0; i != length; ++i)
                {
                    string server;

                    try
                    {
                        string fqdn = builder + dnsblServers[i];
                        // An address record counts as a listing. Not found, and a failed query,
                        // are taken as not listed. Other exceptions propagate.
                        if (!HasAddressRecord(new Resolver().Query(fqdn, QType.A)))
                        {
                            continue;
                        }
                        server = dnsblServers[i];
                    }
                    catch (SocketException)
                    {
                        continue;
                    }

                    return server;
                }
            }

            return null;
        }

        /// <summary>
        /// The answer holds an IPv4 address, the way a blocklist says that it lists a sender.
        /// </summary>
        private static bool HasAddressRecord(Response response)
        {
            foreach (AnswerRR answer in response.Answers)
            {
                if (answer.RECORD is RecordA)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
