/*
 * Abstract base page that derived pages complete with an administration interface, an
 * administration permission and a security type; it also provides shared login timeout values and
 * request helpers.
 */
namespace PellaLor.Common.Web.Controls
{
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using PellaLor.Common.Web.Controls.Administration;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using System.Security.Principal;

	public abstract class SecurePage : BasePage
	{
		protected abstract IAdminInteraction GetAdminInterface();
		protected abstract bool AdministrationAllowed { get; }
		protected abstract SecurityTypeEnum SecurityType { get; }

        /// <summary>
        /// 10 minutes, derived as 600 seconds and 600000 milliseconds; the static properties below
        /// return these constants.
        /// </summary>
        public const int LOGINTIMEOUT_MINUTES = 10;
        public const int LOGINTIMEOUT_SECONDS = LOGINTIMEOUT_MINUTES * 60;
        public const int LOGINTIMEOUT_MILLISECONDS = LOGINTIMEOUT_SECONDS * 1000;

		public static bool IsFormsLogin
		{
			// True only when the AuthenticationMethod setting is exactly "FormsLogin", compared
			// case-sensitively.
			get { return ASPNetHelper.AppSettings["AuthenticationMethod"] == "FormsLogin"; }
		}

        public static int LoginTimeoutMinutes
        {
            get { return LOGINTIMEOUT_MINUTES; }
        }

        public static int LoginTimeoutSeconds
        {
            get { return LOGINTIMEOUT_SECONDS; }
        }

        public static int LoginTimeoutMilliseconds
        {
            get { return LOGINTIMEOUT_MILLISECONDS; }
        }

		/// <summary>
		/// Passes the derived page's AdministrationAllowed to the virtual overload, which does
		/// nothing unless overridden.
		/// </summary>
		protected void SetPageAdministrationState()
		{
			SetPageAdministrationState(AdministrationAllowed);
		}

		protected virtual void SetPageAdministrationState(bool adminAllowed)
		{
		}

		protected bool IsAuthenticated
		{
			get
			{
                // Reads the current HTTP context rather than this page's own Request.
                return HttpContext.Current.Request.IsAuthenticated;
			}
		}
	}
}
