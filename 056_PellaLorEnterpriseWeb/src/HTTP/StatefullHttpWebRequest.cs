/*
 * Fetches a URL while following 302 redirects itself, up to ten times, so that cookies set on each
 * redirect response are kept. All requests made by one instance share a CookieContainer, and _url
 * is overwritten with each redirect target, so a second GetResponse call starts from the last
 * location reached.
 */
using System;
using System.Net;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Web.HTTP
{
	public class StatefullHttpWebRequest
	{
		private string _username;
		private string _password;
		private string _domain;
		private string _url;
		private HttpWebRequest _request = null;
		private CookieContainer _cookieContainer = new CookieContainer();

		public StatefullHttpWebRequest(string url):this(url, null, null, null)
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
            return GetResponse(0, 10);
		}

        private HttpWebResponse GetResponse(int iteration, int maxIterations)
		{
            _request = (HttpWebRequest)HttpWebRequest.Create(_url);
			// Credentials are attached only when username, password and domain are all non-null.
			if (_username != null && _password != null && _domain != null)
			{
				_request.Credentials = new NetworkCredential(_username, _password, _domain);
			}
			_request.KeepAlive  = false;
			// Automatic redirects are off so each redirect response can be read for cookies before
			// moving on.
			_request.AllowAutoRedirect = false;
			_request.CookieContainer = _cookieContainer;
			// Get the response
			HttpWebResponse response = (HttpWebResponse)_request.GetResponse();

			// Only status 302 is followed; once iteration reaches maxIterations the redirect
			// response itself is returned. Error statuses make HttpWebRequest.GetResponse throw
			// WebException.
			if (response.StatusCode == HttpStatusCode.Redirect && iteration < maxIterations) 
			{
				// A relative Location such as /login is resolved against the URI just requested.
				_url = new Uri(_request.RequestUri, response.Headers["Location"]).ToString();

                foreach (string akis in response.Headers.Keys)
                {
                    if (akis == "Set-Cookie")
                    {
                        string[] splitted = CommonFunc.Split(response.Headers[akis], ",");
                        for (int i = 0, count = splitted.Length; i != count; ++i)
                        {
                            string cookie = splitted[i].Trim();
                            // Only the name=value part before the first semicolon is kept; a
                            // fragment with no semicolon, or with no name before '=', is skipped.
                            int firstSemiColon = cookie.IndexOf(";");
                            if (firstSemiColon != -1)
                            {
                                cookie = cookie.Substring(0, firstSemiColon);
                                int firstEquals = cookie.IndexOf("=");
                                if (firstEquals > 0)
                                {
                                    _cookieContainer.Add(response.ResponseUri, new Cookie(cookie.Substring(0, firstEquals).Trim(), cookie.Substring(firstEquals + 1).Trim()));
                                }
                            }
                        }
                        break;
                    }
                }

                // The response is closed before the next request so its connection is released.
                response.Close();
                return GetResponse(iteration += 1, maxIterations);
            }
            else
            {
                return response;
            }
		}
	}
}
