using System;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Creates the request builder of a protocol version.
	/// </summary>
	public static class ProductUpdateRequestBuilderProvider
	{
		/// <summary>
		/// Creates the request builder of the given protocol version.
		/// </summary>
		/// <param name="protocolVersion">The protocol version; 4 is the one in use.</param>
		/// <returns>A new request builder.</returns>
		/// <exception cref="NotSupportedException">The protocol version is not known.</exception>
		public static ProductUpdateRequestBuilder Create(int protocolVersion)
		{
			switch (protocolVersion)
			{
				case 4:
					return new ProductUpdateRequestBuilderV4();
				default:
					throw new NotSupportedException("Update protocol version " + protocolVersion + " is not supported");
			}
		}
	}
}
