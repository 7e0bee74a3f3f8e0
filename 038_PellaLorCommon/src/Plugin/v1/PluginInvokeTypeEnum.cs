namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Describes the current invocation type of the plug-in method.
	/// </summary>
	public enum PluginInvokeTypeEnum : byte
	{
		/// <summary>
		/// Generic setter/getter call
		/// </summary>
		Generic = 0x00,

		/// <summary>
		/// Getter is invoked
		/// </summary>
		Getter = 0x01,

		/// <summary>
		/// Setter is invoked
		/// </summary>
		Setter = 0x02,

		/// <summary>
		/// Function is invoked, and is only meant to be invoked on the server
		/// </summary>
		ServerOnly = 0x03,

		/// <summary>
		/// Function is invoked on the local plug-in instance only, and is not passed on to other servers
		/// </summary>
		LocalOnly = 0x04,

		/// <summary>
		/// Function is invoked later, on a queue of the plug-in host, so the caller does not wait for it
		/// </summary>
		DelayedQueued = 0x05,

		/// <summary>
		/// Function is invoked from the administration (GUI)
		/// </summary>
		FromGUI = 0x06,

		/// <summary>
		/// Function reads the plug-in state: it is invoked under the plug-in's reader lock
		/// </summary>
		SingleInstanceRead = 0x07,

		/// <summary>
		/// Function changes the plug-in state: it is invoked under the plug-in's writer lock
		/// </summary>
		SingleInstanceWrite = 0x08,

		/// <summary>
		/// Function is invoked without the plug-in's lock; it guards itself
		/// </summary>
		MultiInstanceUnSafe = 0x09,

		/// <summary>
		/// Function may be invoked by any client
		/// </summary>
		AnyClient = 0x0A,

		/// <summary>
		/// Function is invoked by the scheduler
		/// </summary>
		Scheduler = 0x0B,

		/// <summary>
		/// Function is invoked by a manager of the host
		/// </summary>
		Manager = 0x0C,

		/// <summary>
		/// Function is invoked by the host on the service
		/// </summary>
		HostToService = 0x0D,

		/// <summary>
		/// Function is invoked only from inside the service
		/// </summary>
		InternalToServiceOnly = 0x0E,

		/// <summary>
		/// Function is invoked from inside the service and by clients
		/// </summary>
		DualInternalAndClient = 0x0F,

		/// <summary>
		/// Function is invoked by a client on the service
		/// </summary>
		ClientToService = 0x10,

		/// <summary>
		/// Function is invoked for the users of one usergroup
		/// </summary>
		BoundUsergroup = 0x11,

		/// <summary>
		/// Function retrieves items of a user's mailbox (the Exchange edition's move-to-folder action)
		/// </summary>
		RetrieveQueue = 0x12,

		/// <summary>
		/// Function is invoked by the Exchange integration over its web services (the rescan service)
		/// </summary>
		WcfExchange = 0x13,

		/// <summary>
		/// Function is invoked synchronously and answers at once
		/// </summary>
		Synchronious = 0x14,

		/// <summary>
		/// Function is invoked by a scheduled task
		/// </summary>
		ScheduledTask = 0x15
	}


	/// <summary>
	/// Describes the nnouncement type when calling <i>SetSettings</i> plug-in function.
	/// </summary>
	public enum SetSettingsTypeEnum : byte
	{
		/// <summary>
		/// Store settings only at server local file system. Settings doesn't belong to plugin
		/// </summary>
		StoreOnly,

		/// <summary>
		/// Store and distribute settings. Settings doesn't belong to plugin
		/// </summary>
		StoreAndDistribute,

		/// <summary>
		/// Distribute settings only. Settings belongs to plugin and already are stored in it's resources
		/// </summary>
		DistributeOnly,

		// The same announcements under the names their callers use.
		Local = StoreOnly,
		ApplyOnly = StoreOnly,
		Configuration = StoreOnly,
		SetOnInstance = StoreOnly,
		LocalAndDistribute = StoreAndDistribute,
		ApplyAndDistribute = StoreAndDistribute,
		ConfigurationAndDistribute = StoreAndDistribute,
		Both = StoreAndDistribute,
		SetOnBoth = StoreAndDistribute,
		Cluster = StoreAndDistribute,
		Remote = DistributeOnly,
		Distribute = DistributeOnly,
		SetOnDistributedClients = DistributeOnly,
		// and the names of the SMTP edition's user directory provider: applied here (eClient), applied and distributed (ePersistent), distributed (eServer)
		eClient = StoreOnly,
		ePersistent = StoreAndDistribute,
		eServer = DistributeOnly
	}
}
