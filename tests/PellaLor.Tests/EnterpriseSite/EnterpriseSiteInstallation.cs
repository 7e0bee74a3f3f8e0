using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PellaLor.Tests.MailGateway;

namespace PellaLor.Tests.EnterpriseSite
{
	/// <summary>
	/// The older Enterprise line's administration site in an installation of its own: App/bin holds the programs (the web
	/// server SFW3C with the launcher, and the older line's service PellaLor.exe with its library, data providers, filters and
	/// the site's assembly, bin/Enterprise), App the site's files (bin/Enterprise/Site); the web server
	/// (`SFService.exe Launch SFW3C.dll` under mono-service) serves App on 127.0.0.1 and a free port.
	/// </summary>
	internal sealed class EnterpriseSiteInstallation : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "enterprise-site-" + Guid.NewGuid().ToString("N"));
		public readonly int WebPort = TestEnvironment.FreePort();
		private readonly List<Process> _processes = new List<Process>();

		public EnterpriseSiteInstallation()
		{
			string enterprise = Path.Combine(TestEnvironment.BinPath, "Enterprise");
			Copy(TestEnvironment.BinPath, Programs, name => name != "Enterprise" && !name.StartsWith("PellaLor.Tests.", StringComparison.Ordinal)
				&& !name.StartsWith("xunit.", StringComparison.Ordinal));
			Copy(enterprise, Programs, name => name != "Site");
			Copy(Path.Combine(enterprise, "Site"), Site, name => true);
			string configuration = Path.Combine(Root, "db", "Configuration");
			Directory.CreateDirectory(configuration);
			File.WriteAllText(Path.Combine(configuration, "SharedConfiguration.xml"),
				"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + WebPort
				+ "</Port><SecurityType>1</SecurityType></Webserver></Root>");
		}

		public string Site
		{
			get { return Path.Combine(Root, "App"); }
		}

		public string Programs
		{
			get { return Path.Combine(Site, "bin"); }
		}

		/// <summary>Starts the web server serving the site and waits until it listens.</summary>
		public void Start()
		{
			Process server = TestEnvironment.StartIn(Programs, Path.Combine(Root, "registry"), "mono-service",
				"--no-daemon \"-l:" + Path.Combine(Root, "SFW3C.lock") + "\" SFService.exe Launch SFW3C.dll");
			_processes.Add(server);
			TestEnvironment.WaitUntilListening(server, "The web server", WebPort);
		}

		/// <summary>
		/// Points the site (AdminInterface) at the service's administration on the engine port, in the site's registry and
		/// in the service's (the registry folder of its installation).
		/// </summary>
		public void ConnectToService(string serviceRoot, int enginePort)
		{
			foreach (string root in new string[] { Root, serviceRoot })
			{
				string folder = Path.Combine(root, "registry/LocalMachine/software/pellalor/enterprise/settings");
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, "values.xml"), "<values><value name=\"engineport\" type=\"int\">" + enginePort + "</value></values>");
			}
		}

		/// <summary>Asks the site for a page, as a browser that follows no redirection; the answer's status and body.</summary>
		public HttpStatusCode Get(string pathAndQuery, out string body)
		{
			return Send(pathAndQuery, null, out body);
		}

		/// <summary>Posts the form of the page back with the fields given (the page's view state with them).</summary>
		public HttpStatusCode Post(string pathAndQuery, string page, string fields, out string body)
		{
			foreach (string hidden in new string[] { "__VIEWSTATE", "__EVENTVALIDATION", "__VIEWSTATEGENERATOR" })
			{
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(page, "id=\"" + hidden + "\" value=\"([^\"]*)\"");
				if (match.Success)
					fields += "&" + hidden + "=" + Uri.EscapeDataString(System.Net.WebUtility.HtmlDecode(match.Groups[1].Value));
			}
			return Send(pathAndQuery, fields, out body);
		}

		/// <summary>Posts a multipart form (the dialog pages' file uploads): the page's view state, the fields and one file.</summary>
		public HttpStatusCode PostFile(string pathAndQuery, string page, string eventTarget, string fileField, string contentType, byte[] file, out string body)
		{
			string boundary = Guid.NewGuid().ToString("N");
			System.Text.StringBuilder form = new System.Text.StringBuilder();
			foreach (string hidden in new string[] { "__VIEWSTATE", "__EVENTVALIDATION", "__VIEWSTATEGENERATOR", "__EVENTTARGET" })
			{
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(page, "id=\"" + hidden + "\" value=\"([^\"]*)\"");
				string value = hidden == "__EVENTTARGET" ? eventTarget : match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[1].Value) : null;
				if (value != null)
					form.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + hidden + "\"\r\n\r\n" + value + "\r\n");
			}
			form.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"upload\"\r\nContent-Type: " + contentType + "\r\n\r\n");
			List<byte> data = new List<byte>(System.Text.Encoding.ASCII.GetBytes(form.ToString()));
			data.AddRange(file);
			data.AddRange(System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n"));
			return Send(pathAndQuery, data.ToArray(), "multipart/form-data; boundary=" + boundary, out body);
		}

		/// <summary>The browser's cookies, its sign-in among them: another container is another browser.</summary>
		public CookieContainer Cookies = new CookieContainer();

		private HttpStatusCode Send(string pathAndQuery, string form, out string body)
		{
			return Send(pathAndQuery, form == null ? null : System.Text.Encoding.ASCII.GetBytes(form), "application/x-www-form-urlencoded", out body);
		}

		private HttpStatusCode Send(string pathAndQuery, byte[] data, string contentType, out string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + WebPort + pathAndQuery);
			request.AllowAutoRedirect = false;
			request.Timeout = 180000;
			request.CookieContainer = Cookies;
			// the product's web server closes a connection after its answer (see GatewaySite.Send): a new one each request
			request.KeepAlive = false;
			if (data != null)
			{
				request.Method = "POST";
				request.ContentType = contentType;
				using (Stream stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
			}
			LastLocation = response.Headers["Location"];
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				body = reader.ReadToEnd();
				// (a site's error shows in the test's output: the assertions compare the status only)
				if (response.StatusCode == HttpStatusCode.InternalServerError)
					Console.WriteLine(pathAndQuery + " answered 500: " + body);
				return response.StatusCode;
			}
		}

		/// <summary>The address the last answer redirected to, if any.</summary>
		public string LastLocation { get; private set; }

		private static void Copy(string source, string target, Func<string, bool> take)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
			{
				if (take(Path.GetFileName(file)))
					File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				if (take(Path.GetFileName(folder)))
					Copy(folder, Path.Combine(target, Path.GetFileName(folder)), name => true);
			}
		}

		public void Dispose()
		{
			// the service host stops the service on SIGTERM
			foreach (Process process in _processes)
			{
				TestEnvironment.Terminate(process, 30000);
				process.Dispose();
			}
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
