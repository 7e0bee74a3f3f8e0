/*
 * Classifies one entry string as an address range, a single address or a domain name, trying them
 * in that order, and returns the result in a one-element array. The IPv4 and IPv6 sub-parsers both
 * report each address they match into one shared capture list. Each attempt therefore checks that
 * the whole trimmed text was consumed and that the list holds exactly the number of addresses
 * expected. Text that is neither a range nor an address becomes a domain-name entry, and any
 * exception yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Parser.Spart.Parsers;
using PellaLor.Common.Parser.Spart.Parsers.StringParsers;
using PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom;

using System.Net;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    using IPAddress = System.Net.IPAddress;

    internal static class ExIPAddressEntryParser
    {
        internal static IExIPAddressEntry[] Parse(string text)
        {
            List<IExIPAddressEntry> result = new List<IExIPAddressEntry>();
            text = text.Trim();
            try
            {
                // Filled by the Act handlers below in match order, so index 0 is the start address
                // and index 1 the end address of a range.
                List<string> ipParsedList = new List<string>(2);
                var ipv4 = new IPv4Parser();
                ipv4.Act +=
                    delegate(object sender, Parser.Spart.Actions.ActionEventArgs<char, string> args)
                    {
                        ipParsedList.Add(args.Value);
                    };
                Parser<char, string> ipv4range = StringOps.Sequence(
                        ipv4,
                        StringOps.ZeroOrMore(StringPrims.Ch(' ')),
                        StringPrims.Ch('-'),
                        StringOps.ZeroOrMore(StringPrims.Ch(' ')),
                        ipv4);
                var ipv6 = new IPv6Parser();
                ipv6.Act +=
                    delegate(object sender, Parser.Spart.Actions.ActionEventArgs<char, string> args)
                    {
                        ipParsedList.Add(args.Value);
                    };
                Parser<char, string> ipv6range = StringOps.Sequence(
                        ipv6,
                        StringOps.ZeroOrMore(StringPrims.Ch(' ')),
                        StringPrims.Ch('-'),
                        StringOps.ZeroOrMore(StringPrims.Ch(' ')),
                        ipv6);
                // In both choices IPv6 is tried before IPv4.
                Parser<char, string> ipv4OrIpv6StartEnd = StringOps.Choice(ipv6range, ipv4range);
                ParserMatch<char, string> match =
                    ipv4OrIpv6StartEnd.Parse(new StringScanner(text));
                // A match that stops early, such as a range followed by extra text, fails the
                // length test and falls through to the single-address attempt.
                if (match.Success && match.Length == text.Length && ipParsedList.Count == 2)
                {
                    IPAddress ipStart = IPAddress.Parse(ipParsedList[0]);
                    IPAddress ipEnd = IPAddress.Parse(ipParsedList[1]);
                    result.Add(new ExIPAddressRange(ipStart, ipEnd));
                    return result.ToArray();
                }
                // Addresses captured during the failed range attempt must be dropped here, or the
                // single-address count check would see them.
                ipParsedList.Clear();
                Parser<char, string> ipv4OrIpv6 =
                    StringOps.Choice(ipv6, ipv4);
                match = ipv4OrIpv6.Parse(new StringScanner(text));
                if (match.Success && match.Length == text.Length && ipParsedList.Count == 1)
                {
                    IPAddress ip = IPAddress.Parse(ipParsedList[0]);
                    result.Add(new ExIPAddress(ip));
                    return result.ToArray();
                }
                // Reached for anything else, such as "host.example"; the name is looked up when
                // the entry is constructed.
                result.Add(new ExIPAdressDomainName(text));
            }
            catch
            {
                result.Clear();
            }
            return result.ToArray();
        }
    }
}
