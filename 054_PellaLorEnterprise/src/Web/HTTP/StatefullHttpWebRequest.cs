/*
 * Requests a URL and follows 302 Found responses itself, up to ten times, keeping cookies across
 * the hops in one container. Each hop builds a fresh HttpWebRequest with auto-redirect and
 * keep-alive turned off. Network credentials are added only when the username, password and domain
 * are all given. The last URL reached stays in _url, so a later GetResponse call starts from
 * there.
 */
using System;
using System.IO;
using System.Net;

using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Web.HTTP
{
	public class StatefullHttpWebRequest
	{
		private HttpWebRequest _request = null;

		private string _username = null;
		private string _password = null;
		private string _domain = null;
		private string _url = null;
		
	   	private CookieContainer _cookieContainer = new CookieContainer();
		
		public StatefullHttpWebRequest(string url) : this(url, null, null, null)
		{
		}

		public StatefullHttpWebRequest(string url, string username, string password, string domain)
		{
			_url = url;
			_username = username;
			_password = password;
			_domain = domain;
		}

		public HttpWebResponse GetResponse()
		{
			// Allows ten redirects: iterations 0 to 9 may follow a 302, and the response at
			// iteration 10 is returned whatever its status.
			return GetResponse(0, 10);
		}

		private HttpWebResponse GetResponse(int iteration, int maxIterations)
		{
            _request = (HttpWebRequest)WebRequest.Create(_url);
            
			if (_username != null && _password != null && _domain != null)
			{
				_request.Credentials = new NetworkCredential(_username, _password, _domain);
			}

			_request.KeepAlive = false;
			_request.AllowAutoRedirect = false;
			// Sharing one container lets cookies from earlier hops be sent on later ones.
			_request.CookieContainer = _cookieContainer;
			
			HttpWebResponse response = (HttpWebResponse)_request.GetResponse();
			
			if(response.StatusCode == HttpStatusCode.Found && iteration < maxIterations)
			{
				// Resolves the Location header against the current request URI, so absolute,
				// root-relative and relative forms all yield a full URL.
				_url = new Uri(_request.RequestUri, response.Headers["Location"]).ToString();

				foreach (string header in response.Headers.Keys)
				{
					if(header == "Set-Cookie")
					{
						// Keeps only pieces that contain a semicolon, cut at the first one, so
						// "id=42; path=/" becomes "id=42", and adds a cookie when splitting on "="
						// yields exactly two parts.
						foreach( string c in CommonFunc.Split( response.Headers[header], ",") )
						{
							string cookie = c;

							int pos = cookie.IndexOf(";");
							if(pos != -1)
							{
								cookie = cookie.Substring(0, pos);
								string [] pair = CommonFunc.Split( cookie, "=");
								if(pair.Length == 2)
                                    _cookieContainer.Add(response.ResponseUri, new Cookie(pair[0], pair[1]));
							}
						}
						break;
					}
				}
				// The redirect response is closed before the next hop; the caller owns the final
				// response and must close it.
				response.Close();
				return GetResponse(++iteration, maxIterations);
			}
			else
				return response;
		}
	}
}
