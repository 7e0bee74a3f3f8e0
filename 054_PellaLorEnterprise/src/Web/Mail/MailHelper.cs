using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PellaLor.Enterprise.Web.Mail
{
    /// <summary>
    /// Helps the filters build the mails they send or put in place of others.
    /// </summary>
    public sealed class MailHelper
    {
        private static readonly Regex IMAGE_SOURCE = new Regex("(<img[^>]*\\ssrc\\s*=\\s*[\"']?)([^\"'\\s>]+)", RegexOptions.IgnoreCase);

        private MailHelper()
        {
        }

        /// <summary>
        /// Embeds the images of the mail's HTML body that stand in the folder given (by their file names) in the mail, and
        /// points the body at them (cid:); other sources stay as they are.
        /// </summary>
        public static void PrepareHtmlBody(IMail mail, string imagePath)
        {
            string html = mail.HtmlBody;
            html = IMAGE_SOURCE.Replace(html, delegate(Match match)
            {
                string source = match.Groups[2].Value;
                string file = Path.Combine(imagePath, Path.GetFileName(source));
                if (source.IndexOf(':') >= 0 || !File.Exists(file))
                {
                    return match.Value;
                }
                return match.Groups[1].Value + "cid:" + mail.AddImage(file);
            });
            mail.HtmlBody = html;
        }
    }
}
