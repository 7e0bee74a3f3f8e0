using System.Drawing;
using System.IO;
using System.Web;
using PellaLor.Common.Web.Controls;
using Xunit;

namespace PellaLor.Tests.Web
{
	/// <summary>
	/// The site's PellaLor.axd handler factory answers a button image request ("sfh=ExImageButton", as ExFileUpload builds it)
	/// with the button image streamer, which draws a button as wide as its text.
	/// </summary>
	public class ExImageButtonHttpHandlerTests
	{
		[Fact]
		public void TheSiteFactoryAnswersAButtonImageRequestWithAButtonSizedToItsText()
		{
			string query = "sfh=ExImageButton&ver=5.2.1.6&txt=" + HttpUtility.UrlEncode("Browse");
			HttpContext context = new HttpContext(
				new HttpRequest("PellaLor.axd", "http://127.0.0.1/PellaLor.axd?" + query, query),
				new HttpResponse(TextWriter.Null));

			Assert.IsType<ExImageButtonHttpHandler>(new HttpHandlerFactory().GetHandler(context, "GET", "PellaLor.axd?" + query, null));

			using (MemoryStream shortButton = new MemoryStream())
			using (MemoryStream longButton = new MemoryStream())
			{
				ExImageButtonHttpHandler.WriteButton("OK", false, false, shortButton);
				ExImageButtonHttpHandler.WriteButton("Delete all selected mails", true, false, longButton);
				shortButton.Position = 0;
				longButton.Position = 0;
				using (Bitmap shortImage = new Bitmap(shortButton))
				using (Bitmap longImage = new Bitmap(longButton))
				{
					Assert.Equal(ExImageButtonHttpHandler.BUTTON_HEIGHT, shortImage.Height);
					Assert.True(longImage.Width > shortImage.Width + 50);
				}
			}
		}
	}
}
