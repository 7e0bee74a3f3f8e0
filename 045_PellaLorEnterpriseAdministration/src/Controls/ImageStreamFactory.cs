/*
 * Maps the handler-name query value to a new image handler for each request. ToolbarImage,
 * ButtonDraw, GraphDraw and MenuDraw get the streamers in this namespace, and any other name goes
 * to the base factory.
 */
using System.Web;
using System.Security.Cryptography;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for ImageStreamFactory.
	/// </summary>
	public class ImageStreamFactory : ImageHandlerFactory
	{
		#region IHttpHandlerFactory Members
		public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			switch (context.Request.QueryString[HandlerNameKey])
			{
				case "ToolbarImage":
					return new ToolbarImageStreamer();
				case "ButtonDraw":
					return new ButtonImageStreamer();
				case "GraphDraw":
					return new GraphImageStreamer();
				case "MenuDraw":
					return new MenuImageStreamer();
				default:
					return base.GetHandler(context, requestType, url, pathTranslated);
			}
		}

		#endregion
	}
}
