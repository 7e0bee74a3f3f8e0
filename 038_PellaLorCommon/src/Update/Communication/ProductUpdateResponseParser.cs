using System;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Reads the update server's answer to an update request: the files newer than the
	/// requested last-seen number, and where each is downloaded from.
	/// </summary>
	public abstract class ProductUpdateResponseParser
	{
		#region members
		private readonly int _operatingSystemBitNumber;
		#endregion

		#region constructor
		/// <param name="operatingSystemBitNumber">Operating system bits the client takes files
		/// for (1: 32 bit, 2: 64 bit, 3: both).</param>
		protected ProductUpdateResponseParser(int operatingSystemBitNumber)
		{
			_operatingSystemBitNumber = operatingSystemBitNumber;
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the protocol version the parser reads.
		/// </summary>
		public abstract int ProtocolVersion { get; }

		/// <summary>
		/// Gets the operating system bits the client takes files for.
		/// </summary>
		public int OperatingSystemBitNumber
		{
			get { return _operatingSystemBitNumber; }
		}

		/// <summary>
		/// Gets the files of the response meant for the client's operating system bits.
		/// </summary>
		public abstract ProductUpdateResponseFileEntry[] FileList { get; }
		#endregion

		#region methods
		/// <summary>
		/// Builds the download address of a file of the response.
		/// </summary>
		/// <param name="fileEntry">A file of <see cref="FileList"/>.</param>
		/// <returns>The absolute download address.</returns>
		public abstract string BuildFileDownloadUri(ProductUpdateResponseFileEntry fileEntry);
		#endregion
	}
}
