using System;
using PellaLor.Common.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Determines the type of Application that is trying to connect. Validates license of type: CONNECT
	/// </summary>
	public sealed class MailGatewayCoreLoginTypeEnum : CoreLoginTypeEnum
	{
		/// <summary>
		/// Device of type MailGateway: Server
		/// </summary>
		public static readonly CoreLoginTypeEnum MailGatewayEngine = new MailGatewayCoreLoginTypeEnum(4, "MailGateway Server");

		/// <summary>
		/// Device of type MailGateway: User
		/// </summary>
		public static readonly CoreLoginTypeEnum MailGatewayUser = new MailGatewayCoreLoginTypeEnum(5, "MailGateway User");

		private MailGatewayCoreLoginTypeEnum(byte value, string description)
			: base(value, description)
		{ }

		/// <summary>
		/// Maps a stored byte back to its login type. 4 and 5 return the shared static instances,
		/// so reference comparison against MailGatewayEngine or MailGatewayUser holds for them.
		/// </summary>
		private static CoreLoginTypeEnum ResolveType(byte a)
		{
			switch (a)
			{
				case 4:
					return MailGatewayCoreLoginTypeEnum.MailGatewayEngine;
					
				case 5:
					return MailGatewayCoreLoginTypeEnum.MailGatewayUser;
			}
			// Any other byte gets a fresh instance described as "Resolved:" plus the number, e.g.
			// 7 gives "Resolved:7"; it is never the same reference as a static field.
			return new MailGatewayCoreLoginTypeEnum(a, Convert.ToString("Resolved:" + a));
		}

	}
}
