using System.Drawing;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The colours of the product's own mails (notifications, reports, replaced content), as
    /// <see cref="Color"/> for images and as hexadecimal HTML colours for the mail body.
    /// </summary>
    public interface ISolutionEmailStyleInformation
    {
        Color BackgroundColor { get; }

        string HexBackgroundColor { get; }

        Color FontColor { get; }

        string HexFontColor { get; }

        Color ContentBackgroundColor { get; }

        string HexContentBackgroundColor { get; }
    }
}
