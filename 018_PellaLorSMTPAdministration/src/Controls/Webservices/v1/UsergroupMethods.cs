using PellaLor.Common.Web.Controls.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    /// <summary>
    /// The texts of the usergroup web service's check and login methods (WebServiceTextSection).
    /// </summary>
    internal enum UsergroupMethods
    {
        CheckOutEmail = WebServiceTextSection.TextIDCheckOutEmail,

        CheckOutDomains = WebServiceTextSection.TextIDCheckOutDomains,

        CheckOutUsergroupName = WebServiceTextSection.TextIDCheckOutCompanyName,

        LoginUsergroup = WebServiceTextSection.TextIDLoginusergroup,

        CheckOutUsername = WebServiceTextSection.TextIDCheckOutUserName,
    }
}
