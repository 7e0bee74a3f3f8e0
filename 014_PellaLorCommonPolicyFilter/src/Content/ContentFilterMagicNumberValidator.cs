using System;
using System.Collections.Generic;
using System.IO;

using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Policy.Filter.Content
{
	/// <summary>
	/// The heuristic check of the attachment rules: recognises the type of an attachment by the
	/// magic number at the start of its content, whatever its name or content type says.
	/// </summary>
	internal sealed class ContentFilterMagicNumberValidator
	{
		internal ContentFilterMagicNumberValidator(ContentFilterSettings settings)
		{
			this._extensionList = settings.ExtensionList;
			// Like the extension validator, the list is taken as it stands at construction.
			this._extensionCount = this._extensionList.Count;
			this._allowedHeuristicsLevel = settings.ExtensionsAllowedHeuristicsLevel;
		}

		/// <summary>
		/// Returns true if the content carries the magic number of a type in the extension list;
		/// extension then holds that list entry. Used under Forbidden, so a blocked file with
		/// another name is still found.
		/// </summary>
		internal bool DetermineExtension(IMailAttachment attachment, out string extension)
		{
			byte[] head = ReadHead(attachment);

			if (head.Length != 0)
			{
				for (int iteration = 0; iteration != this._extensionCount; iteration++)
				{
					string checkExtension = this._extensionList[iteration];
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
		/// Returns false if the content does not fit the allowed extension it is named with. Under
		/// Allowed: content that carries the magic number of a known type of other extensions (an
		/// executable named "report.txt") is refused; on the High level, so is content that lacks
		/// the magic number of its own extension (a "photo.jpg" that is no JPEG).
		/// </summary>
		internal bool ValidateExtension(IMailAttachment attachment, string extension)
		{
			byte[] head = ReadHead(attachment);
			if (head.Length == 0)
			{
				return true;
			}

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

			return !(extensionHasMagicNumber && this._allowedHeuristicsLevel == ContentFilterSettings.HeuristicsLevelEnum.High);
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

		private static byte[] ReadHead(IMailAttachment attachment)
		{
			Stream stream = null;
			try
			{
				stream = attachment.GetStream();
				if (stream == null)
				{
					return new byte[0];
				}

				byte[] buffer = new byte[_HEAD_LENGTH];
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
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}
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

		private const int _HEAD_LENGTH = 16;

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
			};

		private readonly List<string> _extensionList;
		private readonly int _extensionCount;
		private readonly ContentFilterSettings.HeuristicsLevelEnum _allowedHeuristicsLevel;
	}
}
