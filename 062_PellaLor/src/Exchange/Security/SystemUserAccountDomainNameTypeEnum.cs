using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Security
{
	/// <summary>
	/// システムユーザアカウントのドメイン名の種類
	/// </summary>
	[ComVisible(false)]
	public enum SystemUserAccountDomainNameTypeEnum
	{
		/// <summary>
		/// DNSドメイン名(たとえば domain.example.local)
		/// </summary>
		DnsDomainName = 1,

		/// <summary>
		/// NETBIOSドメイン名(たとえば DOMAIN)
		/// </summary>
		NetbiosDomainName = 2,

		/// <summary>
		/// ドメイン名
		/// </summary>
		DomainName = 3,
	}
}
