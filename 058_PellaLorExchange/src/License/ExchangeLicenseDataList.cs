using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Enterprise.License;


namespace PellaLor.Exchange.License
{
	/// <summary>Gets a list of the license data objects for this product </summary>
	[Serializable]
	public sealed class ExchangeLicenseDataList : EnterpriseLicenseDataList
	{
		/// <summary>Default constructor </summary>
		public ExchangeLicenseDataList() {}


		/// <summary>Serialization constructor </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		private ExchangeLicenseDataList(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{}
	}
}
