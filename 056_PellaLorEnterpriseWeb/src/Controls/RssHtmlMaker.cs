/*
 * Fills an HTML template from an RssFeed by plain text substitution of %Name% placeholders, first
 * with the feed's own fields and then with a block built from its items. Each item shown is
 * rendered through ItemPrefix and then ItemSuffix, which receive the same item placeholders, and
 * the joined block replaces %Items%. MaxItems limits how many of the leading items are examined,
 * and fromDate drops items published earlier.
 */
using System;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
    /// This class is responsible of manipulation of the html for the control.
	/// </summary>
	public class RssHtmlMaker
	{
		#region Attributes

		/// <summary>
		/// Zero means no limit. GetHtmlContents writes the count it used back here, so after a call
		/// on a 5-item feed with zero set, a later call renders at most 5 items.
		/// </summary>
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
			// Replace is ordinal and case-sensitive, so %title% in a template stays as it is; a
			// null feed field removes its placeholder.
			string strHtmlResult=Template;
			strHtmlResult=strHtmlResult.Replace("%Title%",Feed.Title);
			strHtmlResult=strHtmlResult.Replace("%Description%",Feed.Description);
			strHtmlResult=strHtmlResult.Replace("%Link%",Feed.Link);
			strHtmlResult=strHtmlResult.Replace("%Language%",Feed.Language);
			strHtmlResult=strHtmlResult.Replace("%Copyright%",Feed.Copyright);
			strHtmlResult=strHtmlResult.Replace("%Webmaster%",Feed.Webmaster);
			strHtmlResult=strHtmlResult.Replace("%PubDate%",Feed.PubDate);
			strHtmlResult=strHtmlResult.Replace("%LastBuildDate%",Feed.LastBuildDate);
			strHtmlResult=strHtmlResult.Replace("%Category%",Feed.Category);
			strHtmlResult=strHtmlResult.Replace("%Generator%",Feed.Generator);
			strHtmlResult=strHtmlResult.Replace("%Ttl%",Feed.Ttl);
			strHtmlResult=strHtmlResult.Replace("%Rating%",Feed.Rating);
			strHtmlResult=strHtmlResult.Replace("%Skiphours%",Feed.Skiphours);
			strHtmlResult=strHtmlResult.Replace("%Skipdays%",Feed.Skipdays);
			strHtmlResult=strHtmlResult.Replace("%ManagingEditor%",Feed.ManagingEditor);
			// Items are collected here and put into %Items% only after the feed placeholders are
			// filled, so an item's own text containing %Title% is never swapped for the feed
			// title.
			string strHtmlItems="";
			string strItem="";
			// Example: MaxItems 0 or 20 on a feed of 8 items becomes 8; MaxItems 3 stays 3.
			if (this.maxItems == 0 || this.maxItems > Feed.Items.Count)
			{
				this.maxItems = Feed.Items.Count;
			}
			// fill out the items.
			for (int i=0; i < this.maxItems; i++) 
			{
				RssItem Item=Feed.Items[i];
                // The date filter runs inside the count limit: with MaxItems 5 and two of the
                // first five items older than fromDate, three are rendered and later items are not
                // looked at. An unparseable Pubdate makes DateTime.Parse throw.
                if (DateTime.Parse(Item.Pubdate) >= fromDate)
				{
					strItem=ItemPrefix;
					strItem=strItem.Replace("%Title%",Item.Title);
					strItem=strItem.Replace("%Description%",Item.Description);
					strItem=strItem.Replace("%Link%",Item.Link);
					strItem=strItem.Replace("%Author%",Item.Author);
					strItem=strItem.Replace("%Comments%",Item.Comments);
					strItem=strItem.Replace("%Pubdate%",Item.Pubdate);
					strItem=strItem.Replace("%Guid%",Item.Guid);
					// The item placeholder is lowercase %category%, unlike the feed's %Category%.
					strItem=strItem.Replace("%category%",Item.Category);
				    strHtmlItems+=strItem;
					strItem=ItemSuffix;
					strItem=strItem.Replace("%Title%",Item.Title);
					strItem=strItem.Replace("%Description%",Item.Description);
					strItem=strItem.Replace("%Link%",Item.Link);
					strItem=strItem.Replace("%Author%",Item.Author);
					strItem=strItem.Replace("%Comments%",Item.Comments);
					strItem=strItem.Replace("%Pubdate%",Item.Pubdate);
					strItem=strItem.Replace("%Guid%",Item.Guid);
					strItem=strItem.Replace("%category%",Item.Category);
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
            // DateTime.MinValue lets every item with a parseable date through the filter.
            return this.GetHtmlContents(Feed, Template, ItemPrefix, ItemSuffix, DateTime.MinValue);
        }
        
    }
}
