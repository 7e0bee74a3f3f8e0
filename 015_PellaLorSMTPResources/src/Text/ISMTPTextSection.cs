using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Resources.Text
{
    /// <summary>
    /// Marks a text section of the SMTP product line.
    /// </summary>
    public interface ISMTPTextSection : ITextSection
    {
    }
}
