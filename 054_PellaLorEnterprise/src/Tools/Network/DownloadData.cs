using System;
using System.IO;
using System.Net;

namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// The response of one download that FileDownloader appends to its file: a part of the file already there is asked
	/// for no more (an HTTP range from StartPoint), and FileSize is the size the whole file has when the download is done.
	/// </summary>
	public sealed class DownloadData
	{
		private WebResponse _response;
		private Stream _stream;
		private long _startPoint;
		private long _fileSize;

		private DownloadData()
		{
		}

		/// <summary>
		/// The response's data, from StartPoint on.
		/// </summary>
		public Stream DownloadStream
		{
			get { return _stream; }
		}

		/// <summary>
		/// The bytes of the file already there, which the response does not repeat.
		/// </summary>
		public long StartPoint
		{
			get { return _startPoint; }
		}

		/// <summary>
		/// The size of the whole file.
		/// </summary>
		public long FileSize
		{
			get { return _fileSize; }
		}

		public static DownloadData Create(string url, string file)
		{
			return Create(url, file, null);
		}

		public static DownloadData Create(string url, string file, string proxyServer, int proxyPort, string username, string password, string domain)
		{
			WebProxy proxy = null;
			if (!String.IsNullOrEmpty(proxyServer))
			{
				proxy = new WebProxy(proxyServer, proxyPort);
				if (!String.IsNullOrEmpty(username))
				{
					proxy.Credentials = new NetworkCredential(username, password, domain);
				}
			}
			return Create(url, file, proxy);
		}

		public static DownloadData Create(string url, string file, IWebProxy proxy)
		{
			DownloadData data = new DownloadData();
			long existing = File.Exists(file) ? new FileInfo(file).Length : 0;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			if (proxy != null)
			{
				request.Proxy = proxy;
			}
			if (existing > 0)
			{
				request.AddRange(existing);
			}
			data._response = request.GetResponse();
			if (existing > 0 && ((HttpWebResponse)data._response).StatusCode != HttpStatusCode.PartialContent)
			{
				// The server sends the whole file: what is there is dropped, as the file is appended to.
				File.Delete(file);
				existing = 0;
			}
			data._startPoint = existing;
			data._fileSize = existing + data._response.ContentLength;
			data._stream = data._response.GetResponseStream();
			return data;
		}

		/// <summary>
		/// Closes the response.
		/// </summary>
		public void Close()
		{
			if (_stream != null)
			{
				_stream.Close();
				_stream = null;
			}
			if (_response != null)
			{
				_response.Close();
				_response = null;
			}
		}
	}
}
