/*
 * Wraps one web request so the command code can read input, write output and set caching headers
 * the same way under ASP.NET or behind the ISAPI interop layer. Each public constructor sets only
 * one of the two context fields. Every member then tries the ASP.NET context first and forwards to
 * the ISAPI context otherwise. When neither is set, it returns an empty collection, an empty
 * string or null, or does nothing. The wrapper keeps no state beyond the chosen context, so a new
 * one can be built for each request.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop;
using PellaLor.Exchange.Toolbar.OWA.Processing.Microsoft_Exchange_Security_Authorization;

namespace PellaLor.Exchange.Toolbar.OWA.Processing
{
    [ComVisible(false)]
    sealed class ExHttpContext
    {
        /// <summary>
        /// Set only by the ASP.NET constructor; when non-null it takes precedence in every member.
        /// </summary>
        readonly HttpContext _httpContext;
        /// <summary>
        /// Set only by the ISAPI constructor and consulted only when the ASP.NET context is null.
        /// </summary>
        readonly ISAPIHttpContext _isapiContext;

        ExHttpContext()
            : base()
        {
        }

        /// <summary>
        /// Routes all calls to ASP.NET; a null argument leaves both fields null, so reads return
        /// empty values and writes are dropped.
        /// </summary>
        internal ExHttpContext(HttpContext httpContext)
        {
            _httpContext = httpContext;
        }

        /// <summary>
        /// Routes all calls to the ISAPI context, which then answers every member that ASP.NET
        /// would otherwise serve.
        /// </summary>
        internal ExHttpContext(ISAPIHttpContext isapiContext)
        {
            _isapiContext = isapiContext;
        }

        #region Public methods

        /// <summary>
        /// Returns null both for a missing key and when no context is set, so callers must treat
        /// null as a cache miss.
        /// </summary>
        internal object GetCacheObject(string key)
        {
            if (_httpContext != null)
            {
                return _httpContext.Cache[key];
            }
            else if (_isapiContext != null)
            {
                return _isapiContext.GetCacheObject(key);
            }

            return null;
        }

        internal void SetCacheObject(string key, object value)
        {
            if (_httpContext != null)
            {
                // The entry has no absolute expiry and a 10-second sliding window, so it is
                // dropped 10 seconds after it was last touched. Cache.Add keeps an existing entry
                // with the same key rather than replacing it.
                _httpContext.Cache.Add(key, value, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 10), CacheItemPriority.Normal, null);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.SetCacheObject(key, value);
            }
        }

        internal NameValueCollection Form
        {
            get
            {
                if (_httpContext != null)
                {
                    return _httpContext.Request.Form;
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.Post;
                }

                // A new empty collection is built on every call, so nothing added to it is kept.
                return new NameValueCollection();
            }
        }

        internal NameValueCollection RequestHeaders
        {
            get
            {
                if (_httpContext != null)
                {
                    return _httpContext.Request.Headers;
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.RequestHeaders;
                }

                return new NameValueCollection();
            }
        }

        internal NameValueCollection ResponseHeaders
        {
            get
            {
                if (_httpContext != null)
                {
                    return _httpContext.Response.Headers;
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.ResponseHeaders;
                }

                // Headers added to this fallback collection never reach any response.
                return new NameValueCollection();
            }
        }

        internal string HttpMethod
        {
            get
            {
                if (_httpContext != null)
                {
                    return _httpContext.Request.HttpMethod;
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.HttpMethod;
                }

                // Empty rather than null, so comparisons such as checking for "POST" simply fail.
                return string.Empty;
            }
        }

        internal NameValueCollection QueryString
        {
            get
            {
                if (_httpContext != null)
                {
                    return _httpContext.Request.QueryString;
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.QueryString;
                }

                return new NameValueCollection();
            }
        }

        /// <summary>
        /// Write-only. For ASP.NET the enum value is cast straight to its integer status code.
        /// </summary>
        internal HttpErrorCodeEnum ResponseStatusCode
        {
            set
            {
                if (_httpContext != null)
                {
                    _httpContext.Response.StatusCode = (int)value;
                }
                else if (_isapiContext != null)
                {
                    _isapiContext.ResponseStatusCode = value;
                }
            }
        }

        internal void ResponseSetExpires(DateTime dt)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.Cache.SetExpires(dt);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseSetExpires(dt);
            }
        }

        internal void ResponseSetCacheability(HttpCacheability cacheability)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.Cache.SetCacheability(cacheability);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseSetCacheability(cacheability);
            }
        }

        internal void ResponseSetLastModified(DateTime dt)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.Cache.SetLastModified(dt);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseSetLastModified(dt);
            }
        }

        internal void ResponseSetETag(string etag)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.Cache.SetETag(etag);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseSetETag(etag);
            }
        }

        internal string ResponseContentType
        {
            set
            {
                if (_httpContext != null)
                {
                    _httpContext.Response.ContentType = value;
                }
                else if (_isapiContext != null)
                {
                    _isapiContext.ResponseContentType = value;
                }
            }
        }

        /// <summary>
        /// Returns the caller's Windows SID string, or null. A WindowsPrincipal gives the SID
        /// through its WindowsIdentity. A GenericPrincipal's identity is wrapped to read the SID
        /// from its access token. Any other principal type, and the case with no context, yields
        /// null.
        /// </summary>
        internal string UserSID
        {
            get
            {
                if (_httpContext != null)
                {
                    WindowsPrincipal windowsPrincipal = _httpContext.User as WindowsPrincipal;
                    if (windowsPrincipal != null)
                    {
                        WindowsIdentity windowsIdentity = windowsPrincipal.Identity as WindowsIdentity;
                        if (windowsIdentity != null)
                        {
                            if (windowsIdentity.User != null)
                            {
                                return windowsIdentity.User.Value;
                            }
                        }
                    }
                    else if (_httpContext.User is System.Security.Principal.GenericPrincipal)
                    {
                        // Failures while building the token wrapper are logged only when logging
                        // is enabled, then fall through to null, so callers see the same result as
                        // for an unresolved user.
                        try
                        {
                            var genericPrincipal = _httpContext.User as System.Security.Principal.GenericPrincipal;
                            if (genericPrincipal.Identity != null)
                            {
                                var token = new WindowsTokenIdentityWrapper(genericPrincipal.Identity);
                                return token.AccessToken.UserSid;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (OWAToolbarConfiguration.LogEnabled)
                            {
                                ExceptionLog.Publish(new Exception("ExHttpContext.UserSID :: failed", ex), ExceptionLevelEnum.Medium, false);
                            }
                        }
                    }
                }
                else if (_isapiContext != null)
                {
                    return _isapiContext.UserSID;
                }

                return null;
            }
        }

        internal void ResponseWrite(string text)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.Write(text);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseWrite(text);
            }
        }

        /// <summary>
        /// Reads data.Length before any context check, so data must be non-null.
        /// </summary>
        internal void ResponseWrite(byte[] data)
        {
            ResponseWrite(data, 0, data.Length);
        }

        internal void ResponseWrite(byte[] data, int offset, int count)
        {
            if (_httpContext != null)
            {
                _httpContext.Response.OutputStream.Write(data, offset, count);
            }
            else if (_isapiContext != null)
            {
                _isapiContext.ResponseWrite(data, offset, count);
            }
        }

        /// <summary>
        /// Only ASP.NET gets CompleteRequest, which ends the pipeline after this handler; under
        /// ISAPI this call does nothing.
        /// </summary>
        internal void CompleteRequest()
        {
            if (_httpContext != null)
            {
                _httpContext.ApplicationInstance.CompleteRequest();
            }
        }

        #endregion
    }
}
