/*
 * Wraps the HttpContext of one request for handlers. It exposes the request and response, reads
 * typed query-string values, keeps the language ID in the client cookie data, and sets caching
 * headers and ETags. Int32.MinValue serves as the "no value" marker in the language lookup, the
 * int and bool readers, and the cache-duration check. Subclasses supply the user identity, the
 * user groups and the cookie data manager. The constructor already reads ClientCookieData, before
 * the subclass constructor body has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

using PellaLor.Common.Algorithms.MurMurHash3;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Common.Web
{
	public abstract class RequestHandlerContext
	{
		/// <summary>
		/// Int32.MinValue means "no value"; despite the name, it is also the missing-value marker
		/// in helpers unrelated to languages.
		/// </summary>
		private const int INVALID_LANGUAGEID = Int32.MinValue;

		public readonly HttpContext Context;
		public readonly HttpRequest Request;
		public readonly HttpResponse Response;

		public readonly string ContextName;

		/// <summary>
		/// Set to true once a content type is assigned through ContentType; nothing here resets it.
		/// </summary>
		internal bool ContentTypeSet = false;

		private const string COOKIENAME_LANGUAGE_LEGACY = "SFLanguageID";

		/// <summary>
		/// Created on first access to Data, so a request that never uses it allocates no
		/// dictionary.
		/// </summary>
		private Dictionary<string, object> _contextData = null;

		public Dictionary<string, object> Data
		{
			get
			{
				if (_contextData == null)
				{
					_contextData = new Dictionary<string, object>();
				}
				return _contextData;
			}
		}

		public abstract ClientCookieDataManager ClientCookieData { get; }

		public abstract Guid UniqueUserID { get; }

		public abstract SecurityTypeEnum UserSecurityType { get; }

		public abstract Guid UserUsergroupID { get; }

		public abstract Guid UsergroupID { get; set; }

		public int LanguageID
		{
			// 2057 is returned when the cookie data holds no languageID.
			get { return ClientCookieData.GetInt32("languageID", 2057, TriState.Unknown); }

			set
			{
				// The default is not stored: setting 2057 removes the entry, and the getter then
				// falls back to the same 2057.
				if (value != 2057)
				{
					ClientCookieData.WriteInt32("languageID", value, true);
				}
				else
				{
					ClientCookieData.RemoveValue("languageID", true);
				}
			}
		}

		public HttpVerbEnum HttpVerb
		{
			get { return PellaLor.Common.Net.Http.HttpVerb.GetHttpVerb(Request); }
		}

		public bool IsAuthenticated
		{
			get { return Request.IsAuthenticated; }
		}

		public string ContentType
		{
			// This reads the request's content type, while the setter writes the response's, so a
			// value set here is not what the getter returns.
			get { return Request.ContentType; }

			[SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Unsealed base class")]
			set
			{
				Response.ContentType = value;

				ContentTypeSet = true;
			}
		}

		public string Charset
		{
			[SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Unsealed base class")]
			set { Response.Charset = value; }
		}

		public abstract void DisableCompression();

		protected RequestHandlerContext(string contextName, HttpContext context)
		{
			Context = context;
			Request = context.Request;
			Response = context.Response;

			ContextName = contextName;
			// The legacy cookie is only consulted when lang is missing or is not an integer. A
			// valid lang value is not stored anywhere by the constructor.
			int languageID = GetRequestValue("lang", INVALID_LANGUAGEID);
			if (languageID == INVALID_LANGUAGEID)
			{
				// Try to read languageid from old cookie
				HttpCookie languageIDCookie = Request.Cookies[COOKIENAME_LANGUAGE_LEGACY];

				if (languageIDCookie != null)
				{
					// A non-numeric legacy cookie value makes Convert.ToInt32 throw
					// FormatException, and the constructor fails with it.
					languageID = Convert.ToInt32(languageIDCookie.Value);

					// Delete legacy cookie
					DeleteCookie(COOKIENAME_LANGUAGE_LEGACY);

					if (languageID != 2057)
					{
						// Only overwrite non-default languages
						ClientCookieData.WriteInt32("languageID", languageID, false);
					}
					else
					{
						// Otherwise make sure it's removed from the new cookie, this also ensures that it is private
						ClientCookieData.RemoveValue("languageID");
					}
				}
			}
		}

#region Request parameter helper functions

		public bool TryGetRequestValue(string name, out Guid value)
		{
			string internalValue;
			if (TryGetRequestValue(name, out internalValue))
			{
				// The value must be Base64 of the 16 Guid bytes. Bad Base64 throws
				// FormatException, and a decoded length other than 16 makes the Guid constructor
				// throw ArgumentException.
				value = new Guid(Convert.FromBase64String(internalValue));
				return true;
			}

			value = Guid.Empty;
			return false;
		}

		public bool TryGetRequestValue(string name, out bool value)
		{
			string internalValue;
			if (TryGetRequestValue(name, out internalValue))
			{
				// Only the exact strings "1" and "0" count; "true" or "yes" return false, with
				// value set to false.
				switch (internalValue)
				{
					case "1":
					{
						value = true;
						return true;
					}

					case "0":
					{
						value = false;
						return true;
					}
				}
			}

			value = false;
			return false;
		}

		public bool TryGetRequestValue(string name, out int value)
		{
			// The out value is preset to Int32.MinValue, but a failed Int32.TryParse overwrites it
			// with 0. It stays at the marker only when the parameter is missing or empty.
			value = INVALID_LANGUAGEID;
			string internalValue;
			return TryGetRequestValue(name, out internalValue) && Int32.TryParse(internalValue, out value);
		}

		public bool TryGetRequestValue(string name, out string value)
		{
			// A missing key and an empty value both count as absent.
			value = Request.QueryString[name];
			return !String.IsNullOrEmpty(value);
		}

		public int GetRequestValue(string name, int defaultValue)
		{
			int intValue;
			// A missing parameter reaches TryParse as null, which fails, so defaultValue is
			// returned.
			return Int32.TryParse(Request.QueryString[name], out intValue) ? intValue : defaultValue;
		}

		public string GetRequestValue(string name, string defaultValue)
		{
			string value = Request.QueryString[name];
			return (string.IsNullOrEmpty(value)) ? defaultValue : value;
		}

		public bool GetRequestValue(string name, bool defaultValue)
		{
			int intValue = GetRequestValue(name, INVALID_LANGUAGEID);
			// Any integer other than 1 reads as false, so "2" gives false. Only a missing or
			// non-numeric value, or one equal to Int32.MinValue, yields defaultValue.
			return (intValue == INVALID_LANGUAGEID) ? defaultValue : intValue == 1;
		}

		public Guid GetRequestValue(string name, Guid defaultValue)
		{
			string matchingSiteID = GetRequestValue(name, (string)null);
			// An empty value returns the default, but a non-empty value that is not Base64 of 16
			// bytes throws instead of falling back.
			return (matchingSiteID != null) ? new Guid(Convert.FromBase64String(matchingSiteID)) : defaultValue;
		}

#endregion

		public void PerformRedirect(string destinationUrl)
		{
			Response.Redirect(destinationUrl, true);
			// CompleteRequest makes ASP.NET skip the remaining pipeline events and go straight to
			// EndRequest.
			Context.ApplicationInstance.CompleteRequest();
		}

		public static string CalculateEtag(string data)
		{
			// using represents the high overhead for creating the object, but reduces it if we by luck has this
			// transform present in the cache
			using (ICryptoTransform cryptoTransform = EnvironmentEx.Is64BitMode ?
					(ICryptoTransform)new Murmur3CryptoTransform() : MD5.Create())
			{
				byte[] dataToHash = Encoding.UTF8.GetBytes(data);

				// The whole input goes through one TransformBlock, then an empty final block
				// finishes the hash; the output is written back into the input array.
				cryptoTransform.TransformBlock(dataToHash, 0, dataToHash.Length, dataToHash, 0);
				cryptoTransform.TransformFinalBlock(dataToHash, 0, 0);
				// The algorithm depends on process bitness: Murmur3 in 64-bit mode, MD5 otherwise.
				// An ETag from a 32-bit host therefore comes from a different hash than one from a
				// 64-bit host for the same data.
				return Convert.ToBase64String(cryptoTransform is Murmur3CryptoTransform ?
						((Murmur3CryptoTransform)cryptoTransform).Hash : ((HashAlgorithm)cryptoTransform).Hash);
			}
		}

		public bool UseBrowserCachedResource(string etag, int secondsInCache)
		{
			return HttpStrategy.UseBrowserCachedResource(Request, etag, secondsInCache);
		}

		[SuppressMessage("Microsoft.Interoperability", "CA1407", Justification = "(by design)")]
		public void SetBrowserCachingProperties(string etag, int secondsInCache, HttpCacheability cacheability = HttpCacheability.Public)
		{
			// DateTime.Now is read once, so the expiry time and the last-modified time come from
			// the same instant.
			DateTime now = DateTime.Now;

			// Passing Int32.MinValue means no lifetime: Expires = -1 marks the response as already
			// expired.
			if (secondsInCache != INVALID_LANGUAGEID)
			{
				Response.Cache.SetExpires(now.AddSeconds(secondsInCache));
			}
			else
			{
				Response.Expires = -1;
			}
			Response.Cache.SetCacheability(cacheability);
			Response.Cache.SetLastModified(now);
			Response.Cache.SetETag(etag);
		}

		public void DisableBrowserCaching()
		{
			Response.Expires = -1;
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
		}

		[SuppressMessage("Microsoft.Interoperability", "CA1407", Justification = "(by design)")]
		public void WriteContent(string content)
		{
			Response.Write(content);
		}

		[SuppressMessage("Microsoft.Interoperability", "CA1407", Justification = "(by design)")]
		public void WriteContent(byte[] content)
		{
			Response.BinaryWrite(content);
		}

		public void DeleteCookie(string cookieName)
		{
			// For response cookies, the indexer creates and adds a cookie when the name is not yet
			// present. The null check therefore does not skip absent cookies, and an expired
			// cookie is sent either way.
			HttpCookie cookie = Response.Cookies[cookieName];
			if (cookie != null)
			{
				// An expiry one day in the past tells the browser to drop the cookie.
				cookie.Expires = DateTime.Now.AddDays(-1);
				Response.Cookies.Add(cookie);
			}
		}
	}
}
