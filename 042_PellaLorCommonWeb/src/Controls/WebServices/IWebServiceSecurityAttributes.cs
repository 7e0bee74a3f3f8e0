/*
 * Declares a single parameterless security check with a boolean result.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;
using PellaLor.Common.Net;


namespace PellaLor.Common.Web.Controls.WebServices
{
	public interface IWebServiceSecurityAttributes
	{
		bool ValidateSecurity();
	}
}
