using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace PellaLor.Enterprise.Web.Controls
{
  #region RssReader Delegates

  /// <summary>
  /// The handler receives RssReaderErrorEventArgs with the error details.
  /// </summary>
  public delegate void RssReaderErrorEventHandler(object sender, RssReaderErrorEventArgs e);

  #endregion RssReader Delegates

  #region RssReader Structs

  /// <summary>
  /// All fields are strings, including dates, Ttl and skip values, so no parsing or validation
  /// happens when a feed is stored here.
  /// </summary>
  [Serializable()]
  public struct RssFeed
  {
    /// <summary>
    /// As a struct, RssFeed is copied on assignment. Changing a field of a copy does not change the
    /// original.
    /// </summary>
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
    /// <summary>
    /// Items is a reference-type member, so copies of the struct share the same item collection.
    /// </summary>
    public RssItems Items;
    /// <summary>
    /// ErrorMessage lets a failed read be returned in the same struct as a successful one.
    /// </summary>
    public string ErrorMessage;
  }

  /// <summary>
  /// RssItem is a value type, so a default RssItem has every string field set to null.
  /// </summary>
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

}
