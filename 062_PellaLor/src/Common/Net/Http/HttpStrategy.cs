using System;
using System.Globalization;
using System.Runtime.InteropServices;

using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Utility functions for Http requests
	/// </summary>
	[ComVisible(false)]
	public static class HttpStrategy
	{
		/// <summary>
		/// Defines the culture for the WebClient headers: the invariant one, whose English day and month names follow
		/// neither locale data nor user overrides, as the header requires
		/// </summary>
		private static readonly CultureInfo _defaultWebClientHeaderCulture = CultureInfo.InvariantCulture;
		
		/// <summary>
		/// To create a web-client modified datetime header
		/// </summary>
		public static string ConvertDateTimeToWebClientDateTime(DateTime dt)
		{
			// The caller must pass a UTC time, because no conversion is done and " GMT" is
			// appended as literal text. For example, 2020-03-05 14:07:09 UTC becomes "Thu, 05 Mar
			// 2020 14:07:09 GMT".
			return dt.ToString("ddd, dd MMM yyyy HH:mm:ss", _defaultWebClientHeaderCulture) + " GMT";
		}
		
		/// <summary>
		/// conditions for the browser has a valid cached item
		/// secondsInCache include seconds in cache
		/// </summary>
		public static bool UseBrowserCachedResource(string ifModifiedSince, string ifNoneMatch, string etag, int secondsInCache)
		{
			// Both conditions are required: the browser must send If-Modified-Since, and its
			// If-None-Match must equal the ETag. Two nulls count as equal here, so a resource with
			// no ETag still qualifies.
			if (
				(!String.IsNullOrEmpty(ifModifiedSince)) &&
			    (String.Equals(ifNoneMatch, etag)) 
			)
			{
				// int.MinValue means the cached copy never expires, and the date header is not
				// parsed at all.
				if (secondsInCache == int.MinValue)
				{
					return true;
				}
				
				// An unparseable header gives DateTime.MinValue. Adding a positive number of
				// seconds to it stays far in the past, so the method returns false.
				DateTime browserModifiedDateTime = MailStrategy.ConvertMailDateTimeToDateTime(ifModifiedSince);
				
				// A date of 10:00:00 with 3600 seconds is valid while UtcNow is before 11:00:00.
				// Overflow past DateTime.MaxValue throws ArgumentOutOfRangeException.
				return ((browserModifiedDateTime.AddSeconds(secondsInCache) > DateTime.UtcNow));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the time of the If-Modified-Since header of an ASP.NET request; DateTime.MinValue when it is missing or
		/// cannot be read.
		/// </summary>
		public static DateTime GetIfModifiedSince(System.Web.HttpRequest request)
		{
			string ifModifiedSince = request.Headers["If-Modified-Since"];
			return String.IsNullOrEmpty(ifModifiedSince) ? DateTime.MinValue : MailStrategy.ConvertMailDateTimeToDateTime(ifModifiedSince);
		}

		/// <summary>
		/// conditions for the browser has a valid cached item of an ASP.NET request: its If-Modified-Since
		/// and If-None-Match headers
		/// </summary>
		public static bool UseBrowserCachedResource(System.Web.HttpRequest request, string etag, int secondsInCache)
		{
			return UseBrowserCachedResource(request.Headers["If-Modified-Since"], request.Headers["If-None-Match"], etag, secondsInCache);
		}

		/// <summary>
		/// conditions for the browser has a valid cached item of an ASP.NET request whose ETag alone tells its version: the
		/// cached copy never expires (If-Modified-Since must be present, If-None-Match must equal the ETag)
		/// </summary>
		public static bool UseBrowserCachedResource(System.Web.HttpRequest request, string etag)
		{
			return UseBrowserCachedResource(request, etag, int.MinValue);
		}
	}
}
