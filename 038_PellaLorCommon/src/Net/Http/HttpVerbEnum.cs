namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// The HTTP methods the server accepts; the upper case names are the same values
	/// </summary>
	public enum HttpVerbEnum
	{
		NotSet = 0,
		Get = 1,
		Post = 2,
		Put = 3,
		Delete = 4,
		GET = Get,
		POST = Post,
		PUT = Put,
		DELETE = Delete
	}
}
