using System.Web;
using PellaLor.Common;

namespace PellaLor.Enterprise.Administration.Dialogs
{
	/// <summary>
	/// Request context of a dialog of the administration console.
	/// </summary>
	public class EnterpriseDialogContext : EnterpriseRequestHandlerContext
	{
		public EnterpriseDialogContext(HttpContext context)
			: base(DetermineDialogName(context.Request), context)
		{ }

		/// <summary>
		/// Only a path of exactly "/dlg/&lt;name&gt;" yields a name, lower-cased with slashes
		/// stripped, as the web methods ("/wm/") and controls ("/ctrl/") name theirs. Any other path
		/// gives null, so no dialog matches.
		/// </summary>
		private static string DetermineDialogName(HttpRequest request)
		{
			string[] requestParts = request.Url.Segments;

			if ((requestParts.Length == 3) &&
				(requestParts[0] == "/") &&
				Functions.StringCompareIgnoreCase(requestParts[1], "dlg/"))
				return requestParts[2].Replace("/", string.Empty).ToLowerInvariant();

			return null;
		}
	}
}
