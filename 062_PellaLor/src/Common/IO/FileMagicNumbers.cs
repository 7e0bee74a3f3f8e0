using System;
using System.Collections.Generic;
using System.IO;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// Recognises the type of a file by the magic number at the start of its content, whatever its
	/// name says: the content filter's attachment rules and the certificate upload of the Mail
	/// Gateway's site (a zip archive or a crt file) ask it.
	/// </summary>
	public sealed class FileMagicNumbers
	{
		/// <summary>
		/// The number of bytes at the start of a file that are compared.
		/// </summary>
		public const int HeadLength = 32;

		/// <summary>
		/// Looks for the given extensions, in their order; a list is taken as it stands here.
		/// </summary>
		public FileMagicNumbers(params string[] extensions)
			: this((IList<string>)extensions)
		{
		}

		public FileMagicNumbers(IList<string> extensions)
		{
			this._extensions = extensions;
			this._extensionCount = extensions.Count;
		}

		/// <summary>
		/// Reads the start of the stream from its position and returns true if it carries the magic
		/// number of one of the extensions; extension then holds the first such extension.
		/// </summary>
		public bool DetermineExtension(Stream stream, out string extension)
		{
			return DetermineExtension(ReadHead(stream), out extension);
		}

		/// <summary>
		/// Returns true if the head carries the magic number of one of the extensions; extension then
		/// holds the first such extension.
		/// </summary>
		public bool DetermineExtension(byte[] head, out string extension)
		{
			if (head.Length != 0)
			{
				for (int iteration = 0; iteration != this._extensionCount; iteration++)
				{
					string checkExtension = this._extensions[iteration];
					if (MatchesExtension(head, checkExtension))
					{
						extension = checkExtension;
						return true;
					}
				}
			}

			extension = string.Empty;
			return false;
		}

		/// <summary>
		/// Returns false if the head does not fit the extension: it carries the magic number of a
		/// known type of other extensions (an executable named "report.txt"), or, when
		/// ownMagicNumberRequired, lacks the magic number of its own extension (a "photo.jpg" that is
		/// no JPEG).
		/// </summary>
		public static bool FitsExtension(byte[] head, string extension, bool ownMagicNumberRequired)
		{
			string normalizedExtension = extension == null ? string.Empty : extension.ToLowerInvariant();
			bool extensionHasMagicNumber = false;

			foreach (MagicNumber magicNumber in _MAGIC_NUMBERS)
			{
				bool ofExtension = Array.IndexOf(magicNumber.Extensions, normalizedExtension) != -1;
				if (ofExtension)
				{
					extensionHasMagicNumber = true;
				}
				if (magicNumber.Matches(head))
				{
					if (ofExtension)
					{
						return true;
					}
					// The content is of a known type, but of another one than its extension.
					if (!MatchesExtension(head, normalizedExtension))
					{
						return false;
					}
				}
			}

			return !(extensionHasMagicNumber && ownMagicNumberRequired);
		}

		private static bool MatchesExtension(byte[] head, string extension)
		{
			foreach (MagicNumber magicNumber in _MAGIC_NUMBERS)
			{
				if (Array.IndexOf(magicNumber.Extensions, extension) != -1 && magicNumber.Matches(head))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads up to HeadLength bytes from the stream's position; fewer when the stream ends first.
		/// </summary>
		public static byte[] ReadHead(Stream stream)
		{
			byte[] buffer = new byte[HeadLength];
			int length = 0;
			int read;
			while (length != buffer.Length && (read = stream.Read(buffer, length, buffer.Length - length)) > 0)
			{
				length += read;
			}
			if (length != buffer.Length)
			{
				Array.Resize(ref buffer, length);
			}
			return buffer;
		}

		/// <summary>
		/// A magic number at the start of a file and the extensions of the files that carry it.
		/// </summary>
		private sealed class MagicNumber
		{
			internal MagicNumber(byte[] signature, params string[] extensions)
			{
				this.Signature = signature;
				this.Extensions = extensions;
			}

			internal readonly byte[] Signature;
			internal readonly string[] Extensions;

			internal bool Matches(byte[] head)
			{
				if (head.Length < this.Signature.Length)
				{
					return false;
				}
				for (int index = 0; index != this.Signature.Length; index++)
				{
					if (head[index] != this.Signature[index])
					{
						return false;
					}
				}
				return true;
			}
		}

		private static readonly MagicNumber[] _MAGIC_NUMBERS = new MagicNumber[]
			{
				new MagicNumber(new byte[] { 0x4D, 0x5A }, "exe", "dll", "com", "scr", "sys", "cpl", "ocx", "pif", "drv"),
				new MagicNumber(new byte[] { 0x7F, 0x45, 0x4C, 0x46 }, "elf", "so", "bin"),
				new MagicNumber(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, "class"),
				new MagicNumber(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, "zip", "jar", "docx", "xlsx", "pptx", "odt", "ods", "odp", "apk"),
				new MagicNumber(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07 }, "rar"),
				new MagicNumber(new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }, "7z"),
				new MagicNumber(new byte[] { 0x1F, 0x8B }, "gz", "tgz"),
				new MagicNumber(new byte[] { 0x42, 0x5A, 0x68 }, "bz2"),
				new MagicNumber(new byte[] { 0x4D, 0x53, 0x43, 0x46 }, "cab"),
				new MagicNumber(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, "doc", "xls", "ppt", "msi", "msg", "dot", "xlt", "pps"),
				new MagicNumber(new byte[] { 0x25, 0x50, 0x44, 0x46 }, "pdf"),
				new MagicNumber(new byte[] { 0x7B, 0x5C, 0x72, 0x74, 0x66 }, "rtf"),
				new MagicNumber(new byte[] { 0xFF, 0xD8, 0xFF }, "jpg", "jpeg", "jpe"),
				new MagicNumber(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, "png"),
				new MagicNumber(new byte[] { 0x47, 0x49, 0x46, 0x38 }, "gif"),
				new MagicNumber(new byte[] { 0x42, 0x4D }, "bmp"),
				new MagicNumber(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "tif", "tiff"),
				new MagicNumber(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "tif", "tiff"),
				new MagicNumber(new byte[] { 0x49, 0x44, 0x33 }, "mp3"),
				new MagicNumber(new byte[] { 0x46, 0x57, 0x53 }, "swf"),
				new MagicNumber(new byte[] { 0x43, 0x57, 0x53 }, "swf"),
				new MagicNumber(new byte[] { 0x4C, 0x00, 0x00, 0x00, 0x01, 0x14, 0x02, 0x00 }, "lnk"),
				// a certificate in PEM text ("-----BEGIN CERTIFICATE-----"), as a certificate authority returns it
				new MagicNumber(System.Text.Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----"), "crt", "cer", "pem"),
			};

		private readonly IList<string> _extensions;
		private readonly int _extensionCount;
	}
}
