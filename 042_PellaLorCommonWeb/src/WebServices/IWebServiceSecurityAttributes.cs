/*
 * Declares a single parameterless security check whose boolean result tells whether it passed.
 */
namespace PellaLor.Common.Web.WebServices
{
	public interface IWebServiceSecurityAttributes
	{
		bool ValidateSecurity();
	}
}
