using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP
{
	/// <summary>
	/// The settings of the SMTP edition's engine (stored under "Global\Settings", "Engine"): whether the engine keeps the
	/// administration module alive and whether it writes its performance counters.
	/// </summary>
	[Serializable]
	public sealed class EngineSettings : Settings, IAutomateSerialization
	{
		private const bool DEFAULT_ADMIN_KEEPALIVE = true;
		private const bool DEFAULT_ENABLE_PERFORMANCE_COUNTERS = false;

		public bool EnablePerformanceCounters = DEFAULT_ENABLE_PERFORMANCE_COUNTERS;

		public bool AdminKeepAlive = DEFAULT_ADMIN_KEEPALIVE;

		public EngineSettings()
		{
		}

		public EngineSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
