/*
 * Feeds a mail's subject, sanitized HTML body and text body into the Bayesian content parser. The
 * generic Parse accepts only IPluginMail content. Parse(IPluginMail) calls PrepareForParsing
 * before the overridable CustomParse, which subclasses replace to change which parts are read and
 * how they are tagged.
 */
using PellaLor.Common.Algorithms.Bayesian;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Bayesian
{
    public class BayesianEmailContentParser : BayesianContentParser
    {
        public override bool Parse<T>( T contentHolder )
        {
            // Content that is not an IPluginMail returns false without any parsing.
            return contentHolder is IPluginMail && Parse( contentHolder as IPluginMail );
        }

        public bool Parse(IPluginMail mail)
        {
            if(mail != null)
            {
                // Runs before CustomParse for every non-null mail.
                PrepareForParsing();

                // Custom processing
                return CustomParse( mail );
            }
            return false;
        }

        protected virtual bool CustomParse( IPluginMail mail )
        {
            // Process e-mail Subject
            string subject = mail.Subject;
            // The subject is parsed under the "Subject*" tag while both bodies are parsed untagged
            // here.
            ParseContent(subject, "Subject*");

            if (mail.HasHtmlBody)
            {
                ParseContent(Functions.SanitizeHtmlString(mail.HtmlBody));
            }

            if (mail.HasTextBody)
            {
                ParseContent(mail.TextBody);
            }

            return true;
        }
    }
}
