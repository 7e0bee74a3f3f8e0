using System.IO;
using System.IO.Compression;

namespace PellaLor.Enterprise.Tools.IO.Zip
{
	/// <summary>
	/// Compresses and decompresses a block of bytes in memory (gzip); the older administration pages keep their
	/// view state compressed with it (BasePage).
	/// </summary>
	public static class MemoryZip
	{
		/// <summary>
		/// Compresses data.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
				{
					zip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		/// <summary>
		/// Decompresses what Compress made.
		/// </summary>
		public static byte[] Decompress(byte[] data)
		{
			using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				zip.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
