using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;

namespace PellaLor.Common.IO.Serialization.QueryString
{
	/// <summary>
	/// Reads typed values of the query string of a web request; a missing or unreadable value gives the default.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class QueryStringReader
	{
		private readonly NameValueCollection _queryString;
		private readonly NameValueCollection _form;

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryStringReader"/> class.
		/// </summary>
		/// <param name="request">The request whose query string is read.</param>
		/// <param name="includeForm">Whether a value missing in the query string is looked for in the posted form.</param>
		public QueryStringReader(HttpRequest request, bool includeForm)
		{
			_queryString = request.QueryString;
			_form = includeForm ? request.Form : null;
		}

		/// <summary>
		/// Reads the text of a value.
		/// </summary>
		public string ReadString(string name, string defaultValue)
		{
			string value = _queryString[name];
			if (value == null && _form != null)
			{
				value = _form[name];
			}
			return value ?? defaultValue;
		}

		/// <summary>
		/// Reads a GUID given as text, or as the Base64 of its 16 bytes, the form the administration's
		/// pages send it in (and RequestHandlerContext.GetRequestValue reads).
		/// </summary>
		public Guid ReadGuid(string name, Guid defaultValue)
		{
			Guid value;
			string text = ReadString(name, null);
			if (Guid.TryParse(text, out value))
				return value;
			try
			{
				byte[] bytes = Convert.FromBase64String(text);
				return bytes.Length == 16 ? new Guid(bytes) : defaultValue;
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public int ReadInt32(string name, int defaultValue)
		{
			int value;
			return Int32.TryParse(ReadString(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public byte ReadByte(string name, byte defaultValue)
		{
			byte value;
			return Byte.TryParse(ReadString(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Reads "true"/"false" or a number (non-zero is true).
		/// </summary>
		public bool ReadBoolean(string name, bool defaultValue)
		{
			string text = ReadString(name, null);
			bool value;
			int number;
			if (Boolean.TryParse(text, out value))
			{
				return value;
			}
			return Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number != 0 : defaultValue;
		}

		public DateTime ReadDateTime(string name, DateTime defaultValue)
		{
			DateTime value;
			return DateTime.TryParse(ReadString(name, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : defaultValue;
		}
	}
}
