using System.Runtime.InteropServices;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// The HTTP methods a request of the product's web server or of a web method comes with.
	/// </summary>
	[ComVisible(false)]
	public enum HttpVerbEnum
	{
		/// <summary>
		/// No method read yet, or one that is none of the others.
		/// </summary>
		NotSet = 0,
		Get = 1,
		Post = 2,
		Put = 3,
		Delete = 4,
		/// <summary>
		/// The upper-case names the web method handlers use.
		/// </summary>
		GET = Get,
		POST = Post,
		PUT = Put,
		DELETE = Delete
	}
}
