using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;

namespace PellaLor.Common.IO.Serialization.Web
{
	/// <summary>
	/// A web request's data object that fills itself either from the JSON body or from the query string.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IWebReadableObject : IJSONReadableObjectWithSurrogate, IQueryStringReadableObject
	{
	}
}
