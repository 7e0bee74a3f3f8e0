/*
 * Defines a closed set of HTTP status codes, each a shared instance that pairs a number with its
 * reason text, and converts between them and plain integers. An int comes in through an implicit
 * conversion that looks the number up in a switch and returns the matching static instance,
 * falling back to the 500 instance for any number not listed. An instance goes out as its number,
 * or onto an ASP.NET response through Assign. The constructor is private, so the static fields are
 * the only instances, and a conversion from int never creates a new one.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Net.Http
{
    /// <summary>
    /// A field added here without a matching case in ResolveType cannot be reached from an int:
    /// converting its number returns Internal_Server_Error instead.
    /// </summary>
    [ComVisible(false)]
	public sealed class HttpErrorCodeEnum : IntEnum
	{
		/// <summary>
		/// Known ErrorCodes
		/// </summary>
		private HttpErrorCodeEnum(int errorCode, string description): base(errorCode, description)
		{ }
		
		// Informational 1xx
		public static readonly HttpErrorCodeEnum Continue = new HttpErrorCodeEnum(100, "Continue");
		
		// Successful 2xx
		public static readonly HttpErrorCodeEnum OK = new HttpErrorCodeEnum(200, "OK");
		public static readonly HttpErrorCodeEnum Created = new HttpErrorCodeEnum(201, "Created");
		public static readonly HttpErrorCodeEnum Accepted = new HttpErrorCodeEnum(202, "Accepted");
		public static readonly HttpErrorCodeEnum Non_Authoritative = new HttpErrorCodeEnum(203, "Non-Authoritative Information");
		public static readonly HttpErrorCodeEnum No_Content = new HttpErrorCodeEnum(204, "No Content");
		public static readonly HttpErrorCodeEnum Reset_Content = new HttpErrorCodeEnum(205, "Reset Content");
		public static readonly HttpErrorCodeEnum Partial_Content = new HttpErrorCodeEnum(206, "Partial Content");
		
		// Redirection Common 3xx
		public static readonly HttpErrorCodeEnum Multiple_Choices = new HttpErrorCodeEnum(300, "Multiple Choices");
		public static readonly HttpErrorCodeEnum Moved_Permanently = new HttpErrorCodeEnum(301, "Moved Permanently");
		public static readonly HttpErrorCodeEnum Found = new HttpErrorCodeEnum(302, "Found");
		public static readonly HttpErrorCodeEnum See_Other = new HttpErrorCodeEnum(303, "See Other");
		public static readonly HttpErrorCodeEnum Not_Modified = new HttpErrorCodeEnum(304, "Not Modified");
		/// <summary>
		/// Second name for the same instance, so ResolveType needs only one case for 304. Static
		/// initializers run in text order, so this line must stay below Not_Modified; placed above
		/// it, this field would be null.
		/// </summary>
		public static readonly HttpErrorCodeEnum NotModified = Not_Modified;
		public static readonly HttpErrorCodeEnum Use_Proxy = new HttpErrorCodeEnum(305, "Use Proxy");
		/// <summary>
		/// 306 has neither a field nor a case, so it converts to Internal_Server_Error like any
		/// other number that is not listed.
		/// </summary>
		public static readonly HttpErrorCodeEnum Temporary_Redirect = new HttpErrorCodeEnum(307, "Temporary Redirect");
		
		// Client Error 4xx
		public static readonly HttpErrorCodeEnum Bad_Request = new HttpErrorCodeEnum(400, "Bad Request");
		public static readonly HttpErrorCodeEnum Unauthorized = new HttpErrorCodeEnum(401, "Unauthorized");
		public static readonly HttpErrorCodeEnum Payment_Required = new HttpErrorCodeEnum(402, "Payment Required");
		public static readonly HttpErrorCodeEnum Forbidden = new HttpErrorCodeEnum(403, "Forbidden");
		public static readonly HttpErrorCodeEnum Not_Found = new HttpErrorCodeEnum(404, "Not Found");
		public static readonly HttpErrorCodeEnum Method_Not_Allowed = new HttpErrorCodeEnum(405, "Method Not Allowed");
		public static readonly HttpErrorCodeEnum Not_Acceptable = new HttpErrorCodeEnum(406, "Not Acceptable");
		public static readonly HttpErrorCodeEnum Proxy_Authentication_Required = new HttpErrorCodeEnum(407, "Proxy Authentication Required");
		public static readonly HttpErrorCodeEnum Request_Timeout = new HttpErrorCodeEnum(408, "Request Timeout");
		public static readonly HttpErrorCodeEnum Conflict = new HttpErrorCodeEnum(409, "Conflict");
		public static readonly HttpErrorCodeEnum Gone = new HttpErrorCodeEnum(410, "Gone");
		public static readonly HttpErrorCodeEnum Length_Required = new HttpErrorCodeEnum(411, "Length Required");
		public static readonly HttpErrorCodeEnum Precondition_Failed = new HttpErrorCodeEnum(412, "Precondition Failed");
		public static readonly HttpErrorCodeEnum Request_Entity_Too_Large = new HttpErrorCodeEnum(413, "Request Entity Too Large");
		public static readonly HttpErrorCodeEnum Request_URI_Too_Long = new HttpErrorCodeEnum(414, "Request-URI Too Long");
		public static readonly HttpErrorCodeEnum Unsupported_Media_Type = new HttpErrorCodeEnum(415, "Unsupported Media Type");
		public static readonly HttpErrorCodeEnum Request_Range_Not_Satisfiable = new HttpErrorCodeEnum(416, "Request Range Not Satisfiable");
		/// <summary>
		/// The 4xx list stops at 417; a number such as 429 resolves to Internal_Server_Error.
		/// </summary>
		public static readonly HttpErrorCodeEnum Expectation_Failed = new HttpErrorCodeEnum(417, "Expectation Failed");
		
		// Server Error 5xx
		public static readonly HttpErrorCodeEnum Internal_Server_Error = new HttpErrorCodeEnum(500, "Internal Server Error");
		public static readonly HttpErrorCodeEnum Not_Implemented = new HttpErrorCodeEnum(501, "Not Implemented");
		public static readonly HttpErrorCodeEnum Bad_Gateway = new HttpErrorCodeEnum(502, "Bad Gateway");
		public static readonly HttpErrorCodeEnum Service_Unavailable = new HttpErrorCodeEnum(503, "Service Unavailable");
		public static readonly HttpErrorCodeEnum Gateway_Timeout = new HttpErrorCodeEnum(504, "Gateway Timeout");
		public static readonly HttpErrorCodeEnum HTTP_Version_Not_Supported = new HttpErrorCodeEnum(505, "HTTP Version Not Supported");

		// cast implicit
		public static implicit operator int(HttpErrorCodeEnum a)
		{
			// Reads the number kept by the base class; a null reference throws
			// NullReferenceException here instead of converting.
			return a.Value;
		}
		
		public static implicit operator HttpErrorCodeEnum(int a)
		{
			// Every int yields a non-null instance because ResolveType has a default branch. For
			// example, 418 becomes Internal_Server_Error, and converting that back gives 500, not
			// 418, so a round trip keeps the number only for listed codes.
			return ResolveType(a);
		}
		
		private static HttpErrorCodeEnum ResolveType(int a)
		{
			switch (a)
			{
					case 100: return Continue;
					
					case 200: return OK;
					case 201: return Created;
					case 202: return Accepted;
					case 203: return Non_Authoritative;
					case 204: return No_Content;
					case 205: return Reset_Content;
					case 206: return Partial_Content;
					
					case 300: return Multiple_Choices;
					case 301: return Moved_Permanently;
					case 302: return Found;
					case 303: return See_Other;
					case 304: return Not_Modified;
					case 305: return Use_Proxy;
					case 307: return Temporary_Redirect;
					
					case 400: return Bad_Request;
					case 401: return Unauthorized;
					case 402: return Payment_Required;
					case 403: return Forbidden;
					case 404: return Not_Found;
					case 405: return Method_Not_Allowed;
					case 406: return Not_Acceptable;
					case 407: return Proxy_Authentication_Required;
					case 408: return Request_Timeout;
					case 409: return Conflict;
					case 410: return Gone;
					case 411: return Length_Required;
					case 412: return Precondition_Failed;
					case 413: return Request_Entity_Too_Large;
					case 414: return Request_URI_Too_Long;
					case 415: return Unsupported_Media_Type;
					case 416: return Request_Range_Not_Satisfiable;
					case 417: return Expectation_Failed;
					
					case 500: return Internal_Server_Error;
					case 501: return Not_Implemented;
					case 502: return Bad_Gateway;
					case 503: return Service_Unavailable;
					case 504: return Gateway_Timeout;
					case 505: return HTTP_Version_Not_Supported;
					// Covers every number without a case, including 0, negatives and gaps such as
					// 306.
					default: return Internal_Server_Error;
			}
		}

		/// <summary>
		/// Sets this code as the status of the response of a web request.
		/// </summary>
		/// <param name="context">The context of the request.</param>
		public void Assign(System.Web.HttpContext context)
		{
			// Sets the number first and then the matching reason text, both from this instance.
			// The context must not be null, and ASP.NET rejects status changes once the headers
			// have been sent.
			context.Response.StatusCode = Value;
			context.Response.StatusDescription = Description;
		}
	}
}
