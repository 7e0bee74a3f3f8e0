/*
 * Registers the page under the context name "error" and serves it to every visitor, signed in or
 * not, with caching turned off.
 */
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.ErrorPage
{
	internal sealed class ErrorPageHandler : EnterprisePageHandler
	{
		internal ErrorPageHandler()
			: base("error")
		{
		}

		/// <summary>
		/// Returning false makes the page manager skip the login redirect and the security check,
		/// so an error can be shown before sign-in.
		/// </summary>
		public override bool RequiresAuthentication
		{
			get
			{
				return false;
			}
		}

		protected override bool SupportsCaching
		{
			get
			{
				return false;
			}
		}
	}
}
