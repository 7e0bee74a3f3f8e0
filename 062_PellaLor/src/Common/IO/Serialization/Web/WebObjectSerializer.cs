using System;
using System.Web;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;

namespace PellaLor.Common.IO.Serialization.Web
{
	/// <summary>
	/// Reads the data object of a web request: from the JSON body when the request sends one, else
	/// from the query string and the posted form.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class WebObjectSerializer
	{
		/// <summary>
		/// Reads the data object of the context's request.
		/// </summary>
		/// <param name="context">The context of the web request.</param>
		/// <param name="webSerialization">True for JSON that comes from the browser of a web site.</param>
		public static T Deserialize<T>(HttpContext context, bool webSerialization) where T : IQueryStringReadableObject, new()
		{
			return Deserialize<T>(context.Request, webSerialization);
		}

		/// <summary>
		/// Reads the data object of the request.
		/// </summary>
		/// <param name="request">The web request.</param>
		/// <param name="webSerialization">True for JSON that comes from the browser of a web site.</param>
		public static T Deserialize<T>(HttpRequest request, bool webSerialization) where T : IQueryStringReadableObject, new()
		{
			if (request.ContentLength > 0 && !IsFormContent(request.ContentType))
			{
				return JSONSerializerConfiguration.Deserialize<T>(request.InputStream, webSerialization);
			}

			T result = new T();
			result.QueryStringDeserialize(new QueryStringReader(request, true));
			return result;
		}

		private static bool IsFormContent(string contentType)
		{
			return contentType != null
				&& (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)
					|| contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase));
		}
	}
}
