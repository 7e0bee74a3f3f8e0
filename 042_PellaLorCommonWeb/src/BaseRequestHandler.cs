/*
 * Base class for request handlers. ProcessRequest sets the response charset and, unless the
 * context already has one, the default content type. It then decides browser caching before
 * handing off to the derived ProcessRequestCallback. Caching is opt-in through SupportsCaching or
 * a per-request SupportsContextCaching override. A handler that supplies an etag from
 * GetBrowserCacheValues can end the request early with Not_Modified, without running its callback.
 * EtagBuilder gives those overrides a way to build that etag from a fixed prefix plus
 * ';'-terminated values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web {
	public abstract class BaseRequestHandler<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext {
		public abstract bool RequiresAuthentication { get; }
        protected abstract bool SupportsCaching { get; }
        protected abstract string DefaultContentType { get; }

        protected abstract HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext);

        public virtual SecurityTypeEnum RequiredSecurityType {
            get{return SecurityTypeEnum.Administrator;}
        }

        protected virtual string Charset {
            get { return "utf-8"; }
        }

        /// <summary>
        /// Default for handlers without an etag. A null etag makes ProcessRequest set no caching
        /// properties, so this overload disables browser caching itself.
        /// </summary>
        protected virtual void GetBrowserCacheValues(TREQUESTCONTEXT handlerContext,
            out string etag, out int secondsInCache) {

            etag = null;
            secondsInCache = -1;

            handlerContext.DisableBrowserCaching();
        }

        /// <summary>
        /// ProcessRequest calls this four-value form. It fixes cacheability at Public and takes
        /// etag and lifetime from the three-value overload, so overriding that overload is enough
        /// unless another cacheability is wanted.
        /// </summary>
        protected virtual void GetBrowserCacheValues(TREQUESTCONTEXT handlerContext,
            out string etag, out int secondsInCache, out HttpCacheability cacheability) {

            cacheability = HttpCacheability.Public;

            GetBrowserCacheValues(handlerContext, out etag, out secondsInCache);
        }

        protected virtual bool SupportsContextCaching(TREQUESTCONTEXT handlerContext) {
            return SupportsCaching;
        }

		public HttpErrorCodeEnum ProcessRequest(TREQUESTCONTEXT handlerContext) {
            handlerContext.Response.Charset = Charset;

            if (!handlerContext.ContentTypeSet) {
                handlerContext.Response.ContentType = DefaultContentType;
            }

            if (SupportsContextCaching(handlerContext)) {
                string etag; int seconssInCache;
                HttpCacheability cacheability;
                GetBrowserCacheValues(handlerContext, out etag, out seconssInCache, out cacheability);

                // A null etag skips both the conditional check and SetBrowserCachingProperties,
                // leaving whatever the overload set up.
                if (etag != null) {
                    if (handlerContext.UseBrowserCachedResource(etag, seconssInCache)) {
                        // The browser's copy is reported usable, so the callback is skipped and no
                        // body is produced.
                        return HttpErrorCodeEnum.Not_Modified;
                    } else {
                        handlerContext.SetBrowserCachingProperties(etag, seconssInCache, cacheability);
                    }
                }
            } else {
                handlerContext.DisableBrowserCaching();
            }

            return ProcessRequestCallback(handlerContext);
        }

        public sealed class EtagBuilder {
            private readonly StringBuilder _sb;

            public EtagBuilder() {
                _sb = new StringBuilder(128);
                // Every tag's text starts with the same fixed prefix, ahead of the appended
                // values.
                _sb.Append(string.Concat(1, "5.0.7.6"));
            }
            public EtagBuilder(long value)
                : this() {
                Append(value);
            }

            public EtagBuilder(string value)
                : this() {
                Append(value);
            }
            public EtagBuilder(int value)
                : this() {
                Append(value);
            }
            public EtagBuilder(bool value)
                : this() {
                Append(value);
            }
            public EtagBuilder(System.Guid value)
                : this() {
                Append(value);
            }
            public EtagBuilder(System.DateTime value)
                : this() {
                Append(value);
            }
            public EtagBuilder(MailDirectionEnum value)
                : this() {
                Append(value);
            }

            /// <summary>
            /// Every value ends in ';' so adjacent values cannot run together; for example
            /// Append("ab").Append(1) adds "ab;1;" after the prefix.
            /// </summary>
            public EtagBuilder Append(string value) {
                _sb.Append(value).Append(';');
                return this;
            }
            public EtagBuilder Append(DateTime value) {
                return Append(value.ToFileTimeUtc());
            }
            public EtagBuilder Append(MailDirectionEnum value) {
                return Append((int)value);
            }
            public EtagBuilder Append(int value) {
                return Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            public EtagBuilder Append(long value) {
                return Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            public EtagBuilder Append(bool value) {
                // The char converts implicitly to int, so this calls Append(int): true appends
                // "49;" and false appends "48;".
                return Append(value ? '1' : '0');
            }
            public EtagBuilder Append(System.Guid value) {
                // The Guid's 16 bytes become a 24-character Base64 string.
                return Append(System.Convert.ToBase64String(value.ToByteArray()));
            }
            public override string ToString() {
                // The etag is RequestHandlerContext.CalculateEtag applied to the accumulated text,
                // not the raw text itself.
                return RequestHandlerContext.CalculateEtag(_sb.ToString());
            }
        }
    }
}
