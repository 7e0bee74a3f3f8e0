using System;

namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// The interface for handling TCP/IP information
	/// </summary>
	public interface IServerClientHandler : IDisposable
	{
		/// <summary>
		/// Start the reading mode
		/// </summary>
		void StartRead();
		/// <summary>
		/// Timeout for sending information
		/// </summary>
		int SendTimeout{set; get;}
		/// <summary>
		/// Timeout for receiving information
		/// </summary>
		int ReceiveTimeout{set; get;}

		/// <summary>
		/// Event raised upon connection close
		/// </summary>
		ConnectionClose OnConnectionClose{set; get;}
	}
}
