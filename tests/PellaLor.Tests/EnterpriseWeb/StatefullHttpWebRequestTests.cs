using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PellaLor.Enterprise.Web.HTTP;
using Xunit;

namespace PellaLor.Tests.EnterpriseWeb
{
	/// <summary>
	/// The HTTP client of 056 that keeps its session: it follows the server's redirects itself and sends back the
	/// cookies the server set on the way.
	/// </summary>
	public class StatefullHttpWebRequestTests
	{
		[Fact]
		public void TheRedirectedRequestCarriesTheCookieTheServerSet()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			try
			{
				// The login page sets the session cookie and sends the client on to the mailbox page, which answers
				// with the cookie it was sent.
				Task serving = Task.Run(() =>
				{
					HttpListenerContext login = server.GetContext();
					login.Response.StatusCode = 302;
					login.Response.AddHeader("Location", "mailbox");
					login.Response.AddHeader("Set-Cookie", "session=4711; path=/");
					login.Response.Close();

					HttpListenerContext mailbox = server.GetContext();
					byte[] body = Encoding.ASCII.GetBytes(mailbox.Request.Url.AbsolutePath + " " + mailbox.Request.Headers["Cookie"]);
					mailbox.Response.OutputStream.Write(body, 0, body.Length);
					mailbox.Response.Close();
				});

				StatefullHttpWebRequest request = new StatefullHttpWebRequest("http://127.0.0.1:" + port + "/login");
				using (HttpWebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					Assert.Equal(HttpStatusCode.OK, response.StatusCode);
					Assert.Equal("/mailbox session=4711", reader.ReadToEnd());
				}
				Assert.True(serving.Wait(10000));
			}
			finally
			{
				server.Close();
			}
		}

		/// <summary>
		/// A redirect to an absolute path, whose answer sets two cookies in one header, reaches that path with both cookies.
		/// </summary>
		[Fact]
		public void ARedirectToAnAbsolutePathCarriesEveryCookieTheServerSet()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			try
			{
				Task serving = Task.Run(() =>
				{
					HttpListenerContext login = server.GetContext();
					login.Response.StatusCode = 302;
					login.Response.AddHeader("Location", "/mail/inbox");
					login.Response.AddHeader("Set-Cookie", "session=4711; path=/, lang=en; path=/");
					login.Response.Close();

					HttpListenerContext inbox = server.GetContext();
					byte[] body = Encoding.ASCII.GetBytes(inbox.Request.Url.AbsolutePath + " " + inbox.Request.Headers["Cookie"]);
					inbox.Response.OutputStream.Write(body, 0, body.Length);
					inbox.Response.Close();
				});

				StatefullHttpWebRequest request = new StatefullHttpWebRequest("http://127.0.0.1:" + port + "/app/login");
				using (HttpWebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					Assert.Equal("/mail/inbox session=4711; lang=en", reader.ReadToEnd());
				}
				Assert.True(serving.Wait(10000));
			}
			finally
			{
				server.Close();
			}
		}
	}
}
