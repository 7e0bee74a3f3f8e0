using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;


namespace PellaLor.Common.Web.Controls.WebServices
{
	/// <summary>
	/// Flags that can be combined, e.g. 0x03 means secured and IP restricted together.
	/// </summary>
	[Flags]
    public enum WebServiceSecurityTypeEnum : byte
	{
		None = 0x00,
		SecuredAccess	= 0x01,
		IPRestrictedAccess = 0x02,
		/// <summary>
		/// The name the security configuration facade gives <see cref="IPRestrictedAccess"/>.
		/// </summary>
		IP = IPRestrictedAccess,
		/// <summary>
		/// The names the Mail Gateway's web service security tool gives the flags.
		/// </summary>
		SecurityType_None = None,
		SecurityType_SecuredAccess = SecuredAccess,
		SecurityType_IPAccess = IPRestrictedAccess,
		/// <summary>
		/// The name the SMTP edition's web service handler gives <see cref="IPRestrictedAccess"/>.
		/// </summary>
		AllowIpAddress = IPRestrictedAccess,
		/// <summary>
		/// The names the SMTP edition's web service security tool gives the flags.
		/// </summary>
		Open = None,
		Secured = SecuredAccess,
		IPChecked = IPRestrictedAccess,
		/// <summary>
		/// The name the SMTP edition's web services' security attributes give <see cref="SecuredAccess"/>: the
		/// token of their SOAP request is checked.
		/// </summary>
		Soap = SecuredAccess
    }
}
