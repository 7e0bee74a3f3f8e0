using System;
using System.Runtime.Serialization;
using PellaLor.Enterprise;

namespace PellaLor.MailGateway
{
	/// <summary>
	/// This class holds all the setting parameters for MailGateway Engine.
	/// </summary>
	[Serializable]
	public sealed class MailGatewayEngineSettings : EnterpriseEngineSettings
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public MailGatewayEngineSettings()
		{ }

		/// <summary>
		/// Deserialization constructor; the settings declare no fields of their own, so the base
		/// restores everything.
		/// </summary>
		private MailGatewayEngineSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
