using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// Makes the product's own mails (notifications, reports, non-delivery reports, replaced
    /// content) in the product's style: an HTML body framed by the product's header, in the
    /// product's colours. The engine registers its formatter as a singleton.
    /// </summary>
    public interface ISolutionEmailFormatter : ISingleton
    {
        /// <summary>
        /// The colours of the product's mails.
        /// </summary>
        ISolutionEmailStyleInformation StyleInformation { get; }

        /// <summary>
        /// Adds the transparent spacer image to the mail and gives its content ID.
        /// </summary>
        string AddTransparentGifAttachment(IPluginMail mail);

        /// <summary>
        /// Sets the mail's HTML body to the given HTML in the product's frame.
        /// </summary>
        void FormatSolutionHtmlBody(IPluginMail mail, IASCIIStringBuffer html, bool embedContentInTable = false);

        void FormatSolutionHtmlBody(IPluginMail mail, StringBuilder html, bool embedContentInTable = false);

        void FormatSolutionHtmlBody(IPluginMail mail, string html, bool embedContentInTable = false);

        /// <summary>
        /// Creates a mail in the product's style, with the given HTML as its content.
        /// </summary>
        IPluginMail CreateSolutionEmail(bool embedContentInTable = false, string title = null);

        IPluginMail CreateSolutionEmail(StringBuilder html, bool embedContentInTable = false, string title = null);

        IPluginMail CreateSolutionEmail(string html, bool embedContentInTable = false, string title = null);

        IPluginMail CreateSolutionEmail<TMAIL>(StringBuilder html, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail;

        IPluginMail CreateSolutionEmail<TMAIL>(string html = null, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail;
    }
}
