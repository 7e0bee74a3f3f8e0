using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// The forms login of the administration site, where Default.aspx and BasePage send a visitor who asks to
	/// sign in (type 1: as administrator) and where the forms authentication sends one who has not: the service signs the
	/// user on against its directory (IAdminInteraction.LogonUser); a user it knows gets the forms ticket whose data carries
	/// his UniqueID (DataInterface.GetUserUniqueID reads it) and his administration status, and goes back to the page he
	/// asked for; one it refuses stays on the login with the error shown.
	/// </summary>
	public class SecurityLogin : SecurePage
	{
		protected TextBox _txtUsername;
		protected TextBox _txtPassword;
		protected TextBox _txtDomain;
		protected Button _btnLogin;
		protected Label _lblError;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_lblError.Visible = false;
			if (IsPostBack)
			{
				Login();
			}
			else if (_txtDomain.Text.Length == 0)
			{
				_txtDomain.Text = AdminInterfaceFactory.Current.GetDefaultDomain();
			}
		}

		private void Login()
		{
			DataSet account = new DataSet();
			DataTable table = account.Tables.Add("UserAccount");
			table.Columns.Add("username", typeof(string));
			table.Columns.Add("password", typeof(string));
			table.Columns.Add("domain", typeof(string));
			table.Rows.Add(_txtUsername.Text.Trim(), _txtPassword.Text, _txtDomain.Text.Trim());

			LogonUserInformation logon = AdminInterfaceFactory.Current.LogonUser(account, false);
			if (logon == null || logon.LogonInfo.Rows.Count == 0)
			{
				_lblError.Text = "The user name or the password is not correct.";
				_lblError.Visible = true;
				return;
			}

			LogonUserInformation.LogonInfoRow row = (LogonUserInformation.LogonInfoRow)logon.LogonInfo.Rows[0];
			SaveAdministrationAllowedStatus((ADMINISTRATION_STATUS)row.AdministrationState);
			Session["UserGroupID"] = (int)row.UserGroupID;

			FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, row.Username, DateTime.Now, DateTime.Now.AddMinutes(LoginTimeoutMinutes),
				false, "UniqueID=" + HttpUtility.UrlEncode(row.UniqueID));
			Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
			Response.Redirect(FormsAuthentication.GetRedirectUrl(row.Username, false), false);
		}
	}
}
