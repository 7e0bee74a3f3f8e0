using System;
using PellaLor.Common;
using PellaLor.Common.Configuration;
using PellaLor.Common.Logging;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.ControlsFormInput;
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
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Help.Contact
{
	internal sealed class EnterpriseContactPageHandler : EnterprisePageHandler
	{
		internal EnterpriseContactPageHandler()
			: base("contact")
		{
		}

		public override bool RequiresAuthentication
		{
			get
			{
				return false;
			}
		}

		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			handlerContext.AppendHtml(
				GetHtmlTemplate(handlerContext).
					Replace("|USERID|", EnterpriseCacheManager.GetToolkitUserID()).
					Replace("|SALESEMAIL|", WhitelabelConfiguration.ProductSalesEmail).
                    Replace("|SALESPHONE|", WhitelabelConfiguration.ProductSalesPhone).
					Replace("|SUPPORTEMAIL|", WhitelabelConfiguration.ProductSupportEmail).
					Replace("|SUPPORTPHONE|", WhitelabelConfiguration.ProductSupportPhoneNumber)					
				);

			handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));

			return HttpErrorCodeEnum.OK;
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			dialogTemplate = String.Format(dialogTemplate,
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_ContactPageText),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_HeadlineSales),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_ContactSalesText),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_WhatToSend1),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_WhatToSend2),
				CommonPhrases.GetText(languageID, CommonPhrases.Resource_And),
				"|SALESEMAIL|",
				"|SALESPHONE|",
				"|USERID|",
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_HeadlineSupport),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_ContactSupportText),
				EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_LookInManual),
				CommonPhrases.GetText(languageID, CommonPhrases.Resource_And),
				"|SUPPORTEMAIL|",
				"|SUPPORTPHONE|");

			return base.PostProcessContentTemplate(dialogTemplate, languageID);
		}
	}
}
