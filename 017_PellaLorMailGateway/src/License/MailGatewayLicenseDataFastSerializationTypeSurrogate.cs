using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Restore/Store the MailGatewayLicenseData
	/// </summary>
	public sealed class MailGatewayLicenseDataFastSerializationTypeSurrogate : LicenseDataFastSerializationTypeSurrogate<MailGatewayLicenseData>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public MailGatewayLicenseDataFastSerializationTypeSurrogate()
		{ }

		/// <summary>
		/// Deserialize the MailGatewayLicenseData
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected override MailGatewayLicenseData DeserializeProductType(SerializationReader reader)
		{
			// The surrogate supplies the concrete type, so restored data comes back as
			// MailGatewayLicenseData, not the base type.
			return new MailGatewayLicenseData(reader);
		}

		/// <summary>
		/// Assigns this object as the TypeSurrogate for the LicenseData
		/// </summary>
		public override void RegisterSerializationSurrogate()
		{
			// Adds a new surrogate on each call; calling this twice registers it twice.
			SerializationWriter.TypeSurrogates.Add(new MailGatewayLicenseDataFastSerializationTypeSurrogate());
		}
	}
}
