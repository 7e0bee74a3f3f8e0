using System;
using System.IO;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// A file that the update server offers a product: its name, version (last-seen number),
	/// hash and download address, and once downloaded, where it lies.
	/// </summary>
	[Serializable]
	public sealed class ProductUpdateFileInfo
	{
		#region constructor
		public ProductUpdateFileInfo(string filename, long lastSeenNumber, string md5, bool isDeleted, string downloadUrl)
		{
			Filename = filename ?? string.Empty;
			LastSeenNumber = lastSeenNumber;
			MD5 = md5 ?? string.Empty;
			IsDeleted = isDeleted;
			DownloadUrl = downloadUrl;
		}
		#endregion

		#region properties
		/// <summary>Gets the file name.</summary>
		public string Filename { get; private set; }

		/// <summary>Gets the last-seen number of the file's version.</summary>
		public long LastSeenNumber { get; private set; }

		/// <summary>Gets the MD5 hash of the file as hexadecimal text.</summary>
		public string MD5 { get; private set; }

		/// <summary>Gets whether the server has deleted the file.</summary>
		public bool IsDeleted { get; private set; }

		/// <summary>Gets the address the file is downloaded from.</summary>
		public string DownloadUrl { get; private set; }

		/// <summary>Gets the local path of the downloaded file; null before the download.</summary>
		public string FullPath { get; internal set; }

		/// <summary>Gets whether the file is a Windows Installer package.</summary>
		public bool IsMSI
		{
			get { return string.Equals(Path.GetExtension(Filename), ".msi", StringComparison.OrdinalIgnoreCase); }
		}
		#endregion
	}
}
