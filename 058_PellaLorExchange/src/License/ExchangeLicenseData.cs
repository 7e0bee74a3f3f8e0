using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;

using PellaLor.Enterprise.License;


namespace PellaLor.Exchange.License
{
	/// <summary>PellaLor Exchange license data </summary>
	[Serializable]
	public sealed class ExchangeLicenseData : LicenseData
	{
		/// <summary>Deserialization constructor </summary>
		internal ExchangeLicenseData(SerializationReader reader)
		:
		base(reader)
		{}


		/// <summary>Copy constructor </summary>
		public ExchangeLicenseData(LicenseData licenseData)
		:
		base(licenseData)
		{}


		/// <summary>Serialization constructor </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		private ExchangeLicenseData(SerializationInfo info, StreamingContext context)
		: base(info, context) {}
	}
}
