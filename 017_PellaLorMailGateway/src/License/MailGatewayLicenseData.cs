/*
 * Adds no data of its own: each constructor passes its argument unchanged to the matching
 * LicenseData constructor, so all fields are read, copied or restored by the base.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Resources;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Contains all data for the License
	/// </summary>
	[Serializable]
	public sealed class MailGatewayLicenseData : LicenseData
	{
		/// <summary>
		/// Called by the fast-serialization surrogate's DeserializeProductType to rebuild an
		/// instance from a reader.
		/// </summary>
		internal MailGatewayLicenseData(SerializationReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// CopyConstructor
		/// </summary>
		/// <param name="licenseData"></param>
		public MailGatewayLicenseData(LicenseData licenseData)
			: base(licenseData)
		{
		}

		private MailGatewayLicenseData(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
