/*
 * Builds the JSON reply for viewing one quarantined email. The constructor formats the HTML body,
 * the plain body and the header once, each by its own rule. JsonSerialize then writes them along
 * with the mail ID, user ID and mail direction. Any part that is null is replaced by quarantine
 * text 43 for the language.
 */
using System;
using System.Reflection;
using System.Web;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
  /// <summary>
  /// All fields are readonly and set only in the constructor, so an instance always serializes the
  /// same values.
  /// </summary>
  public sealed class QuarantinePageControlGetEmailResponse : IJSONWritableObject
  {
    private readonly string _mailID;
    private readonly Guid _uniqueUserID;
    private readonly string _htmlBody;
    private readonly string _plainBody;
    private readonly string _header;
    private readonly MailDirectionEnum _mailDirection;

    internal QuarantinePageControlGetEmailResponse(
      string mailID, 
      Guid uniqueUserID,
      QuarantinedEmailContent content,
      MailDirectionEnum mailDirection,
      int languageID)
    {
      _mailID = mailID;
      _uniqueUserID = uniqueUserID;
      _mailDirection = mailDirection;

      _htmlBody = FormatHtmlBody(content.HtmlBody, languageID);
      _plainBody = FormatPlainBody(content.PlainBody, languageID);
      _header = FormatHeader(content.Header, languageID);

    }

    /// <summary>
    /// Writes the current instance to the JSON response.
    /// </summary>
    public void JsonSerialize(JsonWriter writer)
    {
      writer.Serialize(
        writer.CreateAttributeSerializer("HtmlBody", _htmlBody, true),
        writer.CreateAttributeSerializer("PlainBody", _plainBody, true),
        writer.CreateAttributeSerializer("Header", _header, true),
        writer.CreateAttributeSerializer("MailID", _mailID, true),
        writer.CreateAttributeSerializer("UniqueUserID", _uniqueUserID, true),
        writer.CreateAttributeSerializer("MailDirection", _mailDirection, true));
    }

    private static string FormatHeader(string content, int languageID)
    {
      if (content != null)
      {
        content = FormatPlainBody(content, languageID);
        // After plain formatting, a blank line has become "<br/><br/>", so the header is cut at
        // the first blank line. For example, "A\r\nB\r\n\r\nC" becomes "A<br/>B<br/><br/>C" and is
        // cut to "A<br/>B".
        int index = content.IndexOf("<br/><br/>", StringComparison.CurrentCultureIgnoreCase);
        return index == -1 ? content : content.Substring(0, index);
      }
      return QuarantinePolicyActionTextResource.GetText(languageID, 43);
    }

    private static string FormatPlainBody(string content, int languageID)
    {
      if (content != null)
      {
        content = Functions.EnsureTextFormattingForBrowserDisplay(content);
        // The text is HTML-encoded before the breaks are inserted, so the email's own markup shows
        // as text while the added <br/> tags render. Newlines fold to \r and \r\r pairs collapse,
        // so a CRLF counts once. Each remaining \r becomes <br/>, and tabs become single spaces.
        return HttpUtility.HtmlEncode(content).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " ");
      }
      return QuarantinePolicyActionTextResource.GetText(languageID, 43);
    }

    private static string FormatHtmlBody(string content, int languageID)
    {
      string result;
      if (content != null)
      {
        try
        {
          string securityInfoImgPath = null;
          // The callback ignores its src argument and always returns the same data URI of an
          // embedded GIF. The GIF is loaded from the assembly on first use and reused for later
          // callbacks during this formatting.
          result = Functions.EnsureTextFormattingForBrowserDisplay(
              Functions.PrepareHtmlForDisplay(content, "quarantine", src =>
                {
                  if (securityInfoImgPath == null)
                  {
                    securityInfoImgPath = "data:image/gif;base64," +
                                          Convert.ToBase64String(ResourceExtractor.LoadFile("PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.SecurityInformation.gif", Assembly.GetExecutingAssembly()));
                  }

                  return securityInfoImgPath;
                }, true));
        }
        catch
        {
          // If preparation throws for any reason, the unprepared HTML is used with only the
          // display formatting applied.
          result = Functions.EnsureTextFormattingForBrowserDisplay(content);
        }
      }
      else
      {
        return QuarantinePolicyActionTextResource.GetText(languageID, 43);
      }
      return result;
    }
  }
}
