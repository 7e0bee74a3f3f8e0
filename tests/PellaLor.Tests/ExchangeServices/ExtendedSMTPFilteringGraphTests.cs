using System;
using System.IO;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Statistics;
using Xunit;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The extended SMTP filtering statistics graph: the URL its context builds is answered by the site's PellaLor.axd factory
	/// with the graph's handler, and the context the handler reads back from that URL is the one that was built (its
	/// statistics' cache id, its image's tag and its 24-hour view). (Mono's chart control draws nothing: Chart.SaveImage
	/// throws NotImplementedException, so the drawing itself is not tried here.)
	/// </summary>
	public class ExtendedSMTPFilteringGraphTests
	{
		[Fact]
		public void TheGraphUrlIsServedByItsHandlerWhichReadsBackTheContextThatBuiltIt()
		{
			ExtendedSMTPFilteringGraphContext built = new ExtendedSMTPFilteringGraphContext();
			built.LanguageID = 2057;
			built.TimeZone = TimeZoneEx.CurrentTimeZone;
			built.EndDate = new DateTime(2026, 12, 1, 14, 0, 0);
			built.StartDate = built.EndDate.AddHours(-23);
			built.UniqueMailEnabledEntityID = Guid.NewGuid();

			string url = built.BuildGraphUrl();
			int query = url.IndexOf('?');
			HttpContext context = new HttpContext(
				new HttpRequest("PellaLor.axd", "http://127.0.0.1/" + url, url.Substring(query + 1)),
				new HttpResponse(TextWriter.Null));
			Assert.IsType<ExtendedSMTPFilteringGraphStreamer>(new HttpHandlerFactory().GetHandler(context, "GET", url, null));

			ExtendedSMTPFilteringGraphContext requested = ExtendedSMTPFilteringGraphContext.Create(context);
			Assert.Equal(built.CacheID, requested.CacheID);
			Assert.Equal(built.ETag, requested.ETag);
			Assert.True(requested.Is24HourView);
		}
	}
}
