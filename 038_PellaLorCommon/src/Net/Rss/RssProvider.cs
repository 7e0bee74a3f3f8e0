using System;
using System.Globalization;
using System.Xml;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;

namespace PellaLor.Common.Net.Rss
{
	/// <summary>
	/// Fetches the latest news of the product from the RSS 2.0 feed that
	/// <see cref="WhitelabelConfiguration.LatestNewsRSSUrl"/> names.
	/// </summary>
	public sealed class RssProvider
	{
		/// <summary>
		/// Downloads and reads the news feed.
		/// </summary>
		/// <param name="itemList">The items of the feed; null when it cannot be had.</param>
		/// <param name="rssFeedUri">The address of the feed.</param>
		/// <returns>True when the feed was downloaded and read.</returns>
		public bool GetLatestNews(out IRssItemList itemList, out string rssFeedUri)
		{
			rssFeedUri = WhitelabelConfiguration.LatestNewsRSSUrl;
			return Download(rssFeedUri, out itemList);
		}

		/// <summary>
		/// Downloads and reads the news feed in a language: the feed's "l" query value (the
		/// language of the feed, "l=en" in the configured address) becomes the two-letter ISO 639-1
		/// code of the language; an unknown language keeps the configured address.
		/// </summary>
		/// <param name="languageID">The LCID of the language.</param>
		/// <param name="itemList">The items of the feed; null when it cannot be had.</param>
		/// <param name="rssFeedUri">The address of the feed.</param>
		/// <returns>True when the feed was downloaded and read.</returns>
		public bool GetLatestNews(int languageID, out IRssItemList itemList, out string rssFeedUri)
		{
			rssFeedUri = GetLanguageFeedUri(WhitelabelConfiguration.LatestNewsRSSUrl, languageID);
			return Download(rssFeedUri, out itemList);
		}

		/// <summary>
		/// Sets the "l" query value of the feed address to the language's ISO 639-1 code.
		/// </summary>
		private static string GetLanguageFeedUri(string rssFeedUri, int languageID)
		{
			string language;
			try
			{
				language = new CultureInfo(languageID).TwoLetterISOLanguageName;
			}
			catch (ArgumentException)
			{
				return rssFeedUri;
			}

			return System.Text.RegularExpressions.Regex.Replace(rssFeedUri, @"([?&]l=)[^&]*", "${1}" + language);
		}

		/// <summary>
		/// Downloads and reads the feed at the address.
		/// </summary>
		private static bool Download(string rssFeedUri, out IRssItemList itemList)
		{
			itemList = null;

			try
			{
				string content;
				using (HttpClient httpClient = new HttpClient())
				{
					if (!httpClient.DownloadString(rssFeedUri, out content))
					{
						return false;
					}
				}

				itemList = Parse(content);
				return true;
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught);
				}
				return false;
			}
		}

		/// <summary>
		/// Reads the items of an RSS 2.0 document (rss/channel/item).
		/// </summary>
		private static IRssItemList Parse(string content)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(content);

			RssItemList list = new RssItemList();
			foreach (XmlNode item in document.SelectNodes("/rss/channel/item"))
			{
				list.Add(new RssItem(
					GetText(item, "title"),
					GetText(item, "link"),
					GetText(item, "description"),
					GetText(item, "category"),
					ParseDate(GetText(item, "pubDate"))));
			}
			return list;
		}

		private static string GetText(XmlNode item, string name)
		{
			XmlNode node = item.SelectSingleNode(name);
			return node == null ? null : node.InnerText.Trim();
		}

		/// <summary>
		/// Reads an RFC 822 date as RSS writes it ("Mon, 07 Dec 2026 10:00:00 GMT" or with a
		/// numeric zone); a missing or unreadable date gives DateTime.MinValue, so the item is
		/// never newer than a stored date.
		/// </summary>
		private static DateTime ParseDate(string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				string date = value.Replace("GMT", "+0000").Replace("UT", "+0000").Replace("Z", "+0000");
				DateTimeOffset result;
				if (DateTimeOffset.TryParseExact(date, new string[] { "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz" },
					CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result)
					|| DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
				{
					return result.LocalDateTime;
				}
			}
			return DateTime.MinValue;
		}
	}
}
