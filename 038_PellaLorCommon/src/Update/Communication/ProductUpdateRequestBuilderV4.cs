using System;
using System.Text;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Update request of protocol version 4: the query string names the protocol, the product,
	/// the last-seen number, whether the check is automatic and the update key.
	/// </summary>
	public sealed class ProductUpdateRequestBuilderV4 : ProductUpdateRequestBuilder
	{
		#region constructor
		internal ProductUpdateRequestBuilderV4()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the protocol version, 4.
		/// </summary>
		public override int ProtocolVersion
		{
			get { return 4; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Builds the request address, for example
		/// http://host/ProductUpdate.aspx?protocol=4&amp;product=NAME&amp;lsn=5&amp;auto=1&amp;key=.
		/// </summary>
		/// <returns>The request address.</returns>
		public override string BuildUpdateRequestUrl()
		{
			if (string.IsNullOrEmpty(UpdateServerUrl))
			{
				throw new InvalidOperationException("No update server address is set");
			}

			StringBuilder url = new StringBuilder(UpdateServerUrl);
			url.Append(UpdateServerUrl.IndexOf('?') < 0 ? '?' : '&');
			url.Append("protocol=").Append(ProtocolVersion);
			url.Append("&product=").Append(Uri.EscapeDataString(ProductName));
			url.Append("&lsn=").Append(LastSeenNumber);
			url.Append("&auto=").Append(IsAutoUpdate ? '1' : '0');
			url.Append("&key=").Append(Uri.EscapeDataString(UpdateKey));
			return url.ToString();
		}
		#endregion
	}
}
