/*
 * Checks an attachment's file name extension and its content type against the configured extension
 * list. It reports the matching list entry, or the attachment's own extension when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Policy.Filter.Content
{
	internal sealed class ContentFilterFileExtensionValidator
	{
		internal ContentFilterFileExtensionValidator(ContentFilterSettings settings)
		{
			this._extensionList = settings.ExtensionList;
			this._extensionCount = this._extensionList.Count;
		}

		/// <summary>
		/// The comparison is case-sensitive, while both extracted values are lowercased, so list
		/// entries match only in lower case. On no match, the out value is the name's extension,
		/// or, if that is empty, the content type's.
		/// </summary>
		internal bool Validate(IMailAttachment attachment, out string extension)
		{
			string fileExtensionName = ExtractFileExtension(attachment.Name);
			string fileExtensionType = ExtractFileExtension(attachment.ContentType);

			for (int iteration = 0; iteration != this._extensionCount; iteration++)
			{
				string checkExtension = this._extensionList[iteration];

				if (string.Compare(checkExtension, fileExtensionName, false, this._compareCulture) == 0 ||
					string.Compare(fileExtensionType, checkExtension, false, this._compareCulture) == 0)
				{
					extension = checkExtension;
					return true;
				}
			}

			extension = fileExtensionName != string.Empty ? fileExtensionName : fileExtensionType;
			return false;
		}

		/// <summary>
		/// Returns the text after the last dot, lowercased; "Report.PDF" gives "pdf". A value
		/// without a dot is returned whole, so "application/pdf" stays "application/pdf", and null
		/// or empty gives an empty string.
		/// </summary>
		private static string ExtractFileExtension(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return string.Empty;
			}

			int pointIndex = name.LastIndexOf('.');
			if (pointIndex == -1)
			{
				return name.ToLowerInvariant();
			}

			return name.Substring(pointIndex + 1).ToLowerInvariant();
		}

		private readonly List<string> _extensionList;
		private readonly int _extensionCount;
		private readonly CultureInfo _compareCulture = CultureInfo.InvariantCulture;
	}
}
