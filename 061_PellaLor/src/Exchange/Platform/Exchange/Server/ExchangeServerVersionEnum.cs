/*
 * Lists Exchange Server versions as byte values.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace PellaLor.Exchange.Platform.Exchange.Server
{
	/// <summary>
	/// Enumeration for Exchange Server
	/// </summary>
	[ComVisible(false)]
	public enum ExchangeServerVersionEnum : byte
	{
		/// <summary>
		/// Numbering starts at 1, so a zero byte matches no member; Exchange2000 is 2 and
		/// Exchange2019 is 8.
		/// </summary>
		Unknown = 1,
		Exchange2000,
		Exchange2003,
		Exchange2007,
		Exchange2010,
		Exchange2013,
		Exchange2016,
		Exchange2019,
	}
}
