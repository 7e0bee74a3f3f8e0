using System;
using System.Runtime.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Container class for License Data, used for serialization
	/// </summary>
	[Serializable]
	public sealed class MailGatewayLicenseDataList : EnterpriseLicenseDataList
	{
		/// <summary>
		/// New instance (to be used for serialization/deserializaiton only).
		/// </summary>
		public MailGatewayLicenseDataList()
		{ }

		/// <summary>
		/// Required for binary deserialization of the list; the base restores its contents.
		/// </summary>
		private MailGatewayLicenseDataList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
