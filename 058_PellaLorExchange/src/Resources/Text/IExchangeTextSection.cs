using PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Resources.Text
{
    /// <summary>
    /// Marks a text section of the Exchange product.
    /// </summary>
    public interface IExchangeTextSection : ITextSection
    {
    }
}
