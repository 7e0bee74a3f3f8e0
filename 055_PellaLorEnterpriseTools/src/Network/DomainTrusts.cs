/*
 * Enumerates the domain trusts visible from a computer with DsEnumerateDomainTrusts and exposes
 * each returned DS_DOMAIN_TRUSTS entry by index. A constructor makes the native call once and
 * keeps the unmanaged array pointer and the item count. Each accessor then works out an entry's
 * address from that pointer and copies the entry into the shared m_Trust field before reading it.
 * SIDs are turned into string form with ConvertSidToStringSid, and LocalFree releases that native
 * string. The array stays valid until Dispose or the finalizer passes it to NetApiBufferFree, so
 * accessors must not be called after disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Tools.Network
{
    /// <summary>
    /// Owns the single native buffer produced by the enumeration and frees it through IDisposable
    /// or the finalizer.
    /// </summary>
    public class DomainTrusts : IDisposable
    {
        #region Structures and Enums
        /// <summary>
        /// Bit values combined with | to build the request flags, and also tested against each
        /// entry's own Flags field.
        /// </summary>
        public enum TRUST_FLAGS
        {
            DS_DOMAIN_IN_FOREST = 0x0001,
            DS_DOMAIN_DIRECT_OUTBOUND = 0x0002,
            DS_DOMAIN_TREE_ROOT = 0x0004,
            DS_DOMAIN_PRIMARY = 0x0008,
            DS_DOMAIN_NATIVE_MODE = 0x0010,
            DS_DOMAIN_DIRECT_INBOUND = 0x0020
        };


        /// <summary>
        /// Sequential layout matches the native entry field for field, and Marshal.SizeOf of this
        /// struct is the stride OffSet uses, so adding, removing or reordering fields would
        /// misplace every entry after the first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DS_DOMAIN_TRUSTS
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetbiosDomainName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string DnsDomainName;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Flags;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ParentIndex;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TrustType;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TrustAttributes;

            /// <summary>
            /// Raw pointer into the enumeration buffer, so it is readable only while that buffer
            /// has not been freed.
            /// </summary>
            public IntPtr DomainSid;

            [MarshalAs(UnmanagedType.Struct)]
            public Guid DomainGuid;

            /// <summary>
            /// Converts DomainSid to string form on every read and returns null when the pointer is
            /// zero or the conversion returns 0. The text is copied into a managed string before
            /// LocalFree releases the native copy.
            /// </summary>
            public string SDDLSID
            {
                get
                {
                    if (DomainSid != IntPtr.Zero)
                    {
                        string sSDDLSID;
                        IntPtr strPtr;
                        uint ulretVal = ConvertSidToStringSid(DomainSid, out strPtr);
                        if (ulretVal > 0)
                        {
                            sSDDLSID = Marshal.PtrToStringAuto(strPtr);
                            LocalFree(strPtr);
                            return sSDDLSID;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return null;
                }
            }
        }
        #endregion Structures and Enums

        #region P/Invoke Prototypes
        [DllImport("NetAPI32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DsGetDcName([MarshalAs(UnmanagedType.LPTStr)] string ComputerName,
                                    [MarshalAs(UnmanagedType.LPTStr)] string DomainName,
                                    [MarshalAs(UnmanagedType.Struct)] ref Guid DomainGuid,
                                    [MarshalAs(UnmanagedType.LPTStr)] string SiteName,
                                    uint Flags,
                                    out IntPtr pBuf);

        /// <summary>
        /// Returns 0 on success, and pBuf then holds an array of dwItems entries that
        /// NetApiBufferFree must release.
        /// </summary>
        [DllImport("NetAPI32.dll", CharSet = CharSet.Unicode)]
        public static extern uint DsEnumerateDomainTrusts(
                                    [MarshalAs(UnmanagedType.LPTStr)] string ComputerName,
                                    [MarshalAs(UnmanagedType.U4)] uint Flags,
                                    out IntPtr pBuf,
                                    out uint dwItems
                                );

        [DllImport("NetAPI32.dll", CharSet = CharSet.Unicode)]
        public static extern uint NetApiBufferFree(IntPtr buf);

        /// <summary>
        /// Takes the SID as a native pointer, as found in DS_DOMAIN_TRUSTS.DomainSid.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ConvertSidToStringSid(IntPtr pSID, out IntPtr strSID);

        /// <summary>
        /// Overload for a SID held in a managed byte array, used by FindDnsDomainForSID.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ConvertSidToStringSid(byte[] pSID, out IntPtr strSID);

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ConvertStringSidToSid(string strSID, out IntPtr pSID);

        [DllImport("kernel32.dll")]
        public static extern uint LocalFree(IntPtr pHandle);

        [DllImport("Advapi32.dll")]
        public static extern uint GetLengthSid(IntPtr pSid);
        #endregion P/Invoke Prototypes

        #region Private member Variables
        /// <summary>
        /// Start of the native trust array, reset to zero once it has been freed.
        /// </summary>
        private IntPtr pTrusts;
        private uint ErrorNumber;
        /// <summary>
        /// Number of entries returned by the enumeration, and the upper bound for every index
        /// check.
        /// </summary>
        private uint dwItems;
        /// <summary>
        /// Scratch copy that every accessor overwrites with the entry it reads.
        /// </summary>
        private DS_DOMAIN_TRUSTS m_Trust;
        private bool disposed;
        /// <summary>
        /// Holds the flags that were requested, not the flags of any returned entry.
        /// </summary>
        private TRUST_FLAGS m_TrustFlags;
        #endregion Private member Variables

        #region Constructors
        public DomainTrusts()
        {
            // Requests the primary domain plus directly trusting and directly trusted domains.
            // Passing null as the computer name targets the local computer.
            uint dwFlags = (uint) (TRUST_FLAGS.DS_DOMAIN_PRIMARY | 
                                    TRUST_FLAGS.DS_DOMAIN_DIRECT_INBOUND | 
                                    TRUST_FLAGS.DS_DOMAIN_DIRECT_OUTBOUND);

            // Any nonzero status becomes an ApplicationException. The code stays in ErrorNumber
            // but is not carried in the exception.
            ErrorNumber = DsEnumerateDomainTrusts(null, dwFlags,
                                                out pTrusts, out dwItems);
            if (ErrorNumber == 0)
            {
                m_TrustFlags = (TRUST_FLAGS) dwFlags;
            }
            else
            {
                throw new ApplicationException("Error Enumerating Trusts");
            }
        }


        /// <summary>
        /// Works like the parameterless constructor, but the caller chooses the target server and
        /// the flag set, and flags is stored as given.
        /// </summary>
        public DomainTrusts(string Server, uint flags)
        {
            if (this.pTrusts.ToInt32() > 0)
            {
                NetApiBufferFree(this.pTrusts);
                this.pTrusts = IntPtr.Zero;
                this.dwItems = 0;
            }
            ErrorNumber = DsEnumerateDomainTrusts(Server, flags,
                out pTrusts, out dwItems);
            if (ErrorNumber == 0)
            {
                m_TrustFlags = (TRUST_FLAGS) flags;
            }
            else
            {
                throw new ApplicationException("Error Enumerating Trusts");
            }
        }
        #endregion Constructors

        public uint Count
        {
            get
            {
                return dwItems;
            }
        }

        /// <summary>
        /// Returns the string SID of the entry at index, or null when index is at or past Count or
        /// when the conversion fails.
        /// </summary>
        public string DomainSid(Int32 index)
        {
            string rString;

            if (index < dwItems)
            {
                // PtrToStructure copies the native entry into m_Trust, including marshalling its
                // string fields into managed strings.
                IntPtr pData = new IntPtr(OffSet(index));
                m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                rString = m_Trust.SDDLSID;
            }
            else
            {
                rString = null;
            }
            return rString;
        }

        /// <summary>
        /// Same lookup as DomainSid, but returns the entry's NetBIOS name, or null when index is at
        /// or past Count.
        /// </summary>
        public string NetbiosDomainName(Int32 index)
        {
            string rString;

            if (index < dwItems)
            {
                IntPtr pData = new IntPtr(OffSet(index));
                m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                rString = m_Trust.NetbiosDomainName;
            }
            else
            {
                rString = null;
            }
            return rString;
        }

        /// <summary>
        /// Entry address is pTrusts plus SizeOf(DS_DOMAIN_TRUSTS) times index. For example, with a
        /// 56-byte struct, index 2 starts 112 bytes past pTrusts.
        /// </summary>
        private long OffSet(Int32 index)
        {
            long rValue;
            if (index < dwItems)
            {
                rValue = this.pTrusts.ToInt64();
                rValue += (Marshal.SizeOf(m_Trust) * index);
            }
            else
            {
                rValue = -1;
            }
            return rValue;
        }

        /// <summary>
        /// Same lookup as NetbiosDomainName, but returns the DNS name.
        /// </summary>
        public string DnsDomainName(Int32 index)
        {
            string rString;

            if (index < dwItems)
            {
                IntPtr pData = new IntPtr(OffSet(index));
                m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                rString = m_Trust.DnsDomainName;
            }
            else
            {
                rString = null;
            }
            return rString;
        }

        /// <summary>
        /// Returns the entry's ParentIndex field as a signed value, or -1 when index is at or past
        /// Count.
        /// </summary>
        public Int32 ParentIndex(Int32 index)
        {
            Int32 rValue;

            if (index < dwItems)
            {
                IntPtr pData = new IntPtr(OffSet(index));
                m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                rValue = (Int32) m_Trust.ParentIndex;
            }
            else
            {
                rValue = -1;
            }
            return rValue;
        }

        public string FindDnsDomainForSID(byte[] pSID)
        {
            /*
             * This routine takes a particular Trust, and matches the
             * SID that is passed in, and returns the DNS Domain Name
             * that goes with that trust, rather than having to enumerate
             */

            IntPtr pString;
            // NOTE: pString will come back as an IntPtr to the FIRST BYTE 
            // OF A STRING.  IT IS NOT A STRUCTURE.  IT IS A STRING!  If 
            // you try to MarshalAs on IntPtr pString, you will receive an error
            // saying that it is not a structure and therefor cannot be
            // Marshaled.

            if (ConvertSidToStringSid(pSID, out pString) > 0)
            {
                // The SID text is copied into a managed string before the native buffer is freed.
                string sString = Marshal.PtrToStringAuto(pString);
                LocalFree(pString);
                // Checks every entry and returns the DNS name of the first one whose string SID is
                // a prefix of the input. For example, a domain SID S-1-5-21-1-2-3 matches the
                // account SID S-1-5-21-1-2-3-1104.
                for (Int32 i = 0; i < dwItems; i++)
                {
                    IntPtr pData = new IntPtr(OffSet(i));
                    m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                    string trustSid = m_Trust.SDDLSID;
                    // An entry with no SID, or with a SID that fails conversion, is skipped and
                    // the search continues.
                    if (trustSid != null && sString.StartsWith(trustSid))
                    {
                        return (m_Trust.DnsDomainName);
                    }
                }
                // No entry matched. Null is also returned below when the input SID cannot be
                // converted.
                return null;
            }
            else
            {
                return null;
            }
        }

        #region Destructors / Disposers
        /// <summary>
        /// Frees the buffer, then tells the GC the finalizer no longer needs to run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the disposing and finalizer paths free only the unmanaged buffer, and the disposed
        /// flag makes any later call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if (pTrusts != IntPtr.Zero)
                {
                    DomainTrusts.NetApiBufferFree(pTrusts);
                }
                pTrusts = IntPtr.Zero;
            }
            disposed = true;
        }

        ~DomainTrusts()
        {
            Dispose(false);
        }
        #endregion Destructors / Disposers

        /// <summary>
        /// Returns the flag set passed to the enumeration, as stored by the constructor.
        /// </summary>
        public TRUST_FLAGS Flags
        {
            get
            {
                return m_TrustFlags;
            }
        }

        /// <summary>
        /// Tests DS_DOMAIN_IN_FOREST in the requested flags, not in the returned entries. The
        /// parameterless constructor never requests that bit, so IsTree returns false for it.
        /// </summary>
        public bool IsTree()
        {
            bool result = false;

            if ((int) (m_TrustFlags & TRUST_FLAGS.DS_DOMAIN_IN_FOREST) > 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the first entry flagged DS_DOMAIN_TREE_ROOT, or -1 when no entry
        /// has it, which includes the case where Count is zero.
        /// </summary>
        public Int32 GetRootIndex()
        {
            Int32 result = -1;

            for (Int32 indx = 0; indx < dwItems; indx++)
            {
                IntPtr pData = new IntPtr(OffSet(indx));
                m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pData, typeof(DS_DOMAIN_TRUSTS));
                if ((m_Trust.Flags & ((UInt32) TRUST_FLAGS.DS_DOMAIN_TREE_ROOT)) > 0)
                {
                    result = indx;
                    break;
                }
            }
            return result;
        }
    }
}
