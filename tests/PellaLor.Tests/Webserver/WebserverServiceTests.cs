using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Webserver.Platform.Service;
using Xunit;

namespace PellaLor.Tests.Webserver
{
	/// <summary>
	/// The web server service (SFW3C.dll) serving a site of the test's own making on 127.0.0.1.
	/// </summary>
	[Collection("Process state")]
	public class WebserverServiceTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "webserver-" + Guid.NewGuid().ToString("N"));
		private readonly int _port = TestEnvironment.FreePort();

		public WebserverServiceTests()
		{
			string site = Path.Combine(_root, "App");
			Directory.CreateDirectory(Path.Combine(site, "bin"));
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			// The site's own assemblies stand in its bin folder, as in any ASP.NET application.
			File.Copy(Path.Combine(TestEnvironment.BinPath, "PellaLor.Common.dll"), Path.Combine(site, "bin", "PellaLor.Common.dll"));
			File.WriteAllText(Path.Combine(site, "Hello.aspx"),
				"<%@ Page Language=\"C#\" %><html><body>Sum <%= 6 * 7 %> for <%= Request.QueryString[\"name\"] %></body></html>");
			File.WriteAllText(Path.Combine(site, "site.css"), "body { color: teal; }");
			Configuration.InstallationPath = _root;
		}

		public void Dispose()
		{
			Configuration.ShutdownFlag = false;
			Configuration.AppSettings = null;
			Configuration.InstallationPath = null;
			Configuration.LogPath = null;
			try
			{
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>The shared configuration's Webserver section: 127.0.0.1, the free port, public access and the IP list.</summary>
		private void WriteWebserverSection(int accessRestrictionType, string accessIPAddresses)
		{
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"),
				"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + _port
				+ "</Port><SecurityType>1</SecurityType><AccessRestrictionType>" + accessRestrictionType
				+ "</AccessRestrictionType><AccessIPAddresses>" + accessIPAddresses + "</AccessIPAddresses></Webserver></Root>");
		}

		/// <summary>Sends a GET and returns the answer up to its Content-Length; null when the server closes the connection without one.</summary>
		private string Get(string path)
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, _port);
				client.ReceiveTimeout = 60000;
				NetworkStream stream = client.GetStream();
				byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
				stream.Write(request, 0, request.Length);
				MemoryStream answer = new MemoryStream();
				byte[] buffer = new byte[4096];
				try
				{
					int read;
					while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						answer.Write(buffer, 0, read);
						string text = Encoding.UTF8.GetString(answer.ToArray());
						int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
						Match length = Regex.Match(text, "Content-Length: (\\d+)");
						if (end != -1 && length.Success && answer.Length >= end + 4 + int.Parse(length.Groups[1].Value))
						{
							break;
						}
					}
				}
				catch (IOException)
				{
				}
				return answer.Length == 0 ? null : Encoding.UTF8.GetString(answer.ToArray());
			}
		}

		private WebserverService StartService()
		{
			WebserverService service = new WebserverService();
			service.StartApplication();
			for (int attempt = 0; attempt != 100; attempt++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, _port);
						return service;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			service.StopApplication();
			throw new Exception("The web server does not listen on port " + _port);
		}

		[Fact]
		public void TheServiceServesAnAspNetPageAndAStaticFile()
		{
			WriteWebserverSection(0, "");
			WebserverService service = StartService();
			try
			{
				string page = Get("/Hello.aspx?name=Ada");
				Assert.StartsWith("HTTP/1.1 200", page);
				Assert.Contains("Sum 42 for Ada", page);

				string css = Get("/site.css");
				Assert.StartsWith("HTTP/1.1 200", css);
				Assert.Contains("Content-Type: text/css", css);
				Assert.EndsWith("body { color: teal; }", css);

				Assert.StartsWith("HTTP/1.1 404", Get("/missing.css"));
				// nothing outside the site's folder is served
				File.WriteAllText(Path.Combine(_root, "outside.css"), "secret");
				Assert.StartsWith("HTTP/1.1 404", Get("/../outside.css"));
			}
			finally
			{
				service.StopApplication();
			}
		}

		/// <summary>
		/// Installs the MailGateway site as the build lays it out: bin/App (web.config, Global.asax, templates, the site's
		/// resources) is the installation's App folder, and the programs of bin are its bin folder.
		/// </summary>
		private void InstallMailGatewaySite()
		{
			string site = Path.Combine(_root, "App");
			string source = Path.Combine(TestEnvironment.BinPath, "App");
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(site, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			foreach (string file in Directory.GetFiles(TestEnvironment.BinPath))
			{
				string name = Path.GetFileName(file);
				if (!name.StartsWith("PellaLor.Tests.", StringComparison.Ordinal) && !name.StartsWith("xunit.", StringComparison.Ordinal))
				{
					File.Copy(file, Path.Combine(site, "bin", name), true);
				}
			}
		}

		[Fact]
		public void TheMailGatewaySiteServesItsLoginPageStyleSheetAndAWebMethodsJson()
		{
			InstallMailGatewaySite();
			WriteWebserverSection(0, "");
			WebserverService service = StartService();
			try
			{
				// The login page: the master page and the login template, filled by the console's login page handler.
				string login = Get("/login");
				Assert.StartsWith("HTTP/1.1 200", login);
				Assert.Contains("Content-Type: text/html", login);
				Assert.Contains("forgotPasswordDiv", login);
				Assert.Contains("5.0.7.6", login);

				// A page that needs a signed-in user sends the browser to the login page.
				string home = Get("/home");
				Assert.StartsWith("HTTP/1.1 302", home);
				Assert.Contains("Location: /login", home);

				// A browser that accepts deflate gets the page compressed.
				HttpWebRequest compressed = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _port + "/login");
				compressed.Headers["Accept-Encoding"] = "deflate";
				using (HttpWebResponse response = (HttpWebResponse)compressed.GetResponse())
				using (StreamReader reader = new StreamReader(new DeflateStream(response.GetResponseStream(), CompressionMode.Decompress)))
				{
					Assert.Equal("deflate", response.Headers["Content-Encoding"]);
					Assert.Contains("forgotPasswordDiv", reader.ReadToEnd());
				}

				// The site's style sheet, streamed by the resources web method.
				string css = Get("/wm/css");
				Assert.StartsWith("HTTP/1.1 200", css);
				Assert.Contains("Content-Type: text/css", css);
				Assert.EndsWith(File.ReadAllText(Path.Combine(_root, "App", "Resources", "SFEXSRV", "5", "web", "scripts", "css", "site.latest.css")), css);

				// The login's web method: with no remembered user it answers what the login form shows, as JSON.
				string remember = Get("/wm/remember");
				Assert.StartsWith("HTTP/1.1 200", remember);
				Assert.Contains("json", remember);
				Assert.EndsWith("}", remember.TrimEnd());
			}
			finally
			{
				service.StopApplication();
			}
		}

		[Fact]
		public void TheStopReturnsOnceTheSitesDomainIsUnloaded()
		{
			// a domain left to unload while the process ends may keep it from ending; this site's domain takes a while
			string unloaded = Path.Combine(_root, "unloaded");
			File.WriteAllText(Path.Combine(_root, "App", "Unload.aspx"), "<%@ Page Language=\"C#\" %><% System.AppDomain.CurrentDomain.DomainUnload += delegate "
				+ "{ System.Threading.Thread.Sleep(500); System.IO.File.WriteAllText(@\"" + unloaded + "\", \"\"); }; %>");
			WriteWebserverSection(0, "");
			WebserverService service = StartService();
			try
			{
				Assert.StartsWith("HTTP/1.1 200", Get("/Unload.aspx"));
			}
			finally
			{
				service.StopApplication();
			}
			Assert.True(File.Exists(unloaded));
		}

		[Fact]
		public void AnAddressTheAccessListDeniesIsRefused()
		{
			// AccessRestrictionType 1: the listed addresses are denied.
			WriteWebserverSection(1, "127.0.0.1");
			WebserverService service = StartService();
			try
			{
				Assert.Null(Get("/site.css"));
			}
			finally
			{
				service.StopApplication();
			}
		}

		[Fact]
		public void AnAddressTheAccessListGrantsIsServed()
		{
			// AccessRestrictionType 0: the listed addresses are granted.
			WriteWebserverSection(0, "10.1.2.3;127.0.0.1");
			WebserverService service = StartService();
			try
			{
				Assert.StartsWith("HTTP/1.1 200", Get("/site.css"));
			}
			finally
			{
				service.StopApplication();
			}
		}
	}
}
