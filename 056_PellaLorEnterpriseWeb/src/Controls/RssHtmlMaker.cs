using System;
using System.Web;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
    /// This class is responsible of manipulation of the html for the control.
	/// </summary>
	public class RssHtmlMaker
	{
		#region Attributes

		private int maxItems = 0;
        /// <summary>
        /// Gets or sets the maximum number of items which can appear on the control.
        /// </summary>
        public int MaxItems
		{
			get
			{
                return this.maxItems;
			}
			set
			{
                this.maxItems = value;
			}
		}
		#endregion
		/// <summary>
        /// This method manipulates the html of the control.
		/// </summary>
		/// <param name="Feed">THe RSS Feed object.</param>
		/// <param name="Template">The template for the control.</param>
		/// <param name="ItemPrefix">The template of the prefix of the item.</param>
		/// <param name="ItemSuffix">The template of the suffix of the item.</param>
		/// <param name="fromDate">The selected date of the article (The Item)</param>
        /// <returns></returns>
		public string GetHtmlContents(RssFeed Feed, string Template, string ItemPrefix, string ItemSuffix, DateTime fromDate)
		{
			string strHtmlResult=Template;
			strHtmlResult=strHtmlResult.Replace("%Title%",HttpUtility.HtmlEncode(Feed.Title));
			strHtmlResult=strHtmlResult.Replace("%Description%",Feed.Description);
			strHtmlResult=strHtmlResult.Replace("%Link%",EncodeLink(Feed.Link));
			strHtmlResult=strHtmlResult.Replace("%Language%",HttpUtility.HtmlEncode(Feed.Language));
			strHtmlResult=strHtmlResult.Replace("%Copyright%",HttpUtility.HtmlEncode(Feed.Copyright));
			strHtmlResult=strHtmlResult.Replace("%Webmaster%",HttpUtility.HtmlEncode(Feed.Webmaster));
			strHtmlResult=strHtmlResult.Replace("%PubDate%",HttpUtility.HtmlEncode(Feed.PubDate));
			strHtmlResult=strHtmlResult.Replace("%LastBuildDate%",HttpUtility.HtmlEncode(Feed.LastBuildDate));
			strHtmlResult=strHtmlResult.Replace("%Category%",HttpUtility.HtmlEncode(Feed.Category));
			strHtmlResult=strHtmlResult.Replace("%Generator%",HttpUtility.HtmlEncode(Feed.Generator));
			strHtmlResult=strHtmlResult.Replace("%Ttl%",HttpUtility.HtmlEncode(Feed.Ttl));
			strHtmlResult=strHtmlResult.Replace("%Rating%",HttpUtility.HtmlEncode(Feed.Rating));
			strHtmlResult=strHtmlResult.Replace("%Skiphours%",HttpUtility.HtmlEncode(Feed.Skiphours));
			strHtmlResult=strHtmlResult.Replace("%Skipdays%",HttpUtility.HtmlEncode(Feed.Skipdays));
			strHtmlResult=strHtmlResult.Replace("%ManagingEditor%",HttpUtility.HtmlEncode(Feed.ManagingEditor));
			string strHtmlItems="";
			string strItem="";
			int itemCount=this.maxItems;
			if (itemCount == 0 || itemCount > Feed.Items.Count)
			{
				itemCount = Feed.Items.Count;
			}
			// fill out the items.
			for (int i=0; i < itemCount; i++) 
			{
				RssItem Item=Feed.Items[i];
				DateTime pubDate;
                if (fromDate == DateTime.MinValue || !DateTime.TryParse(Item.Pubdate, out pubDate) || pubDate >= fromDate)
				{
					strItem=ItemPrefix;
					strItem=strItem.Replace("%Title%",HttpUtility.HtmlEncode(Item.Title));
					strItem=strItem.Replace("%Description%",Item.Description);
					strItem=strItem.Replace("%Link%",EncodeLink(Item.Link));
					strItem=strItem.Replace("%Author%",HttpUtility.HtmlEncode(Item.Author));
					strItem=strItem.Replace("%Comments%",HttpUtility.HtmlEncode(Item.Comments));
					strItem=strItem.Replace("%Pubdate%",HttpUtility.HtmlEncode(Item.Pubdate));
					strItem=strItem.Replace("%Guid%",HttpUtility.HtmlEncode(Item.Guid));
					strItem=strItem.Replace("%category%",HttpUtility.HtmlEncode(Item.Category));
				    strHtmlItems+=strItem;
					strItem=ItemSuffix;
					strItem=strItem.Replace("%Title%",HttpUtility.HtmlEncode(Item.Title));
					strItem=strItem.Replace("%Description%",Item.Description);
					strItem=strItem.Replace("%Link%",EncodeLink(Item.Link));
					strItem=strItem.Replace("%Author%",HttpUtility.HtmlEncode(Item.Author));
					strItem=strItem.Replace("%Comments%",HttpUtility.HtmlEncode(Item.Comments));
					strItem=strItem.Replace("%Pubdate%",HttpUtility.HtmlEncode(Item.Pubdate));
					strItem=strItem.Replace("%Guid%",HttpUtility.HtmlEncode(Item.Guid));
					strItem=strItem.Replace("%category%",HttpUtility.HtmlEncode(Item.Category));
				    strHtmlItems+=strItem;					
				}
			}
			// replace the items place holder with the actual list of items.
			strHtmlResult=strHtmlResult.Replace("%Items%",strHtmlItems);

			return strHtmlResult;
		}

        /// <summary>
        /// This method returns the manipulated html of the control.
        /// </summary>
        /// <param name="Feed">THe RSS Feed object.</param>
        /// <param name="Template">The template for the control.</param>
        /// <param name="ItemPrefix">The template of the prefix of the item.</param>
        /// <param name="ItemSuffix">The template of the suffix of the item.</param>
        /// <returns></returns>
        public string GetHtmlContents(RssFeed Feed, string Template, string ItemPrefix, string ItemSuffix)
        {
            return this.GetHtmlContents(Feed, Template, ItemPrefix, ItemSuffix, DateTime.MinValue);
        }

        /// <summary>
        /// Returns the link encoded for an attribute when it is a web address, else an empty string.
        /// </summary>
        /// <param name="link">The link of the feed or of an item.</param>
        /// <returns></returns>
        private static string EncodeLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? HttpUtility.HtmlEncode(link) : string.Empty;
        }
        
    }
}
