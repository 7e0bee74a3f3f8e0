using System;
using System.IO;

using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Policy.Filter.Content
{
	/// <summary>
	/// The heuristic check of the attachment rules: recognises the type of an attachment by the
	/// magic number at the start of its content (<see cref="FileMagicNumbers"/>), whatever its
	/// name or content type says.
	/// </summary>
	internal sealed class ContentFilterMagicNumberValidator
	{
		internal ContentFilterMagicNumberValidator(ContentFilterSettings settings)
		{
			// Like the extension validator, the list is taken as it stands at construction.
			this._magicNumbers = new FileMagicNumbers(settings.ExtensionList);
			this._allowedHeuristicsLevel = settings.ExtensionsAllowedHeuristicsLevel;
		}

		/// <summary>
		/// Returns true if the content carries the magic number of a type in the extension list;
		/// extension then holds that list entry. Used under Forbidden, so a blocked file with
		/// another name is still found.
		/// </summary>
		internal bool DetermineExtension(IMailAttachment attachment, out string extension)
		{
			return this._magicNumbers.DetermineExtension(ReadHead(attachment), out extension);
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

			return FileMagicNumbers.FitsExtension(head, extension, this._allowedHeuristicsLevel == ContentFilterSettings.HeuristicsLevelEnum.High);
		}

		private static byte[] ReadHead(IMailAttachment attachment)
		{
			Stream stream = null;
			try
			{
				stream = attachment.GetStream();
				return stream == null ? new byte[0] : FileMagicNumbers.ReadHead(stream);
			}
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}
		}

		private readonly FileMagicNumbers _magicNumbers;
		private readonly ContentFilterSettings.HeuristicsLevelEnum _allowedHeuristicsLevel;
	}
}
