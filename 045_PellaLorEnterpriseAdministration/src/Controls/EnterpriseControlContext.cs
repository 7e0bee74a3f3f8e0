/*
 * Gives a request context whose name is the lower-cased control name from a URL shaped like
 * /ctrl/<name>, and null for any other path.
 */
using System;
using System.Web;
using PellaLor.Common;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class EnterpriseControlContext : EnterpriseRequestHandlerContext
	{
		public EnterpriseControlContext(HttpContext context)
			: base(DetermineControlName(context.Request), context)
		{ }

		private static string DetermineControlName(HttpRequest request)
		{
			string[] requestParts = request.Url.Segments;

			// For "/ctrl/UserList/" the segments are "/", "ctrl/", "UserList/", giving "userlist";
			// deeper or shallower paths return null.
			if ((requestParts.Length == 3) &&
				(requestParts[0] == "/") &&
				Functions.StringCompareIgnoreCase(requestParts[1], "ctrl/"))
				return requestParts[2].Replace("/", string.Empty).ToLowerInvariant();

			return null;
		}
	}
}
