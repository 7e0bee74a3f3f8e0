using PellaLor.Common.Web.Controls.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    /// <summary>
    /// The text of the usergroup web service's UpdateUsergroup method (WebServiceTextSection).
    /// </summary>
    internal enum UpdateUsergroupMethod
    {
        UpdateUsergroup = WebServiceTextSection.TextIDUpdateUsergroup,
    }
}
