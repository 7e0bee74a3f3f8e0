/*
 * Wraps a System.Net.Sockets.Socket in a component that keeps its own integer state and reports
 * most socket failures as integer codes stored in __Global.LastNetError. Calls made in the wrong
 * state, and bad addresses, throw EElSocketError instead. Connect picks a SOCKS proxy, an HTTP
 * CONNECT tunnel or a direct connection. The proxy paths first connect to the proxy by briefly
 * swapping the remote address and port, then run their handshake through SocksSendReceive. Any
 * bytes read past the proxy reply are pushed into the receive buffer with ReturnData. Receive
 * serves that buffer before it reads the socket, and Send and Receive can hold traffic to a
 * per-second byte quota that DoAfterConnect resets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.InteropServices;

using SBUtils;

namespace SBSocket
{
	/// <summary>
	/// The TElSocket component provides the implementation of the sockets API.
	/// </summary>
	[ToolboxItem(true)]
	public class TElSocket : TSBControlBase
	{
		#region Constants

		// socket states
		private const int cssClosed = 0;
		/// <summary>
		/// Init takes a socket from Closed through ConnectionInProgress to Unassigned once it
		/// exists. Bind gives Bound, Listen gives Listening, and a finished connect or Accept gives
		/// Connected. StartAsyncConnect leaves the state at Connecting until
		/// OnSocketConnectCallback sets Connected.
		/// </summary>
		private const int cssConnectionInProgress = 1;
		private const int cssUnassigned = 2;
		private const int cssBound = 3;
		private const int cssConnected = 4;
		private const int cssListening = 5;
		private const int cssConnecting = 6;

		// socket types
		private const int stStream = 0;
		/// <summary>
		/// Init maps 0 to a stream socket and 1 to a datagram socket. CanReceive and CanSend skip
		/// their Connected check whenever FSktType is not 0.
		/// </summary>
		private const int stDataGram = 1;

		// bandwidth policy
		private const int bpPredictive = 1;

		// error codes
		private const int cse_WrongSocketState = 96258;
		/// <summary>
		/// Passed as the code argument of EElSocketError.
		/// </summary>
		private const int cse_NotASocket = 96259;
		private const int cse_InvalidAddress = 96260;
		private const int cse_IPv6AddressWithIPv4Socket = 96262;

		// winsock error codes
		private const int WSAEWOULDBLOCK = 10035;
		/// <summary>
		/// Compared against SocketException.ErrorCode. StartAsyncConnect treats WOULDBLOCK,
		/// INPROGRESS and ISCONN as not failed, Bind retries on ADDRINUSE inside a port range, and
		/// AsyncConnectEx returns TIMEDOUT when its wait ends without a connection.
		/// </summary>
		private const int WSAEINPROGRESS = 10036;
		private const int WSAEADDRINUSE = 10048;
		private const int WSAEISCONN = 10056;
		private const int WSAETIMEDOUT = 10060;

		// secondary socket event results
		private const int SecConnWriteDataPending = 0;
		/// <summary>
		/// Values passed to the SecEvent handler of AsyncConnectEx to say what the secondary socket
		/// has pending.
		/// </summary>
		private const int SecConnReadWriteDataPending = 1;
		private const int SecConnReadDataPending = 2;

		/// <summary>
		/// The arguments are the numeric state and the name of the method that refused to run.
		/// </summary>
		private const string SWrongSocketState = "Wrong socket state {0} in {1}";

		#endregion

		#region Constructors and destructors

		/// <summary>
		/// Creates an instance of the <c>TElSocket</c> class. 
		/// </summary>
		public TElSocket(System.ComponentModel.Component Owner)
		{
			FSocket = null;
			FUseIPv6 = false;
			FUsingIPv6 = false;
			FSktType = 0;
			FState = 0;
			// Receive fills this 16384-byte buffer whenever a request is no larger than it. Larger
			// requests read straight into the caller's array.
			SBUtils.__Global.SetLength(ref FBuffer, 16384);
			// SocksConnect runs its SOCKS5 branch when this is 1 and its SOCKS4 branch for any
			// other value.
			FSocksVersion = 1;
			FProxyResult = 0;
			// The binding object belongs to this socket; SetLocalBinding copies values into it
			// with Assign rather than replacing it.
			FLocalBinding = new TElSocketBinding();
			// Value 1 is bpPredictive, so throttling takes effect as soon as a speed limit above
			// zero is set.
			FBandwidthPolicy = 1;
		}
		
		public TElSocket() : this(null)
		{}

		#endregion

		#region Overloaded methods

		/// <summary>
		/// Only an explicit dispose closes the socket, and it does so gracefully with Shutdown
		/// before Close. FDisposed makes repeated calls do nothing, and the finally block runs
		/// base.Dispose even when Close throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if ( this != null)
							this.Close(false);
						System.GC.SuppressFinalize(this);
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion

		#region Public methods ...

		/// <summary>
		/// Forced skips Shutdown and closes the handle at once. Without it, Shutdown(Both) ends
		/// both directions first, and any exception it raises is ignored. Bytes still unread in
		/// FBuffer are dropped in either case.
		/// </summary>
		public void Close( bool Forced )
		{
			if (FSocket != null)
			{
				FBufStart = 0;
				FBufLen = 0;
				if (!Forced)
				{
					try
					{
						FSocket.Shutdown(SocketShutdown.Both);
					}
					catch
					{}
				}

				FSocket.Close();
				FSocket = null;
				FUsingIPv6 = false;
				FState = cssClosed;
			}
			else if (FState == cssConnectionInProgress)
			{
				// With no socket but a connection setup under way, the request is recorded in
				// CloseRequest and the state goes back to Closed.
				CloseRequest = true;
				FState = cssClosed;
			}
		}

		/// <summary>
		/// Connects to Address:Port with a blocking Socket.Connect. Returns 0 on success, otherwise
		/// the socket error code, which is also left in LastNetError. Throws EElSocketError for a
		/// wrong state, an address that does not resolve, an IPv4 address on an IPv6 socket, or a
		/// failure to create the socket.
		/// </summary>
		public int AsyncConnect( int Timeout)
		{
			FProxyResult = 0;
			System.Net.IPAddress IP;
			bool UseIPv6;
			int connRes;

			if ((FState != cssClosed) && (FState != cssUnassigned) && (FState != cssBound))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State, "AsyncConnect"), cse_WrongSocketState, 0);
			}

			// An existing socket fixes the address family. Without one, IPv6 is wanted only when
			// the OS supports it and UseIPv6 is set.
			if (FSocket != null)
			{
				UseIPv6 = FUsingIPv6;
			}
			else
			{
				UseIPv6 = (Socket.OSSupportsIPv6 && FUseIPv6);
			}

			IP = __Global.ResolveHostName(this.Address, UseIPv6);
			if (IP == null)
				throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);

			// An IPv4 target always leads to an IPv4 socket. For example, with UseIPv6 set and no
			// socket, a name that resolves to an IPv4 address clears UseIPv6, so Init creates an
			// InterNetwork socket. An existing IPv6 socket cannot take an IPv4 address and throws
			// instead.
			if (IP.AddressFamily == AddressFamily.InterNetwork)
			{
				if (FUsingIPv6 == false)
					UseIPv6 = false;
				else
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", cse_IPv6AddressWithIPv4Socket, 0);
			}
				
			if (FSocket == null)
			{
				// Forces the stream type. SetSocketType allows a change only while the state is
				// cssClosed, and setting the same value is always allowed.
				SocketType = 0;
				if (Init(UseIPv6) != 0)
				{
					throw new EElSocketError("Not a socket", cse_NotASocket, 0);
				}
			}

			// A configured local interface is bound before connecting, unless the socket is
			// already Bound. A bind failure returns its error code here without trying to connect.
			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0))
				if (FState != cssBound)
					connRes = Bind(true);
				else
					connRes = 0;
			else
				connRes = 0;

			if (connRes != 0)
				return connRes;

			try
			{
				// client connection and autobinding
				FSocket.Connect(new IPEndPoint(IP, Port));

				// Records the local endpoint that the OS chose during Connect.
				FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;

				connRes = 0;
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				connRes = __Global.LastNetError;
			}
			catch (Exception)
			{
				__Global.LastNetError = -1;
				connRes = -1;
			}

			if (connRes == 0)
				FState = cssConnected;

			// DoAfterConnect starts new throttling windows, so quotas count from the moment of
			// connection.
			if (FState == cssConnected)
				DoAfterConnect();

			return connRes;
		}

		public static void FinalizeWinSock()
		{
		}

		public static void InitializeWinSock()
		{
		}

		/// <summary>
		/// Returns the text form of the address that ResolveHostName picks for Host.
		/// </summary>
		public static string IPFromHost(string Host, bool UseIPv6)
		{	
			System.Net.IPAddress ip = __Global.ResolveHostName(Host, UseIPv6);
			return ip.ToString();
		}

		/// <summary>
		/// Returns 0 with Received set to the number of bytes copied into Data, or an error code
		/// with Received set to 0. Unread bytes in FBuffer[FBufStart..FBufLen) are served first
		/// without touching the socket. Otherwise the socket is read, either straight into Data or
		/// into FBuffer, which a recursive call then serves. Throws unless the state is Connected.
		/// </summary>
		public int Receive(ref byte[] Data, int DataLen, ref int Received)
		{
			int retVal = 0;
			int allowedtosend;
			int curtick;

			if (State != cssConnected)
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Receive"), cse_WrongSocketState, 0);
			}	

			// For example, with FBufStart 0, FBufLen 100 and DataLen 30, Received is 30 and
			// FBufStart moves to 30. A following call with DataLen 100 gets the other 70 bytes and
			// resets both indices to 0.
			if (FBufLen > FBufStart)
			{
				retVal = 0;
				if (FBufLen - FBufStart > DataLen)
				{
					Received = DataLen;
				}
				else 
				{
					Received = FBufLen - FBufStart;
				}

				SBUtils.__Global.Move(FBuffer, FBufStart, Data, 0, Received);

				if (Received < FBufLen - FBufStart)
				{
					FBufStart = FBufStart + Received;
				}
				else
				{
					FBufStart = 0;
					FBufLen = 0;
				}
			}
			else
			{
				// Throttling uses windows of 1000 ms. Once a window has passed, the counter resets
				// and up to min(DataLen, limit) is allowed. Inside a window only the rest of the
				// quota is allowed, and the thread sleeps in steps of 100 ms while none is left.
				// For example, with a limit of 1000, 800 bytes already counted 400 ms ago, and
				// DataLen 500, the allowance is 200.
				if (FIncomingSpeedLimit > 0)
				{
					if (FBandwidthPolicy == bpPredictive)
					{
						allowedtosend = 0;
						
						curtick = SBUtils.__Global.GetTickCount();
						while (true)
						{
							if (SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)curtick) >= 1000)
							{
								FblLastRecvSize = 0;
								allowedtosend = (int) SBUtils.__Global.Min(DataLen, FIncomingSpeedLimit);
								FblLastRecvTime = curtick;
								break;
							}
							else
							{
								allowedtosend = (int) SBUtils.__Global.Min(DataLen, FIncomingSpeedLimit - FblLastRecvSize);
								if (allowedtosend <= 0)
								{
									System.Threading.Thread.Sleep(100);
									curtick = SBUtils.__Global.GetTickCount();
								}
								else
								{
									break;
								}
							}
						}
					}
					else
					{
						allowedtosend = DataLen;
					}
				}
				else
				{
					allowedtosend = DataLen;
				}

				try
				{
					// Requests larger than FBuffer skip the buffer. The read is cut to
					// Socket.Available, so Received can be smaller than the allowance.
					if (allowedtosend > FBuffer.Length)
					{
						allowedtosend = (int) SBUtils.__Global.Min(FSocket.Available, allowedtosend);
						retVal = FSocket.Receive(Data, allowedtosend, System.Net.Sockets.SocketFlags.None);
						FblLastRecvSize = FblLastRecvSize + retVal;
					}
					else
					{
						// Without a speed limit the whole buffer is filled, whatever DataLen is.
						// Bytes beyond DataLen stay buffered for later calls.
						if (FIncomingSpeedLimit == 0)
						{
							allowedtosend = FBuffer.Length;
						}
						retVal = FSocket.Receive(FBuffer, allowedtosend, System.Net.Sockets.SocketFlags.None);
						FblLastRecvSize = FblLastRecvSize + retVal;

						// The recursive call serves the newly filled buffer through the first
						// branch.
						FBufLen = retVal;
						if (FBufLen > 0)
						{
							Receive(ref Data, DataLen, ref Received);
						}
						else
						{
							// Socket.Receive returns 0 when the peer has shut down its side. This
							// is reported as success with Received at 0.
							Received = 0;
						}

						return 0;
					}
				}
				catch (SocketException e)
				{
					Received = 0;
					__Global.LastNetError = e.ErrorCode;
					retVal = -1;
				}
				catch (Exception)
				{
					Received = 0;
					retVal = -1;
				}

				// -1 only marks a failure here; the caller gets the code from LastNetError
				// instead.
				if (retVal == -1)
				{
					Received = 0;
					retVal = __Global.LastNetError;
				}
				else
				{
					Received = retVal;
					retVal = 0;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Sends one chunk and returns 0 with Sent set, or an error code with Sent at 0. Sent can
		/// be less than Len when throttled or when the socket takes fewer bytes, so callers loop
		/// over what remains. Throttling works the same way as in Receive, using the sent-side
		/// counters.
		/// </summary>
		public int Send(byte[] Data, int Start, int Len, ref int Sent)
		{
			int allowedtosend;
			int retVal;
			int curtick;
			int toSend;

			if (State != cssConnected)
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Send"), cse_WrongSocketState, 0);
			}

			toSend = Len;

			if (FOutgoingSpeedLimit > 0)
			{
				if (FBandwidthPolicy == bpPredictive)
				{
					allowedtosend = 0;
						
					curtick = SBUtils.__Global.GetTickCount();
					while (true)
					{
						if (SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)curtick) >= 1000)
						{
							FblLastSentSize = 0;
							allowedtosend = (int) SBUtils.__Global.Min(toSend, FOutgoingSpeedLimit);
							FblLastSentTime = curtick;
							break;
						}
						else
						{
							allowedtosend = (int) SBUtils.__Global.Min(toSend, FOutgoingSpeedLimit - FblLastSentSize);
							if (allowedtosend <= 0)
							{
								System.Threading.Thread.Sleep(100);
								curtick = SBUtils.__Global.GetTickCount();
							}
							else
							{
								break;
							}
						}
					}
				}
				else
				{
					allowedtosend = toSend;
				}
			}
			else
			{
				allowedtosend = toSend;
			}

			try
			{
				retVal = FSocket.Send(Data, Start, allowedtosend, System.Net.Sockets.SocketFlags.None);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = -1;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
			}

			if (retVal == -1)
			{
				Sent = 0;
				retVal = (int)__Global.LastNetError;
			}
			else
			{
				Sent = retVal;
				// Only bytes actually sent count toward the current window's quota.
				FblLastSentSize = FblLastSentSize + Sent;
				retVal = 0;
			}
			return retVal;
		}

		/// <summary>
		/// On a connected socket this delegates to Receive and reports the stored remote address
		/// and port. On a bound socket it calls Socket.ReceiveFrom and reports the sender of the
		/// datagram. Any other state throws.
		/// </summary>
		public int ReceiveFrom(ref byte[] Data, int DataLen, ref int Received, ref string RemoteAddress, ref ushort RemotePort)
		{
			int retVal;
			IPEndPoint tmp;
			EndPoint EP;

			if (State == cssConnected)
			{
				retVal = Receive(ref Data, DataLen, ref Received);
				RemoteAddress = FRemoteAddress;
				RemotePort = (ushort)FRemotePort;
			}
			else
			{
				if (State != cssBound)
				{
					throw new EElSocketError(string.Format(SWrongSocketState, State,"ReceiveFrom"), cse_WrongSocketState, 0);
				}	


				// ReceiveFrom needs an endpoint whose family matches the socket, so the wildcard
				// of the socket's own family is used. It is overwritten with the sender's
				// endpoint.
				if (FSocket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				{
					tmp = new IPEndPoint(System.Net.IPAddress.IPv6Any, 0);
				}
				else
				{
					tmp = new IPEndPoint(System.Net.IPAddress.Any, 0);
				}
				EP = tmp;
				try
				{	
					Received = FSocket.ReceiveFrom(Data, DataLen, SocketFlags.None, ref EP);	
					tmp = (IPEndPoint)EP;
					RemotePort = (ushort)tmp.Port;
					RemoteAddress = tmp.Address.ToString();
					retVal = 0;
				}
				catch (SocketException e)
				{	
					Received = 0;
					__Global.LastNetError = e.ErrorCode;
					retVal = __Global.LastNetError;	
				}
			}
			return retVal;
		}

		/// <summary>
		/// A connected socket goes through Send, and RemoteAddress and RemotePort are ignored.
		/// Otherwise only the Unassigned and Bound states are accepted, and the datagram goes to
		/// the resolved address with Socket.SendTo. Returns 0 or an error code.
		/// </summary>
		public int SendTo(byte[] Data, int Start, int Len, ref int Sent, string RemoteAddress, ushort RemotePort)
		{
			IPEndPoint EP;
			IPAddress IP;
			string ra;
			int retVal;

			if (State == cssConnected)
			{
				retVal = Send(Data, Start, Len, ref Sent);
				return retVal;
			}
			else if ((State != cssUnassigned) && (State != cssBound))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"SendTo"), cse_WrongSocketState, 0);
			}

			// A configured local interface is bound first unless the socket is already Bound. On a
			// bind failure Sent is 0 and LastNetError is returned. FRemoteAddress is restored
			// after Bind runs.
			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0) && FState != cssBound)
			{
				ra = FRemoteAddress;
				try
				{
					retVal = Bind(true);
					if (retVal != 0)
					{
						Sent = 0;
						retVal = __Global.LastNetError;
						return retVal;
					}
				}
				finally
				{
					FRemoteAddress = ra;
				}
			}
		
			if (State == cssClosed)
			{
				IP = __Global.ResolveHostName(RemoteAddress, System.Net.Sockets.Socket.OSSupportsIPv6 && FUseIPv6);
				if (IP == null)
					throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);

				if (IP.AddressFamily == AddressFamily.InterNetworkV6)
				{
					if (Init(System.Net.Sockets.Socket.OSSupportsIPv6 && FUseIPv6) != 0)
					{
						throw new EElSocketError("Not a socket", cse_NotASocket, 0);
					}
				}
				else
				{
					if (Init(false) != 0)
					{
						throw new EElSocketError("Not a socket", cse_NotASocket, 0);
					}
				}
			}
			else
			{
				// The address is resolved for the family of the existing socket, and an address of
				// the other family throws.
				IP = __Global.ResolveHostName(RemoteAddress, FUsingIPv6);
				if (IP == null)
					throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);

				if ((FUsingIPv6 && (IP.AddressFamily == AddressFamily.InterNetwork)) 
					|| (!FUsingIPv6 && (IP.AddressFamily == AddressFamily.InterNetworkV6)))
				{
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", cse_IPv6AddressWithIPv4Socket, 0);
				}
			}

			EP = new IPEndPoint(IP, RemotePort);
			try
			{
				Sent = FSocket.SendTo(Data, Start, Len, SocketFlags.None, EP);

				// A first SendTo on an unbound socket makes the OS assign a local endpoint, which
				// is recorded here. The state stays Unassigned.
				if ((FState == cssUnassigned) && (FSocket.LocalEndPoint != null))
				{
					FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
					FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				
					if (((IPEndPoint)FSocket.LocalEndPoint).Address.AddressFamily == AddressFamily.InterNetworkV6)
						FUsingIPv6 = true;
				}

				retVal = 0;
			}
			catch (SocketException e)
			{	
				__Global.LastNetError = e.ErrorCode;
				retVal = __Global.LastNetError;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
			}
			return retVal;
		}

		/// <summary>
		/// Returns true at once when bytes are buffered. Otherwise it polls for readability,
		/// waiting WaitTime milliseconds, which are multiplied by 1000 into the microseconds Poll
		/// expects; -1 waits without limit. A Poll failure returns false with LastNetError set.
		/// </summary>
		public bool CanReceive([DefaultParameterValue(0)] int WaitTime)
		{
			bool retVal;
			int curtick;

			if (FBufLen > FBufStart)
			{
				retVal = true;
				return retVal;
			}

			if ((State != cssConnected) && (FSktType == 0))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"CanReceive"), cse_WrongSocketState, 0);
			}

			if (FIncomingSpeedLimit > 0)
			{
				curtick = SBUtils.__Global.GetTickCount();

				// With WaitTime 0 and the incoming quota already used up inside the current
				// window, this reports false without polling. A following Receive would only sleep
				// in its throttle loop.
				if ((FBandwidthPolicy == bpPredictive) && (WaitTime == 0) && (SBUtils.__Global.TickDiff((uint)FblLastRecvTime, (uint)curtick) < 1000) && (FblLastRecvSize >= FIncomingSpeedLimit))
				{
					retVal = false;
					return retVal;
				}
			}

			try
			{
				if (WaitTime != -1)
				{
					WaitTime = WaitTime*1000;
				}
				retVal = FSocket.Poll(WaitTime, System.Net.Sockets.SelectMode.SelectRead);
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Polls for writability the same way CanReceive polls for readability, with the same quota
		/// short-cut for WaitTime 0. Poll failures return true with LastNetError set.
		/// </summary>
		public bool CanSend([DefaultParameterValue(0)] int WaitTime)
		{
			bool retVal;
			int curtick;

			if ((State != cssConnected) && (FSktType == 0))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"CanSend"), cse_WrongSocketState, 0);
			}

			if (FOutgoingSpeedLimit > 0)
			{
				curtick = SBUtils.__Global.GetTickCount();

				if ((FBandwidthPolicy == bpPredictive) && (WaitTime == 0) && (SBUtils.__Global.TickDiff((uint)FblLastSentTime, (uint)curtick) < 1000) && (FblLastSentSize >= FOutgoingSpeedLimit))
				{
					retVal = false;
					return retVal;
				}
			}

			try
			{
				if (WaitTime != -1)
				{
					WaitTime = WaitTime*1000;
				}
				retVal = FSocket.Poll(WaitTime, System.Net.Sockets.SelectMode.SelectWrite);
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = true;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = true;
			}
			return retVal;
		}

		/// <summary>
		/// Readability on a listening socket means a connection is waiting. No state check is made,
		/// and a SocketException leaves the result false.
		/// </summary>
		public bool CanAccept([DefaultParameterValue(0)] int WaitTime)
		{
			bool retVal;
			bool readyToGo = false;
			try
			{
				if (WaitTime != -1)
				{
					WaitTime = WaitTime*1000;
				}
				readyToGo = FSocket.Poll(WaitTime, System.Net.Sockets.SelectMode.SelectRead);
				retVal = readyToGo;
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = readyToGo;
			}
	  		return retVal;
		}

		/// <summary>
		/// SOCKS takes priority over tunneling; the UseSocks and UseWebTunneling setters keep the
		/// two from both being set. FProxyResult is cleared first so a stale status is not
		/// reported.
		/// </summary>
		public int Connect(int Timeout)
		{
			int connRes;
			FProxyResult = 0;

			if (FUseSocks)
				connRes = SocksConnect(Timeout);
			else
				if (FUseWebTunneling)
				connRes = HTTPConnect(Timeout);
			else
				connRes = AsyncConnect(Timeout);

			return connRes;
		}

		/// <summary>
		/// Binds for listening, using ListenAddress and the ListenPort settings.
		/// </summary>
		public int Bind()
		{
			return Bind(false);
		}

		public int Listen()
		{
			int retVal;

			if (State != cssBound)
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Listen"), cse_WrongSocketState, 0);
			}	

			try
			{
				// The backlog is 1, so the OS queues at most about one connection that has not yet
				// been accepted.
				FSocket.Listen(1);
				FState = cssListening;
				retVal = 0;
			}
			catch (SocketException e)
			{	
				__Global.LastNetError = e.ErrorCode;
				retVal = __Global.LastNetError;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
			}

			return retVal;
		}

		/// <summary>
		/// Blocks in Socket.Accept, then closes the listening socket and adopts the accepted one.
		/// On success this object becomes the connection, with its bound and remote endpoints
		/// recorded, and it no longer listens. Returns 0 or an error code.
		/// </summary>
		public int Accept(int Timeout)
		{
			System.Net.Sockets.Socket CS;
			int retVal;
			
			if (State != cssListening)
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Accept"), cse_WrongSocketState, 0);
			}	

	  		try
			{
				CS = FSocket.Accept();
				if (CS == null)
				{
					throw new System.Exception("");
				}

				FSocket.Close();
				FSocket = CS;
				FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				FRemoteAddress = ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
				FRemotePort = ((IPEndPoint)FSocket.RemoteEndPoint).Port;
				retVal = 0;
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = __Global.LastNetError;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
			}

			if (retVal == 0)
				FState = cssConnected;

			return retVal;
		}

		/// <summary>
		/// Waits up to Timeout milliseconds for a pending connection. If one comes, it wraps it in
		/// a new connected TElSocket that copies the IPv6 flags; otherwise Socket stays null. The
		/// listener keeps listening, and exceptions from Poll and Accept propagate.
		/// </summary>
		public void Accept(int Timeout, ref TElSocket Socket)
		{
			Socket = null;
			System.Net.Sockets.Socket CS;

			if (State != cssListening)
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Accept"), cse_WrongSocketState, 0);
			}

			if (FSocket.Poll(Timeout*1000, System.Net.Sockets.SelectMode.SelectRead))
			{
				CS = FSocket.Accept();
				if (CS == null)
				{
					throw new System.Exception("");
				}

				Socket = new TElSocket();
				Socket.FState = cssConnected;
				Socket.FSocket = CS;
				Socket.FUseIPv6 = FUseIPv6;
				Socket.FUsingIPv6 = FUsingIPv6;
				Socket.FBoundAddress = ((IPEndPoint)CS.LocalEndPoint).Address.ToString();
				Socket.FBoundPort = ((IPEndPoint)CS.LocalEndPoint).Port;
				Socket.FRemoteAddress = ((IPEndPoint)CS.RemoteEndPoint).Address.ToString();
				Socket.FRemotePort = ((IPEndPoint)CS.RemoteEndPoint).Port;
			}
		}

		/// <summary>
		/// Starts a nonblocking connect, then waits with Socket.Select while also watching a
		/// secondary socket. Timeout is in milliseconds, and 0 waits without limit. When the
		/// secondary socket is ready, SecEvent may set cancel, and a cancel ends the attempt with
		/// -1 and a forced close. Returns 0 once connected, otherwise WSAETIMEDOUT or an error
		/// code.
		/// </summary>
		public int AsyncConnectEx(int Timeout, TElSocket SecondarySocket, bool SecSend, bool SecRecv, TElSocketSecondaryEvent SecEvent)
		{
			int connRes;
			bool cancel;
			int res;
			int secondaryResult;

			System.Collections.ArrayList rs, ws, es;
			int wtime, elapsed;
			System.DateTime Dt;

			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0) && FState != cssBound)
				connRes = Bind(true);
			else
				connRes = 0;

			if (connRes != 0)
				return connRes;

			StartAsyncConnect();

			rs = new System.Collections.ArrayList();
			ws = new System.Collections.ArrayList();
			es = new System.Collections.ArrayList();

			elapsed = 0;
			// FState turns Connected from OnSocketConnectCallback on another thread, which ends
			// this loop.
			while ((this.State == cssConnecting) && ((elapsed < Timeout) || (Timeout == 0)))
			{
				rs.Clear();
				ws.Clear();
				es.Clear();

				// Select removes sockets that are not ready from the lists, so they are rebuilt on
				// every pass.
				if (SecRecv)
					rs.Add(SecondarySocket.FSocket);

				ws.Add(FSocket);
				if (SecSend)
					ws.Add(SecondarySocket.FSocket);
				es.Add(FSocket);
				es.Add(SecondarySocket.FSocket);

				if (Timeout != 0)
				{
					// The time left in milliseconds is turned into microseconds for Select; -1
					// waits without limit.
					wtime = (Timeout - elapsed)*1000;
				}
				else
				{
					wtime = -1;
				}
				Dt = System.DateTime.Now;

				res = -1;
				try
				{
					System.Net.Sockets.Socket.Select(rs, ws, es, wtime);
					res = rs.Count + ws.Count + es.Count;
				}
				catch (SocketException e)
				{
					__Global.LastNetError = e.ErrorCode;
					res = -1;
				}
				catch(System.Exception)
				{
					res = -1;
				}

				if (res > 0)
				{
					cancel = false;
					// An error on the main socket forces a close and returns the last error code.
					if (lt(FSocket, es))
					{
						FState = cssUnassigned;
						connRes = __Global.LastNetError;
						Close(true);
						return connRes;
					}

					if (lt(SecondarySocket.FSocket, rs) || lt(SecondarySocket.FSocket, ws))
					{
				 		secondaryResult = 0;
						
						// The secondary socket's readiness is folded into one of the SecConn
						// values passed to SecEvent.
						if (lt(SecondarySocket.FSocket, rs))
						{
							secondaryResult = SecConnWriteDataPending;
						}
						if (lt(SecondarySocket.FSocket, ws))
						{
							if (secondaryResult == 0)
								secondaryResult = SecConnReadDataPending;
							else
								secondaryResult = SecConnReadWriteDataPending;
						}
						
						cancel = false;
						if (SecEvent != null)
							SecEvent(this, SecondarySocket, secondaryResult, ref cancel);
					}

					// A writable main socket starts the loop again without adding elapsed time.
					// The loop condition then checks whether the callback has set Connected.
					if (lt(FSocket, ws))
						continue;
					else if (cancel)
					{
						FState = cssUnassigned;
						Close(true);
						connRes = -1;
						return connRes;	
					}
				}
				else if (res == -1)
				{
					FState = cssUnassigned;
					connRes = __Global.LastNetError;
					return connRes;	
				}


				// Elapsed time grows by the measured wait in milliseconds, rounded up. For
				// example, a wait of 120.3 ms adds 121.
				elapsed += (int)System.Math.Round((System.DateTime.Now - Dt).TotalMilliseconds + 0.5);
			}

			// Leaving the loop while not connected means the timeout ran out, reported as
			// WSAETIMEDOUT with the state reset to Unassigned.
			if (this.State != cssConnected)
			{
				FState = cssUnassigned;
				connRes = WSAETIMEDOUT;
			}
			else
				connRes = 0;

			if (FState == cssConnected)
				DoAfterConnect();

			return connRes;
		}
		#endregion
		#region Protected methods ...

		/// <summary>
		/// Completes a connection that StartAsyncConnect found already made. It records the local
		/// endpoint and starts the throttling windows.
		/// </summary>
		protected void FinishAsyncConnect()
		{
			FState = cssConnected;

			FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
			FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
			DoAfterConnect();
		}

		/// <summary>
		/// Overridable hook run after every successful connect. It starts both throttling windows
		/// at the current tick with zero bytes counted.
		/// </summary>
		protected virtual void DoAfterConnect()
		{
			FblLastSentTime = SBUtils.__Global.GetTickCount();
			FblLastRecvTime = FblLastSentTime;
			FblLastSentSize = 0;
			FblLastRecvSize = 0;
		}

		/// <summary>
		/// Connects to the web tunnel proxy by putting its address and port in place of the target
		/// for AsyncConnect; the finally block restores them even if AsyncConnect throws. It then
		/// sends a CONNECT request and checks the status line. Returns 0 or -1, stores the HTTP
		/// status in FProxyResult, and closes the connection on failure.
		/// </summary>
		protected int HTTPConnect(int Timeout)
		{
			int connRes;
			byte[] buf = null;
			int bufsz;
			string hdr;
			byte[] Hdr;
			byte[] btmp = null;
			int wasSent, wasRead;
			string hstmp;
			ushort ptmp;
			byte[] RSBA = null;
			int r1, res, ch;
			System.Net.IPAddress ip;
			bool UseIPv6;

			btmp = null;
			hstmp = FRemoteAddress;
			ptmp = (ushort)FRemotePort;
			FRemoteAddress = FWebTunnelAddress;
			FRemotePort = FWebTunnelPort;
			try
			{
				bufsz = 1024;
				connRes = 0;
				AsyncConnect(Timeout);
			}
			finally
			{
				FRemoteAddress = hstmp;
				FRemotePort = ptmp;
			}
			SBUtils.__Global.SetLength(ref buf, bufsz);

			try
			{
				if (this.State != cssConnected)
				{
					connRes = -1;
				}
				else
				{
					// Basic proxy credentials are sent only when WebTunnelAuthentication is 1 and
					// both user id and password are non-empty. The first Base64Encode call, with
					// an empty output, reports the size it needs in bufsz; the second fills btmp.
					if ((FWebTunnelAuthentication == 1) && (FWebTunnelUserId != null) && (FWebTunnelUserId.Length != 0) &&
						(FWebTunnelPassword != null) && (FWebTunnelPassword.Length != 0))
					{
						hdr = String.Format("{0}:{1}", FWebTunnelUserId, FWebTunnelPassword);
						bufsz = 0;
						SBUtils.__Global.Base64Encode(System.Text.Encoding.ASCII.GetBytes(hdr), ref btmp, ref bufsz, false);
						SBUtils.__Global.SetLength(ref btmp, bufsz);
						
						if (bufsz > 0)
						{
							SBUtils.__Global.Base64Encode(System.Text.Encoding.ASCII.GetBytes(hdr), ref btmp, ref bufsz, false);
							SBUtils.__Global.SetLength(ref btmp, bufsz);
						}

						UseIPv6 = false;
						try
						{
							// An IPv6 literal target must be wrapped in brackets in the CONNECT
							// authority. Host names and IPv4 addresses fail or skip this test and
							// are used as given. A null target rethrows ArgumentNullException.
							ip = System.Net.IPAddress.Parse(hstmp);
							if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
								UseIPv6 = true;
						}
						catch (System.ArgumentNullException)
						{
							throw;
						}
						catch (System.FormatException)
						{}


						if (UseIPv6)
							hdr = String.Format("CONNECT [{0}]:{1} HTTP/1.1\r\nHost: [{0}]:{1}\r\nUser-agent: SecureBlackbox\r\nProxy-Authorization: Basic {2}\r\n\r\n", 
								hstmp, ptmp.ToString(), System.Text.Encoding.ASCII.GetString(btmp));
						else
							hdr = String.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\nUser-agent: SecureBlackbox\r\nProxy-Authorization: Basic {2}\r\n\r\n", 
								hstmp, ptmp.ToString(), System.Text.Encoding.ASCII.GetString(btmp));
					}
					else
					{
						UseIPv6 = false;
						try
						{
							ip = System.Net.IPAddress.Parse(hstmp);
							if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
								UseIPv6 = true;
						}
						catch (System.ArgumentNullException)
						{
							throw;
						}
						catch (System.FormatException)
						{}

						if (UseIPv6)
							hdr = String.Format("CONNECT [{0}]:{1} HTTP/1.1\r\nHost: [{0}]:{1}\r\nUser-agent: SecureBlackbox\r\n\r\n", hstmp, ptmp.ToString());
						else
							hdr = String.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\nUser-agent: SecureBlackbox\r\n\r\n", hstmp, ptmp.ToString());
					}

					Hdr = System.Text.Encoding.ASCII.GetBytes(hdr);
					r1 = ((Hdr == null) ? 0 : Hdr.Length);
					SBUtils.__Global.Move(Hdr, 0, buf, 0, r1);
					wasRead = 0;
					wasSent = 0;
					// The request and the reply share buf. NeedDoubleCRLF keeps reading until the
					// end of the header has arrived.
					if (!SocksSendReceive(Timeout, ref buf, r1, out wasSent, ref buf, 1024, out wasRead, true))
					{
						connRes = -1;
					}

					if (wasSent < 12)
					{
						connRes = -1;
					}
					if (connRes == -1)
						return connRes;
				
					res = 0;
					ch = 0;
					r1 = 0;
					try
					{
						// Reads fixed offsets of a status line such as "HTTP/1.1 200 Connection
						// established": the digit at 5, the digit at 7, and the three digits from
						// 9. That example gives res 1, ch 1 and r1 200. Parse failures leave
						// zeros, which counts as failure.
						res = short.Parse(System.Text.Encoding.ASCII.GetString(buf, 5, 1));
						ch = short.Parse(System.Text.Encoding.ASCII.GetString(buf, 7, 1));
						r1 = short.Parse(System.Text.Encoding.ASCII.GetString(buf, 9, 3));
					}
					catch
					{}

					if ((res == 1) && ((ch == 0) || (ch == 1)) && (r1 == 200))
						connRes = 0;
					else
						connRes = -1;

					FProxyResult = r1;
					if (connRes == 0)
					{
						SBUtils.__Global.SetLength(ref RSBA, wasRead);
						SBUtils.__Global.Move(buf, 0, RSBA, 0, wasRead);
						// Bytes already read after the end of the header belong to the tunnelled
						// stream and go back into FBuffer. For example, with 50 bytes read and the
						// CRLFCRLF sequence at 38, bytes 42 to 49 are returned. A bare LF LF
						// ending is tried when CRLFCRLF is not found.
						wasSent = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, RSBA, 0);
						if ((wasSent >= 0) && (wasSent < wasRead - 5))
						{
							ReturnData(buf, wasSent + 4, wasRead - (wasSent + 4));
						}
						else
						{
							wasSent = SBUtils.__Global.SBPos(SBUtils.__Global.LFLFByteArray, RSBA, 0);
							if ((wasSent >= 0) && (wasSent < wasRead - 3))
							{
								ReturnData(buf, wasSent + 2, wasRead - (wasSent + 2));
							}
						}
					}
				}
			}
			finally
			{
				// A failed handshake closes the proxy connection without Shutdown.
				if (this.State == cssConnected && connRes != 0)
					this.Close(true);
			}
			return connRes;
		}

		/// <summary>
		/// Puts DataLen bytes from Data in front of the unread part of FBuffer and resizes the
		/// buffer to fit. After connecting, the buffer is empty, so for DataLen 8 FBuffer becomes 8
		/// bytes long with FBufStart 0 and FBufLen 8. Receive compares request sizes with
		/// FBuffer.Length, so this also changes which requests bypass the buffer.
		/// </summary>
		protected void ReturnData(byte[] Data, int Start, int DataLen)
		{
			SBUtils.__Global.SetLength(ref FBuffer, DataLen + (FBufLen - FBufStart));
			SBUtils.__Global.Move(FBuffer, FBufStart, FBuffer, DataLen, FBufLen - FBufStart);
			SBUtils.__Global.Move(Data, Start, FBuffer, 0, DataLen);
			FBufStart = 0;
			this.FBufLen = (FBuffer == null) ? 0 : FBuffer.Length;
		}

		protected void SetLocalBinding(TElSocketBinding value)
		{
			FLocalBinding.Assign(value);
		}

		/// <summary>
		/// The target may change only before a connect or listen has started; after that it throws.
		/// </summary>
		protected void SetAddress(string Value)
		{
			if (((FState != cssClosed) && (FState != cssUnassigned)) && (FState != cssBound) )
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"SetAddress"), cse_WrongSocketState, 0);
			}

			FRemoteAddress = Value;
		}

		protected void SetPort(int Value)
		{
			if (((FState != cssClosed) && (FState != cssUnassigned)) && (FState != cssBound) )
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"SetPort"), cse_WrongSocketState, 0);
			}

			FRemotePort = Value;
		}

		/// <summary>
		/// Connects to the SOCKS server by swapping in its address and port, then runs the SOCKS5
		/// exchange when FSocksVersion is 1 and SOCKS4 otherwise. The target name bytes are taken
		/// before the swap. Returns 0 on success. Otherwise it returns -1 or the SOCKS5 reply code
		/// and closes gracefully.
		/// </summary>
		protected int SocksConnect(int Timeout)
		{
			int connRes;
			byte[] buf = null;
			byte[] name;
			string tres;
			ushort tport;
			System.Net.IPAddress ip;
			byte[] addrBytes;
			int size;
			int wasSent, wasRead;
			int res;
			int pos;
			int tmpLen, tmpLen2;

			connRes = -1;
			name = System.Text.Encoding.ASCII.GetBytes(FRemoteAddress);
			tres = FRemoteAddress;
			tport = (ushort)FRemotePort;
			FRemoteAddress = FSocksServer;
			FRemotePort = FSocksPort;
			try
			{
				AsyncConnect(Timeout);
			}
			finally
			{
				FRemoteAddress = tres;
				FRemotePort = tport;
			}

			ip = null;
			if (this.State == cssConnected)
			{
				res = 1024;
				SBUtils.__Global.SetLength(ref buf, res);
				try
				{
					if (FSocksVersion == 1) // socks 5
					{
	#region Socks5
						size = 4;
						if (FSocksAuthentication == 1) // user code authentication
						{
							SBUtils.__Global.PlaceIntToByteArray(ref buf, 0, 0x02000205);
						}
						else if (FSocksAuthentication == 0) // anonymous access
						{
							SBUtils.__Global.PlaceIntToByteArray(ref buf, 0, 0x00000105);
							size = 3;
						}
						if (!SocksSendReceive(Timeout, ref buf, size, out wasSent, ref buf, 1024, out wasRead, false))
							return connRes;

						// check for 'no acceptable method'
						if ((buf[0] == 0x05) && (buf[1] == 0xff))
							return connRes;
					
						// check if we should use user code authentication
						if ((buf[0] == 0x05) && (buf[1] == 0x02))
						{
							// The user/password request is a version byte, then the user code and
							// the password, each preceded by its length as one byte. For example,
							// user "ab" and password "xyz" give 2 + 3 + 3 = 8 bytes.
							tmpLen = ((FSocksUserCode == null) ? 0 : FSocksUserCode.Length);
							buf[0] = 0x01;
							buf[1] = (byte) tmpLen;
							if (tmpLen > 0)
								SBUtils.__Global.Move(System.Text.Encoding.ASCII.GetBytes(FSocksUserCode), 0, buf, 2, tmpLen);
							tmpLen2 = ((FSocksPassword == null) ? 0 : FSocksPassword.Length);

							buf[0 + tmpLen + 2] = (byte) tmpLen2;
							if (tmpLen2 > 0)
							    SBUtils.__Global.Move(System.Text.Encoding.ASCII.GetBytes(FSocksPassword), 0, buf, 0 + tmpLen + 3, tmpLen2);

							size = tmpLen2 + tmpLen + 3;

							if (!SocksSendReceive(Timeout, ref buf, size, out wasRead, ref buf, 1024, out wasRead, false))
								return connRes;

							// A nonzero status byte in the authentication reply means the proxy
							// refused the credentials.
							if (buf[1] != 0x00)
								return connRes;
						}

						// time to issue actual connect
						size = 8;
						// The connect request is a 4-byte header of version, command, reserved
						// byte and address type, then the address, then the port. size starts at 8
						// for an IPv4 address and grows by 12 for a 16-byte IPv6 address.
						ip = null;
						try
						{
							ip = System.Net.IPAddress.Parse(tres);
						}
						catch (System.FormatException)
						{}

						if (ip == null)
						{
							// The proxy resolves the name itself. The name goes at byte 5 with its
							// length at byte 4, under the domain-name address type. For example, a
							// 9-character name gives size 14, and 16 after the port.
							if (FSocksResolveAddress)
							{
								size = ((name == null) ? 0 : name.Length);
								SBUtils.__Global.Move(name, 0, buf, 5, size);
								buf[4] = (byte)size;
								buf[2] = 0x00;
								buf[3] = 0x03;
								size = 5 + size;
							}
							else
							{
								try
								{
									// The name is resolved locally, with FSocksUseIPv6 choosing
									// the family. Any failure returns -1.
									ip = __Global.ResolveHostName(tres, FSocksUseIPv6);
									Array.Copy(ip.GetAddressBytes(), 0, buf, 4, ip.GetAddressBytes().Length);
									if (ip.AddressFamily == AddressFamily.InterNetworkV6)
									{
										size = size + 12;
									}
								}
								catch
								{
									return connRes;
								}
								buf[2] = 0x00;
								if (ip.AddressFamily == AddressFamily.InterNetworkV6)
								{
									buf[3] = 0x04;
								}
								else
								{
									buf[3] = 0x01;
								}
							}
						}
						else
						{
							Array.Copy(ip.GetAddressBytes(), 0, buf, 4, ip.GetAddressBytes().Length);
							if (ip.AddressFamily == AddressFamily.InterNetworkV6)
							{
								size = size + 12;
							}
							buf[2] = 0x00;
							if (ip.AddressFamily == AddressFamily.InterNetworkV6)
							{
								buf[3] = 0x04;
							}
							else
							{
								buf[3] = 0x01;
							}
						}
																		  
						buf[0] = 0x05;
						buf[1] = 0x01;

						// The port is written high byte first. For example, 443 gives 0x01 then
						// 0xBB.
						buf[0 + size] = (byte)((tport >> 8) & 0xff);
						buf[0 + size + 1] = (byte) (tport & 0xff);
						size = size + 2;

						if (!SocksSendReceive(Timeout, ref buf, size, out wasSent, ref buf, 1024, out wasRead, false))
							return connRes;

						// check the response
						connRes = buf[1];
						// got reply, decide the part of the reply we've just received which doesn't belong to the reply

						switch (buf[3])
						{
							case 0x01:
								// ip v4
								pos = 10; // 0x05 ver, 0x01 reply, 0x00 reserved, 0x01 addr type ipv4, sizeof(v4 addr) = 4; sizeof(port) = 2
								break;
							case 0x03:
								// nbo + hostname string
								pos = 4+(1+buf[4])+2; // 0x05 ver, 0x01 reply, 0x00 reserved, 0x03 addr type host name; size of name is in byte 4, last 2 bytes -- port
								break;
							case 0x04:
								// IP V6
								pos = 22; // 0x05 ver, 0x01 reply, 0x00 reserved, 0x04 addr type ipv6; sizeof(v6 addr) = 16; sizeof(port) = 2
								break;
							default:
								pos = -1;
								break;
						}

						if (pos == -1)
							return connRes;

						// Bytes past the reply's fixed size belong to the stream and go back into
						// FBuffer. For example, an IPv4 reply of 10 bytes inside a 14-byte read
						// returns 4 bytes.
						if (pos < wasRead)
							ReturnData(buf, pos, wasRead - pos);
	#endregion
					}
					else // socks 4
					{
	#region Socks4
						// A SOCKS4 request holds the version, the command, the port with its high
						// byte first, a 4-byte address at offset 4, the user code from offset 8,
						// and a terminating zero. This gives size = user length + 9.
						buf[0] = 0x04;
						buf[1] = 0x01;
						buf[2] = (byte)((tport >> 8) & 0xff);
						buf[3] = (byte)(tport & 0xff);
							

						tmpLen = ((FSocksUserCode == null) ? 0 : FSocksUserCode.Length);
						if (tmpLen > 0)
						{
							SBUtils.__Global.Move(System.Text.Encoding.ASCII.GetBytes(FSocksUserCode), 0, buf, 8, tmpLen);
						}
						size = tmpLen + 8 + 1;
						
						buf[0 + size - 1] = 0x00;
						ip = null;
						try
						{
							ip = System.Net.IPAddress.Parse(tres);
							// SOCKS4 carries only IPv4 addresses, so an IPv6 literal is dropped
							// and handled like a host name.
							if (ip.AddressFamily == AddressFamily.InterNetworkV6)
							{
								ip = null;
							}
						}
						catch (System.FormatException)
						{}

						if (ip == null)
						{
							// The address field gets a fixed value, and the host name is appended
							// after the user code with a terminating zero so that the proxy
							// resolves it.
							if (FSocksResolveAddress)
							{
								tmpLen = name == null ? 0 : name.Length;
								SBUtils.__Global.PlaceIntToByteArray(ref buf, 4, 0xff000000);
								SBUtils.__Global.Move(name, 0, buf, 0 + size, tmpLen);
								size = size + tmpLen + 1;
								buf[0 + size - 1] = 0x00;
							}
							else
							{
								ip = __Global.ResolveHostName(tres, false);
								if (ip== null)
									return connRes;
								addrBytes = ip.GetAddressBytes();
								SBUtils.__Global.Move(addrBytes, 0, buf, 4, addrBytes == null ? 0 : addrBytes.Length);
							}
						}
						else
						{
							SBUtils.__Global.PlaceIntToByteArray(ref buf, 4, (uint)ip.Address);
						}

						if (!SocksSendReceive(Timeout, ref buf, size, out wasSent, ref buf, 1024, out wasRead, false))
							return connRes;

						// Reply byte 1 equal to 90 means the request was granted. The reply is 8
						// bytes, and anything read beyond them goes back into FBuffer.
						if (buf[1] == 90)
							connRes = 0;
						else
						{
							return connRes;
						}
						if ((connRes == 0) && (wasRead > 8))
						{
							ReturnData(buf, 8, wasRead - 8);
						}
		#endregion
					}
				}
				finally
				{
					// Every failure after the proxy connection was made closes that connection
					// gracefully.
					if ((connRes != 0) && (this.State == cssConnected))
						Close(false);
				}
			}
			return connRes;
		}

		/// <summary>
		/// Setting true clears web tunneling; setting false leaves it as it was.
		/// </summary>
		protected void SetUseSocks(bool Value)
		{
			FUseSocks = Value;
			if (Value)
			{
				this.UseWebTunneling = false;
			}
		}
		
		/// <summary>
		/// Setting true clears SOCKS; setting false leaves it as it was.
		/// </summary>
		protected void SetUseWebTunneling(bool Value)
		{
			FUseWebTunneling = Value;
			if (Value)
			{
				this.UseSocks = false;
			}
		}

		/// <summary>
		/// The type can change only while the state is cssClosed (0); setting the same value always
		/// works.
		/// </summary>
		protected void SetSocketType(int Value)
		{
			if (FSktType != Value)
			{
				if (FState != 0)
				{
					throw new EElSocketError(string.Format(SWrongSocketState, State.ToString(),"SetSocketType"), cse_WrongSocketState, 0);
				}
				FSktType = Value;
			}
		}
		
		/// <summary>
		/// Creates the socket when the state is Closed and no socket exists. On success the state
		/// ends at Unassigned; on failure it returns to Closed with the error code returned. In the
		/// Unassigned state only the buffer indices are reset. ProtocolType.IP lets the OS choose
		/// the default protocol for the stream or datagram type.
		/// </summary>
		protected int Init( bool UseIPv6 )
		{
			int retVal;

			if ((FState != cssClosed) && (FState != cssUnassigned))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Init"), cse_WrongSocketState, 0);		
			}

			FBufStart = 0;
			FBufLen	= 0;
			if (FState == cssClosed)
			{
				FState = cssConnectionInProgress;
				if (FSocket == null)
				{
					retVal = 0;
					try
					{
						switch (FSktType)
						{
							case stStream:
								if (UseIPv6)
								{
									FSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
								}
								else
								{
									FSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
								}
								break;
							case stDataGram:
								if (UseIPv6)
								{
									FSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP);
								}
								else
								{
									FSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP);
								}
								break;
							default:
								break;
						}
						// FUsingIPv6 records the family actually created, which later calls use
						// instead of the UseIPv6 preference.
						if (UseIPv6)
							FUsingIPv6 = true;
					}
					catch (System.Net.Sockets.SocketException e)
					{
						__Global.LastNetError = e.ErrorCode;
						retVal = __Global.LastNetError;
						FState = cssClosed;
					}
					catch (System.Exception)
					{
						__Global.LastNetError = -1;
						retVal = -1;
						FState = cssClosed;
					}
				}
				else
				{
					retVal = 0;
				}
			}
			else
			{
				retVal = 0;
			}

			if (retVal == 0)
			{
				FState = cssUnassigned;
			}
			return retVal;
		}

		/// <summary>
		/// Waits for the socket to be writable, sends sendBuf with one Send, then reads until data
		/// arrives. With NeedDoubleCRLF it keeps reading until the accumulated data holds a
		/// blank-line terminator. Both phases share one deadline of Timeout milliseconds from the
		/// start, and 0 means no limit. Returns false on timeout or a Poll error.
		/// </summary>
		protected bool SocksSendReceive(int Timeout, ref byte[] sendBuf, int sendBufSize, out int wasSent, ref byte[] readBuf, int readBufSize, out int wasRead, [DefaultParameterValue(false)] bool NeedDoubleCRLF)
		{
			int wtime;
			int res;
			uint start, current;
			byte[] recvBuf = null;
			int received = 0;
			int tmpLen, tmpLen2;

			wasSent = 0;
			wasRead = 0;
			start = (uint)SBUtils.__Global.GetTickCount();

			while (true)
			{
				current = SBUtils.__Global.TickDiff(start, (uint)SBUtils.__Global.GetTickCount());
				if ((Timeout > 0) && ((int)current >= Timeout))
				{
					return false;
				}
			
				if (Timeout == 0)
				{
					wtime = -1;
				}
				else
				{
					// The time left in milliseconds is multiplied into microseconds for Poll.
					wtime = (Timeout - (int)current)*1000;
				}

				res = -1;
				try
				{
					if (FSocket.Poll(wtime, System.Net.Sockets.SelectMode.SelectWrite))
					{
						res = 1;
					}
					else
					{
						res = 0;
					}
				}
				catch (SocketException e)
				{
					__Global.LastNetError = e.ErrorCode;
					res = -1;
				}
				catch (System.Exception)
				{
					res = -1;
				}
				if ((res!= 0) && (res != -1))
				{
					if (-1 == Send(sendBuf, 0, sendBufSize, ref wasSent))
					{
						return false;
					}
					else
					{
						break;
					}
				}
				else if (res == -1)
				{
					return false;
				}
			}

			int Count;
			int i;

			Count = 0;
			// Callers pass the same array as both buffers. It is cleared only after the request
			// has gone out, and wasSent still reports how much of it was sent.
			SBUtils.__Global.FillChar(readBuf, readBufSize, (byte)0, 0);
			wasRead = 0;
			while (true)
			{
				current = (uint)SBUtils.__Global.GetTickCount() - start;
				if ((Timeout > 0) && ((int)current >= Timeout))
				{
					return false;
				}
			
				if (Timeout == 0)
				{
					wtime = -1;
				}
				else
				{
					wtime = (Timeout - (int)current)*1000;
				}

				res = -1;
				try
				{
					if (FSocket.Poll(wtime, System.Net.Sockets.SelectMode.SelectRead))
					{
						res = 1;
					}
					else
					{
						res = 0;
					}
				}
				catch (SocketException e)
				{
					__Global.LastNetError = e.ErrorCode;
					res = -1;
				}

				if ((res!= 0) && (res != -1))
				{
					// Each chunk is read into a temporary array and appended at Count. readBufSize
					// shrinks by each chunk, so the total never exceeds the size first given.
					SBUtils.__Global.SetLength(ref recvBuf, readBufSize);
					if (-1 == Receive(ref recvBuf, readBufSize, ref received))
					{
						return false;
					}
					SBUtils.__Global.Move(recvBuf, 0, readBuf, Count, received);
					Count = Count + received;
					wasRead = wasRead + received;

					readBufSize = readBufSize - received;
					if (NeedDoubleCRLF)
					{
						// Every offset is checked for the 4-byte terminator and then the 2-byte
						// one. For example, with 20 bytes read, the offsets checked are 0 to 16
						// and then 0 to 18. Fewer bytes than a terminator skip that scan.
						tmpLen = wasRead - 4;
						i = 0;
						if (i <= tmpLen) do
						{
							if (SBUtils.__Global.CompareMem(readBuf, i, lr, 0, lr == null ? 0 : lr.Length))
							{
								return true;
							}
							i++;
						}	while (!(i == tmpLen + 1));
						tmpLen2 = wasRead - 2;
						i = 0;
						if (i <= tmpLen2) do
						{
							if (SBUtils.__Global.CompareMem(readBuf, i, ls, 0, ls == null ? 0 : ls.Length))
							{
								return true;
							}
							i++;
						}	while (!(i == tmpLen2 + 1));
					}
					else
					{
						return true;
					}
				}
				else if (res == -1)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Starts Socket.BeginConnect to Address:Port after the same family checks and optional
		/// local bind as AsyncConnect. While the connect is pending it returns -1 with LastNetError
		/// set to WSAEWOULDBLOCK and the state at Connecting, and OnSocketConnectCallback finishes
		/// it later.
		/// </summary>
		protected int StartAsyncConnect()
		{
			System.Net.IPAddress IP;
			int retVal;
			int lastError;
			bool UseIPv6;

			if ((State != cssClosed) && (State != cssUnassigned) && (State != cssBound))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"StartAsyncConnect"), cse_WrongSocketState, 0);
			}

			if (FSocket != null)
			{
				UseIPv6 = FUsingIPv6;
			}
			else
			{
				UseIPv6 = (System.Net.Sockets.Socket.OSSupportsIPv6 && FUseIPv6);
			}

			IP = __Global.ResolveHostName(this.Address, UseIPv6);
			if (IP == null)
				throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);

			if (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				if (FUsingIPv6 == false)
					UseIPv6 = false;
				else
					throw new EElSocketError("Socket handle is IPv6 and could not be used with IPv4 address", cse_IPv6AddressWithIPv4Socket, 0);
			}
				
			if (FSocket == null)
			{
				SocketType = 0;
				if (Init(UseIPv6) != 0)
				{
					throw new EElSocketError("Not a socket", cse_NotASocket, 0);
				}
			}

			if ((FLocalBinding.LocalIntfAddress != null) && (FLocalBinding.LocalIntfAddress.Length > 0) && FState != cssBound)
				retVal = Bind(true);
			else
				retVal = 0;

			if (retVal != 0)
				return retVal;

			if ( (this.State != cssUnassigned)
				&& (this.State != cssBound))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"StartAsyncConnect"), cse_WrongSocketState, 0);
			}

			try
			{
				// The state is set before BeginConnect so that the callback, which may run at once
				// on another thread, is the only thing that moves it to Connected.
				FState = cssConnectionInProgress;
				FSocket.BeginConnect(new IPEndPoint(IP, Port), new AsyncCallback(this.OnSocketConnectCallback), this);

				retVal = -1;
				__Global.LastNetError = WSAEWOULDBLOCK;
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = __Global.LastNetError;
				FState = cssUnassigned;
			}
			catch (Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
				FState = cssUnassigned;
			}

			if (retVal != 0)
			{
				// Taking the lock on this keeps the state update ordered with the callback's. If
				// the callback has already set Connected, that state is kept rather than
				// overwritten with Connecting.
				System.Threading.Monitor.Enter(this);

				lastError = __Global.LastNetError;
				if ((lastError != WSAEWOULDBLOCK)
					&& (lastError != WSAEISCONN)
					&& (lastError != WSAEINPROGRESS))
				{
					FState = cssUnassigned;
					retVal = lastError;
				}
				else if (lastError == WSAEISCONN)
				{
					FState = cssConnected;
				}
				else if (FState != cssConnected)
					FState = cssConnecting;
				System.Threading.Monitor.Exit(this);
			}
			else
				FState = cssConnected;

			// A connection that was already made is completed here. Any state other than
			// Connecting means the attempt failed.
			if (FState == cssConnected)
				FinishAsyncConnect();
			else if (FState != cssConnecting)
			{
				retVal = __Global.LastNetError;
			}

			return retVal;
		}

		/// <summary>
		/// Runs on a thread-pool thread when BeginConnect completes. EndConnect throws if the
		/// connect failed, and the exception is swallowed, leaving FState unchanged. On success it
		/// sets Connected under the same lock that StartAsyncConnect uses.
		/// </summary>
		protected void OnSocketConnectCallback( IAsyncResult ar)
		{
			try
			{
				TElSocket self = ar.AsyncState as SBSocket.TElSocket;
				self.FSocket.EndConnect(ar);

				System.Threading.Monitor.Enter(self);
				self.FState = cssConnected;
				System.Threading.Monitor.Exit(self);
			}
			catch {}
		}

		/// <summary>
		/// Looks up the host name for BoundAddress through DNS, which can block. Returns an empty
		/// string unless the socket is Bound or Connected.
		/// </summary>
		protected string GetLocalHostName()
		{
			System.Net.IPHostEntry IH;
			string result;

			result = "";
			if ((this.State == cssBound) || (this.State == cssConnected))
			{
				IH = System.Net.Dns.GetHostEntry(this.BoundAddress);
				if (IH != null)
				{
					result = IH.HostName;
				}
			}

			return result;
		}
			
		protected string GetRemoteAddress()
		{
			return ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
		}
		
		/// <summary>
		/// Outgoing binds use OutgoingLocalBinding, and listening binds use the ListenAddress and
		/// ListenPort settings. An empty address binds the wildcard of the preferred family, and an
		/// address that does not parse throws. Returns 0 and sets Bound, or returns an error code.
		/// </summary>
		protected int Bind(bool Outgoing)
		{
			IPAddress IP, IP2;
			string ip;
			int port=0;
			bool UseIPv6;

			if (((FState != cssClosed) && (FState != cssUnassigned)))
			{
				throw new EElSocketError(string.Format(SWrongSocketState, State,"Bind"), cse_WrongSocketState, 0);
			}

			if (Outgoing)
			{
				ip = FLocalBinding.LocalIntfAddress;
			}
			else
			{
				ip = FListenAddress;
			}

			if ((ip == null) || (ip.Length == 0))
			{
				UseIPv6 = (System.Net.Sockets.Socket.OSSupportsIPv6 && FUseIPv6);
				if (UseIPv6)
					IP = System.Net.IPAddress.IPv6Any;
				else
					IP = System.Net.IPAddress.Any;
			}
			else
			{
				try
				{
					IP = System.Net.IPAddress.Parse(ip);
				}
				catch
				{
					throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);
				}

				UseIPv6 = (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
			}

			if (FState == cssClosed)
			{
				// For an outgoing IPv6 bind the remote address is resolved to choose the family.
				// For example, if it resolves to IPv4 and no local address is configured, the
				// socket becomes IPv4 and binds IPAddress.Any.
				if (Outgoing && UseIPv6)
				{
					IP2 = __Global.ResolveHostName(FRemoteAddress, true);
					if (IP2 != null)
					{
						UseIPv6 = IP2.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
						if (!UseIPv6 && ((ip == null) || (ip.Length == 0)))
							IP = System.Net.IPAddress.Any;
					}
					else
						throw new EElSocketError("Invalid address", cse_InvalidAddress, 0);
				}
				
				if (Init(UseIPv6) != 0)
				{
					throw new EElSocketError("Not a socket", cse_NotASocket, 0);
				}
			}

			int retVal;
			try
			{
				if (!Outgoing)
				{
					// An explicit port wins. Port 0 with no range lets the OS pick a free port.
					// Otherwise the search starts at RangeFrom, raised to at least 1.
					if ( (FListenPort != 0) || ((FListenPortRangeFrom == 0) && (FListenPortRangeTo == 0)) )
						port = FListenPort;
					else
						port = (int)SBUtils.__Global.Max((long)FListenPortRangeFrom, (long)1);
				}
				else
				{
					if ( (FLocalBinding.Port != 0) || ((FLocalBinding.PortRangeFrom == 0) && (FLocalBinding.PortRangeTo == 0)) )
						port = FLocalBinding.Port;
					else
						port = (int)SBUtils.__Global.Max((long)FLocalBinding.PortRangeFrom, (long)1);
				}

				while (true)
				{
					try 
					{
						FSocket.Bind(new IPEndPoint(IP, port));
						break;
					}
					catch (System.Net.Sockets.SocketException ex)
					{
						// Only "address in use" inside a configured range is retried, on the next
						// port. The search stops at RangeTo, or at 65535 when RangeTo is 0 or
						// less. For example, from 5000 to 5002 it tries 5000, 5001 and 5002, then
						// rethrows, and the outer catch returns the code.
						if (ex.ErrorCode == WSAEADDRINUSE)
						{
							if (!Outgoing)
							{
								if ((FListenPort != 0) || ((FListenPortRangeFrom == 0) && (FListenPortRangeTo == 0)))
									throw;
								else
								{
									port++;
									if (((FListenPortRangeTo <= 0) && (port > 65535)) || ((FListenPortRangeTo > 0) && (port > FListenPortRangeTo)))
										throw;
								}
							}
							else
							{
								if ((FLocalBinding.Port != 0) || ((FLocalBinding.PortRangeFrom == 0) && (FLocalBinding.PortRangeTo == 0)))
									throw;
								else
								{
									port++;
									if (((FLocalBinding.PortRangeTo <= 0) && (port > 65535)) || ((FLocalBinding.PortRangeTo > 0) && (port > FLocalBinding.PortRangeTo)))
										throw;
								}
							}
						}
						else
							throw;
					}
				}

				// Records the endpoint actually bound, which gives the real port when 0 was asked
				// for.
				FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				retVal = 0;
			}
			catch (System.Net.Sockets.SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				retVal = __Global.LastNetError;
			}
			catch (System.Exception)
			{
				__Global.LastNetError = -1;
				retVal = -1;
			}

			if (retVal == 0)
				FState = cssBound;

			return retVal;
		}

		#endregion
		
		#region Properties

		/// <summary>
		/// Each read does a DNS lookup through GetLocalHostName.
		/// </summary>
		[Browsable(false)]
		public string LocalHostName
		{
			get
			{
				return GetLocalHostName();
			}
		}

		/// <summary>
		/// Reads the peer of the live socket, unlike Address, which returns the configured target.
		/// </summary>
		[Browsable(false)]
		public string RemoteAddress
		{
			get
			{
				return GetRemoteAddress();
			}
		}

		/// <summary>
		/// HTTP status from the last web tunnel attempt. Connect and AsyncConnect reset it to 0,
		/// and the SOCKS path does not set it.
		/// </summary>
		[Browsable(false)]
		public int ProxyResult
		{
			get
			{
				return FProxyResult;
			}
		}

		public int SocketType
		{
			get
			{
				return FSktType;
			}
			set
			{
				SetSocketType(value);
			}
		}

		[Browsable(false)]
		public int State
		{
			get
			{
				return FState;
			}
		}

		[Browsable(false)]
		public bool UsingIPv6
		{
			get
			{
				return FUsingIPv6;
			}
		}

		[Browsable(false)]
		public int BoundPort
		{
			get
			{
				return FBoundPort;
			}
		}
		
		[Browsable(false)]
		public string BoundAddress	
		{
			get
			{
				return FBoundAddress;
			}
		}
		
		/// <summary>
		/// Host name or literal to connect or send to. Setting it once a connect, listen or
		/// connection has begun throws.
		/// </summary>
		public string Address
		{
			get
			{
				return FRemoteAddress;
			}
			set
			{
				SetAddress(value);
			}
		}
		
		public int Port
		{
			get
			{
				return FRemotePort;
			}
			set
			{
				SetPort(value);
			}
		}

		/// <summary>
		/// A nonzero ListenPort makes Bind ignore the port range.
		/// </summary>
		public int ListenPort
		{
			get
			{
				return FListenPort;
			}
			set
			{
				FListenPort = value;
			}
		}

		public int ListenPortRangeFrom
		{
			get
			{
				return FListenPortRangeFrom;
			}
			set
			{
				FListenPortRangeFrom = value;
			}
		}

		public int ListenPortRangeTo
		{
			get
			{
				return FListenPortRangeTo;
			}
			set
			{
				FListenPortRangeTo = value;
			}
		}

		public string ListenAddress
		{
			get
			{
				return FListenAddress;
			}
			set
			{
				FListenAddress = value;
			}
		}

		/// <summary>
		/// The setter copies the given binding into the owned object rather than keeping the
		/// reference.
		/// </summary>
		public TElSocketBinding OutgoingLocalBinding
		{
			get
			{
				return FLocalBinding;
			}
			set
			{
				SetLocalBinding(value);
			}
		}

		/// <summary>
		/// Bytes per second allowed through Receive; 0 or less turns throttling off.
		/// </summary>
		public int IncomingSpeedLimit
		{
			get
			{
				return FIncomingSpeedLimit;
			}
			set
			{
				FIncomingSpeedLimit = value;
			}
		}

		/// <summary>
		/// Bytes per second allowed through Send; 0 or less turns throttling off.
		/// </summary>
		public int OutgoingSpeedLimit
		{
			get
			{
				return FOutgoingSpeedLimit;
			}
			set
			{
				FOutgoingSpeedLimit = value;
			}
		}

		public int SocksAuthentication
		{
			get
			{
				return FSocksAuthentication;
			}
			set
			{
				FSocksAuthentication = value;
			}
		}

		public string SocksPassword
		{
			get
			{
				return FSocksPassword;
			}
			set
			{
				FSocksPassword = value;
			}
		}

		public int SocksPort
		{
			get
			{
				return FSocksPort;
			}
			set
			{
				FSocksPort = value;
			}
		}

		public bool SocksResolveAddress
		{
			get
			{
				return FSocksResolveAddress;
			}
			set
			{
				FSocksResolveAddress = value;
			}
		}

		public string SocksServer
		{
			get
			{
				return FSocksServer;
			}
			set
			{
				FSocksServer = value;
			}
		}

		public bool SocksUseIPv6
		{
			get
			{
				return FSocksUseIPv6;
			}
			set
			{
				FSocksUseIPv6 = value;
			}
		}			

		public string SocksUserCode
		{
			get
			{
				return FSocksUserCode;
			}
			set
			{
				FSocksUserCode = value;
			}
		}

		/// <summary>
		/// 1 selects SOCKS5 and any other value SOCKS4.
		/// </summary>
		public int SocksVersion
		{
			get
			{
				return FSocksVersion;
			}
			set
			{
				FSocksVersion = value;
			}
		}

		public bool UseSocks
		{
			get
			{
				return FUseSocks;
			}
			set
			{
				SetUseSocks(value);
			}
		}

		public bool UseIPv6
		{
			get
			{
				return FUseIPv6;
			}
			set
			{
				FUseIPv6 = value;
			}
		}

		public bool UseWebTunneling
		{
			get
			{
				return FUseWebTunneling;
			}
			set
			{
				SetUseWebTunneling(value);
			}
		}

		public string WebTunnelAddress
		{
			get
			{
				return FWebTunnelAddress;
			}
			set
			{
				FWebTunnelAddress = value;
			}
		}

		/// <summary>
		/// 1 makes HTTPConnect send Basic proxy credentials when both of them are non-empty.
		/// </summary>
		public int WebTunnelAuthentication
		{
			get
			{
				return FWebTunnelAuthentication;
			}
			set
			{
				FWebTunnelAuthentication = value;
			}
		}

		public string WebTunnelPassword
		{
			get
			{
				return FWebTunnelPassword;
			}
			set
			{
				FWebTunnelPassword = value;
			}
		}
			
		public int WebTunnelPort
		{
			get
			{
				return FWebTunnelPort;
			}
			set
			{
				FWebTunnelPort = value;
			}
		}
			
		public string WebTunnelUserId
		{
			get
			{
				return FWebTunnelUserId;
			}
			set
			{
				FWebTunnelUserId = value;
			}
		}
		#endregion
		
		#region Fields
		// socket itself
		protected System.Net.Sockets.Socket FSocket;
		/// <summary>
		/// FUseIPv6 is the caller's preference; FUsingIPv6 is the family of the socket that
		/// actually exists.
		/// </summary>
		protected bool FUseIPv6;
		protected bool FUsingIPv6;
		protected int FSktType;
		/// <summary>
		/// Set once Dispose has run, so later Dispose calls do nothing.
		/// </summary>
		protected bool FDisposed;

		/// <summary>
		/// Current state of a socket.
		/// </summary>
		protected int FState;

		// remote side properties
		protected string FRemoteAddress;
		protected int FRemotePort;

		// local side
		protected string FBoundAddress;
		protected int FBoundPort;

		// listening
		protected string FListenAddress;
		protected int FListenPort;
		protected int FListenPortRangeFrom;
		protected int FListenPortRangeTo;

		// Bandwidth throttling support
		protected int FIncomingSpeedLimit;
		protected int FOutgoingSpeedLimit;
		protected int FBandwidthPolicy;
		/// <summary>
		/// Start tick and byte count of the current one-second throttling window for each
		/// direction.
		/// </summary>
		protected int FblLastSentTime;
		protected int FblLastRecvTime;
		protected int FblLastSentSize;
		protected int FblLastRecvSize;

		// local binding object

		protected TElSocketBinding FLocalBinding;

		// data buffering
		protected byte[] FBuffer;
		/// <summary>
		/// Unread bytes are FBuffer[FBufStart..FBufLen), and both indices are 0 when nothing is
		/// buffered.
		/// </summary>
		protected int FBufStart;
		protected int FBufLen;
		/// <summary>
		/// Set by Close when it is called while a connection is being set up.
		/// </summary>
		protected bool CloseRequest;

		protected int FSocksAuthentication;
		protected string FSocksPassword;
		protected int FSocksPort;
		protected bool FSocksResolveAddress;
		protected string FSocksServer;
		protected string FSocksUserCode;
		protected int FSocksVersion;
		protected bool FUseSocks;
		protected bool FSocksUseIPv6;
		protected bool FUseWebTunneling;
		protected string FWebTunnelAddress;
		protected int FWebTunnelAuthentication;
		protected string FWebTunnelPassword;
		protected int FWebTunnelPort;
		protected string FWebTunnelUserId;
		protected int FProxyResult;
		#endregion

		/// <summary>
		/// Terminators that SocksSendReceive looks for when NeedDoubleCRLF is set, the 4-byte one
		/// first.
		/// </summary>
		static private readonly byte[] lr = new byte[] { 0x0D,0x0A,0x0D,0x0A };
		static private readonly byte[] ls = new byte[] { 0x0A,0x0A }	;

		#region Private methods.
		/// <summary>
		/// Checks whether a socket is still in a list after Socket.Select has removed the sockets
		/// that were not ready.
		/// </summary>
		bool lt(System.Net.Sockets.Socket ASocket, System.Collections.ArrayList ASet)
		{
			return ASet.Contains(ASocket);
		}
		#endregion
	} // TElSocket

} // namespace SBSocket
