using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression.Sink;

namespace PellaLor.Common.Platform.IPC.Server
{
	/// <summary>
	/// The server side of the inter-process calls: a service publishes its interaction object (the
	/// administration interface) under its remoting name on a TCP channel, where the clients of
	/// IPCClientInteraction reach it at tcp://IpcTcpServerAddress:IpcTcpPortNumber/remotingName.
	/// The channel answers compressed and plain clients alike: the compression sink sits before the
	/// formatter and reads each request's compression from its transport headers.
	/// </summary>
	public abstract class IPCServerInteractionEngine : MarshalByRefObject, IIPCServerInteractionEngine
	{
		#region Fields

		private readonly object _syncObject = new object();
		private readonly string _remotingName;
		private TcpServerChannel _channel;
		private ObjRef _objRef;
		private bool _isDisposed;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes the engine; nothing is published before <see cref="Start"/>.
		/// </summary>
		/// <param name="remotingName">The name the object is published under; the clients' configuration names the same (RemotingApplicationName)</param>
		protected IPCServerInteractionEngine(string remotingName)
		{
			_remotingName = remotingName;
		}

		#endregion

		#region Settings

		/// <summary>
		/// The port the channel listens on; the same setting the clients connect to.
		/// </summary>
		protected virtual int IpcTcpPortNumber
		{
			get { return Configuration.IpcTcpPortNumber; }
		}

		/// <summary>
		/// The address the channel listens on; the same setting the clients connect to.
		/// </summary>
		protected virtual string IpcTcpServerAddress
		{
			get { return Configuration.IpcTcpServerAddress; }
		}

		#endregion

		#region IIPCServerInteractionEngine

		/// <summary>
		/// Opens the channel and publishes this object. Calling it again while published does
		/// nothing; after <see cref="Stop"/> it publishes again.
		/// </summary>
		public void Start()
		{
			lock (_syncObject)
			{
				if (_objRef != null)
				{
					return;
				}

				IDictionary properties = new Hashtable();
				properties["name"] = _remotingName;
				properties["port"] = IpcTcpPortNumber;
				properties["bindTo"] = IpcTcpServerAddress;

				// The administration calls hand over settings and plug-in objects, which the Low
				// filter level refuses to deserialize.
				BinaryServerFormatterSinkProvider formatterProvider = new BinaryServerFormatterSinkProvider();
				formatterProvider.TypeFilterLevel = TypeFilterLevel.Full;
				CompressionServerSinkProvider compressionProvider = new CompressionServerSinkProvider(properties, null);
				compressionProvider.Next = formatterProvider;

				TcpServerChannel channel = new TcpServerChannel(properties, compressionProvider);
				ChannelServices.RegisterChannel(channel, false);
				try
				{
					_objRef = RemotingServices.Marshal(this, _remotingName);
				}
				catch
				{
					ChannelServices.UnregisterChannel(channel);
					throw;
				}
				_channel = channel;
			}
		}

		/// <summary>
		/// Withdraws this object and closes the channel, so the port is free again.
		/// </summary>
		public void Stop()
		{
			lock (_syncObject)
			{
				if (_objRef != null)
				{
					RemotingServices.Disconnect(this);
					_objRef = null;
				}

				if (_channel != null)
				{
					_channel.StopListening(null);
					ChannelServices.UnregisterChannel(_channel);
					_channel = null;
				}
			}
		}

		#endregion

		#region Lifetime

		/// <summary>
		/// The published object lives until the service stops it, not for a remoting lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region ISingleton, IExDisposable

		/// <summary>
		/// The object container disposes the engine, and so stops it, with the other singletons.
		/// </summary>
		public virtual SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.Normal; }
		}

		/// <summary>
		/// Stops the engine.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stops the engine once; subclasses that hold more override it and call the base.
		/// </summary>
		/// <param name="disposing">true when called from Dispose, false from a finalizer</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				Stop();
			}
		}

		#endregion
	}
}
