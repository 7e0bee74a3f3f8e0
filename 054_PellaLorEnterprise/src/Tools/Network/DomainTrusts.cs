using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// Summary description for DomainTrusts.
	/// </summary>
	public class DomainTrusts : IDisposable
	{

		[DllImport("NetAPI32.dll", CharSet=CharSet.Unicode)]
		/*DWORD DsGetDcName(LPCTSTR ComputerName,LPCTSTR DomainName,GUID *DomainGuid,LPCTSTR SiteName,ULONG Flags,	PDOMAIN_CONTROLLER_INFO *pBuf);*/
		public static extern uint DsGetDcName([MarshalAs(UnmanagedType.LPTStr)] string ComputerName,[MarshalAs(UnmanagedType.LPTStr)] string DomainName,[MarshalAs(UnmanagedType.Struct)] ref Guid DomainGuid, [MarshalAs(UnmanagedType.LPTStr)] string SiteName, uint Flags, out IntPtr pBuf);

		[DllImport("NetAPI32.dll", CharSet=CharSet.Unicode)]
		/*DWORD DsEnumerateDomainTrusts(LPTSTR ServerName, ULONG Flags, PDS_DOMAIN_TRUSTS *Domains,PULONG DomainCount);*/
		public static extern uint DsEnumerateDomainTrusts([MarshalAs(UnmanagedType.LPTStr)] string ComputerName, [MarshalAs(UnmanagedType.U4)] uint Flags, out IntPtr pBuf, out uint dwItems);


		[DllImport("NetAPI32.dll", CharSet=CharSet.Unicode)]
		/*DWORD NetApiBufferFree(LPVOID Buffer);*/
		public static extern uint NetApiBufferFree(IntPtr buf);

		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern uint ConvertSidToStringSid(IntPtr pSID,out IntPtr strSID);

		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern uint ConvertSidToStringSid(byte[] pSID, out IntPtr strSID);

		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
		public static extern uint ConvertStringSidToSid(string strSID, out IntPtr pSID);

		[DllImport("kernel32.dll")]
		public static extern uint LocalFree(IntPtr pHandle);

		[DllImport("Advapi32.dll")]
		public static extern uint GetLengthSid(IntPtr pSid);


		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct DS_DOMAIN_TRUSTS
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string NetbiosDomainName;
			[MarshalAs(UnmanagedType.LPWStr)] public string DnsDomainName;
			[MarshalAs(UnmanagedType.U4)] public uint Flags;
			[MarshalAs(UnmanagedType.U4)] public uint ParentIndex;
			[MarshalAs(UnmanagedType.U4)] public uint TrustType;
			[MarshalAs(UnmanagedType.U4)] public uint TrustAttributes;
			public IntPtr DomainSid;
			[MarshalAs(UnmanagedType.Struct)] public System.Guid DomainGuid;



			/// <summary>
			/// Returns the Domain SID as a string
			/// </summary>
			public string SDDLSID
			{
				get
				{
					// A zero DomainSid means the entry has no SID, and the property returns null.
					if (DomainSid != IntPtr.Zero)
					{
					string _str;
					IntPtr _sid;
						// A nonzero result means success. The string comes from LocalAlloc, so it
						// is copied into a managed string before LocalFree releases it.
						if (ConvertSidToStringSid(DomainSid,out _sid) > 0)
						{
							_str = Marshal.PtrToStringAuto(_sid);
							LocalFree(_sid);
							return _str;
						}
						else
							return null;
					}
					else
						return null;
				}
			}

		} /*DS_DOMAIN_TRUSTS*/



		public enum TRUST_FLAGS
		/*
		https://msdn.microsoft.com/en-us/library/cc703950.aspx
		DS_DOMAIN_FLAGS;  for DsEnumerateDomainTrusts is a 42. 

		
		1. DS_DOMAIN_IN_FOREST - the domain is a member of the forest where the queried DC resides.
		2. DS_DOMAIN_DIRECT_OUTBOUND - the DC being queried has a direct trust with the domain and this domain is considered an "outbound trust"
		3. DS_DOMAIN_TREE_ROOT -  this domain is the root of a tree in its forest.
		4. DS_DOMAIN_PRIMARY - this domain is the primary domain of the DC being queried. The trust type is TRUST_TYPE_DOWNLEVEL.
		5. DS_DOMAIN_NATIVE_MODE -Active Directory domains.
		6. DS_DOMAIN_DIRECT_INBOUND - the DC being queried has a direct trust with the domain and this domain is considered an "inbound trust" value can ge combined with dwFlags
		*/
		{
			DS_DOMAIN_IN_FOREST=0x0001,
			DS_DOMAIN_DIRECT_OUTBOUND=0x0002,
			DS_DOMAIN_TREE_ROOT=0x0004,
			DS_DOMAIN_PRIMARY=0x0008,
			DS_DOMAIN_NATIVE_MODE=0x0010,
			DS_DOMAIN_DIRECT_INBOUND=0x0020
		}; /*Fields*/ 


		private IntPtr pTrusts;
		private uint ErrorNumber;
		private uint dwItems = 0;
		private DS_DOMAIN_TRUSTS m_Trust;

		public DomainTrusts()
		{
			// Direct inbound, direct outbound and primary domains are asked for. A null server
			// name queries the local computer.
			uint flags = Convert.ToUInt32(TRUST_FLAGS.DS_DOMAIN_DIRECT_INBOUND | TRUST_FLAGS.DS_DOMAIN_DIRECT_OUTBOUND | TRUST_FLAGS.DS_DOMAIN_PRIMARY);
			// The native buffer in pTrusts belongs to this instance. Every accessor reads from it
			// until Dispose releases it with NetApiBufferFree.
			ErrorNumber = DsEnumerateDomainTrusts(null, flags, out pTrusts, out dwItems);
			if ( ErrorNumber != 0)
				throw new ApplicationException("Error Enumerating Trusts");
			// Stores the flags used for the query, not the flags of any returned domain. Flags and
			// IsTree report what was asked for.
			m_TrustFlags = (TRUST_FLAGS)(int)flags;
		}

		public DomainTrusts(string Server, uint flags)
		{
			if (pTrusts.ToInt32() > 0)
			{
				DomainTrusts.NetApiBufferFree(pTrusts);
				pTrusts = IntPtr.Zero;
				dwItems = 0;
			}
			ErrorNumber = DsEnumerateDomainTrusts(Server, flags, out pTrusts, out dwItems);
			if ( ErrorNumber != 0)
				throw new ApplicationException("Error Enumerating Trusts");
			m_TrustFlags = (TRUST_FLAGS)(int)flags;
		}
		public uint Count
		{
			get{return dwItems;}
		}

		public string DomainSid(int index)
		{
			if (index < dwItems)
			{
				// Each accessor copies the entry again into m_Trust. Nothing is cached between
				// calls.
				IntPtr _ps = new IntPtr(OffSet(index));
				m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
				return m_Trust.SDDLSID;
			}
			return null;
		}

		public string NetbiosDomainName(int index)
		{
			if (index < dwItems)
			{
				IntPtr _ps = new IntPtr(OffSet(index));
				m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
				return m_Trust.NetbiosDomainName;
			}
			return null;		}

		/// <summary>
		/// Entries lie back to back in the buffer. With a struct size of S, entry 2 starts at the
		/// buffer address plus 2S. Returns -1 when index is not below Count.
		/// </summary>
		private long OffSet(int index)
		{
			if (index < dwItems)
			{
				long _offset = pTrusts.ToInt64();
				_offset += Marshal.SizeOf(m_Trust) * index;
				return _offset;
			}
			else
				return -1;
		}

		public string DnsDomainName(int index)
		{
			if (index < dwItems)
			{
				IntPtr _ps = new IntPtr(OffSet(index));
				m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
				return m_Trust.DnsDomainName;
			}
			return null;
		}

		/// <summary>
		/// ParentIndex refers to another position in this same list. Returns -1 when index is out
		/// of range.
		/// </summary>
		public int ParentIndex(int index)
		{
			if (index < dwItems)
			{
				IntPtr _ps = new IntPtr(OffSet(index));
				m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
				return (int)m_Trust.ParentIndex;
			}
			else
				return -1;
		}

		/// <summary>
		/// The binary SID is turned into string form so it can be prefix-matched against each
		/// domain SID string. The first match in enumeration order wins. Returns null if the
		/// conversion fails or no domain matches.
		/// </summary>
		public string FindDnsDomainForSID(byte[] pSID)
		{
			string _sidstr;
			IntPtr _sid;


			if (ConvertSidToStringSid(pSID, out _sid) > 0)
			{
				_sidstr = Marshal.PtrToStringAuto(_sid);
				LocalFree(_sid);
				for (int xi=0; xi<dwItems;xi++)
				{
					IntPtr _ps = new IntPtr(OffSet(xi));
					m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
					if (m_Trust.SDDLSID != null && _sidstr.StartsWith(m_Trust.SDDLSID))
						return m_Trust.DnsDomainName;
				}
				return null;
			}
			else
				return null;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose (true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) 
		{
			if(!this.disposed) 
			{
				// The disposed flag ensures the buffer is freed at most once, whether Dispose or
				// the finalizer runs first.
				if(this.pTrusts != IntPtr.Zero) 
				{
					// Release the memory that was allocated by DsEnumerateDomainTrusts.
					DomainTrusts.NetApiBufferFree(this.pTrusts);
				}
				pTrusts = IntPtr.Zero;
			}
			disposed = true;         
		}
		~DomainTrusts()      
		{
			Dispose(false);
		}

		#endregion
	
		private bool disposed;
		#region Flags

		private TRUST_FLAGS m_TrustFlags;

		/// <summary>
		/// DS_DOMAIN_ fields for trusts.
		/// DS_DOMAIN_IN_FOREST The domain is a member of the forest where the queried DC resides.
		/// DS_DOMAIN_DIRECT_OUTBOUND - The DC being queried has a direct trust with the domain and this domain is considered an "outbound trust".
		/// DS_DOMAIN_TREE_ROOT - The domain is the root of a tree in its forest.
		/// DS_DOMAIN_PRIMARY - This domain is the primary domain of the DC being queried. The trust type is TRUST_TYPE_DOWNLEVEL.
		/// DS_DOMAIN_NATIVE_MODE - The primary domain of the DC being queried is in Active Directory domain native mode.
		/// DS_DOMAIN_DIRECT_INBOUND - The DC being queried has a direct trust with the domain and this domain is considered an "inbound trust". 
		/// </summary>
		public TRUST_FLAGS Flags
		{
			get
			{
				return m_TrustFlags;
			}
		}

		public bool IsTree()
		{
			// Tests the query flags, not any entry's flags. The default constructor never sets
			// DS_DOMAIN_IN_FOREST, so this is false for it.
			bool result = false;
			// Check the trust lags
			if (((int)m_TrustFlags & (int)TRUST_FLAGS.DS_DOMAIN_IN_FOREST) > 0)
				result = true;
			else
				result = false;
			return result;
		}


		#endregion

		public int GetRootIndex()
		{
			int _return = -1;
			for (int xi=0; xi<dwItems;xi++)
			{
				IntPtr _ps = new IntPtr(OffSet(xi));
				m_Trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure (_ps, typeof (DS_DOMAIN_TRUSTS));
				// Checks each entry's own Flags. Returns the first tree root found, or -1 if there
				// is none or the list is empty.
				if ((m_Trust.Flags & (uint)TRUST_FLAGS.DS_DOMAIN_TREE_ROOT) > 0)
				{
					_return = xi;
					break;
				}
			}
			return _return;
		}
	}
}
