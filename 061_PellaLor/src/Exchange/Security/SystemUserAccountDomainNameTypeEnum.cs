using System;
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Security
{

	/// <summary>
	/// Enumeration specifying the type of the domain component of the system user accounts.
	/// </summary>
	[ComVisible(false)]
	public enum SystemUserAccountDomainNameTypeEnum
	{
		/// <summary>
		/// Type of a domain name component value is DNS name
		/// </summary>
		DnsDomainName = 1,

		/// <summary>
		/// Type of a domain name component value is NETBIOS name
		/// </summary>
		NetbiosDomainName = 2,

		/// <summary>
		/// Type of a domain name component value is not specified
		/// </summary>
		DomainName = 3
	}
}
