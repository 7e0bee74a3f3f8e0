using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.Datagrid;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.License;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys
{
	/// <summary>
	/// This handler handles the "ProductKeys.aspx" page.
	/// </summary>
	internal sealed class EnterpriseProductKeysPageHandler : EnterprisePageHandler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseProductKeysPageHandler"/> class.
		/// </summary>
		internal EnterpriseProductKeysPageHandler() : base("productkeys")
		{
		}

		/// <summary>
		/// Gets the required user security rights for this page handler.
		/// </summary>
		/// <value>The required security type.</value>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				// The page requires the logging right, while its dialogs require the settings
				// right.
				return SecurityTypeEnum.AdministratorIDBasedManageLogging_MC; 
			}
		}

		/// <summary>
		/// Returns true if the handler requires authentication.
		/// </summary>
		/// <value>The requires authentication.</value>
		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Method called just before the the page is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <param name="dialogTemplate">The content template.</param>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The arguments fill placeholders {0} to {8} in the page template in this order, and
			// the last one carries HTML links.
			return string.Format(
				 dialogTemplate,
				 LicenseTextResources.GetText(languageID, 15),
				 WhitelabelConfiguration.PartnerShortName,
				 WhitelabelConfiguration.VIRUSfighterProductName,
				 LicenseTextResources.GetText(languageID, 6),
				 LicenseTextResources.GetText(languageID, 7),
				 LicenseTextResources.GetText(languageID, 8),
				 LicenseTextResources.GetText(languageID, 1),
				 CommonPhrases.GetText(languageID, 171),
				 GetProductKeyDescription(languageID));
		}

		private static string GetProductKeyDescription(int languageID)
		{
			// The resource text must contain placeholders {0} to {5}, which are filled as three
			// opening and closing anchor pairs. The client binds to the anchors by their ids.
			return string.Format(LicenseTextResources.GetText(languageID, 3),
									"<a href=\"#\" id=\"lnkBuySpam\">",
									"</a>",
									"<a href=\"#\" id=\"lnkBuyVirus\">",
									"</a>",
									"<a href=\"#\" id=\"lnkContactSales\">",
									"</a>");
		}

		/// <summary>
		/// Method called just before the the page is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The i18 to consider.</returns>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			// A DecryptedNameValueCollection is used here, whereas the dialogs use a plain
			// NameValueCollection.
			NameValueCollection i18 = new DecryptedNameValueCollection();

			ProductKeysDatagridTextManager.AddCustomI18(i18, languageID);

			i18.Add(
				"buyspamurl", GotoPageManager.GetUrl("BUYNOW", languageID));

			i18.Add(
				"buyvirusurl", GotoPageManager.GetUrl("BUYNOW", languageID, "VFSMTP"));

			return i18;
		}

		/// <summary>
		/// Method called to process the request.
		/// </summary>
		/// <param name="handlerContext">The page handler context.</param>
		/// <returns>The HTTP status code</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			EmitDefaultTemplate(handlerContext);

			return HttpErrorCodeEnum.OK;
		}
	}
}
