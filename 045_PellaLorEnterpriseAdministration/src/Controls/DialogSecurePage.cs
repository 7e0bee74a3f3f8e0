/*
 * Dialog page whose admin interface is the one AdminInterfaceFactory.Current returns each time
 * GetAdminInterface is called.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
    using PellaLor.Enterprise.Administration.Exchange;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Web.Text;

    public class DialogSecurePage : PellaLor.Enterprise.Web.Controls.DialogPage
    {
        public DialogSecurePage()
        {
        }

        protected override IAdminInteraction GetAdminInterface()
        {
            return AdminInterfaceFactory.Current;
        }
    }
}
