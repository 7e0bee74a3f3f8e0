using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PellaLor.Common.Update;
using Xunit;

namespace PellaLor.Tests.Update
{
	public class ProductUpdateTests
	{
		private sealed class TestProductUpdateEngine : ProductUpdateEngine
		{
		}

		private static string Md5(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
			}
		}

		/// <summary>
		/// Serves the given paths on 127.0.0.1 for a bounded number of requests and records the
		/// request addresses.
		/// </summary>
		private static Thread Serve(HttpListener listener, Func<string, byte[]> content, int requests, List<string> seen)
		{
			Thread thread = new Thread(() =>
			{
				for (int i = 0; i < requests; i++)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (HttpListenerException) { return; }
					lock (seen) { seen.Add(context.Request.Url.PathAndQuery); }
					byte[] body = content(context.Request.Url.AbsolutePath);
					context.Response.StatusCode = body == null ? 404 : 200;
					if (body != null)
					{
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					context.Response.Close();
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		[Fact]
		public void TheNewerFileIsChosenDownloadedAndCheckedFromAnUpdateServerOnLoopback()
		{
			int port = TestEnvironment.FreePort();
			string server = "http://127.0.0.1:" + port + "/";
			byte[] newFile = Encoding.UTF8.GetBytes("<ExchangeServerVersionInfo version=\"7\" />");
			byte[] oldFile = Encoding.UTF8.GetBytes("old");
			string response = "<ProductUpdate baseUrl=\"" + server + "files/\">"
				+ "<File name=\"old.xml\" lsn=\"4\" md5=\"" + Md5(oldFile) + "\" />"
				+ "<File name=\"new.xml\" lsn=\"7\" md5=\"" + Md5(newFile) + "\" />"
				+ "<File name=\"gone.xml\" lsn=\"9\" deleted=\"1\" />"
				+ "<File name=\"bad.xml\" lsn=\"8\" md5=\"00000000000000000000000000000000\" os=\"3\" />"
				+ "</ProductUpdate>";
			string downloads = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			List<string> seen = new List<string>();

			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add(server);
				listener.Start();
				Thread thread = Serve(listener, path =>
					path == "/update" ? Encoding.UTF8.GetBytes(response)
					: path == "/files/new.xml" ? newFile
					: path == "/files/old.xml" ? oldFile
					: path == "/files/bad.xml" ? newFile
					: null, 4, seen);
				try
				{
					TestProductUpdateEngine engine = new TestProductUpdateEngine();
					engine.UpdateServerUrl = server + "update";
					engine.DownloadPath = downloads;
					engine.Initialize("EXCHANGESERVERVERSIONINFO", 5);

					bool updateAvailable;
					string description;
					Assert.True(engine.GetUpdateInformation(0, true, "", out updateAvailable, out description));
					Assert.Contains("/update?protocol=4&product=EXCHANGESERVERVERSIONINFO&lsn=5&auto=1&key=", seen[0]);
					Assert.True(updateAvailable);
					// old.xml is not newer than 5 and gone.xml is deleted.
					Assert.Equal("new.xml, bad.xml", description);

					bool success;
					List<ProductUpdateFileInfo> newOnly = engine.FileList.FindAll(f => f.Filename == "new.xml");
					engine.PrepareCallback(newOnly, out success);
					Assert.True(success);
					Assert.Equal(newFile, File.ReadAllBytes(Path.Combine(downloads, "new.xml")));
					Assert.Equal(Path.Combine(downloads, "new.xml"), newOnly[0].FullPath);

					// A file whose content does not match its hash fails the preparation.
					engine.PrepareCallback(engine.FileList.FindAll(f => f.Filename == "bad.xml"), out success);
					Assert.False(success);
					Assert.False(File.Exists(Path.Combine(downloads, "bad.xml")));
				}
				finally
				{
					listener.Stop();
					thread.Join(5000);
					if (Directory.Exists(downloads))
					{
						Directory.Delete(downloads, true);
					}
				}
			}
		}
	}
}
