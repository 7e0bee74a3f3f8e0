using PellaLor.Common.Web.Controls.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    /// <summary>
    /// The texts of the notification web service's methods (WebServiceTextSection), as the text IDs its
    /// WebServiceMethodAttribute takes.
    /// </summary>
    internal static class WebServiceMethodAttributesEnum
    {
        internal const int OtherUpdate = WebServiceTextSection.TextIDAddMailboxToNotificationList;
    }
}
