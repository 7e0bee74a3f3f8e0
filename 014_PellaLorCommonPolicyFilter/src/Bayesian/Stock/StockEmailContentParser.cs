/*
 * Replaces the base parsing for the stock filter. It removes "SPAM" from the subject and skips an
 * empty one. HTML and plain bodies get their own "HTML*" and "PLAIN*" tags, where the base parses
 * both untagged.
 */
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock
{
    internal sealed class StockEmailContentParser : BayesianEmailContentParser
    {
        protected override bool CustomParse(IPluginMail mail)
        {
            // Process e-mail Subject
            string subject = mail.Subject;
            // Null or empty subjects are skipped, where the base parser would pass them on.
            if(!string.IsNullOrEmpty(subject))
            {
                // string.Replace is ordinal and case-sensitive: "SPAM offer" becomes " offer", but
                // "spam" stays.
                ParseContent(subject.Replace("SPAM", string.Empty), "Subject*");
            }

            if (mail.HasHtmlBody)
            {
                ParseContent(Functions.SanitizeHtmlString(mail.HtmlBody), "HTML*");
            }

            if (mail.HasTextBody)
            {
                ParseContent(mail.TextBody, "PLAIN*");
            }

            return true;
        }
    }
}
