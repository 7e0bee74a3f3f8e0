// Stands in for the vendor's licence/registration server that the app setting "LicenseServerUrl"
// names: it refuses every call. The licence login of the licence management (038
// LicenseManagement: a GET of the address, also with the uninstall or product-key query) gets a
// login answer that holds only a LoginError; a SOAP call of 056's SEMConnection25 (Register,
// SignIn, AddProductKey …, told by its SOAPAction header) or of 036's (DalveNia.exe's SignIn) gets
// a SOAP fault. It never answers with a licence.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace LicenseServer
{
	internal static class Program
	{
		/// <summary>
		/// The port of the address that bin/SFService.exe.config's LicenseServerUrl names.
		/// </summary>
		private const int DEFAULT_PORT = 8088;

		/// <summary>
		/// Listens on 127.0.0.1 at the port of the command line (default 8088) until the process ends.
		/// </summary>
		private static int Main(string[] args)
		{
			int port = DEFAULT_PORT;
			if (args.Length > 1 || (args.Length == 1 && !int.TryParse(args[0], out port)))
			{
				Console.Error.WriteLine("usage: LicenseServer.exe [port]");
				return 1;
			}

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Licence server stand-in on http://127.0.0.1:" + port + "/: every call is refused");

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Refuse(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
			}
		}

		/// <summary>
		/// Answers a call with its refusal.
		/// </summary>
		private static void Refuse(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			request.InputStream.CopyTo(Stream.Null);

			string soapAction = request.Headers["SOAPAction"];
			string answer;
			if (soapAction != null)
			{
				// SOAP 1.1: the client's proxy throws the fault as a SoapException (a fault of the
				// body's call carries a detail, else it reads as one of the headers)
				context.Response.StatusCode = 500;
				answer = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
				         "<faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape("Refused: " + soapAction.Trim('"')) + "</faultstring>" +
				         "<detail /></soap:Fault></soap:Body></soap:Envelope>";
			}
			else
			{
				// the login answer (/LoginSystem) with an error and no product
				answer = "<LoginSystem><LoginError>The licence is refused.</LoginError></LoginSystem>";
			}

			Console.WriteLine("refused " + request.HttpMethod + " " + request.Url.PathAndQuery + (soapAction != null ? " " + soapAction : string.Empty));

			byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer);
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}
	}
}
