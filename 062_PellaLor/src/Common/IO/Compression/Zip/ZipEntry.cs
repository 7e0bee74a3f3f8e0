namespace PellaLor.Common.IO.Compression.Zip
{
	/// <summary>
	/// An entry (a file) of a zip archive, named by its path in the archive.
	/// </summary>
	public class ZipEntry : ICSharpCode.SharpZipLib.Zip.ZipEntry
	{
		public ZipEntry(string name)
			: base(name)
		{
		}

		/// <summary>
		/// A copy of an entry that the package's reader found.
		/// </summary>
		internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
			: base(entry)
		{
		}
	}
}
