using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// One file of an update response: its name, last-seen number, MD5 hash, whether the server
	/// has deleted it and the address it is downloaded from.
	/// </summary>
	[Serializable]
	public sealed class ProductUpdateResponseFileEntry
	{
		#region members
		private readonly string _filename;
		private readonly long _lastSeenNumber;
		private readonly string _md5;
		private readonly bool _hasBeenDeleted;
		private readonly int _operatingSystemBitNumber;
		private readonly string _downloadPath;
		#endregion

		#region constructor
		internal ProductUpdateResponseFileEntry(string filename, long lastSeenNumber, string md5
			, bool hasBeenDeleted, int operatingSystemBitNumber, string downloadPath)
		{
			_filename = filename ?? string.Empty;
			_lastSeenNumber = lastSeenNumber;
			_md5 = md5 ?? string.Empty;
			_hasBeenDeleted = hasBeenDeleted;
			_operatingSystemBitNumber = operatingSystemBitNumber;
			_downloadPath = downloadPath;
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the file name.
		/// </summary>
		public string Filename
		{
			get { return _filename; }
		}

		/// <summary>
		/// Gets the last-seen number of the file's version.
		/// </summary>
		public long LastSeenNumber
		{
			get { return _lastSeenNumber; }
		}

		/// <summary>
		/// Gets the MD5 hash of the file as hexadecimal text; empty when the server sent none.
		/// </summary>
		public string MD5
		{
			get { return _md5; }
		}

		/// <summary>
		/// Gets whether the server has deleted the file; such a file is removed, not downloaded.
		/// </summary>
		public bool HasBeenDeleted
		{
			get { return _hasBeenDeleted; }
		}

		/// <summary>
		/// Gets the operating system bits the file is for (1: 32 bit, 2: 64 bit, 3: both).
		/// </summary>
		public int OperatingSystemBitNumber
		{
			get { return _operatingSystemBitNumber; }
		}

		/// <summary>
		/// Gets the download address of the file as the server gave it, relative to the
		/// response's base address unless absolute.
		/// </summary>
		public string DownloadPath
		{
			get { return _downloadPath; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Checks the content of a seekable stream against the file's MD5 hash. The stream is
		/// read from its start.
		/// </summary>
		/// <param name="stream">The downloaded content.</param>
		/// <returns>True when the hash matches, False when not, Unknown when the server sent no
		/// hash or the stream cannot be read.</returns>
		public TriState ValidateMD5(Stream stream)
		{
			if (_md5.Length == 0 || stream == null || !stream.CanSeek)
			{
				return TriState.Unknown;
			}

			stream.Position = 0;
			byte[] hash;
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				hash = md5.ComputeHash(stream);
			}

			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}

			return string.Equals(hex.ToString(), _md5.Trim(), StringComparison.OrdinalIgnoreCase)
				? TriState.True
				: TriState.False;
		}
		#endregion
	}
}
