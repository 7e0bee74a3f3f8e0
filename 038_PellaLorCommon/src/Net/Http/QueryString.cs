using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// An address with its query string parameters (the tools' requests to the solution website).
	/// </summary>
	public sealed class QueryString
	{
		#region members
		private readonly string _address;
		private readonly NameValueCollection _parameters;
		#endregion

		#region constructor
		/// <summary>
		/// Reads an address; the parameters after its "?" are decoded.
		/// </summary>
		public QueryString(string url)
		{
			int queryStart = url.IndexOf('?');
			_address = queryStart == -1 ? url : url.Substring(0, queryStart);
			_parameters = HttpUtility.ParseQueryString(queryStart == -1 ? String.Empty : url.Substring(queryStart + 1));
		}

		/// <summary>
		/// Reads the address of a page's request from its last slash on ("/Page.aspx"), with the request's parameters
		/// (the links the site's pages build to themselves).
		/// </summary>
		public QueryString(System.Web.UI.Page page)
			: this(page.Request.Url.AbsolutePath.Substring(page.Request.Url.AbsolutePath.LastIndexOf('/')) + page.Request.Url.Query)
		{
		}
		#endregion

		#region methods
		/// <summary>
		/// Sets a parameter, replacing its value where it is already there.
		/// </summary>
		public void SetParameter(string name, string value)
		{
			_parameters[name] = value;
		}

		/// <summary>
		/// Removes a parameter.
		/// </summary>
		public void RemoveParameter(string name)
		{
			_parameters.Remove(name);
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the address with its parameters, encoded ("http://host:port/path?name=value&amp;...").
		/// </summary>
		public string All
		{
			get
			{
				StringBuilder all = new StringBuilder(_address);
				for (int i = 0; i != _parameters.Count; i++)
				{
					all.Append(i == 0 ? '?' : '&').Append(HttpUtility.UrlEncode(_parameters.GetKey(i))).Append('=').Append(HttpUtility.UrlEncode(_parameters[i]));
				}
				return all.ToString();
			}
		}
		#endregion

		/// <summary>
		/// Whether the query string holds the parameter (the enterprise administration's plug-ins page, which opens the dialog of the plug-in it names).
		/// </summary>
		public bool HasParameter(string name)
		{
			return _parameters[name] != null;
		}

		/// <summary>
		/// The value of a parameter; null where the query string does not hold it.
		/// </summary>
		public string this[string name]
		{
			get { return _parameters[name]; }
		}
	}
}
