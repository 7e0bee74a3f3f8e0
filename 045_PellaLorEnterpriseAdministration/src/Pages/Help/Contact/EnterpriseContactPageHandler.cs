/*
 * Renders the contact page, open without sign-in, in two passes. PostProcessContentTemplate fills
 * the template with localized texts and inserts pipe-delimited tokens. ProcessRequestCallback then
 * swaps those tokens for the user ID and the configured sales and support addresses and phone
 * numbers.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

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
			// The tokens become values only here, after the language-dependent formatting is done.
			// Every token inserted by PostProcessContentTemplate must be replaced, or it appears
			// literally on the page; string.Replace swaps all occurrences.
			handlerContext.AppendHtml(
				GetHtmlTemplate(handlerContext).
					Replace("|USERID|", EnterpriseCacheManager.GetToolkitUserID()).
					Replace("|SALESEMAIL|", WhitelabelConfiguration.ProductSalesEmail).
                    Replace("|SALESPHONE|", WhitelabelConfiguration.ProductSalesPhone).
					Replace("|SUPPORTEMAIL|", WhitelabelConfiguration.ProductSupportEmail).
					Replace("|SUPPORTPHONE|", WhitelabelConfiguration.ProductSupportPhoneNumber)					
				);

			// The page's own script is added separately from its HTML.
			handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));

			return HttpErrorCodeEnum.OK;
		}

		/// <summary>
		/// Positions {6}, {7}, {8}, {13} and {14} receive tokens rather than values: sales email,
		/// sales phone, user ID, support email and support phone. {0} to {5} and {9} to {12}
		/// receive localized texts, with the shared "and" phrase at {5} and {12}.
		/// </summary>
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
