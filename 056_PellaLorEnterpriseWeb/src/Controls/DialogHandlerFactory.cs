using System;
using System.Web;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// The PellaLor.axd handler factory of the dialog pages: DialogWindowBase builds its URLs from
	/// HandlerName and HandlerNameKey; a subclass creates the pages it knows and hands the rest to
	/// this base.
	/// </summary>
	public class DialogHandlerFactory : GenericHTTPHandlerFactory
	{
		/// <summary>
		/// No dialog page of its own: null.
		/// </summary>
		public override IHttpHandler GetHandler(HttpContext context, String requestType, String url, String pathTranslated)
		{
			return null;
		}
	}
}
