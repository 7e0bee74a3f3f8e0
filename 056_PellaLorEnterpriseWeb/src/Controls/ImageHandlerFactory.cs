using System;
using System.Web;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// The handler factory of the streamed images (the buttons' and toolbars' pictures: the common web controls' ExImageButton asks
	/// PellaLor_Image.axd?PellaLor_Image=ButtonDraw), mapped in web.config beside PellaLor.axd; a subclass creates the
	/// handlers it knows and hands the rest to this base.
	/// </summary>
	public class ImageHandlerFactory : GenericHTTPHandlerFactory
	{
		/// <summary>
		/// No handler of its own: null.
		/// </summary>
		public override IHttpHandler GetHandler(HttpContext context, String requestType, String url, String pathTranslated)
		{
			return null;
		}

		public static new String HandlerName
		{
			get { return "PellaLor_Image.axd"; }
		}

		public static new String HandlerNameKey
		{
			get { return "PellaLor_Image"; }
		}
	}
}
