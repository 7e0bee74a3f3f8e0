/*
 * Chooses the handler for PellaLor.axd requests by the "sfh" query value, read after
 * Cryptography.DecryptUrl decrypts the query string. Known names map to GetGenericHandler of a
 * fixed type, and any other value, including a missing one, falls back to
 * DynamicHttpHandlerFactory. A static dictionary, used under lock, keeps one handler per runtime
 * type for subclasses that build handlers with arguments.
 */
using System;
using System.Web;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.Menu;

namespace PellaLor.Common.Web.Controls
{
	public class HttpHandlerFactory : DynamicHttpHandlerFactory
	{
		public HttpHandlerFactory()
		{
		}

		public override IHttpHandler GetHandler(HttpContext context, String requestType, String url, String pathTranslated)
		{
			DecryptedNameValueCollection queryParams = Cryptography.DecryptUrl(context.Request.QueryString);

			IHttpHandler handler = null;
			// A null "sfh" matches no case and reaches the default branch.
			switch (queryParams["sfh"])
			{
				case "MenuHttpHandler":
					// This factory has no menu text section to construct the handler with, so it
					// throws.
					throw new ArgumentException("Must initialize MenuHttpHandler with IMenuDefinitionTextSection in constructor");
				case "MenuDraw":
					handler = GetGenericHandler<MenuImageStreamer>();
					break;
				case "ExImageButton":
					handler = GetGenericHandler<ExImageButtonHttpHandler>();
					break;
				case "ExTinyMCEImage":
					handler = GetGenericHandler<ExTinyMCEImageStreamerHttpHandler>();
					break;
				case ExFileUploadHandler.HANDLER_NAME:
					handler = GetGenericHandler<ExFileUploadHandler>();
					break;
				default:
					handler = base.GetHandler(context, requestType, url, pathTranslated);
					break;
			}
			return handler;
		}

		/// <summary>
		/// The handlers that are built with arguments (the menu's, the plug-in pages'), kept once per type for the
		/// application's lifetime.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Type, IHttpHandler> _handlerCache = new System.Collections.Generic.Dictionary<Type, IHttpHandler>();

		/// <summary>
		/// The handler of the type that AddHandlerToCache kept, or null.
		/// </summary>
		protected static IHttpHandler GetHandlerFromCache(Type handlerType)
		{
			// Dictionary is not thread-safe, and concurrent requests reach the cache, so every
			// access locks on it.
			lock (_handlerCache)
			{
				IHttpHandler handler;
				return _handlerCache.TryGetValue(handlerType, out handler) ? handler : null;
			}
		}

		/// <summary>
		/// Keeps the handler under its type, in place of one kept before.
		/// </summary>
		protected static void AddHandlerToCache(IHttpHandler handler)
		{
			lock (_handlerCache)
			{
				// The key is the runtime type, so each subclass of a handler gets its own entry.
				_handlerCache[handler.GetType()] = handler;
			}
		}
	}
}
