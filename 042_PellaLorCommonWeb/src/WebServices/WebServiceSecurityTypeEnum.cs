/*
 * Byte flags that combine freely: secured access is bit 1 and IP restriction is bit 2, so zero
 * means neither.
 */
using System;

namespace PellaLor.Common.Web.WebServices
{
	[Flags]
	public enum WebServiceSecurityTypeEnum : byte
	{
		None = 0x00,
		SecuredAccess = 0x01,
		IPRestrictedAccess = 0x02
	}
}
