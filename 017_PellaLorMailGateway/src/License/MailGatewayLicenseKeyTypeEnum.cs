using System;
using System.Runtime.Serialization;
using PellaLor.Common.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Determines the type of License Key(s) that is trying to connect. Is used to validate license of type: CONNECT
	/// </summary>
	[Serializable]
	public sealed class MailGatewayLicenseKeyTypeEnum : LicenseKeyTypeEnum
	{
		/// <summary>
		/// SMTP License Key - Common Gateway - WAN/LAN Product
		/// </summary>
		public static readonly LicenseKeyTypeEnum SMTPGatewayServer = new MailGatewayLicenseKeyTypeEnum(2, "SFSMTP");
		
		/// <summary>
		/// Virus License Key - Common Gateway - WAN/LAN Product
		/// </summary>
		public static readonly LicenseKeyTypeEnum VIRUSfighterServer = new MailGatewayLicenseKeyTypeEnum(4, "VFSMTP");

		private MailGatewayLicenseKeyTypeEnum(byte value, string description)
			: base(value, description)
		{ }

		/// <summary>
		/// Deserialization constructor; value and description are restored by the base.
		/// </summary>
		private MailGatewayLicenseKeyTypeEnum(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		/// <summary>
		/// Bytes 2 and 4 return the shared static keys; every other byte is left to the base
		/// resolver.
		/// </summary>
		private static LicenseKeyTypeEnum ResolveType(byte a)
		{
			switch (a)
			{
				case 2:
					return MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer;
	
				case 4:
					return MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer;
					
				default:
					return LicenseKeyTypeEnum.ResolveType(a);
			}
		}
	}
}
