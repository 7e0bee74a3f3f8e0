/*
 * Pairs a URL with the method that processes an HTTP request.
 */
namespace PellaLor.Common.Web.HttpHandler
{
	public interface ISolutionHttpHandler
	{
		string Url { get; }
		void ProcessRequest(System.Web.HttpContext context);
	}
}
