/*
 * Builds the about page, open without sign-in. Its body is a localized text filled with the
 * current year and partner name, followed by every source code license text.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using System.Text;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Help.About
{
    internal sealed class EnterpriseAboutPageHandler : EnterprisePageHandler
	{
		internal EnterpriseAboutPageHandler()
			: base("about")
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
			EmitDefaultTemplate(handlerContext);

			return HttpErrorCodeEnum.OK;
		}
        
		/// <summary>
		/// Fills the content template's {0} with the localized title containing the product name
		/// and {1} with the built body, then lets the base class finish. The resource text receives
		/// the year, the partner name and two line-break pairs. When the gold partner flag is set
		/// it also gets a linked logo image and extra spacing; otherwise those two arguments are
		/// empty strings.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
		    var sb = new StringBuilder();
            bool isGold = WhitelabelConfiguration.IsMicrosoftGoldPartner;
            sb.AppendFormat(EnterpriseHelpAboutTextResources.GetText(languageID, int.MaxValue), DateTime.Now.Year,
							WhitelabelConfiguration.PartnerFullName,"<br/><br/>", "<br/><br/>",
                            isGold ? "<a href=\"" + GotoPageManager.GetUrl("SFSMTP", languageID) + "\" target=\"_blank\"><img src=\"/resources/enterprise/web/img/GoldLogo.jpg\" style=\"border-width:0px;\" hspace=\"40\"/></a>" : string.Empty,
                            isGold ? "<br/><br/><br/><br/>" : string.Empty);

            // Each license text is HTML-formatted with the product name and followed by a blank
            // line.
            foreach (string licenseText in SourceCodeLicenseIndex.LicenseText)
            {
                sb.Append(TextResource.HTMLFormatText(licenseText, WhitelabelConfiguration.ProductName));
                sb.Append("<br/><br/>");
            }				

			dialogTemplate = String.Format(dialogTemplate,
				String.Format(EnterpriseHelpAboutTextResources.GetText(languageID, EnterpriseHelpAboutTextResources.Resource.AboutTitle_PellaLor), WhitelabelConfiguration.ProductName),
				sb);

			return base.PostProcessContentTemplate(dialogTemplate, languageID);
		}
	}
}
