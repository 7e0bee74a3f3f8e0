namespace PellaLor.Common.Net.Sockets.SSL
{
	/// <summary>
	/// The transport security of a socket: none, TLS after STARTTLS (explicit) or TLS from the first byte (implicit)
	/// </summary>
	public enum SSLSecurityTypeEnum : byte
	{
		None = 0,
		Explicit = 1,
		Implicit = 2,
	}
}
