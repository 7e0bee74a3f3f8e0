/*
 * Streams a user group's toolbar image as an uncached JPEG. It prefers a temporary byte array
 * cached under the current user's name and otherwise asks the data layer. The bytes are decoded
 * and re-encoded as JPEG, and any failure yields a 1×1 image instead.
 */
using System;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Web;

using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Summary description for ToolbarImageStreamer.
	/// </summary>
	public class ToolbarImageStreamer : IHttpHandler
	{
		private const string CACHE_SEMTOOLBAR_IMAGE_KEY="SEMTOOLBARIMAGE";

		#region IHttpHandler Members

		public void ProcessRequest(HttpContext context)
		{
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			byte[] imageBytes = null;

			context.Response.ContentType = "image/jpeg";

			try
			{
				imageBytes = HttpContext.Current.Cache.Get("SEMTOOLBAR_IMAGE_TEMPORARY" + context.User.Identity.Name) as byte[];
				if (imageBytes == null)
	 				imageBytes = DataInterface.GetSEMToolbarImage(Convert.ToInt32(context.Request.QueryString["usergroupid"]));
				// Null or empty bytes write no body, though the JPEG content type is still set.
				if ((imageBytes != null) && (imageBytes.Length > 0))
				{
					using(MemoryStream stream = new MemoryStream(imageBytes, false))
					{
						Bitmap image = new Bitmap(stream);
						image.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
						image.Dispose();
						stream.Close();
					}
				}
			}
			catch (Exception)
			{
				// Gives the client a valid one-pixel JPEG.
				Bitmap image = new Bitmap(1,1);
				image.Save(context.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
				image.Dispose();
			}

			context.ApplicationInstance.CompleteRequest();
		}

		#endregion

		#region IHttpHandler Members
		public bool IsReusable{get{return true;}}
		#endregion
	}
}
