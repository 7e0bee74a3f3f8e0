using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Produces the responses for the requests the HTTP server hands to it
	/// </summary>
	public interface IHttpServerRequestHandler
	{
		/// <summary>
		/// Whether this handler serves the request
		/// </summary>
		bool CanProcessRequest(IRequestData request);

		/// <summary>
		/// Builds the whole response (status line, headers and body)
		/// </summary>
		/// <param name="request">The request</param>
		/// <param name="output">The response to send</param>
		/// <param name="errorCode">The status of the response</param>
		void ProcessRequest(IRequestData request, out IASCIIStringBuffer output, out HttpErrorCodeEnum errorCode);
	}
}
