/*
 * Gathers Windows account and domain names for installation code. GetAdministratorsGroupName
 * passes a fixed SID byte array to advapi32 LookupAccountSid and returns the account name it
 * resolves to, retrying once with larger buffers if the first call reports that its buffer was too
 * small. GetDomainList merges domain names from three sources into one array: the WinNT provider's
 * children, an LDAP search for domain objects, and a DomainTrusts enumeration. Names are checked
 * case-insensitively so a name already in the list is not added again by a later source. Each
 * source has its own try/catch, so one failing source does not drop the names found by the others.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;
using PellaLor.Enterprise.Tools.Network;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// Contains functions from the installation helper that needs to be available
	/// in the neutral part of the installation or after the new component has been installed
	/// </summary>
	public class InstallHelperProxy
	{
		/// <summary>
		/// Members count up from 1, so SidTypeGroup is 2 and SidTypeComputer is 9; the value
		/// LookupAccountSid writes here is not read afterwards.
		/// </summary>
		private enum SID_NAME_USE
		{
			SidTypeUser = 1,
			SidTypeGroup,
			SidTypeDomain,
			SidTypeAlias,
			SidTypeWellKnownGroup,
			SidTypeDeletedAccount,
			SidTypeInvalid,
			SidTypeUnknown,
			SidTypeComputer
		};

		/// <summary>
		/// SetLastError = true lets Marshal.GetLastWin32Error read this call's error code after it
		/// returns false.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private bool LookupAccountSid(
			string lpSystemName,
			[MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
			System.Text.StringBuilder lpName,
			ref uint cchName,
			System.Text.StringBuilder ReferencedDomainName,
			ref uint cchReferencedDomainName,
			out SID_NAME_USE peUse
			);


		//Const declarations from WINERROR.H
		private const int NO_ERROR = 0;
		/// <summary>
		/// This is the only error code that leads to a second lookup.
		/// </summary>
		private const int ERROR_INSUFFICIENT_BUFFER = 122;

		//from winnt.h
		private const int SECURITY_NT_AUTHORITY = 5;
		private const int SECURITY_BUILTIN_DOMAIN_RID = 32;
		private const int DOMAIN_ALIAS_RID_ADMINS = 544;
		
		//see http://msdn2.microsoft.com/en-us/library/aa772488.aspx for more ADS_USER_FLAG_ENUM flags
		private const long ADS_UF_DONT_EXPIRE_PASSWD = 0x00010000;

		/// <summary>
		/// Get administrators group name
		/// </summary>
		/// <returns></returns>
		public string GetAdministratorsGroupName()
		{
			try 
			{
                byte[] BuiltinAdministratorsSid = new byte[] {01,02,00,00,00,00,00,05,
					                                          SECURITY_BUILTIN_DOMAIN_RID,00,00,00,
					                                          SECURITY_BUILTIN_DOMAIN_RID,02,00,00};

				// Each count starts as its builder's default capacity, so a longer name makes the
				// first call fail with ERROR_INSUFFICIENT_BUFFER and write the needed sizes back
				// into cchName and cchReferencedDomainName.
				StringBuilder name = new StringBuilder();
				uint cchName = (uint)name.Capacity;
				StringBuilder referencedDomainName = new StringBuilder();
				uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
				SID_NAME_USE sidUse;

				int err = NO_ERROR; 
				if(!LookupAccountSid(null, BuiltinAdministratorsSid, name, ref cchName, referencedDomainName, 
					ref cchReferencedDomainName, out sidUse))
				{
					err = Marshal.GetLastWin32Error();
					if(err == ERROR_INSUFFICIENT_BUFFER)
					{
						// The builders grow to the reported sizes before the single retry; if the
						// retry fails for any reason, err is set and the method returns an empty
						// string.
						name.EnsureCapacity((int)cchName);
						referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
						err = NO_ERROR;
						if(!LookupAccountSid(null, BuiltinAdministratorsSid, name, ref cchName, referencedDomainName, 
							ref cchReferencedDomainName, out sidUse))
							err = Marshal.GetLastWin32Error();
					}
				}
				// Only the account name is returned; the domain name and sidUse are not used.
				if (err == NO_ERROR)
				{
					return name.ToString();
				}
				else
					return "";
			}
			catch
			{
				// Any exception also gives an empty string, so callers never see an exception from
				// this method.
				return "";
			}
		}

		public string[] GetDomainList()
		{
			// ListComparer holds lowercase copies of what List holds, so the checks ignore case
			// while List keeps the first casing seen; for example "CORP" followed by "corp" keeps
			// only "CORP".
			ArrayList ListComparer = new ArrayList();
			ArrayList List = new ArrayList();
			try 
			{
				using(DirectoryEntry entry = new DirectoryEntry("WinNT:"))
				{
					foreach(DirectoryEntry e in entry.Children)
					{
						List.Add(e.Name); // namespace
						ListComparer.Add(e.Name.ToLower());
					}
				}
			}
			catch
			{
			}

			// check public serving domain reference
			try 
			{
				// A DirectorySearcher given only a filter searches from its default root, and only
				// the "name" values of each result are collected.
				using(DirectoryEntry entryDomain = new DirectoryEntry("LDAP://ROOTDSE"))
				using(DirectorySearcher searcher = new DirectorySearcher("objectCategory=Domain"))
				using(SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult result in results)
					{ // domain
						// block with using statement throw exception
						ResultPropertyCollection propCollection = result.Properties;
						foreach (object propName in propCollection["name"])
						{ // "dnsroot", "name"
							string s = propName.ToString();
							if (!ListComparer.Contains(s.ToLower()))
							{
								List.Add(s);
								ListComparer.Add(s.ToLower());
							}
						}
					}
				}
			}
			catch
			{
			}

			// enum trusted (other then local in forest) domains from OS
			try
			{
				// For each trust index both the DNS name and the NetBIOS name are checked
				// separately, so one trust can add two entries.
				using(DomainTrusts dt = new DomainTrusts())
				{
					for(int i=0, count = (int)dt.Count; i!=count; i++)
					{
						string s = dt.DnsDomainName(i);
						if (!ListComparer.Contains(s.ToLower()))
						{
							List.Add(s);
							ListComparer.Add(s.ToLower());
						}
						s = dt.NetbiosDomainName(i);
						if (!ListComparer.Contains(s.ToLower()))
						{
							List.Add(s);
							ListComparer.Add(s.ToLower());
						}
					}
				}
			}
			catch
			{
			}

			// Names appear in source order (WinNT, then LDAP, then trusts), and the array is empty
			// if every source fails.
			return List.ToArray(typeof(string)) as string[];
		}
	}
}
