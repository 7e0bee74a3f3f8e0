using System;
using System.Web;

namespace PellaLor.Common.Net.Rss
{
	/// <summary>
	/// One item of an RSS 2.0 news feed.
	/// </summary>
	[Serializable]
	public sealed class RssItem : IRssItem
	{
		public RssItem(string title, string link, string description, string category, DateTime pubDate)
		{
			Title = title ?? string.Empty;
			Link = link ?? string.Empty;
			Description = description ?? string.Empty;
			Category = category ?? string.Empty;
			PubDate = pubDate;
		}

		/// <summary>Gets the title of the item.</summary>
		public string Title { get; private set; }

		/// <summary>Gets the address the item links to; empty when it has none.</summary>
		public string Link { get; private set; }

		/// <summary>Gets the description (HTML) of the item.</summary>
		public string Description { get; private set; }

		/// <summary>Gets the category of the item; empty when it has none.</summary>
		public string Category { get; private set; }

		/// <summary>Gets when the item was published.</summary>
		public DateTime PubDate { get; private set; }

		/// <summary>
		/// Gets the item as HTML, in an element whose class is its category (the latest news page
		/// filters the items by it): the title, linked when the item has a link, the date and the
		/// description, which is HTML already.
		/// </summary>
		public string GetHtmlOutput()
		{
			string title = HttpUtility.HtmlEncode(Title);
			if (Link.Length != 0)
			{
				title = "<a href=\"" + HttpUtility.HtmlAttributeEncode(Link) + "\" target=\"_blank\">" + title + "</a>";
			}
			return "<div class=\"" + HttpUtility.HtmlAttributeEncode(Category) + "\"><b>" + title + "</b> " +
				HttpUtility.HtmlEncode(PubDate.ToString("d")) + "<br/>" + Description + "</div>";
		}
	}
}
