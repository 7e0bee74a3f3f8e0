using PellaLor.Enterprise.Tools.IO.Zip.Checksums;

namespace PellaLor.Enterprise.Tools.IO.Zip.Checksums
{
	#region IChecksum Interface

	/// <summary>
	/// Interface to compute a data checksum
	/// </summary>
	public interface IChecksum
	{
		/// <summary>
		/// Gets the current checksum value
		/// </summary>
		long Value {
			// The value is a long, so an unsigned 32-bit checksum fits without turning negative.
			get;
		}
		
		/// <summary>
		/// Resets the data checksum as if no update was ever called.
		/// </summary>
		void Reset();

		/// <summary>
		/// Updates the checksum with the byte bval.
		/// </summary>
		/// <param name="bval">The data value to add</param>
		void Update(int bval);

		/// <summary>
		///  Updates the checksum with the bytes taken from the array.
		/// </summary>
		/// <param name="buffer">buffer an array of bytes</param>
		void Update(byte[] buffer);

		/// <summary>
		/// Adds the byte array to the data checksum.
		/// </summary>
		/// <param name="buf">The buffer which contains the data</param>
		/// <param name="off">The offset in the buffer where the data starts</param>
		/// <param name="len">The number of data bytes to update</param>
		void Update(byte[] buf, int off, int len);
	}

	#endregion
}
