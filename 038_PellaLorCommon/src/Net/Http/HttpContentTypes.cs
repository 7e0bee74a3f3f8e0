using System;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// What the content (MIME) types of HTTP and mail parts say about their content.
	/// </summary>
	public static class HttpContentTypes
	{
		/// <summary>
		/// True for a content type that a browser shows itself (text, images other than icons
		/// of executables, PDF), so a file of that type can be opened in the page rather than
		/// only downloaded. Parameters after ';' are ignored; case does not matter.
		/// </summary>
		public static bool IsDisplayableMimeType(string mimeType)
		{
			if (string.IsNullOrEmpty(mimeType))
			{
				return false;
			}

			string type = mimeType;
			int parameterIndex = type.IndexOf(';');
			if (parameterIndex != -1)
			{
				type = type.Substring(0, parameterIndex);
			}
			type = type.Trim().ToLowerInvariant();

			if (type.StartsWith("text/", StringComparison.Ordinal))
			{
				return true;
			}
			switch (type)
			{
				case "image/gif":
				case "image/jpeg":
				case "image/pjpeg":
				case "image/png":
				case "image/bmp":
				case "application/pdf":
					return true;
			}
			return false;
		}

		/// <summary>
		/// The content type of a web font file of the given format.
		/// </summary>
		public static string GetFontContentType(PellaLor.Common.Resources.FontContentTypeEnum fontContentType)
		{
			switch (fontContentType)
			{
				case PellaLor.Common.Resources.FontContentTypeEnum.Eot:
					return "application/vnd.ms-fontobject";
				case PellaLor.Common.Resources.FontContentTypeEnum.Woff2:
					return "font/woff2";
				case PellaLor.Common.Resources.FontContentTypeEnum.Woff:
					return "font/woff";
				case PellaLor.Common.Resources.FontContentTypeEnum.Ttf:
					return "font/ttf";
				case PellaLor.Common.Resources.FontContentTypeEnum.Svg:
					return "image/svg+xml";
				default:
					return "application/octet-stream";
			}
		}

		/// <summary>
		/// True when a content type (of a request, say "application/json; charset=utf-8") is the given
		/// type. Parameters after ';' are ignored; case does not matter.
		/// </summary>
		public static bool IsContentType(string contentType, string type)
		{
			if (string.IsNullOrEmpty(contentType))
			{
				return false;
			}

			int parameterIndex = contentType.IndexOf(';');
			string mediaType = parameterIndex != -1 ? contentType.Substring(0, parameterIndex) : contentType;

			return string.Equals(mediaType.Trim(), type, StringComparison.OrdinalIgnoreCase);
		}
	}
}
