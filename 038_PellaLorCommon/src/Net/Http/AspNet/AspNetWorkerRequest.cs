using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// The worker request ASP.NET reads one request of the HTTP server from, and writes its response
	/// into an AspNetWorkerResponse
	/// </summary>
	internal sealed class AspNetWorkerRequest : SimpleWorkerRequest
	{
		private readonly IRequestData _request;
		private readonly AspNetWorkerResponse _response;
		private readonly Dictionary<string, string> _headers;
		private readonly ManualResetEvent _endOfRequest = new ManualResetEvent(false);

		private readonly string _filePath;
		private readonly string _pathInfo;

		internal AspNetWorkerRequest(IRequestData request, string relativePath, AspNetWorkerResponse response)
			: base(relativePath, request.QueryString ?? String.Empty, TextWriter.Null)
		{
			_request = request;
			_response = response;
			_headers = new Dictionary<string, string>(request.Headers, StringComparer.OrdinalIgnoreCase);
			// the file is the path up to its first segment with an extension (a page of a folder of the site, as
			// WebServices/TokenProvider.asmx); what follows is the path info (a web method's name). The base request
			// takes all after the first '/' for path info, as for pages of the application's folder only.
			int extension = relativePath.IndexOf('.');
			int end = extension == -1 ? -1 : relativePath.IndexOf('/', extension);
			_filePath = end == -1 ? relativePath : relativePath.Substring(0, end);
			_pathInfo = end == -1 ? String.Empty : relativePath.Substring(end);
		}

		public override string GetFilePath()
		{
			return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/" + _filePath;
		}

		public override string GetPathInfo()
		{
			return _pathInfo;
		}

		public override string GetUriPath()
		{
			return GetFilePath() + _pathInfo;
		}

		public override string GetFilePathTranslated()
		{
			return Path.Combine(HttpRuntime.AppDomainAppPath, _filePath.Replace('/', Path.DirectorySeparatorChar));
		}

		internal void WaitForEndOfRequest()
		{
			_endOfRequest.WaitOne();
			_endOfRequest.Close();
		}

		#region Request
		public override string GetHttpVerbName()
		{
			return _request.HttpVerb.ToString().ToUpperInvariant();
		}

		public override string GetHttpVersion()
		{
			return _request.HttpVersion == HttpVersionEnum.Version_10 ? "HTTP/1.0" : "HTTP/1.1";
		}

		public override string GetRemoteAddress()
		{
			return _request.RemoteAddress;
		}

		public override int GetRemotePort()
		{
			return _request.RemotePort;
		}

		public override string GetLocalAddress()
		{
			return _request.LocalAddress;
		}

		public override int GetLocalPort()
		{
			return _request.LocalPort;
		}

		public override string GetKnownRequestHeader(int index)
		{
			string value;
			return _headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			string value;
			return _headers.TryGetValue(name, out value) ? value : null;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			List<string[]> headers = new List<string[]>();
			foreach (KeyValuePair<string, string> header in _headers)
			{
				if (GetKnownRequestHeaderIndex(header.Key) < 0)
				{
					headers.Add(new string[] { header.Key, header.Value });
				}
			}
			return headers.ToArray();
		}

		public override byte[] GetPreloadedEntityBody()
		{
			IASCIIStringBuffer postData = _request.PostData;
			if (postData == null || postData.Length == 0)
			{
				return null;
			}
			byte[] body = new byte[postData.Length];
			Buffer.BlockCopy(postData.InternalBuffer, 0, body, 0, body.Length);
			return body;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}
		#endregion Request

		#region Response
		public override void SendStatus(int statusCode, string statusDescription)
		{
			_response.StatusCode = statusCode;
			_response.StatusDescription = statusDescription;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			_response.Headers.Add(new Pair<string, string>(GetKnownResponseHeaderName(index), value));
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			_response.Headers.Add(new Pair<string, string>(name, value));
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			if (length > 0)
			{
				_response.Body.Append(data, 0, length);
			}
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				SendResponseFromStream(stream, offset, length);
			}
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			using (FileStream stream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
			{
				SendResponseFromStream(stream, offset, length);
			}
		}

		private void SendResponseFromStream(Stream stream, long offset, long length)
		{
			if (length < 0)
			{
				length = stream.Length - offset;
			}
			stream.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = new byte[length];
			int read = 0;
			while (read < length)
			{
				int count = stream.Read(buffer, read, (int)length - read);
				if (count <= 0)
				{
					break;
				}
				read += count;
			}
			SendResponseFromMemory(buffer, read);
		}

		public override void FlushResponse(bool finalFlush)
		{
		}

		public override void EndOfRequest()
		{
			_endOfRequest.Set();
		}
		#endregion Response
	}
}
