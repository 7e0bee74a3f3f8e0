using System.Collections.Generic;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// A request received by the HTTP server, as handed to its request handler
	/// </summary>
	public interface IRequestData
	{
		HttpVerbEnum HttpVerb { get; }
		HttpVersionEnum HttpVersion { get; }
		/// <summary>
		/// The requested path, without the query string
		/// </summary>
		string Page { get; }
		string QueryString { get; }
		Dictionary<string, string> Headers { get; }
		Dictionary<string, string> Cookies { get; }
		/// <summary>
		/// The handler chosen by the server for this request
		/// </summary>
		IHttpServerRequestHandler Handler { get; set; }
		IASCIIStringBuffer PostData { get; }
		/// <summary>
		/// Extension of Page in lower case, with its dot
		/// </summary>
		string FileExtension { get; set; }
		string RemoteAddress { get; }
		int RemotePort { get; }
		string LocalAddress { get; }
		int LocalPort { get; }
	}
}
