/*
 * Byte-backed enums naming the default IP access policy and the local-versus-public access scope.
 */
using System.Net.Sockets;

namespace PellaLor.Common.Webserver
{
	internal enum SecurityIPAccessTypeEnum: byte
	{
		DefaultGrantedAccess = 0,
		DefaultDeniedAccess
	}

	internal enum SecurityGenericAccessTypeEnum: byte
	{
		OnlyLocalAllowed = 0,
		PublicAccess
	}
}
