using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// Serves the static files (style sheets, scripts, images, pages) of a web application from its
	/// folder without ASP.NET
	/// </summary>
	public sealed class StaticHttpRequestHandler : IHttpServerRequestHandler
	{
		private static readonly Dictionary<string, string> CONTENT_TYPES = new Dictionary<string, string>
		{
			{ ".css", "text/css" },
			{ ".js", "application/javascript" },
			{ ".htm", "text/html" },
			{ ".html", "text/html" },
			{ ".txt", "text/plain" },
			{ ".xml", "text/xml" },
			{ ".gif", "image/gif" },
			{ ".jpg", "image/jpeg" },
			{ ".jpeg", "image/jpeg" },
			{ ".png", "image/png" },
			{ ".ico", "image/x-icon" },
			{ ".swf", "application/x-shockwave-flash" }
		};

		private readonly AspNetHttpApplicationConfiguration _httpApplicationConfiguration;

		public StaticHttpRequestHandler(AspNetHttpApplicationConfiguration httpApplicationConfiguration)
		{
			_httpApplicationConfiguration = httpApplicationConfiguration;
		}

		public bool CanProcessRequest(IRequestData request)
		{
			return CONTENT_TYPES.ContainsKey(request.FileExtension)
				&& _httpApplicationConfiguration.ContainsPage(request.Page);
		}

		public void ProcessRequest(IRequestData request, out IASCIIStringBuffer output, out HttpErrorCodeEnum errorCode)
		{
			string fileName = Path.Combine(_httpApplicationConfiguration.PhysicalDirectory,
				_httpApplicationConfiguration.GetRelativePath(Uri.UnescapeDataString(request.Page)).Replace('/', Path.DirectorySeparatorChar));

			List<Pair<string, string>> headers = new List<Pair<string, string>>();
			byte[] body;
			if (File.Exists(fileName))
			{
				errorCode = HttpErrorCodeEnum.OK;
				headers.Add(new Pair<string, string>("Content-Type", CONTENT_TYPES[request.FileExtension]));
				headers.Add(new Pair<string, string>("Last-Modified", File.GetLastWriteTimeUtc(fileName).ToString("r")));
				body = request.HttpVerb == HttpVerbEnum.Get ? File.ReadAllBytes(fileName) : new byte[0];
			}
			else
			{
				errorCode = HttpErrorCodeEnum.Not_Found;
				headers.Add(new Pair<string, string>("Content-Type", "text/plain"));
				body = System.Text.Encoding.ASCII.GetBytes(HttpErrorCodeEnum.Not_Found.ToString());
			}

			output = HttpServer.OutputResponse(request.HttpVersion, errorCode.Value, errorCode.ToString(), headers, body, 0, body.Length);
		}
	}
}
