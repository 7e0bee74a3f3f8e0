namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// Raised by a client handler when its connection has been closed, so the server that owns it
	/// can let it go
	/// </summary>
	/// <param name="handler">The handler whose connection closed</param>
	public delegate void ConnectionClose(IServerClientHandler handler);
}
