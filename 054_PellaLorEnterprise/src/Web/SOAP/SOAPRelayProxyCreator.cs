using System;
using System.Net;

namespace PellaLor.Enterprise.Web.SOAP
{
	/// <summary>
	/// Creates the requests of the "sfproxy:" scheme, which the licence client uses for its second attempt at a call: the
	/// request goes to the same address over HTTP through the relay (the proxy licence server of the configuration) as
	/// its proxy; without a relay it goes directly.
	/// </summary>
	public class SOAPRelayProxyCreator : IWebRequestCreate
	{
		private readonly string _relay;

		public SOAPRelayProxyCreator(string relay)
		{
			_relay = relay;
		}

		public WebRequest Create(Uri uri)
		{
			WebRequest request = WebRequest.Create("http" + uri.AbsoluteUri.Substring(uri.Scheme.Length));
			if (!String.IsNullOrEmpty(_relay))
			{
				request.Proxy = new WebProxy(_relay);
			}
			return request;
		}
	}
}
