using System;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Maps the method of a request line to HttpVerbEnum
	/// </summary>
	public static class HttpVerb
	{
		/// <summary>
		/// The verb for the (upper case) method name, NotSet for any other
		/// </summary>
		public static HttpVerbEnum GetHttpVerb(string verb)
		{
			switch (verb)
			{
				case "GET":
					return HttpVerbEnum.Get;
				case "POST":
					return HttpVerbEnum.Post;
				case "PUT":
					return HttpVerbEnum.Put;
				case "DELETE":
					return HttpVerbEnum.Delete;
				default:
					return HttpVerbEnum.NotSet;
			}
		}
	}
}
