using System;
using System.IO;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// An error a JSON web method answers with: the HTTP status code for the response and a
	/// message that goes to the page's script as a JSON body (see <see cref="ToJSON"/>).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class JSONException : Exception
	{
		private readonly HttpErrorCodeEnum _errorCode;

		/// <summary>
		/// Initializes a new error.
		/// </summary>
		/// <param name="message">Message for the page.</param>
		/// <param name="errorCode">HTTP status of the response.</param>
		/// <param name="publish">True writes the error to the exception log; false for
		/// expected refusals such as a missing login or an invalid input.</param>
		public JSONException(string message, HttpErrorCodeEnum errorCode, bool publish = true)
			: this(message, null, errorCode, publish)
		{
		}

		/// <summary>
		/// Initializes a new error caused by another exception.
		/// </summary>
		/// <param name="message">Message for the page.</param>
		/// <param name="innerException">The cause.</param>
		/// <param name="errorCode">HTTP status of the response.</param>
		/// <param name="publish">True writes the error to the exception log.</param>
		public JSONException(string message, Exception innerException, HttpErrorCodeEnum errorCode, bool publish = true)
			: base(message, innerException)
		{
			_errorCode = errorCode;

			if (publish)
			{
				ExceptionLog.Publish(this);
			}
		}

		/// <summary>
		/// HTTP status of the response.
		/// </summary>
		public HttpErrorCodeEnum ErrorCode
		{
			get { return _errorCode; }
		}

		/// <summary>
		/// The JSON body of the error response: {"ErrorCode": status number, "Message": text}.
		/// </summary>
		public string ToJSON()
		{
			using (StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
			{
				JsonWriter writer = new JsonWriter(text, true);
				writer.Serialize(
					writer.CreateAttributeSerializer("ErrorCode", _errorCode != null ? _errorCode.Value : 0),
					writer.CreateAttributeSerializer("Message", Message));
				return text.ToString();
			}
		}
	}
}
