using System;

namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// Base of the product's event driven sockets: reads and writes are started by the owner and
	/// reported back through the events
	/// </summary>
	public abstract class SecureSocketBase : IDisposable
	{
		#region Delegates
		/// <summary>
		/// The connection has been closed
		/// </summary>
		public delegate void OnSocketClose();

		/// <summary>
		/// A read or write failed
		/// </summary>
		public delegate void OnSocketError(Exception ex);

		/// <summary>
		/// The peer sent nothing within the receive timeout
		/// </summary>
		public delegate void OnSocketTimeout();

		/// <summary>
		/// Data has been read; a length of -1 tells that the peer closed the connection
		/// </summary>
		public delegate void OnSocketDataRead(byte[] buffer, int offset, int length);

		/// <summary>
		/// An asynchronous write has been completed
		/// </summary>
		public delegate void OnSocketDataWritten();
		#endregion Delegates

		#region Events
		public event OnSocketClose OnClose;
		public event OnSocketError OnError;
		public event OnSocketTimeout OnTimeout;
		public event OnSocketDataRead OnDataRead;
		public event OnSocketDataWritten OnDataWritten;
		#endregion Events

		#region Event raisers
		protected void RaiseClose()
		{
			OnSocketClose handler = OnClose;
			if (handler != null)
			{
				handler();
			}
		}

		protected void RaiseError(Exception ex)
		{
			OnSocketError handler = OnError;
			if (handler != null)
			{
				handler(ex);
			}
		}

		protected void RaiseTimeout()
		{
			OnSocketTimeout handler = OnTimeout;
			if (handler != null)
			{
				handler();
			}
			else
			{
				RaiseError(new TimeoutException());
			}
		}

		protected void RaiseDataRead(byte[] buffer, int offset, int length)
		{
			OnSocketDataRead handler = OnDataRead;
			if (handler != null)
			{
				handler(buffer, offset, length);
			}
		}

		protected void RaiseDataWritten()
		{
			OnSocketDataWritten handler = OnDataWritten;
			if (handler != null)
			{
				handler();
			}
		}
		#endregion Event raisers

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			OnClose = null;
			OnError = null;
			OnTimeout = null;
			OnDataRead = null;
			OnDataWritten = null;
		}
		#endregion IDisposable Members
	}
}
