using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.DNS;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Algorithms.SenderPolicyFramework
{
    /// <summary>
    /// Evaluates the sender policy (SPF, RFC 7208) of a domain for the IP address that sent a
    /// mail: the mechanisms of the record (all, include, a, mx, ptr, ip4, ip6, exists) are tried
    /// in order and the qualifier of the first that matches is the result; the redirect modifier
    /// hands on to another domain's record when none matches, and Neutral is the result when
    /// nothing does. One instance evaluates one mail.
    /// </summary>
    public sealed class SenderPolicyFrameworkRecordParser : DNSTxtRecordParserBase<SenderPolicyFrameworkRecordParser.QualifierResultEnum>
    {
        /// <summary>
        /// The results of an evaluation.
        /// </summary>
        public enum QualifierResultEnum
        {
            /// <summary>The domain publishes no policy.</summary>
            None,
            /// <summary>"?": the domain makes no statement about the address.</summary>
            Neutral,
            /// <summary>"+": the address may send for the domain.</summary>
            Pass,
            /// <summary>"-": the address may not send for the domain.</summary>
            Fail,
            /// <summary>"~": the address is probably not allowed to send for the domain.</summary>
            SoftFail,
            /// <summary>A DNS lookup failed for a while; a later try may succeed.</summary>
            TempError,
            /// <summary>The published policy cannot be evaluated.</summary>
            PermError
        }

        private const string SPF_RECORD_PREFIX = "v=spf1";

        /// <summary>
        /// RFC 7208 4.6.4: at most 10 terms that cause DNS lookups, and at most 10 names looked up
        /// by one mx or ptr term.
        /// </summary>
        private const int MAX_DNS_LOOKUPS = 10;
        private const int MAX_NAME_LOOKUPS = 10;

        private int _dnsLookups;
        private IPAddress _ip;
        private MailFilterSenderData _senderData;

        protected override string RecordPrefix
        {
            get { return SPF_RECORD_PREFIX; }
        }

        /// <summary>
        /// Evaluates the record that domain publishes (found by RetrieveDomainRecord) for the
        /// sender of the mail.
        /// </summary>
        public QualifierResultEnum ParseSpfRecord(string domain, string record, MailFilterSenderData senderData)
        {
            _dnsLookups = 0;
            _senderData = senderData;
            _ip = senderData.SenderIPAddress;
            if (_ip.AddressFamily == AddressFamily.InterNetworkV6 && _ip.IsIPv4MappedToIPv6)
            {
                _ip = _ip.MapToIPv4();
            }

            return Evaluate(domain, record);
        }

        /// <summary>
        /// check_host() of RFC 7208 for a record already found.
        /// </summary>
        private QualifierResultEnum Evaluate(string domain, string record)
        {
            string[] terms = record.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string redirect = null;

            // terms[0] is the version "v=spf1".
            for (int i = 1; i < terms.Length; i++)
            {
                string term = terms[i];
                int equals = term.IndexOf('=');
                int colon = term.IndexOf(':');
                int slash = term.IndexOf('/');
                if (equals > 0 && (colon < 0 || equals < colon) && (slash < 0 || equals < slash))
                {
                    // A modifier; only redirect changes the result, exp and unknown ones are passed over.
                    if (string.Equals(term.Substring(0, equals), "redirect", StringComparison.OrdinalIgnoreCase))
                    {
                        if (redirect != null)
                        {
                            return QualifierResultEnum.PermError;
                        }
                        redirect = term.Substring(equals + 1);
                    }
                    continue;
                }

                QualifierResultEnum qualifier = QualifierResultEnum.Pass;
                switch (term[0])
                {
                    case '+': qualifier = QualifierResultEnum.Pass; term = term.Substring(1); break;
                    case '-': qualifier = QualifierResultEnum.Fail; term = term.Substring(1); break;
                    case '~': qualifier = QualifierResultEnum.SoftFail; term = term.Substring(1); break;
                    case '?': qualifier = QualifierResultEnum.Neutral; term = term.Substring(1); break;
                }

                TriState match = MatchMechanism(domain, term);
                if (match == TriState.NA)
                {
                    return _lastError;
                }
                if (match == TriState.True)
                {
                    return qualifier;
                }
            }

            if (redirect != null)
            {
                if (!CountLookup())
                {
                    return QualifierResultEnum.PermError;
                }
                string target = ExpandMacros(redirect, domain);
                if (target == null)
                {
                    return QualifierResultEnum.PermError;
                }
                QualifierResultEnum result = EvaluateDomain(target);
                // A redirect to a domain without a policy is an error of the policy (RFC 7208 6.1).
                return result == QualifierResultEnum.None ? QualifierResultEnum.PermError : result;
            }

            return QualifierResultEnum.Neutral;
        }

        /// <summary>
        /// Finds and evaluates the record of another domain (include, redirect).
        /// </summary>
        private QualifierResultEnum EvaluateDomain(string domain)
        {
            string record;
            switch (RetrieveDomainRecord(domain.TrimEnd('.').ToLowerInvariant(), out record))
            {
                case TriState.NA:
                    return QualifierResultEnum.TempError;
                case TriState.False:
                    return QualifierResultEnum.None;
            }
            return Evaluate(domain, record);
        }

        /// <summary>
        /// The result that ends the evaluation when a mechanism answers NA.
        /// </summary>
        private QualifierResultEnum _lastError;

        private TriState Error(QualifierResultEnum error)
        {
            _lastError = error;
            return TriState.NA;
        }

        private bool CountLookup()
        {
            return ++_dnsLookups <= MAX_DNS_LOOKUPS;
        }

        /// <summary>
        /// True when the mechanism matches the sender's address, False when not, NA when the
        /// evaluation ends with an error (_lastError).
        /// </summary>
        private TriState MatchMechanism(string domain, string term)
        {
            string name = term;
            string argument = null;
            int separator = term.IndexOfAny(new char[] { ':', '/' });
            if (separator >= 0)
            {
                name = term.Substring(0, separator);
                argument = term.Substring(separator);
            }

            switch (name.ToLowerInvariant())
            {
                case "all":
                    return argument == null ? TriState.True : Error(QualifierResultEnum.PermError);

                case "ip4":
                case "ip6":
                    {
                        if (argument == null || argument[0] != ':')
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        string network = argument.Substring(1);
                        int prefixLength = name.Length == 3 && name[2] == '4' ? 32 : 128;
                        int cidr = network.IndexOf('/');
                        if (cidr >= 0)
                        {
                            if (!int.TryParse(network.Substring(cidr + 1), NumberStyles.None, CultureInfo.InvariantCulture, out prefixLength))
                            {
                                return Error(QualifierResultEnum.PermError);
                            }
                            network = network.Substring(0, cidr);
                        }
                        IPAddress address;
                        if (!IPAddress.TryParse(network, out address))
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        return InNetwork(address, prefixLength) ? TriState.True : TriState.False;
                    }

                case "a":
                case "mx":
                    {
                        int cidr4, cidr6;
                        string target = ParseDomainSpecAndCidr(domain, argument, out cidr4, out cidr6);
                        if (target == null)
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        if (!CountLookup())
                        {
                            return Error(QualifierResultEnum.PermError);
                        }

                        List<string> hosts = new List<string>();
                        if (name.Length == 1)
                        {
                            hosts.Add(target);
                        }
                        else
                        {
                            AnswerRR[] mxRecords;
                            if (!PerformDnsLookup(QType.MX, target, out mxRecords))
                            {
                                return Error(QualifierResultEnum.TempError);
                            }
                            if (mxRecords.Length > MAX_NAME_LOOKUPS)
                            {
                                return Error(QualifierResultEnum.PermError);
                            }
                            foreach (AnswerRR mxRecord in mxRecords)
                            {
                                hosts.Add(((RecordMX)mxRecord.RECORD).EXCHANGE);
                            }
                        }

                        foreach (string host in hosts)
                        {
                            AnswerRR[] addresses;
                            bool ipv4 = _ip.AddressFamily == AddressFamily.InterNetwork;
                            if (!PerformDnsLookup(ipv4 ? QType.A : QType.AAAA, host, out addresses))
                            {
                                return Error(QualifierResultEnum.TempError);
                            }
                            foreach (AnswerRR address in addresses)
                            {
                                IPAddress ip = ipv4 ? ((RecordA)address.RECORD).Address : ((RecordAAAA)address.RECORD).Address;
                                if (InNetwork(ip, ipv4 ? cidr4 : cidr6))
                                {
                                    return TriState.True;
                                }
                            }
                        }
                        return TriState.False;
                    }

                case "ptr":
                    {
                        string target = argument == null ? domain : (argument[0] == ':' ? ExpandMacros(argument.Substring(1), domain) : null);
                        if (target == null)
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        if (!CountLookup())
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        // A failing reverse lookup is no match, not an error (RFC 7208 5.5).
                        foreach (string validated in ValidatedDomainNames())
                        {
                            if (validated.Equals(target, StringComparison.OrdinalIgnoreCase) ||
                                validated.EndsWith("." + target, StringComparison.OrdinalIgnoreCase))
                            {
                                return TriState.True;
                            }
                        }
                        return TriState.False;
                    }

                case "include":
                case "exists":
                    {
                        if (argument == null || argument[0] != ':')
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        string target = ExpandMacros(argument.Substring(1), domain);
                        if (target == null)
                        {
                            return Error(QualifierResultEnum.PermError);
                        }
                        if (!CountLookup())
                        {
                            return Error(QualifierResultEnum.PermError);
                        }

                        if (name.Length == 6)
                        {
                            AnswerRR[] addresses;
                            if (!PerformDnsLookup(QType.A, target, out addresses))
                            {
                                return Error(QualifierResultEnum.TempError);
                            }
                            return addresses.Length != 0 ? TriState.True : TriState.False;
                        }

                        switch (EvaluateDomain(target))
                        {
                            case QualifierResultEnum.Pass:
                                return TriState.True;
                            case QualifierResultEnum.TempError:
                                return Error(QualifierResultEnum.TempError);
                            case QualifierResultEnum.PermError:
                            case QualifierResultEnum.None:
                                return Error(QualifierResultEnum.PermError);
                            default:
                                return TriState.False;
                        }
                    }

                default:
                    return Error(QualifierResultEnum.PermError);
            }
        }

        /// <summary>
        /// The domain of an a or mx term (":domain", else the current one) and its prefix
        /// lengths ("/24", "//64"); null when the term cannot be read.
        /// </summary>
        private string ParseDomainSpecAndCidr(string domain, string argument, out int cidr4, out int cidr6)
        {
            cidr4 = 32;
            cidr6 = 128;
            string target = domain;
            if (argument == null)
            {
                return target;
            }

            string cidrPart = argument;
            if (argument[0] == ':')
            {
                int slash = argument.IndexOf('/');
                string spec = slash < 0 ? argument.Substring(1) : argument.Substring(1, slash - 1);
                cidrPart = slash < 0 ? string.Empty : argument.Substring(slash);
                target = ExpandMacros(spec, domain);
                if (target == null)
                {
                    return null;
                }
            }

            if (cidrPart.Length != 0)
            {
                int doubleSlash = cidrPart.IndexOf("//", StringComparison.Ordinal);
                string four = doubleSlash < 0 ? cidrPart : cidrPart.Substring(0, doubleSlash);
                string six = doubleSlash < 0 ? null : cidrPart.Substring(doubleSlash + 2);
                if (four.Length != 0 && !int.TryParse(four.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out cidr4))
                {
                    return null;
                }
                if (six != null && !int.TryParse(six, NumberStyles.None, CultureInfo.InvariantCulture, out cidr6))
                {
                    return null;
                }
                if (cidr4 > 32 || cidr6 > 128)
                {
                    return null;
                }
            }
            return target;
        }

        /// <summary>
        /// The first prefixLength bits of the sender's address and of the network are the same
        /// (and they are of one family).
        /// </summary>
        private bool InNetwork(IPAddress network, int prefixLength)
        {
            if (network.AddressFamily == AddressFamily.InterNetworkV6 && network.IsIPv4MappedToIPv6)
            {
                network = network.MapToIPv4();
            }
            if (network.AddressFamily != _ip.AddressFamily)
            {
                return false;
            }

            byte[] networkBytes = network.GetAddressBytes();
            byte[] ipBytes = _ip.GetAddressBytes();
            if (prefixLength > networkBytes.Length * 8)
            {
                return false;
            }
            for (int bit = 0; bit < prefixLength; bit += 8)
            {
                int bits = Math.Min(8, prefixLength - bit);
                int mask = (0xFF << (8 - bits)) & 0xFF;
                if ((networkBytes[bit / 8] & mask) != (ipBytes[bit / 8] & mask))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The names of the sender's address (PTR) whose own addresses include it again.
        /// </summary>
        private List<string> ValidatedDomainNames()
        {
            List<string> validated = new List<string>();
            AnswerRR[] names;
            if (!PerformDnsLookup(QType.PTR, ReverseName(), out names))
            {
                return validated;
            }

            bool ipv4 = _ip.AddressFamily == AddressFamily.InterNetwork;
            for (int i = 0; i < names.Length && i < MAX_NAME_LOOKUPS; i++)
            {
                string name = ((RecordPTR)names[i].RECORD).PTRDNAME.TrimEnd('.');
                AnswerRR[] addresses;
                if (!PerformDnsLookup(ipv4 ? QType.A : QType.AAAA, name, out addresses))
                {
                    continue;
                }
                foreach (AnswerRR address in addresses)
                {
                    IPAddress ip = ipv4 ? ((RecordA)address.RECORD).Address : ((RecordAAAA)address.RECORD).Address;
                    if (ip.Equals(_ip))
                    {
                        validated.Add(name);
                        break;
                    }
                }
            }
            return validated;
        }

        /// <summary>
        /// The reverse lookup name: "4.3.2.1.in-addr.arpa" or the nibbles under "ip6.arpa".
        /// </summary>
        private string ReverseName()
        {
            return string.Join(".", DottedAddress(true)) + (_ip.AddressFamily == AddressFamily.InterNetwork ? ".in-addr.arpa" : ".ip6.arpa");
        }

        /// <summary>
        /// The parts of the sender's address as the macro %{i} writes them: the four decimal
        /// bytes, or the 32 hexadecimal nibbles of an IPv6 address.
        /// </summary>
        private string[] DottedAddress(bool reversed)
        {
            byte[] bytes = _ip.GetAddressBytes();
            List<string> parts = new List<string>(32);
            if (_ip.AddressFamily == AddressFamily.InterNetwork)
            {
                foreach (byte b in bytes)
                {
                    parts.Add(b.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                foreach (byte b in bytes)
                {
                    parts.Add((b >> 4).ToString("x", CultureInfo.InvariantCulture));
                    parts.Add((b & 0xF).ToString("x", CultureInfo.InvariantCulture));
                }
            }
            if (reversed)
            {
                parts.Reverse();
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Expands the macros of a domain-spec (RFC 7208 7): %{s} sender, %{l} local part,
        /// %{o} and %{d} domains, %{i} address, %{p} (not validated: "unknown"), %{v}, %{h}, with
        /// the digit, reverse and delimiter transformers; %%, %_ and %-. Null when it is malformed.
        /// </summary>
        private string ExpandMacros(string spec, string domain)
        {
            if (spec.IndexOf('%') < 0)
            {
                return spec;
            }

            StringBuilder result = new StringBuilder(spec.Length * 2);
            for (int i = 0; i < spec.Length; i++)
            {
                char c = spec[i];
                if (c != '%')
                {
                    result.Append(c);
                    continue;
                }
                if (++i >= spec.Length)
                {
                    return null;
                }
                switch (spec[i])
                {
                    case '%': result.Append('%'); continue;
                    case '_': result.Append(' '); continue;
                    case '-': result.Append("%20"); continue;
                    case '{': break;
                    default: return null;
                }

                int close = spec.IndexOf('}', i);
                if (close < 0 || close == i + 1)
                {
                    return null;
                }
                string macro = spec.Substring(i + 1, close - i - 1);
                i = close;

                string value;
                string sender = SenderAddress();
                switch (char.ToLowerInvariant(macro[0]))
                {
                    case 's': value = sender; break;
                    case 'l': value = sender.Substring(0, sender.LastIndexOf('@')); break;
                    case 'o': value = sender.Substring(sender.LastIndexOf('@') + 1); break;
                    case 'd': value = domain; break;
                    case 'i': value = string.Join(".", DottedAddress(false)); break;
                    case 'p': value = "unknown"; break;
                    case 'v': value = _ip.AddressFamily == AddressFamily.InterNetwork ? "in-addr" : "ip6"; break;
                    case 'h': value = _senderData.HeloName; break;
                    default: return null;
                }

                // Transformers: a count of rightmost parts to keep, 'r' to reverse, then the
                // delimiters to split at (default '.'); the parts are joined with '.'.
                int position = 1;
                int keep = 0;
                while (position < macro.Length && char.IsDigit(macro[position]))
                {
                    keep = keep * 10 + (macro[position++] - '0');
                }
                bool reverse = false;
                if (position < macro.Length && char.ToLowerInvariant(macro[position]) == 'r')
                {
                    reverse = true;
                    position++;
                }
                string delimiters = position < macro.Length ? macro.Substring(position) : ".";
                if (delimiters.Trim(".-+,/_=".ToCharArray()).Length != 0)
                {
                    return null;
                }

                List<string> parts = new List<string>(value.Split(delimiters.ToCharArray()));
                if (reverse)
                {
                    parts.Reverse();
                }
                if (keep != 0 && keep < parts.Count)
                {
                    parts.RemoveRange(0, parts.Count - keep);
                }
                value = string.Join(".", parts.ToArray());

                if (char.IsUpper(macro[0]))
                {
                    value = Uri.EscapeDataString(value);
                }
                result.Append(value);
            }
            return result.ToString();
        }

        /// <summary>
        /// MAIL FROM, or postmaster at the HELO name for the null sender (RFC 7208 2.4).
        /// </summary>
        private string SenderAddress()
        {
            string mailFrom = _senderData.MailFrom.EmailAddress;
            if (string.IsNullOrEmpty(mailFrom))
            {
                return "postmaster@" + _senderData.HeloName;
            }
            return _senderData.MailFrom.Mailbox.Length == 0 ? "postmaster" + mailFrom : mailFrom;
        }
    }
}
