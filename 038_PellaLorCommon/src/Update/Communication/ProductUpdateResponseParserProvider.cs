using System;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Creates the response parser of a protocol version.
	/// </summary>
	public static class ProductUpdateResponseParserProvider
	{
		/// <summary>
		/// Parses an update response.
		/// </summary>
		/// <param name="protocolVersion">The protocol version of the request; 4 is the one in use.</param>
		/// <param name="operatingSystemBitNumber">Operating system bits the client takes files
		/// for (1: 32 bit, 2: 64 bit, 3: both).</param>
		/// <param name="response">The text the update server answered.</param>
		/// <returns>The parsed response.</returns>
		/// <exception cref="NotSupportedException">The protocol version is not known.</exception>
		/// <exception cref="FormatException">The text is no update response.</exception>
		public static ProductUpdateResponseParser Create(int protocolVersion, int operatingSystemBitNumber, string response)
		{
			switch (protocolVersion)
			{
				case 4:
					return new ProductUpdateResponseParserV4(operatingSystemBitNumber, response);
				default:
					throw new NotSupportedException("Update protocol version " + protocolVersion + " is not supported");
			}
		}
	}
}
