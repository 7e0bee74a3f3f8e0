using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// The addresses of the partner's web pages that the product links to by a page key ("BUYNOW"
  /// for the purchase page, a product code such as "SFSMTP" for a product's page): one "goto" page
  /// on the partner's site (WhitelabelConfiguration.PartnerUrl) that takes the key, the language
  /// and, where given, the product the page is about.
  /// </summary>
  public static class GotoPageManager
  {
    private const string GOTO_PAGE = "/goto.aspx";

    /// <summary>
    /// The address of the page with the key, in the language.
    /// </summary>
    public static string GetUrl(string pageKey, int languageID)
    {
      return GetUrl(pageKey, languageID, null);
    }

    /// <summary>
    /// The address of the page with the key, in the language.
    /// </summary>
    public static string GetUrl(string pageKey, PellaLor.Common.Resources.Text.TextResource.LCIDEnum language)
    {
      return GetUrl(pageKey, (int)language, null);
    }

    /// <summary>
    /// The address of the page with the key, in the language, about the product.
    /// </summary>
    public static string GetUrl(string pageKey, int languageID, string product)
    {
      string url = WhitelabelConfiguration.PartnerUrl.TrimEnd('/') + GOTO_PAGE
        + "?page=" + Uri.EscapeDataString(pageKey ?? string.Empty)
        + "&lcid=" + Conversion.ToStringLookup(languageID);
      if (!string.IsNullOrEmpty(product))
      {
        url += "&product=" + Uri.EscapeDataString(product);
      }
      return url;
    }
  }
}
