using System.IO;

namespace PellaLor.Common.IO.Compression.Zip
{
	/// <summary>
	/// Writes a zip archive into a stream, entry by entry (PutNextEntry, Write, Finish); with a
	/// Password the entries are encrypted. The zip format is written by the SharpZipLib package.
	/// </summary>
	public class ZipOutputStream : ICSharpCode.SharpZipLib.Zip.ZipOutputStream
	{
		/// <summary>
		/// Creates a zip writer over the stream, which is closed with the writer unless
		/// IsStreamOwner is set false.
		/// </summary>
		public ZipOutputStream(Stream baseOutputStream)
			: base(baseOutputStream)
		{
		}
	}
}
