using System;
using System.Runtime.Serialization;
using PellaLor.Common.License;

namespace PellaLor.SMTP.License
{
	/// <summary>
	/// The licence key types of the SMTP edition: the gateway's filter key and its antivirus key, with the product
	/// codes the licence login names them by.
	/// </summary>
	[Serializable]
	public sealed class SMTPLicenseKeyTypeEnum : LicenseKeyTypeEnum
	{
		/// <summary>
		/// The product code of the gateway's filter key.
		/// </summary>
		public const string SMTP_PRODUCT_CODE = "SFSMTP";

		/// <summary>
		/// The product code of the gateway's antivirus key.
		/// </summary>
		public const string SMTP_AV_PRODUCT_CODE = "VFSMTP";

		/// <summary>
		/// SMTP licence key of the gateway (filters)
		/// </summary>
		public static readonly LicenseKeyTypeEnum SMTPGatewayServer = new SMTPLicenseKeyTypeEnum(2, SMTP_PRODUCT_CODE);

		/// <summary>
		/// Antivirus licence key of the gateway
		/// </summary>
		public static readonly LicenseKeyTypeEnum VIRUSfighterServer = new SMTPLicenseKeyTypeEnum(4, SMTP_AV_PRODUCT_CODE);

		/// <summary>
		/// The name the product key dialog of the site gives the key of the second product, the antivirus.
		/// </summary>
		public static readonly LicenseKeyTypeEnum GalneNoServer = VIRUSfighterServer;

		private SMTPLicenseKeyTypeEnum(byte value, string description)
			: base(value, description)
		{ }

		/// <summary>
		/// Deserialization constructor; value and description are restored by the base.
		/// </summary>
		private SMTPLicenseKeyTypeEnum(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
