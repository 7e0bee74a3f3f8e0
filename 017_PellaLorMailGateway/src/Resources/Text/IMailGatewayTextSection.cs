using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Resources.Text
{
	/// <summary>
	/// Marks a text section of the Mail Gateway product.
	/// </summary>
	public interface IMailGatewayTextSection : ITextSection
	{
	}
}
