using System;
using System.IO;
using PellaLor.Enterprise.Web.Controls;
using Xunit;

namespace PellaLor.Tests.EnterpriseWeb
{
	/// <summary>
	/// The latest news of the older administration site: a feed read by 056's RssReader and made into the news box's
	/// HTML with the item template of DataInterface.
	/// </summary>
	public class RssReaderTests
	{
		private const string ItemTemplate = "<div id=\"%category%\">[%category%] <a href=\"%Link%\">%Title%</a> %Pubdate%<div>%Description%</div></div>";

		private static string NewsBox(string items)
		{
			string feed = Path.GetTempFileName();
			try
			{
				File.WriteAllText(feed, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title>" + items + "</channel></rss>");
				return RssReader.CreateHtml(new RssReader().Retrieve(feed), "%Items%", ItemTemplate, "", 50);
			}
			finally
			{
				File.Delete(feed);
			}
		}

		[Fact]
		public void AnItemsTextIsShownAsTextAndItsDescriptionAsHtml()
		{
			string html = NewsBox("<item><title>Mail &lt; 10 MB is scanned faster</title><link>http://www.vendor.example/news?id=1&amp;lang=en</link>"
				+ "<category>Release</category><pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate><description>&lt;b&gt;Faster&lt;/b&gt; scanning</description></item>");

			Assert.Equal("<div id=\"Release\">[Release] <a href=\"http://www.vendor.example/news?id=1&amp;lang=en\">Mail &lt; 10 MB is scanned faster</a>"
				+ " Tue, 10 Jun 2003 04:00:00 GMT<div><b>Faster</b> scanning</div></div>", html);
		}

		[Fact]
		public void AnItemWithoutAPublicationDateIsShownWithTheOthers()
		{
			string html = NewsBox("<item><title>Dated</title><pubDate>Tue, 10 Jun 2003 04:00:00 GMT</pubDate></item><item><title>Undated</title></item>");

			Assert.Contains(">Dated</a>", html);
			Assert.Contains(">Undated</a>", html);
		}

		[Fact]
		public void ANewsBoxFromADateLeavesOutOlderItemsAndShowsThoseWithoutAPublicationDate()
		{
			RssFeed feed = new RssFeed();
			feed.Items = new RssItems();
			feed.Items.Add(new RssItem { Title = "Old", Pubdate = "Tue, 10 Jun 2003 04:00:00 GMT" });
			feed.Items.Add(new RssItem { Title = "Undated" });
			feed.Items.Add(new RssItem { Title = "New", Pubdate = "Wed, 10 Jun 2026 04:00:00 GMT" });

			Assert.Equal("[Undated][New]", new RssHtmlMaker().GetHtmlContents(feed, "%Items%", "[%Title%]", "", new DateTime(2020, 1, 1)));
		}

		[Fact]
		public void AMakerUsedAgainShowsEveryItemOfALargerFeed()
		{
			RssHtmlMaker maker = new RssHtmlMaker();
			RssFeed feed = new RssFeed();
			feed.Items = new RssItems();
			feed.Items.Add(new RssItem { Title = "First" });
			maker.GetHtmlContents(feed, "%Items%", "[%Title%]", "");
			feed.Items.Add(new RssItem { Title = "Second" });

			Assert.Equal("[First][Second]", maker.GetHtmlContents(feed, "%Items%", "[%Title%]", ""));
		}
	}
}
