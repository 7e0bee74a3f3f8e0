using System;
using System.Web;
using PellaLor.Common.Security;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// Base of the PellaLor.axd handler factory: the "sfh" parameter of the request names the handler.
	/// Derived factories map their short handler names and leave the rest to this base, which creates
	/// the handler type named in full by a URL that BuildHandlerUrl made.
	/// </summary>
	public abstract class DynamicHttpHandlerFactory : IHttpHandlerFactory
	{
		/// <summary>
		/// The path the factory is registered under in web.config.
		/// </summary>
		public const string HANDLER_NAME = "PellaLor.axd";

		/// <summary>
		/// The query parameter that names the handler.
		/// </summary>
		public const string HANDLER_PARAMETER = "sfh";

		/// <summary>
		/// Returns the URL of the handler of the given type ("PellaLor.axd?sfh=type, assembly"); callers
		/// append their own parameters with "&amp;".
		/// </summary>
		public static string BuildHandlerUrl(Type handlerType)
		{
			if (handlerType == null)
				throw new ArgumentNullException("handlerType");
			if (!typeof(IHttpHandler).IsAssignableFrom(handlerType))
				throw new ArgumentException("The type '" + handlerType.FullName + "' is not an IHttpHandler.", "handlerType");

			return HANDLER_NAME + "?" + HANDLER_PARAMETER + "=" + HttpUtility.UrlEncode(handlerType.FullName + ", " + handlerType.Assembly.GetName().Name);
		}

		/// <summary>
		/// Creates the handler that the "sfh" parameter names in full (a URL of BuildHandlerUrl); only
		/// types that are IHttpHandler with a parameterless constructor are created.
		/// </summary>
		public virtual IHttpHandler GetHandler(HttpContext context, String requestType, String url, String pathTranslated)
		{
			DecryptedNameValueCollection queryParams = Cryptography.DecryptUrl(context.Request.QueryString);
			string handlerName = queryParams[HANDLER_PARAMETER];
			if (String.IsNullOrEmpty(handlerName))
				throw new HttpException(404, "No handler is named in the request.");

			Type handlerType = Type.GetType(handlerName, false);
			if (handlerType == null || handlerType.IsAbstract || !typeof(IHttpHandler).IsAssignableFrom(handlerType) || handlerType.GetConstructor(Type.EmptyTypes) == null)
				throw new HttpException(404, "The handler '" + handlerName + "' is unknown.");

			return (IHttpHandler)Activator.CreateInstance(handlerType);
		}

		/// <summary>
		/// Nothing is pooled: handlers are created per request.
		/// </summary>
		public virtual void ReleaseHandler(IHttpHandler handler)
		{
		}

		/// <summary>
		/// Creates a handler of the given type.
		/// </summary>
		protected static IHttpHandler GetGenericHandler<T>() where T : IHttpHandler, new()
		{
			return new T();
		}
	}
}
