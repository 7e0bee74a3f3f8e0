using System;
using System.Web;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Reads the <see cref="HttpVerbEnum"/> of a request from its method name.
	/// </summary>
	public static class HttpVerb
	{
		/// <summary>
		/// Gets the verb of a method name ("GET", "post" ...); <see cref="HttpVerbEnum.NotSet"/> for any other.
		/// </summary>
		/// <param name="verb">The method name of the request line.</param>
		/// <returns>The verb.</returns>
		public static HttpVerbEnum GetHttpVerb(string verb)
		{
			switch (verb == null ? null : verb.ToUpperInvariant())
			{
				case "GET":
					return HttpVerbEnum.Get;
				case "POST":
					return HttpVerbEnum.Post;
				case "PUT":
					return HttpVerbEnum.Put;
				case "DELETE":
					return HttpVerbEnum.Delete;
				default:
					return HttpVerbEnum.NotSet;
			}
		}

		/// <summary>
		/// Gets the verb of an ASP.NET request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>The verb.</returns>
		public static HttpVerbEnum GetHttpVerb(HttpRequest request)
		{
			return GetHttpVerb(request.HttpMethod);
		}
	}
}
