using PellaLor.Common;
using PellaLor.Common.Configuration;
using PellaLor.Common.Logging;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.ControlsFormInput;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.ResourcePackage.Images;
using PellaLor.Common.Web.ResourcePackage.JavaScript;
using PellaLor.Common.Web.ResourcePackage.Static;
using PellaLor.Common.Web.ResourcePackage.Template;
using PellaLor.Common.Web.ResourcePackage.TextResource;
using PellaLor.Common.Web.Controls.Select;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.ResourceRegistry;
using PellaLor.Common.Web.Controls.ResourceScript;
using PellaLor.Common.Web.BootstrapControlsFormInput;
using PellaLor.Common.Web.ResourcePackage.CSS;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Web.Controls.DateTime;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Web.Controls.Multiselect;
using PellaLor.Common.Web.Controls.ResizableTextBox;
using PellaLor.Common.Web.Controls.Table;
using PellaLor.Common.Web.Controls.Tabs;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.ErrorPage
{
	internal sealed class ErrorPageHandler : EnterprisePageHandler
	{
		internal ErrorPageHandler()
			: base("error")
		{
		}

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
