/*
 * Holds one toolbar request and builds its raw HTTP/1.1 response. The constructor parses the query
 * string and body into name/value collections. Code handed the context then reads those and fills
 * in response headers, cache settings and a UTF-8 body through the setters and the ResponseWrite
 * overloads. CompleteRequest must come last: it turns the cache settings into headers, joins
 * status line, headers and body into one byte array, and releases the body buffer. A static cache
 * is shared by every instance.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;

using PellaLor.Common;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;

namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
    [ComVisibleAttribute(false)]
    internal sealed class ISAPIHttpContext : ExDisposable
    {
        #region Constants

        /// <summary>
        /// Starting capacity for both the body buffer and the assembled response; MemoryStream
        /// grows past it when needed.
        /// </summary>
        private const int DEFAULT_OUTPUT_BUFFER_SIZE = 4096;
        private const int DEFAULT_CACHE_TIMEOUT_SECONDS = 600;

        #endregion
        
        /// <summary>
        /// Static, so values stored through SetCacheObject are seen by every instance and outlive
        /// the request that stored them.
        /// </summary>
        private static readonly TimeoutDictionaryCache<string, object> _cache = new TimeoutDictionaryCache<string, object>(DEFAULT_CACHE_TIMEOUT_SECONDS);

        #region Members

        private NameValueCollection _queryString;
        private NameValueCollection _postData;
        private readonly string _httpMethod;
        private readonly string _userSID;

        private MemoryStream _outputStream;

        private readonly NameValueCollection _requestHeaders = new NameValueCollection(0);

        private NameValueCollection _responseHeaders = new NameValueCollection(10);
        private HttpErrorCodeEnum _responseStatusCode = HttpErrorCodeEnum.OK;

        /// <summary>
        /// DateTime.MinValue means "not set": CompleteRequest writes Expires or Last-Modified only
        /// for other values, and only when cacheability is not NoCache.
        /// </summary>
        private DateTime _responseExpires = DateTime.MinValue;
        private DateTime _responseLastModified = DateTime.MinValue;
        /// <summary>
        /// Defaults to NoCache, so a response whose cacheability is never changed gets the no-cache
        /// headers.
        /// </summary>
        private HttpCacheability _responseCacheAbility = HttpCacheability.NoCache;
        
        #endregion

        #region Initialization

        private ISAPIHttpContext()
        {
        }

        internal ISAPIHttpContext(string querystring, string body, string userSID, string httpMethod)
            : base(false)
        {
            // Both strings go through the same name=value parser, so a POST body is read only as
            // form-style pairs.
            _queryString = QueryStringToNameValueCollection(querystring);
            _postData = QueryStringToNameValueCollection(body);
            _userSID = userSID;
            _httpMethod = httpMethod;
        }

        private static NameValueCollection QueryStringToNameValueCollection(string querystring)
        {
            NameValueCollection result = new NameValueCollection();

            // Splits on "&" and then "=": "a=1%20b&flag" gives a = "1 b" and flag = "". Keys are
            // stored undecoded and a pair splitting into more than two parts is dropped. A
            // repeated key keeps its last value because the indexer setter replaces.
            foreach (string keypair in Functions.Split(querystring, "&"))
            {
                string[] arg = Functions.Split(keypair, "=");
                if (arg.Length == 1)
                    result[arg[0]] = string.Empty;
                else if (arg.Length == 2)
                    result[arg[0]] = Functions.UrlDecode(arg[1]);
            }

            return result;
        }

        #endregion

        #region Cache Methods

        internal object GetCacheObject(string key)
        {
            return _cache[key];
        }

        internal void SetCacheObject(string key, object value)
        {
            _cache[key] = value;
        }

        #endregion Cache Methods

        #region Mapping Methods

        internal NameValueCollection QueryString
        {
            get {return _queryString;}
        }

        internal NameValueCollection Post
        {
            get {return _postData;}
        }

        internal string HttpMethod
        {
            get {return _httpMethod;}
        }

        internal NameValueCollection RequestHeaders
        {
            get {return _requestHeaders;}
        }

        internal string ResponseContentType
        {
            set {_responseHeaders["Content-Type"] = value;}
        }

        internal HttpErrorCodeEnum ResponseStatusCode
        {
            set {_responseStatusCode = value;}
        }

        internal NameValueCollection ResponseHeaders
        {
            get {return _responseHeaders;}
        }

        internal void ResponseSetCacheability(HttpCacheability cacheability)
        {
            _responseCacheAbility = cacheability;
        }

        internal void ResponseSetLastModified(DateTime dt)
        {
            _responseLastModified = dt;
        }

        internal void ResponseSetExpires(DateTime dt)
        {
            _responseExpires = dt;
        }

        internal void ResponseSetETag(string etag)
        {
            _responseHeaders["Etag"] = etag;
        }

        internal string UserSID
        {
            get {return _userSID;}
        }

        internal void ResponseWrite(string text)
        {
            // Text is encoded as UTF-8, so Content-Length counts bytes rather than characters;
            // writing "é" adds 2.
            byte[] data = ConvertStringToByteArray(text);

            ResponseWrite(data, 0, data.Length);
        }

        internal void ResponseWrite(byte[] data)
        {
            ResponseWrite(data, 0, data.Length);
        }

        internal void ResponseWrite(byte[] data, int offset, int count)
        {
            // The buffer is created on the first write, so a response with no writes has no body
            // and reports Content-Length 0.
            if (_outputStream == null)
                _outputStream = new MemoryStream(DEFAULT_OUTPUT_BUFFER_SIZE);

            _outputStream.Write(data, offset, count);
        }

        internal byte[] CompleteRequest()
        {
            using (MemoryStream outputBuffer = new MemoryStream(DEFAULT_OUTPUT_BUFFER_SIZE))
            {
                // Date is reset on every call and overwrites any value set through
                // ResponseHeaders, as do the caching headers below.
                _responseHeaders["Date"] = HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow);

                // NoCache ignores the stored Expires and Last-Modified dates entirely.
                if (_responseCacheAbility == HttpCacheability.NoCache)
                {
                    _responseHeaders["Expires"] = "-1";
                    _responseHeaders["Pragma"] = "no-cache";
                    _responseHeaders["Cache-Control"] = "no-cache";
                }
                else
                {
                    if (_responseExpires != DateTime.MinValue)
                        _responseHeaders["Expires"] = HttpStrategy.ConvertDateTimeToWebClientDateTime(_responseExpires);
                    if (_responseLastModified != DateTime.MinValue)
                        _responseHeaders["Last-Modified"] = HttpStrategy.ConvertDateTimeToWebClientDateTime(_responseLastModified);

                    // Cacheability values other than Private, Public and Server add no
                    // Cache-Control header.
                    switch (_responseCacheAbility)
                    {
                        case HttpCacheability.Private:
                            _responseHeaders["Cache-Control"] = "private";
                            break;
                        case HttpCacheability.Public:
                            _responseHeaders["Cache-Control"] = "public";
                            break;
                        case HttpCacheability.Server:
                            _responseHeaders["Cache-Control"] = "server";
                            break;
                    }
                }

                // Output order is status line, Content-Length, the collected headers, a blank CRLF
                // line, then the body.
                WriteStringToStream(("HTTP/1.1 " + _responseStatusCode.Value + " " + _responseStatusCode.Description + "\r\n"), outputBuffer);
                // Uses the body's byte count at this moment, so every ResponseWrite call must come
                // before CompleteRequest.
                WriteStringToStream(string.Format("Content-Length: {0}\r\n", (this._outputStream != null) ? _outputStream.Length : 0), outputBuffer);

                foreach (string key in _responseHeaders.Keys)
                    WriteStringToStream(string.Format("{0}: {1}\r\n", key, _responseHeaders[key]), outputBuffer);

                outputBuffer.WriteByte((byte)13);
                outputBuffer.WriteByte((byte)10);

                // The body buffer is disposed and cleared after copying, so a second call would
                // send Content-Length 0 and no body.
                if (_outputStream != null)
                {
                    byte[] data = this._outputStream.ToArray();
                    outputBuffer.Write(data, 0, data.Length);

                    _outputStream.Dispose();
                    _outputStream = null;
                }

                return outputBuffer.ToArray();
            }
        }

        private static byte[] ConvertStringToByteArray(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        private static void WriteStringToStream(string str, Stream stream)
        {
            WriteBytesToStream(ConvertStringToByteArray(str), stream);
        }

        private static void WriteBytesToStream(byte[] data, Stream stream)
        {
            stream.Write(data, 0, data.Length);
        }

        #endregion Mapping Methods

        #region Dispose

        /// <summary>
        /// After disposal the QueryString, Post and ResponseHeaders properties return null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_outputStream != null)
                {
                    _outputStream.Dispose();
                    _outputStream = null;
                }

                _responseHeaders.Clear();
                _responseHeaders = null;

                _queryString.Clear();
                _queryString = null;

                _postData.Clear();
                _postData = null;
            }
        }
        #endregion  Dispose
    }
}
