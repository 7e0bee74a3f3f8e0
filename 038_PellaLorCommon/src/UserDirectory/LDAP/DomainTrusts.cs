namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The domains that the domain of this computer trusts, as Windows lists them
    /// (DsEnumerateDomainTrusts of netapi32.dll); where that function is missing, the constructor throws
    /// </summary>
    public sealed class DomainTrusts : IDisposable
    {
        private const uint DS_DOMAIN_IN_FOREST = 0x0001;
        private const uint DS_DOMAIN_DIRECT_OUTBOUND = 0x0002;
        private const uint DS_DOMAIN_DIRECT_INBOUND = 0x0020;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DS_DOMAIN_TRUSTS
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetbiosDomainName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DnsDomainName;
            public uint Flags;
            public uint ParentIndex;
            public uint TrustType;
            public uint TrustAttributes;
            public IntPtr DomainSid;
            public Guid DomainGuid;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int DsEnumerateDomainTrustsW(string serverName, uint flags, out IntPtr domains, out uint domainCount);

        [DllImport("netapi32.dll", ExactSpelling = true)]
        private static extern int NetApiBufferFree(IntPtr buffer);

        private IntPtr _buffer;
        private readonly DS_DOMAIN_TRUSTS[] _trusts;

        /// <summary>
        /// The kinds of trust to enumerate (the Exchange edition's service account asks for all of them).
        /// </summary>
        [Flags]
        public enum TRUST_FLAGS : uint
        {
            DS_DOMAIN_IN_FOREST = 0x0001,
            DS_DOMAIN_DIRECT_OUTBOUND = 0x0002,
            DS_DOMAIN_TREE_ROOT = 0x0004,
            DS_DOMAIN_PRIMARY = 0x0008,
            DS_DOMAIN_NATIVE_MODE = 0x0010,
            DS_DOMAIN_DIRECT_INBOUND = 0x0020,
            ALL_TRUSTS = 0x003F
        }

        public DomainTrusts()
            : this((TRUST_FLAGS)(DS_DOMAIN_IN_FOREST | DS_DOMAIN_DIRECT_OUTBOUND | DS_DOMAIN_DIRECT_INBOUND))
        {
        }

        public DomainTrusts(TRUST_FLAGS flags)
        {
            uint count;
            int result = DsEnumerateDomainTrustsW(null, (uint)flags, out _buffer, out count);
            if (result != 0)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }

            _trusts = new DS_DOMAIN_TRUSTS[count];
            int size = Marshal.SizeOf(typeof(DS_DOMAIN_TRUSTS));
            for (int i = 0; i != _trusts.Length; i++)
            {
                _trusts[i] = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(new IntPtr(_buffer.ToInt64() + i * size), typeof(DS_DOMAIN_TRUSTS));
            }
        }

        /// <summary>
        /// The NetBIOS name of the trusted domain of a DNS name; the name itself when no trust has it.
        /// </summary>
        public static string ConvertDnsDomainNameToNetbiosDomainName(string dnsDomainName)
        {
            using (DomainTrusts trusts = new DomainTrusts(TRUST_FLAGS.ALL_TRUSTS))
            {
                for (int index = 0; index != trusts._trusts.Length; index++)
                {
                    if (string.Equals(trusts._trusts[index].DnsDomainName, dnsDomainName, StringComparison.OrdinalIgnoreCase))
                        return trusts._trusts[index].NetbiosDomainName;
                }
            }
            return dnsDomainName;
        }

        /// <summary>
        /// The DNS name of the trusted domain of a NetBIOS name; the name itself when no trust has it.
        /// </summary>
        public static string ConvertNetbiosDomainNameToDnsDomainName(string netbiosDomainName)
        {
            using (DomainTrusts trusts = new DomainTrusts(TRUST_FLAGS.ALL_TRUSTS))
            {
                for (int index = 0; index != trusts._trusts.Length; index++)
                {
                    if (string.Equals(trusts._trusts[index].NetbiosDomainName, netbiosDomainName, StringComparison.OrdinalIgnoreCase))
                        return trusts._trusts[index].DnsDomainName;
                }
            }
            return netbiosDomainName;
        }

        public uint Count
        {
            get { return (uint)_trusts.Length; }
        }

        public string DnsDomainName(int index)
        {
            return _trusts[index].DnsDomainName;
        }

        public string NetbiosDomainName(int index)
        {
            return _trusts[index].NetbiosDomainName;
        }

        public void Dispose()
        {
            if (_buffer != IntPtr.Zero)
            {
                NetApiBufferFree(_buffer);
                _buffer = IntPtr.Zero;
            }
        }
    }
}
