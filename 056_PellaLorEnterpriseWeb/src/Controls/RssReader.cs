/*
 * Retrieve loads the document through XmlDocument, finds /rss/channel, then copies fixed child
 * names of the channel and of every direct item child into value-type records through the Text
 * helper, which turns a missing element into an empty string. Any exception along the way is
 * caught and kept as a message, so the method itself does not throw for a bad feed. CreateHtml
 * holds no state and only forwards a feed, a template, item wrappers and an item limit to the HTML
 * maker.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace PellaLor.Enterprise.Web.Controls
{
  #region RssReader Delegates

  public delegate void RssReaderErrorEventHandler(object sender, RssReaderErrorEventArgs e);

  #endregion RssReader Delegates

  #region RssReader Structs

  [Serializable()]
  public struct RssFeed
  {
    public string Title;
    public string Description;
    public string Link;
    public string Language;
    public string Copyright;
    public string Webmaster;
    public string PubDate;
    public string LastBuildDate;
    public string Category;
    public string Generator;
    public string Ttl;
    public string Rating;
    public string Skiphours;
    public string Skipdays;
    public string ManagingEditor;
    public RssItems Items;
    /// <summary>
    /// Stays null when Retrieve succeeds; on failure it holds the exception message, and fields not
    /// reached before the failure stay null.
    /// </summary>
    public string ErrorMessage;
  }

  [Serializable()]
  public struct RssItem
  {
    public string Title;
    public string Description;
    public string Link;
    public string Author;
    public string Comments;
    public string Pubdate;
    public string Guid;
    public string Category;
  }

  #endregion RssReader Structs

  #region RssReader

  /// <summary>
  /// Reads an RSS 2.0 feed (the channel and its items) into an RssFeed, and makes its HTML through RssHtmlMaker (the
  /// administration site's latest news, DataInterface). A feed that cannot be read comes back with ErrorMessage set.
  /// </summary>
  public class RssReader
  {
    public RssFeed Retrieve(string url)
    {
      RssFeed feed = new RssFeed();
      // Created before the try, so even a failed read returns a feed whose Items is an empty
      // collection rather than the default.
      feed.Items = new RssItems();
      try
      {
        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        document.Load(url);
        System.Xml.XmlNode channel = document.SelectSingleNode("/rss/channel");
        // A well-formed document with no rss root holding a channel goes down the same catch path
        // as a load error.
        if (channel == null)
          throw new FormatException("No RSS channel in " + url);
        feed.Title = Text(channel, "title");
        feed.Description = Text(channel, "description");
        feed.Link = Text(channel, "link");
        feed.Language = Text(channel, "language");
        feed.Copyright = Text(channel, "copyright");
        feed.Webmaster = Text(channel, "webMaster");
        feed.PubDate = Text(channel, "pubDate");
        feed.LastBuildDate = Text(channel, "lastBuildDate");
        feed.Category = Text(channel, "category");
        feed.Generator = Text(channel, "generator");
        feed.Ttl = Text(channel, "ttl");
        feed.Rating = Text(channel, "rating");
        feed.Skiphours = Text(channel, "skipHours");
        feed.Skipdays = Text(channel, "skipDays");
        feed.ManagingEditor = Text(channel, "managingEditor");
        // Only item elements directly under the channel are read, in document order; the name
        // match is case-sensitive, so an Item element is skipped.
        foreach (System.Xml.XmlNode node in channel.SelectNodes("item"))
        {
          RssItem item = new RssItem();
          item.Title = Text(node, "title");
          item.Description = Text(node, "description");
          item.Link = Text(node, "link");
          item.Author = Text(node, "author");
          item.Comments = Text(node, "comments");
          item.Pubdate = Text(node, "pubDate");
          item.Guid = Text(node, "guid");
          item.Category = Text(node, "category");
          feed.Items.Add(item);
        }
      }
      catch (Exception ex)
      {
        feed.ErrorMessage = ex.Message;
      }
      return feed;
    }

    public static string CreateHtml(RssFeed feed, string template, string itemPrefix, string itemSuffix, int maxItems)
    {
      RssHtmlMaker maker = new RssHtmlMaker();
      maker.MaxItems = maxItems;
      return maker.GetHtmlContents(feed, template, itemPrefix, itemSuffix);
    }

    /// <summary>
    /// Takes the first child element with that name and returns its InnerText, or an empty string
    /// when there is none. InnerText joins nested text, so a skipHours with hour children 1 and 2
    /// yields "12".
    /// </summary>
    private static string Text(System.Xml.XmlNode parent, string name)
    {
      System.Xml.XmlNode node = parent.SelectSingleNode(name);
      return node == null ? "" : node.InnerText;
    }
  }

  #endregion RssReader

}
