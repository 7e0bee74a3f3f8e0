/*
 * Exchange Server releases numbered in release order; Unknown is 1, so the default value 0 matches
 * no member.
 */
using System.Runtime.InteropServices;


namespace PellaLor.Exchange.Platform.Exchange.Server
{
	/// <summary>
	/// 稼動しているか、もしくはインストールされたExchange Serverのバージョン
	/// </summary>
	[ComVisible(false)]
	public enum ExchangeServerVersionEnum : byte
	{
		Unknown = 1,
		Exchange2000 = 2,
		Exchange2003 = 3,
		Exchange2007 = 4,
		Exchange2010 = 5,
		Exchange2013 = 6,
		Exchange2016 = 7,
		Exchange2019 = 8
	}
}
