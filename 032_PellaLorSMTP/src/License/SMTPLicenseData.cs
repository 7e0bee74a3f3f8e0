/*
 * Gives base license data a sealed, serializable SMTP-specific type that adds no members and
 * passes all construction to the base class.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.License;
using PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.License
{
	[Serializable]
	public sealed class SMTPLicenseData : PellaLor.Common.License.LicenseData
	{
		/// <summary>
		/// Adds no state here, so the resulting object holds only what the base constructor takes
		/// from licenseData.
		/// </summary>
		public SMTPLicenseData(LicenseData licenseData):base(licenseData)
		{
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		protected SMTPLicenseData(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}
    }
}
