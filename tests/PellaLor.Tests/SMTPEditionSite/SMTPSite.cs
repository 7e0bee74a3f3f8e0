using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Tests.SMTPEdition;

namespace PellaLor.Tests.SMTPEditionSite
{
	/// <summary>
	/// An installation of the SMTP edition of its own, laid out as the README's: the programs in App/bin (the installation
	/// is bin/../..), the shared site files of bin/App and the site's own of bin/SMTPAdmin in App, the shared configuration
	/// in db/Configuration and Mono's machine registry in a folder of its own. SYNENOR's engine, behind the logon as
	/// <see cref="SYNENORBehindLoginApplication"/> starts it, and the web server serving the site (`SFService.exe Launch
	/// SFW3C.dll`, under mono-service) run on 127.0.0.1 and free ports: the web server's in the Webserver section of the shared configuration, the IPC port in the installation key
	/// of the registry (the service) and in the site's web.config (the site); the licence server is the stand-in, which
	/// refuses. Its database holds the administrator's mailbox (the database directory's, with its password hash), as the
	/// administration saves one.
	/// </summary>
	public sealed class SMTPSite : IDisposable
	{
		public const string AdministratorName = "administrator";
		public const string AdministratorPassword = "Secret-4711";
		public const string UsergroupAdministratorName = "groupadministrator";
		public const string InboundConnector = "Inbound of the site test";
		public const string OutboundConnector = "Outbound of the site test";
		public const string LocalDomain = "local.test";

		public readonly string Root = Path.Combine(Path.GetTempPath(), "smtpsite-" + Guid.NewGuid().ToString("N"));
		public readonly int WebPort = TestEnvironment.FreePort();
		public readonly int IpcPort = TestEnvironment.FreePort();
		private readonly List<Process> _processes = new List<Process>();
		private PellaLor.Tests.MailGateway.GatewayBehindLogin _synenor;

		public SMTPSite()
		{
			try
			{
				TestEnvironment.CopyFolder(TestEnvironment.BinPath, Programs, false);
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "SMTP"), Programs, false);
				// the site's own web.config and Global.asax in place of the shared ones
				foreach (string file in Directory.GetFiles(Path.Combine(Programs, "SMTPAdmin")))
				{
					File.Delete(Path.Combine(Programs, "App", Path.GetFileName(file)));
				}
				foreach (string folder in new[] { "App", "SMTPAdmin" })
				{
					TestEnvironment.CopyFolder(Path.Combine(Programs, folder), Site, false);
					Directory.Delete(Path.Combine(Programs, folder), true);
				}
				Directory.CreateDirectory(Path.Combine(Root, "db", "Configuration"));
				File.WriteAllText(Path.Combine(Root, "db", "Configuration", "SharedConfiguration.xml"),
					"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + WebPort
					+ "</Port><SecurityType>1</SecurityType></Webserver><LogSettings><ExceptionLog><Enabled>true</Enabled><LogType>8</LogType><LogLevel>0</LogLevel>"
					+ "</ExceptionLog></LogSettings>"
					// the web services enabled without security, as the web-service security tool saves them
					+ "<WebServiceSecurity>" + String.Concat(Array.ConvertAll(new[] { "TokenProvider", "MailboxManager", "UserGroupManager", "NotificationManager" },
						name => "<WebServiceSecuritySettings><Name>" + name + "</Name><Enabled>true</Enabled><SecurityType>0</SecurityType></WebServiceSecuritySettings>"))
					+ "</WebServiceSecurity></Root>");
				string installationKey = Path.Combine(Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
				Directory.CreateDirectory(installationKey);
				File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + IpcPort + "</value></values>");
				Configuration.WriteWebConfigAppSettingsValue(Path.Combine(Site, "web.config"), "IpcTcpPort", IpcPort.ToString());
				// the time zone of the default user group (the first of the enumeration), as Windows' registry holds the zones
				// (Display, Std, Dlt and the TIME_ZONE_INFORMATION "Tzi": UTC+04:30, no daylight saving); Mono's has none
				string zoneKey = Path.Combine(Root, "registry", "LocalMachine", "software", "microsoft", "windows nt", "currentversion", "time zones", "afghanistan standard time");
				Directory.CreateDirectory(zoneKey);
				byte[] tzi = new byte[44];
				BitConverter.GetBytes(-270).CopyTo(tzi, 0);
				File.WriteAllText(Path.Combine(zoneKey, "values.xml"), "<values><value name=\"Display\" type=\"string\">(UTC+04:30) Kabul</value>"
					+ "<value name=\"Std\" type=\"string\">Afghanistan Standard Time</value><value name=\"Dlt\" type=\"string\">Afghanistan Daylight Time</value>"
					+ "<value name=\"Tzi\" type=\"bytearray\">" + Convert.ToBase64String(tzi) + "</value></values>");
				int licenseServerPort = TestEnvironment.FreePort();
				string settings = Path.Combine(Programs, "SYNENOR.dll.config");
				File.WriteAllText(settings, File.ReadAllText(settings).Replace("127.0.0.1:8088", "127.0.0.1:" + licenseServerPort));

				SaveSettings(delegate(SMTPDataManager dataManager)
				{
					// the connectors, as the routing page saves them: the inbound one SYNENOR listens on and the local domain's
					RoutingList routings = new RoutingList();
					routings.Add(SYNENORDatabase.Route(InboundConnector, RoutingTypeEnum.Inbound, TestEnvironment.FreePort(), null));
					routings.Add(SYNENORDatabase.Route(OutboundConnector, RoutingTypeEnum.Outbound, TestEnvironment.FreePort(), LocalDomain));
					dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
					dataManager.SetUserInformation(new DatabaseDirectoryUser(Guid.NewGuid(), AdministratorName, AdministratorName,
						Hashing.SHA256Hash(AdministratorPassword), "administrator@" + LocalDomain, new string[0], PluginUsergroupConstants.DEFAULT_USERGROUPID,
						UserStateEnum.FilterEnabled, UserTypeEnum.User, Guid.Empty, Guid.Empty, 2057, SecurityTypeEnum.SolutionAdministration));
					// the default user group's administrator (not filtered), with the same password
					dataManager.SetUserInformation(new DatabaseDirectoryUser(Guid.NewGuid(), UsergroupAdministratorName, UsergroupAdministratorName,
						Hashing.SHA256Hash(AdministratorPassword), UsergroupAdministratorName + "@" + LocalDomain, new string[0], PluginUsergroupConstants.DEFAULT_USERGROUPID,
						UserStateEnum.None, UserTypeEnum.User, Guid.Empty, Guid.Empty, 2057, SecurityTypeEnum.UsergroupAdministrator));
					// the local domain, in the default user group, as the mailboxes page saves it
					dataManager.SetDomainInformation(new Domain(Guid.NewGuid(), LocalDomain, DomainTypeEnum.KnownMailboxes, Guid.Empty, DateTime.MinValue,
						PluginUsergroupConstants.DEFAULT_USERGROUPID));
				});

				Start("mono", "LicenseServer.exe " + licenseServerPort);
				_synenor = new PellaLor.Tests.MailGateway.GatewayBehindLogin("SYNENORBehindLogin", Programs, Root);
				Launch("SFW3C.dll", WebPort);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public string Site
		{
			get { return Path.Combine(Root, "App"); }
		}

		public string Programs
		{
			get { return Path.Combine(Site, "bin"); }
		}

		/// <summary>Saves settings into the installation's database through the service's data manager, while it does not run.</summary>
		public void SaveSettings(Action<SMTPDataManager> save)
		{
			string programs = Programs, databasePath = Path.Combine(Root, "db", "SQLite");
			SYNENORDatabase.InDomain(database => database.Write(programs, databasePath, save));
		}

		private Process Start(string program, string arguments)
		{
			Process process = TestEnvironment.StartIn(Programs, Path.Combine(Root, "registry"), program, arguments);
			_processes.Add(process);
			return process;
		}

		/// <summary>Starts `SFService.exe Launch assembly` under mono-service and waits until it listens on the port.</summary>
		private void Launch(string assembly, int port)
		{
			Process service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(Root, assembly + ".lock") + "\" SFService.exe Launch " + assembly);
			TestEnvironment.WaitUntilListening(service, assembly, port);
		}

		/// <summary>
		/// Stops SYNENOR's engine and starts it again, as a restart of the service does; with what save writes into its
		/// database meanwhile.
		/// </summary>
		public void RestartSYNENOR(Action<SMTPDataManager> save = null)
		{
			_synenor.Dispose();
			_synenor = null;
			if (save != null)
			{
				SaveSettings(save);
			}
			_synenor = new PellaLor.Tests.MailGateway.GatewayBehindLogin("SYNENORBehindLogin", Programs, Root);
		}

		public void Dispose()
		{
			if (_synenor != null)
			{
				_synenor.Dispose();
			}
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

	/// <summary>
	/// A browser of the site: it keeps the site's cookies and posts a page's form back as its script does, the secure text
	/// boxes' values encrypted with the public key the page holds.
	/// </summary>
	internal sealed class SMTPSiteClient
	{
		private readonly SMTPSite _site;
		private readonly CookieContainer _cookies = new CookieContainer();

		public SMTPSiteClient(SMTPSite site)
		{
			_site = site;
		}

		/// <summary>The location a redirecting answer names, else null; the page's text in body.</summary>
		public HttpStatusCode Send(string path, IDictionary<string, string> form, out string body, out string location)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _site.WebPort + path);
			request.CookieContainer = _cookies;
			request.AllowAutoRedirect = false;
			request.Timeout = 300000;
			// the product's server closes a connection after its answer unless asked to keep it
			request.KeepAlive = false;
			if (form != null)
			{
				StringBuilder data = new StringBuilder();
				foreach (KeyValuePair<string, string> field in form)
				{
					data.Append(data.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
				}
				byte[] bytes = Encoding.ASCII.GetBytes(data.ToString());
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = bytes.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
				if (response == null)
				{
					throw;
				}
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				body = reader.ReadToEnd();
				location = response.Headers["Location"];
				return response.StatusCode;
			}
		}

		/// <summary>Calls a method of a web service of the site over SOAP, its parameters as the body's XML: the answer's text.</summary>
		public string Soap(string path, string method, string parameters)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _site.WebPort + path);
			request.Method = "POST";
			request.KeepAlive = false;
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"PellaLor.SMTP.Administration/" + method + "\"";
			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
				+ method + " xmlns=\"PellaLor.SMTP.Administration\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// a SOAP fault: the service's message
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>A GET that must answer 200: the page's text.</summary>
		public string Get(string path)
		{
			string body, location;
			HttpStatusCode status = Send(path, null, out body, out location);
			if (status != HttpStatusCode.OK)
			{
				throw new InvalidOperationException("GET " + path + " answered " + (int)status + " " + location + ": " + body);
			}
			return body;
		}

		/// <summary>A GET that must redirect: where to.</summary>
		public string Redirect(string path)
		{
			string body, location;
			HttpStatusCode status = Send(path, null, out body, out location);
			if (status != HttpStatusCode.Found)
			{
				throw new InvalidOperationException("GET " + path + " answered " + (int)status + ": " + body);
			}
			return location;
		}

		/// <summary>
		/// Posts the page back as a click on the control whose ID ends the name of the postback's target: its hidden fields,
		/// its ticked boxes, the given fields (by the end of their names, or whole, as __EVENTARGUMENT) and the secure text
		/// boxes' values (by the end of their names, encrypted into their hidden fields). The location a redirecting answer
		/// names, else null.
		/// </summary>
		public HttpStatusCode PostBack(string path, string page, string target, IDictionary<string, string> fields, IDictionary<string, string> secureFields,
			out string body, out string location)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input [^>]*type=\"hidden\"[^>]*>|<input [^>]*name=\"[^\"]*\"[^>]*type=\"hidden\"[^>]*>"))
			{
				form[Attribute(input.Value, "name")] = HttpUtility.HtmlDecode(Attribute(input.Value, "value") ?? string.Empty);
			}
			// the boxes and buttons ticked on the page, as a browser sends them
			foreach (Match input in Regex.Matches(page, "<input [^>]*type=\"(?:radio|checkbox)\"[^>]*>"))
			{
				if (input.Value.Contains("checked=\"checked\"") && !input.Value.Contains("disabled=\"disabled\""))
				{
					form[Attribute(input.Value, "name")] = Attribute(input.Value, "value") ?? "on";
				}
			}
			form["__EVENTTARGET"] = Regex.Match(page, "(?:__doPostBack|WebForm_DoPostback)\\((?:'|&#39;|&quot;)([^'&]*\\$" + Regex.Escape(target) + ")(?:'|&#39;|&quot;)").Groups[1].Value;
			foreach (KeyValuePair<string, string> field in fields)
			{
				form[Regex.Match(page, "name=\"((?:[^\"]*\\$)?" + Regex.Escape(field.Key) + ")\"").Groups[1].Value] = field.Value;
			}
			string exponent = Regex.Match(page, "_rsa_E='(\\w+)'").Groups[1].Value;
			string modulus = Regex.Match(page, "_rsa_N='(\\w+)'").Groups[1].Value;
			foreach (KeyValuePair<string, string> field in secureFields)
			{
				form[Regex.Match(page, "name=\"([^\"]*\\$" + Regex.Escape(field.Key) + "\\$_hidSecure)\"").Groups[1].Value] = Encrypt(field.Value, exponent, modulus);
			}
			return Send(path, form, out body, out location);
		}

		private static string Attribute(string tag, string name)
		{
			Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
			return match.Success ? match.Groups[1].Value : null;
		}

		/// <summary>The text as the page's script encrypts a secure text box's value: with the page's public key, hexadecimal.</summary>
		private static string Encrypt(string text, string exponent, string modulus)
		{
			RSAParameters parameters = new RSAParameters();
			parameters.Exponent = HexToBytes(exponent);
			parameters.Modulus = HexToBytes(modulus);
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(parameters);
				return BitConverter.ToString(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false)).Replace("-", string.Empty);
			}
		}

		private static byte[] HexToBytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i != bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

		/// <summary>Signs in through the login page; the location the login sends the browser to, else null.</summary>
		public string SignIn(string username, string password)
		{
			string page = Get("/SecureLogin.aspx");
			string body, location;
			PostBack("/SecureLogin.aspx", page, "_btnLogin", new Dictionary<string, string>(),
				new Dictionary<string, string> { { "_txtUsername", username }, { "_txtPassword", password } }, out body, out location);
			return location;
		}
	}
}
