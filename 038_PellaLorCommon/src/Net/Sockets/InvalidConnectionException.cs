using System;

namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// The peer of an accepted connection is gone before the server could answer it
	/// </summary>
	[Serializable]
	public class InvalidConnectionException : Exception
	{
		public InvalidConnectionException()
			: base("The connection is no longer valid")
		{
		}
	}
}
