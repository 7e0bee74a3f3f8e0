using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Enterprise;

namespace PellaLor.Exchange
{
	/// <summary>EngineSettings instance for the Exchange engine </summary>
	[Serializable]
	public sealed class ExchangeEngineSettings : EnterpriseEngineSettings
	{
		/// <summary>Constructor </summary>
		public ExchangeEngineSettings() { }


		/// <summary>Serialization constructor </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		private ExchangeEngineSettings(SerializationInfo info, StreamingContext context)
		: base(info, context) { }
	}
}
