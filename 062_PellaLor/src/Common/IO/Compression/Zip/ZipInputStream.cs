using System.IO;

namespace PellaLor.Common.IO.Compression.Zip
{
	/// <summary>
	/// Reads a zip archive from a stream, entry by entry (GetNextEntry, then Read the entry's data). The zip format is
	/// read by the SharpZipLib package.
	/// </summary>
	public class ZipInputStream : ICSharpCode.SharpZipLib.Zip.ZipInputStream
	{
		/// <summary>
		/// Creates a zip reader over the stream, which is closed with the reader unless IsStreamOwner is set false.
		/// </summary>
		public ZipInputStream(Stream baseInputStream)
			: base(baseInputStream)
		{
		}

		/// <summary>
		/// Moves to the next entry of the archive, whose data Read then returns.
		/// </summary>
		/// <returns>The entry, or null after the last one.</returns>
		public new ZipEntry GetNextEntry()
		{
			ICSharpCode.SharpZipLib.Zip.ZipEntry entry = base.GetNextEntry();
			return entry != null ? new ZipEntry(entry) : null;
		}
	}
}
