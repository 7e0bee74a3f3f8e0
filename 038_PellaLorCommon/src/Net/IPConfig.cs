/*
 * Collects the local machine's host name, domain name, DNS servers and addresses once, when an
 * IPConfig is constructed, and also offers static helpers for name resolution and address
 * handling. The constructor runs GetParms, which calls the Windows GetNetworkParams function
 * through P/Invoke, copies the native FIXED_INFO structure, walks its linked list of DNS server
 * entries and then resolves the host name with Dns. The read-only properties return these cached
 * values. The static helpers filter and order address lists by family according to Configuration,
 * convert between IPv4 and IPv4-mapped IPv6 forms, and compare whole addresses or masked subnets
 * byte by byte.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace PellaLor.Common.Net
{
    public sealed class IPConfig
    {
        /// <summary>
        /// These lengths set the inline string sizes of the marshalled structs below. Each field
        /// reserves the length plus four characters, so changing them changes the struct layout
        /// that GetNetworkParams writes into.
        /// </summary>
        private const int MAX_HOSTNAME_LEN = 128;
        private const int MAX_SCOPE_ID_LEN = 256;
        private string _hostName;
        private string _domainName;
        private IPAddress[] _dnsServers;
        private IPAddress[] _machineIPAddresses;

        public IPConfig()
        {
            // Construction does native and DNS work and can throw, either ApplicationException
            // from GetParms or whatever Dns.GetHostEntry raises.
            GetParms();
        }

        private void GetParms()
        {
            uint size = 0;
            List<IPAddress> tempDnsServers = new List<IPAddress>();
            List<IPAddress> tempMachineIPAddresses = new List<IPAddress>();
            // NOTE: step 1 of 2 calls to get required struct size (in "size").
            if (GetNetworkParams(IntPtr.Zero, ref size) != 111 /*ERROR_BUFFER_OVERFLOW*/)
            {
                throw new ApplicationException("Error calling GetNetworkParams().");
            }
            IntPtr ptr = Marshal.AllocHGlobal( (int)size );
            // The second call fills the buffer at the size the first one set; only zero means success.
            if (GetNetworkParams(ptr, ref size) == 0)
            {
                // The copied struct still holds raw Next pointers into the native buffer, so the
                // whole list walk has to finish before FreeHGlobal below.
                FIXED_INFO fixedInfo = (FIXED_INFO)Marshal.PtrToStructure(ptr, typeof(FIXED_INFO));
                _hostName = fixedInfo.HostName;
                _domainName = fixedInfo.DomainName;
                IP_ADDR_STRING tmpAddresses = fixedInfo.DnsServerList;
                // The first DNS entry is embedded in FIXED_INFO rather than reached through a
                // pointer. An empty or unparsable address string gives null and is skipped.
                IPAddress tmpIP = GetIP(tmpAddresses.IpAddress.Address);
                if (tmpIP != null)
                {
                    tempDnsServers.Add(tmpIP);
                }
                // A zero Next ends the list. The loop also stops at the first entry that fails to
                // parse, so any entries after it are not added.
                while (tmpAddresses.Next != IntPtr.Zero)
                {
                    tmpAddresses = (IP_ADDR_STRING)Marshal.PtrToStructure(tmpAddresses.Next, typeof(IP_ADDR_STRING));
                    tmpIP = GetIP(tmpAddresses.IpAddress.Address);
                    if (tmpIP == null)
                    {
                        break;
                    }
                    tempDnsServers.Add(tmpIP);
                }
                Marshal.FreeHGlobal(ptr);
            }
            else
            {
                throw new ApplicationException("Error getting adapter info.");
            }

            bool loopbackFound = false;

            // The machine addresses come from resolving the host name that GetNetworkParams
            // reported, so this line depends on _hostName having been set above.
            IPHostEntry hostEntry = Dns.GetHostEntry(HostName);
            tempMachineIPAddresses.AddRange(hostEntry.AddressList);
            foreach (IPAddress ip in tempMachineIPAddresses)
            {
                if (IPAddress.IsLoopback(ip))
                {
                    loopbackFound = true;
                    break;
                }
            }
            if (!loopbackFound)
            {
                if (Configuration.SupportsIPv4)
                {
                    tempMachineIPAddresses.Add(IPAddress.Parse("127.0.0.1"));
                }
                if (Configuration.SupportsIPv6)
                {
                    tempMachineIPAddresses.Add(IPAddress.Parse("::1"));
                }
            }

            // Both lists are filtered and ordered the same way, so when IPv6 is enabled any IPv4
            // entries come first.
            _dnsServers = EnsureEither_IPv4_IPv6(tempDnsServers.ToArray());
            _machineIPAddresses = EnsureEither_IPv4_IPv6(tempMachineIPAddresses.ToArray());
        }

        /// <summary>
        /// Returns null instead of throwing, so callers can treat missing and malformed entries
        /// alike.
        /// </summary>
        private static IPAddress GetIP(String ipString)
        {
            if (String.IsNullOrEmpty(ipString))
            {
                return null;
            }

            try
            {
                return IPAddress.Parse(ipString);
            }
            catch
            {
                return null;
            }
        }

        public string HostName
        {
            get
            {
                return _hostName;
            }
        }

        public string DomainName
        {
            get
            {
                return _domainName;
            }
        }

        public IPAddress[] DnsServers
        {
            get
            {
                return _dnsServers;
            }
        }

        public IPAddress[] IPAddresses
        {
            get
            {
                return _machineIPAddresses;
            }
        }

        public static string GetMachineNameFromIP(IPAddress ip)
        {
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(ip);
                return hostEntry.HostName;
            }
            catch
            {
                return ip.ToString();
            }
        }

        public static string GetMachineNameFromIP(string ip)
        {
            // IPAddress.Parse runs outside the try block in the other overload, so a malformed
            // string throws here rather than being echoed back.
            return GetMachineNameFromIP(IPAddress.Parse(ip));
        }

        /// <summary>
        /// Because the list is ordered with IPv4 first, this returns an IPv4 address when one
        /// exists. It returns null when nothing survives filtering.
        /// </summary>
        public static string GetIPFromDomainNameAsString(string domain)
        {
            IPAddress[] ips = GetIPAddressesFromDomainName(domain);
            if (ips == null || ips.Length == 0)
            {
                return null;
            }
            return ips[0].ToString();
        }

        public static string[] GetIPsFromDomainNameAsString(string domain)
        {
            IPAddress[] ips = GetIPAddressesFromDomainName(domain);
            if (ips == null || ips.Length == 0)
            {
                return null;
            }
            List<string> toReturn = new List<string>(ips.Length);
            foreach (IPAddress ip in ips)
            {
                toReturn.Add(ip.ToString());
            }
            return toReturn.ToArray();
        }

        public static IPAddress[] GetIPAddressesFromDomainName(string domain)
        {
            IPHostEntry hostEntry = Dns.GetHostEntry(domain);
            return EnsureEither_IPv4_IPv6(hostEntry.AddressList);
        }

        public static bool IsIPAddress(string data)
        {
            IPAddress ip;
            return IPAddress.TryParse(data, out ip);
        }
        /// <summary>
        /// A literal address is returned as-is, with no family filtering. Names go through DNS and
        /// EnsureEither_IPv4_IPv6.
        /// </summary>
        public static IPAddress[] GetIPAddressesFromUnknownDataSource(string data)
        {
            if (!IsIPAddress(data))
            {
                return GetIPAddressesFromDomainName(data);
            }
            else
            {
                return new IPAddress[] { IPAddress.Parse(data) };
            }
        }

        /// <summary>
        /// Keeps every IPv4 address, keeps IPv6 only when Configuration.SupportsIPv6 is true, and
        /// drops all other families. When IPv6 is on, the comparer puts InterNetwork first: [v6a,
        /// v4b, v6c] becomes [v4b, then the two v6]. List.Sort is not stable, so the order within
        /// one family is not guaranteed.
        /// </summary>
        public static IPAddress[] EnsureEither_IPv4_IPv6(IPAddress[] addresses)
        {
            int length = addresses.Length;
            List<IPAddress> listIPs = new List<IPAddress>(length);
            for (int i = 0; i != length; ++i)
            {
                IPAddress addr = addresses[i];
                switch (addr.AddressFamily)
                {
                    case AddressFamily.InterNetworkV6:
                        if (Configuration.SupportsIPv6)
                        {
                            listIPs.Add(addr);
                        }
                        break;
                    case AddressFamily.InterNetwork:
                        listIPs.Add(addr);
                        break;
                }
            }

            if (Configuration.SupportsIPv6)
            {
                listIPs.Sort((a1, a2) => (a1.AddressFamily != a2.AddressFamily) ? ((a1.AddressFamily != AddressFamily.InterNetwork) ? 1 : -1) : 0);
            }

            return listIPs.ToArray();
        }

        public static IPAddress ConvertIPv6ToIPv4(IPAddress ipv6)
        {
            if (ipv6.AddressFamily == AddressFamily.InterNetworkV6)
            {
                byte[] ipv4Bytes = new byte[4];
                System.Buffer.BlockCopy(ipv6.GetAddressBytes(), 12, ipv4Bytes, 0, 4);
                return new IPAddress(ipv4Bytes);
            }
            else
            {
                return ipv6;
            }
        }

        public static IPAddress ConvertIPv4ToIPv6(IPAddress ipv4)
        {
            if (ipv4.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] ipv4Bytes = ipv4.GetAddressBytes();
                byte[] ipv6Bytes = new byte[16];
                ipv6Bytes[10] = 0xff;
                ipv6Bytes[11] = 0xff;
                ipv6Bytes[12] = ipv4Bytes[0];
                ipv6Bytes[13] = ipv4Bytes[1];
                ipv6Bytes[14] = ipv4Bytes[2];
                ipv6Bytes[15] = ipv4Bytes[3];
                return new IPAddress(ipv6Bytes);
            }
            else
            {
                return ipv4;
            }
        }

        public static bool CompareIPAddresses(IPAddress ip1, IPAddress ip2)
        {
            byte[] bytes1 = ip1.GetAddressBytes();
            byte[] bytes2 = ip2.GetAddressBytes();
            // Compares raw bytes over the length of ip1's bytes. An IPv4 address and its mapped
            // IPv6 form have different byte lengths, so convert one first when comparing across
            // families.
            return Functions.BlockCompare(bytes1, 0, bytes1.Length, bytes2, 0);
        }

        public static bool CompareSubnet(IPAddress ip1, IPAddress ip2, IPAddress subnetMask)
        {
            return CompareSubnet(ip1.GetAddressBytes(), ip2.GetAddressBytes(), subnetMask.GetAddressBytes());
        }

        public static bool CompareSubnet(byte[] ip1Bytes, byte[] ip2Bytes, byte[] mask)
        {
            if (ip1Bytes.Length != ip2Bytes.Length ||
                ip1Bytes.Length != mask.Length)
                return false;

            for (int i = 0, n = ip1Bytes.Length; i != n; ++i)
            {
                if ((ip1Bytes[i] & mask[i]) != (ip2Bytes[i] & mask[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Field order and sizes must match the native FIXED_INFO exactly, because PtrToStructure
        /// reads it sequentially from the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FIXED_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_HOSTNAME_LEN + 4)]
            public String HostName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_HOSTNAME_LEN + 4)]
            public String DomainName;
            public IntPtr CurrentDnsServer;
            public IP_ADDR_STRING DnsServerList;
            public uint NodeType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_SCOPE_ID_LEN + 4)]
            public String ScopeId;
            public uint EnableRouting;
            public uint EnableProxy;
            public uint EnableDns;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }


        /// <summary>
        /// One node of the native DNS server list. Next is zero on the last node.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IP_ADDR_STRING
        {
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING IpMask;
            public UInt32 Context;
        }

        /// <summary>
        /// ANSI charset matches the ByValTStr fields. A return value of 0 means success, and 111 is
        /// the size-query result that GetParms expects from its first call.
        /// </summary>
        [DllImport("Iphlpapi.dll", EntryPoint = "GetNetworkParams",
            CallingConvention=CallingConvention.StdCall,
            CharSet=CharSet.Ansi)]
        static extern int GetNetworkParams(IntPtr pFixedInfo, ref UInt32 pBufOutLen);
    }
}
