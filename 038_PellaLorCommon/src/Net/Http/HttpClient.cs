using System;
using System.IO;
using System.Net;
using System.Text;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Downloads from HTTP addresses (the update client's and the synchronizers' downloads).
	/// Failures are reported by a false return, not by exceptions.
	/// </summary>
	public sealed class HttpClient : IDisposable
	{
		#region members
		private int _socketTimeout = 100000;
		private bool _disposed;
		#endregion

		#region constructor
		public HttpClient()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the timeout of a request in milliseconds.
		/// </summary>
		public int SocketTimeout
		{
			get { return _socketTimeout; }
			set { _socketTimeout = value; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Downloads an address into a stream, which is written from its current position.
		/// </summary>
		/// <returns>True when the server answered with success and the body was copied.</returns>
		public bool DownloadFile(string url, Stream output)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("HttpClient");
			}

			if (string.IsNullOrEmpty(url) || output == null)
			{
				return false;
			}

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.Timeout = _socketTimeout;
				request.ReadWriteTimeout = _socketTimeout;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
					{
						return false;
					}

					using (Stream body = response.GetResponseStream())
					{
						body.CopyTo(output);
					}
				}
				return true;
			}
			catch (WebException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Downloads an address into a file (written anew); false when the download failed, and the file is then removed.
		/// </summary>
		public bool DownloadFile(string url, string filePath)
		{
			bool downloaded;
			using (FileStream output = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				downloaded = DownloadFile(url, output);
			}
			if (!downloaded)
			{
				File.Delete(filePath);
			}
			return downloaded;
		}

		/// <summary>
		/// Downloads an address into a new memory stream, positioned at its start.
		/// </summary>
		public bool DownloadFile(string url, out Stream stream)
		{
			MemoryStream buffer = new MemoryStream();
			if (DownloadFile(url, buffer))
			{
				buffer.Position = 0;
				stream = buffer;
				return true;
			}

			buffer.Dispose();
			stream = null;
			return false;
		}

		/// <summary>
		/// The name the statistics and keep-alive callers give <see cref="DownloadFile(string, out Stream)"/>.
		/// </summary>
		public bool Get(string url, out Stream stream)
		{
			return DownloadFile(url, out stream);
		}

		/// <summary>
		/// And the name the keep-alive of the SMTP edition gives <see cref="DownloadFile(string, Stream)"/>: the
		/// answer written into the stream it hands in.
		/// </summary>
		public bool Get(string url, Stream output)
		{
			return DownloadFile(url, output);
		}

		/// <summary>
		/// Posts the text (UTF-8, as a form) to the address and gives the answer in a new memory stream, positioned at its
		/// start.
		/// </summary>
		public bool Post(string url, string data, out Stream stream)
		{
			stream = null;
			if (_disposed)
			{
				throw new ObjectDisposedException("HttpClient");
			}

			try
			{
				byte[] postData = Encoding.UTF8.GetBytes(data);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = postData.Length;
				request.Timeout = _socketTimeout;
				request.ReadWriteTimeout = _socketTimeout;
				using (Stream requestStream = request.GetRequestStream())
				{
					requestStream.Write(postData, 0, postData.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (Stream body = response.GetResponseStream())
				{
					MemoryStream buffer = new MemoryStream();
					body.CopyTo(buffer);
					buffer.Position = 0;
					stream = buffer;
				}
				return true;
			}
			catch (WebException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Downloads an address as UTF-8 text.
		/// </summary>
		public bool DownloadString(string url, out string content)
		{
			using (MemoryStream buffer = new MemoryStream())
			{
				if (DownloadFile(url, buffer))
				{
					content = Encoding.UTF8.GetString(buffer.ToArray());
					return true;
				}
			}

			content = null;
			return false;
		}

		/// <summary>
		/// Replaces a stream that cannot seek by a memory copy of its content, positioned at its
		/// start; a seekable stream is left as it is.
		/// </summary>
		public static void CreateSeekableStream(ref Stream stream)
		{
			if (stream == null || stream.CanSeek)
			{
				return;
			}

			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			stream.Dispose();
			copy.Position = 0;
			stream = copy;
		}

		/// <seealso cref="System.IDisposable.Dispose"/>
		public void Dispose()
		{
			_disposed = true;
		}
		#endregion
	}
}
